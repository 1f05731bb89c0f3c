/*
 * Converts a coupon between three forms: the database entity DAL.Coupon, this in-memory object,
 * and an XML "Coupon" element. FromEntity and FromXML fill the scalar properties and rebuild both
 * child lists, delegating each child row or element to DDCouponInhalt or DDCouponCode with this
 * coupon as parent. ToEntity writes the values back into an entity, resolves the Aktion, Initiator
 * and Abwickler references by looking up their GUIDs in the given context, and can merge the child
 * rows by GUID through update, insert and delete. ToXML enumerates both child lists, so FromEntity
 * or FromXML must have run on the instance first. EqualsToById, EqualsTo and GetChanges compare
 * two instances for sync decisions and change reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using DAL;
using System.Data;
using System.Windows;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using System.Data.Entity;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using Vintasoft.Barcode;
using System.Windows.Controls;
using WebDAL;
using System.Xml.Schema;

namespace BLL
{
    /// <summary>
    /// Holds one coupon's fields; DatendienstGuid, EF_Id and Entity are used here but declared in
    /// the base class chain.
    /// </summary>
    public class DDCoupon : DDBase
    {
      public string PZN { get; set; }
      public string Bezeichnung { get; set; }
      public string Bemerkung { get; set; }
      public string Beschreibung { get; set; }
      public int Mindestabgabe { get; set; }
      /// <summary>
      /// Null means the attribute is left out by ToXML, and FromXML then leaves the property
      /// unchanged.
      /// </summary>
      public decimal? Preisreduktion { get; set; }
      public decimal? CouponRefund { get; set; }

      public decimal? ArtikelAVP { get; set; }
      public string ArtikelBezeichnung { get; set; }
      public string BeigabePZN { get; set; }
      public decimal? BeigabeWert { get; set; }
      public decimal? BeigabeRefund { get; set; }
      public string BeigabeBezeichnung { get; set; }
      public decimal? BeigabeAVP { get; set; }
      public string BonusPZN { get; set; }
      public decimal? BonusPreis { get; set; }
      public decimal? BonusWert { get; set; }
      public decimal? BonusRefund { get; set; }
      public string BonusBezeichnung { get; set; }
      public decimal? BonusAVP { get; set; }
      /// <summary>
      /// Referenced records are held as GUID strings in braced, hyphenated form (Guid format "B"),
      /// or NULL_GUID when no reference exists.
      /// </summary>
      public string Aktion_GUID { get; set; }
      public string Initiator_GUID { get; set; }
      public string Abwickler_GUID { get; set; }
      /// <summary>
      /// Von, Bis, BisKulanz and BisAbrechnung are written to XML as day-precision "dd.MM.yyyy"
      /// text, so any time part is lost on a round trip through ToXML and FromXML.
      /// </summary>
      public DateTime Von { get; set; }
      public DateTime Bis { get; set; }
      public Nullable<DateTime> BisKulanz { get; set; }
      public DateTime BisAbrechnung { get; set; }
      public decimal MWSt { get; set; }
      public bool Produktausloesung { get; set; }
      public bool IstDeaktiviertDD { get; set; }
      public int ExportStatus { get; set; }
      public int ExportZaehler { get; set; }
      public SyncState SyncStatusCouponCode { get; set; }
      public SyncState SyncStatusCouponInhalt { get; set; }

      public const int DATENDIENST = 1;
      public const int LOKAL = 2;
      /// <summary>
      /// Marker written by FromEntity when a reference or its GUID is missing; ToEntity compares
      /// against it by string equality to clear the reference.
      /// </summary>
      public const string NULL_GUID = "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}";

      /// <summary>
      /// Both lists stay null until FromEntity or FromXML assigns a new list; they are never
      /// appended to across calls, only replaced.
      /// </summary>
      public List<DDCouponInhalt> CouponInhalt_Liste { get; private set; }
      public List<DDCouponCode> Couponcode_Liste { get; private set; }

      public string UI_Bezeichnung
      {
         get
         {
            // Display text derived from Bezeichnung by the TopCharsDots extension with a limit
            // argument of 40.
            return this.Bezeichnung.TopCharsDots(40);
         }
      }
      public string UI_Details_Override { get; set; }
      /// <summary>
      /// Returns the override when one has been set; otherwise the result is the empty string.
      /// </summary>
      public string UI_Details
      {
         get
         {
            if (this.UI_Details_Override != null)
               return this.UI_Details_Override;

            return "".TrimEnd('\r', '\n');
         }
      }

      /// <summary>
      /// Builds a detached element in xmlDoc without adding it to the document; the caller decides
      /// where to append it. Nullable values are written only when they have a value, which is the
      /// reason FromXML checks those attributes for presence. Nullable decimals are formatted with
      /// the current culture, and FromXML parses them with decimal.Parse under the current culture,
      /// so writer and reader must share culture settings.
      /// </summary>
      public XmlElement ToXML(XmlDocument xmlDoc, int DDVersion)
      {
         XmlElement coupNode = xmlDoc.CreateElement("Coupon");
         coupNode.SetAttribute("Bezeichnung", this.Bezeichnung);

         coupNode.SetAttribute("DatendienstGuid", this.DatendienstGuid);
         coupNode.SetAttribute("PZN", this.PZN);
         coupNode.SetAttribute("Bezeichnung", this.Bezeichnung);
         coupNode.SetAttribute("Bemerkung", this.Bemerkung);
         coupNode.SetAttribute("Beschreibung", this.Beschreibung);
         coupNode.SetAttribute("Mindestabgabe", this.Mindestabgabe.ToString());

         if (this.Preisreduktion != null)
            coupNode.SetAttribute("Preisreduktion", this.Preisreduktion.ToString());
         if (this.CouponRefund != null)
            coupNode.SetAttribute("CouponRefund", this.CouponRefund.ToString());
         if (this.ArtikelBezeichnung != null)
            coupNode.SetAttribute("ArtikelBezeichnung", this.ArtikelBezeichnung);
         if (this.ArtikelAVP != null)
            coupNode.SetAttribute("ArtikelAVP", this.ArtikelAVP.ToString());

         coupNode.SetAttribute("BeigabePZN", this.BeigabePZN);
         if (this.BeigabeWert != null)
            coupNode.SetAttribute("BeigabeWert", this.BeigabeWert.Value.ToString());
         if (this.BeigabeRefund != null)
            coupNode.SetAttribute("BeigabeRefund", this.BeigabeRefund.Value.ToString());
         if (this.BeigabeAVP != null)
            coupNode.SetAttribute("BeigabeAVP", this.BeigabeAVP.Value.ToString());
         if (this.BeigabeBezeichnung != null)
            coupNode.SetAttribute("BeigabeBezeichnung", this.BeigabeBezeichnung);

         coupNode.SetAttribute("BonusPZN", this.BonusPZN);
         if (this.BonusPreis != null)
            coupNode.SetAttribute("BonusPreis", this.BonusPreis.Value.ToString());
         if (this.BonusWert != null)
            coupNode.SetAttribute("BonusWert", this.BonusWert.Value.ToString());
         if (this.BonusRefund != null)
            coupNode.SetAttribute("BonusRefund", this.BonusRefund.Value.ToString());
         if (this.BonusAVP != null)
            coupNode.SetAttribute("BonusAVP", this.BonusAVP.Value.ToString());
         if (this.BonusBezeichnung != null)
            coupNode.SetAttribute("BonusBezeichnung", this.BonusBezeichnung);

         coupNode.SetAttribute("Aktion", this.Aktion_GUID);
         coupNode.SetAttribute("Initiator", this.Initiator_GUID);
         coupNode.SetAttribute("Abwickler", this.Abwickler_GUID);
         // For example, Von on 5 March 2024 becomes the attribute value "05.03.2024".
         coupNode.SetAttribute("Von", this.Von.ToString("dd.MM.yyyy"));
         coupNode.SetAttribute("Bis", this.Bis.ToString("dd.MM.yyyy"));
         if (this.BisKulanz != null)
            coupNode.SetAttribute("BisKulanz", this.BisKulanz.Value.ToString("dd.MM.yyyy"));
         coupNode.SetAttribute("BisAbrechnung", this.BisAbrechnung.ToString("dd.MM.yyyy"));
         coupNode.SetAttribute("MWSt", this.MWSt.ToString());
         // Flags go through DatendienstManager.ToJaNein here and are read back by
         // DatendienstManager.ToBool in FromXML.
         coupNode.SetAttribute("Produktausloesung", DAL.DatendienstManager.ToJaNein(this.Produktausloesung));
         coupNode.SetAttribute("IstDeaktiviertDD", DAL.DatendienstManager.ToJaNein(this.IstDeaktiviertDD));
         coupNode.SetAttribute("ExportStatus", this.ExportStatus.ToString());
         coupNode.SetAttribute("ExportZaehler", this.ExportZaehler.ToString());

         // Child elements follow the attributes, contents before codes; FromXML finds them by
         // element name, so their order does not matter when reading. A null list throws here,
         // which is why a loader must run first.
         foreach (DDCouponInhalt couponInhalt in CouponInhalt_Liste.ToList())
            coupNode.AppendChild(couponInhalt.ToXML(xmlDoc));
         foreach (DDCouponCode couponCode in Couponcode_Liste.ToList())
            coupNode.AppendChild(couponCode.ToXML(xmlDoc));

         return coupNode;
      }
      /// <summary>
      /// Wraps the element as the root of a fresh document; the returned string holds only the
      /// Coupon element tree, with no XML declaration.
      /// </summary>
      public string ToXML(int DDVersion)
      {
         XmlDocument xmlDoc = new XmlDocument();
         xmlDoc.AppendChild(ToXML(xmlDoc, DDVersion));

         return xmlDoc.OuterXml;
      }

      public void FromEntity(DAL.Coupon sm)
      {
         // References are loaded only for entities tracked as stored rows; new (Added) or Detached
         // entities are read as they stand.
         if (sm.EntityState != System.Data.EntityState.Added && sm.EntityState != System.Data.EntityState.Detached)
            sm.LoadReferences();

         // A stored GUID is turned into braced "B" form so it matches the string form used in XML
         // and by the child matching in ToEntity.
         if (sm.DatendienstGuid != null)
            this.DatendienstGuid = ((Guid)sm.DatendienstGuid).ToString("B");
         else
            this.DatendienstGuid = null;
         this.IstDeaktiviertDD = sm.IstDeaktiviertDD;
         // EF_Id keeps the database key, while DatendienstGuid carries the cross-system identity.
         this.EF_Id = sm.CouponNr;

         this.PZN = sm.PZN;
         this.Bezeichnung = sm.Bezeichnung;
         this.Bemerkung = sm.Bemerkung;
         this.Beschreibung = sm.Beschreibung;
         this.Mindestabgabe = sm.Mindestabgabe;
         this.Preisreduktion = sm.Preisreduktion;
         this.CouponRefund = sm.CouponRefund;
         this.ArtikelBezeichnung = sm.ArtikelBezeichnung;
         this.ArtikelAVP = sm.ArtikelAVP;
         this.BeigabePZN = sm.BeigabePZN;

         this.BeigabeWert = sm.BeigabeWert;
         this.BeigabeRefund = sm.BeigabeRefund;
         this.BeigabeBezeichnung = sm.BeigabeBezeichnung;
         this.BeigabeAVP = sm.BeigabeAVP;
         this.BonusPZN = sm.BonusPZN;
         this.BonusPreis = sm.BonusPreis;
         this.BonusWert = sm.BonusWert;
         this.BonusRefund = sm.BonusRefund;
         this.BonusBezeichnung = sm.BonusBezeichnung;
         this.BonusAVP = sm.BonusAVP;

         // Both a missing related record and one without a GUID map to NULL_GUID, so ToEntity
         // cannot tell these cases apart and clears the reference for either.
         if (sm.Aktion != null && sm.Aktion.DatendienstGuid != null)
            this.Aktion_GUID = ((Guid)sm.Aktion.DatendienstGuid).ToString("B");
         else
            this.Aktion_GUID = NULL_GUID;

         if (sm.Initiator != null && sm.Initiator.DatendienstGuid != null)
            this.Initiator_GUID = ((Guid)sm.Initiator.DatendienstGuid).ToString("B");
         else
            this.Initiator_GUID = NULL_GUID;

         if (sm.Abwickler != null && sm.Abwickler.DatendienstGuid != null)
            this.Abwickler_GUID = ((Guid)sm.Abwickler.DatendienstGuid).ToString("B");
         else
            this.Abwickler_GUID = NULL_GUID;

         this.Von = sm.Von;
         this.Bis = sm.Bis;
         this.BisKulanz = sm.BisKulanz;
         this.BisAbrechnung = sm.BisAbrechnung;
         this.MWSt = sm.MWSt;
         this.Produktausloesung = sm.Produktausloesung;
         this.IstDeaktiviertDD = sm.IstDeaktiviertDD;
         this.ExportStatus = sm.ExportStatus;
         this.ExportZaehler = sm.ExportZaehler;

         // The list is always replaced here; for Added or Detached entities it stays empty rather
         // than null, so ToXML and ToEntity can still enumerate it.
         this.CouponInhalt_Liste = new List<DDCouponInhalt>();

         // CouponInhalt
         if (sm.EntityState != System.Data.EntityState.Detached && sm.EntityState != System.Data.EntityState.Added)
         {
            // Children are loaded from the store before iterating; each one is converted with this
            // coupon passed as its parent.
            sm.CouponInhalt.EnsureLoad();
            foreach (DAL.CouponInhalt ln in sm.CouponInhalt)
            {
               DDCouponInhalt ddci = new DDCouponInhalt();
               ddci.FromEntity(ln, this);
               this.CouponInhalt_Liste.Add(ddci);
            }
         }

         // The code list follows the same rule as the contents list: fresh list, filled only for
         // entities tracked as stored rows.
         this.Couponcode_Liste = new List<DDCouponCode>();
         // CouponCode
         if (sm.EntityState != System.Data.EntityState.Detached && sm.EntityState != System.Data.EntityState.Added)
         {
            sm.CouponCode.EnsureLoad();
            foreach (DAL.CouponCode ln in sm.CouponCode)
            {
               DDCouponCode ddcc = new DDCouponCode();
               ddcc.FromEntity(ln, this);
               this.Couponcode_Liste.Add(ddcc);
            }
         }
      }
      public void ToEntity(DAL.Coupon coup, bool bUpdateOnly, bool bCreateChildren, DAL.AIT2COUPEntities en)   // Gegenstück zu FromEntity, von datendienst nach sql
      {
         // bUpdateOnly false means the entity is being created, which enables the local-only
         // defaults set below.
         bool bInsert = !bUpdateOnly;

         coup.Bezeichnung = this.Bezeichnung;
         // A null DatendienstGuid leaves the entity's existing GUID untouched; new Guid accepts
         // the braced form produced by FromEntity and ToXML.
         if (DatendienstGuid != null) coup.DatendienstGuid = new Guid(this.DatendienstGuid);

         coup.IstDeaktiviertDD = this.IstDeaktiviertDD;
         // IstAktivApo is derived only on insert, so an update keeps whatever local activation
         // state the entity already has. Example: a new coupon with IstDeaktiviertDD true starts
         // with IstAktivApo false.
         if (bInsert)
            coup.IstAktivApo = !coup.IstDeaktiviertDD;

         coup.PZN = this.PZN;
         coup.Bezeichnung = this.Bezeichnung;
         coup.Bemerkung = this.Bemerkung;
         coup.Beschreibung = this.Beschreibung;
         coup.Mindestabgabe = this.Mindestabgabe;
         coup.Preisreduktion = this.Preisreduktion;
         coup.CouponRefund = this.CouponRefund;
         coup.ArtikelBezeichnung = this.ArtikelBezeichnung;
         coup.ArtikelAVP = this.ArtikelAVP;
         coup.BeigabePZN = this.BeigabePZN;

         coup.BeigabeWert = this.BeigabeWert;
         coup.BeigabeRefund = this.BeigabeRefund;
         coup.BeigabeBezeichnung = this.BeigabeBezeichnung;
         coup.BeigabeAVP = this.BeigabeAVP;
         coup.BonusPZN = this.BonusPZN;
         coup.BonusPreis = this.BonusPreis;
         coup.BonusWert = this.BonusWert;
         coup.BonusRefund = this.BonusRefund;
         coup.BonusBezeichnung = this.BonusBezeichnung;
         coup.BonusAVP = this.BonusAVP;

         // Aktion is cleared for NULL_GUID and for null or blank text; FromXML leaves Aktion_GUID
         // null when the attribute is absent, and that case lands here.
         if (this.Aktion_GUID == NULL_GUID || String.IsNullOrWhiteSpace(this.Aktion_GUID)) coup.Aktion = null;
         else
         {
            Guid aktionGuid = Guid.Parse(this.Aktion_GUID);
            // With no Aktion carrying that GUID in the context, FirstOrDefault yields null and the
            // reference is cleared rather than raising an error.
            coup.Aktion = en.Aktion.FirstOrDefault(n => n.DatendienstGuid == aktionGuid);
         }

         // Unlike Aktion, only NULL_GUID clears the reference here; any other value, including
         // empty text, goes to Guid.Parse, which throws FormatException on text it cannot parse.
         if (this.Initiator_GUID == NULL_GUID) coup.Initiator = null;
         else
         {
            Guid initGuid = Guid.Parse(this.Initiator_GUID);
            coup.Initiator = en.Unternehmen.FirstOrDefault(n => n.DatendienstGuid == initGuid);
         }

         if (this.Abwickler_GUID == NULL_GUID) coup.Abwickler = null;
         else
         {
            Guid abwicklGuid = Guid.Parse(this.Abwickler_GUID);
            coup.Abwickler = en.Unternehmen.FirstOrDefault(n => n.DatendienstGuid == abwicklGuid);
         }

         coup.Von = this.Von;
         coup.Bis = this.Bis;
         coup.BisKulanz = this.BisKulanz;
         coup.BisAbrechnung = this.BisAbrechnung;
         coup.MWSt = this.MWSt;
         coup.Produktausloesung = this.Produktausloesung;
         // Like IstAktivApo, ProduktausloesungApo is seeded from the incoming value only on insert
         // and kept as is on update.
         if (bInsert)
            coup.ProduktausloesungApo = coup.Produktausloesung;

         coup.ExportStatus = this.ExportStatus;
         coup.ExportZaehler = this.ExportZaehler;

         // Stores the written entity in the base class for later use by other code.
         Entity = coup;

         // Child rows are touched only when requested; without bCreateChildren the entity's
         // children stay exactly as loaded.
         if (bCreateChildren )
         {
            // An empty but non-null list counts as "no children": the delete step below then
            // removes every existing CouponInhalt of this coupon.
            if(CouponInhalt_Liste != null)
            {
               if (coup.EntityState != System.Data.EntityState.Added && coup.EntityState != System.Data.EntityState.Detached) coup.CouponInhalt.EnsureLoad();

               // Update
               foreach (DDCouponInhalt ddci in CouponInhalt_Liste)
               {
                  // Matching is by exact, case-sensitive string comparison of the braced entity
                  // GUID against the child's string. Example: an entity row with
                  // DatendienstGuidString "abc…" matches a child whose DatendienstGuid is
                  // "{abc…}".
                  DAL.CouponInhalt ln = coup.CouponInhalt.FirstOrDefault(n => "{" + n.DatendienstGuidString + "}" == ddci.DatendienstGuid);
                  if (ln != null)
                  {
                     // An existing row is updated in place, and bUpdateOnly is passed on so the
                     // child applies the same insert-only rules.
                     ddci.ToEntity(ln, coup, bUpdateOnly);
                  }
                  // Insert
                  else
                  {
                     DAL.CouponInhalt nln = new DAL.CouponInhalt();
                     ddci.ToEntity(nln, coup, bUpdateOnly);
                     coup.CouponInhalt.Add(nln);
                     // A newly created row is marked Ident, meaning the in-memory child now has a
                     // matching entity.
                     ddci.SyncStatus = SyncState.Ident;
                  }
               }

               // Deletes
               if (coup.EntityState != System.Data.EntityState.Added && coup.EntityState != System.Data.EntityState.Detached) coup.CouponInhalt.EnsureLoad();
               // Any entity row whose braced GUID is absent from the list is deleted. The ToList
               // runs before ForEach because DeleteObject changes the collection being filtered.
               coup.CouponInhalt.Where(n => !CouponInhalt_Liste.Any(a => a.DatendienstGuid == "{" + n.DatendienstGuidString + "}")).ToList().ForEach(n => n.GetContext().DeleteObject(n));

               // Duplicate Delete
               coup.CouponInhalt.GroupBy(n => n.DatendienstGuid).Where(s => s.Count() > 1).Select(n => n.First()).ToList().ForEach(n => n.GetContext().DeleteObject(n));

            }
            // Codes are merged with the same update, insert and delete steps as the contents
            // above.
            if( Couponcode_Liste != null)
            {
               // Update
               foreach (DDCouponCode ddcc in Couponcode_Liste)
               {
                  // The code collection is loaded before each lookup, again only for entities
                  // tracked as stored rows.
                  if (coup.EntityState != System.Data.EntityState.Added && coup.EntityState != System.Data.EntityState.Detached) coup.CouponCode.EnsureLoad();
                  DAL.CouponCode cc = coup.CouponCode.FirstOrDefault(n => "{" + n.DatendienstGuidString + "}" == ddcc.DatendienstGuid);
                  if (cc != null)
                  {
                     ddcc.ToEntity(cc, coup, bUpdateOnly);
                  }
                  // Insert
                  else
                  {
                     DAL.CouponCode ncc = new DAL.CouponCode();
                     ddcc.ToEntity(ncc, coup, bUpdateOnly);
                     coup.CouponCode.Add(ncc);
                     // As with contents, a code that needed a new entity row is marked Ident after
                     // being added.
                     ddcc.SyncStatus = SyncState.Ident;
                  }
               }

               // Deletes
               if (coup.EntityState != System.Data.EntityState.Added && coup.EntityState != System.Data.EntityState.Detached) coup.CouponCode.EnsureLoad();
               // Codes no longer in Couponcode_Liste are deleted; an empty list deletes all codes
               // of this coupon.
               coup.CouponCode.Where(n => !Couponcode_Liste.Any(a => a.DatendienstGuid == "{" + n.DatendienstGuidString + "}")).ToList().ForEach(n => n.GetContext().DeleteObject(n));

               // Duplicate Delete
               coup.CouponCode.GroupBy(n => n.DatendienstGuid).Where(s => s.Count() > 1).Select(n => n.First()).ToList().ForEach(n => n.GetContext().DeleteObject(n));
            }
         }
      }

      /// <summary>
      /// Identity is the DatendienstGuid string alone, compared ordinally; two coupons that both
      /// lack a GUID compare as equal.
      /// </summary>
      public bool EqualsToById(DDCoupon other)
      {
         if (other == null) return false;

         return
            other.DatendienstGuid == DatendienstGuid;
      }

      /// <summary>
      /// Only Bezeichnung, DatendienstGuid and ExportZaehler are compared. Example: two coupons
      /// with the same GUID, name and counter but different PZN or dates count as equal.
      /// </summary>
      public bool EqualsTo(DDCoupon other)
      {
         if (other == null) return false;

         return
            other.Bezeichnung == Bezeichnung &&
            other.DatendienstGuid == DatendienstGuid &&
             other.ExportZaehler == ExportZaehler;
      }

      /// <summary>
      /// Required attributes are read through the indexer without a check, so a missing one throws
      /// NullReferenceException. Optional ones are tested first, and when absent the property keeps
      /// its earlier value instead of being reset to null.
      /// </summary>
      public void FromXML(XmlNode couponNode, int DDVersion)
      {
         this.Bezeichnung = couponNode.Attributes["Bezeichnung"].Value;
         this.DatendienstGuid = couponNode.Attributes["DatendienstGuid"].Value;
         if (this.Bezeichnung == "") this.Bezeichnung = null;

         this.PZN = couponNode.Attributes["PZN"].Value;
         this.Bezeichnung = couponNode.Attributes["Bezeichnung"].Value;
         this.Bemerkung = couponNode.Attributes["Bemerkung"].Value;
         this.Beschreibung = couponNode.Attributes["Beschreibung"].Value;
         // int.Parse throws FormatException on non-numeric text; the remaining numeric and date
         // fields go through DatendienstManager helpers.
         this.Mindestabgabe = int.Parse(couponNode.Attributes["Mindestabgabe"].Value);
         if (couponNode.Attributes["Preisreduktion"] != null) this.Preisreduktion = decimal.Parse(couponNode.Attributes["Preisreduktion"].Value);
         if (couponNode.Attributes["CouponRefund"] != null) this.CouponRefund = decimal.Parse(couponNode.Attributes["CouponRefund"].Value);
         if (couponNode.Attributes["ArtikelBezeichnung"] != null) this.ArtikelBezeichnung = couponNode.Attributes["ArtikelBezeichnung"].Value;
         if (couponNode.Attributes["ArtikelAVP"] != null) this.ArtikelAVP = decimal.Parse(couponNode.Attributes["ArtikelAVP"].Value);
         this.BeigabePZN = couponNode.Attributes["BeigabePZN"].Value;
         if (couponNode.Attributes["BeigabeWert"] != null) this.BeigabeWert = decimal.Parse(couponNode.Attributes["BeigabeWert"].Value);
         if (couponNode.Attributes["BeigabeRefund"] != null) this.BeigabeRefund = decimal.Parse(couponNode.Attributes["BeigabeRefund"].Value);
         if (couponNode.Attributes["BeigabeBezeichnung"] != null) this.BeigabeBezeichnung = couponNode.Attributes["BeigabeBezeichnung"].Value;
         if (couponNode.Attributes["BeigabeAVP"] != null) this.BeigabeAVP = decimal.Parse(couponNode.Attributes["BeigabeAVP"].Value);

         this.BonusPZN = couponNode.Attributes["BonusPZN"].Value;
         if (couponNode.Attributes["BonusPreis"] != null) this.BonusPreis = decimal.Parse(couponNode.Attributes["BonusPreis"].Value);
         if (couponNode.Attributes["BonusWert"] != null) this.BonusWert = decimal.Parse(couponNode.Attributes["BonusWert"].Value);
         if (couponNode.Attributes["BonusRefund"] != null) this.BonusRefund = decimal.Parse(couponNode.Attributes["BonusRefund"].Value);
         if (couponNode.Attributes["BonusBezeichnung"] != null) this.BonusBezeichnung = couponNode.Attributes["BonusBezeichnung"].Value;
         if (couponNode.Attributes["BonusAVP"] != null) this.BonusAVP = decimal.Parse(couponNode.Attributes["BonusAVP"].Value);

         // Aktion is optional in XML; when absent, Aktion_GUID stays as it was, which is null on a
         // new instance.
         if (couponNode.Attributes["Aktion"] != null) this.Aktion_GUID = couponNode.Attributes["Aktion"].Value;
         this.Initiator_GUID = couponNode.Attributes["Initiator"].Value;
         this.Abwickler_GUID = couponNode.Attributes["Abwickler"].Value;

         this.Von = DatendienstManager.ToDateTime(couponNode.Attributes["Von"].Value);
         this.Bis = DatendienstManager.ToDateTime(couponNode.Attributes["Bis"].Value);
         if (couponNode.Attributes["BisKulanz"] != null)
            this.BisKulanz = DatendienstManager.ToDateTime(couponNode.Attributes["BisKulanz"].Value);
         // BisAbrechnung is read only when present, although ToXML always writes it; when absent,
         // the earlier value stays, which is DateTime.MinValue on a new instance.
         if(couponNode.Attributes["BisAbrechnung"] != null)
            this.BisAbrechnung = DatendienstManager.ToDateTime(couponNode.Attributes["BisAbrechnung"].Value);
         this.MWSt = DatendienstManager.ToDecimal(couponNode.Attributes["MWSt"].Value);
         this.Produktausloesung = DatendienstManager.ToBool(couponNode.Attributes["Produktausloesung"].Value);
         this.IstDeaktiviertDD = DatendienstManager.ToBool(couponNode.Attributes["IstDeaktiviertDD"].Value);
         this.ExportStatus = DatendienstManager.ToInt32(couponNode.Attributes["ExportStatus"].Value);
         this.ExportZaehler = DatendienstManager.ToInt32(couponNode.Attributes["ExportZaehler"].Value);

         {
            // Child lists are replaced, not merged, so repeated calls on one instance do not
            // accumulate children.
            CouponInhalt_Liste = new List<DDCouponInhalt>();
            // Only direct child elements named "CouponInhalt" are taken; text, comments and other
            // elements are skipped.
            foreach (XmlNode CouponInhaltNode in couponNode.ChildNodes.OfType<XmlNode>().Where(n => n.Name == "CouponInhalt").ToList())
            {
               DDCouponInhalt ddci = new DDCouponInhalt();
               ddci.FromXML(CouponInhaltNode, this);
               CouponInhalt_Liste.Add(ddci);
               ResortStaerkenAndStueck();
            }
         }
         {
            Couponcode_Liste = new List<DDCouponCode>();
            foreach (XmlNode CouponCodeNode in couponNode.ChildNodes.OfType<XmlNode>().Where(n => n.Name == "CouponCode").ToList())
            {
               DDCouponCode ddcc = new DDCouponCode();
               // Codes receive DDVersion so their reader can depend on the format version;
               // contents are read without it.
               ddcc.FromXML(CouponCodeNode, this, DDVersion);
               Couponcode_Liste.Add(ddcc);
            }
         }
      }

      public void ResortStaerkenAndStueck()
      { }

      public string UI_Details_Deleted { get; set; }
      public string UI_Details_2 { get; set; }
      public DDCoupon SyncPartner { get; set; }

      /// <summary>
      /// Accumulates a change text in rv by passing a label, the new value and the old value to
      /// Utils.GetChanges for each field. smOld is dereferenced without a check, so it must not be
      /// null. Child lists, ExportStatus and ExportZaehler are not compared here.
      /// </summary>
      public string GetChanges(DDCoupon smOld)
      {
         string rv = "";

         Utils.GetChanges("Bezeichnung", this.Bezeichnung, smOld.Bezeichnung, ref rv);
         Utils.GetChanges("DatendienstGuid", this.DatendienstGuid, smOld.DatendienstGuid, ref rv);
         Utils.GetChanges("PZN", this.PZN, smOld.PZN, ref rv);
         Utils.GetChanges("Bezeichnung", this.Bezeichnung, smOld.Bezeichnung, ref rv);
         Utils.GetChanges("Bemerkung", this.Bemerkung, smOld.Bemerkung, ref rv);
         Utils.GetChanges("Beschreibung", this.Beschreibung, smOld.Beschreibung, ref rv);
         Utils.GetChanges("Mindestabgabe", this.Mindestabgabe, smOld.Mindestabgabe, ref rv);
         Utils.GetChanges("Preisreduktion", this.Preisreduktion, smOld.Preisreduktion, ref rv);
         Utils.GetChanges("CouponRefund", this.CouponRefund, smOld.CouponRefund, ref rv);
         Utils.GetChanges("ArtikelBezeichnung", this.ArtikelBezeichnung, smOld.ArtikelBezeichnung, ref rv);
         Utils.GetChanges("ArtikelAVP", this.ArtikelAVP, smOld.ArtikelAVP, ref rv);
         Utils.GetChanges("BeigabePZN", this.BeigabePZN, smOld.BeigabePZN, ref rv);
         Utils.GetChanges("BeigabeWert", this.BeigabeWert, smOld.BeigabeWert, ref rv);
         Utils.GetChanges("BeigabeRefund", this.BeigabeRefund, smOld.BeigabeRefund, ref rv);
         Utils.GetChanges("BeigabeBezeichnung", this.BeigabeBezeichnung, smOld.BeigabeBezeichnung, ref rv);
         Utils.GetChanges("BeigabeAVP", this.BeigabeAVP, smOld.BeigabeAVP, ref rv);
         Utils.GetChanges("BonusPZN", this.BonusPZN, smOld.BonusPZN, ref rv);
         Utils.GetChanges("BonusPreis", this.BonusPreis, smOld.BonusPreis, ref rv);
         Utils.GetChanges("BonusWert", this.BonusWert, smOld.BonusWert, ref rv);
         Utils.GetChanges("BonusRefund", this.BonusRefund, smOld.BonusRefund, ref rv);
         Utils.GetChanges("BonusBezeichnung", this.BonusBezeichnung, smOld.BonusBezeichnung, ref rv);
         Utils.GetChanges("BonusAVP", this.BonusAVP, smOld.BonusAVP, ref rv);
         Utils.GetChanges("Aktion_GUID", this.Aktion_GUID, smOld.Aktion_GUID, ref rv);
         Utils.GetChanges("Initiator_GUID", this.Initiator_GUID, smOld.Initiator_GUID, ref rv);
         Utils.GetChanges("Abwickler_GUID", this.Abwickler_GUID, smOld.Abwickler_GUID, ref rv);
         Utils.GetChanges("Von", this.Von, smOld.Von, ref rv);
         Utils.GetChanges("Bis", this.Bis, smOld.Bis, ref rv);
         Utils.GetChanges("BisKulanz", this.BisKulanz, smOld.BisKulanz, ref rv);
         Utils.GetChanges("BisAbrechnung", this.BisAbrechnung, smOld.BisAbrechnung, ref rv);
         Utils.GetChanges("MWSt", this.MWSt, smOld.MWSt, ref rv);
         Utils.GetChanges("Produktausloesung", this.Produktausloesung, smOld.Produktausloesung, ref rv);
         // IstDeaktiviertDD is reported under the label "Deaktiviert" rather than its property
         // name.
         Utils.GetChanges("Deaktiviert", this.IstDeaktiviertDD, smOld.IstDeaktiviertDD, ref rv);
         
         return rv;
      }
    }
}
