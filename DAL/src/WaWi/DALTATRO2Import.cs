/*
 * DALTATRO2 variants of the carriers. DALTATRO2Data and AIT2StammData add no members and only call
 * their base constructors. AIT2LineData extends AnyLineData with RPTyp as text, VorgTyp as an int
 * and Abr_Stapel_Status as a short.
 */
using System;
using System.Data.SqlClient;

namespace DAL.WaWi
{
    /// <summary>
    /// Parameter set for the DALTATRO2 connection; adds nothing to the base shape.
    /// </summary>
    public class DALTATRO2Data : AnyParamData
    {                
        
        #region Constructor
        public DALTATRO2Data()
            : base()
        {
            
        }
        #endregion        
    }


    public class AIT2StammData : AnyStammData
    {        
        #region Constructor
        public AIT2StammData()
            : base()
        {

        }
        #endregion        
    }

    public class AIT2LineData : AnyLineData
    {
        public String RPTyp { get; set; }
        public int VorgTyp { get; set; }
        public short Abr_Stapel_Status { get; set; }
        #region Constructor
        public AIT2LineData()
            : base()
        {

        }
        #endregion
    }

}
