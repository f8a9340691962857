/*
 * Holds the inputs for creating licenses, typed with the Standard.Licensing LicenseType. Text
 * fields and Features default to empty rather than null, while ValidDays and Count default to
 * zero.
 */
using Standard.Licensing;

namespace SolmeRo.CommonBL.Data.Types
{
    public class CreateLicenseParameter
    {
        public string Name { get; set; } = string.Empty;
        public string EMail { get; set; } = string.Empty;
        public string Company { get; set; } = string.Empty;
        public string AppName { get; set; } = string.Empty;
        public LicenseType Type { get; set; }
        public string[] Features { get; set; } = Array.Empty<string>();
        public int ValidDays { get; set; }
        public string ReceiverEMail { get; set; } = string.Empty;
        public int Count { get; set; }
    }
}
