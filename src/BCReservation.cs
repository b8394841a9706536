/*
 * Holds a reservation's field values in an abstract partial class, together with a read-only
 * property that gathers the distinct extra ids found on its sub-items and at reservation level. A
 * write-only property stores the database interface in a protected field for derived code to use.
 * Clear resets a subset of the fields and empties the lists in place. Each Fill overload supplies
 * default arguments and forwards down a chain to a Fill overload that takes a trailing flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using EZCommon;

namespace GalvaRix
{
public abstract partial class BCReservation
{
    public short iItemId;
    public int iUserId;
    // Reservations
    public System.DateTime dtCreated;
    public System.DateTime dtUpdate;
    public string sDate;
    public short iNights;
    public short iRooms;
    public decimal cPrice;
    public decimal cVat;
    public decimal cCPI;
    public decimal cTax_0; // 0 - ZeroTax
    public decimal cTax_1;
    public decimal cTax_2;
    public short iCurrency;
    public bool bMonthly;
    public decimal cCommission;
    public decimal cDiscount;
    public decimal cPaid;
    public int iOrderId;
    public bool bVacancy;
    public bool bSalePrice;
    public short iChangeLevel;
    public short iPriceLevel;
    public string sSaleDesc = "";
    public string sRemark = "";
    public string sRemark2 = "";
    public string sCCard = "";
    public List<CSubItem> lstSubItems;
    public List<CAdd> lstAdds;
    public List<CSubItem> lstSubItems_GroupBy;
    public bool bPaid;
    public short iAgentId;
    public decimal cAgent;
    public int iPayClientId;
    public int iClientId;
    public int iSecondClientId;
    public int iContactId;
    public bool bPriceWithNoVat;
    public short iClerkId;
    public short iCancelClerkId;
    /// <summary>
    /// Starts at one rather than zero, so an amount multiplied by it is unchanged until a rate is
    /// set.
    /// </summary>
    public decimal cExchangeRate = decimal.One;
    public eOrderLineType_t eLineType;
    /// <summary>
    /// Defaults to READONLY until a caller sets another mode.
    /// </summary>
    public FormResMode_t eResMode = FormResMode_t.READONLY;
    public short iAdvertiserId;
    public int iAgentContact;
    public eOthHu_t eOTH_HU;
    public eTariffType_t eTariffType;
    public int iActiveDays;
    public ExtFlags Flags = new ExtFlags();
    /// <summary>
    /// Starts true, so a new instance counts its dates as changed.
    /// </summary>
    public bool bDatesChanged = true;
    public string sPrivateRemark = "";
    public string sChnlRemark = "";
    public short iMarketingLineId;
    public short iSelfCustFld_0;
    public short iSelfCustFld_1;
    public short iSelfCustFld_2;
    public short iSalesSegment;
    /// <summary>
    /// Starts at 1 rather than the default zero.
    /// </summary>
    public short iStatus = 1;
    public string sCheckinTime = "";
    public string sAgentOrderId = "";
    public short iBoardBase;
    public decimal cPropertyOwnerFixed;
    public decimal cAgentFixed;
    public string sPropertyOwnerRemark = "";
    public short iCallCntr_ItemId;
    public int iCallCntr_ClientId;
    public short iCallCntr_ClerkId;
    public CManualResPrice_List QutationPriceList;
    public string sKitchenRemark = "";
    public string sAdditionalReservationTerms_Header = "";
    public string sAdditionalReservationTerms_Body = "";
    public string sGroupName = "";
    public int iCompanyId;
    public DateTime dtReceived;
    public DateTime dtLastUpdate;
    // Form
    protected BCDBInterface _DBInterface;

    /// <summary>
    /// Returns each extra id once, whether it appears on a sub-item add or on a reservation-level
    /// add. For example, sub-item extras 5 and 7 plus reservation extras 7 and 9 give three ids: 5,
    /// 7 and 9. A null list at either level is treated as empty.
    /// </summary>
    public List<int> lstDistinctExtras
    {
        get
        {
            // Keys and values are both the extra id, and the key check is what drops duplicates.
            Dictionary<int, int> dicAdds = new Dictionary<int, int>();

            // The null test sits in the loop condition, so a null lstSubItems skips the loop
            // instead of throwing.
            for (int i = 0; lstSubItems != null && i < lstSubItems.Count; i++)
            {
                CSubItem theSubItem = lstSubItems[i];

                // Uses the same guard for each sub-item, since a sub-item's own adds list may be
                // null.
                for (int j = 0; theSubItem.lstAdds != null && j < theSubItem.lstAdds.Count; j++)
                {
                    CAdd theAdd = theSubItem.lstAdds[j];

                    if (!dicAdds.ContainsKey(theAdd.iExtraId))
                        dicAdds.Add(theAdd.iExtraId, theAdd.iExtraId);
                }
            }

            for (int i = 0; lstAdds != null && i < lstAdds.Count; i++)
            {
                CAdd theAdd = lstAdds[i];

                if (!dicAdds.ContainsKey(theAdd.iExtraId))
                    dicAdds.Add(theAdd.iExtraId, theAdd.iExtraId);
            }

            // Builds a new list on each get, so changes to the returned list do not alter the
            // reservation.
            return dicAdds.Values.ToList();
        }
    }
    public BCDBInterface DBInterface { set { _DBInterface = value; } }

    /// <summary>
    /// Only lstAdds is created here, so lstSubItems and lstSubItems_GroupBy stay null until
    /// assigned, which is why the code that reads them checks for null.
    /// </summary>
    protected BCReservation()
    {
        lstAdds = new List<CAdd>();
    }

    /// <summary>
    /// Fields not named here keep their values.
    /// </summary>
    public void Clear()
    {
        // The chained assignment sets all three fields to zero.
        this.iUserId =
        this.iAgentContact =
        this.iActiveDays = 0;

        this.iRooms = this.iNights = (short)0;
        this.cVat = this.cPrice = this.cCommission = decimal.Zero;
        this.iChangeLevel = 0;
        this.eTariffType = eTariffType_t.NIGHTS;
        this.eOTH_HU = eOthHu_t.NONE;

        // Lists are emptied rather than replaced, so any other holder of the same list sees it
        // empty, and a null list stays null.
        if (lstSubItems != null)
            lstSubItems.Clear();
        if (lstAdds != null)
            lstAdds.Clear();
        if (lstSubItems_GroupBy != null)
            lstSubItems_GroupBy.Clear();
    }

    /// <summary>
    /// Forwards with bWithCPaid false, eInvoiceType NONE, no rooming list details and a line id of
    /// 0.
    /// </summary>
    public bool Fill(short iParentItemId, short iItemId, eOrderLineType_t eLineType,
        int iOrderId, short iLang, ref System.Data.DataSet dsReservationFormLines, bool bMnthlyPay_CoordinatePayments, eResFill_t eResFillType)
    {
        return Fill(iParentItemId, iItemId, eLineType, iOrderId,
            iLang, ref dsReservationFormLines, false, eInvoiceType_t.NONE, false,
            bMnthlyPay_CoordinatePayments, 0, eResFillType);
    } // Fill

    /// <summary>
    /// Same as the previous overload, but passes the given line id through.
    /// </summary>
    public bool Fill(short iParentItemId, short iItemId, eOrderLineType_t eLineType,
        int iOrderId, short iLang, ref System.Data.DataSet dsReservationFormLines, bool bMnthlyPay_CoordinatePayments,
        int iReservationsLineId,
        eResFill_t eResFillType)
    {
        return Fill(iParentItemId, iItemId, eLineType, iOrderId,
            iLang, ref dsReservationFormLines, false, eInvoiceType_t.NONE, false,
            bMnthlyPay_CoordinatePayments, iReservationsLineId, eResFillType);
    } // Fill

    /// <summary>
    /// Keeps the caller's invoice and rooming options and uses 0 as the line id.
    /// </summary>
    public bool Fill(short iParentItemId, short iItemId, eOrderLineType_t eLineType,
        int iOrderId, short iLang,
        ref System.Data.DataSet dsReservationFormLines,
        bool bWithCPaid,
        eInvoiceType_t eInvoiceType,
        bool bWithRoomingListDetails,
        bool bMnthlyPay_CoordinatePayments,
        eResFill_t eResFillType)
    {
        return Fill(iParentItemId, iItemId, eLineType, iOrderId, iLang, ref dsReservationFormLines,
            bWithCPaid, eInvoiceType, bWithRoomingListDetails, bMnthlyPay_CoordinatePayments, 0, eResFillType);
    }

    /// <summary>
    /// Adds false as the final argument when forwarding.
    /// </summary>
    public bool Fill(short iParentItemId, short iItemId, eOrderLineType_t eLineType,
        int iOrderId, short iLang,
        ref System.Data.DataSet dsReservationFormLines,
        bool bWithCPaid,
        eInvoiceType_t eInvoiceType,
        bool bWithRoomingListDetails,
        bool bMnthlyPay_CoordinatePayments,
        int iReservationsLineId,
        eResFill_t eResFillType)
    {
        return Fill(iParentItemId, iItemId, eLineType, iOrderId, iLang, ref dsReservationFormLines,
            bWithCPaid, eInvoiceType, bWithRoomingListDetails, bMnthlyPay_CoordinatePayments,
            iReservationsLineId, eResFillType, false);
    }

}
}
