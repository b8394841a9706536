/*
 * Holds an item's reservation-confirmation settings: Fill reads each through DBInterface.GetParam,
 * and Xml writes a subset as children of a ResConfirmationParams element. Fill must run first,
 * since a fresh object has every flag false, every number 0 and every string empty, and Xml would
 * write those. The extended signature, monthly payment, alternative form and header settings stay
 * as fields and are not written.
 */
using System;
using System.Xml;

namespace GalvaRix
{
    /// <summary>
    /// The item's settings for its reservation-confirmation form, read from the item parameters
    /// of the same names. A flag is on when its parameter is "True"; coordinated monthly payments
    /// are on unless MnthlyPay_CoordinatePayments is "0", as in xmlReservationForm.
    /// </summary>
    public class ResConfirmationParams
    {
        public bool bExtendedSignature;
        public int iExtendedSignature_BySalesSegment;
        public bool bGroupResForm_HideLinePrice;
        public bool bDoNotDisplaySIName;
        public bool bDoNotDisplayRoomsName;
        public bool bResForm_Display_CouponName;
        public bool bDonNotDisplayNightCount;
        public bool bDisplay_BoardBase;
        public bool bNoTotals_Quotation;
        public bool bEventsNConferences;
        public bool bMnthlyPay_CoordinatePayments;
        public int iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways;
        public string sAltReservationForm_0 = "";
        public string sAltReservationForm_1 = "";
        public string sHeader_BK = "";
        public string sHeader_FC = "";

        public void Fill(BCDBInterface DBInterface, short iItemId, short iItemBranchId)
        {
            // A missing parameter comes back null and becomes "", so every string field ends up
            // non-null.
            Func<string, string> Param = sName => DBInterface.GetParam(iItemId, sName) ?? "";
            // The match is exact and case-sensitive against "True", so "true" or "1" leaves a flag
            // off.
            Func<string, bool> Flag = sName => Param(sName) == true.ToString();
            // Anything that doesn't parse as an int, including a missing parameter, gives 0; for
            // example "2" gives 2 and "2a" gives 0.
            Func<string, int> Number = sName => { int i; return int.TryParse(Param(sName), out i) ? i : 0; };

            bExtendedSignature = Flag("bExtendedSignature");
            iExtendedSignature_BySalesSegment = Number("iExtendedSignature_BySalesSegment");
            bGroupResForm_HideLinePrice = Flag("bGroupResForm_HideLinePrice");
            bDoNotDisplaySIName = Flag("bDoNotDisplaySIName");
            bDoNotDisplayRoomsName = Flag("bDoNotDisplayRoomsName");
            bResForm_Display_CouponName = Flag("bResForm_Display_CouponName");
            bDonNotDisplayNightCount = Flag("bDonNotDisplayNightCount");
            bDisplay_BoardBase = Flag("bDisplay_BoardBase");
            bNoTotals_Quotation = Flag("bNoTotals_Quotation");
            bEventsNConferences = Flag("bEventsNConferences");
            // A missing parameter reads as "", which is not "0", so an unset parameter also turns
            // the setting on.
            bMnthlyPay_CoordinatePayments = Param("MnthlyPay_CoordinatePayments") != "0";
            iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways = Number("iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways");
            sAltReservationForm_0 = Param("sAltReservationForm_0");
            sAltReservationForm_1 = Param("sAltReservationForm_1");
            sHeader_BK = Param("sHeader_BK");
            sHeader_FC = Param("sHeader_FC");
        }

        /// <summary>
        /// Writes the settings the form's layout reads into the root element, flags as "1" or
        /// "0".
        /// </summary>
        public void Xml(ref XmlDocument xmlDoc, ref XmlElement RootNode, short iLang, short iItemBranchId)
        {
            // The local copy lets the Add lambda capture the document, because a ref parameter
            // can't be used inside a lambda.
            XmlDocument doc = xmlDoc;
            XmlElement oParams = doc.CreateElement("ResConfirmationParams");
            RootNode.AppendChild(oParams);
            // Each call appends one child to oParams, so the calls below fix the child order;
            // non-bool values go through ToString(), e.g. an iLang of 2 becomes "2".
            Action<string, object> Add = (sName, oValue) =>
            {
                XmlElement node = doc.CreateElement(sName);
                node.AppendChild(doc.CreateTextNode(oValue is bool ? ((bool)oValue ? "1" : "0") : oValue.ToString()));
                oParams.AppendChild(node);
            };
            Add("iLang", iLang);
            Add("iItemBranchId", iItemBranchId);
            Add("bGroupResForm_HideLinePrice", bGroupResForm_HideLinePrice);
            Add("bDoNotDisplaySIName", bDoNotDisplaySIName);
            Add("bDoNotDisplayRoomsName", bDoNotDisplayRoomsName);
            Add("bResForm_Display_CouponName", bResForm_Display_CouponName);
            Add("bDonNotDisplayNightCount", bDonNotDisplayNightCount);
            Add("bDisplay_BoardBase", bDisplay_BoardBase);
            Add("bNoTotals_Quotation", bNoTotals_Quotation);
            Add("bEventsNConferences", bEventsNConferences);
            // The element name drops the field's long suffix, so the layout reads the stored
            // number as iShowCheckInOutTime.
            Add("iShowCheckInOutTime", iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways);
        }
    }
}
