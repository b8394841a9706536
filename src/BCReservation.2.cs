/*
 * Loads one reservation form from the database into this business component through _DBInterface,
 * filling fields that other members read later. Fill reads the header row first, then the detail
 * lines with each line's coupons, cleanings, bills, monthly payments, night prices and meal plans,
 * then the grouped lines, then the extras. Each extra goes to a detail line or to the
 * reservation-level list. The order is required: the header settles bMonthly and the item id used
 * by every later query, and lines must exist before extras can be routed to them. Afterwards it
 * checks the active-days mode and loads stored remarks and terms texts.
 */
using EZCommon;
using EzModel.Data.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml.Serialization;

namespace GalvaRix
{
    /// <summary>
    /// Business Component of the reservation
    /// </summary>
    public abstract partial class BCReservation
    {
        /// <summary>
        /// Fill class members based on parameter
        /// </summary>
        /// <param name="iParentItemId">item id of res</param>
        /// <param name="iItemId">item id of adds</param>
        /// <param name="eLineType">booking or tentative</param>
        /// <param name="iOrderId">order id</param>
        /// <param name="iLang">language</param>
        /// <param name="dsReservationFormLines">Reservation form lines</param>
        /// <param name="bWithCPaid">with paid lines</param>
        /// <param name="eInvoiceType">actual or ezgo</param>
        /// <param name="bWithRoomingListDetails">with rooming list</param>
        /// <param name="bMnthlyPay_CoordinatePayments">with coordination</param>
        /// <param name="iReservationsLineId">reservations line id</param>
        /// <param name="eResFillType">se EZCommon.eResFill_t</param>
        /// <param name="bForceNotCycled">force next func to return result non cycled</param>
        /// <returns></returns>
        public Boolean Fill(Int16 iParentItemId, Int16 iItemId,
                            eOrderLineType_t eLineType, Int32 iOrderId,
                            Int16 iLang, ref DataSet dsReservationFormLines, Boolean bWithCPaid,
                            eInvoiceType_t eInvoiceType, Boolean bWithRoomingListDetails, Boolean bMnthlyPay_CoordinatePayments,
                            Int32 iReservationsLineId, eResFill_t eResFillType, Boolean bForceNotCycled)
        {
            // Only two places turn this false: a failure while building the extras, or any other
            // exception caught by the outer handler. All other errors are swallowed locally.
            Boolean retVal = true;
            // These three fields take the caller's values before any query runs. this.iItemId
            // keeps the value that was passed in even after the header overrides the local item id
            // below.
            this.iItemId = iItemId;
            this.iOrderId = iOrderId;
            this.eLineType = eLineType;
            // Holds each detail line's iResLineId in the same order the lines are added to
            // lstSubItems. A position in this list therefore matches a position in lstSubItems,
            // and the extras loop uses it to find the line an extra belongs to.
            ArrayList arResIdToPos = new ArrayList();
            // Becomes true when the header has a positive iActiveDays. It is passed to the
            // grouped-lines query and decides whether grouped lines keep their own dates.
            Boolean b_Is_Daily_Rates = false;
            DataSet ds;
            DataRow dr;

            try
            {
                // The header query must return at least one row. Reading Rows[0] on an empty table
                // throws, and the outer catch then returns false with no fields filled.
                ds = _DBInterface.dsReservationFormHeader(iItemId, eLineType, iOrderId, iLang);
                if (ds.Tables.Count > 0) ds.Tables[0].Rows.ToString();
                dr = ds.Tables[0].Rows[0];

                // The parameter hides the field of the same name, so this assigns the parameter,
                // not the field. Every later query in this method uses the item id stored in the
                // header row.
                iItemId = Convert.ToInt16(dr["iItemId"]);
                iClientId = Convert.ToInt32(dr["iClientId"]);
                iSecondClientId = Convert.ToInt32(dr["iSecondClientId"]);
                iContactId = Convert.ToInt32(dr["iContactId"]);
                DateTime dtStart = Convert.ToDateTime(dr["dtStart"]);
                CDateTime oDt = new CDateTime();
                // Stores the start date in CDateTime's string form in sDate. The active-days block
                // near the end parses it back with the same class.
                oDt.SetDate(dtStart);
                sDate = oDt.sDate;
                // The creation and update dates are optional. If the column is missing or cannot
                // be converted, the field keeps whatever value it already had.
                try { dtCreated = Convert.ToDateTime(dr["sdtOrder"]); } catch { }
                try { dtUpdate = Convert.ToDateTime(dr["dtUpdate"]); } catch { }
                iNights = Convert.ToInt16(dr["iNights"]);
                iRooms = Convert.ToInt16(dr["iRooms"]);
                cPrice = Convert.ToDecimal(dr["cPrice"]);
                cVat = Convert.ToDecimal(dr["cVat"]);
                cTax_0 = Convert.ToDecimal(dr["cTax_0"]);
                cTax_1 = Convert.ToDecimal(dr["cTax_1"]);
                cTax_2 = Convert.ToDecimal(dr["cTax_2"]);
                cCommission = Convert.ToDecimal(dr["cCommission"]);
                cDiscount = Convert.ToDecimal(dr["cDiscount"]);
                cPaid = Convert.ToDecimal(dr["cPaid"]);
                sRemark = dr["sRemark"].ToString();
                sRemark2 = dr["sRemark2"].ToString();
                sCCard = dr["sCCard"].ToString();
                sPrivateRemark = dr["sPrivateRemark"].ToString();
                sChnlRemark = dr["sChnlRemark"].ToString();
                iPriceLevel = Convert.ToInt16(dr["iPriceLevel"]);
                // A stored price level of 255 is kept in the field as -1. All other values are
                // copied as they are.
                if (iPriceLevel == 255) iPriceLevel = -1;
                iAgentId = Convert.ToInt16(dr["iAgentId"]);
                cAgent = Convert.ToDecimal(dr["cAgent"]);
                iStatus = Convert.ToInt16(dr["iStatus"]);
                iCompanyId = Convert.ToInt32(dr["iCompanyId"]);
                try { sCheckinTime = dr["sCheckinTime"].ToString(); } catch { }

                // The stored mode can hold values from either FormResMode_t or eResMode_t. The
                // switch below maps both onto a FormResMode_t and may also override the tariff
                // type or the OTH/HU setting read just before it.
                int ires_mode = Convert.ToInt32(dr["iResMode"]);

                eOTH_HU = (eOthHu_t)Convert.ToInt16(dr["iOTH_HU"]);
                eTariffType = (eTariffType_t)Convert.ToInt16(dr["iTariffType"]);

                // Values that are already form modes are copied straight across. Property and
                // PropertyMonthly force a Daily or Monthly tariff. The two apartment modes force
                // HU or OTH. Every one of these, and any unknown value, ends as OneLinesInGroup.
                switch (ires_mode)
                {
                    case (int)FormResMode_t.OneLinesInGroup:
                    case (int)FormResMode_t.OneLineInOneRes:
                    case (int)FormResMode_t.GroupWithManageRooms:
                        eResMode = (FormResMode_t)ires_mode;
                        break;
                    case (int)eResMode_t.Property:
                        eTariffType = eTariffType_t.Daily;
                        eResMode = FormResMode_t.OneLinesInGroup;
                        break;
                    case (int)eResMode_t.Apartments_HU:
                        eOTH_HU = eOthHu_t.HU;
                        eResMode = FormResMode_t.OneLinesInGroup;
                        break;
                    case (int)eResMode_t.Apartments_OTH:
                        eOTH_HU = eOthHu_t.OTH;
                        eResMode = FormResMode_t.OneLinesInGroup;
                        break;
                    case (int)eResMode_t.PropertyMonthly:
                        {
                            eTariffType = eTariffType_t.Monthly;
                            eResMode = FormResMode_t.OneLinesInGroup;
                        }
                        break;
                    default:
                        eResMode = FormResMode_t.OneLinesInGroup;
                        break;
                }
                // bMonthly follows the tariff type the switch settles on (a PropertyMonthly mode
                // makes it Monthly), and controls the monthly payment loads below.
                bMonthly = (eTariffType == eTariffType_t.Monthly);


                iCurrency = Convert.ToInt16(dr["iCurrency"]);
                cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
                iPayClientId = Convert.ToInt32(dr["iPayClientId"]);
                // The column is read as a number, and only the value 1 means the price excludes
                // VAT. Any other value leaves bPriceWithNoVat false.
                if (Convert.ToInt16(dr["bPriceWithNoVat"]) == 1) bPriceWithNoVat = true; else bPriceWithNoVat = false;
                iClerkId = Convert.ToInt16(dr["iClerkId"]);
                iAdvertiserId = Convert.ToInt16(dr["iAdvertiserId"]);
                sAgentOrderId = dr["sAgentOrderId"].ToString();
                iAgentContact = Convert.ToInt32(dr["iAgentContact"]);
                iActiveDays = Convert.ToInt32(dr["iActiveDays"]);
                // Any positive active-days count marks the reservation as using daily rates. A
                // value of 0 or less leaves this false.
                b_Is_Daily_Rates = (iActiveDays > 0);
                iMarketingLineId = Convert.ToInt16(dr["iMarketingLineId"]);
                iSelfCustFld_0 = Convert.ToInt16(dr["iSelfCustFld_0"]);
                iSelfCustFld_1 = Convert.ToInt16(dr["iSelfCustFld_1"]);
                iSelfCustFld_2 = Convert.ToInt16(dr["iSelfCustFld_2"]);
                iSalesSegment = Convert.ToInt16(dr["iSalesSegment"]);
                iBoardBase = Convert.ToInt16(dr["iBoardBase"]);
                cPropertyOwnerFixed = Convert.ToDecimal(dr["cPropertyOwnerFixed"]);
                cAgentFixed = Convert.ToDecimal(dr["cAgentFixed"]);
                iCallCntr_ItemId = Convert.ToInt16(dr["iCallCntr_ItemId"]);
                iCallCntr_ClientId = Convert.ToInt32(dr["iCallCntr_ClientId"]);
                iCallCntr_ClerkId = Convert.ToInt16(dr["iCallCntr_ClerkId"]);
                cCPI = Convert.ToDecimal(dr["cCPI"]);
                iCancelClerkId = Convert.ToInt16(dr["iCancelClerkId"]);

                Int32 i_flags = Convert.ToInt32(dr["iFlag"]);
                // Wraps the raw iFlag bit mask in ExtFlags so other members can query individual
                // bits.
                this.Flags = new ExtFlags(i_flags);

                this.sGroupName = Convert.ToString(dr["sAdds"]);

                this.iCompanyId = Convert.ToInt32(dr["iCompanyId"]);

                // Starts from the header's paid flag. The line loop below can only raise it to
                // true, never clear it.
                this.bPaid = Convert.ToBoolean(dr["bPaid"]);

                // The channel extension is read only when sChnlInfoExt holds text. An empty column
                // leaves dtReceived and dtLastUpdate unchanged.
                ChannelInfoExtension extObj = new ChannelInfoExtension();
                if (!String.IsNullOrEmpty(dr["sChnlInfoExt"].ToString()))
                {
                    EZCommon.EzSerializer<a> serz = new EZCommon.EzSerializer<a>();
                    // The stored text is deserialized into the extension's Container. The
                    // extension's Creation and TimeStamp values are then read from it.
                    extObj.Container = serz.Deserialize(dr["sChnlInfoExt"].ToString()) as a;
                    // When Creation is present, it becomes the received time and TimeStamp becomes
                    // the last update. Otherwise TimeStamp alone is used as the received time.
                    // Either value is parsed with DateTime.Parse in the current culture, so text
                    // it cannot parse throws to the outer catch.
                    if (!String.IsNullOrEmpty(extObj.Creation))
                    {
                        this.dtReceived = DateTime.Parse(extObj.Creation);
                        this.dtLastUpdate = DateTime.Parse(extObj.TimeStamp);
                    }
                    else
                    {
                        this.dtReceived = DateTime.Parse(extObj.TimeStamp);
                    }

                }

                // A positive reservations line id asks the query for that single line. Zero or a
                // negative id passes -1, which asks for every line. The same DataSet is handed
                // back to the caller through the ref parameter.
                ds = _DBInterface.dsReservationFormLines(iItemId, eLineType, iOrderId, iLang,
                                                         (iReservationsLineId > 0) ? iReservationsLineId : -1,
                                                         bWithCPaid, eInvoiceType, bWithRoomingListDetails);
                dsReservationFormLines = ds;

                // A GroupWithManageRooms reservation that has at least one detail line is treated
                // as OneLinesInGroup. Both the local mode and eResMode are updated.
                if (ires_mode == (int)FormResMode_t.GroupWithManageRooms && ds.Tables[0].Rows.Count > 0)
                {
                    ires_mode = (int)FormResMode_t.OneLinesInGroup;
                    eResMode = (FormResMode_t)ires_mode;
                }
                // Builds one CSubItem per detail row and appends it to lstSubItems, in row order.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    CSubItem oSubItem = new CSubItem();
                    oSubItem.iItemId = iItemId;
                    oSubItem.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    // A sub item id of 0 or less has no sub item row to draw from. Its name and
                    // alternate name are both set to "Unknown", and its dorm and manage-by-bed
                    // flags are forced to false further down.
                    if (oSubItem.iSubItemId > 0)
                    {
                        oSubItem.sName = dr["sName"].ToString();
                        oSubItem.sAltName = dr["sSubItemAltName"].ToString();
                    }
                    else
                    {
                        oSubItem.sName = oSubItem.sAltName = "Unknown";
                    }
                    oSubItem.iRooms = 100;
                    oSubItem.iMaxPersons = Convert.ToInt16(dr["iMaxPersons"]);
                    oSubItem.iAdults = Convert.ToInt16(dr["iAdults"]);
                    oSubItem.iChilds = Convert.ToInt16(dr["iChilds"]);
                    oSubItem.iInfants = Convert.ToInt16(dr["iInfants"]);
                    oSubItem.cPrice = Convert.ToDecimal(dr["cLinePrice"]);
                    oSubItem.dtStart = Convert.ToDateTime(dr["dtStart"]);
                    oSubItem.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    oSubItem.sCheckInTime = dr["sCheckInTime"].ToString();
                    oSubItem.sCheckOutTime = dr["sCheckOutTime"].ToString();
                    oSubItem.iPackageId = Convert.ToInt16(dr["iPackageId"]);
                    oSubItem.eBoardBase = (eBoardBase_t)Convert.ToInt32(dr["iBoardBase"]);
                    // Keeps the reservation's board base at the lowest positive board base found
                    // among its lines, or takes the line's value when the header had 0. For
                    // example, a header value of 3 and a line with 2 gives 2, and a later line
                    // with 0 leaves it at 2.
                    if (this.iBoardBase == 0 || (int)oSubItem.eBoardBase > 0 && Convert.ToInt32(this.iBoardBase) > (Int32)oSubItem.eBoardBase)
                        this.iBoardBase = (Int16)oSubItem.eBoardBase;
                    oSubItem.bBlock = Convert.ToBoolean(dr["bBlock"]);
                    try { oSubItem.cEzgoCommission = Convert.ToDecimal(dr["cEzgoCommission"]); }
                    catch { oSubItem.cEzgoCommission = 0; }
                    oSubItem.bPaid = Convert.ToBoolean(dr["bPaid"]);
                    // The paid amount and the staff flag are read only when the caller asked for
                    // them. The query may not return those columns otherwise.
                    if (bWithCPaid) oSubItem.cPaid = Convert.ToDecimal(dr["cPaid"]);
                    if (bWithRoomingListDetails) oSubItem.bStaff = Convert.ToBoolean(dr["bStaff"]);
                    // If any line is paid, the whole reservation is marked paid.
                    if (oSubItem.bPaid) bPaid = true;
                    oSubItem.iLineId = Convert.ToInt32(dr["iLineId"]);
                    oSubItem.bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                    // The smoking flag is the Smoking bit of the line's iFlag mask. Any other bits
                    // are ignored here.
                    oSubItem.bSmoking = ((Convert.ToInt32(dr["iFlag"]) & (int)eFlag.Smoking) > 0);

                    #region
                    DataSet oCouponsDs = null;
                    // Coupons are loaded for each line by its line id. The list is cleared first,
                    // so only the rows from this query remain.
                    oCouponsDs = _DBInterface.dsReservationFormCoupons(iItemId, oSubItem.iLineId);

                    oSubItem.lstCoupons.Clear();
                    if (oCouponsDs != null)
                    {
                        for (int j = 0; j < oCouponsDs.Tables[0].Rows.Count; j++)
                        {
                            CCoupon oCoupon = new CCoupon();
                            oCoupon.iReservationLineId = oSubItem.iLineId;
                            oCoupon.iLineId = Convert.ToInt16(oCouponsDs.Tables[0].Rows[j]["iLineId"]);
                            oCoupon.iCouponItemId = Convert.ToInt16(oCouponsDs.Tables[0].Rows[j]["iCouponItemId"]);
                            // A coupon row with item id 0 is attributed to the caller's parent
                            // item id.
                            if (oCoupon.iCouponItemId == 0)
                                oCoupon.iCouponItemId = iParentItemId;
                            oCoupon.iCouponId = Convert.ToInt16(oCouponsDs.Tables[0].Rows[j]["iCouponId"]);
                            oCoupon.sCouponNo = oCouponsDs.Tables[0].Rows[j]["sCouponNo"].ToString();
                            // The coupon value comes from sValue2 and falls back to 0 when that
                            // column cannot be converted to a decimal.
                            try { oCoupon.cValue = Convert.ToDecimal(oCouponsDs.Tables[0].Rows[j]["sValue2"]); }
                            catch { oCoupon.cValue = 0; }
                            oSubItem.lstCoupons.Add(oCoupon);
                        }
                    }
                    #endregion

                    oSubItem.iResLineId = Convert.ToInt16(dr["iResLineId"]);
                    oSubItem.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                    oSubItem.iClientId = Convert.ToInt32(dr["iClientId"]);
                    // Rooming-list client ids are joined only when the line has a positive client
                    // id. They are appended to lstClientIds in the order the join view returns
                    // them.
                    if (oSubItem.iClientId > 0)
                    {
                        DataView oQNames = _DBInterface.dvTblJoin_ByLeftId(oSubItem.iItemId,
                                                                           eJoinType_t.ReservRoomringList_Client,
                                                                           oSubItem.iLineId);
                        for (int j = 0; j < oQNames.Count; j++)
                            oSubItem.lstClientIds.Add(Convert.ToInt32(oQNames[j]["iRightId"]));
                    }
                    oSubItem.eNoVat = (eNoVat_t)Convert.ToInt32(dr["eNoVat"]);
                    // When rooming-list details are loaded and eNoVat is still Unknown, the value
                    // falls back to the iNoVat column.
                    if (bWithRoomingListDetails && oSubItem.eNoVat == eNoVat_t.Unknown)
                        oSubItem.eNoVat = (eNoVat_t)(Convert.ToInt32(dr["iNoVat"]));
                    oSubItem.sRemark = dr["sRemark"].ToString();
                    oSubItem.sOperationRemark = dr["sOperationRemark"].ToString();
                    // Unit price and discount are optional columns. Either one becomes 0 when it
                    // is missing or cannot be converted.
                    try { oSubItem.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]); }
                    catch { oSubItem.cUnitPrice = 0; }
                    try { oSubItem.cDiscount = Convert.ToDecimal(dr["cDiscount"]); }
                    catch { oSubItem.cDiscount = 0; }
                    oSubItem.iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
                    if (oSubItem.iSubItemId > 0)
                    {
                        oSubItem.bDorm = Convert.ToBoolean(dr["bDorm"]);
                        oSubItem.bMngByBed = Convert.ToBoolean(dr["bMngByBed"]);
                    }
                    else
                    {
                        oSubItem.bMngByBed = oSubItem.bDorm = false;
                    }

