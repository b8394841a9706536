using System;
using System.Collections.Generic;
using System.Data;

using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// The item's reservation-terms settings: texts, bottom lines, image links and attached files
    /// that the form prints when their conditions hold. A condition column that is 0 (or false)
    /// does not narrow the setting.
    /// </summary>
    public class CResTerms
    {
        protected BCDBInterface _DBInterface;
        private DataTable _tblSettings;

        public CResTerms(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        public void Fill(short iItemId)
        {
            _tblSettings = _DBInterface.dsResTermsSettings(iItemId).Tables[0];
        }

        /// <summary>
        /// The settings of the given kind for this language whose conditions the reservation
        /// meets: branch, order line type, branch flag bits, sales segment, custom field 0, a room
        /// type or an extra on the reservation (any, with bForceAllSelected), coupons or
        /// additional resources, an agent, a collective agent. iClientsItemId does not narrow them.
        /// </summary>
        public List<BCResTermsSetting> GetValues(short iItemId, short iItemBranchId, short iClientsItemId, short iLang,
            eResTermsSettings_LineType_t eLineType, int iEnumFlag, eOrderLineType_t eOrderLineType,
            bool bForceAllSelected, bool bHasSmartResources, bool bCoupon_or_Addintional,
            bool bCoupon_or_Addintional_or_Collective, short iSalesSegment, short iSelfCustFld_0,
            List<int> lstSelectedSubItems, List<int> lstDistinctExtras)
        {
            List<BCResTermsSetting> lst = new List<BCResTermsSetting>();
            foreach (DataRow dr in _tblSettings.Rows)
            {
                Func<string, int> Int = sColumn => Convert.ToInt32(dr[sColumn]);
                if (Int("iItemId") != iItemId || Int("iLineType") != (int)eLineType || Int("iLang") != iLang)
                    continue;
                if ((Int("iItemBranchId") != 0 && Int("iItemBranchId") != iItemBranchId) ||
                    (Int("iOrderLineType") != 0 && Int("iOrderLineType") != (int)eOrderLineType) ||
                    (Int("iBranchFlag") != 0 && (Int("iBranchFlag") & iEnumFlag) == 0) ||
                    (Int("iSalesSegment") != 0 && Int("iSalesSegment") != iSalesSegment) ||
                    (Int("iSelfCustFld_0") != 0 && Int("iSelfCustFld_0") != iSelfCustFld_0) ||
                    (Int("iSubItemId") != 0 && !bForceAllSelected && !lstSelectedSubItems.Contains(Int("iSubItemId"))) ||
                    (Int("iExtraId") != 0 && !bForceAllSelected && !lstDistinctExtras.Contains(Int("iExtraId"))) ||
                    (Convert.ToBoolean(dr["bSmartResources"]) && !bHasSmartResources) ||
                    (Convert.ToBoolean(dr["bAgent"]) && !bCoupon_or_Addintional) ||
                    (Convert.ToBoolean(dr["bCollective"]) && !bCoupon_or_Addintional_or_Collective))
                    continue;
                lst.Add(BCResTermsSetting.Create(eLineType, dr));
            }
            return lst;
        }
    }

    public abstract class BCResTermsSetting
    {
        internal static BCResTermsSetting Create(eResTermsSettings_LineType_t eLineType, DataRow dr)
        {
            switch (eLineType)
            {
                case eResTermsSettings_LineType_t.TextAndImage:
                    return new CResTermsSetting_ResTermText { sHeader = dr["sHeader"].ToString(), sBody = dr["sBody"].ToString() };
                case eResTermsSettings_LineType_t.BottomTextLine:
                    return new CResTermsSetting_BottomText { sValue = dr["sValue"].ToString() };
                case eResTermsSettings_LineType_t.ImageLnk:
                    return new CResTermsSetting_ImgLink { LnkUrl = dr["sLnkUrl"].ToString(), ImageUrl = dr["sImageUrl"].ToString() };
                default:
                    return new CResTermsSetting_AttachFile { sPath = dr["sPath"].ToString() };
            }
        }
    }

    public class CResTermsSetting_ResTermText : BCResTermsSetting
    {
        public string sHeader;
        public string sBody;
    }

    public class CResTermsSetting_BottomText : BCResTermsSetting
    {
        public string sValue;
    }

    public class CResTermsSetting_ImgLink : BCResTermsSetting
    {
        public string LnkUrl;
        public string ImageUrl;
    }

    public class CResTermsSetting_AttachFile : BCResTermsSetting
    {
        public string sPath;
    }
}
