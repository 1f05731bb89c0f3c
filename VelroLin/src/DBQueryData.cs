using System;
using System.Collections.Generic;

namespace VelroLin
{
    /// <summary>
    /// One sold line as the helper hands it back to the main program through shared memory.
    /// </summary>
    public class AnyDBLineData
    {
        public decimal Menge;
        public decimal MengeStueck;
        public string PZN;
        public string VorgangNrPrintable;
        public string VorgangNr;
        public string VorgangPosNr;
        public DateTime Datum;
    }

    public class AVSDBLineData : AnyDBLineData
    {
    }

    public class DALTATRO1DBLineData : AnyDBLineData
    {
        public string GFArt;
        public string Node;
        public string GFNr;
    }

    /// <summary>
    /// Query bounds for the AVS receipt lines; OUT_Data is filled by AVSDBQuery.GetRezeptPositionen.
    /// </summary>
    public class AVSDBParamData
    {
        public DateTime IN_DateVon;
        public DateTime IN_DateBis;
        public string IN_Mandant_ID;
        public string IN_TNS;
        public string IN_PZN_Beigabe;
        public string IN_PZN_Bonus;
        public string IN_PZN_Coupon;
        public List<string> IN_PZN_Produkte = new List<string>();
        public List<AVSDBLineData> OUT_Data;
    }

    /// <summary>
    /// Query bounds for the AIT.1 sales lines; OUT_Data is filled by DALTATRO1DBQuery.GetWawiPositionen.
    /// </summary>
    public class DALTATRO1DBParamData
    {
        public DateTime IN_DateVon;
        public DateTime IN_DateBis;
        public string IN_TNS;
        public string IN_PZN_Beigabe;
        public string IN_PZN_Bonus;
        public string IN_PZN_Coupon;
        public List<string> IN_PZN_Produkte = new List<string>();
        public List<DALTATRO1DBLineData> OUT_Data;
    }

    public class DALTATRO1DBStammData
    {
        public string IDF;
        public string User;
        public string Password;
    }

    public class DALTATRO1DBIODrivers
    {
        public string Driver;
        public string ConnectedTo_Node;
        public string ConnectedTo_Driver;
        public string ConnectedTo_CLID;
        public decimal CLID;
        public decimal Speed;
        public decimal Databits;
        public decimal Parity;
        public decimal Stopbits;
        public decimal Handshake;
    }
}
