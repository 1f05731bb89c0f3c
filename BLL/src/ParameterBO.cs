/*
 * Reads and stores the single Parameter row through a context that is created on first use. When
 * the table is empty, GetParameter fills a new row with defaults and tries to read the web service
 * IDF, user and password from the current WaWi connection. It then adds the row and saves it.
 * SetParameter adds a row only while the table is empty; otherwise it just saves the context's
 * pending changes.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.EntityClient;
using AIT2CouponingData;
using System.Data.SqlClient;
using DAL;
using System.Security.Cryptography.X509Certificates;
using System.Data.Objects.SqlClient;


namespace BLL
{
	public class ParameterBO
	{
        DAL.AIT2COUPEntities en;

		public DAL.Parameter GetParameter(DAL.AnyConnectionHelper.dlgSchreibeLog dlgSchreibeLog)
		{
            CheckEntities();
			// Takes the first row the store returns, with no ordering.
			var param = en.Parameter.Select(p => p).FirstOrDefault();
			if (param == null)
			{
				param = new Parameter();
				param.WebserviceURL = "https://webservice.example/";
                param.StammURL = "http://stammdaten.example/ait2coup/";
                param.PVStammURL = "http://stammdaten.example/ait2pv/";
				param.Name = "Apotheke \"Zum fröhlichen Test\"";
				param.Strasse = "Teststraße 23";
				param.Ort = "4711 Testingen";


				param.CouponingAktiv = true;
				param.ProduktausloesungAktiv = true;
				param.ZentraleInstanz = false;
				var Guid_Webservice_AIT2Coupon = Guid.Parse("{00000000-0000-0000-0000-000000000000}");


				// Any failure while reading the WaWi connection is swallowed, so the default row
				// is still saved, just without credentials.
				try
				{
                    var res = WaWiConnectionManager.GetMode();
                    // Credentials are read for the three listed connection types. Automatik is set
                    // to true only for AIT2Connection and AITConnection.
                    if (res == WaWiConnectionType.AIT2Connection || res == WaWiConnectionType.AITConnection || res == WaWiConnectionType.ApoConnection)
                    {
                        using (var wawiCon = WaWiConnectionManager.GetCurrentWaWiConnection())
                        {
                            wawiCon.SetSchreibeLog(dlgSchreibeLog);
                            wawiCon.Init();
                            var stammData = wawiCon.GetStammdaten();
                            param.WebserviceIDF = stammData.IDF;
                            param.WebserviceUser = stammData.User;
                            param.WebservicePassword = stammData.Password;
                            wawiCon.DeInit();
                        }
                    }
                    if (res == WaWiConnectionType.AIT2Connection || res == WaWiConnectionType.AITConnection)
                    {
                        param.Automatik = true;
                    }
                    else
                        param.Automatik = false;
				}
				catch
				{
				}
                param.BackupTime = Fixwerte.DEFAULT_BACKUPTIME;
                param.BackupGenerations = Fixwerte.DEFAULT_BACKUPGENERATIONS;
                param.AVSTNS = "avsprod.world";
                param.AVSMandantId = -1;
                param.WawiTyp = (int)Fixwerte.WAWITYP.Standard;
                try
                {
                    param.Mailtyp = 0;

                }
                catch (Exception ex)
                {
                    DAL.Logging.WriteMessage("Mailtyp setzen", ex.ToString());
                }

				en.AddToParameter(param);
                en.SaveChanges();
			}
			return param;
		}

        private void CheckEntities()
        {
            // Creates the context on first use. GetParameter and GetEntities call this method.
            if (en == null)
                en = DT.GetNewEntities();
        }

        public AIT2COUPEntities GetEntities()
        {
            CheckEntities();
            return en;
        }


        public void SetParameter(DAL.Parameter parameter)
        {
            
            // Adds the given row only when no row exists. Otherwise the call only saves the
            // context's pending changes, so edits must be made on the instance that GetParameter
            // returned.
            if (en.Parameter.Select(p => p).Any() == false)
            {
                en.AddToParameter(parameter);
            }
            en.SaveChanges();
        }

	}
}
