using System;
using System.Collections;
using System.Globalization;

namespace GalvaRix
{
    /// <summary>
    /// A quotation's manual price table. Stored text: the group name, board remark, line remark,
    /// rooms-count remark and guest-count remark, then one "iDesc|cPrice" part a price line, all
    /// joined by '~'; prices use '.' as the decimal point. Example: "Smith group~~~~~3|120.50~4|80".
    /// </summary>
    public class CManualResPrice_List
    {
        public ArrayList lst;
        public string sGroupName = "";
        public string sBoardRemark = "";
        public string sLinaRemark = "";
        public string sRoomsCountRemark = "";
        public string sGuestCountRemark = "";

        public void FromString(string sText)
        {
            string[] parts = sText.Split('~');
            string[] remarks = new string[5];
            for (int i = 0; i < remarks.Length; i++)
                remarks[i] = i < parts.Length ? parts[i] : "";
            sGroupName = remarks[0];
            sBoardRemark = remarks[1];
            sLinaRemark = remarks[2];
            sRoomsCountRemark = remarks[3];
            sGuestCountRemark = remarks[4];

            for (int i = remarks.Length; i < parts.Length; i++)
            {
                string[] fields = parts[i].Split('|');
                if (fields.Length < 2)
                    continue;
                CManualResPrice_Line oLine = new CManualResPrice_Line();
                oLine.iDesc = Convert.ToInt32(fields[0]);
                oLine.cPrice = Convert.ToDecimal(fields[1], CultureInfo.InvariantCulture);
                lst.Add(oLine);
            }
        }
    }

    public class CManualResPrice_Line
    {
        public int iDesc;
        public decimal cPrice;
    }
}
