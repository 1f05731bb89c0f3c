/*
 * Represents one content item of a coupon: a PZN, a Bezeichnung and an optional AVP, linked to its
 * owning DDCoupon through CouponRef. It converts the item to and from a DAL.CouponInhalt entity
 * and to and from a CouponInhalt XML element. Three comparers test for equality by PZN, by
 * DatendienstGuid, or by PZN together with Bezeichnung. GetChanges builds readable change text
 * against an older copy.
 */
using DAL;
using System;
using System.Xml;

namespace BLL
{
    public class TheDummyDDCoupon : DDCoupon
    {
    }

    public class DDCouponInhalt : DDBase
    {
        public string PZN { get; set; }
        public string Bezeichnung { get; set; }
        public decimal? AVP { get; set; }

        public DDCoupon CouponRef { get; set; }

        public string UI_Bezeichnung { get => Bezeichnung; }

        /// <summary>
        /// Builds an element that is not yet attached, so the caller must append it. A null AVP
        /// leaves out the AVP attribute, and a null DatendienstGuid is written as an empty
        /// attribute.
        /// </summary>
        public XmlElement ToXML(XmlDocument xmlDoc)
        {
            var element1 = xmlDoc.CreateElement("CouponInhalt");
            element1.SetAttribute("PZN", this.PZN);
            element1.SetAttribute("Bezeichnung", this.Bezeichnung);
            if (this.AVP != null) element1.SetAttribute("AVP", this.AVP.ToString());
            element1.SetAttribute("DatendienstGuid", this.DatendienstGuid == null ? "" : this.DatendienstGuid);
            return element1;
        }

        /// <summary>
        /// Makes the element the root of a new document and returns its markup as a string.
        /// </summary>
        public string ToXML()
        {
            var doc = new XmlDocument();
            doc.AppendChild(this.ToXML(doc));

            return doc.OuterXml;
        }

        public void FromEntity(DAL.CouponInhalt ss, DDCoupon sm)
        {
            CouponRef = sm;
            this.PZN          = ss.PZN;
            this.Bezeichnung  = ss.Bezeichnung;
            AVP = ss.AVP;

            // The "B" format writes the Guid as 32 hex digits in braces, so after loading from an
            // entity the string always has that form or is null.
            if (ss.DatendienstGuid != null) this.DatendienstGuid = ss.DatendienstGuid.Value.ToString("B"); else this.DatendienstGuid = null;

            this.EF_Id = ss.CouponInhaltNr;
            // Requires sm to have its EF_Id set, because this item stores it as the key of its
            // owning coupon.
            this.EF_Id_CouponNr = sm.EF_Id;
        }

        public void ToEntity(DAL.CouponInhalt ss, DAL.Coupon sm, bool bUpdateOnly)
        {
            ss.Bezeichnung = UI_Bezeichnung;
            ss.PZN = this.PZN;
            ss.AVP = this.AVP;

            // A null or empty DatendienstGuid leaves the entity's existing Guid unchanged; a
            // string that is not a valid Guid makes Guid.Parse throw.
            if (!string.IsNullOrEmpty(this.DatendienstGuid)) ss.DatendienstGuid = Guid.Parse(DatendienstGuid);
            ss.Coupon = sm;
            this.Entity = ss;
        }

        /// <summary>
        /// The PZN, Bezeichnung and DatendienstGuid attributes must be present, or reading .Value
        /// throws; only AVP may be absent. AVP is parsed with the current culture, the same culture
        /// AVP.ToString uses in ToXML.
        /// </summary>
        public void FromXML(XmlNode stNode,DDCoupon sm)
        {
            CouponRef = sm;
            this.PZN = stNode.Attributes["PZN"].Value;
            this.Bezeichnung = stNode.Attributes["Bezeichnung"].Value;
            if (stNode.Attributes["AVP"] != null) AVP = decimal.Parse(stNode.Attributes["AVP"].Value);
            // An empty attribute stays an empty string rather than null, so ToEntity later skips
            // it and keeps the entity's Guid.
            this.DatendienstGuid = stNode.Attributes["DatendienstGuid"].Value;
            // Turns an empty PZN back into null; ToXML writes a null PZN as an empty attribute.
            if (this.PZN == "") PZN = null;
        }

        /// <summary>
        /// Two null PZNs count as equal; a null other throws.
        /// </summary>
        public bool EqualsToByPZN(DDCouponInhalt other)
        {
            return this.PZN == other.PZN;
        }

        public bool EqualsToById(DDCouponInhalt other)
        {
            if (other == null) return false;
            // Two items that both lack a DatendienstGuid also count as equal.
            return other.DatendienstGuid == this.DatendienstGuid;
        }

        /// <summary>
        /// True only when both PZN and Bezeichnung match; AVP and DatendienstGuid are ignored.
        /// </summary>
        public bool EqualsTo(DDCouponInhalt other)
        {
            var a = this;
            var b = other;
            
            bool bRetVal = false;

            if ((a.PZN != b.PZN) || (a.Bezeichnung != b.Bezeichnung))
                 bRetVal = true;

            return !bRetVal;

        }

        public DDCouponInhalt SyncPartner { get; set; }

        public string GetChanges(DDCouponInhalt sOrig)
        {
            string sChanges = "";

            Utils.GetChanges("PZN", this.PZN, sOrig.PZN, ref sChanges);
            Utils.GetChanges("Bezeichnung", this.Bezeichnung, sOrig.Bezeichnung, ref sChanges);
            Utils.GetChanges("AVP", this.AVP, sOrig.AVP, ref sChanges);

            // Returns an empty string when none of the three fields changed.
            if (string.IsNullOrWhiteSpace(sChanges)) return "";
            // Puts the display name on its own line and indents each change line by one space; for
            // example, changes "A\r\nB" for "Salbe" become "Salbe:\r\n A\r\n B".
            return UI_Bezeichnung + ":\r\n " + sChanges.Replace("\r\n", "\r\n ");
        }
        public int EF_Id_CouponNr { get; set; }
    }
}
