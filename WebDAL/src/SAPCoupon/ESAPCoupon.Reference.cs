namespace WebDAL.SAPCoupon {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    public delegate void CouponSettlement_OCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}

namespace WebDAL.SAPCoupon {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CouponSettlement_OBinding", Namespace="urn:sap:couponsettlement")]
    public partial class CouponSettlement_OService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback CouponSettlement_OOperationCompleted;
        
        /// <remarks/>
        public CouponSettlement_OService() {
            this.Url = global::WebDAL.Properties.Settings.Default.WebDAL_SAPCoupon_CouponSettlement_OService;
        }
        
        /// <remarks/>
        public event CouponSettlement_OCompletedEventHandler CouponSettlement_OCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sap.com/xi/WebService/soap1.1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        public void CouponSettlement_O([System.Xml.Serialization.XmlElementAttribute(Namespace="urn:sap:couponsettlement")] CouponSettlementRequest CouponSettlementRequest) {
            this.Invoke("CouponSettlement_O", new object[] {
                        CouponSettlementRequest});
        }
        
        /// <remarks/>
        public void CouponSettlement_OAsync(CouponSettlementRequest CouponSettlementRequest) {
            this.CouponSettlement_OAsync(CouponSettlementRequest, null);
        }
        
        /// <remarks/>
        public void CouponSettlement_OAsync(CouponSettlementRequest CouponSettlementRequest, object userState) {
            if ((this.CouponSettlement_OOperationCompleted == null)) {
                this.CouponSettlement_OOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCouponSettlement_OOperationCompleted);
            }
            this.InvokeAsync("CouponSettlement_O", new object[] {
                        CouponSettlementRequest}, this.CouponSettlement_OOperationCompleted, userState);
        }
        
        private void OnCouponSettlement_OOperationCompleted(object arg) {
            if ((this.CouponSettlement_OCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CouponSettlement_OCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sap.com/xi/WebService/soap1.1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        public void CouponCreditRequest_O([System.Xml.Serialization.XmlElementAttribute(Namespace="urn:sap:couponsettlement")] CouponCreditRequest CouponCreditRequest) {
            this.Invoke("CouponCreditRequest_O", new object[] {
                        CouponCreditRequest});
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1038.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:sap:couponsettlement")]
    public partial class CouponSettlementRequest {
        
        /// <remarks/>
        public string CustomerId { get; set; }
        
        /// <remarks/>
        public string DeliveryNumber { get; set; }
        
        /// <remarks/>
        public string WarehouseJobNumber { get; set; }
        
        /// <remarks/>
        public bool AllPositionsOk { get; set; }
        
        /// <remarks/>
        public System.DateTime ConfirmationDate { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1038.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:sap:couponsettlement")]
    public partial class CouponCreditRequest {
        
        /// <remarks/>
        public string CustomerId { get; set; }
        
        /// <remarks/>
        public string CreditRequestNumber { get; set; }
        
        /// <remarks/>
        public System.DateTime Date { get; set; }
        
        /// <remarks/>
        public decimal Sum { get; set; }
        
        /// <remarks/>
        public string WholesalerId { get; set; }
        
        /// <remarks/>
        public string Campaign { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Position")]
        public CouponCreditRequestPosition[] Positions { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1038.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:sap:couponsettlement")]
    public partial class CouponCreditRequestPosition {
        
        /// <remarks/>
        public int PositionNumber { get; set; }
        
        /// <remarks/>
        public int CouponNumber { get; set; }
        
        /// <remarks/>
        public string PZN { get; set; }
        
        /// <remarks/>
        public decimal Quantity { get; set; }
        
        /// <remarks/>
        public decimal Value { get; set; }
    }
}
