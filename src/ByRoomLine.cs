using System.Globalization;
using System.Xml;

using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// One printed line of the confirmation form. Negative markers stand in some amounts:
    /// cPrice -888 (a coupon's value), -777 (priced by the package policy) and -999 (hidden) print
    /// no price; cUnitPrice -999 prints no unit price; iQty -998 prints no quantity and -999 marks
    /// the voucher (barcode) line, which prints none either.
    /// </summary>
    public class ByRoomLine
    {
        public string sDesc = "";
        public string sDate = "";
        public string sDescDate = "";
        public string sImage = "";
        public short iQty;
        public short iCurrency;
        public decimal cPrice;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public decimal cUnitPrice_AfterDiscount;
        public bool bDiscountPercent;
        public bool bLineDevider;
        public bool bTotal;
        public bool bGrandTotal;
        public bool bBold;
        public bool bAdd;
        public bool bPic;
        public eFontSize_t eFontSize;
        public eResConfLineType_t eLineType;

        /// <summary>
        /// Appends the line to SubNode as a "Line" element. Amounts are written as plain numbers
        /// (cPrice, cUnitPrice, cDiscount) and as text with the currency symbol (sPrice,
        /// sUnitPrice); an amount that is a marker or 0 is left out.
        /// </summary>
        public void Xsl(ref XmlDocument xmlDoc, ref XmlElement SubNode, BCDBInterface DBInterface, eLang_t eLang, ref XmlElement OrderNode)
        {
            XmlElement oLine = xmlDoc.CreateElement("Line");
            SubNode.AppendChild(oLine);
            string sSymbol = DBInterface.GetCurrencySymbol(iCurrency);
            XmlDocument doc = xmlDoc;
            System.Action<string, string> Add = (sName, sValue) =>
            {
                XmlElement node = doc.CreateElement(sName);
                node.AppendChild(doc.CreateTextNode(sValue ?? ""));
                oLine.AppendChild(node);
            };

            Add("sDesc", sDesc);
            Add("sDate", sDate);
            Add("sDescDate", sDescDate);
            if (iQty > 0)
                Add("iQty", iQty.ToString());
            if (cUnitPrice != 0 && cUnitPrice != -999)
            {
                Add("cUnitPrice", cUnitPrice.ToString("0.00", CultureInfo.InvariantCulture));
                Add("sUnitPrice", cUnitPrice.ToString("N2") + " " + sSymbol);
            }
            if (cDiscount != 0)
            {
                Add("cDiscount", cDiscount.ToString("0.00", CultureInfo.InvariantCulture));
                Add("bDiscountPercent", bDiscountPercent ? "1" : "0");
            }
            if (cUnitPrice_AfterDiscount != 0)
                Add("cUnitPrice_AfterDiscount", cUnitPrice_AfterDiscount.ToString("0.00", CultureInfo.InvariantCulture));
            if (cPrice != 0 && cPrice != -888 && cPrice != -777 && cPrice != -999)
            {
                Add("cPrice", cPrice.ToString("0.00", CultureInfo.InvariantCulture));
                Add("sPrice", cPrice.ToString("N2") + " " + sSymbol);
            }
            if (bPic)
                Add("sImage", sImage);
            Add("bLineDevider", bLineDevider ? "1" : "0");
            Add("bTotal", bTotal ? "1" : "0");
            Add("bGrandTotal", bGrandTotal ? "1" : "0");
            Add("bBold", bBold ? "1" : "0");
            Add("bAdd", bAdd ? "1" : "0");
            Add("bSmall", eFontSize == eFontSize_t.Small ? "1" : "0");
            Add("bOnlyTime", eLineType == eResConfLineType_t.OnlyTime ? "1" : "0");
        }
    }
}
