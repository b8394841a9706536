/*
 * Loads one client's contact details and settings into plain public fields. It takes the first row
 * that dsClientDetails returns for the given clients item and client id. When no row comes back,
 * Fill returns without touching anything.
 */
using System;
using System.Data;

namespace GalvaRix
{
    /// <summary>
    /// A client (guest, contact or agent) of an item. Its texts are never null: a client that is
    /// not found keeps them empty.
    /// </summary>
    public class CClient
    {
        public string sFullName = "";
        public string sEmailAdd = "";
        public string sAddress = "";
        public string sAddress2 = "";
        public string sZipCode = "";
        public string sID = "";
        public string sTel1 = "";
        public string sTel2 = "";
        public string sFax = "";
        public string sRemark = "";
        public short iCountryId;
        public short iLang;
        public bool bNoVat;

        public void Fill(BCDBInterface DBInterface, short iClientsItemId, int iClientId)
        {
            // A second Fill that finds nothing keeps the values of the earlier one, since nothing
            // is reset.
            DataRow dr = BCDBInterface.FirstRow(DBInterface.dsClientDetails(iClientsItemId, iClientId));
            if (dr == null)
                return;
            sFullName = dr["sFullName"].ToString();
            sEmailAdd = dr["sEmailAdd"].ToString();
            sAddress = dr["sAddress"].ToString();
            sAddress2 = dr["sAddress2"].ToString();
            sZipCode = dr["sZipCode"].ToString();
            sID = dr["sID"].ToString();
            sTel1 = dr["sTel1"].ToString();
            sTel2 = dr["sTel2"].ToString();
            sFax = dr["sFax"].ToString();
            sRemark = dr["sRemark"].ToString();
            // A DBNull text column becomes an empty string through ToString. These three
            // conversions, however, throw on DBNull, so the row must hold values for them.
            iCountryId = Convert.ToInt16(dr["iCountryId"]);
            iLang = Convert.ToInt16(dr["iLang"]);
            bNoVat = Convert.ToBoolean(dr["bNoVat"]);
        }
    }
}
