/*
 * Maps one contact person of a company between its database entity, an XML element and this
 * in-memory form, keeping a reference to the owning DDUnternehmen. DDUnternehmen drives it: it
 * creates one instance per contact in FromEntity and FromXML, calls ToXML for each child element,
 * and calls ToEntity for each matched or new entity. The braced DatendienstGuid is what pairs an
 * entity with its object.
 */
using System;
using System.Xml;
using DAL;

namespace BLL
{
    public class DDUnternehmenAP : DDBase
    {

        public string Ansprechpartner { get; set; }
        public string Telefon { get; set; }
        public string Mail { get; set; }
        public DDUnternehmen UnternehmenRef { get; set; }
        /// <summary>
        /// Display label is the contact name alone.
        /// </summary>
        public string UI_Bezeichnung { get { return Ansprechpartner; } }


        #region ToXML

        public XmlElement ToXML(XmlDocument xmlDoc)
        {
            XmlElement e_UnternehmenAP = xmlDoc.CreateElement("UnternehmenAP");
            e_UnternehmenAP.SetAttribute("Ansprechpartner", Ansprechpartner);
            e_UnternehmenAP.SetAttribute("Telefon", Telefon);
            e_UnternehmenAP.SetAttribute("Mail", Mail);
            e_UnternehmenAP.SetAttribute("DatendienstGuid", DatendienstGuid ?? "");

            return e_UnternehmenAP;
        }

        public string ToXML()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(ToXML(xmlDoc));
            return xmlDoc.OuterXml;
        }

        #endregion

        #region FromEntity

        public void FromEntity(UnternehmenAP ss, DDUnternehmen sm)
        {
            UnternehmenRef = sm;
            Ansprechpartner = ss.Ansprechpartner;
            Telefon = ss.Telefon;
            Mail = ss.Mail;

            if (ss.DatendienstGuid.HasValue)
            {
                // Braced "B" format, which DDUnternehmen.ToEntity compares against entity GUID
                // strings wrapped in braces.
                DatendienstGuid = ss.DatendienstGuid.Value.ToString("B");
            }
            else
            {
                DatendienstGuid = null;
            }
            EF_Id = ss.UnternehmenAPNr;
            // Reads sm.EF_Id, which DDUnternehmen.FromEntity assigns before it builds its
            // contacts.
            EF_Id_Unternehmen = sm.EF_Id;

        }

        #endregion

        #region ToEntity

        /// <summary>
        /// Copies the fields onto the entity and links it to the company entity.
        /// </summary>
        public void ToEntity(UnternehmenAP ss, Unternehmen sm, bool bUpdateOnly)
        {
            ss.Ansprechpartner = Ansprechpartner;
            ss.Telefon = Telefon;
            ss.Mail = Mail;

            // With no GUID the entity keeps its existing value; a non-null value must be a valid
            // GUID string, or the constructor throws.
            if (DatendienstGuid != null)
            {
                ss.DatendienstGuid = new Guid(DatendienstGuid);
            }

            ss.Unternehmen = sm;
            Entity = ss;

        }

        #endregion

        #region FromXML

        public void FromXML(XmlNode stNode, DDUnternehmen sm)
        {
            UnternehmenRef = sm;
            Ansprechpartner = stNode.Attributes["Ansprechpartner"].Value;
            Telefon = stNode.Attributes["Telefon"].Value;
            Mail = stNode.Attributes["Mail"].Value;
            // An empty attribute stands for an absent GUID and is read back as null, matching
            // the null check in ToEntity.
            string strGuid = stNode.Attributes["DatendienstGuid"].Value;
            DatendienstGuid = String.IsNullOrEmpty(strGuid) ? null : strGuid;
        }

        #endregion

        #region EqualsTo

        /// <summary>
        /// Same record when the braced GUID strings match; null other gives false.
        /// </summary>
        public bool EqualsToById(DDUnternehmenAP other)
        {
            if (other == null) return false;
            return other.DatendienstGuid == DatendienstGuid;
        }

        /// <summary>
        /// Compares the three content fields only, ignoring GUID and ids; other must not be null.
        /// </summary>
        public bool EqualsTo(DDUnternehmenAP other)
        {
            return
                this.Ansprechpartner == other.Ansprechpartner &&
                this.Telefon == other.Telefon &&
                this.Mail == other.Mail;
        }

        #endregion


        public DDUnternehmenAP SyncPartner { get; set; }
        /// <summary>
        /// Returns "" when no field changed. Otherwise the contact name heads the text and every
        /// following line is indented by one space, e.g. "Name:\r\n " followed by the change lines.
        /// </summary>
        public string GetChanges(DDUnternehmenAP sOrig)
        {
            String strChanges = "";
            Utils.GetChanges("Ansprechpartner", Ansprechpartner, sOrig.Ansprechpartner, ref strChanges);
            Utils.GetChanges("Telefon", Telefon, sOrig.Telefon, ref strChanges);
            Utils.GetChanges("Mail", Mail, sOrig.Mail, ref strChanges);
            if (String.IsNullOrWhiteSpace(strChanges)) return "";
            return UI_Bezeichnung + ":\r\n " + strChanges.Replace("\r\n", "\r\n ");
        }


        /// <summary>
        /// Database key of the owning company, copied in FromEntity.
        /// </summary>
        public int EF_Id_Unternehmen { get; set; }
    }
}
