// Compile-only stand-in for CommunityToolkit.WinUI.UI.Controls (served for Windows only), used on Linux only: it renders
// nothing. The column types with the members the code calls (width, display index, visibility, header) and the width
// type DataGridLength.
using Microsoft.UI.Xaml;

namespace CommunityToolkit.WinUI.UI.Controls
{
    public abstract class DataGridColumn : DependencyObject
    {
        public object Header { get; set; }

        public DataGridLength Width { get; set; }

        /// <summary>No column is laid out, so its width on screen is 0.</summary>
        public double ActualWidth { get; }

        public int DisplayIndex { get; set; }

        public Visibility Visibility { get; set; }
    }

    public class DataGridTextColumn : DataGridColumn
    {
    }

    public class DataGridTemplateColumn : DataGridColumn
    {
    }

    public class DataGridCheckBoxColumn : DataGridColumn
    {
    }

    public readonly struct DataGridLength
    {
        private readonly double _value;

        public DataGridLength(double value)
        {
            _value = value;
        }
    }
}
