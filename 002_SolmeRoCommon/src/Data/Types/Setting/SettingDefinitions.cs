namespace SolmeRo.CommonBL.Services
{
    /// <summary>
    /// Stellt statische Schlüsselwerte für App-Einstellungen (Settings) bereit.
    /// </summary>
    public static class SettingDefinitions
    {
        /// <summary>
        /// Schlüssel für den Loglevel.
        /// </summary>
        public static readonly string LogLevel = "LogLevel";

        /// <summary>
        /// Schlüssel für die Supportmailadresse.
        /// </summary>
        public static readonly string SupportMail = "SupportMail";

        /// <summary>
        /// Schlüssel für die zweite Supportmailadresse.
        /// </summary>
        public static readonly string SupportMail2 = "SupportMail2";

        /// <summary>
        /// Schlüssel für die Vertriebsmailadresse.
        /// </summary>
        public static readonly string VertriebMail = "VertriebMail";

        /// <summary>
        /// Schlüssel für das Darkmode-Flag.
        /// </summary>
        public static readonly string DarkTheme = "DarkTheme";

        /// <summary>
        /// Key für einmaliges ausführen nach dem ersten Neustart nach einer Installation
        /// (z.B. um Daten in den DownloadOrdner zu kopieren, etc.)
        /// </summary>
        public static readonly string FirstStartAfterInstall = "FirstStartAfterInstall";

    }
}
