/*
 * Keeps a date with its time cut off, and reads or writes it as invariant-culture MM/dd/yyyy text.
 */
using System;
using System.Globalization;

namespace EZCommon
{
    /// <summary>
    /// A date and its text form, "MM/dd/yyyy".
    /// </summary>
    public class CDateTime
    {
        private const string DateFormat = "MM/dd/yyyy";

        public DateTime dtDate;

        public string sDate
        {
            get { return dtDate.ToString(DateFormat, CultureInfo.InvariantCulture); }
        }

        public void SetDate(DateTime dtValue)
        {
            dtDate = dtValue.Date;
        }

        public void SetDate(string sValue)
        {
            // Text in any other layout throws FormatException, and null throws
            // ArgumentNullException.
            dtDate = DateTime.ParseExact(sValue, DateFormat, CultureInfo.InvariantCulture);
        }
    }
}
