using System.Data;

using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// A stored remark of an item, keyed by its kind and the id it refers to (an order id, say).
    /// sRemark stays null when none is stored.
    /// </summary>
    public class CtblRemarkLine
    {
        protected BCDBInterface _DBInterface;
        public etblTextRefType_t etblTextRefType;
        public short iItemId;
        public int iRefId;
        public string sRemark;

        public CtblRemarkLine(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        public void LoadFromDB()
        {
            sRemark = FirstValue(_DBInterface.dstblRemarks(iItemId, etblTextRefType, iRefId), "sRemark");
        }

        internal static string FirstValue(DataSet ds, string sColumn)
        {
            DataRow dr = BCDBInterface.FirstRow(ds);
            return dr == null ? null : dr[sColumn].ToString();
        }
    }

    /// <summary>
    /// A stored long text of an item, keyed like CtblRemarkLine. sText stays null when none is
    /// stored.
    /// </summary>
    public class CtblTextLine
    {
        protected BCDBInterface _DBInterface;
        public etblTextRefType_t etblTextRefType;
        public short iItemId;
        public int iRefId;
        public string sText;

        public CtblTextLine(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        public void LoadFromDB()
        {
            sText = CtblRemarkLine.FirstValue(_DBInterface.dstblTexts(iItemId, etblTextRefType, iRefId), "sText");
        }
    }

    /// <summary>
    /// The activity bookings (dates and quantities) of one extra line.
    /// </summary>
    public class ClstActivities
    {
        protected BCDBInterface _DBInterface;
        public DataTable tblActivities;

        public ClstActivities(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        public void LoadFromDB(short iItemId, int iAddsLineId)
        {
            DataSet ds = _DBInterface.dsActivities_ByAddsLine(iItemId, iAddsLineId);
            tblActivities = (ds == null || ds.Tables.Count == 0) ? null : ds.Tables[0];
        }
    }

    /// <summary>
    /// Who an item is: the item ids under which its clients, parent and invoices are kept.
    /// </summary>
    public class CWhoAmI
    {
        public short iItemId;
        public short iClientsItemId;
        public short iParentItemId;
        public short iRealParentItemId;
        public short iInvoiceItemId;
    }
}
