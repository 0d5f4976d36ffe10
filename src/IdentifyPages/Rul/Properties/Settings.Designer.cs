namespace IdentifyPages.Rul.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(",")]
        public char Adv_BC_DelimMappings {
            get {
                return ((char)(this["Adv_BC_DelimMappings"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("=")]
        public char Adv_BC_DelimBarcodes {
            get {
                return ((char)(this["Adv_BC_DelimBarcodes"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Adv_BC_CaseSensitive {
            get {
                return ((bool)(this["Adv_BC_CaseSensitive"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("B")]
        public string Adv_DCOMap_Batch_Open {
            get {
                return ((string)(this["Adv_DCOMap_Batch_Open"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("B")]
        public string Adv_DCOMap_Batch_Close {
            get {
                return ((string)(this["Adv_DCOMap_Batch_Close"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("P=Other")]
        public string Adv_DCOMap_Page_Open {
            get {
                return ((string)(this["Adv_DCOMap_Page_Open"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Adv_FP_BlackFingerprints {
            get {
                return ((bool)(this["Adv_FP_BlackFingerprints"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6")]
        public int Adv_FP_MaxOffset {
            get {
                return ((int)(this["Adv_FP_MaxOffset"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int Adv_FP_SvcUploadFailureThreshold {
            get {
                return ((int)(this["Adv_FP_SvcUploadFailureThreshold"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Adv_Recog_OCRS_ContinueOnFailureRetry {
            get {
                return ((bool)(this["Adv_Recog_OCRS_ContinueOnFailureRetry"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("185")]
        public int Adv_Recog_OCRS_Timeout_DCOProcessor1 {
            get {
                return ((int)(this["Adv_Recog_OCRS_Timeout_DCOProcessor1"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("185")]
        public int Adv_Recog_OCRS_Timeout_DCOProcessor2 {
            get {
                return ((int)(this["Adv_Recog_OCRS_Timeout_DCOProcessor2"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("180")]
        public int Adv_Recog_OCRS_Timeout_Engine1 {
            get {
                return ((int)(this["Adv_Recog_OCRS_Timeout_Engine1"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("180")]
        public int Adv_Recog_OCRS_Timeout_Engine2 {
            get {
                return ((int)(this["Adv_Recog_OCRS_Timeout_Engine2"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Adv_ScanSrc_SkipJobs {
            get {
                return ((string)(this["Adv_ScanSrc_SkipJobs"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ScanSrcPath")]
        public string Adv_ScanSrc_VarName {
            get {
                return ((string)(this["Adv_ScanSrc_VarName"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Adv_UI_ExpandMulti {
            get {
                return ((bool)(this["Adv_UI_ExpandMulti"]));
            }
        }
    }
}
