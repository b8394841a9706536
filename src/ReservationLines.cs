/*
 * Plain data records for a reservation's coupons, room cleanings, order bills, monthly payments,
 * night prices, meal plans and meal timings. Apart from CResNightPriceList and CMealsPlan, which
 * keep a BCDBInterface beside their list, every type only holds public fields and has no
 * behaviour.
 */
using System;
using System.Collections;

namespace GalvaRix
{
    public class CCoupon
    {
        public int iReservationLineId;
        public short iLineId;
        public short iCouponItemId;
        public short iCouponId;
        /// <summary>
        /// Starts as "" rather than null, unlike other strings here such as sChnlRate, which stay
        /// null until set.
        /// </summary>
        public string sCouponNo = "";
        public decimal cValue;
    }

    public class BCCleaningLine
    {
        public int iCleaningId;
        public short iCleanId;
        public int iOrderId;
        public short iRoomId;
        public int iTimingType;
        public int iTimingTypeValue;
        public DateTime dtDate;
        public short iLineStatus;
    }

    public class BCOrderBillLine
    {
        public int iLineId;
        public short iBillId;
        public int iOrderId;
        public short iRoomId;
        public short iWhoPays;
        public decimal cAmount;
        public short iLineStatus;
    }

    public class CResMonthlyPaymentLine
    {
        public int iPaymentIndex;
        public decimal cAmount;
        public decimal cPaid_ByClient;
        /// <summary>999999999 when the client paid the line directly.</summary>
        public int iInvoiceInternalKey;
        public DateTime dtDate;
    }

    public class CResNightPrice
    {
        public short iItemId;
        public int iReservationsLineId;
        public short iIndex;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        /// <summary>
        /// Can hold values beyond the named members, since board bases from MoreBoard upward are
        /// special board ids.
        /// </summary>
        public EZCommon.eBoardBase_t eBoardBase;
        public decimal cPrice;
        public string sChnlRate;
    }

    public class CResNightPriceList
    {
        protected BCDBInterface _DBInterface;
        /// <summary>
        /// The constructor sets only the interface, so lst stays null until a caller assigns it;
        /// its items are untyped objects.
        /// </summary>
        public ArrayList lst;

        public CResNightPriceList(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }
    }

    public class CMealPlanLine
    {
        public short iItemId;
        public int iReservationsLineId;
        public short iIndex;
        public short iMeals;
    }

    public class CMealsPlan
    {
        protected BCDBInterface _DBInterface;
        /// <summary>
        /// Same pattern as CResNightPriceList: lst is null until assigned.
        /// </summary>
        public ArrayList lst;

        public CMealsPlan(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }
    }

    /// <summary>
    /// The adults and children served a meal extra on one date.
    /// </summary>
    public class CMealTimingLine
    {
        public short iItemId;
        public int iAddsLineId;
        public DateTime dtDate;
        public short iAdults;
        public short iChilds;
    }
}
