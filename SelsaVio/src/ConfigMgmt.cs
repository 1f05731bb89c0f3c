/*
 * Finds the SQL Server instance the program should use, writes it into the main executable's
 * .config file and loads the connection string from that file. FindDBAndSetConnStrFromFile is the
 * entry point. It first tries the existing config. Only when that yields nothing does it run
 * FindSQLAndCreateConfigFile, which picks an instance and calls SetDBToConfigFile, and then it
 * reads the file again. The readers strip the fixed metadata/provider prefix and all quote
 * characters so a plain SQL connection string remains, and the writer wraps the new string in that
 * prefix again. Discovery and write errors come back as German status text, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace SelsaVio
{
    public static class ConfigMgmt
    {
        public static string FindSQLAndCreateConfigFile()
        {
            try
            {
                List<SQLUtils.SQLInstance> instances = null;

                // On EP or server installations the local instance "." with the fixed instance
                // name is assumed without browsing. Otherwise the discovered instances are
                // narrowed to that instance name, so the list may be empty.
                if (Fixwerte.IsEPInstallation() || Fixwerte.IsServerInstallation())
                {
                    instances = new List<SQLUtils.SQLInstance>();
                    instances.Add(new SQLUtils.SQLInstance() { ServerName = ".", InstanceName = Fixwerte.SQL_INSTANCE });
                }
                else
                {
                    instances = SQLUtils.GetInstances();
                    instances = instances.Where(n => n.InstanceName == Fixwerte.SQL_INSTANCE).ToList();
                }

                if (instances.Count > 0)
                {
                    //ORDER: servers with "server" in the name come first, then servers with the same name as the computer.
                    //       and <whatever's left>
                    instances = instances.OrderByDescending(n => n.ServerName.ToLower().Contains("server"))
                        .ThenByDescending(n => n.ServerName.ToLower() == Environment.MachineName.ToLower())
                        .ThenBy(n => n.ServerName)
                        .ToList();



                    StringBuilder sb = new StringBuilder();
                    // The log gets the whole sorted list, one "server\instance" per line, before
                    // the first entry is chosen.
                    instances.ForEach(n => sb.AppendLine(n.ServerName + "\\" + n.InstanceName));
                    QUAVABEXEventlog.WriteInfo(Fixwerte.EVTL_CONFIG_SQL_BROWSER_1, "Ergebnis der Datenbankerkennung: \r\n" + sb.ToString());

                    // Worked order: for servers "ALPHA", "KASSE" (this machine) and "APO-SERVER",
                    // the sort gives APO-SERVER, KASSE, ALPHA, so APO-SERVER is written. Matching
                    // is case-insensitive because both sides are lowered.
                    SQLUtils.SQLInstance sqlInstance = instances.FirstOrDefault();
                    // TrimEnd drops the trailing backslash left by an empty instance name, so
                    // "SRV" + "\" + "" becomes "SRV".
                    string sPath = SetDBToConfigFile((sqlInstance.ServerName + "\\" + sqlInstance.InstanceName).TrimEnd('\\'));
                    return "Config-File (" + sPath + ") geändert, Server=\"" + sqlInstance.ServerName + "\\" + sqlInstance.InstanceName + "\"";
                }
                else
                {
                    return "Keinen SQL Server gefunden!";
                }
            }
            catch (Exception ex)
            {
                // Any exception ends up in the returned text, including the FileNotFoundException
                // from SetDBToConfigFile when neither config file exists.
                return "Fehler beim Setzen der Konfig-Datei:\r\n" + ex.ToString();
            }
        }

        /// <summary>
        /// Lists every instance that SQLUtils.GetInstances finds, with no filter on the instance
        /// name, one per CRLF-terminated line. Default instances appear without a trailing
        /// backslash.
        /// </summary>
        public static string ListSQLs()
        {
            try
            {
                List<SQLUtils.SQLInstance> instances = SQLUtils.GetInstances();
                if (instances.Count > 0)
                {
                    string str2 = "";
                    foreach (SQLUtils.SQLInstance instance in instances)
                    {
                        str2 = str2 + (instance.ServerName + @"\" + instance.InstanceName).TrimEnd('\\') + "\r\n";
                    }
                    return str2;
                }
                return "Keinen SQL Server gefunden!";
            }
            catch (Exception exception)
            {
                return ("Fehler beim Auflisten der SQL-Server:\r\n" + exception.ToString());
            }
        }

        /// <summary>
        /// Returns "OK" when the existing config already holds a connection string. Otherwise it
        /// returns the discovery message, and the connection string is only set if the second read
        /// succeeds.
        /// </summary>
        public static string FindDBAndSetConnStrFromFile()
        {
            string str = FindDBFromConfigFile();
            if (str != null)
            {
                Fixwerte.SetConnStr(str);
                return "OK";
            }
            string str2 = FindSQLAndCreateConfigFile();
            // The file is read again so that the DataSource just written is the one used.
            str = FindDBFromConfigFile();
            if (str != null)
            {
                Fixwerte.SetConnStr(str);
            }
            return str2;
        }

        /// <summary>
        /// Scans every &lt;add&gt; element in the document, wherever it sits, and returns the first
        /// one that has both a name and a connectionString attribute. It returns null for a missing
        /// file, for no match, or for any read or parse exception.
        /// </summary>
        private static string FindDBFromConfigFile()
        {
            try
            {
                string sPath = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE + @".config";
                if (File.Exists(sPath))
                {
                    string xmlStr = null;
                    using (StreamReader reader = new StreamReader(sPath))
                    {
                        xmlStr = reader.ReadToEnd();
                    }
                    XmlDocument document3 = new XmlDocument();
                    document3.LoadXml(xmlStr);
                    List<XmlNode> list = document3.GetElementsByTagName("add").OfType<XmlNode>().ToList<XmlNode>();
                    foreach (XmlNode node in list)
                    {
                        if (node.Attributes.GetNamedItem("name") != null)
                        {
                            XmlNode node2 = node.Attributes.GetNamedItem("connectionString");
                            if (node2 != null)
                            {
                                // For example, a value of the form metadata=...;provider
                                // connection string="Data Source=.\X;Initial Catalog=Y" becomes
                                // Data Source=.\X;Initial Catalog=Y.
                                return node2.Value.Replace("metadata=res://*/AIT2Couponing.csdl|res://*/AIT2Couponing.ssdl|res://*/AIT2Couponing.msl;provider=System.Data.SqlClient;provider connection string=\"", "").Replace("\"", "");
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Unlike the reader, this rewrites every matching &lt;add&gt; entry, not just the first.
        /// It returns the path it saved to.
        /// </summary>
        private static string SetDBToConfigFile(string Server_Instance)
        {
            bool bCreated = false;

            string sPath = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE + ".config";
            string sPathDefaut = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE + ".default.config";
            // A missing .config is created from the .default.config next to it. An existing
            // .config is never overwritten by the default.
            if (!File.Exists(sPath) && File.Exists(sPathDefaut))
            {
                File.Copy(sPathDefaut, sPath);
                bCreated = true;
            }

            if (File.Exists(sPath))
            {
                string xmlStr = null;
                using (StreamReader reader = new StreamReader(sPath))
                {
                    xmlStr = reader.ReadToEnd();
                }

                XmlDocument document = new XmlDocument();
                document.LoadXml(xmlStr);
                List<XmlNode> list = document.GetElementsByTagName("add").OfType<XmlNode>().ToList<XmlNode>();
                foreach (XmlNode node in list)
                {
                    if (node.Attributes.GetNamedItem("name") != null)
                    {
                        XmlNode node2 = node.Attributes.GetNamedItem("connectionString");
                        if (node2 != null)
                        {
                            //connection string bauen
                            string sOrig = node2.Value.Replace("metadata=res://*/AIT2Couponing.csdl|res://*/AIT2Couponing.ssdl|res://*/AIT2Couponing.msl;provider=System.Data.SqlClient;provider connection string=\"", "").Replace("\"", "");
                            // The builder keeps all other keywords and changes only Data Source. A
                            // string it cannot parse throws, and FindSQLAndCreateConfigFile turns
                            // that into error text.
                            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(sOrig);
                            builder.DataSource = Server_Instance;
                            string sConnStr = builder.ToString();
                            node2.Value = "metadata=res://*/AIT2Couponing.csdl|res://*/AIT2Couponing.ssdl|res://*/AIT2Couponing.msl;provider=System.Data.SqlClient;provider connection string=\"" + sConnStr + "\"";
                        }
                    }
                }
                document.Save(sPath);

                // The event text records the instance written and whether the file was copied from
                // the default.
                QUAVABEXEventlog.WriteInfo(1901, "Konfigurationsdatei geändert." + "\r\n"
                    + Server_Instance + " " + bCreated.ToString());
                return sPath;
            }

            throw new FileNotFoundException("Es wurde keine Konfigurationsdatei '" + sPath + "' und keine Standard-Konfigurationsdatei '"
                + sPathDefaut + "' gefunden!");
        }
    }



}
