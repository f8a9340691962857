using Standard.Licensing;

namespace SolmeRo.Common.Data.Types
{
    /// <summary>
    /// Parameter zur Erstellung einer Lizenz.
    /// Enthält Details wie Name, E-Mail, Firma, AppName, Lizenztyp, Gültigkeitsdauer, Anzahl und Features.
    /// </summary>
    public class CreateLicenseParameter
    {
        /// <summary>
        /// Name des Lizenznehmers.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// E-Mail-Adresse des Lizenznehmers.
        /// </summary>
        public string EMail { get; set; } = string.Empty;

        /// <summary>
        /// Name der Firma des Lizenznehmers.
        /// </summary>
        public string Company { get; set; } = string.Empty;

        /// <summary>
        /// E-Mail-Adresse zur Zusendung der Lizenz.
        /// </summary>
        public string ReceiverEMail { get; set; } = string.Empty;

        /// <summary>
        /// Name der Anwendung, für die die Lizenz gilt.
        /// </summary>
        public string AppName { get; set; } = string.Empty;

        /// <summary>
        /// Typ der Lizenz (Testlizenz oder Standard).
        /// </summary>
        public LicenseType Type { get; set; }

        /// <summary>
        /// Gültigkeitsdauer der Lizenz in Tagen.
        /// </summary>
        public int ValidDays { get; set; }

        /// <summary>
        /// Anzahl der Lizenzen.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Liste der freigeschalteten Features.
        /// </summary>
        public string[] Features { get; set; } = new string[] { };
    }
}
