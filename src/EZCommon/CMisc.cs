using System;
using System.Collections;

namespace EZCommon
{
    public static class CMisc
    {
        public static bool IsMeal(eExtraType_t eExtraType)
        {
            switch (eExtraType)
            {
                case eExtraType_t.Breakfast:
                case eExtraType_t.Lunch:
                case eExtraType_t.Dinner:
                case eExtraType_t.OB:
                case eExtraType_t.HB:
                case eExtraType_t.FB:
                case eExtraType_t.MealSelectedZMOnly:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Cuts the days from dtStart to dtEnd (both included) into periods of iActiveDays days;
        /// the last period ends at dtEnd. For example, 1 to 7 June in periods of 3 days gives 1-3,
        /// 4-6 and 7-7 June.
        /// </summary>
        public static void FillActiveDaysPeriods(DateTime dtStart, DateTime dtEnd, int iActiveDays, ref ArrayList arStartDates, ref ArrayList arEndDates)
        {
            arStartDates = new ArrayList();
            arEndDates = new ArrayList();
            for (DateTime dt = dtStart; iActiveDays > 0 && dt <= dtEnd; dt = dt.AddDays(iActiveDays))
            {
                DateTime dtPeriodEnd = dt.AddDays(iActiveDays - 1);
                arStartDates.Add(dt);
                arEndDates.Add(dtPeriodEnd < dtEnd ? dtPeriodEnd : dtEnd);
            }
        }

        /// <summary>
        /// Counts the whole months from dtStart that a stay of iNights nights covers, and the
        /// nights left over after them. For example, 45 nights from 1 January give 1 month and 14
        /// days.
        /// </summary>
        public static void SetiMonthiDays(DateTime dtStart, short iNights, ref int iMonths, ref int iDays)
        {
            DateTime dtEnd = dtStart.AddDays(iNights);
            iMonths = 0;
            while (dtStart.AddMonths(iMonths + 1) <= dtEnd)
                iMonths++;
            iDays = (dtEnd - dtStart.AddMonths(iMonths)).Days;
        }
    }
}
