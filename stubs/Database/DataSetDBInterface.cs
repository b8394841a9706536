// A stand-in for the hotel's SQL database and its stored procedures, which can't be had here.
// Every member selects, from in-memory tables the caller provides, the rows its parameters name;
// the grouped room lines are computed from the room lines.

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using EZCommon;

namespace GalvaRix.Stubs
{
    /// <summary>
    /// BCDBInterface over the named tables of a DataSet. Each member returns a fresh copy of the
    /// rows whose key columns equal its parameters; a missing table gives one empty table. Line
    /// types, join types and text kinds are stored as int. Tables and key columns (a line id of 0 or
    /// -1 selects all lines):
    /// ReservationHeaders: iItemId, iLineType, iOrderId; ReservationLines: the same and iLineId (also grouped);
    /// Adds: iItemId, iLineType, iOrderId, iReservationLineId;
    /// Coupons, NightPrices, MealsPlan, MonthlyPayments: iItemId, iReservationsLineId;
    /// MonthlyPayments_RoomExtras, MonthlyPayments_ResExtras, AddsTiming, Activities: iItemId, iAddsLineId;
    /// TblJoin: iItemId, iJoinType, iLeftId / iRightId; RoomCleanings: iItemId, iOrderId, iRoomId, iReservationsLineId;
    /// OrderBills: iItemId, iOrderId, iRoomId; tblRemarks, tblTexts: iItemId, iRefType, iRefId;
    /// Params: iItemId, sName, sValue (also sCheckInTime_Default and sCheckOutTime_Default);
    /// Items: iItemId, iClientsItemId, iParentItemId, iRealParentItemId, iInvoiceItemId;
    /// Texts: sKey, iLang, sText; Currencies: iCurrency, sSymbol; SubItems: iItemId, iSubItemId;
    /// Agents: iItemId, iAgentId; Users: iItemId, iClerkId; Countries: iItemId, iCountryId;
    /// tblStatus: iItemId, sStatusType, iStatusId; MarketingHeaders: iItemId, iMarketingLineId;
    /// ItemBranches: iItemId, iItemBranchId; Clients: iItemId, iClientId; Advertisers: iItemId, iAdvertiserId;
    /// Rooms: iItemId, iRoomId; CouponTypes: iItemId, iCouponId; Packages: iItemId, iPackageId, bVirtual;
    /// TaxSettings: iItemId, iTax; Extras: iItemId, iExtraId; ResTermsSettings, SpecialBoards: iItemId;
    /// ResHeaders, ResLines: iItemId, iOrderId, iLineType; ResLinesLines: the same and iLinesType;
    /// RoomsPaid: iItemId, iOrderId (cPaidSoFar sums its cInvoices, of one iReservationsLineId when given);
    /// InvoiceLines: iItemId, iOrderId, iLineId.
    /// </summary>
    public class DataSetDBInterface : BCDBInterface
    {
        private DataSet _dsTables;

        public DataSetDBInterface(DataSet dsTables)
        {
            _dsTables = dsTables;
        }

        /// <summary>Reads tables written by DataSet.WriteXml(path, XmlWriteMode.WriteSchema).</summary>
        public DataSetDBInterface(string sXmlPath)
        {
            _dsTables = new DataSet();
            _dsTables.ReadXml(sXmlPath, XmlReadMode.ReadSchema);
        }

        /// <summary>
        /// Copies the rows of sTable whose columns equal the given values into a new DataSet.
        /// aConditions holds column name and value pairs; a null value selects all.
        /// </summary>
        private DataSet dsSelect(string sTable, params object[] aConditions)
        {
            DataSet ds = new DataSet();
            DataTable tblSource = _dsTables.Tables[sTable];
            DataTable tbl = (tblSource == null) ? new DataTable(sTable) : tblSource.Clone();
            ds.Tables.Add(tbl);
            for (int i = 0; tblSource != null && i < tblSource.Rows.Count; i++)
            {
                if (IsMatch(tblSource.Rows[i], aConditions))
                    tbl.ImportRow(tblSource.Rows[i]);
            }
            return ds;
        }

