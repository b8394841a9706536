/*
 * Fills a reservation from the example booking and checks the header, rooms, extras, coupons,
 * texts, monthly payments and grouping that come out, as well as Clear and SortAddsList. Small
 * helpers find rows by key in the DataSet, run Fill for item 1 and order 100 as a full booking
 * fill, and switch to a culture with comma decimals. That switch shows that amounts stored with
 * '.' still read correctly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using EZCommon;
using Xunit;

namespace GalvaRix.Tests
{
    // Each test changes the rows of the example booking (BookingData) its case needs and fills a
    // reservation from them through the database stand-in.
    public class ReservationFillTests
    {
        private const short iItem = BookingData.iItemId;
        private const int iOrder = BookingData.iOrderId;

        /// <summary>
        /// BookingData.Row takes the first match, so a missing key throws IndexOutOfRangeException
        /// rather than returning null.
        /// </summary>
        private static DataRow Header(DataSet ds) => BookingData.Row(ds, "ReservationHeaders", "iOrderId", iOrder);
        private static DataRow Line(DataSet ds, int iLineId) => BookingData.Row(ds, "ReservationLines", "iLineId", iLineId);
        private static DataRow Add(DataSet ds, int iLineId) => BookingData.Row(ds, "Adds", "iLineId", iLineId);
        private static int[] LineIds(List<CAdd> lst) => lst.Select(a => a.iLineId).ToArray();
        /// <summary>
        /// The per-night prices of one room line, in list order.
        /// </summary>
        private static decimal[] NightPrices(CSubItem o) => o.ResNightPriceList.lst.Cast<CResNightPrice>().Select(n => n.cPrice).ToArray();

        private static bool TryFill(TestReservation oRes, bool bCoordinatePayments, out DataSet dsLines)
        {
            // Fill takes dsLines by ref and hands back the room lines it read. Starting from null
            // lets the first test check what Fill returned.
            dsLines = null;
            return oRes.Fill(iItem, iItem, eOrderLineType_t.Booking, iOrder, 0, ref dsLines, bCoordinatePayments, eResFill_t.Full);
        }

        private static TestReservation Fill(DataSet ds, bool bCoordinatePayments = false)
        {
            TestReservation oRes = BookingData.Reservation(ds);
            // Asserting success here keeps later asserts from running on a reservation that failed
            // to fill.
            Assert.True(TryFill(oRes, bCoordinatePayments, out _));
            return oRes;
        }

        /// <summary>Runs fn where ',' is the decimal point and '.' groups thousands; stored amounts use '.'.</summary>
        private static T WithCommaDecimals<T>(Func<T> fn)
        {
            CultureInfo ciOld = CultureInfo.CurrentCulture;
            // InvariantCulture is read-only, so it is cloned before its separators are changed.
            CultureInfo ci = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ",";
            ci.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = ci;
            // The finally puts the old culture back even when fn throws, so no later test runs
            // under comma decimals.
            try { return fn(); }
            finally { CultureInfo.CurrentCulture = ciOld; }
        }

        [Fact]
        public void Fill_ExampleBooking_LoadsHeaderRoomsExtrasAndTexts()
        {
            DataSet ds = BookingData.Load();
            // The two remark rows differ only by iRefType, which picks the field each lands in.
            BookingData.AddRow(ds, "tblRemarks", new { iItemId = iItem, iRefType = (int)etblTextRefType_t.ReservationToOwner, iRefId = iOrder, sRemark = "Owner's friend" });
            BookingData.AddRow(ds, "tblRemarks", new { iItemId = iItem, iRefType = (int)etblTextRefType_t.ReservationToKitchen, iRefId = iOrder, sRemark = "No nuts" });
            TestReservation oRes = BookingData.Reservation(ds);

            Assert.True(TryFill(oRes, false, out DataSet dsLines));

            Assert.Equal("07/01/2026", oRes.sDate);
            // Nights, rooms, price and client come from the header, as the test expects them.
            Assert.Equal((3, 2, 1580m, 500), ((int)oRes.iNights, (int)oRes.iRooms, oRes.cPrice, oRes.iClientId));
            Assert.Equal("Arriving late in the evening", oRes.sRemark);
            Assert.Equal(new DateTime(2026, 5, 1, 9, 30, 0), oRes.dtReceived);
            // One row per room line.
            Assert.Equal(2, dsLines.Tables[0].Rows.Count);
            Assert.Equal(new[] { 1001, 1002 }, oRes.lstSubItems.Select(s => s.iLineId));
            CSubItem oDouble = oRes.lstSubItems[0], oSuite = oRes.lstSubItems[1];
            Assert.Empty(oDouble.lstCoupons);
            CCoupon oCoupon = Assert.IsType<CCoupon>(Assert.Single(oSuite.lstCoupons));
            Assert.Equal(("SPRING-77", (short)7, iItem, 50m), (oCoupon.sCouponNo, oCoupon.iCouponId, oCoupon.iCouponItemId, oCoupon.cValue));
            Assert.Equal(new[] { 2001 }, LineIds(oDouble.lstAdds));
            Assert.Empty(oSuite.lstAdds);
            Assert.Equal(new[] { 2002, 2003, 2004 }, LineIds(oRes.lstAdds));
            // 600 over three nights gives 200 a night, and the suite's 900 gives 300.
            Assert.Equal(new[] { 200m, 200m, 200m }, NightPrices(oDouble));
            Assert.Equal(new[] { 300m, 300m, 300m }, NightPrices(oSuite));
            Assert.Equal(("Owner's friend", "No nuts"), (oRes.sPropertyOwnerRemark, oRes.sKitchenRemark));
            Assert.Equal("Cancellation free of charge up to 48 hours before arrival.", oRes.sAdditionalReservationTerms_Body);
        }

        [Fact]
        public void Clear_ResetsCountersPricesAndLists_KeepsTaxesPaymentsIdsAndRemarks()
        {
            DataSet ds = BookingData.Load();
            DataRow drHeader = Header(ds);
            // The header values are set before the fill, so Clear's effect on each one can be
            // seen.
            drHeader["cVat"] = 12m; drHeader["cCommission"] = 15m; drHeader["iAgentContact"] = 4; drHeader["iActiveDays"] = 3;
            drHeader["iTariffType"] = (int)eTariffType_t.Monthly; drHeader["iOTH_HU"] = (int)eOthHu_t.OTH;
            drHeader["cTax_1"] = 7m; drHeader["cDiscount"] = 20m; drHeader["cPaid"] = 100m;
            TestReservation oRes = Fill(ds);
            // These two are only set after the fill, because the booking doesn't store them.
            oRes.iUserId = 9;
            oRes.iChangeLevel = 2;

            oRes.Clear();

            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, new[] { oRes.iUserId, oRes.iAgentContact, oRes.iActiveDays, oRes.iRooms, oRes.iNights, oRes.iChangeLevel });
            Assert.Equal(new[] { 0m, 0m, 0m }, new[] { oRes.cPrice, oRes.cVat, oRes.cCommission });
            Assert.Equal((eTariffType_t.NIGHTS, eOthHu_t.NONE), (oRes.eTariffType, oRes.eOTH_HU));
            Assert.Empty(oRes.lstSubItems);
            Assert.Empty(oRes.lstAdds);
            Assert.Empty(oRes.lstSubItems_GroupBy);
            // Taxes, discount and payment survive Clear.
            Assert.Equal(new[] { 7m, 20m, 100m }, new[] { oRes.cTax_1, oRes.cDiscount, oRes.cPaid });
            Assert.Equal((500, iOrder, "Arriving late in the evening"), (oRes.iClientId, oRes.iOrderId, oRes.sRemark));
            // A reservation that was never filled has no room list yet.
            Assert.Null(Record.Exception(() => new TestReservation().Clear()));
        }

        [Fact]
        public void LstDistinctExtras_GivesEachExtraIdOnce()
        {
            // Parking (31) is booked on both rooms, and the spa package line takes its header's id (50).
            DataSet ds = BookingData.Load();
            DataRow drTransfer = Add(ds, 2002);
            // The transfer moves onto the suite and takes parking's extra id, so 31 now appears on
            // both rooms.
            drTransfer["iResLineId"] = 2; drTransfer["iReservationLineId"] = 1002; drTransfer["iExtraId"] = 31;
            Add(ds, 2004)["iExtraId"] = 50;

            // Sorted because the test fixes which ids appear, not their order.
            Assert.Equal(new[] { 31, 50 }, Fill(ds).lstDistinctExtras.OrderBy(i => i));
        }

        [Fact]
        public void SortAddsList_PutsEachPackageLineAfterItsHeader_DetachesAnOrphanToTheEnd()
        {
            CAdd oLineA = new CAdd { iLineId = 1, iPackageId = 5, iPackageParentLineId = 4 };
            CAdd oOrphan = new CAdd { iLineId = 2, iPackageId = 6, iPackageParentLineId = 90 };
            CAdd oPlain = new CAdd { iLineId = 3 };
            CAdd oHeaderA = new CAdd { iLineId = 4, iPackageId = 5, bIsPackageHeader = true };
            CAdd oHeaderB = new CAdd { iLineId = 5, iPackageId = 7, bIsPackageHeader = true };
            CAdd oLineB = new CAdd { iLineId = 6, iPackageId = 7, iPackageParentLineId = 5 };
            List<CAdd> lst = new List<CAdd> { oLineA, oOrphan, oPlain, oHeaderA, oHeaderB, oLineB };

            new TestReservation().SortAddsList(ref lst);

            Assert.Equal(new[] { 3, 4, 1, 5, 6, 2 }, LineIds(lst));
            // The orphan loses its package and parent ids.
            Assert.Equal((0, 0), ((int)oOrphan.iPackageId, oOrphan.iPackageParentLineId));
            // A line whose header was found keeps both ids.
            Assert.Equal((5, 4), ((int)oLineA.iPackageId, oLineA.iPackageParentLineId));
        }

        [Fact]
        public void Fill_HeaderMissing_ReturnsFalse()
        {
            DataSet ds = BookingData.Load();
            // With no header row for the order, Fill gives false.
            ds.Tables["ReservationHeaders"].Rows.Clear();

            Assert.False(TryFill(BookingData.Reservation(ds), false, out _));
        }

        [Fact]
        public void Fill_ExtraBelow99_GoesToItsReservationLine_From99OnStaysOnReservation()
        {
            // Lines 1001 and 1002 both carry iResLineId 1, so only iReservationLineId tells them
            // apart; a third line comes last, so falling back to the last line misplaces an extra.
            DataSet ds = BookingData.Load();
            DataRow drSuite = Line(ds, 1002);
            drSuite["iResLineId"] = 1;
            // The third line copies the suite, then gets its own id and iResLineId 3.
            DataRow drThird = ds.Tables["ReservationLines"].Rows.Add(drSuite.ItemArray);
            drThird["iLineId"] = 1003; drThird["iResLineId"] = 3;
            // Parking keeps its own iResLineId and is moved to the suite only by
            // iReservationLineId.
            Add(ds, 2001)["iReservationLineId"] = 1002;
            Add(ds, 2002)["iResLineId"] = 1;
            Add(ds, 2002)["iReservationLineId"] = 1001;
            // An iResLineId of 150 is above 99, so the spa header stays on the reservation.
            Add(ds, 2003)["iResLineId"] = 150;

            TestReservation oRes = Fill(ds);

            // The transfer, at iResLineId 1, lands on 1001 by its iReservationLineId, not on the
            // last line.
            Assert.Equal(new[] { 2002 }, LineIds(oRes.lstSubItems[0].lstAdds));
            Assert.Equal(new[] { 2001 }, LineIds(oRes.lstSubItems[1].lstAdds));
            // The spa line stays with its header on the reservation.
            Assert.Equal(new[] { 2003, 2004 }, LineIds(oRes.lstAdds));
        }

        [Fact]
        public void Fill_GroupedLines_SumEqualLines_KeepCouponOnlyWhereTheGroupAgrees()
        {
            // 1003 repeats the double room 1001 but for its coupon and a child; 1004 repeats it at
            // another unit price.
            DataSet ds = BookingData.Load();
            DataTable tbl = ds.Tables["ReservationLines"];
            Line(ds, 1001)["bCoupon"] = true;
            DataRow drSame = tbl.Rows.Add(Line(ds, 1001).ItemArray), drOther = tbl.Rows.Add(Line(ds, 1001).ItemArray);
            // Differs from 1001 only by one child and no coupon.
            drSame["iLineId"] = 1003; drSame["iChilds"] = 1; drSame["bCoupon"] = false;
            // Same as 1001 apart from a unit price of 250.
            drOther["iLineId"] = 1004; drOther["cUnitPrice"] = 250m;

            List<CSubItem> lst = Fill(ds).lstSubItems_GroupBy;

            // Traced: 1001 and 1003 merge into one entry with rooms 1+1, adults 2+2, children 0+1
            // and price 600+600=1200. Their coupons disagree, so the group has none. The suite
            // keeps its coupon. 1004 stays apart because of its unit price, and its price remains
            // 600.
            Assert.Equal(new[] { (10, 2, 4, 1, 1200m, false), (11, 1, 2, 1, 900m, true), (10, 1, 2, 0, 600m, true) },
                lst.Select(s => (s.iSubItemId, (int)s.iRooms, (int)s.iAdults, (int)s.iChilds, s.cPrice, s.bCoupon)));
        }

        [Theory]
        [InlineData(true, 1, false)]
        [InlineData(false, 15, false)]
        [InlineData(false, 15, true)]
        public void Fill_MonthlyTariff_LaterPaymentsFallOnDay1OnlyWithCoordination(bool bCoordinate, int iLaterDay, bool bPropertyMonthlyMode)
        {
            // A PropertyMonthly mode makes a reservation stored with a nightly tariff monthly.
            DataSet ds = BookingData.Load();
            // One case stores a nightly tariff with the property monthly mode. The other stores
            // the monthly tariff directly.
            if (bPropertyMonthlyMode)
                Header(ds)["iResMode"] = (int)eResMode_t.PropertyMonthly;
            else
                Header(ds)["iTariffType"] = (int)eTariffType_t.Monthly;
            // 15 July to 14 October spans three monthly payments.
            Line(ds, 1001)["dtStart"] = new DateTime(2026, 7, 15);
            Line(ds, 1001)["dtEnd"] = new DateTime(2026, 10, 14);
            for (int i = 0; i < 3; i++)
            {
                // Amounts are stored with '.' as the decimal point, whatever the culture.
                BookingData.AddRow(ds, "MonthlyPayments", new { iItemId = iItem, iReservationsLineId = 1001, iPaymentIndex = i, sValue = "500.50", iInvoiceId = 0 });
                BookingData.AddRow(ds, "MonthlyPayments_RoomExtras", new { iItemId = iItem, iAddsLineId = 2001, iPaymentIndex = i, sValue = "20.50", iInvoiceId = 0 });
            }

            // Under this culture '.' groups thousands. The amounts below come out as 500.50 and
            // 20.50 only if they are read without the current culture.
            TestReservation oRes = WithCommaDecimals(() => Fill(ds, bCoordinate));

            Assert.Equal(eTariffType_t.Monthly, oRes.eTariffType);
            CResMonthlyPaymentLine[] aPayments = oRes.lstSubItems[0].lstMonthlyPayments.Cast<CResMonthlyPaymentLine>().ToArray();
            // The first payment falls on the start date. Later ones fall on day 1 with
            // coordination, and otherwise on the start day.
            Assert.Equal(new[] { new DateTime(2026, 7, 15), new DateTime(2026, 8, iLaterDay), new DateTime(2026, 9, iLaterDay) }, aPayments.Select(p => p.dtDate));
            Assert.All(aPayments, p => Assert.Equal(500.50m, p.cAmount));
            // Room extra 2001 gets its own three payments from the room extras table.
            Assert.Equal(new[] { 20.50m, 20.50m, 20.50m }, oRes.lstSubItems[0].lstAdds[0].lstMonthlyPayments.Cast<CResMonthlyPaymentLine>().Select(p => p.cAmount));
        }

        [Theory]
        [InlineData("TRUE", true)]
        [InlineData("false", false)]
        public void Fill_RealizeCode_OnlyWhenParamIsTrueInAnyLetterCase(string sParam, bool bShown)
        {
            DataSet ds = BookingData.Load();
            // The param's value is matched regardless of letter case.
            BookingData.AddRow(ds, "Params", new { iItemId = iItem, sName = "bDisplay_RealizeCode", sValue = sParam });

            TestReservation oRes = Fill(ds);

            string sParking = oRes.lstSubItems[0].lstAdds[0].sRealizeCode, sTransfer = oRes.lstAdds[0].sRealizeCode;
            // With the param off, no realize code is set.
            Assert.Equal(bShown, sParking != null);
            if (bShown)
            {
                // Both extras were created at 09:31:07; the codes differ by their line ids.
                Assert.Matches(@"^07\d+$", sParking);
                // Codes for two extras made at the same time still differ.
                Assert.NotEqual(sParking, sTransfer);
            }
        }

        [Theory]
        [InlineData(false, 2, FormResMode_t.OneLineInOneRes)]
        [InlineData(true, 0, FormResMode_t.OneLinesInGroup)]
        public void Fill_ActiveDays_UnequalPeriodsSwitchDailyRatesOff(bool bUnequal, int iActiveDays, FormResMode_t eResMode)
        {
            // Periods of 2 days: 1-2 July and 3 July hold a line each; a third line on 3 July makes them unequal.
            DataSet ds = BookingData.Load();
            // Two active days with one line per reservation, as the fill starts.
            Header(ds)["iActiveDays"] = 2;
            Header(ds)["iResMode"] = (int)FormResMode_t.OneLineInOneRes;
            // 1001 now fills the first two-day period and 1002 the next.
            Line(ds, 1001)["dtEnd"] = new DateTime(2026, 7, 2);
            Line(ds, 1002)["dtStart"] = new DateTime(2026, 7, 3);
            if (bUnequal)
                ds.Tables["ReservationLines"].Rows.Add(Line(ds, 1002).ItemArray)["iLineId"] = 1003;

            TestReservation oRes = Fill(ds);

            // Equal periods keep the header's values. Unequal ones switch active days to 0 and the
            // mode to grouped lines.
            Assert.Equal((iActiveDays, eResMode), (oRes.iActiveDays, oRes.eResMode));
        }

        [Fact]
        public void Fill_MealExtra_GetsItsTiming()
        {
            DataSet ds = BookingData.Load();
            // Parking becomes a half-board meal.
            Add(ds, 2001)["iExtraType"] = (int)eExtraType_t.HB;
            foreach (int iAddsLineId in new[] { 2001, 2002 })
                BookingData.AddRow(ds, "AddsTiming", new { iItemId = iItem, iAddsLineId, dtDate = new DateTime(2026, 7, 2), iAdults = (short)2, iChilds = (short)1 });

            TestReservation oRes = Fill(ds);

            CAdd oMeal = oRes.lstSubItems[0].lstAdds[0], oTransfer = oRes.lstAdds[0];
            Assert.True(oMeal.bIsMeal);
            CMealTimingLine oTiming = Assert.Single(oMeal.lstMealsTiming);
            Assert.Equal((new DateTime(2026, 7, 2), 2, 1, 2001), (oTiming.dtDate, (int)oTiming.iAdults, (int)oTiming.iChilds, oTiming.iAddsLineId));
            Assert.False(oTransfer.bIsMeal);
            // The transfer is no meal, so its timing row is not loaded.
            Assert.Empty(oTransfer.lstMealsTiming);
        }

        [Fact]
        public void Fill_QuotationPriceTable_IsParsedIntoQutationPriceList()
        {
            // Five '~' fields give the remarks. After them, each field is a description and a
            // price joined by '|'.
            DataSet ds = BookingData.Load();
            BookingData.AddRow(ds, "tblTexts", new { iItemId = iItem, iRefType = (int)etblTextRefType_t.ReservationTerms_QuotationManualPriceTable, iRefId = iOrder, sText = "Smith group~Half board~Per room~2 rooms~5 guests~3|120.50~4|80" });

            // The price 120.50 is stored with '.', so it must read the same under comma decimals.
            CManualResPrice_List oList = WithCommaDecimals(() => Fill(ds)).QutationPriceList;

            Assert.Equal(new[] { "Smith group", "Half board", "Per room", "2 rooms", "5 guests" }, new[] { oList.sGroupName, oList.sBoardRemark, oList.sLinaRemark, oList.sRoomsCountRemark, oList.sGuestCountRemark });
            Assert.Equal(new[] { (3, 120.50m), (4, 80m) }, oList.lst.Cast<CManualResPrice_Line>().Select(l => (l.iDesc, l.cPrice)));
        }
    }
}
