/*
 * Declares access to WinUI navigation items: the current item, all items or items filtered by page
 * type and title, and setting the current item or page.
 */
using Microsoft.UI.Xaml.Controls;

namespace SolmeRo.Common.Views;

public interface INavigation
{
    NavigationViewItem GetCurrentNavigationViewItem();

    List<NavigationViewItem> GetNavigationViewItems();

    List<NavigationViewItem> GetNavigationViewItems(Type type);

    List<NavigationViewItem> GetNavigationViewItems(Type type, string title);

    void SetCurrentNavigationViewItem(NavigationViewItem item);

    void SetCurrentPage(Type type);
}