        private static bool IsMatch(DataRow dr, object[] aConditions)
        {
            for (int i = 0; i < aConditions.Length; i += 2)
            {
                object oValue = aConditions[i + 1];
                if (oValue == null)
                    continue;
                object oCell = dr[(string)aConditions[i]];
                if (oCell == DBNull.Value || !oCell.Equals(Convert.ChangeType(oValue, oCell.GetType(), CultureInfo.InvariantCulture)))
                    return false;
            }
            return true;
        }

        private DataView dvSelect(string sTable, params object[] aConditions)
        {
            return new DataView(dsSelect(sTable, aConditions).Tables[0]);
        }

        private static string sFirstValue(DataSet ds, string sColumn)
        {
            return (ds.Tables[0].Rows.Count == 0) ? null : ds.Tables[0].Rows[0][sColumn].ToString();
        }

        private static object AllWhenNotPositive(int iLineId)
        {
            return (iLineId > 0) ? (object)iLineId : null;
        }

        // Reservation loading. iLang, bWithCPaid, eInvoiceType, bWithRoomingListDetails and bSelected
        // are ignored: the stand-in returns the same rows either way, with whatever columns (cPaid,
        // bStaff, ...) the caller's table holds.
        public override DataSet dsReservationFormHeader(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang)
        {
            return dsSelect("ReservationHeaders", "iItemId", iItemId, "iLineType", (int)eLineType, "iOrderId", iOrderId);
        }

        public override DataSet dsReservationFormLines(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang, int iReservationsLineId, bool bWithCPaid, eInvoiceType_t eInvoiceType, bool bWithRoomingListDetails)
        {
            return dsSelect("ReservationLines", "iItemId", iItemId, "iLineType", (int)eLineType, "iOrderId", iOrderId, "iLineId", AllWhenNotPositive(iReservationsLineId));
        }

        public override DataSet dsReservationFormLines(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang)
        {
            return dsSelect("ReservationLines", "iItemId", iItemId, "iLineType", (int)eLineType, "iOrderId", iOrderId);
        }

