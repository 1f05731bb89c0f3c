/*
 * Apo variants of the carriers. ApoData and ApoStammData add nothing to their bases, while
 * ApoLineData adds PosTyp, RezeptTyp and two decimal quantities, Anbruch and Anzahl, next to the
 * inherited Menge.
 */
using System;
using System.Data.SqlClient;

namespace DAL.WaWi
{
    public class ApoData : AnyParamData
    {                
        
        #region Constructor
        public ApoData()
            : base()
        {
            
        }
        #endregion        
    }


    public class ApoStammData : AnyStammData
    {        
        #region Constructor
        public ApoStammData()
            : base()
        {

        }
        #endregion        
    }

    public class ApoLineData : AnyLineData
    {
        public String PosTyp { get; set; }
        public decimal Anbruch { get; set; }
        public decimal Anzahl { get; set; }
        public String RezeptTyp { get; set; }
        #region Constructor
        public ApoLineData()
            : base()
        {

        }
        #endregion
    }

}
