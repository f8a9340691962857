/*
 * Loads, validates and stores a signed XML license and exposes its details as properties.
 * SetParameter must run first, since it builds the license file path and both registry key paths
 * from the application name and GUID. Init looks for a license in the database, then in the
 * license file, and otherwise falls back to a trial whose start comes from a machine-wide registry
 * value. SetNewLicense replaces the current license from supplied XML. Each path ends in
 * InitLicenseFromXml or InitTrialLicense, which fill the public properties, and subscribers learn
 * of changes through LicenseChanged.
 */
using Microsoft.Win32;
using Standard.Licensing;
using Standard.Licensing.Validation;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
namespace SolmeRo.Common.License;

public class LicenseService : ILicenseService
{
    /// <summary>
    /// Relative to HKEY_CURRENT_USER; SetParameter appends the application name to form the
    /// per-user key that holds the instance id.
    /// </summary>
    internal static readonly string RegistryKeyUserPrefix = "SOFTWARE\\SolmeRo\\";
    internal static readonly string RegistryKeyClassesPrefix = "Software\\Classes\\";
    /// <summary>
    /// Length of the trial period, counted from the start date read from the registry.
    /// </summary>
    internal static readonly int TrialDays = 30; 

    private readonly IDataStorage _dataStorage;
    private string _licenseXml;
    private Standard.Licensing.License _license;

    public event EventHandler LicenseChanged = (_, _) => { };

    /// <summary>
    /// Product-feature key that names the application a license is issued for; Check compares it
    /// and InitLicenseFromXml leaves it out of Features.
    /// </summary>
    private readonly string AppNameTag = "AppName";

    private string _appName = string.Empty;
    private string _licenseDirectory = string.Empty;
    private string _licenseFilePath = string.Empty;
    private string _registryKeyClasses = string.Empty;
    private string _registryKeyUser = string.Empty;

    public LicenseService(IDataStorage dataStorage)
    {
        _dataStorage = dataStorage;
    }

    /// <summary>
    /// Order matters: an existing file is moved aside first, then the XML is parsed and validated
    /// into the properties, written as the new file, stored as the only database record, and
    /// finally LicenseChanged fires.
    /// </summary>
    public void SetNewLicense(string xmlLicense)
    {
        if (LicenseFileExistsInDirectory())
        {
            BackupExistingLicenseFile();
        }

        InitLicenseFromXml(xmlLicense);
        SaveLicenseToLocalFile(xmlLicense);
        StoreLincenseInDb();
        LicenseChanged?.Invoke(this, EventArgs.Empty);

    }
    /// <summary>
    /// Validates without changing any state; an empty array means the XML passed every check for
    /// the current application name.
    /// </summary>
    public string[] CheckLicenseForErrors(string xmlLicense)
    {
        Check(xmlLicense,out var _,out var errorList, _appName);
        return errorList.ToArray();

    }

    /// <summary>
    /// Example: appName "Demo" and directory "lic" give the file "lic\DemoLicense.lic", the user
    /// key "SOFTWARE\SolmeRo\Demo" and a classes key ending in the GUID in hyphenated D format.
    /// </summary>
    public void SetParameter(string appName, Guid appGuid, string appLicenseDirectory)
    {
        _appName = appName;
        _licenseDirectory = appLicenseDirectory;
        _licenseFilePath = Path.Combine(_licenseDirectory, appName+ @"License.lic");
        _registryKeyUser = RegistryKeyUserPrefix + appName;
        _registryKeyClasses = RegistryKeyClassesPrefix + appGuid.ToString("D");
    }

    /// <summary>
    /// Case-insensitive substring match, so "Export" counts as active when a feature value is
    /// "DataExport"; returns false while Features is null.
    /// </summary>
    public bool IsFeatureActive(string feature)
    {
        return Features != null && Features.Any(f => f.ToLower().Contains(feature.ToLower()));
    }

