namespace WebDAL.SAPCoupon {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    public delegate void CouponSettlement_OCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
