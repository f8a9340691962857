/*
 * Declares license handling built on Standard.Licensing: the license's identity, holder, type,
 * expiry, count, errors and feature list, plus a change event. Validation and applying a new
 * license are separate calls with matching parameters.
 */
namespace SolmeRo.CommonBL.Services.License;

public interface ILicenseService
{
    Guid InstanceId { get; }

    Guid LicenseId { get; }

    bool IsLicenseValid { get; }

    string User { get; }

    string EMail { get; }

    string Company { get; }

    string Type { get; }

    DateTime Expiration { get; }

    int Count { get; }

    string[] Errors { get; }

    string[] Features { get; }

    event EventHandler LicenseChanged;

    void SetNewLicense(string xmlLicense, bool onlyFeature, Standard.Licensing.License license);

    /// <summary>
    /// Its out values onlyFeature and license have the same types as SetNewLicense's parameters, so
    /// a checked license can be passed straight on.
    /// </summary>
    string[] CheckLicenseForErrors(string xmlLicense, out bool onlyFeature, out Standard.Licensing.License license);

    void Init();
    void SetParameter(string appName, Guid appGuid, string appLicenseDirectory);
    bool IsFeatureActive(string feature);
}
