/*
 * Builds the printable and XML pieces of a reservation confirmation. Process_Adds_Line turns one
 * extra (CAdd) into display rows (ByRoomLine), using the database interface for coupon names,
 * translations, activity times and extra settings. The two xmlPaymentList methods write Payment
 * elements, each with a start date and an amount, under an order node. One version reads a stored
 * schedule; the other splits a total by months or by days. OverLoad_Extras_On_Rooms folds the
 * price of extras flagged for it into the room sub-items and zeroes the extra. GetCCard picks the
 * card text stored for this order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZCommon;
using EzModel;

namespace GalvaRix
{
    public partial class BCReservation
    {
        
        /// <summary>
        /// Returns the display rows for one extra, in this order: an optional child row when adult
        /// and child prices are split, the main row, an optional coupon detail row, then activity
        /// time rows or per-date meal rows, and a realize-code barcode row. lstAdds is searched
        /// only to find a package line's parent. Res supplies the reservation date, line type and
        /// mode. An empty list means the line is hidden.
        /// </summary>
        private List<ByRoomLine> Process_Adds_Line(eExtrasSection_t eExtrasSection, CAdd A, List<CAdd> lstAdds, ResConfirmationParams Params, eResFormType_t eResFormType, eLang_t eLang, bool bHideLinePrice, eLineDiscountType_t eLineDiscountType, BCReservation Res)
        {

            List<ByRoomLine> LRes = new List<ByRoomLine>();

            bool bSplited = false;

            try
            {
                // A package line is dropped entirely when its parent's extra has bHidePackageLines
                // set. The loop stops at the first add whose iLineId matches iPackageParentLineId.
                // If there is no match, MainExtraId stays 0. Any failure here is swallowed and the
                // line is shown as normal.
                if (A.bIsPackageLine)
                {                    
                    int MainExtraId = 0;
                    for (int i=0; MainExtraId==0 && i < lstAdds.Count; i++)
                    {
                        if (lstAdds[i].iLineId == A.iPackageParentLineId)
                        {
                            MainExtraId = lstAdds[i].iExtraId;
                        }
                    }
                    CExtra Ex = new CExtra(_DBInterface);
                    Ex.Fill(A.iItemId, (short)MainExtraId);
                    if (Ex.bHidePackageLines)
                    {
                        return LRes;
                    }
                }
            }
            catch { }
            
            ByRoomLine ln = null;
            // The line is split into a child row and an adult row only when both ages are present
            // at different unit prices, it is not a coupon, and the parts add up exactly to the
            // stored price. Example: 2 adults at 100 and 1 child at 50, with a discount of 25,
            // gives 200 + 50 - 25 = 225 == cPrice, so it splits.
            if (A.iQty_Child > 0 && A.iQty_Adult>0 && A.cUnitPrice_Adult != A.cUnitPrice_Child && !A.bCoupon) 
            {
                bSplited = A.cUnitPrice_Child * A.iQty_Child + A.cUnitPrice_Adult * A.iQty_Adult - A.cDiscount == A.cPrice;
                if (bSplited)
                {
                    
                    ln = new ByRoomLine();
                    ln.sDesc = A.sDesc;
                    ln.iQty = A.iQty_Child;
                    decimal Discount = 0;
                    decimal OneDiscount = 0;
                    
                    if (A.cDiscount > 0)
                    {
                        // OneDiscount is the overall discount as a percentage of the gross. In the
                        // example it is 100 - 225*100/250 = 10.
                        OneDiscount = 100 - A.cPrice * 100 / (A.cUnitPrice_Adult * A.iQty_Adult + A.cUnitPrice_Child * A.iQty_Child);
                        
                        decimal v0 = (OneDiscount * (A.cUnitPrice_Adult * A.iQty_Adult) / 100);
                        v0 += (OneDiscount * (A.cUnitPrice_Child * A.iQty_Child) / 100);

                        // If applying that percentage to both parts gives back cDiscount exactly
                        // (20 + 5 = 25), the child share is its gross times the percentage:
                        // 50*10/100 = 5. Otherwise cDiscount is shared in proportion to the
                        // child's gross over the total gross.
                        if (A.cDiscount == v0)
                        {
                            Discount = A.cUnitPrice_Child * A.iQty_Child * OneDiscount / 100;
                        }
                        else
                        {
                            Discount = A.cDiscount *  (A.cUnitPrice_Child * A.iQty_Child / (A.cUnitPrice_Child * A.iQty_Child + A.cUnitPrice_Adult * A.iQty_Adult));
                        }

                    }
                    

                    // The child row is rounded to 2 decimals. The adult row later takes cDiscount
                    // minus this rounded value, so the two rows still sum to the full discount.
                    ln.cDiscount = Math.Round(Discount,2);

                    ln.cUnitPrice = A.cUnitPrice_Child;
                    ln.iCurrency = A.iCurrency;
                    // Child row net in the example: 1*50 - 5 = 45. This child row carries the
                    // divider, so the adult row that follows it sets none.
                    ln.cPrice = A.iQty_Child * A.cUnitPrice_Child - ln.cDiscount;
                    ln.bLineDevider = true;
                    LRes.Add(ln);
                }
            }

            ByRoomLine Line_Res = new ByRoomLine();

            // Only a standalone, non-package main row draws a divider; package lines are also
            // shown in the small font.
            Line_Res.bLineDevider = !A.bIsPackageLine && !bSplited;
            Line_Res.eFontSize = A.bIsPackageLine ? eFontSize_t.Small : eFontSize_t.Normal;

            Line_Res.sDesc = "";
            // When split, the adult row has an empty description, so the text appears once, on the
            // child row above it.
            if (!bSplited)
            {
                Line_Res.sDesc = A.sDesc;
                Line_Res.iQty = A.iQty;
            }
            else
            {
                Line_Res.iQty = A.iQty_Adult;
            }
            
            string sCouponDesc = "";
            // Only coupon lines set eCouponType to Discount or FixedPrice below; all other lines
            // keep this initial value.
            eCouponType_t eCouponType = (eCouponType_t)99;
            if (A.bCoupon)
            {
                // A failed coupon lookup, such as no rows, leaves the description empty. The
                // coupon rows are then built without a name.
                try
                {
                    sCouponDesc = _DBInterface.dsCouponTypes(A.iCouponItemId, A.iCouponId).Tables[0].Rows[0]["sDesc"].ToString();
                }
                catch { }
                if (sCouponDesc == null)
                {
                    sCouponDesc = "";
                }
                // A coupon with a positive discount is treated as a discount coupon; any other
                // coupon is treated as fixed price.
                eCouponType = (A.cDiscount > 0 ? eCouponType_t.Discount : eCouponType_t.FixedPrice);
            }

            if (!A.bIsPackageLine)
            {



                if (A.bCoupon)
                {
                    // A fixed-price coupon row gets the price value -888 and no unit price. The
                    // coupon name is appended to the description only when the form parameters ask
                    // for it and a name was found.
                    if(eCouponType == eCouponType_t.FixedPrice)
                    {
                        Line_Res.cPrice = -888;
                        if (Params.bResForm_Display_CouponName && sCouponDesc.Length > 0)
                        {
                            Line_Res.sDesc += ", " + _DBInterface.Translate("Coupon", eLang) + ": " + sCouponDesc;
                        }

                    }
                    else
                    {
                        // A discount coupon row shows the gross amount (the adult part when split)
                        // with unit price -999. The discount itself goes on the separate detail
                        // row added after the main row.
                        Line_Res.cUnitPrice = -999;
                        Line_Res.iCurrency = A.iCurrency;
                        Line_Res.cPrice = bSplited ? A.iQty_Adult * A.cUnitPrice_Adult : A.cPrice;
                        
                        if (bHideLinePrice)
                        {
                            Line_Res.cUnitPrice = Line_Res.cPrice = -999;
                        }
                    }
                    
                }
                else if (eExtrasSection == eExtrasSection_t.OnHeader && eResFormType == eResFormType_t.ExternalRoom)
                {
                    // Header extras on an ExternalRoom form get only the price value -777 and no
                    // unit price or currency.
                    Line_Res.cPrice = -777;
                }
                else
                {
                    Line_Res.cUnitPrice = bSplited ? A.cUnitPrice_Adult : A.cUnitPrice;
                    Line_Res.iCurrency = A.iCurrency;
                    decimal tmpDiscount = 0;
                    if (bSplited)
                    {
                        // The adult row takes what is left of the discount after the child row. In
                        // the example: 25 - 5 = 20, so the price is 2*100 - 20 = 180.
                        tmpDiscount = A.cDiscount - (ln == null ? 0 : ln.cDiscount);
                        Line_Res.cPrice = A.iQty_Adult * A.cUnitPrice_Adult - tmpDiscount;
                    }
                    else
                    {
                        Line_Res.cPrice = A.cPrice;
                        tmpDiscount = A.cDiscount;
                    }

                    // In Total mode the amount of the discount is shown. Otherwise it is a
                    // percentage of A.cUnitPrice * A.iQty, with 0 when that product is 0, to avoid
                    // dividing by zero.
                    if (eLineDiscountType == eLineDiscountType_t.Total)
                    {
                        Line_Res.cDiscount =  tmpDiscount;
                    }
                    else
                    {
                        Line_Res.cDiscount = A.cUnitPrice * A.iQty == 0 ? 0 : tmpDiscount / (A.cUnitPrice * A.iQty) * 100;
                        Line_Res.bDiscountPercent = true;
                    }

                    // Net price per unit shown after the discount. For the adult row in the
                    // example: 180 / 2 = 90. A quantity of 0 gives 0.
                    Line_Res.cUnitPrice_AfterDiscount = Line_Res.iQty == 0 ? 0 : Line_Res.cPrice / Line_Res.iQty;

                    // Hiding prices overwrites both values with -999 after the discount and net
                    // unit price have been computed, so those two fields still hold figures.
                    if(bHideLinePrice)
                    {
                        Line_Res.cUnitPrice = Line_Res.cPrice = -999;
                    }

                }
            }

            // A date is shown only for extras that are not activities or meals and are not charged
            // per night or per person per night.
            if (!A.bIsActivity && !A.bIsMeal && A.eDebitType != eDebitType_t.PerPersonPerNight && A.eDebitType != eDebitType_t.PerNight)
            {
                if (eExtrasSection == eExtrasSection_t.OnHeader)
                {
                    // On the header, an Events reservation hides the date when it equals the
                    // reservation date. Note that it is compared in MM/dd/yyyy form against
                    // Res.sDate. Values earlier than 2001-02-02 are replaced by the reservation
                    // date instead.
                    if (Res.eLineType == eOrderLineType_t.Events && A.dtValue.ToString("MM/dd/yyyy") == Res.sDate)
                    {
                        Line_Res.sDate = "";
                    }
                    else if (A.dtValue < Convert.ToDateTime("2001-02-02"))
                    {
                        CDateTime dt = new CDateTime();
                        dt.SetDate(Res.sDate);
                        Line_Res.sDate = dt.dtDate.ToString("dd/MM/yyyy");
                    }
                    else
                    {
                        Line_Res.sDate = A.dtValue.ToString("dd/MM/yyyy");
                    }
                }
                else
                {
                    Line_Res.sDate = A.dtValue.ToString("dd/MM/yyyy");
                }

                // A timed extra whose time string holds "~" gets the type OnlyTime. The time range
                // is placed before the date, with "~" shown as "-".
                if(A.bTiming && A.sdtTime.Length > 1 && A.sdtTime.Contains("~"))
                {                    
                    Line_Res.eLineType = eResConfLineType_t.OnlyTime;                    
                    Line_Res.sDate = A.sdtTime + " " + Line_Res.sDate;
                    Line_Res.sDate = Line_Res.sDate.Replace("~", "-");
                }
            }

            // A meal with exactly one timing shows that timing's date. Outside District mode,
            // MealSelectedZMOnly is moved one day forward. Meals with several timings get one row
            // per date further down instead.
            if(A.bIsMeal && A.lstMealsTiming != null && A.lstMealsTiming.Count == 1)
            {
                if(Res.eResMode != FormResMode_t.District)
                {
                    Line_Res.sDate = ((CMealTimingLine)A.lstMealsTiming[0]).dtDate.AddDays(A.eExtraType == eExtraType_t.MealSelectedZMOnly ? 1 : 0 ).ToString("dd/MM/yyyy");                
                }
                else
                {
                    Line_Res.sDate = ((CMealTimingLine)A.lstMealsTiming[0]).dtDate.ToString("dd/MM/yyyy"); 
                }
            }
            // bAdd is true only when the extra has no meal timings, whether the list is null or
            // empty.
            Line_Res.bAdd = A.lstMealsTiming == null || A.lstMealsTiming.Count == 0;

            // Only these four debit types get a text. Any other type leaves sDescDate unset.
            switch (A.eAddsDebitType)
            {
                case eDebitType_t.PerPersonPerNight:
                    Line_Res.sDescDate = "per person each night";
                    break;
                case eDebitType_t.PerPerson:
                    Line_Res.sDescDate = "per person";
                    break;
                case eDebitType_t.PerNight:
                    Line_Res.sDescDate = "per night";
                    break;
                case eDebitType_t.PerMonth:
                    Line_Res.sDescDate = "per stay";
                    break;
            }
            

            LRes.Add( Line_Res );
            

            // A discount coupon adds a small row after the main row, built as "+ Coupon: name
            // (number), Value: amount" plus the currency symbol. Each part that is missing is left
            // out. The value part is always present.
            if (A.bCoupon)
            {
                if (eCouponType == eCouponType_t.Discount)
                {
                    Line_Res = new ByRoomLine();

                    string sCouponDetail = "";
                    if (sCouponDesc.Length > 0)
                    {
                        sCouponDesc = _DBInterface.Translate("Coupon", eLang) + ": " + sCouponDesc;
                        sCouponDetail += sCouponDesc;
                    }
                    if (A.sCouponNo.Length > 0)
                    {
                        sCouponDetail += " (" + A.sCouponNo + ")";
                    }

                    if (sCouponDetail.Length > 0)
                    {
                        sCouponDetail += ", ";
                    }

                    sCouponDetail += _DBInterface.Translate("Value", eLang) + ": " + A.cDiscount.ToString("N2") + _DBInterface.GetCurrencySymbol(A.iCurrency);

                    Line_Res.sDesc = "+ " + sCouponDetail;
                    Line_Res.cPrice = -888;
                    Line_Res.eFontSize = EZCommon.eFontSize_t.Small;
                    LRes.Add(Line_Res);

                }
            }

            // Activity rows are built only for Hosted reservations. Rows read from the dataset
            // with the same start and end are merged into one row, and their quantities are
            // summed. A new row starts each time the start or the end changes. The first row is
            // read outside the loop, which starts at row 1.
            if (A.bIsActivity && A.iQty > 0 && Res.eLineType == eOrderLineType_t.Hosted)
            {
                DataSet ds = null;
                ds = _DBInterface.dsActivities_ByAddsLine(Res.iItemId, A.iLineId);

                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    Line_Res = new ByRoomLine();
                    Line_Res.eFontSize = eFontSize_t.Small;
                    try
                    {
                        // sDate holds the raw start value while rows are merged. It is parsed
                        // again and formatted only when a row is emitted. Values that fail to read
                        // fall back to 2001-01-01.
                        Line_Res.sDate = ds.Tables[0].Rows[0]["dtStart"].ToString();
                    }
                    catch
                    {
                        Line_Res.sDate = "2001-01-01";
                    }

                    DateTime ttt = Convert.ToDateTime("2001-01-01");
                    try
                    {
                        ttt = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtEnd"].ToString());
                    }
                    catch
                    {
                        ttt = Convert.ToDateTime("2001-01-01");
                    }

                    DateTime dt = Convert.ToDateTime(Line_Res.sDate);

                    try
                    {
                        Line_Res.iQty = Convert.ToInt16(ds.Tables[0].Rows[0]["iQty"].ToString());
                    }
                    catch
                    {
                        Line_Res.iQty = 0;
                    }

                    Line_Res.sDesc = " - " + _DBInterface.Translate("dtAndTime", eLang);
                    for (int i = 1; ds != null && i < ds.Tables[0].Rows.Count; i++)
                    {
                        DateTime dtStart = Convert.ToDateTime("2001-01-01");
                        try
                        {
                            dtStart = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
                        }
                        catch
                        {
                            dtStart = Convert.ToDateTime("2001-01-01");
                        }
                        DateTime dtEnd = Convert.ToDateTime("2001-01-01");
                        try
                        {
                            dtEnd = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);
                        }
                        catch
                        {
                            dtEnd = Convert.ToDateTime("2001-01-01");
                        }

                        int QTY = 0;
                        try
                        {
                            QTY = Convert.ToInt32(ds.Tables[0].Rows[i]["iQty"]);
                        }
                        catch
                        {
                            QTY = 0;
                        }

                        // The start or end differs from the group being built, so that group is
                        // emitted and a new one starts from row i. Example: rows (10:00-12:00, 2),
                        // (10:00-12:00, 3), (14:00-16:00, 1) emit two rows, with quantities 5 and
                        // 1.
                        if (Convert.ToDateTime(Line_Res.sDate) != dtStart || ttt != dtEnd)
                        {
                            Line_Res.sDesc = " - " + _DBInterface.Translate("dtAndTime", eLang);

                            dt = Convert.ToDateTime(Line_Res.sDate);
                            // In Hebrew the time is shown before the date; other languages show
                            // the date, then the short time. Two leading spaces indent the value
                            // under the main row.
                            Line_Res.sDate = "  " + (eLang != eLang_t.HebrewIsraeli ? dt.ToString("dd/MM/yyyy") + " " + dt.ToShortTimeString() : dt.ToString("HH:mm") + " " + dt.ToString("dd/MM/yyyy"));

                            LRes.Add(Line_Res);

                            Line_Res = new ByRoomLine();
                            Line_Res.eFontSize = eFontSize_t.Small;

                            Line_Res.iQty = (short)QTY;
                            Line_Res.sDate = dtStart.ToString();
                            ttt = dtEnd;

                            Line_Res.sDesc = " - " + _DBInterface.Translate("dtAndTime", eLang);
                        }
                        else
                        {

                            Line_Res.iQty += (short)QTY;
                        }
                    }

                    // Emits the last group, which the loop never adds itself.
                    Line_Res.sDesc = " - " + _DBInterface.Translate("dtAndTime", eLang);
                    dt = Convert.ToDateTime(Line_Res.sDate);
                    Line_Res.sDate = "  " + (eLang != eLang_t.HebrewIsraeli ? dt.ToString("dd/MM/yyyy") + " " + dt.ToShortTimeString() : dt.ToString("HH:mm") + " " + dt.ToString("dd/MM/yyyy"));

                    LRes.Add(Line_Res);
                }
            }
            else if (eExtrasSection == eExtrasSection_t.OnHeader && A.bIsMeal && A.iQty > 0 && A.lstMealsTiming != null && A.lstMealsTiming.Count > 1)
            {
                for (int i = 0; i < A.lstMealsTiming.Count; i++)
                {
                    Line_Res = new ByRoomLine();

                    Line_Res.sDesc = " - " + _DBInterface.Translate("date", eLang);
                    Line_Res.iQty = Convert.ToInt16(((CMealTimingLine)A.lstMealsTiming[i]).iAdults + ((CMealTimingLine)A.lstMealsTiming[i]).iChilds);
                    // Each meal timing gets its own line, with adults plus children as the
                    // quantity. It uses the same one-day shift for MealSelectedZMOnly outside
                    // District mode.
                    Line_Res.sDate = "  " + ((CMealTimingLine)A.lstMealsTiming[i]).dtDate.AddDays(A.eExtraType == eExtraType_t.MealSelectedZMOnly && Res.eResMode != FormResMode_t.District ? 1 : 0).ToString("dd/MM/yyyy");

                    
                    LRes.Add(Line_Res);
                }
            }

            // Package headers never get a realize-code row. The row shows the code as its text,
            // with quantity -999 and no date.
            if (!String.IsNullOrEmpty(A.sRealizeCode) && !A.bIsPackageHeader)
            {
                Line_Res = new ByRoomLine();

                if (eLang == eLang_t.HebrewIsraeli)
                {
                    Line_Res.sDesc = A.sRealizeCode;
                }
                else
                {
                    Line_Res.sDesc = A.sRealizeCode;
                }

                Line_Res.iQty = -999;
                Line_Res.sDate = "";

                // The barcode encodes a fixed voucher address with the code as its query string.
                // If generation fails, the row is still added, but without an image and with bPic
                // left unset.
                try
                {
                    var barcode = new EZCommon.EzBarcode();

                    string sURL = string.Format("https://secure.vouchers.example/Secure/RealizeVoucher_2?{0}", A.sRealizeCode);

                    barcode.Generate(sURL);
                    Line_Res.sImage = barcode.ImageAsString();
                    Line_Res.bPic = true;
                }
                catch
                { }

                LRes.Add(Line_Res);
            }

                return LRes;
        }

        /// <summary>
        /// Appends one Payment element for each row of the first table, sorted by dtStart. Each
        /// element's date is the row's start moved forward by iPaymentIndex months. Any error stops
        /// the loop, but the elements already added stay in the document.
        /// </summary>
        private void xmlPaymentList(DataSet ds, ref System.Xml.XmlDocument xmlDoc, ref System.Xml.XmlElement OrderNode, bool bMnthlyPay_CoordinatePayments)
        {
            try
            {
                DataView dv = ds.Tables[0].DefaultView;
                dv.Sort = "dtStart";

                for (int i = 0; i < dv.Count; i++)
                {
                    System.Xml.XmlElement PaymentNode = xmlDoc.CreateElement("Payment");
                    OrderNode.AppendChild(PaymentNode);

                    System.Xml.XmlElement DataNode;
                    System.Xml.XmlText textXML;

                    DataRowView drv = dv[i];
                    DateTime dtStart = Convert.ToDateTime(drv["dtStart"]);
                    string sValue = drv["sValue"].ToString();
                    // The stored value is made to parse under the current culture. 3.5 formatted
                    // as N2 has the decimal separator at index 1, so "." becomes that separator
                    // before Convert.ToDecimal. If parsing fails, the amount is 0.
                    sValue = sValue.Replace(".", (7.0 / 2.0).ToString("N2").Substring(1, 1));                    

                    decimal Value = 0;
                    try
                    {
                        Value = Convert.ToDecimal(sValue);
                    }
                    catch { }

                    int iPaymentIndex = Convert.ToInt32(drv["iPaymentIndex"]);
                    dtStart = dtStart.AddMonths(iPaymentIndex);

                    // With coordinated monthly payments, every payment after the first moves to
                    // the first day of its month. Example: start Jan 15 with index 2 gives Mar 15,
                    // then Mar 15 plus (-15 + 1) days gives Mar 1.
                    if (bMnthlyPay_CoordinatePayments && iPaymentIndex > 0)
                    {
                        dtStart = dtStart.AddDays(-1 * dtStart.Day + 1);
                    }
                    
                    DataNode = xmlDoc.CreateElement("sdtStart");
                    textXML = xmlDoc.CreateTextNode(dtStart.ToShortDateString());
                    DataNode.AppendChild(textXML);
                    PaymentNode.AppendChild(DataNode);

                    DataNode = xmlDoc.CreateElement("cAmount");
                    textXML = xmlDoc.CreateTextNode(Value.ToString("N2"));
                    DataNode.AppendChild(textXML);
                    PaymentNode.AppendChild(DataNode);

                }
            }
            catch (Exception ex)
            {}
        }

        /// <summary>
        /// Builds the payment schedule from the stay itself when there are no stored payment rows.
        /// A positive monthly fee gives whole-month payments plus a remainder. A zero fee splits
        /// cTotal by nightly rate over calendar months.
        /// </summary>
        private void xmlPaymentList_NoRLL(DateTime dtStart, short iNights, decimal cMonthlyFee, decimal cTotal, ref System.Xml.XmlDocument xmlDoc, ref System.Xml.XmlElement OrderNode)
        {
            try
            {
                System.Xml.XmlElement PaymentNode;
                System.Xml.XmlElement DataNode;
                System.Xml.XmlText textXML;

                int iNumOfMonths = 0;
                int iNumOfDays = 0;
                DateTime dtCurrStart = dtStart;
                decimal cDayAmount = 0;
                decimal cTotalLeft = 0;

                // The nightly rate is used only in the zero-fee branch. iNights must be non-zero
                // here, because a decimal divided by zero throws and ends the method.
                if(cMonthlyFee == 0)
                {
                    cDayAmount = cTotal / iNights;
                }

                if (cMonthlyFee > 0)
                {
                    // CMisc.SetiMonthiDays fills the whole months and leftover days for the stay.
                    // Each month is charged cMonthlyFee on successive monthly dates from dtStart.
                    CMisc.SetiMonthiDays(dtStart, iNights, ref iNumOfMonths, ref iNumOfDays);

                    for (int j = 0; j < iNumOfMonths; j++)
                    {
                        PaymentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(PaymentNode);

                        DataNode = xmlDoc.CreateElement("sdtStart");
                        textXML = xmlDoc.CreateTextNode(dtCurrStart.ToShortDateString());
                        DataNode.AppendChild(textXML);
                        PaymentNode.AppendChild(DataNode);

                        DataNode = xmlDoc.CreateElement("cAmount");
                        textXML = xmlDoc.CreateTextNode(cMonthlyFee.ToString("N2"));
                        DataNode.AppendChild(textXML);
                        PaymentNode.AppendChild(DataNode);

                        dtCurrStart = dtCurrStart.AddMonths(1);
                    }

                    // Leftover days get one last payment of whatever is left of cTotal after the
                    // monthly fees. If the fees already reach the total, that amount can be zero
                    // or negative.
                    if (iNumOfDays > 0)
                    {
                        PaymentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(PaymentNode);

                        DataNode = xmlDoc.CreateElement("sdtStart");
                        textXML = xmlDoc.CreateTextNode(dtCurrStart.ToShortDateString());
                        DataNode.AppendChild(textXML);
                        PaymentNode.AppendChild(DataNode);

                        DataNode = xmlDoc.CreateElement("cAmount");
                        textXML = xmlDoc.CreateTextNode((cTotal - iNumOfMonths * cMonthlyFee).ToString("N2"));
                        DataNode.AppendChild(textXML);
                        PaymentNode.AppendChild(DataNode);
                    }
                }
                else
                {
                    // A month is charged while a full month from the current start still ends
                    // before the last night. Example: start Jan 10, 45 nights, total 450 (10 a
                    // night). Feb 10 < Feb 23, so 31 nights are charged at 310. Mar 10 is not <
                    // Feb 23, so the loop ends.
                    while (dtCurrStart.AddMonths(1) < dtStart.AddDays(iNights - 1))
                    {
                        int iNights2BeDebit = (dtCurrStart.AddMonths(1) - dtCurrStart).Days;

                        PaymentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(PaymentNode);

                        DataNode = xmlDoc.CreateElement("sdtStart");
                        textXML = xmlDoc.CreateTextNode(dtCurrStart.ToShortDateString());
                        DataNode.AppendChild(textXML);
                        PaymentNode.AppendChild(DataNode);

                        DataNode = xmlDoc.CreateElement("cAmount");
                        textXML = xmlDoc.CreateTextNode((iNights2BeDebit * cDayAmount).ToString("N2"));
                        DataNode.AppendChild(textXML);
                        PaymentNode.AppendChild(DataNode);

                        cTotalLeft = cTotalLeft + iNights2BeDebit * cDayAmount;
                        dtCurrStart = dtCurrStart.AddMonths(1);
                    }
                    // The remainder falls on the last current start. In the example, 450 - 310 =
                    // 140 is charged on Feb 10. No remainder element is written when the months
                    // already cover the total.
                    if (cTotal - cTotalLeft > 0)
                    {
                        PaymentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(PaymentNode);

                        DataNode = xmlDoc.CreateElement("sdtStart");
                        textXML = xmlDoc.CreateTextNode(dtCurrStart.ToShortDateString());
                        DataNode.AppendChild(textXML);
                        PaymentNode.AppendChild(DataNode);

                        DataNode = xmlDoc.CreateElement("cAmount");
                        textXML = xmlDoc.CreateTextNode((cTotal - cTotalLeft).ToString("N2"));
                        DataNode.AppendChild(textXML);
                        PaymentNode.AppendChild(DataNode);
                    
                    }
                }
            }
            catch (Exception ex)
            {}
        }

        /// <summary>
        /// Moves the price of every extra whose CExtra setting has bOverLoadOnRoom (package lines
        /// excepted) onto the room sub-items, then zeroes the extra's prices. Returns false if any
        /// exception occurs. Changes made before the failure are kept.
        /// </summary>
        private bool OverLoad_Extras_On_Rooms()
        {
            bool bResult = true;

            try
            {

                for (int iRoom = 0; this.lstSubItems != null && iRoom < this.lstSubItems.Count; iRoom++)
                {
                    for (int iAdd = 0; iAdd < this.lstSubItems[iRoom].lstAdds.Count; iAdd++)
                    {
                        CAdd A = lstSubItems[iRoom].lstAdds[iAdd];

                        CExtra tmpExtra = new CExtra(_DBInterface);
                        tmpExtra.Fill(iItemId, A.iExtraId);

                        // A room-level extra adds its net price to the room's price and unit
                        // price. Example: a price of 120 with a discount of 20 adds 100 to both.
                        // The extra's price, unit price and discount are then set to 0.
                        if (tmpExtra.bOverLoadOnRoom && !A.bIsPackageLine)
                        {
                            decimal pRoom = lstSubItems[iRoom].lstAdds[iAdd].cPrice - lstSubItems[iRoom].lstAdds[iAdd].cDiscount;

                            lstSubItems[iRoom].cPrice += pRoom;
                            lstSubItems[iRoom].cUnitPrice += pRoom;

                            lstSubItems[iRoom].lstAdds[iAdd].cPrice = 0;
                            lstSubItems[iRoom].lstAdds[iAdd].cUnitPrice = 0;
                            lstSubItems[iRoom].lstAdds[iAdd].cDiscount = 0;

                        }
                    }
                }

                // Reservation-level extras are spread over the rooms only when there is at least
                // one room. Coupons start with price 0, so they are not spread but are still
                // zeroed at the end.
                if (this.lstSubItems != null && lstSubItems.Count > 0)
                {
                    for (int i = 0; lstAdds != null && i < lstAdds.Count; i++)
                    {
                        CAdd A = lstAdds[i];

                        CExtra tmpExtra = new CExtra(_DBInterface);
                        tmpExtra.Fill(iItemId, A.iExtraId);

                        if (tmpExtra.bOverLoadOnRoom && !A.bIsPackageLine)
                        {
                            int pax = A.iQty;
                            int AdultPax = A.iQty_Adult;
                            int ChildPax = A.iQty_Child;

                            decimal price = A.bCoupon ? 0 : A.cPrice;
                            int iRoomSrt = 0;
                            CSubItem tmpSubItem = null;
                            decimal tmpPrice = 0;

                            // Rooms are visited round robin, wrapping to the first, until the
                            // whole price is spent. Per-person extras charge each room its adults
                            // and children at the extra's age prices. Other types charge one unit
                            // price. The last share is capped at what is left.
                            while (price > 0)
                            {
                                tmpSubItem = ((CSubItem)lstSubItems[iRoomSrt++]);

                                if (iRoomSrt >= lstSubItems.Count)
                                {
                                    iRoomSrt = 0;
                                }

                                tmpPrice = 0;
                                switch (tmpExtra.eDebitType)
                                {
                                    case eDebitType_t.PerPerson:
                                    case eDebitType_t.PerPersonPerNight:
                                        tmpPrice = tmpSubItem.iAdults * A.cUnitPrice_Adult + tmpSubItem.iChilds * A.cUnitPrice_Child;
                                        break;
                                    default:
                                        tmpPrice = A.cUnitPrice;
                                        break;
                                }

                                if (tmpPrice > price) tmpPrice = price;

                                tmpSubItem.cPrice += tmpPrice;
                                tmpSubItem.cUnitPrice += tmpPrice;
                                // The discount goes to rooms in the same ratio as the price.
                                // Example: price 300, discount 30 and a share of 100 gives
                                // 30*100/300 = 10. A.cPrice is positive here because the loop runs
                                // only while price > 0.
                                tmpSubItem.cDiscount += A.cDiscount * tmpPrice / A.cPrice;

                                price -= tmpPrice;
                            }

                            // The same spreading is repeated over lstSubItems_GroupBy, so those
                            // sub-items also carry the extra's price.
                            price = A.bCoupon ? 0 : A.cPrice;
                            iRoomSrt = 0;
                            while (price > 0)
                            {
                                tmpSubItem = ((CSubItem)lstSubItems_GroupBy[iRoomSrt++]);

                                if (iRoomSrt >= lstSubItems_GroupBy.Count)
                                {
                                    iRoomSrt = 0;
                                }

                                tmpPrice = 0;
                                switch (tmpExtra.eDebitType)
                                {
                                    case eDebitType_t.PerPerson:
                                    case eDebitType_t.PerPersonPerNight:
                                        tmpPrice = tmpSubItem.iAdults * A.cUnitPrice_Adult + tmpSubItem.iChilds * A.cUnitPrice_Child;
                                        break;
                                    default:
                                        tmpPrice = A.cUnitPrice;
                                        break;
                                }

                                if (tmpPrice > price) tmpPrice = price;

                                tmpSubItem.cPrice += tmpPrice;
                                tmpSubItem.cUnitPrice += tmpPrice;
                                tmpSubItem.cDiscount += A.cDiscount * tmpPrice / A.cPrice;

                                price -= tmpPrice;
                            }


                            // Zeroed last, because both loops above read the extra's prices and
                            // discount.
                            A.cUnitPrice_Child = A.cUnitPrice_Adult = A.cUnitPrice = A.cPrice = A.cDiscount = 0;
                            

                        }

                    }
                }
                
            }
            catch (Exception ex)
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Maps the reservation's line type to the join type that stores its card. Any other line
        /// type throws, which GetCCard catches and reports as false.
        /// </summary>
        private eJoinType_t GetJoinType()
        {
            switch (eLineType)
            {
                case eOrderLineType_t.Events:
                    return eJoinType_t.EventsCard;
                case eOrderLineType_t.Hosted:
                    return eJoinType_t.CreditCard;
                case eOrderLineType_t.Housing:
                    return eJoinType_t.HousingCard;
                default:
                    throw new Exception();
            }
        }



        /// <summary>
        /// Sets sCCard from the active, non-empty card rows joined to this item and order. The
        /// first such row fills an empty sCCard. A later row replaces it only if its card is
        /// checked and has an authorization number. Returns false on any exception.
        /// </summary>
        private bool GetCCard()
        {
            bool bResult = true;

            try
            {
                DataView dv = _DBInterface.dvTblJoin_ByLeftId(this.iItemId, GetJoinType(), this.iOrderId);

                if (dv.Count > 0)
                {
                    foreach (DataRowView Row in dv)
                    {
                        string sCard = "";
                        try
                        {
                            sCard = Row["sText"].ToString();
                        }
                        catch
                        { }

                        if (!String.IsNullOrEmpty(sCard) && Convert.ToBoolean(Row["bActive"]))
                        {
                            if (String.IsNullOrEmpty(this.sCCard))
                            {
                                this.sCCard = Row["sText"].ToString();
                            }
                            else
                            {
                                CCard oldOne = new CCard();
                                oldOne.FromString(Row["sText"].ToString());
                                if (oldOne.bChecked && !String.IsNullOrEmpty(oldOne.sAouthorizationNo))
                                {
                                    this.sCCard = Row["sText"].ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bResult = false;
            }
            return bResult;
        }
    
    }
}
