using System.Diagnostics;
using Serilog;
using SolmeRo.Common.Views;

namespace SolmeRo.Common.Updater;

/// <summary>
/// Update from a shared folder: an installer there, named as the online update names it
/// (&lt;ApplicationName&gt;InstallerV&lt;Version&gt;.exe, see VersionService), that is newer than the
/// running version is offered to the user and started; the application then ends, as after the
/// online update.
/// </summary>
public static class LocalUpdateHandler
{
    public static async Task Handle(string directory)
    {
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
        {
            return;
        }

        var prefix = AppCommon.ApplicationName + "InstallerV";
        string? installer = null;
        Version? newest = null;
        foreach (var file in Directory.GetFiles(directory, prefix + "*.exe"))
        {
            var name = Path.GetFileNameWithoutExtension(file);
            if (!Version.TryParse(name.Substring(prefix.Length), out var version))
            {
                continue;
            }
            if (newest == null || version > newest)
            {
                newest = version;
                installer = file;
            }
        }

        if (installer == null || newest <= AppCommon.ApplicationVersion)
        {
            return;
        }

        var answer = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Update auf Version " + newest + " durchführen?");
        if (answer != true)
        {
            return;
        }

        Log.Information("Ausführen der Updatedatei " + installer);
        Process.Start(installer);
        AppCommon.KillApp();
    }
}
