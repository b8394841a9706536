using System;

namespace EZCommon
{
    /// <summary>
    /// A stored card. Stored text: card type, card number, expiry, holder id, CVV, checked (1 or
    /// 0) and authorisation number, joined by '|'; missing trailing fields stay empty. The number
    /// may be stored with spaces or dashes between its digit groups.
    /// </summary>
    public class CCard
    {
        public int iCardType;
        public string sCardNo = "";
        public string sExp = "";
        public string sID = "";
        public string sCVV = "";
        public bool bChecked;
        public string sAouthorizationNo = "";

        public void FromString(string sText)
        {
            string[] fields = (sText ?? "").Split('|');
            iCardType = fields[0].Length > 0 ? Convert.ToInt32(fields[0]) : 0;
            sCardNo = Field(fields, 1);
            sExp = Field(fields, 2);
            sID = Field(fields, 3);
            sCVV = Field(fields, 4);
            bChecked = Field(fields, 5) == "1";
            sAouthorizationNo = Field(fields, 6);
        }

        private static string Field(string[] fields, int i)
        {
            return i < fields.Length ? fields[i].Trim() : "";
        }
    }

    public static class CStr
    {
        /// <summary>
        /// The card number's digits, without the spaces or dashes it may be stored with.
        /// </summary>
        public static string DeCode_CreditCardNo(string sCardNo)
        {
            return (sCardNo ?? "").Replace(" ", "").Replace("-", "");
        }
    }
}