                    #region -- Room Cleanings --
                    // Cleanings are looked up by order, room and line. Each loaded cleaning gets
                    // the order and room of this line and a line status of 1.
                    DataSet dsCleanings = _DBInterface.dsRoomCleanings(iItemId, iOrderId, oSubItem.iRoomId, oSubItem.iLineId);
                    for (int j = 0; j < dsCleanings.Tables[0].Rows.Count; j++)
                    {
                        BCCleaningLine obj = new BCCleaningLine();
                        obj.iCleaningId = Convert.ToInt32(dsCleanings.Tables[0].Rows[j]["iCleaningId"]);
                        obj.iCleanId = Convert.ToInt16(dsCleanings.Tables[0].Rows[j]["iCleanId"]);
                        obj.iOrderId = iOrderId;
                        obj.iRoomId = oSubItem.iRoomId;
                        obj.iTimingType = Convert.ToInt32(dsCleanings.Tables[0].Rows[j]["iTimingType"]);
                        obj.iTimingTypeValue = Convert.ToInt32(dsCleanings.Tables[0].Rows[j]["iTimingTypeValue"]);
                        obj.dtDate = Convert.ToDateTime(dsCleanings.Tables[0].Rows[j]["dtDate"]);
                        obj.iLineStatus = 1;
                        oSubItem.lstCleanings.Add(obj);
                    }
                    #endregion


