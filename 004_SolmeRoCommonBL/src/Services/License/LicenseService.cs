/*
 * Manages license state: it validates signed license XML, keeps main and feature-only licenses in
 * the database, mirrors the main license to a local file, and falls back to a registry-based
 * trial. SetParameter must run before Init or any check, because it fixes the app name used in
 * validation and the file and registry paths. Init takes the latest-expiring valid main license
 * from the database, else the license file, else the trial, and then loads or creates the instance
 * id. Init and SetNewLicense both end by raising LicenseChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Standard.Licensing;
using Standard.Licensing.Validation;
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Data.Types;

namespace SolmeRo.CommonBL.Services.License
{
    using License = Standard.Licensing.License;

    public class LicenseService : ILicenseService
    {
		internal static readonly string RegistryKeyUserPrefix = @"SOFTWARE\SolmeRo\";
        internal static readonly string RegistryKeyClassesPrefix = @"Software\Classes\";
        /// <summary>
        /// Length of the trial, counted from the first-start date read from the registry.
        /// </summary>
        internal static readonly int TrialDays = 30;
		private readonly IDataStorage _dataStorage;
		/// <summary>
		/// _licenseXml and _license cache the last license loaded by InitLicenseFromXml.
		/// StoreLincenseInDb falls back to them when called without arguments.
		/// </summary>
		private string _licenseXml;
        private License _license;
        public event EventHandler LicenseChanged = (a, b) => { };
		/// <summary>
		/// Each entry holds one feature-only license's feature values joined with ";" and its
		/// expiration. HandleLicensesInDb rebuilds the list.
		/// </summary>
		public List<(string feature, DateTime expiration)>? FeatureLicensesList { get; set; } = new();

        private readonly string AppNameTag = "AppName";
        private readonly string OnlyFeatureTagValue = "Nur_Feature";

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
		/// Validiert und setzt die Lizenzdatei in das Lizenzverzeichnis. Triggert Event bei Erfolg.
		/// </summary>
		public void SetNewLicense(string xmlLicense, bool onlyFeature, License license)
        {
            // Feature-only path: the license is stored as given, and the database is then reread.
            // That reload refreshes the main license and rebuilds FeatureLicensesList from all
            // stored licenses.
            if (onlyFeature)
            {
                //Speicher Lizenzdatei in DB
                StoreLincenseInDb(xmlLicense, license);

                HandleLicensesInDb();
            }
            else
            {
                // Order matters in the main path. InitLicenseFromXml fills the cached XML and
                // license that the argument-less StoreLincenseInDb saves. Old main licenses are
                // removed before storing, so the new one, itself a valid main license, is not
                // deleted with them.
                if (LicenseFileExistsInDirectory())
                {
                    // DontCare: Lizenzdatei im Installationsverzeichnis existiert bereits -> Backup erstellen mit Datum
                    BackupExistingLicenseFile();
                }

                // Lizenz im Speicher aktualisieren
                InitLicenseFromXml(xmlLicense);

                // Lizenzdatei im Installationsverzeichnis speichern
                SaveLicenseToLocalFile(xmlLicense);

                // Alle bisherigen Hauptlizenzen aus der Datenbank entfernen
                RemoveObsoleteDbLicenses();

                // HauptLizenzdatei in DB speichern
                StoreLincenseInDb();
            }

			// Notfy Subscriber
			LicenseChanged?.Invoke(this, EventArgs.Empty);
        }

		/// <summary>
		/// Prüft die übergebene Lizenzdatei auf Fehler.
		/// </summary>
		/// <param name="onlyFeature">gibt eine erweiterungslizenz für andere Apps wieder</param>
		 /// <returns>liste von fehlern als string</returns>
		public string[] CheckLicenseForErrors(string xmlLicense, out bool onlyFeature, out License license)
		{
			// Uses _appName, so SetParameter must have been called first. A load failure yields a
			// null license and a single error entry.
			Check(xmlLicense, out license, out var errors, out var lonlyFeature, _appName);

			onlyFeature = lonlyFeature;
			return errors.ToArray();
		}

		/// <summary>
		/// Setzt Basisparameter zur Programmlaufzeit.
		/// </summary>
		public void SetParameter(string appName, Guid appGuid, string appLicenseDirectory)
        {
            _appName = appName;
            _licenseDirectory = appLicenseDirectory;
            // Example: appName "Shop" gives ShopLicense.lic in the license directory and the user
            // key RegistryKeyUserPrefix + "Shop". The classes key ends with the GUID in hyphenated
            // "D" form.
            _licenseFilePath = Path.Combine(_licenseDirectory, appName + "License.lic");
            _registryKeyUser = RegistryKeyUserPrefix + appName;
            _registryKeyClasses = RegistryKeyClassesPrefix + appGuid.ToString("D");
        }

		/// <summary>
		/// Stellt fest, ob eine Lizenzfunktion aktuell gültig ist. Hauptlizenz oder Erweiterungslizenz.
		/// </summary>
		public bool IsFeatureActive(string feature)
		{
			// Matching is a case-insensitive substring test, so asking for "Export" also matches a
			// feature named "DataExport".
			var enabled = Features != null && Features.Any(f => f.ToLower().Contains(feature.ToLower()));

			if (!enabled && FeatureLicensesList != null && FeatureLicensesList.Any())
			{
				// Feature licenses are checked only when the main license does not grant the
				// feature, and only while unexpired. Since entries are ";"-joined, a match in any
				// of a license's features counts.
				enabled = FeatureLicensesList.Any(fl => fl.expiration >= DateTime.Now && fl.feature.ToLower().Contains(feature.ToLower()));
			}

			return enabled;
		}

		/// <summary>
		/// Initialisiert den Lizenzdienst. Liest Lizenzdatei / DB / Registry
		/// </summary>
		public void Init()
        {
            // Lookup order is valid database main license, then local file, then trial. A valid
            // file license is copied to the database so later starts find it there. An invalid one
            // stays loaded with IsLicenseValid false and is not stored.
            if (!HandleLicensesInDb())
            {
                if (LicenseFileExistsInDirectory())
                {
                    InitLicenseFromFile();
                    if (IsLicenseValid)
                    {
                        // Lizenz in die DB kopieren
                        StoreLincenseInDb();
                    }
                }
                else
                {
                    InitTrialLicense();
                }
            }

            EnsureInstanceId();

			//Init Notfy Subscriber
			LicenseChanged?.Invoke(this, EventArgs.Empty);
		}

        #region Properties

        public Guid InstanceId { get; private set; }
        public Guid LicenseId { get; private set; }

        public bool IsLicenseValid { get; set; }
        public string User { get; set; }
        public string EMail { get; set; }
        public string? Company { get; set; }
        public string Type { get; set; }
        public DateTime Expiration { get; set; }
        public int Count { get; set; }
        public string[] Errors { get; set; }
        public string[] Features { get; set; }

        #endregion

        #region private methods

		/// <summary>
		/// Activity: Entferne bisherige gültige Hauptlizenzen
		/// </summary>
		private void RemoveObsoleteDbLicenses()
        {
            var dataAccess = _dataStorage.GetGenericAccess<LicenseDb>();
            // Every stored row is revalidated. Only rows that pass Check and are main licenses are
            // deleted, by license id, so invalid rows and feature licenses remain.
            var allOrderByExpiration = dataAccess.GetItemsWhereOrderBy(l => true, l => l.ExpirationDate).ToList();

            if (allOrderByExpiration.Count > 0)
            {
                foreach (var l in allOrderByExpiration)
                {
                    string lxml = l.LicenseXml;
                    if (Check(lxml, out var license, out _, out bool _licenseFileIsFeature, _appName))
                    {
                        // Feature-Lizenzen bleiben bestehen
                        if (!_licenseFileIsFeature)
                        {
                            dataAccess.DeleteWhere(l2 => l2.LicenseId == license.Id);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Activity: Speicher Lizenz im Db Speicher
		/// </summary>
		/// <param name="licenseXml">Lizenz im Xml Format</param>
		/// <param name="license">Lizenz Klasse</param>
		private void StoreLincenseInDb(string licenseXml = "", License? license = null)
        {
            // An empty XML or a null license falls back to the values cached by the last
            // InitLicenseFromXml, so the argument-less call requires one to have run.
            if (string.IsNullOrEmpty(licenseXml))
            {
                licenseXml = _licenseXml;
            }
            DateTime expirationDate = DateTime.MinValue;
            Guid licenseId = Guid.Empty;

            if (license == null)
            {
                expirationDate = _license.Expiration;
                licenseId = _license.Id;
            }
            else
            {
                expirationDate = license.Expiration;
                licenseId = license.Id;
            }

            // Lizenzdatei in die DB kopieren
            var licenseData = new LicenseDb
            {
                LicenseXml = licenseXml,
                ExpirationDate = expirationDate,
                LicenseId = licenseId
            };
            var dataAccess = _dataStorage.GetGenericAccess<LicenseDb>();
            dataAccess.Save(licenseData);
        }

		/// <summary>
		/// Holt Lizenzen aus der DB und nimmt eine gültige Lizenz.
		/// </summary>
		private bool HandleLicensesInDb()
        {
            var dataAccess = _dataStorage.GetGenericAccess<LicenseDb>();
            // Rows that fail Check, such as expired standard licenses or ones for another app, are
            // ignored but not removed.
            var ls = dataAccess.GetItemsWhereOrderBy(l => true, l => l.ExpirationDate).ToList();

            if (ls.Count > 0)
            {
                List<(License, string)> mainLicenses = new List<(License, string)>();
                List<(License, string)> featureLicenses = new List<(License, string)>();
                foreach (var l in ls)
                {
                    string licenseXml = l.LicenseXml;
                    if (Check(licenseXml, out License lic, out _, out bool licenseFileIsFeature, _appName))
                    {
                        if (!licenseFileIsFeature)
                        {
                            // Main-Lizenz
                            mainLicenses.Add((lic, licenseXml));
                        }
                        else
                        {
                            // Feature Lizenzen
                            featureLicenses.Add((lic, licenseXml));
                        }
                    }
                }

                var maxExpLicense = mainLicenses.OrderByDescending(l => l.Item1.Expiration).FirstOrDefault();

                // An empty main list yields the default tuple with a null license. False is then
                // returned even when feature licenses exist, and FeatureLicensesList is left
                // unchanged.
                if (maxExpLicense.Item1 == null)
                {
                    return false;
                }

                // The latest-expiring valid main license becomes active. For example, with valid
                // main licenses expiring in 10 and 40 days, the 40-day one wins.
                InitLicenseFromXml(maxExpLicense.Item2);

                FeatureLicensesList.Clear();
				foreach (var l in featureLicenses)
				{
					// The AppName entry is dropped and the remaining values are joined, so
					// features A and B become "A;B".
					var feature = string.Join(";", l.Item1.ProductFeatures.GetAll().Where(l => l.Key != AppNameTag).Select(l => l.Value).ToList());
					var exp = l.Item1.Expiration;
					FeatureLicensesList.Add((feature, exp));
				}

				return true;
            }

            return false;
        }

		private void SaveLicenseToLocalFile(string xmlLicense)
        {
            File.WriteAllText(_licenseFilePath, xmlLicense);
        }

        private void BackupExistingLicenseFile()
        {
            // Appends the current date as yyyyMMdd. A backup from the same day is overwritten.
            var backupLicenseFile = $"{_licenseFilePath}.{DateTime.Now:yyyyMMdd}.backup";
            File.Move(_licenseFilePath, backupLicenseFile, true);
        }

        private void EnsureInstanceId()
        {
            RegistryKey rk = EnsureRegKeyExists(out bool _);
            try
            {
                // A missing or non-string IID starts a new instance id, stored in hyphenated "D"
                // form. An existing value is parsed back. The key is closed in either case.
                if (rk.GetValue("IID") is not string iid)
                {
                    // first time run - generate unique ID
                    InstanceId = Guid.NewGuid();
                    rk.SetValue("IID", InstanceId.ToString("D")); // format: 1e3af766-d207-4948-bd7a-d3a5a775483e
                }
                else
                {
                    InstanceId = new Guid(iid);
                }
            }
            finally
            {
                rk.Close();
            }
        }

        private void InitTrialLicense()
        {
            // Validity and expiration come from the install-time registry tag. Features and
            // FeatureLicensesList are not touched here.
            IsLicenseValid = CheckRegistryValue(out var expiration, out var errors);

            Expiration = expiration;
            Errors = errors.ToArray();
            Type = nameof(ProductFeatureMapper.License_Type.Trial);
            User = "nicht lizensiert";
            EMail = string.Empty;
            Count = 0;
            LicenseId = Guid.Empty;
        }

        private void InitLicenseFromFile()
        {
            string xmlLicense = File.ReadAllText(_licenseFilePath);
            InitLicenseFromXml(xmlLicense);
        }

        private void InitLicenseFromXml(string licenseXml)
        {
            // IsLicenseValid gets Check's result, but the properties below are filled from the
            // license even when validation failed.
            IsLicenseValid = Check(licenseXml, out var license, out var errors, out var _, _appName);

            _licenseXml = licenseXml;
            _license = license;

            User = license.Customer.Name;
            EMail = license.Customer.Email;
            Company = license.Customer.Company;
            Count = license.Quantity;

            Expiration = license.Expiration;

            Errors = errors.ToArray();

            Type = license.Type == LicenseType.Standard ? nameof(ProductFeatureMapper.License_Type.Standard) : nameof(ProductFeatureMapper.License_Type.Trial);

            LicenseId = license.Id;

            Features = license.ProductFeatures.GetAll().Where(l => l.Key != AppNameTag).Select(l => l.Value).ToArray();  
        }

        private bool LicenseFileExistsInDirectory()
        {
            return File.Exists(_licenseFilePath);
        }

        private bool CheckRegistryValue(out DateTime expiration, out List<string> errors)
        {
            // Read-only lookup under HKLM. A missing key, a non-string tag or an unparsable date
            // all return false with the reinstall message.
            RegistryKey? key = Registry.LocalMachine.OpenSubKey(_registryKeyClasses);
            expiration = DateTime.MinValue;
            errors = new List<string> { "Die Anwendung wurde nicht richtig installiert. Bitte erneut installieren." };

            try
            {
                if (key == null)
                {
                    return false;
                }
                var tag = key.GetValue("tag");
                key.Close();

                if (tag is not string val)
                {
                    return false;
                }
                // Year, month and day are taken from fixed character offsets of the tag (4
                // characters at 10, 2 at 22, 2 at 35) and parsed as yyyy-MM-dd.
                var year = val.Substring(10, 4);
                var month = val.Substring(22, 2);
                var day = val.Substring(35, 2);

                var firstStartupDate = DateTime.Parse($"{year}-{month}-{day}");

                expiration = firstStartupDate.Date.AddDays(TrialDays);

                // Valid while today is not after the expiration. With a first start on day D, the
                // trial passes through day D+30 and fails from D+31.
                if (!((DateTime.Now.Date - expiration).Ticks > 0L))
                {
                    errors = new List<string>();
                    return true;
                }

                errors = new List<string> { "Der Testzeitraum ist abgelaufen. Bitte erwerben Sie eine Lizenz." };
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private RegistryKey EnsureRegKeyExists(out bool created)
        {
            created = false;
            // Opened writable because EnsureInstanceId may store the IID value. The caller owns
            // the returned key and must close it.
            RegistryKey? prefs = Registry.CurrentUser.OpenSubKey(_registryKeyUser, true);
            if (prefs == null)
            {
                prefs = Registry.CurrentUser.CreateSubKey(_registryKeyUser);
                created = true;
            }

            return prefs;
        }

		private bool Check(string xmlLicense, out License license, out List<string> errors, out bool onlyFeature, string appName)
		{
			var localOnlyFeature = false;
            try
            {
                string publicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEA0zVByl5vIlTGR4bn9Riz56fIxJC0Indvr1t61INqeuIkIyPiJ05e/G0683l/+Ccm+806wC5pnBqiOWKi+twvA==";

                errors = new List<string>();
                license = Standard.Licensing.License.Load(xmlLicense);

                // The expiration date is checked only for Standard licenses, so trial-type
                // licenses skip that step. The signature against the embedded public key and the
                // AppName assertion follow.
                var validationFailures = license
                    .Validate()
                    .ExpirationDate()
                    .When(lic => lic.Type == Standard.Licensing.LicenseType.Standard)
                    .And()
                  .Signature(publicKey)
                  .And()
                  .AssertThat(p =>
                  {
                      var feat = p.ProductFeatures.GetAll();

                      //Die App-Lizenz sollte ein "AppName" dabei führen. Wenn dieser nicht zur laufenden AppName passt: Lizenz fehlerhaft.
                      if (!feat.ContainsKey(AppNameTag))
                      {
                          return false;
                      }

                      var lAppNameVal = feat[AppNameTag];

                      // The AppName value must match the running app exactly (case-sensitive) or
                      // be "Enterprise". The feature-only value is accepted for any app.
                      var lVal = lAppNameVal.Equals(appName) || lAppNameVal.Equals("Enterprise");

                      if (lAppNameVal.ToLower().Equals(OnlyFeatureTagValue.ToLower()))
                      {
                          localOnlyFeature = true;
                          lVal = true;
                      }

                      return lVal;
                  }, new GeneralValidationFailure
                  {
                      Message = "Lizenz nicht für diese Anwendung gültig",
                      HowToResolve = "Bitte eine gültige Lizenz angeben."
                  })
                  .AssertValidLicense()
                  .ToList();

                foreach (var error in validationFailures)
                {
                    // Each failure becomes one line of the form "TypeName: Message -
                    // HowToResolve".
                    errors.Add($"{error.GetType().Name}: {error.Message} - {error.HowToResolve}");
                }
				// Assigned only after the failure list is built, because localOnlyFeature is set
				// inside the assertion lambda.
				onlyFeature = localOnlyFeature;
				return !validationFailures.Any();
            }
            catch (Exception ex)
            {
                // A load failure returns a null license, one error line and onlyFeature false.
                license = null;
                errors = new List<string> { "Lizenzdatei fehlerhaft:" + ex.Message };
				onlyFeature = false;
				return false;
            }
        }
		#endregion
	}
}
