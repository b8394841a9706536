using System;
using System.Data;
using System.IO;
using System.Reflection;

using GalvaRix.Stubs;

namespace GalvaRix.Tests
{
    /// <summary>A caller's reservation: BCReservation needs no more than this.</summary>
    public class TestReservation : BCReservation
    {
    }

    /// <summary>
    /// The example's booking (example/data.xml): item 1, booking order 100 from 1 July 2026 for 3
    /// nights; room line 1001 (double, 600, with the parking extra 2001) and room line 1002
    /// (family suite, 900, with coupon SPRING-77); reservation extras 2002 (transfer, 80) and the
    /// spa package 2003 (150) with its line 2004. A test changes the tables before it hands them
    /// to the database stand-in.
    /// </summary>
    internal static class BookingData
    {
        public const short iItemId = 1;
        public const int iOrderId = 100;

        public static DataSet Load()
        {
            DataSet ds = new DataSet();
            ds.ReadXml(Path.Combine(AppContext.BaseDirectory, "data.xml"), XmlReadMode.ReadSchema);
            return ds;
        }

        public static TestReservation Reservation(DataSet ds)
        {
            TestReservation oRes = new TestReservation();
            oRes.DBInterface = new DataSetDBInterface(ds);
            return oRes;
        }

        /// <summary>Adds a row with the values of oValues' properties, adding missing columns.</summary>
        public static DataRow AddRow(DataSet ds, string sTable, object oValues)
        {
            DataTable tbl = ds.Tables[sTable] ?? ds.Tables.Add(sTable);
            PropertyInfo[] aProps = oValues.GetType().GetProperties();
            foreach (PropertyInfo p in aProps)
            {
                if (!tbl.Columns.Contains(p.Name))
                    tbl.Columns.Add(p.Name, p.PropertyType);
            }
            DataRow dr = tbl.NewRow();
            foreach (PropertyInfo p in aProps)
                dr[p.Name] = p.GetValue(oValues);
            tbl.Rows.Add(dr);
            return dr;
        }

        /// <summary>The one row of sTable whose sKeyColumn holds oKey.</summary>
        public static DataRow Row(DataSet ds, string sTable, string sKeyColumn, object oKey)
        {
            return ds.Tables[sTable].Select(sKeyColumn + " = " + oKey)[0];
        }
    }
}
