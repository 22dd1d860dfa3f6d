namespace DynamicVisualAcuity.Core.DataModels {
    public class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        public Settings() {
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int GyroAxis {
            get {
                return ((int)(this["GyroAxis"]));
            }
            set {
                this["GyroAxis"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TriggerValueMode {
            get {
                return ((int)(this["TriggerValueMode"]));
            }
            set {
                this["TriggerValueMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("360.0")]
        public double AngularVelocityThreshold {
            get {
                return ((double)(this["AngularVelocityThreshold"]));
            }
            set {
                this["AngularVelocityThreshold"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9000.0")]
        public double AngularAccelerationThreshold {
            get {
                return ((double)(this["AngularAccelerationThreshold"]));
            }
            set {
                this["AngularAccelerationThreshold"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        public bool RandomDelayTime {
            get {
                return ((bool)(this["RandomDelayTime"]));
            }
            set {
                this["RandomDelayTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int RandomDelayTimeMinimum {
            get {
                return ((int)(this["RandomDelayTimeMinimum"]));
            }
            set {
                this["RandomDelayTimeMinimum"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int RandomDelayTimeMaximum {
            get {
                return ((int)(this["RandomDelayTimeMaximum"]));
            }
            set {
                this["RandomDelayTimeMaximum"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DelayTime {
            get {
                return ((int)(this["DelayTime"]));
            }
            set {
                this["DelayTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int IntervalTime {
            get {
                return ((int)(this["IntervalTime"]));
            }
            set {
                this["IntervalTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400.0")]
        public double LandoltRingSize {
            get {
                return ((double)(this["LandoltRingSize"]));
            }
            set {
                this["LandoltRingSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.2")]
        public double LandoltRingThickness {
            get {
                return ((double)(this["LandoltRingThickness"]));
            }
            set {
                this["LandoltRingThickness"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.2")]
        public double LandoltRingGapSize {
            get {
                return ((double)(this["LandoltRingGapSize"]));
            }
            set {
                this["LandoltRingGapSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LandoltRingColorRed {
            get {
                return ((int)(this["LandoltRingColorRed"]));
            }
            set {
                this["LandoltRingColorRed"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LandoltRingColorGreen {
            get {
                return ((int)(this["LandoltRingColorGreen"]));
            }
            set {
                this["LandoltRingColorGreen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LandoltRingColorBlue {
            get {
                return ((int)(this["LandoltRingColorBlue"]));
            }
            set {
                this["LandoltRingColorBlue"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public int BackgroundColorRed {
            get {
                return ((int)(this["BackgroundColorRed"]));
            }
            set {
                this["BackgroundColorRed"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public int BackgroundColorGreen {
            get {
                return ((int)(this["BackgroundColorGreen"]));
            }
            set {
                this["BackgroundColorGreen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public int BackgroundColorBlue {
            get {
                return ((int)(this["BackgroundColorBlue"]));
            }
            set {
                this["BackgroundColorBlue"] = value;
            }
        }
    }
}
