using System.Reflection;
using System.Runtime.CompilerServices;
using Autofac;
using EinkaufsMonitor.Setting;
using EinkaufsMonitor.Setting.BelegErfassung;
using EinkaufsMonitor.Tests.Kwp;
using EinkaufsMonitor.ViewModels;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP.Settings;
using SolmeRo.Common;
using SolmeRo.Common.Setting;
using SolmeRo.Common.ViewModels;
using SolmeRo.CommonBL.Data.SqlSugar;
using SolmeRo.CommonBL.Services;
using SqlSugar;

namespace EinkaufsMonitor.App.Tests;

/// <summary>
/// The app's container as the program builds it: AppCommon's registrations with App.OnSetupContainer
/// (on an App object whose constructor, which starts WinUI, is not run), the local settings folder,
/// App's tables and the settings of every registered handler. Every service that a page, dialog or App
/// resolves must then resolve, and every view model they resolve be registered with what its constructor takes.
/// </summary>
public sealed class AppContainerTests : IDisposable
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    private readonly string _folder = Directory.CreateTempSubdirectory("em-app-container-").FullName;

    [Fact]
    public void EveryViewModelAndServiceThatAPageResolvesIsRegistered()
    {
        BuildContainer();

        Assert.Equal(
            new[] { typeof(SystemSettingsHandler), typeof(TransferSettingHandler), typeof(BelegErfassungSettingsHandler), typeof(KwpSettingHandler), typeof(EmSettingHandler) }
                .Select(t => t.Name).OrderBy(n => n),
            AppCommon.Container.Resolve<IEnumerable<ISettingHandler>>().Select(h => h.GetType().Name).OrderBy(n => n));

        // services the pages, dialogs, the admin window and App resolve: resolved
        var failures = new[]
        {
            typeof(ISettingsService), typeof(ILocalSettingsService), typeof(IUserService), typeof(SolmeRo.CommonBL.Services.License.ILicenseService),
            typeof(SolmeRo.CommonBL.Services.Version.IVersionService), typeof(ISystemLockingDbService), typeof(ISysLogService),
            typeof(IUserNotificationService), typeof(SolmeRo.Common.Online.IOnlineBackgroundService),
            typeof(SolmeRo.Common.License.ILicenseBackgroundService), typeof(SolmeRo.Common.SysLog.ISysLogBackgroundService),
            typeof(EinkaufsMonitorBL.Services.IBelegDbService), typeof(EinkaufsMonitorBL.Services.IGHService),
            typeof(EinkaufsMonitorBL.Data.KWP.Data.IKwpDataService), typeof(EinkaufsMonitorBL.Data.KWP.Workflow.IKwpErService),
            typeof(EinkaufsMonitorBL.Mandanten.IMandantenService), typeof(EinkaufsMonitorBL.Import.IKostentraegerAnalyserService),
            typeof(EinkaufsMonitorBL.Services.FeatureGate.IFeatureGateService), typeof(EinkaufsMonitor.BL.Transfer.IBackgroundTransferService),
        }.Select(t => Resolve(t, t.Name)).ToList();

        // view models: their base (ViewModelBase) takes the UI thread's DispatcherQueue, which needs WinUI;
        // so each is checked for its registration and every parameter of its constructor is resolved
        foreach (var vm in new[]
        {
            typeof(AboutViewModel), typeof(StatusBarViewModel), typeof(SettingsEditorViewModel),
            typeof(AboutViewModel).Assembly.GetType("SolmeRo.Common.ViewModels.UserMasterDetailViewModel")!,
            typeof(ExtraStatusBarViewModel), typeof(BelegDataViewModel), typeof(BelegErfassungViewModel), typeof(GhMasterDetailViewModel),
            typeof(InvoiceControlViewModel), typeof(LieferscheinErfassungViewModel), typeof(LieferscheinPruefungViewModel),
            typeof(MaterialbuchungViewModel), typeof(PreiskontrolleViewModel), typeof(RechnungsEingangViewModel), typeof(RechnungsPruefungViewModel),
        })
        {
            if (!AppCommon.Container.IsRegistered(vm))
                failures.Add(vm.Name + ": not registered");
            foreach (var parameter in vm.GetConstructors().Single().GetParameters())
                failures.Add(Resolve(parameter.ParameterType, vm.Name + "(" + parameter.ParameterType.Name + ")"));
        }
        failures.RemoveAll(f => f == null);
        Assert.True(failures.Count == 0, string.Join("\n", failures));
    }

    /// <summary>
    /// The settings editor runs an "action" setting through CurrentSettingViewModel.DoAction: the
    /// method named in its Options, on the service the container registers for it. Both connection
    /// tests stop at their settings check (nothing is filled in yet) and tell the user so.
    /// </summary>
    [Fact]
    public async Task EachActionSettingRunsItsConnectionTestThroughDoAction()
    {
        var notifications = new RecordingNotifications();
        BuildContainer(b => b.RegisterInstance(notifications).As<IUserNotificationService>());

        var actions = AppCommon.Container.Resolve<ISettingsService>().GetAllSettings().Where(s => s.Type == "action").ToList();
        Assert.Equal(new[] { "TestEmailSettingsAsync", "TestSmtpSettingsAsync" }, actions.Select(s => s.Options));
        foreach (var action in actions)
            await new CurrentSettingViewModel { CurrentSetting = action }.DoActionCommand.ExecuteAsync(null);

        Assert.Equal(new[] { "Die Einstellungen sind nicht vollständig!", "Die SMTP-Einstellungen sind nicht vollständig!" },
            notifications.Messages.Select(m => m.Message));
    }

    /// <summary>
    /// The container as AppCommon.SetupContainer builds it with App.OnSetupContainer, then
    /// extraRegistrations (handed the builder last, as a further OnSetupContainer subscriber), with
    /// App's tables and the settings of every registered handler.
    /// </summary>
    private void BuildContainer(Action<ContainerBuilder> extraRegistrations = null)
    {
        AppCommon.AppDataDirectory = _folder;
        AppCommon.DataStorage = new DataStorageSqlSugar
        {
            ConnectionConfig = new ConnectionConfig
            {
                DbType = DbType.Sqlite,
                ConnectionString = $"DataSource={Path.Combine(_folder, "em.sqlite3")}",
                InitKeyType = InitKeyType.Attribute,
                IsAutoCloseConnection = true
            }
        };
        AppCommon.DataStorage.Init();

        var appType = typeof(ExtraStatusBarViewModel).Assembly.GetType("EinkaufsMonitor.App")!;
        var app = RuntimeHelpers.GetUninitializedObject(appType);
        var onSetupContainer = (EventHandler<OnSetupContainerEventArgs>)Delegate.CreateDelegate(
            typeof(EventHandler<OnSetupContainerEventArgs>), app, appType.GetMethod("OnSetupContainer", Private)!);
        EventHandler<OnSetupContainerEventArgs> extra = (_, e) => extraRegistrations?.Invoke(e.Builder);
        AppCommon.OnSetupContainer += onSetupContainer;
        AppCommon.OnSetupContainer += extra;
        try
        {
            typeof(AppCommon).GetMethod("SetupContainer", Private)!.Invoke(null, null);
        }
        finally
        {
            AppCommon.OnSetupContainer -= onSetupContainer;
            AppCommon.OnSetupContainer -= extra;
        }
        typeof(AppCommon).GetMethod("SetupLocalSettingService", Private)!.Invoke(null, null);
        appType.GetMethod("InitDbTables", Private)!.Invoke(null, null);
        appType.GetMethod("EnsureSettings", Private)!.Invoke(app, null);
        var settings = AppCommon.Container!.Resolve<ISettingsService>();
        settings.SetValue(EmKeys.DatenVerzeichnis, Path.Combine(_folder, "Daten"));
    }

    private static string Resolve(Type type, string what)
    {
        try { return AppCommon.Container!.Resolve(type) == null ? what + ": null" : null; }
        catch (Exception e) { return what + ": " + e.GetBaseException().Message; }
    }

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }
}
