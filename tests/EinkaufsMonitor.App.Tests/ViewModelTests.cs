using System.Globalization;
using EinkaufsMonitor.Setting.BelegErfassung;
using EinkaufsMonitor.Tests;
using EinkaufsMonitor.ViewModels;
using EinkaufsMonitorBL.Data;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Services;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitor.App.Tests;

/// <summary>
/// The capture page's view model on a temporary database, with the settings its handlers register,
/// in the German culture the program runs in.
/// </summary>
public sealed class ViewModelTests : IDisposable
{
    private readonly TempStorage _temp = new();
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

    public ViewModelTests()
    {
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
    }

    [Fact]
    public void SupplierDiscountTermsGiveTheDiscountOfTheCapturedInvoice()
    {
        EmDbTables.Init(_temp.Storage);
        ISettingsService settings = new SettingServiceDb(_temp.Storage);
        new BelegErfassungSettingsHandler(settings).EnsureSettings();
        new EmSettingHandler(settings).EnsureSettings();
        settings.SetValue(EmKeys.DatenVerzeichnis, _temp.Folder);
        // the KWP service is called only when the document is stored
        var vm = new BelegErfassungViewModel(settings, new BelegDbService(_temp.Storage), new UserServiceDb(_temp.Storage), null);

        vm.BelegDatum = DateTime.Today.ToString("dd.MM.yyyy");
        vm.BetragBrutto = "200,00";
        vm.SelectedLieferant = new LieferantInfos { AdrKuerzel = "GH1", KwpKonditionenVorhanden = true, Skonto = 2.5m, SkontoTage = 10, NettoTage = 30 };

        Assert.Equal("5,00", vm.BetragSkonto);
        Assert.Equal("195,00", vm.ZahlBetragSkonto);
        Assert.Equal("2,5", vm.ProzentSkonto);
    }

    public void Dispose()
    {
        CultureInfo.CurrentCulture = _culture;
        _temp.Dispose();
    }
}
