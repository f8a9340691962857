// Compile-only stand-in for CommunityToolkit.WinUI.UI.Controls (served for Windows only), used on Linux only: it renders
// nothing. The row type the code-behind looks for among the hit-tested elements, with GetIndex.
using Microsoft.UI.Xaml.Controls;

namespace CommunityToolkit.WinUI.UI.Controls
{
    public class DataGridRow : Control
    {
        /// <summary>No row is ever shown, so no row has an index.</summary>
        public int GetIndex()
        {
            return -1;
        }
    }
}
