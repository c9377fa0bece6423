namespace GaldeZa.Bpe.Sefaz.Properties
{
    using System.Configuration;

    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("https://bpe.svrs.rs.gov.br/ws/bpeRecepcaoTM/bpeRecepcaoTM.asmx")]
        public string GaldeZa_Bpe_Sefaz_BPeRecepcaoTM_BPeRecepcaoTM
        {
            get { return (string)this["GaldeZa_Bpe_Sefaz_BPeRecepcaoTM_BPeRecepcaoTM"]; }
        }

        /// <summary>
        /// Empty by default. When set, every service address keeps its path and takes scheme, host
        /// and port from here.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UrlDaSefaz
        {
            get { return (string)this["UrlDaSefaz"]; }
            set { this["UrlDaSefaz"] = value; }
        }
    }
}