    /// <summary>
    /// A database license wins even if it fails validation. A file license is copied to the
    /// database only when valid, so an invalid file is read again on each call. The instance id is
    /// ensured and LicenseChanged is raised on every path.
    /// </summary>
    public void Init()
    {
        //first we check for a license in the database
        if (!LicenseInDb())
        {
            //if there is no license we check for a license file
            if (LicenseFileExistsInDirectory())
            {
                InitLicenseFromFile();
                // if this license is valid we store it in the db
                if (IsLicenseValid)
                    StoreLincenseInDb();
            }
            else
                //no license foudn-> use the regitry value to init a trial license
                InitTrialLicense();
        }
        EnsureInstanceId();
        LicenseChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Per Windows user and kept across runs; EnsureInstanceId reads it from the user registry key
    /// or creates it there.
    /// </summary>
    public Guid InstanceId { get; private set; }

    public Guid LicenseId { get; private set; }
    public bool IsLicenseValid { get; set; }
    public string User { get; set; }
    public string EMail { get; set; }
    public string Company { get; set; }
    public string Type { get; set; }
    public DateTime Expiration { get; set; }
    public int Count { get; set; }
    public string[] Errors { get; set; }
    public string[] Features { get; set; }

    /// <summary>
    /// Clearing the table first leaves exactly one record; needs _license and _licenseXml set by an
    /// earlier InitLicenseFromXml.
    /// </summary>
    private void StoreLincenseInDb()
    {
        var dataaccess = _dataStorage.GetGenericAccess<LicenseDb>();
        dataaccess.DeleteAll();
        var ldb = new LicenseDb
        {
            LicenseXml = _licenseXml,
            ExpirationDate = _license.Expiration,
            LicenseId = _license.Id
        };
        dataaccess.Save(ldb);
    }
    private bool LicenseInDb()
    {
        var dataacess = _dataStorage.GetGenericAccess<LicenseDb>();
        // Sorted by ascending expiration, so FindLast picks the record that expires latest; its
        // XML is loaded even if invalid, and the method still returns true.
        var lines = dataacess.GetItemsWhereOrderBy(l => true, l => l.ExpirationDate).ToList();
        if (lines.Count == 0)
            return false;
        var xmlLicense = lines.FindLast(l => true).LicenseXml;
        InitLicenseFromXml(xmlLicense);
        return true;

    }

    private void SaveLicenseToLocalFile(string xmlLicense)
    {
        File.WriteAllText(_licenseFilePath, xmlLicense);
    }

    private void BackupExistingLicenseFile()
    {
        // Appends the current date as yyyyMMdd plus ".backup"; the overwrite flag makes a second
        // replacement on the same day replace that day's backup.
        var backupLicenseFile = $"{_licenseFilePath}.{DateTime.Now:yyyyMMdd}.backup";
        File.Move(_licenseFilePath, backupLicenseFile, true);
    }

    private void EnsureInstanceId()
    {
        // The key is opened writable or created, so the id can be stored on first run; finally
        // closes it even when a stored value is not a valid GUID and the constructor throws.
        var regkey = EnsureRegKeyExists(out var _);
        try
        {
                var guid = regkey.GetValue("IID") as string;
                if (guid == null)
                {
                    InstanceId = Guid.NewGuid();
                    regkey.SetValue("IID", InstanceId.ToString("D"));
                }
                else
                    InstanceId = new Guid(guid);
        }
        finally
        {
            regkey.Close();
        }
    }

    private void InitTrialLicense()
    {
        // Validity, expiration and error texts all come from the registry check; the identity
        // fields get fixed trial values and LicenseId is set to Guid.Empty.
        IsLicenseValid = CheckRegistryValue(out var expiration, out var errors);
            Expiration = expiration;
            Errors = errors.ToArray();
            Type = "Trial";
            User = "nicht lizensiert";
            EMail = string.Empty;
            Count = 0;
            LicenseId = Guid.Empty;
    }

    private void InitLicenseFromFile()
    {
        var xmlLicense = File.ReadAllText(_licenseFilePath);
        InitLicenseFromXml(xmlLicense);
    }

    private void InitLicenseFromXml(string licenseXml)
    {
        // A license that loads but fails a rule still fills every property, so its details can be
        // shown alongside the error list.
        IsLicenseValid = Check(licenseXml, out var license, out var errorList, _appName);
        _licenseXml = licenseXml;
        _license = license;
        User = license.Customer.Name;
        EMail = license.Customer.Email;
        Company = license.Customer.Company;
        Count = license.Quantity;
        Expiration = license.Expiration;
        Errors = errorList.ToArray();
        // Any license type other than Standard is reported as "Trial".
        Type = license.Type == LicenseType.Standard ? "Standard" : "Trial";
        LicenseId = license.Id;
        // Only the feature values are kept, not their keys.
        Features = license.ProductFeatures.GetAll().Where(l => l.Key != AppNameTag).Select(l => l.Value)
            .ToArray();
    }

    private bool LicenseFileExistsInDirectory()
    {
        return File.Exists(_licenseFilePath);
    }

    private bool CheckRegistryValue(out DateTime expiration, out List<String> errors)
    {
        // Machine-wide key under HKEY_LOCAL_MACHINE, opened read-only. The default error asks the
        // user to reinstall, and it remains for every early return and for exceptions.
        var regKey = Registry.LocalMachine.OpenSubKey(_registryKeyClasses);
        expiration = DateTime.MinValue;
        errors = new List<string>
                     {
                          "Die Anwendung wurde nicht richtig installiert. Bitte erneut installieren."
                     };
        try
        {
            if (regKey == null)
            {
                return false;
            }
            var regVal = regKey.GetValue("tag");
            regKey.Close();
            if (regVal is not string tag)
            {
                return false;
            }
            // Fixed positions: four characters from index 10 for the year, two from 22 for the
            // month and two from 35 for the day. A shorter string or unparsable text throws and
            // ends in the catch with the install error.
            var year = tag.Substring(10, 4);
            var month = tag.Substring(22, 2);
            var day = tag.Substring(35, 2);
            var start = DateTime.Parse($"{year}-{month}-{day}");
            expiration = start.Date.AddDays(TrialDays);
            // Expired only when today is after the expiration date: a start date D stays valid
            // through D plus 30 days, and the following day fails.
            if ((DateTime.Now.Date - expiration).Ticks > 0)
            {
                errors = new List<string> {"Der Testzeitraum ist abgelaufen. Bitte erwerben Sie eine Lizenz."};
                return false;
            }
            errors = new List<string>();
            return true;
        }
        catch (Exception e)
        {
            return false;
        }
    }

    /// <summary>
    /// Opens the per-user key writable and creates it if absent; the caller owns the returned key
    /// and must close it.
    /// </summary>
    private RegistryKey EnsureRegKeyExists(out bool created)
    {
        created = false;
        //check if there is an application registry entry, if not, create it
        var regKey = Registry.CurrentUser.OpenSubKey(_registryKeyUser, true);
        if (regKey == null)
        {
            regKey = Registry.CurrentUser.CreateSubKey(_registryKeyUser);
            created = true;
        }
        return regKey;
    }

    private bool Check(string xmlLicense, out Standard.Licensing.License license,
        out List<string> errors, string appName)
    {
        try
        {
            var publicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEA0zVByl5vIlTGR4bn9Riz56fIxJC0Indvr1t61INqeuIkIyPiJ05e/G0683l/+Ccm+806wC5pnBqiOWKi+twvA==";
            errors = new List<string>();
            license = Standard.Licensing.License.Load(xmlLicense);

            // Expiration is checked only for Standard licenses, because When applies to the
            // preceding ExpirationDate rule. The signature is checked against the embedded public
            // key. The assertion requires an AppName feature that equals appName or "Enterprise",
            // compared case-sensitively.
            var result = license.Validate()
                .ExpirationDate()
                .When(lic => lic.Type == LicenseType.Standard)
                .And()
                .Signature(publicKey)
                .And()
                .AssertThat(p =>
                    {
                        var prdfeatures = p.ProductFeatures.GetAll();
                        if (!prdfeatures.ContainsKey(AppNameTag)) return false;
                        var licapp = prdfeatures[AppNameTag];
                        return licapp.Equals(appName) || licapp.Equals("Enterprise");
                    },
                    new GeneralValidationFailure()
                    {
                        Message = "Lizenz nicht für diese Anwendung gültig",
                        HowToResolve = "Bitte eine gültige Lizenz angeben."
                    })
                .AssertValidLicense().ToList();
            foreach (var failure in result)
            {
                // Each failure becomes "TypeName: Message - HowToResolve".
                errors.Add(failure.GetType().Name + ": " + failure.Message + " - " + failure.HowToResolve);
            }

            // True only when no rule failed.
            return !result.Any();
        }
        catch (Exception e)
        {
            // Malformed XML or any other exception yields a null license and a single error that
            // carries the exception message.
            license = null;
            errors = new List<string> { "Lizenzdatei fehlerhaft:" + e.Message };
            return false;
        }
    }

}
