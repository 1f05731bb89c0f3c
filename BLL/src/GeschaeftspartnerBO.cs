/*
 * Loads, sorts and saves companies (Unternehmen) through one context, which is either passed in or
 * created here. GetUnternehmen first compares a version string from DAL.ViewAccess with the last
 * one seen. When it has changed, the method reloads all companies, turns each LastChanged into a
 * number, and refreshes the contacts of companies changed since the previous highest number. It
 * then returns the sorted list with references loaded. Insert, update and delete go through
 * DT.DetectSingleObjectChangesAndSave, so changes are detected and accepted only for the given
 * company.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Objects;
using AIT2CouponingData;
using DAL;
using AIT2CouponingData.ScanDAL;
using System.Xml.Serialization;
using System.Data.EntityClient;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Data.SqlClient;
using System.Transactions;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using Vintasoft.Barcode;
using System.Windows;
using System.Windows.Controls;

namespace BLL
{
    public class GeschaeftspartnerBO
    {
        /// <summary>
        /// A null context makes this object create and keep an already opened context from DT.
        /// </summary>
        public GeschaeftspartnerBO(DAL.AIT2COUPEntities pEN)
        {
            if (pEN == null)
            {
                en = DT.GetNewEntities();
                return;
            }
            en = pEN;
        }

        /// <summary>
        /// Highest LastChanged number seen at the previous version change. It stays 0 until the
        /// first change is processed.
        /// </summary>
        long _MaxUnternehmenVersion;



        public DAL.AIT2COUPEntities en { get; set; }

        string _Version = "";
        public List<Unternehmen> GetUnternehmen()
        {
            var newUnternehmenVersion = DAL.ViewAccess.GetUnternehmenVersion();

            if (_Version!=newUnternehmenVersion)
            {
                var lst = DAL.ViewAccess.GetUnternehmenWithVersion();

                en.Refresh(RefreshMode.StoreWins, en.Unternehmen);

                // höchste Version in Unternehmen.LastVerion speichern
                
                long max = 0;
                foreach (var item in en.Unternehmen.ToList())
                {
                    // The LastChanged bytes are read as a big-endian number by reversing them for
                    // BitConverter on a little-endian host. For example, 00 00 00 00 00 00 01 02
                    // gives 258.
                    item.LLastChanged = System.BitConverter.ToInt64(Enumerable.Reverse(item.LastChanged.ToArray()).ToArray(), 0);
                    max = Math.Max(item.LLastChanged, max);
                }
                // On the first pass the baseline is the current maximum, so no company counts as
                // changed.
                if (_MaxUnternehmenVersion == 0)
                    _MaxUnternehmenVersion = max;

                // Nur veränderte Unternehmen neu einlesen
                var ena = new List<Unternehmen>();
                // Companies above the previous maximum get their contacts reloaded and their cache
                // reset. The baseline then moves to the new maximum.
                ena.AddRange(en.Unternehmen.ToList().Where(n => n.LLastChanged > _MaxUnternehmenVersion));
                foreach (var item in ena)
                {
                    item.UnternehmenAP.EnsureLoad();
                    // Gabs die Unternehmen schon oder sind sie neu?
                    foreach (var item2 in item.UnternehmenAP.ToList())
                    {
                        en.Refresh(RefreshMode.StoreWins, item2);
                    }
                    item.ResetCache();
                }
                _MaxUnternehmenVersion = max;
                _Version = newUnternehmenVersion;
            }

            // Locks on the context so concurrent callers do not query it at the same time. Active
            // companies come first, then those whose name starts with "Obleza", then alphabetical
            // order.
            lock (en)
            {

                var q = (from l in
                    en.Unternehmen.Include("UnternehmenAP").AsQueryable()
                         select l)
                     .OrderBy(n => n.istDeaktiviert)
                     .ThenByDescending(n => n.Bezeichnung.StartsWith("Obleza"))
                     .ThenBy(n => n.Bezeichnung);

                var res = q.ToList();
                foreach (var item in res)
                    item.LoadReferences();
                return new TList<Unternehmen>(res);
            }
        }

        /// <summary>
        /// Unternehmenliste normaler Bezicjhnungssortierung
        /// </summary>
        public List<DAL.Unternehmen> UnternehmenNormalSortiert
        {
            get
            {
                // Each read runs GetUnternehmen, with its version check and query, and then sorts
                // only by name.
                return GetUnternehmen().OrderBy(n => n.Bezeichnung).ToList();
            }
        }

        public void InsertUnternehmen(DAL.Unternehmen l)
        {
            l.ExportStatus = BLL.ExportStatusManager.Neu(l.ExportStatus);
            en.AddToUnternehmen(l);
            DT.DetectSingleObjectChangesAndSave(en, l);            
        }

        /// <summary>
        /// Unternehmen update
        /// </summary>
        /// <param name="l">Unternehmenentity</param>
        /// <param name="bChangesDetected">gibt es Änderungen? Wenn NICHT true setzen, NICHT automatisch mit dem EntityStatus arbeiten Änderungen werden sonst nicht exportiert.</param>
        public void UpdateUnternehmen(DAL.Unternehmen l, bool bChangesDetected)
        {
            if (bChangesDetected)
                l.ExportStatus = ExportStatusManager.Update(l.ExportStatus);
            // ClientWins keeps the in-memory values and reloads the original values from the
            // store, so the following save writes the local values.
            en.Refresh(RefreshMode.ClientWins, l);
            DT.DetectSingleObjectChangesAndSave(en, l);
        }

        public void DeleteUnternehmen(DAL.Unternehmen l)
        {
            en.DeleteObject(l);
            // After the save the deleted entity is detached, but its Bezeichnung can still be read
            // for the log entry.
            DT.DetectSingleObjectChangesAndSave(en, l);
            Utils.LogWithNewEntities("Das Unternehmen '" + l.Bezeichnung + "' wurde gelöscht!", Logtype.Delete,-1,-1);
        }

        public bool ValidateUnternehmenToDelete(Unternehmen l)
        {
            return true;
        }


        public bool ValidateUnternehmenToDeleteBuchungen(Unternehmen l)
        {
            return true;
        }

        public DAL.Unternehmen CheckUnternehmenDuplicate(string name, int? UnternehmenNr)
        {
            // Names are compared case-insensitively through ToLower. Passing the number of the
            // company being edited excludes that company, so renaming company 5 to its own name
            // returns null.
            var q = en.Unternehmen.Where(l => l.Bezeichnung.ToLower() == name.ToLower());
            if (UnternehmenNr != null)
                q = q.Where(l => l.UnternehmenNr != UnternehmenNr);
            return q.FirstOrDefault();
        }


    }


}
