/*
 * Builds the by-room section of a reservation confirmation as XML. It picks or merges the
 * reservation's sub-items and writes one SubItem element per room line, with descriptive children
 * and ByRoomLine rows. It then appends reservation extras, a ResTotal block and, for event
 * quotations, raw Adds rows. Running decimals kept across the whole method collect per-line
 * totals, two currency buckets, VAT bases and deposits, and the final totals block reads them, so
 * the per-line loop must finish before the totals are written. When paid amounts are shown, a
 * paid-rows view is flagged per line first and the rows left over are summed afterwards; any
 * exception stops the build and yields false, leaving whatever XML was already appended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using EZCommon;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        /// <summary>
        /// Appends the room lines and totals for Res under OrderNode and returns true, or false
        /// when any step throws. An iReservationLineId above zero limits deposits and subtotals to
        /// that single line and suppresses the reservation extras and the ResTotal block. Zero
        /// renders the whole reservation. With bShowPaid, a tourist-registration reservation is
        /// switched to invoice-copy mode on the Res object itself, so the caller also sees the
        /// changed mode afterwards.
        /// </summary>
        private bool ResLines_ByRoom(ref XmlDocument xmlDoc, ref XmlElement OrderNode, CWhoAmI Item, eLang_t eLang, BCReservation Res, int iReservationLineId, ResConfirmationParams Params, bool bShowPaid, eResFormType_t eResFormType)
        {
            bool bRes = true;

            try
            {
                CSubItem oS;
                CAdd oA = null;
                ByRoomLine oL;
                XmlElement newChild;
                XmlElement SubNode;
                XmlElement AddsNode;
                XmlText newText;
                DataRow dr;
                // cTotalPrice and the two *_ResCurrency sums restart for each sub-item and again
                // before the reservation extras. The cReservationGrandTotal*,
                // cSubtotalReservationCurrency and cSubtotalMilelinCurrency sums run across the
                // whole method and feed the final ResTotal rows.
                decimal cTotalPrice = 0m;
                decimal cReservationDeposit = 0m;
                decimal cReservationGrandTotal = 0m;
                decimal cReservationGrandTotal_SingleCurrency = 0m;
                decimal cSubtotalReservationCurrency = 0m;
                decimal cSubtotalMilelinCurrency = 0m;
                decimal cTotalPrice_ResCurrency = 0m;
                decimal cTotalPriceAdds_ResCurrency = 0m;
                // lstSubItemsPrcssd is the list the rendering loop walks. It stays null in any
                // mode other than invoice copy, a single requested line or tourist registration,
                // and then no SubItem element is written.
                List<CSubItem> lstSubItemsPrcssd = null;

                bool bIsEu = false;
                // cVat and cVatRooms start as percentage rates read for EU items and are later
                // overwritten with VAT amounts. The two *_TuristNoVat sums are the taxable bases
                // for rooms and for extras; only lines of VAT-liable clients enter them.
                decimal cVat = 0, cVatRooms = 0, cTransportationPrice_TuristNoVat = 0, cTotalPrice_TuristNoVat = 0;
                decimal cResDiscount;

                bool bItemNoVat;
                // iRoomsNights counts the shown units and later becomes the quantity on the grand
                // total row.
                int iRoomsNights = 0;

                DataSet dsPaid = null;
                DataView dv = null;
                CClient client = null;
                // Country currency of the item. Amounts in this currency go to the *_ResCurrency
                // buckets and all other amounts to the *Adds_ResCurrency buckets. A missing or
                // non-numeric parameter leaves it at 0.
                short iItemNoVatCurrency = 0;

                try
                {
                    iItemNoVatCurrency = Convert.ToInt16(_DBInterface.GetParam(iItemId, "iCountryCurrency"));
                }
                catch
                {
                }

                // Default check-in and check-out times, used to fill a sub-item's missing times
                // and to detect a late check-out.
                string sDef_CheckOutTime = _DBInterface.sCheckOutTime_Default(iItemId);
                string sDef_CheckInTime = _DBInterface.sCheckInTime_Default(iItemId);

                // Line prices are hidden only on tourist-registration forms when the group
                // parameter asks for it and paid amounts are not shown. This is computed before
                // the mode switch below, and because that switch requires bShowPaid it can't
                // change the result.
                bool bHideLinePrice = Params.bGroupResForm_HideLinePrice && !bShowPaid && Res.eResMode == FormResMode_t.eFormMode_TuristicRegistration;

                try
                {
                    // VAT rows are enabled only when the parameter text equals the string form of
                    // true, "True". Any other value or a failing lookup keeps bIsEu false. cVat
                    // and cVatRooms then stay 0, so the later VAT additions add nothing.
                    bIsEu = _DBInterface.GetParam(Item.iInvoiceItemId, "bShowVatOnResConf") == true.ToString();
                }
                catch
                {
                }

                eLineDiscountType_t eLineDiscountType = eLineDiscountType_t.SingleLine;

                try
                {
                    // The line discount layout comes from a numeric parameter cast to the enum. A
                    // missing or invalid value keeps SingleLine.
                    eLineDiscountType = (eLineDiscountType_t)Convert.ToInt32(_DBInterface.GetParam(Res.iItemId, "eResFrmLineDiscountType"));
                }
                catch
                {
                }

                if (bIsEu)
                {
                    try
                    {
                        // Each rate is read on its own, so a failed lookup leaves just that rate
                        // at 0.
                        cVat = Convert.ToDecimal(_DBInterface.GetParam(Item.iInvoiceItemId, "cVat"));
                    }
                    catch
                    {
                    }

                    try
                    {
                        cVatRooms = Convert.ToDecimal(_DBInterface.GetParam(Item.iInvoiceItemId, "cVatRooms"));
                    }
                    catch
                    {
                    }

                    // A zero room VAT rate falls back to the general rate, so rooms and extras
                    // share cVat unless a room-specific rate is set.
                    if (cVatRooms == 0)
                    {
                        cVatRooms = cVat;
                    }
                }

                // Fills the reservation's own client. Its no-VAT flag is the default for lines
                // without a guest client and the starting value of bAsBegin.
                var oClient = new CClient();
                oClient.Fill(_DBInterface, Item.iParentItemId, Res.iClientId);
                bItemNoVat = oClient.bNoVat;

                // Showing paid amounts turns a tourist-registration form into an invoice copy, so
                // the per-line branch below is used instead of grouping by selling name.
                if (bShowPaid && Res.eResMode == FormResMode_t.eFormMode_TuristicRegistration)
                {
                    Res.eResMode = FormResMode_t.ResForm_InvoiceCopy;
                }

                // Three modes set lstSubItemsPrcssd. Invoice copy or a single requested line uses
                // the reservation's own lines. Tourist registration groups lstSubItems_GroupBy by
                // selling name. Any other mode leaves it null.
                if (Res.eResMode == FormResMode_t.ResForm_InvoiceCopy || iReservationLineId > 0)
                {
                    bool bMngByBeds = false;

                    // A loop with no body. It runs only for the whole reservation and stops right
                    // after the first bed-managed sub-item, because the update clause copies that
                    // sub-item's bMngByBed before advancing. With a single line requested it never
                    // runs, so lines are shown as they are.
                    for (int iSubItemsCount = 0; iReservationLineId == 0 && iSubItemsCount < Res.lstSubItems.Count && !bMngByBeds; bMngByBeds = Res.lstSubItems[iSubItemsCount].bMngByBed, iSubItemsCount++)
                    {
                    }

                    if (!bMngByBeds)
                    {
                        // Show res lines as are
                        lstSubItemsPrcssd = Res.lstSubItems;
                    }
                    else
                    {
                        // Aggregate bed lines to room lines
                        lstSubItemsPrcssd = new List<CSubItem>();
                        // Bed lines that share sub-item id, start date, nights and board base
                        // merge into the first of them; other lines pass through in order.
                        // Example: two bed lines of one room, each 1 adult at 50, become one line
                        // with 2 adults and price 100. The merged CSubItem is the very object held
                        // in Res.lstSubItems, so its counts, price, paid amount and adds list
                        // change on the reservation too.
                        for (int iSubItemsCount = 0; iSubItemsCount < Res.lstSubItems.Count; iSubItemsCount++)
                        {
                            if (!Res.lstSubItems[iSubItemsCount].bMngByBed)
                            {
                                lstSubItemsPrcssd.Add(Res.lstSubItems[iSubItemsCount]);
                            }
                            else
                            {
                                // Find an existing line
                                bool bFoundLine = false;
                                int iFoundLine = 0;
                                // A linear search with a stop flag, so iFoundLine keeps the first
                                // match.
                                for (int iFindDupl = 0; !bFoundLine && iFindDupl < lstSubItemsPrcssd.Count; iFindDupl++)
                                {
                                    if (Res.lstSubItems[iSubItemsCount].iSubItemId == lstSubItemsPrcssd[iFindDupl].iSubItemId &&
                                        Res.lstSubItems[iSubItemsCount].dtStart == lstSubItemsPrcssd[iFindDupl].dtStart &&
                                        Res.lstSubItems[iSubItemsCount].iNights == lstSubItemsPrcssd[iFindDupl].iNights &&
                                        Res.lstSubItems[iSubItemsCount].eBoardBase == lstSubItemsPrcssd[iFindDupl].eBoardBase)
                                    {
                                        iFoundLine = iFindDupl;
                                        bFoundLine = true;
                                    }
                                }

                                if (!bFoundLine)
                                {
                                    lstSubItemsPrcssd.Add(Res.lstSubItems[iSubItemsCount]);
                                }
                                else
                                {
                                    // Adults, children, price and paid amount are summed. Infants,
                                    // rooms and unit price keep the first line's values.
                                    lstSubItemsPrcssd[iFoundLine].iAdults = lstSubItemsPrcssd[iFoundLine].iAdults + Res.lstSubItems[iSubItemsCount].iAdults;
                                    lstSubItemsPrcssd[iFoundLine].iChilds = lstSubItemsPrcssd[iFoundLine].iChilds + Res.lstSubItems[iSubItemsCount].iChilds;
                                    lstSubItemsPrcssd[iFoundLine].cPrice = lstSubItemsPrcssd[iFoundLine].cPrice + Res.lstSubItems[iSubItemsCount].cPrice;
                                    lstSubItemsPrcssd[iFoundLine].cPaid = lstSubItemsPrcssd[iFoundLine].cPaid + Res.lstSubItems[iSubItemsCount].cPaid;

                                    // A null adds list on the incoming bed line is skipped. The
                                    // adds list of the line it merges into must exist to receive
                                    // the appended extras.
                                    for (int iFndAdds = 0; Res.lstSubItems[iSubItemsCount].lstAdds != null && iFndAdds < Res.lstSubItems[iSubItemsCount].lstAdds.Count; iFndAdds++)
                                    {
                                        lstSubItemsPrcssd[iFoundLine].lstAdds.Add(Res.lstSubItems[iSubItemsCount].lstAdds[iFndAdds]);
                                    }
                                }
                            }
                        }
                    }

                }
                else if (Res.eResMode == FormResMode_t.eFormMode_TuristicRegistration)
                {
                    // Get the "Selling names" for each subitem
                    for (int iSubItemsCount = 0; iSubItemsCount < Res.lstSubItems_GroupBy.Count; iSubItemsCount++)
                    {
                        // Selling names are written back onto the shared CSubItem objects. Rows[0]
                        // of dsSubItems must exist; an empty result throws and the method returns
                        // false.
                        oS = Res.lstSubItems_GroupBy[iSubItemsCount];

                        dr = _DBInterface.dsSubItems(iItemId, oS.iSubItemId).Tables[0].Rows[0];
                        // Local language takes both names from sName_1. Otherwise sName is the
                        // name and sResFormName the alternate name. A missing column gives an
                        // empty string, which the checks below replace with sName.
                        if (eLang == eLang_t.Local)
                        {
                            try
                            {
                                oS.sName = dr["sName_1"].ToString();
                            }
                            catch
                            {
                                oS.sName = "";
                            }

                            try
                            {
                                oS.sAltName = dr["sName_1"].ToString();
                            }
                            catch
                            {
                                oS.sAltName = "";
                            }
                        }
                        else
                        {
                            oS.sName = dr["sName"].ToString();
                            try
                            {
                                oS.sAltName = dr["sResFormName"].ToString();
                            }
                            catch
                            {
                                oS.sAltName = "";
                            }

                        }
                        // The reason for this is that Local name (sName_1) is most likely empty and the sName must be filled anyway no matter what
                        if (string.IsNullOrEmpty(oS.sName))
                        {
                            oS.sName = dr["sName"].ToString();
                        }
                        if (string.IsNullOrEmpty(oS.sAltName))
                        {
                            oS.sAltName = dr["sName"].ToString();
                        }
                    }
                    // Group Subitems
                    lstSubItemsPrcssd = new List<CSubItem>();
                    // Each sub-item is compared with the lines already kept, on alternate name,
                    // check-in, check-out, unit price and discount. The first match absorbs the
                    // price, adults, children, infants and rooms. Example: two rooms sold under
                    // one name for the same dates at 80 each become one line with iRooms 2 and
                    // price 160. The absorbing object is an entry of lstSubItems_GroupBy and is
                    // changed in place.
                    for (int iSubItemsCount = 0; iSubItemsCount < Res.lstSubItems_GroupBy.Count; iSubItemsCount++)
                    {
                        CSubItem oS_ = Res.lstSubItems_GroupBy[iSubItemsCount];

                        // 1st try to Group by Name
                        bool bFound = false;
                        oS = null;
                        // The stop flag ends the search without a further step, so after a match
                        // oS still points at the matching kept line.
                        for (int iSrchLine = 0; !bFound && iSrchLine < lstSubItemsPrcssd.Count; iSrchLine++)
                        {
                            oS = lstSubItemsPrcssd[iSrchLine];
                            if (oS_.sAltName == oS.sAltName &&
                                oS_.dtCheckIn == oS.dtCheckIn &&
                                oS_.dtCheckOut == oS.dtCheckOut &&
                                oS_.cUnitPrice == oS.cUnitPrice &&
                                oS_.cDiscount == oS.cDiscount
                                )
                            {
                                bFound = true;
                            }
                        }

                        if (bFound)
                        {
                            oS.cPrice += oS_.cPrice;
                            oS.iAdults += oS_.iAdults;
                            oS.iChilds += oS_.iChilds;
                            oS.iInfants += oS_.iInfants;
                            oS.iRooms += oS_.iRooms;
                        }
                        else
                        {
                            // An unmatched sub-item is kept as its own line and can absorb later
                            // matches.
                            lstSubItemsPrcssd.Add(oS_);
                        }

                    }
                }

                // The paid rows for the order are loaded once. Their default view is reused by the
                // per-line deposit pass and the leftover pass, and both read the bCoupon flag set
                // here.
                if (bShowPaid)
                {
                    dsPaid = _DBInterface.dsRoomsPaid(Item.iInvoiceItemId, Res.iItemId, Res.iOrderId);
                    dv = dsPaid.Tables[0].DefaultView;
                    // Reservation Deposits
                    DataView dvResLine = null;

                    try
                    {
                        // Active coupon reservation lines (iLineStatus 1 and bCoupon 1). If the
                        // lookup throws, no coupon flags are set and coupon payments count as
                        // deposits.
                        dvResLine = _DBInterface.dsResLines(Res.iItemId, Res.iOrderId, (short)Res.eLineType).Tables[0].DefaultView;
                        dvResLine.RowFilter = "iLineStatus = 1 and bCoupon = 1";
                    }
                    catch
                    {
                    }

                    // For each coupon reservation line, its invoice lines are looked up and the
                    // matching paid row gets bCoupon = 1. This keeps coupon payments out of the
                    // deposit sums below. Only the first paid row with that invoice line id is
                    // flagged.
                    for (int iResLineCount = 0; dvResLine != null && iResLineCount < dvResLine.Count; iResLineCount++)
                    {
                        int iLineId = Convert.ToInt32(dvResLine[iResLineCount]["iLineId"]);

                        DataView dvInvLines = null;
                        try
                        {
                            dvInvLines = _DBInterface.dsOrder_InvoiceLines(Item.iInvoiceItemId, Res.iItemId, Res.iOrderId,
                                3, 1, iLineId).Tables[0].DefaultView;
                        }
                        catch
                        {
                        }
                        for (int iInvLineCount = 0; dvInvLines != null && iInvLineCount < dvInvLines.Count; iInvLineCount++)
                        {
                            int iLineId_1 = Convert.ToInt32(dvInvLines[iInvLineCount]["iLineId"]);
                            // The filter is reassigned on each pass, and the later deposit passes
                            // set their own filter before reading.
                            dv.RowFilter = "iLineId = " + iLineId_1;
                            if (dv.Count > 0)
                            {
                                dv[0]["bCoupon"] = 1;
                            }
                        }
                    }
                    // Adds Deposits
                    dvResLine = null;

                    try
                    {
                        // The same flagging for coupon extras, using the adds view and a different
                        // pair of lookup arguments for the invoice lines.
                        dvResLine = _DBInterface.dvReservationFormAdds(Res.iItemId, Res.eLineType, Res.iOrderId, true);
                        dvResLine.RowFilter = "bCoupon = 1";
                    }
                    catch
                    {
                    }

                    for (int iResLine = 0; dvResLine != null && iResLine < dvResLine.Count; iResLine++)
                    {
                        int iLineId = Convert.ToInt32(dvResLine[iResLine]["iLineId"]);

                        DataView dvInvLines = null;
                        try
                        {
                            dvInvLines = _DBInterface.dsOrder_InvoiceLines(Item.iInvoiceItemId, Res.iItemId, Res.iOrderId,
                                0, 2, iLineId).Tables[0].DefaultView;
                        }
                        catch
                        {
                        }
                        for (int iInvLine = 0; dvInvLines != null && iInvLine < dvInvLines.Count; iInvLine++)
                        {
                            int iLineId_1 = Convert.ToInt32(dvInvLines[iInvLine]["iLineId"]);
                            dv.RowFilter = "iLineId = " + iLineId_1;
                            if (dv.Count > 0)
                            {
                                dv[0]["bCoupon"] = 1;
                            }
                        }
                    }
                }

                // sCouponDesc and eCouponType are declared outside the loop and set only for
                // coupon sub-items, so a non-coupon sub-item keeps the values left by an earlier
                // coupon sub-item. bAsBegin starts as the reservation client's no-VAT flag and is
                // updated for each priced line; the reservation extras later read its last value.
                string sCouponDesc = "";
                eCouponType_t eCouponType = eCouponType_t.ALL;
                bool bAsBegin = bItemNoVat;
                for (int iSubItemsCount = 0; lstSubItemsPrcssd != null && iSubItemsCount < lstSubItemsPrcssd.Count; iSubItemsCount++)
                {
                    // The per-line sums restart here. The grand-total sums are only added to near
                    // the end of each pass.
                    cReservationDeposit = cTotalPrice = cTotalPrice_ResCurrency = cTotalPriceAdds_ResCurrency = 0;

                    oS = lstSubItemsPrcssd[iSubItemsCount];

                    // Each processed line gets its own SubItem element. Every element and row for
                    // the line is written under it.
                    SubNode = xmlDoc.CreateElement("SubItem");
                    OrderNode.AppendChild(SubNode);

                    newChild = xmlDoc.CreateElement("sRoomName");
                    // The room label puts the part of sRemark before the first '|' in brackets
                    // before the name. A remark "A12|5" and name "Deluxe" give "(A12) Deluxe", and
                    // an empty remark gives "() Deluxe".
                    newText = xmlDoc.CreateTextNode(String.Format("({0}) {1}", (String.IsNullOrEmpty(oS.sRemark) ? String.Empty : oS.sRemark.Split('|')[0]), oS.sName));
                    newChild.AppendChild(newText);
                    SubNode.AppendChild(newChild);

                    // sTotal adds every extra's price to the room price without any currency
                    // conversion and formats the result with N2 in the current culture. The
                    // foreach needs lstAdds to be non-null.
                    decimal cLineTotal = oS.cPrice;

                    foreach (CAdd oAdd in oS.lstAdds)
                    {
                        cLineTotal += oAdd.cPrice;
                    }

                    newChild = xmlDoc.CreateElement("sTotal");
                    newText = xmlDoc.CreateTextNode(String.Format("{0} {1}", cLineTotal.ToString("N2"), _DBInterface.GetCurrencySymbol(Res.iCurrency)));

                    newChild.AppendChild(newText);
                    SubNode.AppendChild(newChild);

                    newChild = xmlDoc.CreateElement("sFrom");
                    // The dates use a fixed en-US culture, so day and month names are English
                    // whatever the thread culture is.
                    newText = xmlDoc.CreateTextNode(oS.dtCheckIn.ToString("ddd dd MMM yyyy", new CultureInfo("en-US")));
                    newChild.AppendChild(newText);
                    SubNode.AppendChild(newChild);

                    newChild = xmlDoc.CreateElement("sTo");
                    newText = xmlDoc.CreateTextNode(oS.dtCheckOut.ToString("ddd dd MMM yyyy", new CultureInfo("en-US")));
                    newChild.AppendChild(newText);
                    SubNode.AppendChild(newChild);

                    string sBoard = null;

                    // Full board lists the breakfast, lunch and dinner extras joined by " + ", or
                    // "No meals" when none are attached. The three bundled board bases get fixed
                    // English text. Any other board base leaves sBoard null.
                    if (oS.eBoardBase == eBoardBase_t.FullBoardBase)
                    {
                        foreach (CAdd oAdd in oS.lstAdds)
                        {
                            if ((new[] { (int)eExtraType_t.Breakfast, (int)eExtraType_t.Lunch, (int)eExtraType_t.Dinner }).Contains((int)oAdd.eExtraType))
                            {
                                if (String.IsNullOrEmpty(sBoard))
                                {
                                    sBoard = oAdd.sDesc;
                                }
                                else
                                {
                                    sBoard = String.Format("{0} + {1}", sBoard, oAdd.sDesc);
                                }
                            }
                        }

                        if (String.IsNullOrEmpty(sBoard))
                        {
                            sBoard = "No meals";
                        }
                    }
                    else if (oS.eBoardBase == eBoardBase_t.BreakFast)
                    {
                        sBoard = "Breakfast (included in rate)";
                    }
                    else if (oS.eBoardBase == eBoardBase_t.BreakFastDinner)
                    {
                        sBoard = "Breakfast + dinner (included in rate)";
                    }
                    else if (oS.eBoardBase == eBoardBase_t.BreakFastLunchDinner)
                    {
                        sBoard = "Breakfast, lunch and dinner (included in rate)";
                    }

                    newChild = xmlDoc.CreateElement("sMeals");
                    newText = xmlDoc.CreateTextNode(sBoard);
                    newChild.AppendChild(newText);
                    SubNode.AppendChild(newChild);

                    newChild = xmlDoc.CreateElement("sSmoking");
                    newText = xmlDoc.CreateTextNode(oS.bSmoking ? "Smoking" : "Non smoking");
                    newChild.AppendChild(newText);
                    SubNode.AppendChild(newChild);
                    // Guest
                    string sClient_1 = "Not specified";
                    if (oS.iClientId > 0)
                    {
                        client = new CClient();
                        client.Fill(_DBInterface, Item.iParentItemId, oS.iClientId);
                        sClient_1 = client.sFullName;
                    }

                    newChild = xmlDoc.CreateElement("sGuest");
                    newText = xmlDoc.CreateTextNode(sClient_1);
                    newChild.AppendChild(newText);
                    SubNode.AppendChild(newChild);
                    // Guests...
                    string sPersons = null;
                    if (oS.iAdults > 0)
                    {
                        sPersons = String.Format("{0} {1}", oS.iAdults, oS.iAdults == 1 ? "adult" : "adults");
                    }

                    if (oS.iChilds > 0)
                    {
                        if (!String.IsNullOrEmpty(sPersons))
                        {
                            sPersons += " ";
                        }

                        sPersons += String.Format("{0} {1}", oS.iChilds, oS.iChilds == 1 ? "child" : "children");
                    }

                    if (oS.iInfants > 0)
                    {
                        if (!String.IsNullOrEmpty(sPersons))
                        {
                            sPersons += " ";
                        }

                        sPersons += String.Format("{0} {1}", oS.iInfants, oS.iInfants == 1 ? "infant" : "infants");
                    }
                    // Policies
                    if (!String.IsNullOrEmpty(Res.sAgentOrderId) && Res.sAgentOrderId.Length > 4 && Res.iAgentId == 251)
                    {
                        if (!String.IsNullOrEmpty(oS.sRemark))
                        {
                            string[] sSubRemark_1 = oS.sRemark.Split('|');
                            if (sSubRemark_1.Length > 1)
                            {
                                string sPolicyText = _DBInterface.dstblTexts(Res.iItemId, etblTextRefType_t.AgencyOrder_RoomCancelPolicy, Convert.ToInt32(sSubRemark_1[1])).Tables[0].Rows[0]["sText"].ToString();

                                if (!String.IsNullOrEmpty(sPolicyText))
                                {
                                    string[] sPoliciesSplit = sPolicyText.Split('|');
                                    if (sPoliciesSplit != null)
                                    {
                                        foreach (string s in sPoliciesSplit)
                                        {
                                            XmlElement newChild_1 = xmlDoc.CreateElement("Policy");
                                            SubNode.AppendChild(newChild_1);

                                            string[] sPolicy = s.Split(':');

                                            newChild = xmlDoc.CreateElement("Name");
                                            newText = xmlDoc.CreateTextNode(sPolicy[0]);
                                            newChild.AppendChild(newText);
                                            newChild_1.AppendChild(newChild);

                                            newChild = xmlDoc.CreateElement("Value");
                                            newText = xmlDoc.CreateTextNode(sPolicy[1]);
                                            newChild.AppendChild(newText);
                                            newChild_1.AppendChild(newChild);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    newChild = xmlDoc.CreateElement("sGuests");
                    newText = xmlDoc.CreateTextNode(sPersons);
                    newChild.AppendChild(newText);
                    SubNode.AppendChild(newChild);

                    newChild = xmlDoc.CreateElement("iMaxOcc");
                    // Maximum occupancy shows the larger of the room's iMaxPersons and the actual
                    // head count; 3 persons in a room for 2 shows 3.
                    newText = xmlDoc.CreateTextNode((oS.iAdults + oS.iChilds + oS.iInfants) <= oS.iMaxPersons ? oS.iMaxPersons.ToString() : (oS.iAdults + oS.iChilds + oS.iInfants).ToString());
                    newChild.AppendChild(newText);
                    SubNode.AppendChild(newChild);

                    // The first ByRoomLine of the room carries the divider and a description built
                    // from the sub-item name, room name and dates.
                    oL = new ByRoomLine();
                    oL.bLineDevider = true;
                    //	SubItem description
                    string sSIName = "";
                    string sRoomName = "";

                    // With names hidden, an item-level alternate name is used, and a null or
                    // failed lookup gives empty text. Otherwise the stored alternate name is used
                    // only for the international language when it is not empty. Every other case
                    // reads sName or sName_1 from the sub-item row and leaves the name empty if
                    // that fails.
                    if (Params.bDoNotDisplaySIName)
                    {
                        try
                        {
                            sSIName = _DBInterface.GetParam(oS.iItemId, "sResConf_AlternateSIName");
                        }
                        catch
                        {
                        }

                        if (sSIName == null)
                        {
                            sSIName = "";
                        }
                    }
                    else
                    {
                        if (oS.sAltName.Length == 0 || eLang != eLang_t.International)
                        {
                            DataSet ds = _DBInterface.dsSubItems(iItemId, oS.iSubItemId);

                            try
                            {
                                if (eLang == eLang_t.International)
                                {
                                    sSIName = ds.Tables[0].Rows[0]["sName"].ToString();
                                }
                                else
                                {
                                    sSIName = ds.Tables[0].Rows[0]["sName_1"].ToString();
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            sSIName = oS.sAltName;
                        }
                    }

                    oL.sDesc = sSIName;

                    // The room name is added only for an assigned room that is not day use and
                    // when the parameter doesn't hide it. A failed lookup still appends " - " with
                    // nothing after it.
                    if (!Params.bDoNotDisplayRoomsName && oS.iRoomId > 0 && !oS.bDayUse)
                    {
                        try
                        {
                            sRoomName = _DBInterface.dsRooms_Room(iItemId, oS.iRoomId).Tables[0].Rows[0]["sRoomName"].ToString();
                        }
                        catch
                        {
                            sRoomName = "";
                        }

                        oL.sDesc = oL.sDesc + " - " + sRoomName;
                    }

                    // Check-out is shown as dtEnd plus one day, so dtEnd is the last night. A stay
                    // whose dtEnd is day 12 prints day 13 as check-out. Only a day-use sub-item on
                    // a DayUse tariff gets the start date alone.
                    if (!oS.bDayUse || Res.eTariffType != eTariffType_t.DayUse)
                    {
                        string sCheckInDate = oS.dtStart.ToString("dd/MM/yyyy");
                        string sCheckOutDate = oS.dtEnd.AddDays(1).ToString("dd/MM/yyyy");

                        if (eLang == eLang_t.Local)
                        {
                            // The local language switches the thread culture to en-US for long
                            // dates and restores the saved culture in finally, so an exception
                            // can't leave the thread in en-US. The short date set first is kept
                            // only if the switch throws before the long dates are built.
                            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;

                            sCheckInDate = oS.dtStart.ToShortDateString();

                            try
                            {
                                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                                sCheckInDate = oS.dtStart.ToLongDateString();
                                sCheckOutDate = oS.dtEnd.AddDays(1).ToLongDateString();
                            }
                            catch
                            {
                            }
                            finally
                            {
                                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                            }
                        }
                        else
                        {
                            sCheckInDate = oS.dtStart.ToString("dd/MM/yyyy");
                            sCheckOutDate = oS.dtEnd.AddDays(1).ToString("dd/MM/yyyy");
                        }

                        // A comma separates the date from a non-empty name. Item 3084 gets the
                        // check-in date without a check-out date.
                        oL.sDesc = oL.sDesc + (oL.sDesc.Length > 0 ? ", " : "") + sCheckInDate;

                        if (Res.iItemId != 3084)
                        {
                            oL.sDesc = oL.sDesc + " - " + sCheckOutDate;
                        }
                    }
                    else
                    {
                        oL.sDesc = oL.sDesc + ", " + oS.dtStart.ToString("dd/MM/yyyy");
                    }

                    // For coupon sub-items the first coupon's type description is read; a failed
                    // read keeps the previous text. The coupon kind follows the sub-item discount:
                    // zero means a value coupon, anything else a percent coupon.
                    if (oS.bCoupon)
                    {
                        try
                        {
                            sCouponDesc = _DBInterface.dsCouponTypes(((CCoupon)oS.lstCoupons[0]).iCouponItemId, ((CCoupon)oS.lstCoupons[0]).iCouponId).Tables[0].Rows[0]["sDesc"].ToString();
                        }
                        catch
                        {
                        }

                        if (sCouponDesc == null)
                        {
                            sCouponDesc = "";
                        }

                        if (oS.cDiscount == 0)
                        {
                            eCouponType = eCouponType_t.Value;
                        }
                        else
                        {
                            eCouponType = eCouponType_t.Percent;
                        }
                    }

                    // Value coupons set the line price to -888, the marker the extras loops also
                    // leave out of their sums, and add nothing to the sums for this sub-item. The
                    // coupon name is appended only when the parameter allows it and a description
                    // was found.
                    if (oS.bCoupon && eCouponType == eCouponType_t.Value)
                    {
                        oL.cPrice = -888m;

                        if (Params.bResForm_Display_CouponName && sCouponDesc.Length > 0)
                        {
                            oL.sDesc = oL.sDesc + ", " + _DBInterface.Translate("Coupon", eLang) + ": " + sCouponDesc;
                        }
                    }
                    else
                    {
                        // The priced branch excludes two kinds of line, and neither adds to any
                        // sum. Package rooms of non-virtual packages are left out because their
                        // prices sit on the package line. Policy forms are left out and get the
                        // -777 marker instead.
                        if (oS.bIsPackageLine && !_DBInterface.IsVirtualPackage(oS.iItemId, oS.iPackageId))
                        {
                            // Skip, package room price and discounts are all included in package line
                        }
                        else
                        {
                            if (eResFormType == eResFormType_t.PackagePolicyResForm)
                            {
                                oL.cPrice = -777;
                            }
                            else
                            {
                                // SingleLine copies the unit price and discount as they are.
                                // Per-night tariffs also set iQty to -998.
                                if (eLineDiscountType == eLineDiscountType_t.SingleLine)
                                {
                                    // cUnitPrice field
                                    if (Res.eTariffType == eTariffType_t.Room_PerNight)
                                    {
                                        oL.cUnitPrice = oS.cUnitPrice;
                                        oL.cDiscount = oS.cDiscount;
                                        oL.iQty = -998; // to display nothing on quantity col
                                    }
                                    else if (Res.eTariffType == eTariffType_t.Bed_PerNight)
                                    {
                                        oL.cUnitPrice = oS.cUnitPrice;
                                        oL.cDiscount = oS.cDiscount;
                                        oL.iQty = -998; // to display nothing on quantity col
                                    }
                                    else
                                    {
                                        oL.cUnitPrice = oS.cUnitPrice;
                                        oL.cDiscount = oS.cDiscount;
                                    }
                                }
                                else
                                {
                                    // Other layouts skip lines priced zero or below, but those
                                    // still get their price shown and summed below. For
                                    // room-per-night coupons the per-night discount comes off the
                                    // unit price: unit 100, discount 60 and 3 nights give 80.
                                    // Without a coupon the discount becomes a percentage of the
                                    // unit price: 20 of 100 gives 20, with bDiscountPercent set.
                                    if (oS.cPrice <= 0)
                                    {
                                        // Skip
                                    }
                                    else
                                    {
                                        // cUnitPrice field
                                        if (Res.eTariffType == eTariffType_t.Room_PerNight)
                                        {
                                            bool bIsDiscount = false;

                                            try
                                            {
                                                if (oS.bCoupon)
                                                {
                                                    bIsDiscount = oS.cDiscount > 0;
                                                    // A positive discount is spread over iNights, and
                                                    // zero or negative divides by 1. Zero nights with a
                                                    // positive discount throws inside the try and is
                                                    // swallowed, leaving cUnitPrice unset.
                                                    oL.cUnitPrice = oS.cUnitPrice - (oS.cDiscount / (!bIsDiscount ? 1 : oS.iNights));
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            if (!oS.bCoupon)
                                            {
                                                oL.iQty = 1;
                                                oL.cUnitPrice = oS.cUnitPrice;

                                                try
                                                {
                                                    oL.cDiscount = oS.cUnitPrice == 0 ? 0 : oS.cDiscount / oS.cUnitPrice * 100;
                                                }
                                                catch
                                                {
                                                }

                                                oL.bDiscountPercent = true;
                                            }
                                        }
                                        else if (Res.eTariffType == eTariffType_t.Bed_PerNight)
                                        {
                                            oL.cUnitPrice = oS.cUnitPrice;

                                            // Bed-per-night and other tariffs give the discount as
                                            // a percentage of the unit price. A zero unit price
                                            // yields 0 instead of dividing.
                                            oL.cDiscount = (oS.cUnitPrice == 0 ? 0 : oS.cDiscount / oS.cUnitPrice * 1) * 100;

                                            oL.iQty = -998; // to display nothing on quantity col
                                            oL.bDiscountPercent = true;
                                        }
                                        else
                                        {
                                            oL.cUnitPrice = oS.cUnitPrice;

                                            try
                                            {
                                                oL.cDiscount = (oS.cUnitPrice == 0 ? 0 : oS.cDiscount / oS.cUnitPrice * 1) * 100;
                                            }
                                            catch
                                            {
                                            }

                                            oL.bDiscountPercent = true;
                                        }
                                    }
                                }

                                // Every priced line is summed even when bHideLinePrice keeps its
                                // price off the form, so the totals still include hidden lines.
                                oL.iCurrency = Res.iCurrency;

                                if (!bHideLinePrice)
                                {
                                    oL.cPrice = oS.cPrice;
                                }

                                cTotalPrice += oS.cPrice;

                                // The line goes to the item-currency bucket when the reservation
                                // currency equals the item's country currency, and to the other
                                // bucket otherwise. Two subtotal rows are printed only when both
                                // buckets are positive.
                                if (oL.iCurrency == iItemNoVatCurrency)
                                {
                                    cTotalPrice_ResCurrency += oS.cPrice;
                                }
                                else
                                {
                                    cTotalPriceAdds_ResCurrency += oS.cPrice;
                                }

                                // The VAT base uses the guest client's no-VAT flag, or the
                                // reservation client's when there is no guest. The guest was just
                                // filled in the guest step, so the null check normally finds it
                                // set.
                                if (oS.iClientId > 0)
                                {
                                    if (client == null)
                                    {
                                        client = new CClient();
                                        client.Fill(_DBInterface, Item.iParentItemId, oS.iClientId);
                                    }

                                    bAsBegin = client.bNoVat;
                                }
                                else
                                {
                                    bAsBegin = bItemNoVat;
                                }

                                if (!bAsBegin)
                                {
                                    cTotalPrice_TuristNoVat += oS.cPrice;
                                }

                            }
                        }
                    }

                    // For a full tourist-registration form the quantity is beds (adults plus
                    // children) for bed-managed lines and rooms otherwise, and the same count
                    // feeds iRoomsNights. All other cases count one per line.
                    if (Res.eResMode == FormResMode_t.eFormMode_TuristicRegistration && iReservationLineId == 0)
                    {
                        oL.iQty = oS.bMngByBed ? Convert.ToInt16(oS.iAdults + oS.iChilds) : oS.iRooms;

                        iRoomsNights += oS.bMngByBed ? oS.iAdults + oS.iChilds : oS.iRooms;
                    }
                    else
                    {
                        iRoomsNights++;
                    }

                    // Writes the main room row. The later rows for this room are emitted into the
                    // same SubNode after it.
                    oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                    // Coupon, Value
                    if (eCouponType == eCouponType_t.Percent)
                    {
                        // Percent coupons add one row per coupon, giving its description, number
                        // and value, priced -888. This loop runs whenever eCouponType is Percent,
                        // including a value kept from an earlier sub-item.
                        for (int iCpn = 0; iCpn < oS.lstCoupons.Count; iCpn++)
                        {
                            oL = new ByRoomLine();

                            string sCpnDesc_1 = "";

                            if (sCouponDesc.Length > 0)
                            {
                                sCpnDesc_1 += _DBInterface.Translate("Coupon", eLang) + ": " + sCouponDesc;
                            }

                            if (((CCoupon)oS.lstCoupons[iCpn]).sCouponNo.Length > 0)
                            {
                                sCpnDesc_1 += " (" + ((CCoupon)oS.lstCoupons[iCpn]).sCouponNo + ")";
                            }

                            if (sCpnDesc_1.Length > 0)
                            {
                                sCpnDesc_1 += ", ";
                            }

                            sCpnDesc_1 += _DBInterface.Translate("Value", eLang) + ": " + ((CCoupon)oS.lstCoupons[iCpn]).cValue.ToString("N2") + _DBInterface.GetCurrencySymbol(Res.iCurrency);

                            oL.sDesc = "+ " + sCpnDesc_1;
                            oL.cPrice = -888;

                            oL.eFontSize = eFontSize_t.Normal;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }

                    // Nights are counted inclusively: dtStart day 10 and dtEnd day 12 give 3
                    // nights. Item 3084 and the night-count parameter suppress the count.
                    if (!oS.bDayUse || Res.eTariffType != eTariffType_t.DayUse)
                    {
                        oL = new ByRoomLine();
                        oL.eFontSize = eFontSize_t.Normal;
                        oL.sDesc = "";

                        if (Res.iItemId != 3084 && !Params.bDonNotDisplayNightCount)
                        {
                            oL.sDesc = oL.sDesc + ((oS.dtEnd - oS.dtStart).Days + 1) + " " + _DBInterface.Translate("Nights", eLang);
                        }

                        // The board base comes from the sub-item or, when that is None, from the
                        // reservation. Values below MoreBoard are translated by enum name. Higher
                        // values are special boards looked up by number, with an empty name on
                        // failure. The row is written only when something was added to it.
                        if (Params.bDisplay_BoardBase)
                        {
                            if ((int)oS.eBoardBase > 0 || Res.iBoardBase > 0)
                            {
                                eBoardBase_t eBoardBaseSub = oS.eBoardBase;

                                if (eBoardBaseSub == eBoardBase_t.None)
                                {
                                    eBoardBaseSub = (eBoardBase_t)Res.iBoardBase;
                                }

                                if (Convert.ToInt32(eBoardBaseSub) < Convert.ToInt32(eBoardBase_t.MoreBoard))
                                {
                                    if (!String.IsNullOrEmpty(oL.sDesc))
                                    {
                                        oL.sDesc += ", ";
                                    }

                                    oL.sDesc += _DBInterface.Translate(eBoardBaseSub.ToString(), eLang);
                                }
                                else
                                {
                                    string sSpclBrdName = "";

                                    BCSpecialBoards ospb = new BCSpecialBoards(_DBInterface, iItemId);

                                    try
                                    {
                                        sSpclBrdName = ospb.GetBoard(Convert.ToInt16(eBoardBaseSub)).sBoardShortDesc;
                                    }
                                    catch
                                    {
                                    }

                                    if (!String.IsNullOrEmpty(oL.sDesc))
                                    {
                                        oL.sDesc += ", ";
                                    }

                                    oL.sDesc += sSpclBrdName;
                                }
                            }
                        }

                        if (!String.IsNullOrEmpty(oL.sDesc))
                        {
                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }
                    // SI
                    if (!(new[] { "8140" }).Contains(oS.iSubItemId.ToString()))
                    {

                        // bTwoColumns is true whenever the reservation has any lines, and it puts
                        // adults, children and infants on one row. Otherwise they go on separate
                        // rows, reusing the same ByRoomLine object with a new description for each
                        // row.
                        bool bTwoColumns = Res.lstSubItems.Count > 0;

                        oL = new ByRoomLine();
                        oL.sDesc = _DBInterface.Translate("Adults", eLang) + ": " + oS.iAdults;
                        oL.eFontSize = eFontSize_t.Normal;

                        if (bTwoColumns)
                        {
                            if (oS.iChilds > 0)
                            {
                                oL.sDesc = oL.sDesc + ", " + _DBInterface.Translate("Childs", eLang) + ": " + oS.iChilds;
                            }

                            if (oS.iInfants > 0)
                            {
                                oL.sDesc = oL.sDesc + ", " + _DBInterface.Translate("Infants", eLang) + ": " + oS.iInfants;
                            }

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }
                        else
                        {
                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);

                            if (oS.iChilds > 0)
                            {
                                oL.sDesc = _DBInterface.Translate("Childs", eLang) + ": " + oS.iChilds;
                                oL.eFontSize = eFontSize_t.Normal;
                                oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                            }

                            if (oS.iInfants > 0)
                            {
                                oL.sDesc = _DBInterface.Translate("Infant", eLang) + ": " + oS.iInfants;
                                oL.eFontSize = eFontSize_t.Normal;
                                oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                            }
                        }
                    }

                    // The remark row joins the guest's full name and the sub-item remark.
                    // oS.sRemark must not be null here.
                    string sRemark = "";

                    if (oS.iClientId > 0)
                    {
                        if (client == null)
                        {
                            client = new CClient();
                            client.Fill(_DBInterface, Item.iParentItemId, oS.iClientId);
                        }

                        sRemark = sRemark + client.sFullName;
                    }


                    if (oS.sRemark.Length > 0)
                    {
                        if (sRemark.Length > 0)
                        {
                            sRemark = sRemark + ", ";
                        }

                        sRemark = sRemark + oS.sRemark;
                    }

                    // Setting 1 adds check-in and check-out times only when the sub-item has its
                    // own time, filling the other time from the defaults. Setting 2 adds them
                    // always. A leading comma is added only when the remark already has text. Any
                    // failure drops the time text.
                    if (Params.iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways > 0)
                    {
                        string sRes_1 = "";

                        try
                        {
                            if (Params.iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways == 1)
                            {
                                if (oS.sCheckInTime.Length > 0 || oS.sCheckOutTime.Length > 0)
                                {
                                    if (sRemark.Length > 0)
                                    {
                                        sRes_1 = sRes_1 + ", ";
                                    }

                                    sRes_1 = sRes_1 + _DBInterface.Translate("CheckInTime", eLang) + ": " + (oS.sCheckInTime.Length > 0 ? oS.sCheckInTime : sDef_CheckInTime);
                                    sRes_1 = sRes_1 + ", " + _DBInterface.Translate("CheckoutTime", eLang) + ": " + (oS.sCheckOutTime.Length > 0 ? oS.sCheckOutTime : sDef_CheckOutTime);
                                }
                            }
                            else
                            {
                                if (sRemark.Length > 0)
                                {
                                    sRes_1 = sRes_1 + ", ";
                                }

                                sRes_1 = sRes_1 + _DBInterface.Translate("CheckInTime", eLang) + ": " + (oS.sCheckInTime.Length > 0 ? oS.sCheckInTime : sDef_CheckInTime);
                                sRes_1 = sRes_1 + ", " + _DBInterface.Translate("CheckoutTime", eLang) + ": " + (oS.sCheckOutTime.Length > 0 ? oS.sCheckOutTime : sDef_CheckOutTime);
                            }
                        }
                        catch
                        {
                            sRes_1 = "";
                        }

                        sRemark = sRemark + sRes_1;
                    }
                    else
                    {
                        if (oS.sCheckOutTime.Length > 0 && !oS.bDayUse)
                        {
                            try
                            {
                                // Both times are parsed on the same fixed day, so only the times
                                // are compared. Without the time setting, a check-out later than
                                // the default adds a late check-out note, and unparseable times
                                // add nothing.
                                DateTime dtS = System.Convert.ToDateTime("2001-01-01 " + sDef_CheckOutTime);

                                if (System.Convert.ToDateTime("2001-01-01 " + oS.sCheckOutTime) > dtS)
                                {
                                    if (sRemark.Length > 0)
                                    {
                                        sRemark += ", ";
                                    }

                                    sRemark += _DBInterface.Translate("LateCheckOut", eLang);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    // The remark row is written only when it has text.
                    if (sRemark.Length > 0)
                    {
                        oL = new ByRoomLine();
                        oL.sDesc = sRemark;

                        oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                    }

                    // Add's that are not default are per room
                    for (int iAddsCount = 0; eResFormType != eResFormType_t.PackageDetailResConf && iAddsCount < oS.lstAdds.Count; iAddsCount++)
                    {
                        // Room extras are skipped on package detail confirmations.
                        // Process_Adds_Line may return several rows for one extra, and every row
                        // is written, but rows priced -888 or -999 are left out of the sums.
                        oA = oS.lstAdds[iAddsCount];

                        foreach (var p in Process_Adds_Line(eExtrasSection_t.RoomExtras, oA, oS.lstAdds, Params, eResFormType, eLang, bHideLinePrice, eLineDiscountType, Res))
                        {
                            // -888 is an indicator for coupon value to not be counted in the Total sum (double counting issue)
                            if (p.cPrice != -888 && p.cPrice != -999)
                            {
                                // A foreign-currency row enters cTotalPrice divided by
                                // Res.cExchangeRate: 40 at rate 4 adds 10. The currency buckets
                                // keep the raw 40.
                                cTotalPrice += p.cPrice / (Res.iCurrency == oA.iCurrency ? 1 : Res.cExchangeRate);

                                if (oA.iCurrency == iItemNoVatCurrency)
                                {
                                    cTotalPrice_ResCurrency += p.cPrice;
                                }
                                else
                                {
                                    cTotalPriceAdds_ResCurrency += p.cPrice;
                                }

                                // An extra enters the extras VAT base when the client is
                                // VAT-liable or the extra itself is not marked bTuristNoVat.
                                if (!bAsBegin || !oA.bTuristNoVat)
                                {
                                    cTransportationPrice_TuristNoVat += p.cPrice / (Res.iCurrency == oA.iCurrency ? 1 : Res.cExchangeRate);
                                }
                            }

                            p.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }
                    // Payments (deposits)
                    if (bShowPaid)
                    {
                        dv = dsPaid.Tables[0].DefaultView;
                        // This line's deposits are the paid rows not flagged as coupons and tied
                        // to its iLineId.
                        dv.RowFilter = "bCoupon = 0 and iReservationsLineId = " + oS.iLineId;

                        for (int i = 0; i < dv.Count; i++)
                        {
                            decimal cDeposit = Convert.ToDecimal(dv[i]["cInvoices"]);
                            short iCurrency_1 = Convert.ToInt16(dv[i]["iCurrency"]);
                            decimal cExchangeRate = Convert.ToDecimal(dv[i]["cExchangeRate"]);
                            // A row in the item currency with rate 1 uses the reservation rate
                            // instead. The amount is divided by the rate only when the reservation
                            // currency differs from the item currency: 400 at rate 4 gives 100. A
                            // zero rate throws and the method returns false.
                            if (iCurrency_1 == iItemNoVatCurrency && cExchangeRate == 1)
                            {
                                cExchangeRate = Res.cExchangeRate;
                            }

                            if (Res.iCurrency != iItemNoVatCurrency)
                            {
                                cReservationDeposit += cDeposit / cExchangeRate;
                            }
                            else
                            {
                                cReservationDeposit += cDeposit;
                            }

                            // bMarkUsed is written on the paid row itself, so the leftover pass at
                            // the end can exclude rows already counted here.
                            dv[i]["bMarkUsed"] = 1;
                        }
                    }
                    else if (iReservationLineId > 0)
                    {
                        // Integer number -> single deposit per room line
                        cReservationDeposit = 0;
                        if (iReservationLineId > 0)
                        {
                            cReservationDeposit = 0;
                            try
                            {
                                // A single requested line takes its paid-so-far amount directly. A
                                // failure leaves 0.
                                cReservationDeposit = _DBInterface.cPaidSoFar(Res.iItemId, Res.iOrderId, iReservationLineId);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            try
                            {
                                cReservationDeposit = _DBInterface.cPaidSoFar(Res.iItemId, Res.iOrderId);
                            }
                            catch
                            {
                            }
                        }
                    }
                    // For reservations with more than 1 room print subtotal when only 1 line is shown
                    if (iReservationLineId > 0 || bShowPaid)
                    {
                        // Two subtotals are shown only when this line has amounts in both
                        // currencies.
                        if (cTotalPrice_ResCurrency > 0 && cTotalPriceAdds_ResCurrency > 0)
                        {
                            // The item-currency subtotal row is flagged bTotal and the other row
                            // is not.
                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(iItemNoVatCurrency);
                            oL.bTotal = true;
                            oL.cPrice = cTotalPrice_ResCurrency;
                            oL.iCurrency = iItemNoVatCurrency;


                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);

                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(Res.iCurrency);
                            oL.bTotal = false;
                            oL.cPrice = cTotalPriceAdds_ResCurrency;
                            oL.iCurrency = Res.iCurrency;


                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }

                        // Per-line totals appear when one line is shown or paid amounts are shown.
                        // They list the total, then an optional discount of Res.cDiscount percent,
                        // the deposit and the balance. Example: a total of 500 with 10% discount
                        // and deposit 100 shows discount 50 and balance 350.
                        oL = new ByRoomLine();
                        oL.sDesc = _DBInterface.Translate("total", eLang);

                        if (Res.bPriceWithNoVat && Res.cTax_0 == 0)
                        {
                            oL.sDesc = oL.sDesc + " - " + _DBInterface.Translate("WithNoVat", eLang);
                        }

                        oL.bTotal = true;
                        oL.cPrice = cTotalPrice;
                        oL.iCurrency = Res.iCurrency;

                        // The line total still feeds the grand total used by the ResTotal block.
                        cReservationGrandTotal_SingleCurrency += cTotalPrice;

                        oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);

                        cResDiscount = default;

                        if (Res.cDiscount > 0)
                        {
                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.Translate("Discount", eLang) + " " + Res.cDiscount + "%";
                            oL.bBold = true;
                            oL.iCurrency = Res.iCurrency;
                            oL.cPrice = cResDiscount = cTotalPrice * Res.cDiscount / 100;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }

                        if (cReservationDeposit > 0)
                        {
                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.Translate("Deposit", eLang);
                            oL.bBold = true;
                            oL.iCurrency = Res.iCurrency;
                            oL.cPrice = cReservationDeposit;

                            // Shown deposits accumulate into cReservationGrandTotal, which the
                            // final deposit row uses when there is no commission.
                            cReservationGrandTotal += cReservationDeposit;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }

                        if (cResDiscount > 0 || cReservationDeposit > 0)
                        {
                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.Translate("Balance", eLang);
                            oL.bBold = true;
                            oL.iCurrency = Res.iCurrency;
                            oL.cPrice = cTotalPrice - cResDiscount - cReservationDeposit;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }
                    else
                    {
                        // In the full-reservation view the line only feeds the grand total and the
                        // two currency subtotals.
                        cReservationGrandTotal_SingleCurrency += cTotalPrice;

                        cSubtotalReservationCurrency += cTotalPrice_ResCurrency;
                        cSubtotalMilelinCurrency += cTotalPriceAdds_ResCurrency;
                    }

                    // ByNightRooms returns the node to keep writing into and a subtotal, which is
                    // printed with two decimals and the reservation currency symbol.
                    var rr = ByNightRooms(xmlDoc, SubNode, oS, _DBInterface.GetCurrencySymbol(Res.iCurrency));
                    SubNode = rr.Item1;

                    newChild = xmlDoc.CreateElement("sSubTotal");
                    newText = xmlDoc.CreateTextNode(String.Format("{0} {1}", rr.Item2.ToString("0.00"), _DBInterface.GetCurrencySymbol(Res.iCurrency)).ToString());
                    newChild.AppendChild(newText);
                    SubNode.AppendChild(newChild);
                }

                // The totals restart for the reservation-level extras, and the grand-total sums
                // keep their values.
                cTotalPrice = cTotalPrice_ResCurrency = cTotalPriceAdds_ResCurrency = 0;

                // Reservation extras are listed only for the whole reservation, under a ResExtras
                // node. Their rows are written like room extras but also leave -777 out of the
                // sums, and they use bAsBegin as left by the last priced room line.
                if (Res.lstAdds.Count > 0 && iReservationLineId == 0)
                {
                    SubNode = xmlDoc.CreateElement("ResExtras");
                    OrderNode.AppendChild(SubNode);

                    for (int iAddsCount = 0; iAddsCount < Res.lstAdds.Count; iAddsCount++)
                    {
                        sCouponDesc = "";
                        eCouponType = eCouponType_t.ALL;

                        // A leader row goes before the first extra unless this is a guest copy.
                        if (iAddsCount == 0 && Res.eResMode != FormResMode_t.ResForm_GuestCopy)
                        {
                            // Add Leader line
                            oL = new ByRoomLine();
                            oL.bLineDevider = true;
                            oL.sDesc = _DBInterface.Translate("Extras", eLang) + " " + _DBInterface.Translate("to", eLang) + " " + _DBInterface.Translate("Reservation", eLang) + ":";
                            oL.bBold = true;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }
                        oA = Res.lstAdds[iAddsCount];

                        foreach (var p in Process_Adds_Line(eExtrasSection_t.ResExtras, oA, Res.lstAdds, Params, eResFormType, eLang, bHideLinePrice, eLineDiscountType, Res))
                        {

                            if (p.cPrice != -888 && p.cPrice != -999 && p.cPrice != -777)
                            {
                                cTotalPrice += p.cPrice / (Res.iCurrency == oA.iCurrency ? 1 : Res.cExchangeRate);

                                if (oA.iCurrency == iItemNoVatCurrency)
                                {
                                    cTotalPrice_ResCurrency += p.cPrice;
                                }
                                else
                                {
                                    cTotalPriceAdds_ResCurrency += p.cPrice;
                                }

                                if (!bAsBegin || !oA.bTuristNoVat)
                                {
                                    cTransportationPrice_TuristNoVat += p.cPrice / (Res.iCurrency == oA.iCurrency ? 1 : Res.cExchangeRate);
                                }
                            }

                            p.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }

                    cReservationGrandTotal_SingleCurrency += cTotalPrice;
                    cSubtotalReservationCurrency += cTotalPrice_ResCurrency;
                    cSubtotalMilelinCurrency += cTotalPriceAdds_ResCurrency;
                }

                // Deposits
                if (bShowPaid)
                {
                    #region Display Paid Payments
                    // Paid Adds and Coupons
                    cReservationDeposit = 0;
                    // Leftover deposits are the paid rows not flagged as coupons that have no
                    // reservation line or were not marked by the per-line pass. They are converted
                    // the same way as line deposits. The per-line pass must run first so bMarkUsed
                    // excludes the rows already counted.
                    dv = dsPaid.Tables[0].DefaultView;
                    dv.RowFilter = "bCoupon = 0 and (iReservationsLineId = 0 or iReservationsLineId is null or bMarkUsed = 0)";
                    for (int i = 0; i < dv.Count; i++)
                    {
                        decimal cDeposit = Convert.ToDecimal(dv[i]["cInvoices"]);
                        short iCurrency_1 = Convert.ToInt16(dv[i]["iCurrency"]);
                        decimal cExchangeRate = Convert.ToDecimal(dv[i]["cExchangeRate"]);
                        if (iCurrency_1 == iItemNoVatCurrency && cExchangeRate == 1)
                        {
                            cExchangeRate = Res.cExchangeRate;
                        }

                        if (Res.iCurrency != iItemNoVatCurrency)
                        {
                            cReservationDeposit += cDeposit / cExchangeRate;
                        }
                        else
                        {
                            cReservationDeposit += cDeposit;
                        }
                    }

                    // cReservationGrandTotal now holds the line deposits shown plus these
                    // leftovers.
                    cReservationGrandTotal += cReservationDeposit;
                    #endregion Display Paid Payments
                }

                bool bVatShown = false;

                // The ResTotal block is written only for the whole reservation, and it is skipped
                // for quotations when bNoTotals_Quotation is set.
                if (iReservationLineId == 0)
                {
                    if (!(Res.eLineType == eOrderLineType_t.Line_Quotation && Params.bNoTotals_Quotation))
                    {

                        SubNode = xmlDoc.CreateElement("ResTotal");
                        OrderNode.AppendChild(SubNode);

                        decimal cTurNoVat = 0m;
                        decimal cTurNoVatC0 = 0m;

                        // Print special EU Total if any items are taxed in different currency
                        if (cSubtotalReservationCurrency > 0 && cSubtotalMilelinCurrency > 0)
                        {
                            // Two currency subtotal rows appear only when both full-reservation
                            // buckets are positive. The bucket in the item currency comes first.
                            oL = new ByRoomLine();
                            oL.bLineDevider = true;
                            oL.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(iItemNoVatCurrency);
                            oL.bBold = false;
                            oL.bTotal = false;
                            oL.iCurrency = iItemNoVatCurrency;

                            if (!Res.bPriceWithNoVat)
                            {
                                oL.cPrice = cSubtotalReservationCurrency;
                            }
                            else
                            {
                                oL.cPrice = cSubtotalReservationCurrency + cTurNoVat + cTurNoVatC0;
                            }

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);

                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(Res.iCurrency);
                            oL.bGrandTotal = false;
                            oL.iCurrency = Res.iCurrency;

                            if (!Res.bPriceWithNoVat)
                            {
                                oL.cPrice = cSubtotalMilelinCurrency;
                            }
                            else
                            {
                                oL.cPrice = cSubtotalMilelinCurrency + cTurNoVat + cTurNoVatC0;
                            }

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }

                        // For EU items the two VAT bases are first reduced by the reservation
                        // discount and then turned into amounts. For prices without VAT the amount
                        // is added on top: a base of 200 at 10% gives 20. For gross prices it is
                        // extracted: a base of 118 at 18% gives 18. From here on cVatRooms and
                        // cVat hold amounts, not rates.
                        if (bIsEu)
                        {
                            if (Res.cDiscount > 0)
                            {
                                cTotalPrice_TuristNoVat = cTotalPrice_TuristNoVat - cTotalPrice_TuristNoVat * Res.cDiscount / 100;
                                cTransportationPrice_TuristNoVat = cTransportationPrice_TuristNoVat - cTransportationPrice_TuristNoVat * Res.cDiscount / 100;
                            }

                            if (Res.bPriceWithNoVat)
                            {
                                cVatRooms = cTotalPrice_TuristNoVat * cVatRooms / Convert.ToDecimal(100);
                                cVat = cTransportationPrice_TuristNoVat * cVat / Convert.ToDecimal(100);
                            }
                            else
                            {
                                cVatRooms = cTotalPrice_TuristNoVat - cTotalPrice_TuristNoVat / (1 + cVatRooms / 100);
                                cVat = cTransportationPrice_TuristNoVat - cTransportationPrice_TuristNoVat / (1 + cVat / 100);
                            }

                            // Without a discount, EU forms show the total and VAT first. For gross
                            // prices the total shown is the grand total less VAT, so 118 less 18
                            // gives 100.
                            if (Res.cDiscount == 0)
                            {
                                oL = new ByRoomLine();
                                oL.sDesc = _DBInterface.Translate("total", eLang);

                                if (Res.bPriceWithNoVat)
                                {
                                    oL.sDesc = oL.sDesc + " " + (Res.bPriceWithNoVat ? _DBInterface.Translate("WithNoVat", eLang) : "");
                                    bVatShown = true;
                                }

                                oL.bBold = true;
                                oL.bGrandTotal = true;
                                oL.iCurrency = Res.iCurrency;

                                if (!Res.bPriceWithNoVat)
                                {
                                    oL.cPrice = cReservationGrandTotal_SingleCurrency - cReservationGrandTotal_SingleCurrency * Res.cDiscount / 100 - cVatRooms - cVat;
                                }
                                else
                                {
                                    oL.cPrice = cReservationGrandTotal_SingleCurrency;
                                }

                                oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);

                                oL = new ByRoomLine();
                                oL.sDesc = _DBInterface.Translate("vat", eLang);
                                oL.bBold = true;
                                oL.bGrandTotal = true;
                                oL.iCurrency = Res.iCurrency;
                                oL.cPrice = cVatRooms + cVat;

                                oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                            }
                        }

                        // The grand total label says without VAT or including VAT only when no
                        // first tax is set, the client is VAT-liable and no VAT label was shown
                        // yet. Prices without VAT add the VAT amounts, which stay zero for non-EU
                        // items. The quantity column shows iRoomsNights when it is positive.
                        oL = new ByRoomLine();
                        oL.bLineDevider = true;
                        oL.sDesc = _DBInterface.Translate("total", eLang);

                        if (Res.bPriceWithNoVat && Res.cTax_0 == 0 && !bItemNoVat && !bVatShown)
                        {
                            oL.sDesc = oL.sDesc + " - " + _DBInterface.Translate("WithNoVat", eLang);
                            bVatShown = true;
                        }
                        else if (!Res.bPriceWithNoVat && Res.cTax_0 == 0 && !bItemNoVat && !bVatShown)
                        {
                            oL.sDesc = oL.sDesc + " - " + _DBInterface.Translate("inc VAT", eLang);
                            bVatShown = true;
                        }

                        oL.bBold = true;
                        oL.bGrandTotal = true;
                        oL.iCurrency = Res.iCurrency;

                        if (!Res.bPriceWithNoVat)
                        {
                            oL.cPrice = cReservationGrandTotal_SingleCurrency;
                        }
                        else
                        {
                            oL.cPrice = cReservationGrandTotal_SingleCurrency + cVatRooms + cVat;
                        }

                        if (iRoomsNights > 0)
                        {
                            oL.iQty = Convert.ToInt16(iRoomsNights);
                        }
                        oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);

                        // The discount is a percentage of the grand total. EU forms then repeat
                        // the net total and VAT after the discount, using the discounted VAT
                        // amounts computed above.
                        decimal cDiscountPrice = 0;
                        if (Res.cDiscount > 0)
                        {
                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.Translate("Discount", eLang) + " " + Res.cDiscount + "%";
                            oL.bBold = true;
                            oL.iCurrency = Res.iCurrency;
                            oL.cPrice = cDiscountPrice = cReservationGrandTotal_SingleCurrency * Res.cDiscount / 100;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);

                            if (bIsEu)
                            {
                                oL = new ByRoomLine();
                                oL.sDesc = _DBInterface.Translate("total", eLang) + " " + _DBInterface.Translate("WithNoVat", eLang);
                                oL.bBold = true;
                                oL.bGrandTotal = true;
                                oL.iCurrency = Res.iCurrency;
                                oL.cPrice = cReservationGrandTotal_SingleCurrency - cReservationGrandTotal_SingleCurrency * Res.cDiscount / 100 - cVatRooms - cVat;

                                oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);

                                oL = new ByRoomLine();
                                oL.sDesc = _DBInterface.Translate("vat", eLang);
                                oL.bBold = true;
                                oL.bGrandTotal = true;
                                oL.iCurrency = Res.iCurrency;
                                oL.cPrice = cVatRooms + cVat;

                                oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                            }
                        }

                        // Each non-zero tax is listed with the description of tax setting 1, 2 or
                        // 3. A missing settings row throws and ends the build with false.
                        if (Res.cTax_0 > 0)
                        {
                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.dsTaxSettings(iItemId, 1).Tables[0].Rows[0]["sDesc"].ToString();
                            oL.bBold = true;
                            oL.iCurrency = Res.iCurrency;
                            oL.cPrice = Res.cTax_0;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }

                        if (Res.cTax_1 > 0)
                        {
                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.dsTaxSettings(iItemId, 2).Tables[0].Rows[0]["sDesc"].ToString();
                            oL.bBold = true;
                            oL.iCurrency = Res.iCurrency;
                            oL.cPrice = Res.cTax_1;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }

                        if (Res.cTax_2 > 0)
                        {
                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.dsTaxSettings(iItemId, 3).Tables[0].Rows[0]["sDesc"].ToString();
                            oL.bBold = true;
                            oL.iCurrency = Res.iCurrency;
                            oL.cPrice = Res.cTax_2;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }

                        // The deposit row shows the commission. With no commission and paid
                        // amounts shown, it shows the summed deposits instead.
                        cReservationDeposit = Res.cCommission;

                        if (Res.cCommission == 0 && bShowPaid)
                        {
                            cReservationDeposit = cReservationGrandTotal;
                        }

                        if (cReservationDeposit > 0)
                        {
                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.Translate("Deposit", eLang);
                            oL.bBold = true;
                            oL.iCurrency = Res.iCurrency;
                            oL.cPrice = cReservationDeposit;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }

                        // The balance is the grand total minus discount and deposit plus all three
                        // taxes: 1000 less 100 and 200 plus tax 50 gives 750. It appears only when
                        // a discount, a deposit or a first tax exists.
                        if (cDiscountPrice > 0 || cReservationDeposit > 0 || Res.cTax_0 > 0)
                        {
                            oL = new ByRoomLine();
                            oL.sDesc = _DBInterface.Translate("Balance", eLang);

                            if (Res.bPriceWithNoVat && Res.cTax_0 == 0 && !bItemNoVat)
                            {
                                oL.sDesc = oL.sDesc + " - " + _DBInterface.Translate("WithNoVat", eLang);
                            }

                            oL.bGrandTotal = true;
                            oL.bBold = true;
                            oL.iCurrency = Res.iCurrency;
                            oL.cPrice = cReservationGrandTotal_SingleCurrency - cDiscountPrice - cReservationDeposit + Res.cTax_0 + Res.cTax_1 + Res.cTax_2;

                            oL.Xsl(ref xmlDoc, ref SubNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }
                }

                #region Packages
                // Packages
                if (Res.eLineType == eOrderLineType_t.Line_Quotation && Params.bEventsNConferences)
                {
                    // For event quotations each selected extra becomes an Adds element with one
                    // child per column, named after the column. While cAdds is scanned, a positive
                    // price sets bHaveCH, and any other price, including one that fails to
                    // convert, sets bHaveSO. The check stops once both are set.
                    DataView dvSelAdds = _DBInterface.dvReservationFormAdds(Res.iItemId, Res.eLineType, Res.iOrderId, -1, true);
                    if (dvSelAdds != null)
                    {
                        bool bHaveCH = false;
                        bool bHaveSO = false;

                        for (int i = 0; i < dvSelAdds.Count; i++)
                        {
                            AddsNode = xmlDoc.CreateElement("Adds");
                            OrderNode.AppendChild(AddsNode);

                            for (int c = 0; c < dvSelAdds.Table.Columns.Count; c++)
                            {

                                if (dvSelAdds.Table.Columns[c].ColumnName == "cAdds" && !(bHaveSO && bHaveCH))
                                {
                                    decimal cAddPrice;
                                    cAddPrice = default;

                                    try
                                    {
                                        cAddPrice = Convert.ToDecimal(dvSelAdds.Table.Rows[i][c]);
                                    }
                                    catch
                                    {
                                    }

                                    if (cAddPrice > 0)
                                    {
                                        bHaveCH = true;
                                    }
                                    else
                                    {
                                        bHaveSO = true;
                                    }
                                }

                                newChild = xmlDoc.CreateElement(dvSelAdds.Table.Columns[c].ColumnName);
                                newText = xmlDoc.CreateTextNode(dvSelAdds.Table.Rows[i][c].ToString());
                                newChild.AppendChild(newText);
                                AddsNode.AppendChild(newChild);
                            }
                        }

                        // iAdds is the view's row count, or 0 if reading it throws. The count and
                        // both flags are written directly under OrderNode.
                        int iAdds;
                        try
                        {
                            iAdds = dvSelAdds.Count;
                        }
                        catch
                        {
                            iAdds = 0;
                        }

                        newChild = xmlDoc.CreateElement("iAdds");
                        newText = xmlDoc.CreateTextNode(iAdds.ToString());
                        newChild.AppendChild(newText);
                        OrderNode.AppendChild(newChild);

                        newChild = xmlDoc.CreateElement("iAdds_WithPrice");
                        newText = xmlDoc.CreateTextNode(bHaveCH ? "1" : "0");
                        newChild.AppendChild(newText);
                        OrderNode.AppendChild(newChild);

                        newChild = xmlDoc.CreateElement("iAdds_ZeroPrice");
                        newText = xmlDoc.CreateTextNode(bHaveSO ? "1" : "0");
                        newChild.AppendChild(newText);
                        OrderNode.AppendChild(newChild);

                    }
                }
                #endregion
            }
            catch (Exception)
            {
                // Any failure ends the build with false. Nodes already appended stay in xmlDoc.
                bRes = false;
            }

            return bRes;
        }
    }
}