        /// <summary>
        /// The order's ReservationLines as the database groups them: lines with equal iSubItemId, bDorm,
        /// bMngByBed, dtStart, dtEnd, sCheckInTime, sCheckOutTime, cUnitPrice and cDiscount become one
        /// row, in the order of their first line. With daily rates in a Full fill the dates are no part
        /// of the key (the database then groups over the active periods). iRooms counts the lines;
        /// iAdults, iChilds, iInfants and cLinePrice are summed; bMaxbCoupon and bMinbCoupon are the
        /// largest and the smallest bCoupon. Other columns are those of the group's first line.
        /// </summary>
        public override DataSet dsReservationFormLines_GroupBy(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang, bool bIsDailyRates, eResFill_t eResFillType)
        {
            DataTable tblLines = dsReservationFormLines(iItemId, eLineType, iOrderId, iLang).Tables[0];
            DataTable tbl = tblLines.Clone();
            tbl.Columns.Add("iRooms", typeof(int));
            tbl.Columns.Add("bMaxbCoupon", typeof(bool));
            tbl.Columns.Add("bMinbCoupon", typeof(bool));
            List<string> lstKey = new List<string> { "iSubItemId", "bDorm", "bMngByBed", "sCheckInTime", "sCheckOutTime", "cUnitPrice", "cDiscount" };
            if (!bIsDailyRates || eResFillType != eResFill_t.Full)
                lstKey.AddRange(new[] { "dtStart", "dtEnd" });
            Dictionary<string, DataRow> dicGroups = new Dictionary<string, DataRow>();
            foreach (DataRow drLine in tblLines.Rows)
            {
                string sKey = string.Join("|", lstKey.ConvertAll(s => Convert.ToString(drLine[s], CultureInfo.InvariantCulture)));
                bool bCoupon = Convert.ToBoolean(drLine["bCoupon"]);
                DataRow drGroup;
                if (!dicGroups.TryGetValue(sKey, out drGroup))
                {
                    drGroup = tbl.Rows.Add(drLine.ItemArray);
                    drGroup["iRooms"] = 0;
                    drGroup["bMaxbCoupon"] = bCoupon;
                    drGroup["bMinbCoupon"] = bCoupon;
                    dicGroups.Add(sKey, drGroup);
                }
                else
                {
                    foreach (string sColumn in new[] { "iAdults", "iChilds", "iInfants", "cLinePrice" })
                        drGroup[sColumn] = Convert.ToDecimal(drGroup[sColumn]) + Convert.ToDecimal(drLine[sColumn]);
                    drGroup["bMaxbCoupon"] = (bool)drGroup["bMaxbCoupon"] || bCoupon;
                    drGroup["bMinbCoupon"] = (bool)drGroup["bMinbCoupon"] && bCoupon;
                }
                drGroup["iRooms"] = (int)drGroup["iRooms"] + 1;
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(tbl);
            return ds;
        }

        public override DataSet dsReservationFormCoupons(short iItemId, int iReservationsLineId)
        {
            return dsSelect("Coupons", "iItemId", iItemId, "iReservationsLineId", iReservationsLineId);
        }

        public override DataView dvTblJoin_ByLeftId(short iItemId, eJoinType_t eJoinType, int iLeftId)
        {
            return dvSelect("TblJoin", "iItemId", iItemId, "iJoinType", (int)eJoinType, "iLeftId", iLeftId);
        }

        public override DataView dvTblJoin_ByRightId(short iItemId, eJoinType_t eJoinType, int iRightId)
        {
            return dvSelect("TblJoin", "iItemId", iItemId, "iJoinType", (int)eJoinType, "iRightId", iRightId);
        }

        public override DataSet dsRoomCleanings(short iItemId, int iOrderId, short iRoomId, int iReservationsLineId)
        {
            return dsSelect("RoomCleanings", "iItemId", iItemId, "iOrderId", iOrderId, "iRoomId", iRoomId, "iReservationsLineId", iReservationsLineId);
        }

        public override DataSet dsOrderBills(short iItemId, int iOrderId, short iRoomId)
        {
            return dsSelect("OrderBills", "iItemId", iItemId, "iOrderId", iOrderId, "iRoomId", iRoomId);
        }

        public override DataSet dsRoomMonthlyPayments(short iItemId, int iReservationsLineId, eInvoiceType_t eInvoiceType)
        {
            return dsSelect("MonthlyPayments", "iItemId", iItemId, "iReservationsLineId", iReservationsLineId);
        }

        public override DataSet dsRoomMonthlyPayments_RoomExtras(short iItemId, int iAddsLineId, eInvoiceType_t eInvoiceType)
        {
            return dsSelect("MonthlyPayments_RoomExtras", "iItemId", iItemId, "iAddsLineId", iAddsLineId);
        }

        public override DataSet dsRoomMonthlyPayments_ResExtras(short iItemId, int iAddsLineId, eInvoiceType_t eInvoiceType)
        {
            return dsSelect("MonthlyPayments_ResExtras", "iItemId", iItemId, "iAddsLineId", iAddsLineId);
        }

        public override DataView dvResNightPrice(short iItemId, int iReservationsLineId)
        {
            return dvSelect("NightPrices", "iItemId", iItemId, "iReservationsLineId", iReservationsLineId);
        }

        public override DataSet dsRoomMealsPlan(short iItemId, int iReservationsLineId)
        {
            return dsSelect("MealsPlan", "iItemId", iItemId, "iReservationsLineId", iReservationsLineId);
        }

        public override DataView dvReservationFormAdds(short iItemId, eOrderLineType_t eLineType, int iOrderId, int iReservationsLineId, bool bSelected, bool bWithCPaid, eInvoiceType_t eInvoiceType)
        {
            return dvReservationFormAdds(iItemId, eLineType, iOrderId, iReservationsLineId, bSelected);
        }

        public override DataView dvReservationFormAdds(short iItemId, eOrderLineType_t eLineType, int iOrderId, bool bSelected)
        {
            return dvReservationFormAdds(iItemId, eLineType, iOrderId, 0, bSelected);
        }

        public override DataView dvReservationFormAdds(short iItemId, eOrderLineType_t eLineType, int iOrderId, int iReservationsLineId, bool bSelected)
        {
            return dvSelect("Adds", "iItemId", iItemId, "iLineType", (int)eLineType, "iOrderId", iOrderId, "iReservationLineId", AllWhenNotPositive(iReservationsLineId));
        }

        public override DataSet dsReservationFormAddsTiming(short iItemId, int iAddsLineId)
        {
            return dsSelect("AddsTiming", "iItemId", iItemId, "iAddsLineId", iAddsLineId);
        }

        public override DataSet dsActivities_ByAddsLine(short iItemId, int iAddsLineId)
        {
            return dsSelect("Activities", "iItemId", iItemId, "iAddsLineId", iAddsLineId);
        }

        public override DataSet dstblRemarks(short iItemId, etblTextRefType_t eRefType, int iRefId)
        {
            return dsSelect("tblRemarks", "iItemId", iItemId, "iRefType", (int)eRefType, "iRefId", iRefId);
        }

        public override DataSet dstblTexts(short iItemId, etblTextRefType_t eRefType, int iRefId)
        {
            return dsSelect("tblTexts", "iItemId", iItemId, "iRefType", (int)eRefType, "iRefId", iRefId);
        }

        // Item settings, texts and lookups. GetParam and GetParamLong give null for a missing name.
        public override string GetParam(short iItemId, string sName)
        {
            return sFirstValue(dsSelect("Params", "iItemId", iItemId, "sName", sName), "sValue");
        }

        public override string GetParamLong(short iItemId, string sName)
        {
            return GetParam(iItemId, sName);
        }

        public override CWhoAmI WhoAmI(short iItemId)
        {
            DataTable tbl = dsSelect("Items", "iItemId", iItemId).Tables[0];
            if (tbl.Rows.Count == 0)
                return null;
            CWhoAmI oWhoAmI = new CWhoAmI();
            oWhoAmI.iItemId = iItemId;
            oWhoAmI.iClientsItemId = Convert.ToInt16(tbl.Rows[0]["iClientsItemId"]);
            oWhoAmI.iParentItemId = Convert.ToInt16(tbl.Rows[0]["iParentItemId"]);
            oWhoAmI.iRealParentItemId = Convert.ToInt16(tbl.Rows[0]["iRealParentItemId"]);
            oWhoAmI.iInvoiceItemId = Convert.ToInt16(tbl.Rows[0]["iInvoiceItemId"]);
            return oWhoAmI;
        }

        /// <summary>A key with no text in the language gives the key itself.</summary>
        public override string Translate(string sKey, short iLang)
        {
            return sFirstValue(dsSelect("Texts", "sKey", sKey, "iLang", iLang), "sText") ?? sKey;
        }

        public override string Translate(string sKey, eLang_t eLang)
        {
            return Translate(sKey, (short)eLang);
        }

        public override string GetCurrencySymbol(short iCurrency)
        {
            return sFirstValue(dsSelect("Currencies", "iCurrency", iCurrency), "sSymbol") ?? "";
        }

        public override string sCheckInTime_Default(short iItemId)
        {
            return GetParam(iItemId, "sCheckInTime_Default");
        }

        public override string sCheckOutTime_Default(short iItemId)
        {
            return GetParam(iItemId, "sCheckOutTime_Default");
        }

        public override DataSet dsSubItems(short iItemId, int iSubItemId)
        {
            return dsSelect("SubItems", "iItemId", iItemId, "iSubItemId", iSubItemId);
        }

        public override DataSet dsAgents(short iClientsItemId, short iAgentId)
        {
            return dsSelect("Agents", "iItemId", iClientsItemId, "iAgentId", iAgentId);
        }

        public override DataSet dsUsers(short iItemId, short iClerkId)
        {
            return dsSelect("Users", "iItemId", iItemId, "iClerkId", iClerkId);
        }

        public override DataSet dsCountries(short iItemId, short iCountryId)
        {
            return dsSelect("Countries", "iItemId", iItemId, "iCountryId", iCountryId);
        }

        public override DataSet dstblStatus(short iItemId, string sStatusType, int iStatusId)
        {
            return dsSelect("tblStatus", "iItemId", iItemId, "sStatusType", sStatusType, "iStatusId", iStatusId);
        }

        public override DataView MarketingHeader(short iParentItemId, short iMarketingLineId)
        {
            return dvSelect("MarketingHeaders", "iItemId", iParentItemId, "iMarketingLineId", iMarketingLineId);
        }

        public override DataView dvItemBranches(short iItemId, short iItemBranchId)
        {
            return dvSelect("ItemBranches", "iItemId", iItemId, "iItemBranchId", iItemBranchId);
        }

        public override DataSet dsClientDetails(short iClientsItemId, int iClientId)
        {
            return dsSelect("Clients", "iItemId", iClientsItemId, "iClientId", iClientId);
        }

        public override DataSet dsAdvertisers(short iParentItemId, short iAdvertiserId)
        {
            return dsSelect("Advertisers", "iItemId", iParentItemId, "iAdvertiserId", iAdvertiserId);
        }

        public override DataSet dsRooms_Room(short iItemId, short iRoomId)
        {
            return dsSelect("Rooms", "iItemId", iItemId, "iRoomId", iRoomId);
        }

        public override DataSet dsCouponTypes(short iCouponItemId, short iCouponId)
        {
            return dsSelect("CouponTypes", "iItemId", iCouponItemId, "iCouponId", iCouponId);
        }

        public override bool IsVirtualPackage(short iItemId, short iPackageId)
        {
            DataTable tbl = dsSelect("Packages", "iItemId", iItemId, "iPackageId", iPackageId).Tables[0];
            return tbl.Rows.Count > 0 && Convert.ToBoolean(tbl.Rows[0]["bVirtual"]);
        }

        public override DataSet dsTaxSettings(short iItemId, short iTax)
        {
            return dsSelect("TaxSettings", "iItemId", iItemId, "iTax", iTax);
        }

        public override DataSet dsExtras(short iItemId, short iExtraId)
        {
            return dsSelect("Extras", "iItemId", iItemId, "iExtraId", iExtraId);
        }

        public override DataSet dsResTermsSettings(short iItemId)
        {
            return dsSelect("ResTermsSettings", "iItemId", iItemId);
        }

        public override DataSet dsSpecialBoards(short iItemId)
        {
            return dsSelect("SpecialBoards", "iItemId", iItemId);
        }

        // Order lines, payments and invoices. iInvoiceItemId, iType1 and iType2 are ignored: the
        // stand-in returns the same rows either way.
        public override DataSet dsResHeader(short iItemId, int iOrderId, short iLineType)
        {
            return dsSelect("ResHeaders", "iItemId", iItemId, "iOrderId", iOrderId, "iLineType", iLineType);
        }

        public override DataSet dsResLines(short iItemId, int iOrderId, short iLineType)
        {
            return dsSelect("ResLines", "iItemId", iItemId, "iOrderId", iOrderId, "iLineType", iLineType);
        }

        public override DataSet dsResLinesLines(short iItemId, int iOrderId, eOrderLineType_t eLineType, short iLinesType)
        {
            return dsSelect("ResLinesLines", "iItemId", iItemId, "iOrderId", iOrderId, "iLineType", (int)eLineType, "iLinesType", iLinesType);
        }

        public override DataSet dsRoomsPaid(short iInvoiceItemId, short iItemId, int iOrderId)
        {
            return dsSelect("RoomsPaid", "iItemId", iItemId, "iOrderId", iOrderId);
        }

        public override DataSet dsOrder_InvoiceLines(short iInvoiceItemId, short iItemId, int iOrderId, short iType1, short iType2, int iLineId)
        {
            return dsSelect("InvoiceLines", "iItemId", iItemId, "iOrderId", iOrderId, "iLineId", iLineId);
        }

        /// <summary>The sum of cInvoices as stored in RoomsPaid, with no currency conversion.</summary>
        public override decimal cPaidSoFar(short iItemId, int iOrderId, int iResLineId)
        {
            return cSumInvoices(dsSelect("RoomsPaid", "iItemId", iItemId, "iOrderId", iOrderId, "iReservationsLineId", iResLineId));
        }

        public override decimal cPaidSoFar(short iItemId, int iOrderId)
        {
            return cSumInvoices(dsSelect("RoomsPaid", "iItemId", iItemId, "iOrderId", iOrderId));
        }

        private static decimal cSumInvoices(DataSet ds)
        {
            decimal cSum = 0;
            foreach (DataRow dr in ds.Tables[0].Rows)
                cSum += Convert.ToDecimal(dr["cInvoices"]);
            return cSum;
        }
    }
}
