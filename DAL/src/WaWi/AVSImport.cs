/*
 * AVS variants of the parameter, master-data and line-data carriers. None of the three adds
 * members; each constructor only calls its base, so they behave exactly like their Any* bases.
 */
using System.Data.SqlClient;
using DAL;

namespace DAL.WaWi
{
    public class AVSData : AnyParamData
    {                
        
        #region Constructor
        public AVSData()
            : base()
        {
            
        }
        #endregion        
    }


    public class AVSStammData : AnyStammData
    {        
        #region Constructor
        public AVSStammData()
            : base()
        {

        }
        #endregion        
    }

    public class AVSLineData : AnyLineData
    {
        #region Constructor
        public AVSLineData()
            : base()
        {

        }
        #endregion
    }

}
