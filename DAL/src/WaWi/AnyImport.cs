/*
 * Shared data carriers for the external-system connections. AnyParamData is the argument type of
 * IAnyConnection.GetPositionData, with IN_ properties for inputs and OUT_Data for result lines.
 * AnyStammData is what GetStammdaten returns, and AnyLineData describes one result line. The
 * constructors set nothing, so both lists start as null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace DAL.WaWi
{
    public class AnyParamData
    {        
        public bool IsKontrollListe = false;

        public string IN_PZN_Coupon { get; set; }
        public string IN_PZN_Bonus { get; set; }
        public string IN_PZN_Beigabe { get; set; }
        
        public List<String> IN_PZN_Inhalte { get; set; }
       
        public string IN_TNS { get; set; }
        public int IN_MandantID { get; set; }
        public DateTime IN_Date_Von { get; set; }
        public DateTime IN_Date_Bis { get; set; }
        /// <summary>
        /// Starts as null; code that appends lines must create the list first.
        /// </summary>
        public List<AnyLineData> OUT_Data { get; set; }
        
        
        #region Constructor
        public AnyParamData()
        {
            
        }
        #endregion
    }


    public class AnyStammData
    {
        public String User { get; set; }
        public String Password { get; set; }
        public String IDF { get; set; }

        #region Constructor
        public AnyStammData()
        {

        }
        #endregion
    }

    public class AnyLineData
    {
        public bool IsEmpty = false;

        public DateTime Datum { get; set; }
        public TimeSpan Zeit { get; set; }
        public decimal Menge { get; set; }
        public String PZN { get; set; }
        public int LfdNr { get; set; }
        public int Count { get; set; }
        public String VorgangNrPrintable { get; set; }
        public String VorgangNr { get; set; }
        public String VorgangPosNr { get; set; }
        public decimal PosPreis { get; set; }
        public String MWStKennz { get; set; }

        #region Constructor
        public AnyLineData()
        {

        }
        #endregion
    }
}
