using System;
using System.Collections;
using System.Collections.Generic;

using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// One extra, booked on a room line (iResLineId below 99) or on the reservation.
    /// </summary>
    public class CAdd
    {
        public short iItemId;
        public short iExtraId;
        public short iCurrency;
        public decimal cPrice;
        public decimal cEzgoCommission;
        public bool bPaid;
        public decimal cPaid;
        public int iLineId;
        public short iResLineId;
        public short iQty;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public short iQty_Adult;
        public decimal cUnitPrice_Adult;
        public short iQty_Child;
        public decimal cUnitPrice_Child;
        public eExtraType_t eExtraType;
        public eDebitType_t eDebitType;
        public eDebitType_t eAddsDebitType;
        public string sDesc;
        public string sRealizeCode;
        public DateTime dtValue;
        public string sRemark;
        public bool bCoupon;
        public short iCouponItemId;
        public short iCouponId;
        public string sCouponNo = "";
        public List<CMealTimingLine> lstMealsTiming = new List<CMealTimingLine>();
        public ClstActivities lstActivities;
        public bool bIsPackageHeader;
        public short iPackageId;
        public int iPackageParentLineId;
        public bool bBonPrinted;
        public int iSubItemId;
        public short iRoomId;
        public int iReservationLineId;
        public bool bTuristNoVat;
        // Set only for timed extras.
        public string sdtTime;
        public ArrayList lstMonthlyPayments;

        /// <summary>A line of a package: it hangs under a package header line.</summary>
        public bool bIsPackageLine { get { return iPackageParentLineId > 0 && !bIsPackageHeader; } }
        public bool bIsMeal { get { return CMisc.IsMeal(eExtraType); } }
        // Fill loads the activities exactly when the extra is an activity, and the time exactly
        // when it is timed.
        public bool bIsActivity { get { return lstActivities != null; } }
        public bool bTiming { get { return sdtTime != null; } }
    }
}
