namespace WebDAL.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://203.0.113.10:8024/query/deliverylist")]
        public string WebDAL_GetAlphascheinListe_ZHCG_SY_GET_DELY_LIST {
            get {
                return ((string)(this["WebDAL_GetAlphascheinListe_ZHCG_SY_GET_DELY_LIST"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://203.0.113.10:8024/query/delivery")]
        public string WebDAL_GetAlphascheinDetail_ZHCG_SY_GET_DELY {
            get {
                return ((string)(this["WebDAL_GetAlphascheinDetail_ZHCG_SY_GET_DELY"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://service.example/test/info/global/query/deliverylist")]
        public string WebDAL_SAPDeliveryOverview_DeliveryOverview_OService {
            get {
                return ((string)(this["WebDAL_SAPDeliveryOverview_DeliveryOverview_OService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://service.example/test/info/global/upload/coupon")]
        public string WebDAL_SAPCoupon_CouponSettlement_OService {
            get {
                return ((string)(this["WebDAL_SAPCoupon_CouponSettlement_OService"]));
            }
        }
    }
}
