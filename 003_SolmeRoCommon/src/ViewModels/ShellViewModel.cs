namespace SolmeRo.Common.ViewModels;

/// <summary>
/// View model of the Shell window, registered in the container by AppCommon.SetupContainer. The
/// Shell reads no member of it yet.
/// </summary>
public class ShellViewModel : ViewModelBase
{
}
