namespace braratro.Ralbelix.Client.Api.Properties
{
    /// <summary>
    /// Plug-in settings, read from the section braratro.Ralbelix.Client.Api.Properties.Settings of
    /// braratro.Ralbelix.Client.Api.dll.config (or of the host program's own config).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<API_KEY>")]
        public string ApiKey
        {
            get { return ((string)(this["ApiKey"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765")]
        public string RalbelixHost
        {
            get { return ((string)(this["RalbelixHost"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public string Pin
        {
            get { return ((string)(this["Pin"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("e1000000-0000-0000-0000-000000000001")]
        public string MarketingSourcerId
        {
            get { return ((string)(this["MarketingSourcerId"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Москва")]
        public string City
        {
            get { return ((string)(this["City"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int LimitBonusPay
        {
            get { return ((int)(this["LimitBonusPay"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int LimitSendProductsCount
        {
            get { return ((int)(this["LimitSendProductsCount"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int MenuUpdateMinute
        {
            get { return ((int)(this["MenuUpdateMinute"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int OrderCheckMinute
        {
            get { return ((int)(this["OrderCheckMinute"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FullLogging
        {
            get { return ((bool)(this["FullLogging"])); }
        }
    }
}