                    #region -- Room Bills --
                    // Bills are looked up by order and room only, not by line. Two lines that
                    // share a room therefore each receive the same bill rows. The amount comes
                    // from the cOnHotel column.
                    DataSet dsBills = _DBInterface.dsOrderBills(iItemId, iOrderId, oSubItem.iRoomId);
                    for (int j = 0; j < dsBills.Tables[0].Rows.Count; j++)
                    {
                        BCOrderBillLine obj = new BCOrderBillLine();
                        obj.iLineId = Convert.ToInt32(dsBills.Tables[0].Rows[j]["iLineId"]);
                        obj.iBillId = Convert.ToInt16(dsBills.Tables[0].Rows[j]["iBillId"]);
                        obj.iOrderId = iOrderId;
                        obj.iRoomId = oSubItem.iRoomId;
                        obj.iWhoPays = Convert.ToInt16(dsBills.Tables[0].Rows[j]["iWhoPays"]);
                        obj.cAmount = Convert.ToDecimal(dsBills.Tables[0].Rows[j]["cOnHotel"]);
                        obj.iLineStatus = 1;
                        oSubItem.lstBills.Add(obj);
                    }
                    #endregion

                    #region -- Room Monthly payments --

                    // Monthly payment rows are loaded only for Monthly tariffs, as settled from
                    // the header. A null DataSet simply yields no payment lines.
                    if (bMonthly)
                    {
                        DataSet oDataSet = _DBInterface.dsRoomMonthlyPayments(iItemId, oSubItem.iLineId, eInvoiceType);

                        for (int j = 0; oDataSet != null && j < oDataSet.Tables[0].Rows.Count; j++)
                        {
                            CResMonthlyPaymentLine oLine = new CResMonthlyPaymentLine();

                            oLine.iPaymentIndex = Convert.ToInt32(oDataSet.Tables[0].Rows[j]["iPaymentIndex"]);

                            // The stored amount text uses '.' as its decimal point. It is
                            // rewritten with the current culture's separator before conversion,
                            // because Convert.ToDecimal parses with the current culture.
                            string str1 = oDataSet.Tables[0].Rows[j]["sValue"].ToString();
                            // 7 divided by 2 is 3.5, which "N2" formats as "3.50" or "3,50". The
                            // character at index 1 is therefore the current culture's decimal
                            // separator, and every '.' in the stored text is replaced with it.
                            decimal cAmount = Convert.ToDecimal(7) / Convert.ToDecimal(2);
                            string str2 = cAmount.ToString("N2").Substring(1, 1);
                            str1 = str1.Replace(".", str2);
                            try
                            {
                                // When the text still cannot be converted, the amount keeps its
                                // default value.
                                oLine.cAmount = Convert.ToDecimal(str1);
                            }
                            catch
                            {
                            }


                            decimal tempValue = 0;
                            try { tempValue = Convert.ToDecimal(oDataSet.Tables[0].Rows[j]["cPaid_ByClient"]); }
                            catch { }
                            // A positive client-paid amount is kept as it is and sets the invoice
                            // key to the fixed value 999999999. Otherwise the invoice key comes
                            // from iInvoiceId when that column is not null. Any positive key then
                            // marks the full amount as paid by the client.
                            if (tempValue > 0)
                            {
                                oLine.cPaid_ByClient = tempValue;
                                oLine.iInvoiceInternalKey = 999999999;
                            }
                            else
                            {
                                if (oDataSet.Tables[0].Rows[j].IsNull("iInvoiceId") == false)
                                    oLine.iInvoiceInternalKey = Convert.ToInt32(oDataSet.Tables[0].Rows[j]["iInvoiceId"]);
                                if (oLine.iInvoiceInternalKey > 0)
                                    oLine.cPaid_ByClient = oLine.cAmount;
                            }


                            // Payment n falls n months after the line's start date. With
                            // coordinated payments, every payment after the first moves to the
                            // first day of its month. For example, a line starting on 15 January
                            // gives index 2 on 15 March, which becomes 1 March; index 0 stays on
                            // 15 January.
                            oLine.dtDate = oSubItem.dtStart.AddMonths(oLine.iPaymentIndex);
                            if (bMnthlyPay_CoordinatePayments && oLine.iPaymentIndex > 0)
                                oLine.dtDate = oLine.dtDate.AddDays((-1) * oLine.dtDate.Day + 1);

                            oSubItem.lstMonthlyPayments.Add(oLine);
                        }
                    }
                    #endregion

