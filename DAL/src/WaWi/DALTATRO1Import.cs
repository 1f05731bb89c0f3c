using System.Data.SqlClient;

namespace DAL.WaWi
{
    /// <summary>
    /// Parameter set for the DALTATRO1 connection; adds nothing to the base shape.
    /// </summary>
    public class DALTATRO1Data : AnyParamData
    {                
        
        #region Constructor
        public DALTATRO1Data()
            : base()
        {
            
        }
        #endregion        
    }


    public class DALTATRO1StammData : AnyStammData
    {        
        #region Constructor
        public DALTATRO1StammData()
            : base()
        {

        }
        #endregion        
    }

    /// <summary>
    /// Line data for DALTATRO1; no fields beyond AnyLineData.
    /// </summary>
    public class AIT1LineData : AnyLineData
    {
        #region Constructor
        public AIT1LineData()
            : base()
        {

        }
        #endregion
    }

}
