/*
 * Declares, as abstract methods, every query the reservation code makes of the hotel database,
 * returning DataSets, DataViews or plain values, and a subclass supplies the storage behind them.
 * The class holds no state of its own. Loaders such as CClient, CExtra, BCSpecialBoards,
 * CResTerms, CtblRemarkLine and ClstActivities each keep the implementation they are given. They
 * call it from Fill, GetBoard or LoadFromDB. FirstRow is the shared helper that turns a result
 * into its first row, or null.
 */
using System.Data;

using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// The hotel database as the reservation sees it. The caller hands an implementation in
    /// through BCReservation.DBInterface. Every result set is read from its first table.
    /// </summary>
    public abstract class BCDBInterface
    {
        /// <summary>Row 0 of a result's first table, or null when there is none.</summary>
        internal static DataRow FirstRow(DataSet ds)
        {
            // Checking null, the table count and the row count here lets each loader test one null
            // instead of three. CClient.Fill and CExtra.Fill return early on that null, and
            // CtblRemarkLine.FirstValue turns it into a null text.
            return (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) ? null : ds.Tables[0].Rows[0];
        }

        // Reservation loading
        public abstract DataSet dsReservationFormHeader(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang);
        /// <summary>iReservationsLineId -1 gives all room lines.</summary>
        public abstract DataSet dsReservationFormLines(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang, int iReservationsLineId, bool bWithCPaid, eInvoiceType_t eInvoiceType, bool bWithRoomingListDetails);
        public abstract DataSet dsReservationFormLines(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang);
        public abstract DataSet dsReservationFormLines_GroupBy(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang, bool bIsDailyRates, eResFill_t eResFillType);
        public abstract DataSet dsReservationFormCoupons(short iItemId, int iReservationsLineId);
        public abstract DataView dvTblJoin_ByLeftId(short iItemId, eJoinType_t eJoinType, int iLeftId);
        public abstract DataView dvTblJoin_ByRightId(short iItemId, eJoinType_t eJoinType, int iRightId);
        public abstract DataSet dsRoomCleanings(short iItemId, int iOrderId, short iRoomId, int iReservationsLineId);
        public abstract DataSet dsOrderBills(short iItemId, int iOrderId, short iRoomId);
        public abstract DataSet dsRoomMonthlyPayments(short iItemId, int iReservationsLineId, eInvoiceType_t eInvoiceType);
        public abstract DataSet dsRoomMonthlyPayments_RoomExtras(short iItemId, int iAddsLineId, eInvoiceType_t eInvoiceType);
        public abstract DataSet dsRoomMonthlyPayments_ResExtras(short iItemId, int iAddsLineId, eInvoiceType_t eInvoiceType);
        public abstract DataView dvResNightPrice(short iItemId, int iReservationsLineId);
        public abstract DataSet dsRoomMealsPlan(short iItemId, int iReservationsLineId);
        /// <summary>iReservationsLineId 0 (or -1) gives the extras of all lines.</summary>
        public abstract DataView dvReservationFormAdds(short iItemId, eOrderLineType_t eLineType, int iOrderId, int iReservationsLineId, bool bSelected, bool bWithCPaid, eInvoiceType_t eInvoiceType);
        public abstract DataView dvReservationFormAdds(short iItemId, eOrderLineType_t eLineType, int iOrderId, bool bSelected);
        public abstract DataView dvReservationFormAdds(short iItemId, eOrderLineType_t eLineType, int iOrderId, int iReservationsLineId, bool bSelected);
        public abstract DataSet dsReservationFormAddsTiming(short iItemId, int iAddsLineId);
        /// <summary>
        /// ClstActivities accepts a null result, or one with no tables, and then leaves its table
        /// null. The CResTerms and BCSpecialBoards readers instead index Tables[0] directly.
        /// </summary>
        public abstract DataSet dsActivities_ByAddsLine(short iItemId, int iAddsLineId);
        /// <summary>
        /// Read through CtblRemarkLine.FirstValue, which takes the sRemark column of the first row;
        /// dstblTexts below is read the same way for sText.
        /// </summary>
        public abstract DataSet dstblRemarks(short iItemId, etblTextRefType_t eRefType, int iRefId);
        public abstract DataSet dstblTexts(short iItemId, etblTextRefType_t eRefType, int iRefId);

        // Item settings, texts and lookups
        public abstract string GetParam(short iItemId, string sName);
        public abstract string GetParamLong(short iItemId, string sName);
        public abstract CWhoAmI WhoAmI(short iItemId);
        public abstract string Translate(string sKey, short iLang);
        public abstract string Translate(string sKey, eLang_t eLang);
        /// <summary>
        /// ByRoomLine.Xsl appends the symbol after the N2-formatted amount and a space, so a null
        /// symbol leaves only the trailing space.
        /// </summary>
        public abstract string GetCurrencySymbol(short iCurrency);
        public abstract string sCheckInTime_Default(short iItemId);
        public abstract string sCheckOutTime_Default(short iItemId);
        public abstract DataSet dsSubItems(short iItemId, int iSubItemId);
        public abstract DataSet dsAgents(short iClientsItemId, short iAgentId);
        public abstract DataSet dsUsers(short iItemId, short iClerkId);
        public abstract DataSet dsCountries(short iItemId, short iCountryId);
        public abstract DataSet dstblStatus(short iItemId, string sStatusType, int iStatusId);
        public abstract DataView MarketingHeader(short iParentItemId, short iMarketingLineId);
        public abstract DataView dvItemBranches(short iItemId, short iItemBranchId);
        /// <summary>
        /// CClient.Fill reads the name, e-mail, address, zip, id, phone, fax and remark columns,
        /// plus iCountryId, iLang and bNoVat, from the first row. The last three must not be
        /// DBNull, because Convert throws on it.
        /// </summary>
        public abstract DataSet dsClientDetails(short iClientsItemId, int iClientId);
        public abstract DataSet dsAdvertisers(short iParentItemId, short iAdvertiserId);
        public abstract DataSet dsRooms_Room(short iItemId, short iRoomId);
        public abstract DataSet dsCouponTypes(short iCouponItemId, short iCouponId);
        public abstract bool IsVirtualPackage(short iItemId, short iPackageId);
        public abstract DataSet dsTaxSettings(short iItemId, short iTax);
        /// <summary>
        /// CExtra.Fill reads bHidePackageLines, bOverLoadOnRoom and iDebitType from the first row.
        /// </summary>
        public abstract DataSet dsExtras(short iItemId, short iExtraId);
        /// <summary>
        /// CResTerms.Fill keeps Tables[0] of this result, so the result must hold at least one
        /// table. GetValues then filters its rows by iItemId, iLineType, iLang and the condition
        /// columns.
        /// </summary>
        public abstract DataSet dsResTermsSettings(short iItemId);
        /// <summary>
        /// BCSpecialBoards.GetBoard calls this on every lookup and scans Tables[0] for iBoardId,
        /// reading sBoardShortDesc, so the result needs at least one table.
        /// </summary>
        public abstract DataSet dsSpecialBoards(short iItemId);

        // Order lines, payments and invoices
        public abstract DataSet dsResHeader(short iItemId, int iOrderId, short iLineType);
        public abstract DataSet dsResLines(short iItemId, int iOrderId, short iLineType);
        public abstract DataSet dsResLinesLines(short iItemId, int iOrderId, eOrderLineType_t eLineType, short iLinesType);
        public abstract DataSet dsRoomsPaid(short iInvoiceItemId, short iItemId, int iOrderId);
        public abstract DataSet dsOrder_InvoiceLines(short iInvoiceItemId, short iItemId, int iOrderId, short iType1, short iType2, int iLineId);
        public abstract decimal cPaidSoFar(short iItemId, int iOrderId, int iResLineId);
        public abstract decimal cPaidSoFar(short iItemId, int iOrderId);
    }
}