                    #region -- Room Night Prices --
                    // Night prices are appended in the order the view returns them. The list
                    // object is created on the first row, so a line with no night prices keeps a
                    // null ResNightPriceList.
                    DataView dvNightPrices = _DBInterface.dvResNightPrice(iItemId, oSubItem.iLineId);
                    for (int j = 0; j < dvNightPrices.Count; j++)
                    {
                        CResNightPrice oLine = new CResNightPrice();
                        oLine.iItemId = Convert.ToInt16(dvNightPrices[j]["iItemId"]);
                        oLine.iReservationsLineId = Convert.ToInt32(dvNightPrices[j]["iReservationsLineId"]);
                        oLine.iIndex = Convert.ToInt16(dvNightPrices[j]["iNightIndex"]);
                        oLine.iAdults = Convert.ToInt16(dvNightPrices[j]["iAdults"]);
                        oLine.iChilds = Convert.ToInt16(dvNightPrices[j]["iChilds"]);
                        oLine.iInfants = Convert.ToInt16(dvNightPrices[j]["iInfants"]);
                        // A board base that cannot be converted becomes 0. The channel rate
                        // likewise becomes an empty string when it cannot be read.
                        try { oLine.eBoardBase = (eBoardBase_t)Convert.ToInt32(dvNightPrices[j]["iBoardBase"]); }
                        catch { oLine.eBoardBase = 0; }
                        oLine.cPrice = Convert.ToDecimal(dvNightPrices[j]["cPrice"]);

                        if (oSubItem.ResNightPriceList == null)
                        {
                            oSubItem.ResNightPriceList = new CResNightPriceList(_DBInterface);
                            oSubItem.ResNightPriceList.lst = new ArrayList();
                        }
                        try { oLine.sChnlRate = dvNightPrices[j]["sChnlRate"].ToString(); }
                        catch { oLine.sChnlRate = ""; }
                        oSubItem.ResNightPriceList.lst.Add(oLine);
                    }

