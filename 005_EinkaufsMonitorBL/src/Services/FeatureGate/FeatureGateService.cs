/*
 * Decides which optional features are enabled from the license validity, the licensed count and
 * the Materialverbuchung setting. Every property access calls Eval, which reads the license and
 * the setting anew. Eval passes these values to the static Evaluate, which holds the whole
 * decision and can be called without any services.
 */
using EinkaufsMonitorBL.Data.KWP.Settings;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Services.License;

namespace EinkaufsMonitorBL.Services.FeatureGate
{
    public class FeatureGateService : IFeatureGateService
    {
        private readonly ILicenseService _license;
        private readonly ISettingsService _settings;

        public FeatureGateService(ILicenseService license, ISettingsService settings)
        {
            _license = license;
            _settings = settings;
        }

        public bool IsMaterialbuchungEnabled => Eval().Materialbuchung;
        public bool IsBestellwesenKontextEnabled => Eval().BestellwesenKontext;
        public bool IsEmailBenachrichtigungEnabled => Eval().Email;
        public bool IsLieferscheinErfassungEnabled => Eval().Lieferschein;

        private FeatureGateResult Eval()
        {
            return Evaluate(
                isLicenseValid: _license.IsLicenseValid,
                count: _license.Count,
                materialverbuchung: _settings.GetValue(KwpKeys.Materialverbuchung, "")
            );
        }

        // Pure testable core:
        public static FeatureGateResult Evaluate(bool isLicenseValid, int count, string materialverbuchung)
        {
            // An invalid license disables all four features regardless of count or setting.
            if (!isLicenseValid)
                return new FeatureGateResult(false, false, false, false);

            var matOption1 = materialverbuchung == KwpKeys.Materialverbuchung_Option1;
            var matOption2 = materialverbuchung == KwpKeys.Materialverbuchung_Option2;

            // Example: count 3 with Option2 enables only BestellwesenKontext. Count 6 with Option1
            // enables Materialbuchung, Email and Lieferschein, since Email and Lieferschein need
            // at least 6.
            return new FeatureGateResult(
                Materialbuchung: (count >= 2) && matOption1,
                BestellwesenKontext: (count >= 3) && matOption2,
                Email: count > 5,
                Lieferschein: count > 5
            );
        }

    }

    public readonly record struct FeatureGateResult(
        bool Materialbuchung,
        bool BestellwesenKontext,
        bool Email,
        bool Lieferschein);
}
