namespace LANLETRA.PerformanceMonitor.Common.Configuration {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Configuration;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.lanletra.com/performancemonitor/devices")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.lanletra.com/performancemonitor/devices", IsNullable=false)]
    public class DevicesSection {
        public const string SectionName = "DevicesSection";
        private static DevicesSection _instance;
        
        private GPU[] gPUsField;
        
        private DualGraphicsConfiguration[] dualGraphicsConfigurationsField;
        
        private string infoUriField;
        
        private string infoTextField;
        
        private bool showDebugField;
        
        private bool showDebugFieldSpecified;

        public static DevicesSection Instance {
            get {
                if(_instance == null) {
                    _instance = ConfigurationManager.GetSection(SectionName) as DevicesSection;
                }
                return _instance;
            }
        }
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public GPU[] GPUs {
            get {
                return this.gPUsField;
            }
            set {
                this.gPUsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public DualGraphicsConfiguration[] DualGraphicsConfigurations {
            get {
                return this.dualGraphicsConfigurationsField;
            }
            set {
                this.dualGraphicsConfigurationsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InfoUri {
            get {
                return this.infoUriField;
            }
            set {
                this.infoUriField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InfoText {
            get {
                return this.infoTextField;
            }
            set {
                this.infoTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ShowDebug {
            get {
                return this.showDebugField;
            }
            set {
                this.showDebugField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowDebugSpecified {
            get {
                return this.showDebugFieldSpecified;
            }
            set {
                this.showDebugFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.lanletra.com/performancemonitor/devices")]
    public class GPU {
        
        private string radeonHDModelField;
        
        private string deviceIdField;
        
        private string frameBufferTypeField;
        
        private double minMainMemoryClockField;
        
        private bool minMainMemoryClockFieldSpecified;
        
        private double maxMainMemoryClockField;
        
        private bool maxMainMemoryClockFieldSpecified;
        
        private double minGraphicsEngineField;
        
        private bool minGraphicsEngineFieldSpecified;
        
        private double maxGraphicsEngineField;
        
        private bool maxGraphicsEngineFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RadeonHDModel {
            get {
                return this.radeonHDModelField;
            }
            set {
                this.radeonHDModelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DeviceId {
            get {
                return this.deviceIdField;
            }
            set {
                this.deviceIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FrameBufferType {
            get {
                return this.frameBufferTypeField;
            }
            set {
                this.frameBufferTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MinMainMemoryClock {
            get {
                return this.minMainMemoryClockField;
            }
            set {
                this.minMainMemoryClockField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinMainMemoryClockSpecified {
            get {
                return this.minMainMemoryClockFieldSpecified;
            }
            set {
                this.minMainMemoryClockFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MaxMainMemoryClock {
            get {
                return this.maxMainMemoryClockField;
            }
            set {
                this.maxMainMemoryClockField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxMainMemoryClockSpecified {
            get {
                return this.maxMainMemoryClockFieldSpecified;
            }
            set {
                this.maxMainMemoryClockFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MinGraphicsEngine {
            get {
                return this.minGraphicsEngineField;
            }
            set {
                this.minGraphicsEngineField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinGraphicsEngineSpecified {
            get {
                return this.minGraphicsEngineFieldSpecified;
            }
            set {
                this.minGraphicsEngineFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MaxGraphicsEngine {
            get {
                return this.maxGraphicsEngineField;
            }
            set {
                this.maxGraphicsEngineField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxGraphicsEngineSpecified {
            get {
                return this.maxGraphicsEngineFieldSpecified;
            }
            set {
                this.maxGraphicsEngineFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.lanletra.com/performancemonitor/devices")]
    public class DualGraphicsConfiguration {
        
        private string displayNameField;
        
        private string aPURadeonHDModelField;
        
        private string discreteGPURadeonHDModelField;
        
        private bool enabledForSingleDIMMField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string APURadeonHDModel {
            get {
                return this.aPURadeonHDModelField;
            }
            set {
                this.aPURadeonHDModelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DiscreteGPURadeonHDModel {
            get {
                return this.discreteGPURadeonHDModelField;
            }
            set {
                this.discreteGPURadeonHDModelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnabledForSingleDIMM {
            get {
                return this.enabledForSingleDIMMField;
            }
            set {
                this.enabledForSingleDIMMField = value;
            }
        }
    }
}
