/*
 * Carries one couponing campaign ("Aktion") between three forms: the database entity Aktion, an
 * XML element, and the UI. FromEntity copies an entity in, and ToEntity writes the values back
 * into an entity and records it in Entity. ToXML and FromXML serialize the same fields as
 * attributes of an "Aktion" element. EqualsTo, EqualsToById and GetChanges compare two instances.
 * GUIDs are held as strings in the braced "B" format, which Guid.Parse accepts, so a GUID read
 * from the entity and parsed back in ToEntity round-trips unchanged.
 */
using System;
using System.Linq;
using System.Xml;
using System.Data.Objects;
using System.Data.Objects.SqlClient;
using System.Data;
using DAL;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace BLL
{
    #region DatendienstManager_Coupons
    public class DDAktion : DDBase
    {
        public const int DATENDIENST = 1;
        public const int LOKAL = 2;
        #region Props
        public string Bezeichnung { get; set; }
        public string Beschreibung { get; set; }
        public string Abwickler_GUID { get; set; }
        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
        public DateTime? BisKulanz { get; set; }
        public DateTime BisAbrechnung { get; set; }
        public bool Produktausloesung { get; set; }
        public bool IstDeaktiviertDD { get; set; }
        public int ExportStatus { get; set; }
        public int ExportZaehler { get; set; } 
        #endregion

        #region UI

        public string UI_Bezeichnung
        {
            get
            {
                return Bezeichnung.TopCharsDots(40);
            }
        }
        public string UI_Details_Override { get; set; }
        public string UI_Details
        {
            get
            {
                if (UI_Details_Override != null) return UI_Details_Override;
                return "".TrimEnd('\n', '\r');
            }
        }

        #endregion

        #region Export/Import

        #region Export
        /// <summary>
        /// Builds an "Aktion" element with one attribute per field. Dates are written as
        /// dd.MM.yyyy, so any time of day on Von, Bis or the other dates is lost. Booleans go
        /// through DatendienstManager.ToJaNein. BisKulanz is written only when it has a value, and
        /// FromXML treats that attribute as optional to match.
        /// </summary>
        public System.Xml.XmlElement ToXML(System.Xml.XmlDocument xmlDoc, int DDVersion)
        {
            XmlElement nod = xmlDoc.CreateElement("Aktion");
            nod.SetAttribute("Bezeichnung", Bezeichnung);
            nod.SetAttribute("DatendienstGuid", DatendienstGuid);
            nod.SetAttribute("Bezeichnung", Bezeichnung);
            nod.SetAttribute("Beschreibung", Beschreibung);
            nod.SetAttribute("Abwickler", Abwickler_GUID);
            nod.SetAttribute("Von", Von.ToString("dd.MM.yyyy"));
            nod.SetAttribute("Bis", Bis.ToString("dd.MM.yyyy"));
            if (BisKulanz != null) nod.SetAttribute("BisKulanz", BisKulanz.Value.ToString("dd.MM.yyyy"));
            nod.SetAttribute("BisAbrechnung", BisAbrechnung.ToString("dd.MM.yyyy"));
            nod.SetAttribute("Produktausloesung", DatendienstManager.ToJaNein(Produktausloesung));
            nod.SetAttribute("IstDeaktiviertDD", DatendienstManager.ToJaNein(IstDeaktiviertDD));
            nod.SetAttribute("ExportStatus", this.ExportStatus.ToString());
            nod.SetAttribute("ExportZaehler", ExportZaehler.ToString());
            return nod;
        }

        /// <summary>
        /// Wraps the element in a fresh XmlDocument and returns its markup, so the string holds
        /// just this one element as its root.
        /// </summary>
        public string ToXML(int DDVersion)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(this.ToXML(doc, DDVersion));
            return doc.OuterXml;
        }
        #endregion

        #region Import

        /// <summary>
        /// Copies the entity's fields into this instance. References are loaded only for entities
        /// the context tracks from the store, not for Added or Detached ones.
        /// </summary>
        public void FromEntity(Aktion aktion)
        {
            if (aktion.EntityState != System.Data.EntityState.Added && aktion.EntityState != System.Data.EntityState.Detached)
            {
                aktion.LoadReferences();
            }
            // The "B" format wraps the GUID in braces, a form Guid.Parse reads back in ToEntity.
            if (aktion.DatendienstGuid.HasValue) this.DatendienstGuid = aktion.DatendienstGuid.Value.ToString("B");
            else this.DatendienstGuid = null;
            this.IstDeaktiviertDD = aktion.IstDeaktiviertDD;
            this.EF_Id = aktion.AktionNr;
            this.Bezeichnung = aktion.Bezeichnung;
            this.Beschreibung = aktion.Beschreibung;
            // Without a handler or a handler GUID, Abwickler_GUID is null.
            this.Abwickler_GUID = (aktion.Abwickler != null && aktion.Abwickler.DatendienstGuid.HasValue) ? aktion.Abwickler.DatendienstGuid.Value.ToString("B") : null;
            this.Von = aktion.Von;
            this.Bis = aktion.Bis;
            this.BisKulanz = aktion.BisKulanz;
            this.BisAbrechnung = aktion.BisAbrechnung;
            this.Produktausloesung = aktion.Produktausloesung;
            this.IstDeaktiviertDD = aktion.IstDeaktiviertDD;
            this.ExportStatus = aktion.ExportStatus;
            this.ExportZaehler = aktion.ExportZaehler;
        }

        /// <summary>
        /// Writes the fields into an entity. With bUpdateOnly false the entity counts as new, and
        /// its local Apo flags are seeded from the data service values. On update, those local
        /// flags are left untouched.
        /// </summary>
        public void ToEntity(Aktion aktion, bool bUpdateOnly, bool bCreateChildren, AIT2COUPEntities en)
        {
            bool isNew = !bUpdateOnly;
            aktion.Bezeichnung = this.Bezeichnung;
            // A null DatendienstGuid leaves the entity's existing GUID in place rather than
            // clearing it.
            if (DatendienstGuid != null) aktion.DatendienstGuid = Guid.Parse(DatendienstGuid);

            aktion.IstDeaktiviertDD = IstDeaktiviertDD;
            if (isNew)
            {
                // Example: a new campaign arriving with IstDeaktiviertDD true starts with
                // IstAktivApo false.
                aktion.IstAktivApo = !aktion.IstDeaktiviertDD;
            }

            aktion.Bezeichnung = Bezeichnung;
            aktion.Beschreibung = Beschreibung;
            // Abwickler_GUID must hold a parseable GUID string at this point, because Guid.Parse
            // throws on null.
            Guid abwickler = Guid.Parse(Abwickler_GUID);
            // If no Unternehmen carries that GUID, Abwickler is set to null.
            aktion.Abwickler = en.Unternehmen.FirstOrDefault(n=>n.DatendienstGuid == abwickler);
            aktion.Von = Von;
            aktion.Bis = Bis;
            aktion.BisKulanz = BisKulanz;
            aktion.BisAbrechnung = BisAbrechnung;
            aktion.Produktausloesung = Produktausloesung;
            if (isNew)
            {
                aktion.ProduktausloesungApo = aktion.Produktausloesung;
            }

            aktion.ExportStatus = ExportStatus;
            aktion.ExportZaehler = ExportZaehler;
            // Stores the written entity in the inherited Entity property.
            Entity = aktion;
        }

        /// <summary>
        /// Identity check by GUID string alone. Two instances without a GUID compare as equal,
        /// since null == null holds for strings.
        /// </summary>
        public bool EqualsToById(DDAktion other)
        {
            if (other == null) return false;
            return other.DatendienstGuid == DatendienstGuid;
        }
        /// <summary>
        /// Only Bezeichnung, DatendienstGuid and ExportZaehler are compared, so differences in
        /// dates or flags alone do not make two instances unequal.
        /// </summary>
        public bool EqualsTo(DDAktion other)
        {
            if (other == null) return false;            
                return 
                Bezeichnung == other.Bezeichnung &&
                DatendienstGuid == other.DatendienstGuid &&           
                ExportZaehler == other.ExportZaehler
                ;          
        }

        /// <summary>
        /// Übernahme der Import-Eigenschaften
        /// </summary>
        public void FromXML(XmlNode couponNode, int DDVersion)
        {
            // Required attributes are read through .Value, so if one is missing the indexer
            // returns null and the read throws a NullReferenceException.
            Bezeichnung = couponNode.Attributes["Bezeichnung"].Value;
            DatendienstGuid = couponNode.Attributes["DatendienstGuid"].Value;
            if (Bezeichnung == "") Bezeichnung = null;
            Bezeichnung = couponNode.Attributes["Bezeichnung"].Value;
            Beschreibung = couponNode.Attributes["Beschreibung"].Value;
            Abwickler_GUID = couponNode.Attributes["Abwickler"].Value;
            Von = DatendienstManager.ToDateTime(couponNode.Attributes["Von"].Value);
            Bis = DatendienstManager.ToDateTime(couponNode.Attributes["Bis"].Value);
            // BisKulanz and BisAbrechnung are optional; when an attribute is absent, the property
            // keeps the value it held before the call.
            if (couponNode.Attributes["BisKulanz"] != null)
                BisKulanz = DatendienstManager.ToDateTime(couponNode.Attributes["BisKulanz"].Value);
            if (couponNode.Attributes["BisAbrechnung"] != null)
                BisAbrechnung = DatendienstManager.ToDateTime(couponNode.Attributes["BisAbrechnung"].Value);
            Produktausloesung = DatendienstManager.ToBool(couponNode.Attributes["Produktausloesung"].Value);
            IstDeaktiviertDD = DatendienstManager.ToBool(couponNode.Attributes["IstDeaktiviertDD"].Value);
            this.ExportStatus = DatendienstManager.ToInt32(couponNode.Attributes["ExportStatus"].Value);
            ExportZaehler = DatendienstManager.ToInt32(couponNode.Attributes["ExportZaehler"].Value);
        }

        #endregion

        public void ResortStaerkenAndStueck()
        {

        }
        #endregion
        #endregion

#region Import

#region IMPORT PROPS
        #region UI

        /// <summary>
        /// Info, ob die Gutscheine der Version pseudogelöscht wurden, wird in DatenDienstPanel_Version benutzt
        /// </summary>
        public string UI_Details_Deleted { get; set; }
        public string UI_Details_2 { get; set; }
        #endregion

        #region Sync

        #region Sync-Status
        public DDAktion SyncPartner { get; set; }
        #endregion
        #endregion

        #region Behaviour

        /// <summary>
        /// Builds a change text by passing each field name with its new and old value to
        /// Utils.GetChanges, which appends to s through ref. smOld must not be null because it is
        /// dereferenced. ExportStatus and ExportZaehler are not compared.
        /// </summary>
        public string GetChanges(DDAktion smOld)
        {
            string s = "";
            Utils.GetChanges("Bezeichnung", Bezeichnung, smOld.Bezeichnung, ref s);
            Utils.GetChanges("DatendienstGuid", DatendienstGuid, smOld.DatendienstGuid, ref s);


            Utils.GetChanges("Bezeichnung", Bezeichnung, smOld.Bezeichnung, ref s);
            Utils.GetChanges("Beschreibung", Beschreibung, smOld.Beschreibung, ref s);
            Utils.GetChanges("Abwickler_GUID", Abwickler_GUID, smOld.Abwickler_GUID, ref s);
            Utils.GetChanges("Von", Von, smOld.Von, ref s);
            Utils.GetChanges("Bis", Bis, smOld.Bis, ref s);
            Utils.GetChanges("BisKulanz", BisKulanz, smOld.BisKulanz, ref s);
            Utils.GetChanges("BisAbrechnung", BisAbrechnung, smOld.BisAbrechnung, ref s);
            Utils.GetChanges("Produktausloesung", Produktausloesung, smOld.Produktausloesung, ref s);            
            Utils.GetChanges("Deaktiviert", IstDeaktiviertDD, smOld.IstDeaktiviertDD, ref s);
            return s;
        }
        #endregion

#endregion
}
#endregion
}//EON