                    #endregion
                    #region -- Room Meals Plan --
                    // Meal plan rows are read per line. The plan object is created on the first
                    // row, so a line without meal rows keeps a null MealsPlan.
                    DataSet dsMeals = _DBInterface.dsRoomMealsPlan(iItemId, oSubItem.iLineId);
                    for (int j = 0; j < dsMeals.Tables[0].Rows.Count; j++)
                    {
                        CMealPlanLine oLine = new CMealPlanLine();
                        oLine.iItemId = Convert.ToInt16(dsMeals.Tables[0].Rows[j]["iItemId"]);
                        oLine.iReservationsLineId = Convert.ToInt32(dsMeals.Tables[0].Rows[j]["iReservationsLineId"]);
                        oLine.iIndex = Convert.ToInt16(dsMeals.Tables[0].Rows[j]["iIndex"]);
                        oLine.iMeals = Convert.ToInt16(dsMeals.Tables[0].Rows[j]["iMeals"]);

                        if (oSubItem.MealsPlan == null)
                        {
                            oSubItem.MealsPlan = new CMealsPlan(_DBInterface);
                            oSubItem.MealsPlan.lst = new ArrayList();
                        }

                        // Places each meal row at list position iIndex. While the list holds fewer
                        // than iIndex entries, placeholder lines are added whose iIndex equals their
                        // position. For example, if row 0 is added and then a row of index 3 comes
                        // with a count of 1, the placeholders at index 1 and 2 are added before it.
                        while (oLine.iIndex > oSubItem.MealsPlan.lst.Count)
                        {
                            CMealPlanLine oTmpLine = new CMealPlanLine();
                            oTmpLine.iItemId = Convert.ToInt16(dsMeals.Tables[0].Rows[j]["iItemId"]);
                            oTmpLine.iReservationsLineId = Convert.ToInt32(dsMeals.Tables[0].Rows[j]["iReservationsLineId"]);
                            oTmpLine.iIndex = Convert.ToInt16(oSubItem.MealsPlan.lst.Count);
                            oSubItem.MealsPlan.lst.Add(oTmpLine);
                        }
                        oSubItem.MealsPlan.lst.Add(oLine);
                    }
                    #endregion

                    // lstSubItems is created when the first detail line arrives. If there are no
                    // detail rows and it was null, it stays null.
                    if (this.lstSubItems == null)
                        this.lstSubItems = new System.Collections.Generic.List<CSubItem>();



                    this.lstSubItems.Add(oSubItem);
                    // Records this line's iResLineId at the same position the sub item now holds
                    // in lstSubItems.
                    arResIdToPos.Add(oSubItem.iResLineId);
                }

