// Compile-only stand-in for CommunityToolkit.WinUI.UI.Controls (served for Windows only), used on Linux only: it renders
// nothing. GridSplitter is only placed by the markup; the code calls none of its members.
using Microsoft.UI.Xaml.Controls;

namespace CommunityToolkit.WinUI.UI.Controls
{
    public class GridSplitter : Control
    {
    }
}
