/*
 * Maps a company record and its list of contact persons between the database entity, an XML
 * element and this in-memory form used for synchronization. FromEntity and FromXML build the
 * object together with one DDUnternehmenAP per contact, and ToXML writes the company with its
 * contacts as child elements. ToEntity writes everything back, matching contacts by GUID, adding
 * new ones and deleting entity contacts no longer listed. EqualsTo and GetChanges compare two
 * copies field by field. UnternehmenAP_Liste is assigned only in FromEntity and FromXML, so one of
 * them must run before ToXML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data.Objects.DataClasses;
using DAL;
using BLL;

namespace BLL
{
    public class DDUnternehmen : DDBase
    {
        public const int DATENDIENST = 1;
        public const int LOKAL = 2;


        public string Bezeichnung { get; set; }
        public string Bemerkung { get; set; }
        public string ZuHanden { get; set; }
        public string Strasse { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }
        public string Land { get; set; }
        public int VerrechnungTyp { get; set; }
        public string Grosshandelskennung { get; set; }
        public string Mail { get; set; }
        public SyncState SyncStatusUnternehmenAP { get; set; }
        /// <summary>
        /// The setter is private, so the list stays null until FromEntity or FromXML fills it.
        /// </summary>
        public List<DDUnternehmenAP> UnternehmenAP_Liste { get; private set; }
        public bool IstDeaktiviert { get; set; }
        public int ExportStatus { get; set; }
        public int ExportZaehler { get; set; }


        public string UI_Bezeichnung
        {
            // Display name shortened by the TopCharsDots extension with a limit of 40.
            get { return Bezeichnung.TopCharsDots(40); }
        }
        public string UI_Details_Override { get; set; }

        public string UI_Details
        {
            get
            {
                // Returns the override when set and an empty string otherwise, never null.
                if (UI_Details_Override != null)
                {
                    return UI_Details_Override;
                }
                else
                {
                    return "";
                }
            }
        }


        #region ToXML

        public XmlElement ToXML(XmlDocument xmlDoc)
        {
            XmlElement e_Unternehmen = xmlDoc.CreateElement("Unternehmen");

            e_Unternehmen.SetAttribute("Bezeichnung", Bezeichnung);
            e_Unternehmen.SetAttribute("Bemerkung", Bemerkung);
            e_Unternehmen.SetAttribute("ZuHanden", ZuHanden);
            e_Unternehmen.SetAttribute("Strasse", Strasse);
            e_Unternehmen.SetAttribute("PLZ", PLZ);
            e_Unternehmen.SetAttribute("Ort", Ort);
            e_Unternehmen.SetAttribute("Land", Land);
            e_Unternehmen.SetAttribute("VerrechnungTyp", VerrechnungTyp.ToString());
            e_Unternehmen.SetAttribute("Grosshandelskennung", Grosshandelskennung);
            e_Unternehmen.SetAttribute("Mail", Mail);
            // The flag is written through DatendienstManager.ToJaNein and read back in FromXML
            // through ToBool.
            e_Unternehmen.SetAttribute("IstDeaktiviert", DAL.DatendienstManager.ToJaNein(IstDeaktiviert));

            e_Unternehmen.SetAttribute("DatendienstGuid", DatendienstGuid);
            e_Unternehmen.SetAttribute("ExportStatus", ExportStatus.ToString());
            e_Unternehmen.SetAttribute("ExportZaehler", ExportZaehler.ToString());

            // Each contact becomes a child element that FromXML reads back by the element name
            // UnternehmenAP.
            foreach (DDUnternehmenAP ddss in UnternehmenAP_Liste.ToList())
            {
                e_Unternehmen.AppendChild(ddss.ToXML(xmlDoc));
            }

            return e_Unternehmen;
        }

        public string ToXML()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(ToXML(xmlDoc));
            return xmlDoc.OuterXml;
        }

        #endregion

        #region FromEntity

        public void FromEntity(Unternehmen l)
        {
            Bezeichnung = l.Bezeichnung;
            Bemerkung = l.Bemerkung;
            ZuHanden = l.ZuHanden;
            Strasse = l.Strasse;
            PLZ = l.PLZ;
            Ort = l.Ort;
            Land = l.Land;
            VerrechnungTyp = l.VerrechnungTyp;
            Grosshandelskennung = l.Grosshandelskennung;
            Mail = l.Mail;

            if (l.DatendienstGuid.HasValue)
            {
                // Braced "B" format, matching the braces that ToEntity adds around
                // DatendienstGuidString when pairing contacts.
                DatendienstGuid = l.DatendienstGuid.Value.ToString("B");
            }
            else
            {
                DatendienstGuid = null;
            }
            IstDeaktiviert = l.istDeaktiviert;
            ExportStatus = l.ExportStatus;
            ExportZaehler = l.ExportZaehler;

            EF_Id = l.UnternehmenNr;
            UnternehmenAP_Liste = new List<DDUnternehmenAP>();
            // Contacts are read only for an entity attached to a context; a detached entity yields
            // an empty list.
            if (l.EntityState != System.Data.EntityState.Detached)
            {
                // EnsureLoad runs before the collection is enumerated so that the stored contacts
                // are read.
                l.UnternehmenAP.EnsureLoad();
                foreach (DAL.UnternehmenAP ss in l.UnternehmenAP)
                {
                    DDUnternehmenAP dd = new DDUnternehmenAP();
                    // Each child copies this object's EF_Id as its parent key, which is why EF_Id
                    // is assigned above before this loop.
                    dd.FromEntity(ss, this);
                    this.UnternehmenAP_Liste.Add(dd);
                }
            }
        }

        #endregion

        #region ToEntity

        /// <summary>
        /// bUpdateOnly is only passed on to the contacts, and with bCreateChildren false the
        /// entity's contacts are left untouched.
        /// </summary>
        public void ToEntity(DAL.Unternehmen l, bool bUpdateOnly, bool bCreateChildren)
        {
            l.Bezeichnung = Bezeichnung;
            l.Bemerkung = Bemerkung;
            l.ZuHanden = ZuHanden;
            l.Strasse = Strasse;
            l.PLZ = PLZ;
            l.Ort = Ort;
            l.Land = Land;
            l.VerrechnungTyp = VerrechnungTyp;
            l.Grosshandelskennung = Grosshandelskennung;
            l.Mail = Mail;
            l.istDeaktiviert = IstDeaktiviert;
            // The Guid constructor throws on a null or malformed string, so this object needs a
            // GUID before it is written.
            l.DatendienstGuid = new Guid(DatendienstGuid);
            l.ExportStatus = ExportStatus;
            l.ExportZaehler = ExportZaehler;


            Entity = l;
            if (bCreateChildren)
                if (UnternehmenAP_Liste != null)
                {
                    foreach (var ddss in UnternehmenAP_Liste)
                    {
                        // The collection is loaded only for entities already stored; added or
                        // detached entities have nothing stored to load.
                        if ((l.EntityState != System.Data.EntityState.Added) && (l.EntityState != System.Data.EntityState.Detached))
                            l.UnternehmenAP.EnsureLoad();
                        // Entity GUID strings lack braces, so braces are added to compare them
                        // with the B-formatted GUID held here. A contact with a null GUID matches
                        // no entity contact and is therefore added as new.
                        DAL.UnternehmenAP ss = l.UnternehmenAP.FirstOrDefault(n => ("{" + n.DatendienstGuidString + "}") == ddss.DatendienstGuid);
                        if (ss != null)
                        {
                            ddss.ToEntity(ss, l, bUpdateOnly);
                        }
                        else
                        {
                            // An unmatched contact becomes a new entity linked to this company and
                            // is then marked SyncState.Ident.
                            ss = new DAL.UnternehmenAP();
                            ddss.ToEntity(ss, l, bUpdateOnly);
                            l.UnternehmenAP.Add(ss);
                            ddss.SyncStatus = SyncState.Ident;
                        }
                    }
                    if ((l.EntityState != System.Data.EntityState.Added) && (l.EntityState != System.Data.EntityState.Detached))
                        l.UnternehmenAP.EnsureLoad();
                    // Entity contacts whose GUID appears in no listed contact are deleted from
                    // their context; e.g. entity contacts A and B with only A listed leave B
                    // deleted.
                    l.UnternehmenAP.Where(n=>!UnternehmenAP_Liste.Any(a=>a.DatendienstGuid== "{"+n.DatendienstGuidString+"}")).ToList().ForEach(n => n.GetContext().DeleteObject(n));

                    // From each group of contacts sharing one DatendienstGuid value, the first is
                    // deleted, e.g. two contacts with the same GUID leave one.
                    l.UnternehmenAP.GroupBy(n => n.DatendienstGuid).Where(s => s.Count() > 1).Select(n => n.First()).ToList().ForEach(n => n.GetContext().DeleteObject(n));
                }
        }

        #endregion

        #region Geraet - EqualsTo

        /// <summary>
        /// Two companies are the same record when their braced GUID strings match; null other gives
        /// false.
        /// </summary>
        public bool EqualsToById(DDUnternehmen other)
        {
            if (other == null)
                return false;
            return other.DatendienstGuid == DatendienstGuid;
        }

        /// <summary>
        /// Matching fields are not enough: when this copy is active and other is deactivated the
        /// result is false, while this deactivated and other active still counts as equal.
        /// ExportStatus, GUID and contacts are not compared.
        /// </summary>
        public bool EqualsTo(DDUnternehmen other)
        {
            if (other == null)
                return false;
            bool bDeaktiviert = false;
            if (!IstDeaktiviert && other.IstDeaktiviert) bDeaktiviert = true;
            return
                other.Bezeichnung == Bezeichnung
            && other.Bemerkung == Bemerkung
            && other.ZuHanden == ZuHanden
            && other.Strasse == Strasse
            && other.PLZ == PLZ
            && other.Ort == Ort
            && other.Land == Land
            && other.VerrechnungTyp == VerrechnungTyp
            && other.Grosshandelskennung == Grosshandelskennung
            && other.Mail == Mail
            && other.ExportZaehler == ExportZaehler
            && !bDeaktiviert;
        }

        #endregion

        #region FromXML

        /// <summary>
        /// Every attribute must be present, since .Value on a missing one throws, and
        /// VerrechnungTyp must be an integer for int.Parse. DatendienstGuid keeps the raw attribute
        /// text.
        /// </summary>
        public void FromXML(XmlNode UnternehmenNode)
        {
            Bezeichnung = UnternehmenNode.Attributes["Bezeichnung"].Value;
            Bemerkung = UnternehmenNode.Attributes["Bemerkung"].Value;
            ZuHanden = UnternehmenNode.Attributes["ZuHanden"].Value;
            Strasse = UnternehmenNode.Attributes["Strasse"].Value;
            PLZ = UnternehmenNode.Attributes["PLZ"].Value;
            Ort = UnternehmenNode.Attributes["Ort"].Value;
            Land = UnternehmenNode.Attributes["Land"].Value;
            VerrechnungTyp = int.Parse(UnternehmenNode.Attributes["VerrechnungTyp"].Value);
            Grosshandelskennung = UnternehmenNode.Attributes["Grosshandelskennung"].Value;
            Mail = UnternehmenNode.Attributes["Mail"].Value;
            DatendienstGuid = UnternehmenNode.Attributes["DatendienstGuid"].Value;
            IstDeaktiviert = DAL.DatendienstManager.ToBool(UnternehmenNode.Attributes["IstDeaktiviert"].Value);
            ExportStatus = DAL.DatendienstManager.ToInt32(UnternehmenNode.Attributes["ExportStatus"].Value);
            ExportZaehler = DAL.DatendienstManager.ToInt32(UnternehmenNode.Attributes["ExportZaehler"].Value);



            UnternehmenAP_Liste = new List<DDUnternehmenAP>();
            // Only direct children named UnternehmenAP are read, so other child nodes such as
            // whitespace text are skipped.
            foreach (XmlNode x_ss in UnternehmenNode.ChildNodes.OfType<XmlNode>().Where(n => n.Name == "UnternehmenAP").ToList())
            {
                DDUnternehmenAP ddss = new DDUnternehmenAP();
                ddss.FromXML(x_ss, this);
                this.UnternehmenAP_Liste.Add(ddss);
            }

        }




        #endregion

        public string UI_Details_Deleted { get; set; }
        public string UI_Details_2 { get; set; }
        public DDUnternehmen SyncPartner { get; set; }
        /// <summary>
        /// Unlike the contact and coupon code classes, the result has no label header and may be
        /// empty. Contacts are not compared, and smOld must not be null.
        /// </summary>
        public string GetChanges(DDUnternehmen smOld)
        {
            String strChanges = "";
            Utils.GetChanges("Bezeichnung", Bezeichnung, smOld.Bezeichnung, ref strChanges);
            Utils.GetChanges("Bemerkung", Bemerkung, smOld.Bemerkung, ref strChanges);
            Utils.GetChanges("ZuHanden", ZuHanden, smOld.ZuHanden, ref strChanges);
            Utils.GetChanges("Strasse", Strasse, smOld.Strasse, ref strChanges);
            Utils.GetChanges("PLZ", PLZ, smOld.PLZ, ref strChanges);
            Utils.GetChanges("Ort", Ort, smOld.Ort, ref strChanges); 
            Utils.GetChanges("Land", Land, smOld.Land, ref strChanges);
            Utils.GetChanges("VerrechnungTyp", VerrechnungTyp, smOld.VerrechnungTyp, ref strChanges);
            Utils.GetChanges("Grosshandelskennung", Grosshandelskennung, smOld.Grosshandelskennung, ref strChanges);
            Utils.GetChanges("Mail", Mail, smOld.Mail, ref strChanges);
            Utils.GetChanges("IstDeaktiviert", IstDeaktiviert, smOld.IstDeaktiviert, ref strChanges);
            Utils.GetChanges("DatendienstGuid", DatendienstGuid, smOld.DatendienstGuid, ref strChanges);

            return strChanges;
        }
    }
}
