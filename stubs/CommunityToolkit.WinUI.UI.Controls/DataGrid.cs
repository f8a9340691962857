// Compile-only stand-in for CommunityToolkit.WinUI.UI.Controls (served for Windows only), used on Linux only: it renders
// nothing. The DataGrid with the members the code-behind of 001/002 calls: the item source, the selection, the columns,
// ScrollIntoView and the SelectionChanged event that the markup hooks.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml.Controls;

namespace CommunityToolkit.WinUI.UI.Controls
{
    public class DataGrid : Control
    {
        public IEnumerable ItemsSource { get; set; }

        public object SelectedItem { get; set; }

        public int SelectedIndex { get; set; } = -1;

        public IList SelectedItems { get; } = new List<object>();

        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();

        // hooked by the markup; raised by nothing, since no one selects a row here
#pragma warning disable CS0067
        public event SelectionChangedEventHandler SelectionChanged;
#pragma warning restore CS0067

        /// <summary>Nothing is shown, so there is nothing to scroll.</summary>
        public void ScrollIntoView(object item, DataGridColumn column)
        {
        }
    }
}
