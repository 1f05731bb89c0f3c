namespace WebDAL.SAPDeliveryOverview {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void DeliveryOverview_OCompletedEventHandler(object sender, DeliveryOverview_OCompletedEventArgs e);
}

namespace WebDAL.SAPDeliveryOverview {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DeliveryOverview_OBinding", Namespace="urn:sap:deliveryoverview")]
    public partial class DeliveryOverview_OService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback DeliveryOverview_OOperationCompleted;
        
        /// <remarks/>
        public DeliveryOverview_OService() {
            this.Url = global::WebDAL.Properties.Settings.Default.WebDAL_SAPDeliveryOverview_DeliveryOverview_OService;
        }
        
        /// <remarks/>
        public event DeliveryOverview_OCompletedEventHandler DeliveryOverview_OCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sap.com/xi/WebService/soap1.1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("DeliveryOverviewResponse", Namespace="urn:sap:deliveryoverview")]
        public DeliveryOverviewResponse DeliveryOverview_O([System.Xml.Serialization.XmlElementAttribute(Namespace="urn:sap:deliveryoverview")] DeliveryOverviewRequest DeliveryOverviewRequest) {
            object[] results = this.Invoke("DeliveryOverview_O", new object[] {
                        DeliveryOverviewRequest});
            return ((DeliveryOverviewResponse)(results[0]));
        }
        
        /// <remarks/>
        public void DeliveryOverview_OAsync(DeliveryOverviewRequest DeliveryOverviewRequest) {
            this.DeliveryOverview_OAsync(DeliveryOverviewRequest, null);
        }
        
        /// <remarks/>
        public void DeliveryOverview_OAsync(DeliveryOverviewRequest DeliveryOverviewRequest, object userState) {
            if ((this.DeliveryOverview_OOperationCompleted == null)) {
                this.DeliveryOverview_OOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeliveryOverview_OOperationCompleted);
            }
            this.InvokeAsync("DeliveryOverview_O", new object[] {
                        DeliveryOverviewRequest}, this.DeliveryOverview_OOperationCompleted, userState);
        }
        
        private void OnDeliveryOverview_OOperationCompleted(object arg) {
            if ((this.DeliveryOverview_OCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeliveryOverview_OCompleted(this, new DeliveryOverview_OCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:sap:deliveryoverview")]
    public partial class DeliveryOverviewRequest {
        
        /// <remarks/>
        public string CustomerId { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime DateFrom { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime DateTo { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:sap:deliveryoverview")]
    public partial class DeliveryOverviewResponse {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Delivery")]
        public Delivery[] Deliveries { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:sap:deliveryoverview")]
    public partial class Delivery {
        
        /// <remarks/>
        public string DeliveryNumber { get; set; }
        
        /// <remarks/>
        public string WarehouseJobNumber { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime DeliveryDate { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DeliveryOverview_OCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal DeliveryOverview_OCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DeliveryOverviewResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((DeliveryOverviewResponse)(this.results[0]));
            }
        }
    }
}
