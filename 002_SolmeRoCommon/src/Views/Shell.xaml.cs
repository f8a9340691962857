/*
 * Hosts the main window: a navigation pane whose menu items carry a page type name in their Tag, a
 * content frame that shows one cached page per type, a status bar area and a light/dark theme kept
 * in step with the local DarkMode setting in both directions. Selecting an item, by user click or
 * by code, goes through SetCurrentNavigationViewItemWithIndex, which resolves the type, reuses or
 * creates the page and calls its navigation hooks by reflection. A flag set during that call stops
 * the pane's own SelectionChanged event from starting a second navigation when the code sets
 * SelectedItem.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Autofac;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.Data.Types.Setting;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SolmeRo.Common.Views;

public sealed partial class Shell : Window, INavigation
{
    private readonly ILocalSettingsService _settingService;
    /// <summary>
    /// True only while SetCurrentNavigationViewItemWithIndex runs, so that setting SelectedItem
    /// there does not re-enter navigation through NavigationView_SelectionChanged.
    /// </summary>
    private bool _calledFromSetCurrentNavigationViewItem;
    private bool _isLightTheme = true;
    /// <summary>
    /// One page instance per page type, created on first visit and reused afterwards, so a page
    /// keeps its state between visits.
    /// </summary>
    private readonly Dictionary<Type, Page> _pages = [];
    public Shell()
    {
        InitializeComponent();

        _settingService = AppCommon.Container.Resolve<ILocalSettingsService>();
        _isLightTheme = !_settingService.DarkMode;
        // A DarkTheme change made elsewhere is applied to this window through SettingChanged.
        _settingService.SettingChanged += SettingChanged;
        ApplyTheme();
    }

    private void SettingChanged(object? sender, SettingsChangedArgs e)
    {
        if (e.Setting.Key.Equals(SettingDefinitions.DarkTheme))
        {
            _isLightTheme = !_settingService.DarkMode;
            ApplyTheme();
        }
    }

    private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
        // Flipping the field and then writing the setting may raise SettingChanged, which
        // recomputes the same value from DarkMode and applies it again.
        _isLightTheme = !_isLightTheme;
        _settingService.DarkMode = !_isLightTheme;
        ApplyTheme();
    }

    private void ApplyTheme()
    {
        Root.RequestedTheme = _isLightTheme ? ElementTheme.Light : ElementTheme.Dark;
    }

    public void AddExtraStatusBarControl(UserControl extraStatusBarUserControl)
    {
        ExtraStatusBarPanel.Children.Add(extraStatusBarUserControl);
    }

    /// <summary>
    /// 添加菜单
    /// </summary>
    public NavigationViewItem AddMenuItem(string text, string tag, IconElement icon, bool toFooter = false)
    {
        NavigationViewItem item = new()
        {
            Content = text,
            Tag = tag,
            Icon = icon
        };
        if (!toFooter)
        {
            NavigationView.MenuItems.Add(item);
        }
        else
        {
            // Footer items are inserted at the front, so adding A and then B to the footer shows B
            // above A.
            NavigationView.FooterMenuItems.Insert(0, item);
        }
        return item;
    }

    /// <summary>
    /// Only builds the item; unlike RegisterMenuItemFromSymbol it is not added to the pane.
    /// </summary>
    public NavigationViewItem GetMenuItem(string menuText, string viewName, Symbol symbol)
    {
        SymbolIcon icon = new(symbol);
        NavigationViewItem item = new()
        {
            Content = menuText,
            Tag = viewName,
            Icon = icon
        };
        return item;
    }

    public void SetPaneOpen(bool open)
    {
        NavigationView.IsPaneOpen = open;
    }

    public bool GetPaneOpen()
    {
        return NavigationView.IsPaneOpen;
    }

    public NavigationViewItem RegisterMenuItemFromBitmap(string menuText, string viewName, string iconName, bool showAsMonochrome, bool toFooter = false)
    {
        BitmapIcon icon = new()
        {
            UriSource = new Uri("ms-appx:///Assets/" + iconName),
            ShowAsMonochrome = showAsMonochrome
        };
        return AddMenuItem(menuText, viewName, icon, toFooter);
    }

    public NavigationViewItem RegisterMenuItemFromSymbol(string menuText, string viewName, Symbol symbol, bool toFooter = false)
    {
        SymbolIcon icon = new(symbol);
        return AddMenuItem(menuText, viewName, icon, toFooter);
    }

    public void RemoveMenuItem(string menuText)
    {
        // Matches are collected first and removed afterwards because the menu collection cannot be
        // changed while it is being enumerated; the same list is then cleared and reused for the
        // footer items.
        List<NavigationViewItem> toRemove = [];
        foreach (NavigationViewItem item in NavigationView.MenuItems)
        {
            if ((string)item.Content == menuText)
            {
                toRemove.Add(item);
            }
        }
        foreach (NavigationViewItem item in toRemove)
        {
            NavigationView.MenuItems.Remove(item);
        }
        toRemove.Clear();
        foreach (NavigationViewItem item in NavigationView.FooterMenuItems)
        {
            if ((string)item.Content == menuText)
            {
                toRemove.Add(item);
            }
        }
        foreach (NavigationViewItem item in toRemove)
        {
            NavigationView.FooterMenuItems.Remove(item);
        }
    }

    public void SetCurrentNavigationViewItemWithIndex(NavigationViewItem item, int index)
    {
        _calledFromSetCurrentNavigationViewItem = true;
        try
        {
            if (item == null) return;
            if (item.Tag == null) return;
            // A bare full name without an assembly is found by Type.GetType only in the calling
            // assembly or the core library, so other loaded assemblies are scanned by FullName as
            // a fallback.
            Type? type = Type.GetType(item.Tag.ToString());
            if (type == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // The inner break leaves only the type loop, so this check stops the assembly
                    // loop once a match has been found.
                    if (type != null) break;
                    foreach (Type t in assembly.GetTypes())
                    {
                        if (t.FullName == item.Tag.ToString())
                        {
                            type = t;
                            break;
                        }
                    }
                }
            }
            // An item whose Tag names no loaded type is ignored, and the current page stays shown.
            if (type == null) return;
            Page? page = null;
            if (_pages.ContainsKey(type))
            {
                page = _pages[type];
            }
            else
            {
                // Needs a public parameterless constructor on the page type.
                page = (Page)Activator.CreateInstance(type);
                _pages.Add(type, page);
            }
            if (page == null) return;
            if (ContentFrame.Content is Page oldPage)
            {
                // OnNavigatedFrom and OnNavigatedTo are protected on Page, so they are reached by
                // reflection because pages are set directly as frame content instead of being
                // navigated to; any exception from these hooks is swallowed so that navigation
                // still completes.
                MethodInfo? onNavigatedFrom = typeof(Page).GetMethod("OnNavigatedFrom", BindingFlags.NonPublic | BindingFlags.Instance);
                try
                {
                    onNavigatedFrom?.Invoke(oldPage, [Microsoft.UI.Xaml.Navigation.NavigationEventArgs.FromAbi(IntPtr.Zero)]);
                }
                catch (Exception)
                {
                }

            }
            ContentFrame.Content = page;
            NavigationView.Header = item.Content;
            NavigationView.SelectedItem = item;
            MethodInfo? onNavigatedTo = typeof(Page).GetMethod("OnNavigatedTo", BindingFlags.NonPublic | BindingFlags.Instance);
            if (onNavigatedTo != null)
            {
                try
                {
                    onNavigatedTo.Invoke(page, [Microsoft.UI.Xaml.Navigation.NavigationEventArgs.FromAbi(IntPtr.Zero)]);
                }
                catch (Exception)
                {
                }
            }
            // An optional public OnSetTabIndex(int) on the page receives the index, for example 2
            // from the status bar's system info click and 0 from a normal selection.
            onNavigatedTo = page.GetType().GetMethod("OnSetTabIndex", BindingFlags.Public | BindingFlags.Instance);
            if (onNavigatedTo != null)
            {
                try
                {
                    onNavigatedTo.Invoke(page, [index]);
                }
                catch (Exception)
                {
                }
            }
        }
        finally
        {
            _calledFromSetCurrentNavigationViewItem = false;
        }
    }

    /// <summary>
    /// Clears the shown page without removing anything from the page cache.
    /// </summary>
    public void SetNoPageActive()
    {
        ContentFrame.Content = null;
        NavigationView.Header = string.Empty;
        NavigationView.SelectedItem = null;
    }

    /// <summary>
    /// Returns top-level menu items, then footer items, then the direct children of all of them;
    /// items nested two levels deep or more are not included.
    /// </summary>
    public List<NavigationViewItem> GetNavigationViewItems()
    {
        List<NavigationViewItem> items = [];
        List<NavigationViewItem> firstLayerItems = [.. NavigationView.MenuItems.Select(i => (NavigationViewItem)i)];
        firstLayerItems.AddRange(NavigationView.FooterMenuItems.Select(i => (NavigationViewItem)i));
        items.AddRange(firstLayerItems);
        foreach (NavigationViewItem firstLayerItem in firstLayerItems)
        {
            items.AddRange(firstLayerItem.MenuItems.Select(i => (NavigationViewItem)i));
        }
        return items;
    }

    public List<NavigationViewItem> GetNavigationViewItems(Type type)
    {
        // Matches by comparing each item's Tag text with the type's full name, the same form the
        // navigation code resolves.
        return GetNavigationViewItems().Where(i => i.Tag.ToString() == type.FullName).ToList();
    }

    public List<NavigationViewItem> GetNavigationViewItems(Type type, string title)
    {
        return GetNavigationViewItems(type).Where(ni => ni.Content.ToString() == title).ToList();
    }

    public void SetCurrentNavigationViewItem(NavigationViewItem item)
    {
        SetCurrentNavigationViewItemWithIndex(item, 0);
    }

    public NavigationViewItem GetCurrentNavigationViewItem()
    {
        return NavigationView.SelectedItem as NavigationViewItem;
    }

    /// <summary>
    /// Navigates the frame directly, bypassing the page cache, the header and the selected menu
    /// item.
    /// </summary>
    public void SetCurrentPage(Type type)
    {
        ContentFrame.Navigate(type);
    }

    private void NavigationView_Loaded(object sender, RoutedEventArgs e)
    {
        // Sets a global flag that other code can check before it uses the navigation pane.
        AppCommon.NavigationViewLoaded = true;
    }

    private void NavigationView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        // A selection set by SetCurrentNavigationViewItemWithIndex is already being handled there.
        if (_calledFromSetCurrentNavigationViewItem)
        {
            return;
        }
        // A user selection always opens the page with tab index 0.
        SetCurrentNavigationViewItem(args.SelectedItemContainer as NavigationViewItem);
    }
}
