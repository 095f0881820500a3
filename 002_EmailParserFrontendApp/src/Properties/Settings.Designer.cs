namespace EmailParserFrontendApp.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.2.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowLocationX {
            get {
                return ((double)(this[A.R.jr(14262)]));
            }
            set {
                this[A.R.jr(14262)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowSizeW {
            get {
                return ((double)(this[A.R.jr(14301)]));
            }
            set {
                this[A.R.jr(14301)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowSplitterPosition {
            get {
                return ((double)(this[A.R.jr(14332)]));
            }
            set {
                this[A.R.jr(14332)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowLocationY {
            get {
                return ((double)(this[A.R.jr(14385)]));
            }
            set {
                this[A.R.jr(14385)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowSizeH {
            get {
                return ((double)(this[A.R.jr(14424)]));
            }
            set {
                this[A.R.jr(14424)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MainWindowIsMaximized {
            get {
                return ((bool)(this[A.R.jr(14455)]));
            }
            set {
                this[A.R.jr(14455)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RunMode {
            get {
                return ((int)(this[A.R.jr(14498)]));
            }
            set {
                this[A.R.jr(14498)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsUIDebugModeEnabled {
            get {
                return ((bool)(this[A.R.jr(14513)]));
            }
            set {
                this[A.R.jr(14513)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UserAlreadyClosedTheEpWebTip {
            get {
                return ((bool)(this[A.R.jr(14554)]));
            }
            set {
                this[A.R.jr(14554)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SourceSplitterPosition {
            get {
                return ((double)(this[A.R.jr(14611)]));
            }
            set {
                this[A.R.jr(14611)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EPWebTipAlreadyClosed {
            get {
                return ((bool)(this[A.R.jr(14656)]));
            }
            set {
                this[A.R.jr(14656)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int[] CollapsedItemIds {
            get {
                return ((int[])(this[A.R.jr(14699)]));
            }
            set {
                this[A.R.jr(14699)] = value;
            }
        }
    }
}
