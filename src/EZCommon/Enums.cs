namespace EZCommon
{
    /// <summary>
    /// How a reservation is laid out on the form. The header column iResMode holds one of these or
    /// an eResMode_t value, so the two ranges must not meet.
    /// </summary>
    public enum FormResMode_t
    {
        READONLY = 0,
        OneLinesInGroup = 1,
        OneLineInOneRes = 2,
        GroupWithManageRooms = 3,
        // The grouped registration form is the grouped mode that Fill produces.
        eFormMode_TuristicRegistration = OneLinesInGroup,
        eResModeGroup = 4,
        eResModeRescheduleOrder = 5,
        ResForm_InvoiceCopy = 6,
        ResForm_GuestCopy = 7,
        District = 8
    }

    public enum eResMode_t
    {
        Property = 10,
        Apartments_HU = 11,
        Apartments_OTH = 12,
        PropertyMonthly = 13
    }

    public enum eOrderLineType_t
    {
        Booking = 1,
        Tentative = 2,
        Events = 3,
        Hosted = 4,
        Housing = 5,
        Line_Quotation = 6,
        eResLineBoard = 7,
        eResLineReservation = 8
    }

    public enum eInvoiceType_t
    {
        NONE = 0
    }

    public enum eResFill_t
    {
        Full = 0,
        eResFill_All = 1
    }

    public enum eResFormType_t
    {
        eResVoucher = 1,
        eResHotelBoard = 2,
        eResInvoice = 3,
        eResFormType_VAT_Invoice = 4,
        eResFormType_Simple_Invoice = 5,
        PackagePolicyResForm = 6,
        PackageDetailResConf = 7,
        ExternalRoom = 8
    }

    public enum eLang_t
    {
        International = 0,
        Local = 1,
        HebrewIsraeli = 2
    }

    public enum eLineDiscountType_t
    {
        SingleLine = 0,
        Total = 1
    }

    public enum eExtrasSection_t
    {
        RoomExtras = 1,
        ResExtras = 2,
        OnHeader = 3
    }

    public enum eJoinType_t
    {
        ReservRoomringList_Client = 1,
        eJoinType_QuotationNOrder = 2,
        EventsCard = 3,
        CreditCard = 4,
        HousingCard = 5
    }

    public enum eOthHu_t
    {
        NONE = 0,
        HU = 1,
        OTH = 2
    }

    public enum eTariffType_t
    {
        NIGHTS = 0,
        Monthly = 1,
        Daily = 2,
        eResTariffManual = 3,
        Room_PerNight = 4,
        Bed_PerNight = 5,
        DayUse = 6
    }

    /// <summary>
    /// Board bases below MoreBoard are translated by name; MoreBoard and higher values are the ids
    /// of the item's special boards.
    /// </summary>
    public enum eBoardBase_t
    {
        None = 0,
        BreakFast = 1,
        BreakFastDinner = 2,
        BreakFastLunchDinner = 3,
        FullBoardBase = 4,
        MoreBoard = 5
    }

    public enum eCouponType_t
    {
        ALL = 0,
        Value = 1,
        Percent = 2,
        Discount = 3,
        FixedPrice = 4
    }

    public enum eNoVat_t
    {
        Unknown = 0
    }

    public enum eDebitType_t
    {
        PerPerson = 1,
        PerPersonPerNight = 2,
        PerNight = 3,
        PerMonth = 4,
        OpenDebit = 5,
        Activity = 6,
        DayTimingActivity = 7
    }

    public enum eFontSize_t
    {
        Normal = 0,
        Small = 1
    }

    /// <summary>
    /// Every named extra type is a meal; other values are plain extras.
    /// </summary>
    public enum eExtraType_t
    {
        Breakfast = 1,
        Lunch = 2,
        Dinner = 3,
        OB = 4,
        HB = 5,
        FB = 6,
        MealSelectedZMOnly = 7
    }

    public enum etblTextRefType_t
    {
        ReservationToOwner = 1,
        ReservationToKitchen = 2,
        ReservationTerms_AdditionalHeader_Booking = 3,
        ReservationTerms_AdditionalHeader_Tentative = 4,
        ReservationTerms_AdditionalHeader_Quotation = 5,
        ReservationTerms_AdditionalBody_Booking = 6,
        ReservationTerms_AdditionalBody_Tentative = 7,
        ReservationTerms_AdditionalBody_Quotation = 8,
        ReservationTerms_QuotationManualPriceTable = 9,
        eResLine_Canceled = 10,
        eResAdditional_QuotationPriceList = 11,
        eResAdditional_ReservationTerms_Top = 12,
        eResAdditional_HotelBoardTerms_Top = 13,
        eResAdditional_OutSourserTerms_Top = 14,
        eResAdditional_ReservationTerms_Bottom = 15,
        eResAdditional_HotelBoardTerms_Bottom = 16,
        eResAdditional_OutSourserTerms_Bottom = 17,
        eResLine_FliEasePolicies = 18,
        AgencyOrder_RoomCancelPolicy = 19
    }

    public enum eResTermsSettings_LineType_t
    {
        TextAndImage = 1,
        BottomTextLine = 2,
        ImageLnk = 3,
        FileLink = 4
    }

    /// <summary>
    /// 0 is an ordinary line.
    /// </summary>
    public enum eResConfLineType_t
    {
        OnlyTime = 1
    }

    public enum eItemLinesTypes
    {
        eResQuotation = 1
    }

    /// <summary>
    /// Bits of a reservation line's iFlag column.
    /// </summary>
    public enum eFlag
    {
        Smoking = 1
    }
}
