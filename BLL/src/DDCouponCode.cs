/*
 * Maps one coupon code between a database entity, an XML element and this in-memory form, and
 * compares two such forms for synchronization. FromEntity or FromXML fills the object, and
 * ToEntity writes it back onto an entity and stores that entity in Entity. ToXML serializes it,
 * and GetChanges builds a readable list of differences against an older copy.
 */
using System.Xml;

namespace BLL
{
    public class DDCouponCode : DDBase
    {

        public string Code { get; set; }
        public string Bemerkung { get; set; }
        public string CodeTyp { get; set; }
        public DDCoupon CouponRef { get; set; }
        /// <summary>
        /// Display label, e.g. Bemerkung "Sommer" and Code "X1" give "Sommer (X1)".
        /// </summary>
        public string UI_Bezeichnung { get { return Bemerkung + " (" + Code + ")"; } }

        #region ToXML

        public XmlElement ToXML(XmlDocument xmlDoc)
        {
            XmlElement e_CouponCode = xmlDoc.CreateElement("CouponCode");

            e_CouponCode.SetAttribute("Code", Code);
            e_CouponCode.SetAttribute("Bemerkung", Bemerkung);
            e_CouponCode.SetAttribute("CodeTyp", CodeTyp);
            // A null GUID is written as an empty attribute, which ToEntity later skips when the
            // value comes back through FromXML.
            e_CouponCode.SetAttribute("DatendienstGuid", DatendienstGuid ?? "");


            return e_CouponCode;
        }

        public string ToXML()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The element becomes the document root, so OuterXml returns just this one element.
            xmlDoc.AppendChild(ToXML(xmlDoc));
            return xmlDoc.OuterXml;
        }

        #endregion

        #region FromEntity

        public void FromEntity(DAL.CouponCode cc, DDCoupon coup)
        {
            CouponRef = coup;
            Code = cc.Code;
            CodeTyp = cc.CodeTyp;
            Bemerkung = cc.Bemerkung;

            if (cc.DatendienstGuid.HasValue)
            {
                // Format "B" gives the braced GUID text that EqualsToById compares.
                DatendienstGuid = cc.DatendienstGuid.Value.ToString("B");
            }
            else
            {
                DatendienstGuid = null;
            }
            EF_Id = cc.CouponCodeNr;
            // coup must not be null, and its EF_Id should already be set for the parent key to be
            // right.
            EF_Id_CouponNr = coup.EF_Id;
        }

        #endregion

        #region ToEntity

        /// <summary>
        /// Copies the fields onto the given entity and links it to the coupon entity; when this
        /// object has no GUID, the entity keeps the GUID it already had.
        /// </summary>
        public void ToEntity(DAL.CouponCode ss, DAL.Coupon sm, bool bUpdateOnly)
        {
         
            ss.Bemerkung = Bemerkung;
            ss.Code = Code;
            ss.CodeTyp = CodeTyp;

            if (!string.IsNullOrEmpty(DatendienstGuid))
            {
                // Guid.Parse throws on an empty string, so an empty DatendienstGuid read from XML
                // is skipped here.
                ss.DatendienstGuid = System.Guid.Parse(DatendienstGuid);
            }

            ss.Coupon = sm;
            
            // Stores the written entity in the Entity field inherited from DDBase.
            Entity = ss;

        }

        #endregion

        #region FromXML

        /// <summary>
        /// iDDVersion gates attributes that older data lacks: below 102 there is no CodeTyp
        /// attribute, so CodeTyp becomes empty. Every other attribute read here must be present,
        /// since .Value on a missing one throws.
        /// </summary>
        public void FromXML(XmlNode stNode, DDCoupon sm, int iDDVersion)
        {
            CouponRef = sm;
            Code = stNode.Attributes["Code"].Value;

            if (iDDVersion >= 102)
            {
                CodeTyp = stNode.Attributes["CodeTyp"].Value;
            }
            else
            {
                CodeTyp = "";
            }
            Bemerkung = stNode.Attributes["Bemerkung"].Value;
            DatendienstGuid = stNode.Attributes["DatendienstGuid"].Value;
            // An empty Code is turned into null, so it compares equal to a null Code in EqualsTo
            // and EqualsToByCode.
            if (Code == "")
            {
                Code = null;
            }

        }

        #endregion

        #region EqualsTo

        /// <summary>
        /// Matches on Code alone; unlike EqualsToById, other must not be null.
        /// </summary>
        public bool EqualsToByCode(DDCouponCode other)
        {
                return
                    this.Code == other.Code;
        }
        public bool EqualsToById(DDCouponCode other)
        {
            if (other == null) return false;
            return other.DatendienstGuid == DatendienstGuid;
        }

        /// <summary>
        /// Compares the content fields only, ignoring GUID and ids; other must not be null.
        /// </summary>
        public bool EqualsTo(DDCouponCode other)
        {
            return
                this.Code == other.Code &&
                this.Bemerkung == other.Bemerkung &&
                this.CodeTyp == other.CodeTyp;
        }

        #endregion

        public DDCouponCode SyncPartner { get; set; }
        /// <summary>
        /// Each field goes to Utils.GetChanges, which adds to strChanges by reference. A blank
        /// result yields "". Otherwise the label heads the text and every line break is followed by
        /// one space, so the field lines appear indented under it.
        /// </summary>
        public string GetChanges(DDCouponCode sOrig)
        {
            string strChanges = "";
            Utils.GetChanges("Code", Code, sOrig.Code, ref strChanges);
            Utils.GetChanges("CodeTyp", CodeTyp, sOrig.CodeTyp, ref strChanges);
            Utils.GetChanges("Bemerkung", Bemerkung, sOrig.Bemerkung, ref strChanges);
            if (string.IsNullOrWhiteSpace(strChanges)) return "";
            return UI_Bezeichnung + ":\r\n " + strChanges.Replace("\r\n", "\r\n ");
        }


        /// <summary>
        /// Database key of the parent coupon, copied from coup in FromEntity.
        /// </summary>
        public int EF_Id_CouponNr { get; set; }
    }
}
