using System.Configuration;

namespace Registrierkassa.Properties
{
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("ZertifikatdienstSecureCard")]
        public string Zertifikatdienst
        {
            get { return ((string)(this["Zertifikatdienst"])); }
            set { this["Zertifikatdienst"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("1x")]
        public string QRSize
        {
            get { return ((string)(this["QRSize"])); }
            set { this["QRSize"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("server=localhost;user id=root;password=YOUR_PASSWORD;persistsecurityinfo=True;")]
        public string RegKassaConnectionString
        {
            get { return ((string)(this["RegKassaConnectionString"])); }
            set { this["RegKassaConnectionString"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("mysqldump.exe")]
        public string SichernExe
        {
            get { return ((string)(this["SichernExe"])); }
            set { this["SichernExe"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("--user=root --password=YOUR_PASSWORD kassa")]
        public string SichernOptionen
        {
            get { return ((string)(this["SichernOptionen"])); }
            set { this["SichernOptionen"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool ZertifikatdienstServerAutoStart
        {
            get { return ((bool)(this["ZertifikatdienstServerAutoStart"])); }
            set { this["ZertifikatdienstServerAutoStart"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("https://hs-abnahme.a-trust.at/RegistrierkasseMobile/v1/<BENUTZER>/Sign")]
        public string ZertifikatAnbieterUrl
        {
            get { return ((string)(this["ZertifikatAnbieterUrl"])); }
            set { this["ZertifikatAnbieterUrl"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("localhost")]
        public string ZertifikatdienstServerName
        {
            get { return ((string)(this["ZertifikatdienstServerName"])); }
            set { this["ZertifikatdienstServerName"] = value; }
        }
    }
}
