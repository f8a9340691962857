/*
 * Tests the shared base library's services, each on a temporary SQLite storage: generic record
 * access, the default storage file, database settings, users and their licence limit, system
 * locks, the system log, local JSON settings and licence checking. Every service is built by hand
 * on the test's storage. Where persistence matters, a second, fresh instance on the same storage
 * or folder reads back what the first wrote, so the check goes through the database or file rather
 * than an in-memory copy.
 */
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using SolmeRo.CommonBL.Services.License;

namespace EinkaufsMonitor.Tests.CommonBL;

/// <summary>
/// The jobs of SolmeRo.CommonBL (004) on a temporary SQLite database.
/// </summary>
public class CommonBLJobTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so each test gets its own
    /// TempStorage, which Dispose releases.
    /// </summary>
    private readonly TempStorage _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public void Records_are_saved_read_queried_updated_and_deleted()
    {
        var access = _db.Storage.GetGenericAccess<Settings>();
        // B is saved before A but has Order 2 against A's 1, so the ordered query below must sort
        // by Order, not by insertion. A's value is null.
        var first = new Settings("B", "1", 2, "kurz", "lang");
        var second = new Settings("A", null, 1, "kurz", "lang");
        access.Save(first);
        access.Save(second);

        Assert.Equal("1", access.GetItem(first.ID).Value);
        Assert.Null(access.GetItem(Guid.NewGuid()));

        first.Value = "2";
        // Saving the same object again updates its row: key B is still found once, now with value
        // 2.
        access.Save(first);
        Assert.Single(access.GetWhere(s => s.Key == "B"));
        Assert.Equal("2", access.GetItem(first.ID).Value);

        Assert.Equal(new[] { "A", "B" }, access.GetItemsWhereOrderBy(s => true, s => s.Order).Select(s => s.Key));
        // Row A has a null Value, yet the query still runs and returns nothing for it.
        Assert.Empty(access.GetWhere(s => s.Value.Contains("x")));

        access.DeleteWhere(s => s.Key == "A");
        Assert.Equal(new[] { "B" }, access.GetWhere(s => true).Select(s => s.Key));
        access.Delete(first);
        Assert.Empty(access.GetWhere(s => true));
    }

    [Fact]
    public void Without_a_server_config_the_storage_uses_a_SQLite_file_in_the_local_data_folder()
    {
        // A fresh application name gives a folder no other run uses, and the finally block removes
        // it.
        var appName = "EmTest" + Guid.NewGuid().ToString("N");
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolmeRo", appName);
        SolmeRo.CommonBL.Helper.AppSettingsHelper.ApplicationName = appName;
        try
        {
            // Built without a ConnectionConfig, Init places the database at
            // LocalApplicationData/SolmeRo/<name>/<name>.sqlite3 and takes the name from
            // AppSettingsHelper.ApplicationName.
            var storage = new SolmeRo.CommonBL.Data.SqlSugar.DataStorageSqlSugar();
            storage.Init();

            Assert.True(storage.IsInitialized);
            storage.GetGenericAccess<Settings>().Save(new Settings("Key", "Wert", 1, "kurz", "lang"));
            Assert.True(File.Exists(Path.Combine(folder, appName + ".sqlite3")));
        }
        finally
        {
            // Pooled SQLite connections keep the file open; clearing them lets Directory.Delete
            // remove the folder.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void Settings_keep_a_stored_value_and_give_the_default_for_a_missing_key()
    {
        ISettingsService settings = new SettingServiceDb(_db.Storage);
        settings.SetValue("Ordner", @"C:\Daten", "Standard");

        // A second service on the same storage reads the stored value, so SetValue writes through
        // to the database. A missing key gives the supplied default, and false for a bool.
        var fresh = new SettingServiceDb(_db.Storage);
        Assert.Equal(@"C:\Daten", fresh.GetValue("Ordner", "leer"));
        Assert.Equal("leer", fresh.GetValue("Fehlt", "leer"));
        Assert.False(fresh.GetBoolValue("Fehlt"));
    }

    [Fact]
    public void Users_log_in_with_the_right_password_only_and_are_deactivated_above_the_licence_count()
    {
        var users = new UserServiceDb(_db.Storage);
        var admin = users.GetFirstTimeAdminUser();
        users.SetPassword(admin, "geheim");
        foreach (var name in new[] { "meier", "schulz" })
        {
            var user = new User { UserName = name, Active = true, UserRoles = "Buchhaltung;Einkauf" };
            // SetPassword also stores the new user: meier is found by Load afterwards and its name
            // counts as taken.
            users.SetPassword(user, "pw-" + name);
        }

        // A wrong password and an unknown user name fail with different messages, returned through
        // the out parameter.
        Assert.False(users.Login("admin", "falsch", out var error));
        Assert.Equal("Das Passwort ist falsch", error);
        Assert.False(users.Login("niemand", "geheim", out error));
        Assert.Equal("Der Benutzername ist unbekannt", error);
        Assert.True(users.Login("admin", "geheim", out error));
        Assert.Equal("admin", users.CurrentUser.UserName);
        Assert.True(users.IsSingleAdmin(users.CurrentUser));
        Assert.Equal("Buchhaltung;Einkauf", users.Load("meier").UserRoles);
        Assert.False(users.IsUniqueUserName("meier"));

        // With a limit of 1, admin stays active and so does exactly one of meier and schulz. Which
        // one is not fixed, so the disabled user is looked up rather than named.
        users.DisableActiveUserCountToLimit(1);

        Assert.True(users.Load("admin").Active);
        Assert.Single(users.GetAllUser(), u => u.UserName != "admin" && u.Active);
        var disabled = users.GetAllUser().Single(u => !u.Active);
        Assert.False(users.Login(disabled.UserName, "pw-" + disabled.UserName, out error));
        Assert.Equal("Der Benutzer ist deaktiviert", error);
    }

    [Fact]
    public void A_system_lock_refuses_a_second_owner_until_it_expires()
    {
        ISystemLockingDbService first = new SystemLockingDbService(_db.Storage);
        // Each lock service gets its own data directory, and the two then act as distinct owners
        // of a lock.
        first.SetDataDirectory(Directory.CreateDirectory(Path.Combine(_db.Folder, "eins")).FullName);
        ISystemLockingDbService second = new SystemLockingDbService(_db.Storage);
        second.SetDataDirectory(Directory.CreateDirectory(Path.Combine(_db.Folder, "zwei")).FullName);

        Assert.True(first.SystemLockGranted("TRANSFER", TimeSpan.FromHours(1)));
        // The owner asking again is granted again, while another owner is refused. A lock under a
        // different name is independent.
        Assert.True(first.SystemLockGranted("TRANSFER", TimeSpan.FromHours(1)));
        Assert.False(second.SystemLockGranted("TRANSFER", TimeSpan.FromHours(1)));
        Assert.True(second.SystemLockGranted("ANDERER", TimeSpan.FromHours(1)));

        Thread.Sleep(50);
        // After 50 ms the second owner asks with a 10 ms duration and is granted, although the
        // first owner asked for an hour. The lock's age is therefore judged by the duration in the
        // current request, and the first owner has lost the lock.
        Assert.True(second.SystemLockGranted("TRANSFER", TimeSpan.FromMilliseconds(10)));
        Assert.False(first.SystemLockGranted("TRANSFER", TimeSpan.FromHours(1)));
    }

    [Fact]
    public void The_system_log_is_written_counts_open_errors_and_drops_old_rows()
    {
        var users = new UserServiceDb(_db.Storage);
        ISysLogService log = new SysLogService(_db.Storage, users);
        var errorCounts = new List<int>();
        // Each event carries the count of open errors: 1 after CheckForErrors finds the one error
        // (the Info entry does not count), and 0 after AcknowledgeAllErrors.
        log.SyslogErrorsChanged += (_, e) => errorCounts.Add(e.ErrorCount);

        log.Info("Start", "Programm gestartet");
        log.Error("Transfer", "FTP nicht erreichbar", "Zeitüberschreitung");
        log.CheckForErrors();
        log.AcknowledgeAllErrors();
        Assert.Equal(new[] { 1, 0 }, errorCounts);

        var access = _db.Storage.GetGenericAccess<SystemLog>();
        // This row is written straight to the table and dated 40 days back, so RemoveOutdated has
        // one old row to drop while today's two stay.
        access.Save(new SystemLog { EventType = "Alt", EventLevel = EventLevel.INFO, Created = DateTime.Now.AddDays(-40) });
        Assert.Equal(3, log.GetLog().Count);

        log.RemoveOutdated();

        Assert.Equal(new[] { "Start", "Transfer" }, log.GetLog().Select(l => l.EventType));
        Assert.Equal("Zeitüberschreitung", log.GetLog().Single(l => l.EventLevel == EventLevel.ERROR).Details);
    }

    [Fact]
    public void Local_settings_survive_a_new_instance_on_the_same_folder()
    {
        ILocalSettingsService local = new LocalSettingServiceJson();
        // The JSON settings live in the given data directory, and a new instance pointed at the
        // same folder reads them back.
        local.SetDataDirectory(_db.Folder);
        local.SetValue("Mandant", "001");
        local.SetBoolValue("DarkMode", true);

        ILocalSettingsService fresh = new LocalSettingServiceJson();
        fresh.SetDataDirectory(_db.Folder);
        Assert.Equal("001", fresh.GetValue("Mandant"));
        Assert.True(fresh.GetBoolValue("DarkMode"));
        Assert.Equal("x", fresh.GetValue("Fehlt", "x"));
    }

    /// <summary>
    /// A well-formed licence for five seats whose signature fails verification.
    /// </summary>
    private const string LicenceWithForeignSignature =
        "<License><Id>6f4b5a3e-2d1c-4b0a-9e8f-7a6b5c4d3e2f</Id><Type>Standard</Type><Quantity>5</Quantity>" +
        "<Expiration>Fri, 31 Dec 2100 00:00:00 GMT</Expiration>" +
        "<Customer><Name>Muster</Name><Company>Muster GmbH</Company><Email>info@muster.example</Email></Customer>" +
        "<ProductFeatures><Feature name=\"AppName\">EinkaufsMonitor</Feature></ProductFeatures>" +
        "<Signature>MEUCIQDm0Yq3u8ZAxJ1VfN3m5m0QwZ5nU4qCzq0r6k2Q8yV3lgIgR0vT6h3o3bJYk0c0d6cK1m6Qk8o3wq5o2cJ3c3b2a1A=</Signature></License>";

    [Fact]
    public void A_licence_whose_signature_does_not_match_is_refused_with_its_errors()
    {
        var licence = new LicenseService(_db.Storage);
        licence.SetParameter("EinkaufsMonitor", Guid.NewGuid(), _db.Folder);

        // Checking still parses the XML when the signature fails. The parsed licence comes back
        // through the out parameter, and the errors include the signature failure.
        var errors = licence.CheckLicenseForErrors(LicenceWithForeignSignature, out var onlyFeature, out var parsed);
        Assert.False(onlyFeature);
        Assert.Equal("Muster GmbH", parsed.Customer.Company);
        Assert.Contains(errors, e => e.StartsWith("InvalidSignatureValidationFailure"));

        // SetNewLicense still takes the licence, but as invalid and with its errors kept. Count is
        // the licence's Quantity, 5.
        licence.SetNewLicense(LicenceWithForeignSignature, false, parsed);
        Assert.False(licence.IsLicenseValid);
        Assert.NotEmpty(licence.Errors);
        Assert.Equal(5, licence.Count);

        // Text that is no licence XML gives exactly one error, which starts with the file-defect
        // message.
        Assert.StartsWith("Lizenzdatei fehlerhaft:", Assert.Single(licence.CheckLicenseForErrors("keine Lizenz", out _, out _)));
    }
}
