/*
 * Holds one room line as public fields that code outside the class sets, plus date properties
 * derived from dtStart and dtEnd. The coupon, client id, cleaning, bill, monthly payment and extra
 * lists start empty rather than null. ResNightPriceList and MealsPlan stay null until set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// One room line of a reservation, or one grouped line. dtEnd holds the last night.
    /// </summary>
    public class CSubItem
    {
        public short iItemId;
        public int iSubItemId;
        public string sName;
        public string sAltName;
        public short iRooms;
        public short iMaxPersons;
        public int iAdults;
        public int iChilds;
        public short iInfants;
        public decimal cPrice;
        public decimal cEzgoCommission;
        public decimal cPaid;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public DateTime dtStart;
        public DateTime dtEnd;
        public string sCheckInTime = "";
        public string sCheckOutTime = "";
        public string sRemark = "";
        public string sOperationRemark = "";
        public short iPackageId;
        public short iResLineId;
        public short iRoomId;
        public short iRoomStatus;
        public int iLineId;
        public int iClientId;
        public bool bBlock;
        public bool bPaid;
        public bool bStaff;
        public bool bCoupon;
        public bool bSmoking;
        public bool bDorm;
        public bool bMngByBed;
        public eBoardBase_t eBoardBase;
        public eNoVat_t eNoVat;
        public ArrayList lstCoupons = new ArrayList();
        public List<int> lstClientIds = new List<int>();
        public ArrayList lstCleanings = new ArrayList();
        public ArrayList lstBills = new ArrayList();
        public ArrayList lstMonthlyPayments = new ArrayList();
        // A field, so that BCReservation.SortAddsList can replace it through ref.
        public List<CAdd> lstAdds = new List<CAdd>();
        public CResNightPriceList ResNightPriceList;
        public CMealsPlan MealsPlan;

        public DateTime dtCheckIn { get { return dtStart; } }
        /// <summary>
        /// Check-out is the day after the last night: dtEnd 3 June gives 4 June.
        /// </summary>
        public DateTime dtCheckOut { get { return dtEnd.AddDays(1); } }
        /// <summary>Both end dates count, so a day-use line (no night) has 0.</summary>
        public int iNights { get { return (dtEnd - dtStart).Days + 1; } }
        /// <summary>
        /// With dtStart 1 June, dtEnd 3 June gives 3 nights. dtEnd 31 May gives -1 + 1 = 0 and
        /// marks day use. Any earlier dtEnd gives a negative count, which also counts as day use.
        /// </summary>
        public bool bDayUse { get { return iNights <= 0; } }
        /// <summary>
        /// CAdd.bIsPackageLine looks at a parent line id; a room line, by contrast, counts as a
        /// package line whenever it carries a package id.
        /// </summary>
        public bool bIsPackageLine { get { return iPackageId > 0; } }
    }
}
