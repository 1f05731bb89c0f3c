/*
 * Determines which WaWi connection type the application uses and returns a matching
 * IAnyConnection. GetMode caches the type in the static _mode. The type comes from the stored
 * Parameter.WawiTyp, or, when that is Unbekannt or ignored, from probing connections in a fixed
 * order, after which it is written back to the Parameter row. The Check methods wrap the
 * individual connection tests, and SchreibeLog, when set, receives the errors they catch.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.Objects;
using DAL;
using AIT2CouponingData;

namespace BLL
{
    public static class WaWiConnectionManager
    {
        /// <summary>
        /// Cached connection type shared by all callers. Once it differs from Unbekannt, GetMode
        /// returns it without reading the parameter or probing.
        /// </summary>
        static WaWiConnectionType _mode;

        public static void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            SchreibeLog = dlg;
        }

        public static AnyConnectionHelper.dlgSchreibeLog SchreibeLog { get; set; }

        public static bool CheckAIT2Connection()
        {
            return AIT2Connection.TestAIT2();
        }

        public static bool CheckAITConnection()
        {
            return AIT1Connection.TestAIT1("ait");
        }

        public static bool CheckApoConnection()
        {
            return ApoConnection.TestAPO(SchreibeLog);
        }

        /// <summary>
        /// TestAVS returns a client number, and any value of 1 or more counts as connected. That
        /// number is stored as AVSMandantId in the first Parameter row. A failure while saving is
        /// only logged, and the method still returns true.
        /// </summary>
        public static bool CheckAVSConnection()
        {
            int iMandant = AVSConnection.TestAVS(AIT2CouponingData.Fixwerte.Parameter.AVSMandantId.ToString(), AIT2CouponingData.Fixwerte.Parameter.AVSTNS);
            if (iMandant >= 1)
            {
                try
                {
                    using (AIT2COUPEntities en = DT.GetNewEntities())
                    {
                        Parameter par = en.Parameter.FirstOrDefault();
                        if (par != null)
                        {
                            par.AVSMandantId = iMandant;
                            en.SaveChanges();
                        }
                    }
                    // Reloads the cached Fixwerte.Parameter from the store so it reflects the
                    // value just saved.
                    Fixwerte.ParameterEntities.Refresh(RefreshMode.StoreWins, Fixwerte.Parameter);
                }
                catch (Exception ex)
                {
                    if (SchreibeLog != null) SchreibeLog(("SetAVSMandant: " + ex.ToString()));
                }
            }
            else
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Reads only the stored WawiTyp, skipping both the cache and probing.
        /// </summary>
        public static bool IsRezeptkontrolleAvailable()
        {
            if (GetMode(true, true) == WaWiConnectionType.AIT2Connection) return true;
            return false;                
        }

        public static WaWiConnectionType GetMode(bool bUseParameter = true, bool bUseOnlyParameter = false)
        {
            // Returns the stored value cast directly; _mode is neither read nor updated.
            if (bUseOnlyParameter)
            {
                return (WaWiConnectionType)Fixwerte.Parameter.WawiTyp;
            }
            if (_mode == WaWiConnectionType.Unbekannt)
            {
                if (bUseParameter && Fixwerte.Parameter.WawiTyp != (int)WaWiConnectionType.Unbekannt)
                {
                    _mode = (WaWiConnectionType)Fixwerte.Parameter.WawiTyp;
                    return _mode;
                }
                else
                {
                    // Probing tries AIT2, then AIT, then AVS, and falls back to Fremdsoftware if
                    // none answers. ApoConnection is never chosen by probing and can only come
                    // from the stored parameter. Example: with AIT2 unreachable but AIT reachable,
                    // _mode becomes AITConnection and the AVS test is not run.
                    if (CheckAIT2Connection())
                        _mode = WaWiConnectionType.AIT2Connection;
                    else if (CheckAITConnection())
                        _mode = WaWiConnectionType.AITConnection;
                    else if (CheckAVSConnection())
                        _mode = WaWiConnectionType.AVSConnection;
                    else
                    {
                        _mode = WaWiConnectionType.Fremdsoftware;
                    }

                    Logging.WriteMessage("WaWiConnectionManager.GetMode", _mode.ToString());
                    // Saves the detected type to the first Parameter row, so later calls with
                    // bUseParameter read it there. A failed save is only logged.
                    if (bUseParameter && _mode != WaWiConnectionType.Unbekannt)
                    {
                        try
                        {
                            using (AIT2COUPEntities en = DT.GetNewEntities())
                            {
                                Parameter par = en.Parameter.FirstOrDefault();
                                if (par != null)
                                {
                                    par.WawiTyp = (int)_mode;
                                    en.SaveChanges();
                                }
                            }
                            Fixwerte.ParameterEntities.Refresh(RefreshMode.StoreWins, Fixwerte.Parameter);
                        }
                        catch (Exception ex)
                        {
                            if (SchreibeLog!=null)SchreibeLog("GetWaWiMode " + ex.ToString());
                        }
                    }
                }
            }
            return _mode;
        }


        /// <summary>
        /// Returns null for Fremdsoftware, Unbekannt, and any other type without a matching
        /// connection class here.
        /// </summary>
        public static IAnyConnection GetCurrentWaWiConnection(bool bUseParameter = true)
        {
            WaWiConnectionType type = GetMode(bUseParameter);
            if (type == WaWiConnectionType.AIT2Connection) return new AIT2Connection();
            else if (type == WaWiConnectionType.AITConnection) return new AIT1Connection();
            else if (type == WaWiConnectionType.AVSConnection) return new AVSConnection();
            else if (type == WaWiConnectionType.ApoConnection) return new ApoConnection();
            return null;
        }
        
        /// <summary>
        /// Returns display names by numeric type. Any value outside the listed cases gives
        /// "NotImplemented".
        /// </summary>
        public static string GetWawiTextFromId(int WawiTyp)
        {
            switch (WawiTyp)
            {
                case (int)WaWiConnectionType.Unbekannt: return "Unbekannt!";
                case (int)WaWiConnectionType.Fremdsoftware: return "Fremdsoftware";
                case (int)WaWiConnectionType.AITConnection: return "AIT";
                case (int)WaWiConnectionType.AIT2Connection: return "AIT2";
                case (int)WaWiConnectionType.AVSConnection: return "Scan1";
                case (int)WaWiConnectionType.ApoConnection: return "Scan2";
                default: return "NotImplemented";
            }
        }
    }//EOC
}//EON
