namespace GalneLix.Code.Properties
{
    using System.Configuration;

    /// <summary>
    /// The library's settings. DataUltimaCarga is user-scoped, so Save() keeps it between runs; UrlApi, the
    /// biometrics API's address, is application-scoped and comes from the host program's configuration.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        #region Configuracoes

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DataUltimaCarga
        {
            get => (string)this["DataUltimaCarga"];
            set => this["DataUltimaCarga"] = value;
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://api.biometria.example")]
        public string UrlApi => (string)this["UrlApi"];

        #endregion
    }
}
