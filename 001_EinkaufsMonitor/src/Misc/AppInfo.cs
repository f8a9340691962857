namespace EinkaufsMonitor.Misc;

/// <summary>
/// Identity of the app as App hands it to AppCommon: name (settings and licence folder, licence
/// AppName), version (the assembly version), GUID (the licence's trial key
/// HKLM\Software\Classes\{AppGuid}, written by the installer), beta tag (empty for a release) and the
/// namespace that the menu items' page type names start with.
/// </summary>
public static class AppInfo
{
    public const string AppName = "EinkaufsMonitor";
    public const string AppGuid = "8C125607-E9D5-4DC0-9D08-116C5EE6A221";
    public const string AppBeta = "";
    public const string AppNamespace = "EinkaufsMonitor";
    public static readonly string AppVersion = typeof(AppInfo).Assembly.GetName().Version!.ToString();
}