                // The grouped query returns the lines summarised by sub item, using the
                // daily-rates flag and the fill type. Each row becomes a separate CSubItem in
                // lstSubItems_GroupBy.
                ds = _DBInterface.dsReservationFormLines_GroupBy(iItemId, eLineType, iOrderId, iLang, b_Is_Daily_Rates, eResFillType);

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    Int32 i_SubItemId_curr = Convert.ToInt32(dr["iSubItemId"]);
                    Boolean bAddRow = true;
                    // When a single line was requested, only grouped rows with the same sub item
                    // id as the first loaded line are kept. If no line was loaded, lstSubItems[0]
                    // throws and the outer catch returns false.
                    if (iReservationsLineId > 0)
                    {
                        bAddRow = (i_SubItemId_curr == lstSubItems[0].iSubItemId);
                    }
                    if (bAddRow)
                    {
                        CSubItem oSubItem = new CSubItem();
                        oSubItem.iItemId = iItemId;
                        oSubItem.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                        oSubItem.bDorm = Convert.ToBoolean(dr["bDorm"]);
                        oSubItem.bMngByBed = Convert.ToBoolean(dr["bMngByBed"]);
                        oSubItem.iRooms = Convert.ToInt16(dr["iRooms"]);
                        // Grouped rows keep their own start and end dates unless the reservation
                        // uses daily rates and a Full fill was requested. In that case both dates
                        // keep their defaults.
                        if (!b_Is_Daily_Rates || eResFillType != eResFill_t.Full)
                        {
                            oSubItem.dtStart = Convert.ToDateTime(dr["dtStart"]);
                            oSubItem.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                        }
                        oSubItem.iAdults = Convert.ToInt16(dr["iAdults"]);
                        oSubItem.iChilds = Convert.ToInt16(dr["iChilds"]);
                        oSubItem.iInfants = Convert.ToInt16(dr["iInfants"]);
                        oSubItem.sCheckInTime = dr["sCheckInTime"].ToString();
                        oSubItem.sCheckOutTime = dr["sCheckOutTime"].ToString();
                        oSubItem.cPrice = Convert.ToDecimal(dr["cLinePrice"]);
                        try { oSubItem.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]); }
                        catch { oSubItem.cUnitPrice = 0; }
                        try { oSubItem.cDiscount = Convert.ToDecimal(dr["cDiscount"]); }
                        catch { oSubItem.cDiscount = 0; }
                        try
                        {
                            // bCoupon is set only when the group's highest and lowest coupon
                            // values agree, meaning every line in the group has the same value.
                            // Mixed groups and missing columns leave the default.
                            if (Convert.ToBoolean(dr["bMaxbCoupon"]) == Convert.ToBoolean(dr["bMinbCoupon"]))
                            {
                                oSubItem.bCoupon = Convert.ToBoolean(dr["bMaxbCoupon"]);
                            }
                        }
                        catch { }
                        if (this.lstSubItems_GroupBy == null)
                            this.lstSubItems_GroupBy = new System.Collections.Generic.List<CSubItem>();

                        this.lstSubItems_GroupBy.Add(oSubItem);
                    }
                }

                DataView dv = null;
                // The extras query is limited to the first loaded line's id when a single line was
                // requested. Otherwise 0 is passed.
                if (iReservationsLineId > 0)
                {
                    dv = _DBInterface.dvReservationFormAdds(iItemId, eLineType, iOrderId, lstSubItems[0].iLineId, false, bWithCPaid, eInvoiceType);
                }
                else
                {
                    dv = _DBInterface.dvReservationFormAdds(iItemId, eLineType, iOrderId, 0, false, bWithCPaid, eInvoiceType);
                }
                Boolean b = false;
                // Adds a helper column to the underlying table to hold a full date and time for
                // each extra. The extras are sorted on this column below.
                dv.Table.Columns.Add("dtFullValue", typeof(System.DateTime));
                for (int oo = 0; oo < dv.Count; oo++)
                {
                    var dv1 = dv[oo];
                    b = false;
                    // A row keeps the 2001-01-01 fallback when dtValue cannot be read or its time
                    // text cannot be parsed. That places such rows before any row with a later
                    // date once the view is sorted.
                    DateTime olddate = Convert.ToDateTime("2001-01-01");
                    try
                    {
                        b = Convert.ToBoolean(dv1["bTiming"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        olddate = Convert.ToDateTime(dv1["dtValue"]);
                        // Untimed extras sort by dtValue alone. Timed extras combine the short
                        // date with the first '~'-separated part of sAdds. For example, a date of
                        // 3 May with sAdds "10:30~12:00" sorts as 3 May 10:30.
                        if (!b)
                        {
                            dv1["dtFullValue"] = olddate;
                        }
                        else
                        {
                            try
                            {
                                var sres = dv1["sAdds"].ToString().Split('~');
                                if (sres.Length > 0)
                                {
                                    dv1["dtFullValue"] = Convert.ToDateTime(olddate.ToShortDateString() + " " + sres[0]);
                                }
                            }
                            catch
                            {
                                dv1["dtFullValue"] = Convert.ToDateTime("2001-01-01");
                            }
                        }
                    }
                    catch
                    {
                        dv1["dtFullValue"] = Convert.ToDateTime("2001-01-01");
                    }
                }
                // The setting is compared without regard to case, and only the text "true" enables
                // realize codes for the extras.
                var sdisRealizeCmdNum = _DBInterface.GetParam(iItemId, "bDisplay_RealizeCode");

                // Sorting the view reorders the rows the next loop reads, so extras are built in
                // ascending full-date order.
                dv.Sort = "dtFullValue";

                try
                {
                    for (int i = 0; i < dv.Count; i++)
                    {
                        CAdd oAdd = new CAdd();
                        DataRowView drAdd = dv[i];
                        oAdd.iItemId = Convert.ToInt16(drAdd["iItemId"]);
                        oAdd.iExtraId = Convert.ToInt16(drAdd["iExtraId"]);
                        oAdd.iCurrency = Convert.ToInt16(drAdd["iCurrency"]);
                        oAdd.cPrice = Convert.ToDecimal(drAdd["cAdds"]);
                        oAdd.cEzgoCommission = Convert.ToDecimal(drAdd["cEzgoCommission"]);
                        // The paid flag is read as a number, and only 1 counts as paid. Coupons
                        // below are read the same way.
                        oAdd.bPaid = ((Convert.ToInt32(drAdd["bPaid"]) == 1) ? true : false);
                        if (bWithCPaid)
                            oAdd.cPaid = Convert.ToDecimal(drAdd["cPaid"]);
                        oAdd.iLineId = Convert.ToInt32(drAdd["iLineId"]);
                        oAdd.iResLineId = Convert.ToInt16(drAdd["iResLineId"]);
                        oAdd.iQty = Convert.ToInt16(drAdd["iQty"]);
                        oAdd.cUnitPrice = Convert.ToDecimal(drAdd["cUnitPrice"]);
                        oAdd.cDiscount = Convert.ToDecimal(drAdd["cDiscount"]);
                        oAdd.iQty_Adult = Convert.ToInt16(drAdd["iQty_Adult"]);
                        oAdd.cUnitPrice_Adult = Convert.ToDecimal(drAdd["cUnitPrice_Adult"]);
                        oAdd.iQty_Child = Convert.ToInt16(drAdd["iQty_Child"]);
                        // An extra with a quantity but no adult or child split is treated as all
                        // adults at the plain unit price. For example, iQty 3 with both splits 0
                        // becomes 3 adults.
                        if (oAdd.iQty_Adult + oAdd.iQty_Child == 0 && oAdd.iQty > 0)
                        {
                            oAdd.iQty_Adult = oAdd.iQty;
                            oAdd.cUnitPrice_Adult = oAdd.cUnitPrice;
                        }
                        oAdd.cUnitPrice_Child = Convert.ToDecimal(drAdd["cUnitPrice_Child"]);
                        oAdd.eExtraType = (eExtraType_t)Convert.ToInt16(drAdd["iExtraType"]);
                        oAdd.eDebitType = (eDebitType_t)Convert.ToInt32(drAdd["iDebitType"]);
                        oAdd.eAddsDebitType = (eDebitType_t)Convert.ToInt32(drAdd["iAddsDebitType"]);
                        // For open-debit extras, a Full fill shows sAdds as stored. Other fill
                        // types show the extra's description plus the first two ';' parts of
                        // sAdds. For example, "Spa" with "10;12" gives "Spa - 10-12". When there
                        // is only one part or the second is empty, just the description is shown.
                        if (oAdd.eDebitType == eDebitType_t.OpenDebit)
                        {
                            if (eResFillType == eResFill_t.Full)
                            {
                                oAdd.sDesc = Convert.ToString(drAdd["sAdds"]);
                            }
                            else
                            {
                                string str1 = "";
                                string str2 = "";
                                try
                                {
                                    string hur = Convert.ToString(drAdd["sAdds"]);
                                    if (hur != null && hur.Length > 0)
                                    {
                                        string[] hurs = hur.Split(Convert.ToChar(";"));
                                        if (hurs.Length > 1)
                                        {
                                            str1 = hurs[0];
                                            str2 = hurs[1];
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                oAdd.sDesc = Convert.ToString(drAdd["sExtraDesc"]) +
                                    ((str2.Length > 0) ? (" - " + str1 + "-" + str2) : "");
                            }
                        }
                        else
                        if (oAdd.eDebitType == eDebitType_t.Activity || oAdd.eDebitType == eDebitType_t.DayTimingActivity)
                        {
                            if (eResFillType == eResFill_t.Full)
                            {
                                oAdd.sDesc = Convert.ToString(drAdd["sAdds"]);
                            }
                            else
                            {
                                oAdd.sDesc = Convert.ToString(drAdd["sExtraDesc"]);
                            }
                        }
                        else
                        {
                            oAdd.sDesc = Convert.ToString(drAdd["sExtraDesc"]);
                        }

                        if (!string.IsNullOrEmpty(sdisRealizeCmdNum) && sdisRealizeCmdNum.ToLower() == "true")
                        {
                            string idline = drAdd["iLineId"].ToString();
                            var createTime = Convert.ToDateTime(drAdd["dtCreated"]);
                            string secvalue = string.Format("{0}{1}{2}", (short)1, createTime.Second.ToString("00"), idline);
                            EzEncryptor encryptor = new EzEncryptor();
                            var code = createTime.Second;
                            var orginstr = string.Format("{0}{1}", code.ToString("00"), encryptor.SoftlyEncryptDigits(secvalue, code));
                            oAdd.sRealizeCode = orginstr;
                        }


                        oAdd.dtValue = Convert.ToDateTime(drAdd["dtValue"]);
                        oAdd.sRemark = Convert.ToString(drAdd["sRemark"]);
                        oAdd.bCoupon = ((Convert.ToInt32(drAdd["bCoupon"]) == 1) ? true : false);
                        // Coupon details are read only for coupon extras. A coupon item id of 0 is
                        // attributed to the parent item, as with line coupons.
                        if (oAdd.bCoupon)
                        {
                            oAdd.iCouponItemId = Convert.ToInt16(drAdd["iCouponItemId"]);
                            if (oAdd.iCouponItemId == 0)
                                oAdd.iCouponItemId = iParentItemId;
                            oAdd.iCouponId = Convert.ToInt16(drAdd["iCouponId"]);
                            oAdd.sCouponNo = drAdd["sCouponNo"].ToString();
                        }
                        // Meal extras get their per-date adult and child counts from the timing
                        // query. The list is cleared first, so only rows from this query remain.
                        if (EZCommon.CMisc.IsMeal(oAdd.eExtraType))
                        {
                            DataSet oTiming = _DBInterface.dsReservationFormAddsTiming(iItemId, oAdd.iLineId);
                            oAdd.lstMealsTiming.Clear();
                            for (int j = 0; j < oTiming.Tables[0].Rows.Count; j++)
                            {
                                CMealTimingLine oTiming2 = new CMealTimingLine();
                                oTiming2.iItemId = iItemId;
                                oTiming2.iAddsLineId = oAdd.iLineId;
                                oTiming2.dtDate = Convert.ToDateTime(oTiming.Tables[0].Rows[j]["dtDate"]);
                                oTiming2.iAdults = Convert.ToInt16(oTiming.Tables[0].Rows[j]["iAdults"]);
                                oTiming2.iChilds = Convert.ToInt16(oTiming.Tables[0].Rows[j]["iChilds"]);
                                oAdd.lstMealsTiming.Add(oTiming2);
                            }
                        }
                        // Activity extras load their activity list by item and line id. The list
                        // object is created only when it is still null.
                        if (Convert.ToBoolean(drAdd["bIsActivity"]))
                        {
                            if (oAdd.lstActivities == null)
                                oAdd.lstActivities = new ClstActivities(_DBInterface);
                            oAdd.lstActivities.LoadFromDB(oAdd.iItemId, oAdd.iLineId);
                        }
                        oAdd.bIsPackageHeader = Convert.ToBoolean(drAdd["bIsPackageHeader"]);
                        oAdd.iPackageId = Convert.ToInt16(drAdd["iPackageId"]);
                        oAdd.iPackageParentLineId = Convert.ToInt32(drAdd["iPackageParentLineId"]);
                        oAdd.bBonPrinted = Convert.ToBoolean(drAdd["bBonPrinted"]);
                        oAdd.iSubItemId = Convert.ToInt32(drAdd["iSubItemId"]);
                        #region * *
                        oAdd.iRoomId = Convert.ToInt16(drAdd["iRoomId"]);
                        oAdd.iReservationLineId = Convert.ToInt32(drAdd["iReservationLineId"]);
                        #endregion
                        oAdd.bTuristNoVat = Convert.ToBoolean(drAdd["bTuristNoVat"]);

                        b = false;
                        try
                        {
                            b = Convert.ToBoolean(drAdd["bTiming"]);
                        }
                        catch
                        {
                        }
                        // For timed extras, the whole sAdds text is kept in sdtTime, not only the
                        // first '~' part used for sorting.
                        if (b)
                        {
                            oAdd.sdtTime = Convert.ToString(drAdd["sAdds"]);
                        }

                        // Monthly extras follow the same paid and invoice rules as monthly room
                        // payments. Their dates are counted from the extra's own dtValue instead
                        // of a line start.
                        if (bMonthly)
                        {
                            DataSet oDataSet;
                            // Monthly payments for an extra come from the room-extras query when
                            // the extra is tied to a reservation line, and from the
                            // reservation-extras query otherwise. The stored amounts use '.' as
                            // their decimal point, whatever the current culture.
                            if (oAdd.iReservationLineId > 0)
                                oDataSet = _DBInterface.dsRoomMonthlyPayments_RoomExtras(iItemId, oAdd.iLineId, eInvoiceType);
                            else
                                oDataSet = _DBInterface.dsRoomMonthlyPayments_ResExtras(iItemId, oAdd.iLineId, eInvoiceType);

                            for (int j = 0; (oDataSet != null && j < oDataSet.Tables[0].Rows.Count); j++)
                            {
                                CResMonthlyPaymentLine oLine = new CResMonthlyPaymentLine();

                                oLine.iPaymentIndex = Convert.ToInt32(oDataSet.Tables[0].Rows[j]["iPaymentIndex"]);
                                try
                                {
                                    // Parsed with the invariant culture, so no separator swap is
                                    // needed here. An amount that cannot be converted keeps its
                                    // default value.
                                    oLine.cAmount = Convert.ToDecimal(oDataSet.Tables[0].Rows[j]["sValue"], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                }


                                decimal tempValue = 0;
                                try { tempValue = Convert.ToDecimal(oDataSet.Tables[0].Rows[j]["cPaid_ByClient"]); }
                                catch { }
                                if (tempValue > 0)
                                {
                                    oLine.cPaid_ByClient = tempValue;
                                    oLine.iInvoiceInternalKey = 999999999;
                                }
                                else
                                {
                                    if (oDataSet.Tables[0].Rows[j].IsNull("iInvoiceId") == false)
                                        oLine.iInvoiceInternalKey = Convert.ToInt32(oDataSet.Tables[0].Rows[j]["iInvoiceId"]);
                                    if (oLine.iInvoiceInternalKey > 0)
                                        oLine.cPaid_ByClient = oLine.cAmount;
                                }


                                // Payment n falls n months after the extra's date. With
                                // coordinated payments, indexes above 0 move to the first day of
                                // their month, exactly as for room payments.
                                oLine.dtDate = oAdd.dtValue.AddMonths(oLine.iPaymentIndex);
                                if (bMnthlyPay_CoordinatePayments && oLine.iPaymentIndex > 0)
                                    oLine.dtDate = oLine.dtDate.AddDays((-1) * oLine.dtDate.Day + 1);

                                if (oAdd.lstMonthlyPayments == null)
                                    oAdd.lstMonthlyPayments = new ArrayList();
                                oAdd.lstMonthlyPayments.Add(oLine);
                            }

                        }

                        // Extras whose iResLineId is below 99 belong to a detail line. All others
                        // go to the reservation-level lstAdds.
                        if (oAdd.iResLineId < 99)
                        {
                            // Finds the first line with this iResLineId and accepts it only if its
                            // line id equals the extra's reservation line id. Otherwise it tries
                            // the next line with the same iResLineId, once. If neither matches,
                            // the extra goes to the last line in lstSubItems.
                            int i_GroupBySubItemIndex = arResIdToPos.IndexOf(oAdd.iResLineId);
                            CSubItem obj = null;
                            if (i_GroupBySubItemIndex >= 0)
                                obj = lstSubItems[i_GroupBySubItemIndex];
                            if (obj != null && obj.iLineId != oAdd.iReservationLineId)
                            {
                                obj = null;
                                i_GroupBySubItemIndex = arResIdToPos.IndexOf(oAdd.iResLineId, i_GroupBySubItemIndex + 1);
                                if (i_GroupBySubItemIndex >= 0)
                                    obj = lstSubItems[i_GroupBySubItemIndex];
                            }
                            if (i_GroupBySubItemIndex >= 0 && obj != null && obj.iLineId == oAdd.iReservationLineId)
                            {
                                lstSubItems[i_GroupBySubItemIndex].lstAdds.Add(oAdd);
                            }
                            else
                            {
                                lstSubItems[lstSubItems.Count - 1].lstAdds.Add(oAdd);
                            }
                        }
                        else
                        {
                            this.lstAdds.Add(oAdd);
                        }
                    }
                }
                catch (Exception xx)
                {
                    retVal = false;
                }
                // Sorts each line's extras and the reservation-level extras with SortAddsList.
                // Errors while sorting are ignored and do not affect the result.
                try
                {
                    for (int i = 0; lstSubItems != null && i < lstSubItems.Count; i++)
                    {
                        SortAddsList(ref lstSubItems[i].lstAdds);
                    }
                    SortAddsList(ref lstAdds);
                }
                catch (Exception xx)
                {
                }
                // With active days, the reservation stays in daily-active mode only if every
                // distinct start/end period holds the same number of lines.
                if (iActiveDays > 0)
                {
                    #region -- Active Daily Rates --
                    Boolean b_Initial_Is_DailyActive_Mode = true;
                    // Reading the first grouped line throws when there are none, and the outer
                    // catch then returns false.
                    Int32 iRoomsBackup = lstSubItems_GroupBy[0].iRooms;

                    ArrayList arAct_StartDates = null;
                    ArrayList arAct_EndDates = null;
                    CDateTime oDtActive = new CDateTime();
                    oDtActive.SetDate(sDate);
                    DateTime dtAct_StartDate = oDtActive.dtDate;
                    // The last night is iNights - 1 days after the start. For example, 5 nights
                    // from the 1st end on the 5th.
                    DateTime dtAct_EndDate = dtAct_StartDate.AddDays(iNights - 1);
                    CMisc.FillActiveDaysPeriods(dtAct_StartDate, dtAct_EndDate, iActiveDays, ref arAct_StartDates, ref arAct_EndDates);
                    try
                    {
                        // Counts lines per start~end period key, using the short date strings. For
                        // example, periods with 2 and 2 lines keep the mode, while 2 and 1 switch
                        // it off. Any error while counting also switches it off.
                        DataView dv_Test = _DBInterface.dsReservationFormLines(iItemId, eLineType, iOrderId, iLang).Tables[0].DefaultView;
                        Dictionary<string, int> d_PeriodCounters = new Dictionary<string, int>();
                        foreach (DataRowView drv in dv_Test)
                        {
                            string s_Key = string.Format("{0}~{1}", Convert.ToDateTime(drv["dtStart"]).ToShortDateString(), Convert.ToDateTime(drv["dtEnd"]).ToShortDateString());
                            if (!d_PeriodCounters.ContainsKey(s_Key)) d_PeriodCounters.Add(s_Key, 0);
                            d_PeriodCounters[s_Key] = Convert.ToInt32(d_PeriodCounters[s_Key]) + 1;
                        }
                        int iCtrCompare = 0;
                        foreach (KeyValuePair<string, int> kvp in d_PeriodCounters)
                        {
                            if (iCtrCompare == 0) iCtrCompare = kvp.Value;
                            if (kvp.Value != iCtrCompare)
                            {
                                b_Initial_Is_DailyActive_Mode = false;
                            }
                        }
                    }
                    catch
                    {
                        b_Initial_Is_DailyActive_Mode = false;
                    }
                    // Leaving daily-active mode sets the form to OneLinesInGroup and clears
                    // iActiveDays. Code reading iActiveDays after Fill then sees 0.
                    if (!b_Initial_Is_DailyActive_Mode)
                    {
                        eResMode = FormResMode_t.OneLinesInGroup;
                        iActiveDays = 0;
                    }
                    #endregion
                }
                // Only bookings carry the owner and kitchen remarks. Each remark field is
                // overwritten only when the stored remark is non-empty, so an empty remark keeps
                // the previous value.
                if (eLineType == eOrderLineType_t.Booking)
                {
                    CtblRemarkLine oRemarkLine = new CtblRemarkLine(_DBInterface);
                    oRemarkLine.etblTextRefType = etblTextRefType_t.ReservationToOwner;
                    oRemarkLine.iItemId = iItemId;
                    oRemarkLine.iRefId = iOrderId;
                    oRemarkLine.LoadFromDB();
                    if (oRemarkLine.sRemark != null && oRemarkLine.sRemark.Length > 0)
                        sPropertyOwnerRemark = oRemarkLine.sRemark;

                    oRemarkLine = new CtblRemarkLine(_DBInterface);
                    oRemarkLine.etblTextRefType = etblTextRefType_t.ReservationToKitchen;
                    oRemarkLine.iItemId = iItemId;
                    oRemarkLine.iRefId = iOrderId;
                    oRemarkLine.LoadFromDB();
                    if (oRemarkLine.sRemark != null && oRemarkLine.sRemark.Length > 0)
                        sKitchenRemark = oRemarkLine.sRemark;
                }

                // The header terms text depends on the line type. Booking and Tentative use their
                // own types, and any other line type uses the Quotation one.
                CtblRemarkLine oRemarkLine1 = new CtblRemarkLine(_DBInterface);
                if (eLineType == eOrderLineType_t.Booking)
                {
                    oRemarkLine1.etblTextRefType = etblTextRefType_t.ReservationTerms_AdditionalHeader_Booking;
                }
                else
                if (eLineType == eOrderLineType_t.Tentative)
                {
                    oRemarkLine1.etblTextRefType = etblTextRefType_t.ReservationTerms_AdditionalHeader_Tentative;
                }
                else
                {
                    oRemarkLine1.etblTextRefType = etblTextRefType_t.ReservationTerms_AdditionalHeader_Quotation;
                }
                oRemarkLine1.iItemId = iItemId;
                oRemarkLine1.iRefId = iOrderId;
                oRemarkLine1.LoadFromDB();
                if (oRemarkLine1.sRemark != null && oRemarkLine1.sRemark.Length > 0)
                    sAdditionalReservationTerms_Header = oRemarkLine1.sRemark;

                // The body terms text is chosen by line type in the same way as the header. It is
                // copied only when non-empty.
                CtblTextLine oText1 = new CtblTextLine(_DBInterface);
                if (eLineType == eOrderLineType_t.Booking)
                {
                    oText1.etblTextRefType = etblTextRefType_t.ReservationTerms_AdditionalBody_Booking;
                }
                else
                if (eLineType == eOrderLineType_t.Tentative)
                {
                    oText1.etblTextRefType = etblTextRefType_t.ReservationTerms_AdditionalBody_Tentative;
                }
                else
                {
                    oText1.etblTextRefType = etblTextRefType_t.ReservationTerms_AdditionalBody_Quotation;
                }
                oText1.iItemId = iItemId;
                oText1.iRefId = iOrderId;
                oText1.LoadFromDB();
                if (oText1.sText != null && oText1.sText.Length > 0)
                    sAdditionalReservationTerms_Body = oText1.sText;

                CtblTextLine oManualPriceTable = new CtblTextLine(_DBInterface);
                oManualPriceTable.etblTextRefType = etblTextRefType_t.ReservationTerms_QuotationManualPriceTable;
                oManualPriceTable.iItemId = iItemId;
                oManualPriceTable.iRefId = iOrderId;
                oManualPriceTable.LoadFromDB();
                
                // The manual price table is parsed into QutationPriceList only when stored text
                // exists. Otherwise the list is not replaced.
                if (oManualPriceTable.sText != null && oManualPriceTable.sText.Length > 0)
                {
                    QutationPriceList = new CManualResPrice_List();
                    QutationPriceList.lst = new ArrayList();
                    QutationPriceList.FromString(oManualPriceTable.sText);
                }
            }
            catch (Exception xx)
            {
                retVal = false;
                return retVal;
            }
            return retVal;
        }
    }
}
