/*
 * Checks the XML reservation form that TestReservation.xmlReservationForm builds from a booking
 * DataSet supplied by BookingData. Each test loads the data and edits rows or parameters to set up
 * one case. It then renders the form through Form and reads elements of the parsed root. Expected
 * amounts come from DataTable.Compute over the same tables, so the tests follow whatever values
 * the booking data holds. Helpers that add tables or rows, such as Payments, CopyAs and Param,
 * must run before the form they affect is built.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EZCommon;
using Xunit;

namespace GalvaRix.Tests
{
    // xmlReservationForm refills only when item, order or line type change, so every form comes
    // from a fresh TestReservation. Expected amounts are worked out from the booking's tables.
    public class ReservationFormTests
    {
        /// <summary>
        /// Builds a fresh TestReservation on each call, so edits made to ds between two calls in
        /// one test show up in the second form. The defaults give a whole-booking voucher with no
        /// paid amounts, and a nonzero iLineId narrows the form to one room line.
        /// </summary>
        private static XElement Form(DataSet ds, eOrderLineType_t eLineType = eOrderLineType_t.Booking, int iLineId = 0, bool bShowPaid = false, eResFormType_t eType = eResFormType_t.eResVoucher)
        {
            string sXml = BookingData.Reservation(ds).xmlReservationForm(BookingData.iItemId, BookingData.iOrderId, eLineType, iLineId, bShowPaid, eType);
            return XDocument.Parse(sXml).Root;
        }

        /// <summary>
        /// Returns the added row so a test can change its sValue later, as the self check-in test
        /// does between two renders.
        /// </summary>
        private static DataRow Param(DataSet ds, string sName, string sValue)
        {
            return BookingData.AddRow(ds, "Params", new { iItemId = BookingData.iItemId, sName, sValue });
        }

        /// <summary>
        /// DataTable.Compute yields DBNull when no row matches the filter, and that becomes 0, so a
        /// sum over an empty selection adds nothing.
        /// </summary>
        private static decimal Sum(DataSet ds, string sTable, string sColumn, string sFilter)
        {
            object o = ds.Tables[sTable].Compute("Sum(" + sColumn + ")", sFilter);
            return o == DBNull.Value ? 0m : Convert.ToDecimal(o);
        }

        // Room lines paid by a value coupon (the -888 marker) print no price and are not counted.
        // The booking's room lines differ in sub item, so each is a group of its own.
        private static decimal GroupedTotal(DataSet ds)
        {
            // Only extras whose iResLineId is 99 or more are added here, unlike RealLinesTotal,
            // which takes every non-coupon extra. Coupon rows are left out of both tables.
            return Sum(ds, "ReservationLines", "cLinePrice", "bCoupon = false") + Sum(ds, "Adds", "cAdds", "iResLineId >= 99 AND bCoupon = 0");
        }

        /// <summary>
        /// Expected total when paid amounts are shown: all non-coupon room lines plus every
        /// non-coupon extra, whatever its iResLineId.
        /// </summary>
        private static decimal RealLinesTotal(DataSet ds)
        {
            return Sum(ds, "ReservationLines", "cLinePrice", "bCoupon = false") + Sum(ds, "Adds", "cAdds", "bCoupon = 0");
        }

        /// <summary>
        /// A missing cPrice gives null, which lets tests assert that a line prints no price. Values
        /// that are present are parsed with the invariant culture, so a point is the decimal
        /// separator.
        /// </summary>
        private static decimal? Price(XElement oLine)
        {
            XElement e = oLine.Element("cPrice");
            return e == null ? (decimal?)null : decimal.Parse(e.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Matches on the start of sDesc because a description can carry more text after its label.
        /// Only the first match is returned, and a miss fails the test with the parent element's
        /// name in the message.
        /// </summary>
        private static XElement Line(XElement oParent, string sDescStart)
        {
            XElement oLine = oParent.Elements("Line").FirstOrDefault(l => l.Element("sDesc").Value.StartsWith(sDescStart));
            Assert.True(oLine != null, "No line \"" + sDescStart + "\" in " + oParent.Name);
            return oLine;
        }

        private static decimal? GrandTotal(XElement oRoot)
        {
            // First throws when ResTotal has no line flagged bGrandTotal, and a missing Order or
            // ResTotal throws too, so a form without totals cannot pass a grand-total check.
            return Price(oRoot.Element("Order").Element("ResTotal").Elements("Line").First(l => l.Element("bGrandTotal").Value == "1"));
        }

        /// <summary>
        /// DataSet.Tables.Add throws if RoomsPaid already exists, so this runs at most once per
        /// DataSet, and calling it with no payments leaves an empty table. Values are written in
        /// column order: currency 1, bMarkUsed 0, the paid amount into cInvoices and an exchange
        /// rate of 1. Line id 0 stands for a payment on the whole order.
        /// </summary>
        private static void Payments(DataSet ds, params (int iLineId, decimal cPaid, int bCoupon)[] aPaid)
        {
            DataTable tbl = ds.Tables.Add("RoomsPaid");
            foreach (string s in new[] { "iItemId", "iOrderId", "iReservationsLineId", "iCurrency", "bCoupon", "bMarkUsed" })
                tbl.Columns.Add(s, typeof(int));
            tbl.Columns.Add("cInvoices", typeof(decimal));
            tbl.Columns.Add("cExchangeRate", typeof(decimal));
            foreach (var p in aPaid)
                tbl.Rows.Add(BookingData.iItemId, BookingData.iOrderId, p.iLineId, 1, p.bCoupon, 0, p.cPaid, 1m);
        }

        // Copies the booking's header, lines and extras under another line type.
        private static void CopyAs(DataSet ds, eOrderLineType_t eLineType)
        {
            // Select returns a snapshot array, so copies added inside the loop are not fed back
            // into it. Rows.Add returns the new row, and its iLineType is then overwritten.
            foreach (string s in new[] { "ReservationHeaders", "ReservationLines", "Adds" })
                foreach (DataRow dr in ds.Tables[s].Select("iLineType = " + (int)eOrderLineType_t.Booking))
                    ds.Tables[s].Rows.Add(dr.ItemArray)["iLineType"] = (int)eLineType;
        }

        /// <summary>
        /// For a whole booking, bOneRoomOnly is 0 and dates print in US English as weekday, day,
        /// month and year. Check-out is the start date plus the nights, and each reservation line
        /// gets its own SubItem.
        /// </summary>
        [Fact]
        public void WholeReservation_PrintsHeaderGroupedRoomsAndGrandTotal()
        {
            DataSet ds = BookingData.Load();
            DataRow drHeader = BookingData.Row(ds, "ReservationHeaders", "iOrderId", BookingData.iOrderId);
            DateTime dtStart = (DateTime)drHeader["dtStart"];
            int iNights = Convert.ToInt32(drHeader["iNights"]);
            CultureInfo us = new CultureInfo("en-US");

            XElement oRoot = Form(ds);
            XElement oOrder = oRoot.Element("Order");

            Assert.Equal("0", oRoot.Element("bOneRoomOnly").Value);
            Assert.Equal(BookingData.Row(ds, "Clients", "iClientId", drHeader["iClientId"])["sFullName"], oOrder.Element("sGuestName").Value);
            Assert.Equal(dtStart.ToString("ddd dd MMM yyyy", us), oOrder.Element("dtCheckin").Value);
            Assert.Equal(dtStart.AddDays(iNights).ToString("ddd dd MMM yyyy", us), oOrder.Element("dtCheckout").Value);
            Assert.Equal(iNights + " nights", oOrder.Element("sNights").Value);
            Assert.Equal(ds.Tables["ReservationLines"].Rows.Count, oOrder.Elements("SubItem").Count());
            Assert.Equal(GroupedTotal(ds), GrandTotal(oRoot));
        }

        [Fact]
        public void SingleLine_PrintsOnlyThatLineWithItsExtrasAndOwnTotal()
        {
            DataSet ds = BookingData.Load();
            const int iLineId = 1001;

            XElement oRoot = Form(ds, iLineId: iLineId);
            XElement oOrder = oRoot.Element("Order");

            Assert.Equal("1", oRoot.Element("bOneRoomOnly").Value);
            XElement oRoom = Assert.Single(oOrder.Elements("SubItem"));
            DataRow drExtra = ds.Tables["Adds"].Select("iReservationLineId = " + iLineId).Single();
            Assert.Equal((decimal)drExtra["cAdds"], Price(Line(oRoom, drExtra["sExtraDesc"].ToString())));
            XElement oTotal = oRoom.Elements("Line").Single(l => l.Element("bTotal").Value == "1");
            Assert.Equal(Sum(ds, "ReservationLines", "cLinePrice", "iLineId = " + iLineId) + (decimal)drExtra["cAdds"], Price(oTotal));
            Assert.Null(oOrder.Element("ResExtras"));
            Assert.Null(oOrder.Element("ResTotal"));
        }

        /// <summary>
        /// Lists the form types that mark the form for the guest. For eResInvoice the element is
        /// absent, and the explicit string cast of a missing element gives null.
        /// </summary>
        [Theory]
        [InlineData(eResFormType_t.eResFormType_VAT_Invoice, true)]
        [InlineData(eResFormType_t.eResFormType_Simple_Invoice, true)]
        [InlineData(eResFormType_t.eResInvoice, false)]
        public void InvoiceTypes_MarkFormForGuest(eResFormType_t eType, bool bForGuest)
        {
            XElement oRoot = Form(BookingData.Load(), eType: eType);

            Assert.Equal(bForGuest ? "1" : null, (string)oRoot.Element("bForGuest"));
        }

        /// <summary>
        /// After the booking is copied as a quotation and bNoTotals_Quotation is set, the quotation
        /// form drops ResTotal. The booking form built from the same data still has it.
        /// </summary>
        [Fact]
        public void Quotation_NoTotalsParameter_HidesTotalsOfQuotationsOnly()
        {
            DataSet ds = BookingData.Load();
            CopyAs(ds, eOrderLineType_t.Line_Quotation);
            Param(ds, "bNoTotals_Quotation", "True");

            XElement oQuotation = Form(ds, eOrderLineType_t.Line_Quotation).Element("Order");

            Assert.Equal(ds.Tables["ReservationLines"].Select("iLineType = 1").Length, oQuotation.Elements("SubItem").Count());
            Assert.Null(oQuotation.Element("ResTotal"));
            Assert.NotNull(Form(ds).Element("Order").Element("ResTotal"));
        }

        /// <summary>
        /// sCCard holds fields split on '|', and the second field is the card number with dashes.
        /// The form must show "**" plus the last four digits and "***" for the CVV. Neither the
        /// dashed nor the undashed leading digits may appear anywhere in the XML.
        /// </summary>
        [Fact]
        public void StoredCard_IsMaskedToLastFourDigits()
        {
            DataSet ds = BookingData.Load();
            string[] aCard = BookingData.Row(ds, "ReservationHeaders", "iOrderId", BookingData.iOrderId)["sCCard"].ToString().Split('|');
            string sDigits = aCard[1].Replace("-", "");

            XElement oRoot = Form(ds);
            XElement oCard = oRoot.Element("Order").Element("CreditCard");

            Assert.Equal("**" + sDigits.Substring(sDigits.Length - 4), oCard.Element("CCNo").Value);
            Assert.Equal("***", oCard.Element("CCCvv").Value);
            Assert.DoesNotContain(aCard[1].Substring(0, aCard[1].Length - 4), oRoot.ToString());
            Assert.DoesNotContain(sDigits.Substring(0, sDigits.Length - 4), oRoot.ToString());
        }

        [Fact]
        public void ShowPaid_PrintsRealLinesWithDepositsAndBalances()
        {
            DataSet ds = BookingData.Load();
            const decimal cLinePaid = 100m, cOrderPaid = 50m;
            // The coupon payment must count nowhere.
            Payments(ds, (1001, cLinePaid, 0), (0, cOrderPaid, 0), (1002, 900m, 1));

            XElement oOrder = Form(ds, bShowPaid: true).Element("Order");

            XElement[] aRooms = oOrder.Elements("SubItem").ToArray();
            Assert.Equal(ds.Tables["ReservationLines"].Rows.Count, aRooms.Length);
            decimal cLineTotal = Sum(ds, "ReservationLines", "cLinePrice", "iLineId = 1001") + Sum(ds, "Adds", "cAdds", "iReservationLineId = 1001");
            Assert.Equal(cLineTotal, Price(Line(aRooms[0], "Total")));
            Assert.Equal(cLinePaid, Price(Line(aRooms[0], "Deposit")));
            Assert.Equal(cLineTotal - cLinePaid, Price(Line(aRooms[0], "Balance")));

            XElement oTotals = oOrder.Element("ResTotal");
            decimal cTotal = RealLinesTotal(ds);
            Assert.Equal(cTotal, Price(Line(oTotals, "Total")));
            Assert.Equal(cLinePaid + cOrderPaid, Price(Line(oTotals, "Deposit")));
            Assert.Equal(cTotal - cLinePaid - cOrderPaid, Price(Line(oTotals, "Balance")));
        }

        /// <summary>
        /// Payments with no rows gives an empty RoomsPaid table for the paid view. With the country
        /// currency set to 1 and extra 2001 moved to currency 2, the room prints two subtotal
        /// lines, one per currency. The grand total still equals RealLinesTotal, so the line is not
        /// counted twice.
        /// </summary>
        [Fact]
        public void ShowPaid_TwoCurrencyLine_CountsLineOnceInGrandTotal()
        {
            DataSet ds = BookingData.Load();
            Payments(ds);
            Param(ds, "iCountryCurrency", "1");
            // The room is in the country currency, its parking extra in another one.
            BookingData.Row(ds, "Adds", "iLineId", 2001)["iCurrency"] = 2;

            XElement oRoot = Form(ds, bShowPaid: true);

            XElement oRoom = oRoot.Element("Order").Elements("SubItem").First();
            Assert.Equal(2, oRoom.Elements("Line").Count(l => l.Element("sDesc").Value.StartsWith("subtotal")));
            Assert.Equal(RealLinesTotal(ds), GrandTotal(oRoot));
        }

        /// <summary>
        /// Marking the extra of add 2002 as bOverLoadOnRoom moves its cAdds onto the first room's
        /// first line. Its ResExtras line then has no price, and the grand total stays unchanged.
        /// </summary>
        [Fact]
        public void OrderExtraOverloadedOnRoom_MovesItsPriceOntoTheRoom()
        {
            DataSet ds = BookingData.Load();
            DataRow drExtra = BookingData.Row(ds, "Adds", "iLineId", 2002);
            BookingData.Row(ds, "Extras", "iExtraId", drExtra["iExtraId"])["bOverLoadOnRoom"] = true;
            // The first room's adults cover the extra's per-person price, so all of it lands there.
            decimal cRoom = (decimal)BookingData.Row(ds, "ReservationLines", "iLineId", 1001)["cLinePrice"] + (decimal)drExtra["cAdds"];
            decimal cTotal = GroupedTotal(ds);

            XElement oRoot = Form(ds);
            XElement oOrder = oRoot.Element("Order");

            Assert.Equal(cRoom, Price(oOrder.Element("SubItem").Element("Line")));
            Assert.Null(Price(Line(oOrder.Element("ResExtras"), drExtra["sExtraDesc"].ToString())));
            Assert.Equal(cTotal, GrandTotal(oRoot));
        }

        [Fact]
        public void OrderExtraOverloadedOnRooms_SpreadsItsDiscountWithItsPrice()
        {
            // Each room's 2 adults take 160 of the extra's 240 at 80 a person, so the first room
            // gets 160 and the second the last 80, with the discount of 24 split 16 and 8.
            DataSet ds = BookingData.Load();
            DataRow drExtra = BookingData.Row(ds, "Adds", "iLineId", 2002);
            drExtra["cAdds"] = 240m; drExtra["cDiscount"] = 24m;
            BookingData.Row(ds, "Extras", "iExtraId", drExtra["iExtraId"])["bOverLoadOnRoom"] = true;
            // The reservation is kept rather than built through Form, so lstSubItems and
            // lstSubItems_GroupBy can be read after the call. The returned XML is not needed.
            TestReservation oRes = BookingData.Reservation(ds);

            oRes.xmlReservationForm(BookingData.iItemId, BookingData.iOrderId, eOrderLineType_t.Booking, 0, false, eResFormType_t.eResVoucher);

            Assert.Equal(new[] { 16m, 8m }, oRes.lstSubItems.Select(s => s.cDiscount));
            Assert.Equal(new[] { 16m, 8m }, oRes.lstSubItems_GroupBy.Select(s => s.cDiscount));
        }

        /// <summary>
        /// Extra 2001 becomes a half-board meal, so 2 adults at 30 plus 1 child at 10 gives 70 for
        /// its AddsTiming night. It prints as a Night with an empty Date and a Rate starting "3 x "
        /// for the three people. The 70 is also added to the room's night prices in sSubTotal,
        /// formatted with two decimals.
        /// </summary>
        [Fact]
        public void MealExtra_NightRowChargesAdultsAndChildren()
        {
            DataSet ds = BookingData.Load();
            DataRow drMeal = BookingData.Row(ds, "Adds", "iLineId", 2001);
            drMeal["iExtraType"] = (int)eExtraType_t.HB; drMeal["iQty_Adult"] = 2; drMeal["iQty_Child"] = 1;
            drMeal["cUnitPrice_Adult"] = 30m; drMeal["cUnitPrice_Child"] = 10m;
            BookingData.AddRow(ds, "AddsTiming", new { iItemId = BookingData.iItemId, iAddsLineId = 2001, dtDate = new DateTime(2026, 7, 1), iAdults = (short)2, iChilds = (short)1 });

            XElement oRoom = Form(ds, iLineId: 1001).Element("Order").Element("SubItem");

            XElement oMeal = oRoom.Elements("Night").Single(n => n.Element("Date").Value == "");
            Assert.StartsWith("70.00 ", oMeal.Element("Price").Value);
            Assert.StartsWith("3 x ", oMeal.Element("Rate").Value);
            Assert.StartsWith((Sum(ds, "NightPrices", "cPrice", "iReservationsLineId = 1001") + 70m).ToString("0.00", CultureInfo.InvariantCulture) + " ", oRoom.Element("sSubTotal").Value);
        }

        /// <summary>
        /// A check-in time on the header prints as the single line of sCheckinRemark, and no
        /// sPrivateRemark element is produced.
        /// </summary>
        [Fact]
        public void Header_CheckinTime_PrintsItAsCheckinRemark()
        {
            DataSet ds = BookingData.Load();
            BookingData.Row(ds, "ReservationHeaders", "iOrderId", BookingData.iOrderId)["sCheckinTime"] = "14:00";

            XElement oOrder = Form(ds).Element("Order");

            Assert.Equal("14:00", oOrder.Element("sCheckinRemark").Element("Line").Value);
            Assert.Null(oOrder.Element("sPrivateRemark"));
        }

        /// <summary>
        /// An extra with quantity 0 still prints its full cAdds in ResExtras and still counts in
        /// the grand total.
        /// </summary>
        [Fact]
        public void ExtraOfQuantityZero_StillPrintsWithTheOtherLines()
        {
            DataSet ds = BookingData.Load();
            DataRow drExtra = BookingData.Row(ds, "Adds", "iLineId", 2002);
            drExtra["iQty"] = 0;

            XElement oRoot = Form(ds);

            Assert.Equal((decimal)drExtra["cAdds"], Price(Line(oRoot.Element("Order").Element("ResExtras"), drExtra["sExtraDesc"].ToString())));
            Assert.Equal(GroupedTotal(ds), GrandTotal(oRoot));
        }

        [Fact]
        public void QuotationPriceList_UsesLatestEndDateOfTheRooms()
        {
            DataSet ds = BookingData.Load();
            DateTime dtLastNight = new DateTime(2026, 7, 5);
            // The end date is changed before CopyAs so the board copies carry it too. dtFirst is
            // read after the copy, which only duplicates rows with the same start dates.
            BookingData.Row(ds, "ReservationLines", "iLineId", 1002)["dtEnd"] = dtLastNight;
            CopyAs(ds, eOrderLineType_t.eResLineBoard);
            Param(ds, "bEventsNConferences", "True");
            BookingData.AddRow(ds, "tblTexts", new { iItemId = BookingData.iItemId, iRefType = (int)etblTextRefType_t.eResAdditional_QuotationPriceList, iRefId = BookingData.iOrderId, sText = "Smith group~~~~~3|120.50~4|80" });
            DateTime dtFirst = (DateTime)ds.Tables["ReservationLines"].Compute("Min(dtStart)", "");

            XElement oOrder = Form(ds, eOrderLineType_t.eResLineBoard).Element("Order");

            // Two price list entries are expected from the text row. sdtEnd is the day after the
            // latest room end date, in the current culture's short format. iNights counts both
            // ends, so a first start of 1 July gives 5 − 1 + 1 = 5.
            Assert.Equal(2, oOrder.Elements("QutationPriceList").Count());
            Assert.Equal(dtLastNight.AddDays(1).ToShortDateString(), oOrder.Element("sdtEnd").Value);
            Assert.Equal(((dtLastNight - dtFirst).Days + 1).ToString(), oOrder.Element("iNights").Value);
        }

        /// <summary>
        /// The same parameter row is switched from False to True between two renders. Only True
        /// produces bSelfCheckin 1 and an https link with a query string.
        /// </summary>
        [Fact]
        public void SelfCheckIn_ParameterTrue_PrintsLink()
        {
            DataSet ds = BookingData.Load();
            DataRow drParam = Param(ds, "bSelfCheckIn", "False");
            Assert.Null(Form(ds).Element("Order").Element("SelfCheckinLink"));
            drParam["sValue"] = "True";

            XElement oOrder = Form(ds).Element("Order");

            Assert.Equal("1", oOrder.Element("bSelfCheckin").Value);
            Assert.Matches(@"^https://\S+\?\S+$", oOrder.Element("SelfCheckinLink").Value);
        }
    }
}
