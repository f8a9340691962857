/*
 * Hosts the main window: a NavigationView whose items carry a page type's full name in Tag, and a
 * content frame that shows one cached page instance per type. Selecting an item, whether from the
 * SelectionChanged handler or a direct call to SetCurrentNavigationViewItemWithIndex, resolves the
 * Tag to a Type, creates or reuses the page, and invokes the page's protected
 * OnNavigatedFrom/OnNavigatedTo and an optional public OnSetTabIndex through reflection. The
 * light/dark state lives in _isLightTheme and follows the DarkTheme setting, both when the toggle
 * is clicked and when the setting changes. The settings service comes from AppCommon.Container in
 * the constructor, so that container must be built before the window is created.
 */
using Autofac;
using SolmeRo.CommonBL.Services;
using SolmeRo.Common.Setting;
using SolmeRo.Common.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.ViewManagement;

namespace SolmeRo.Common.Views;

public sealed partial class Shell : Window, INavigation
{
    private readonly ILocalSettingsService _settingService;
    public Shell()
    {
        this.InitializeComponent();

        _settingService = AppCommon.Container.Resolve<ILocalSettingsService>();
        // The stored setting is read before ApplyTheme runs, so the window opens in the saved
        // theme rather than the field's default of light.
        _isLightTheme = !IsDarkMode();
        _settingService.SettingChanged += SettingChanged;
        ApplyTheme();
    }
    
    public void AddExtraStatusBarControl(UserControl extraStatusBarUserControl)
    {
        ExtraStatusBarPanel.Children.Add(extraStatusBarUserControl);
    }

    private bool IsDarkMode()
    {
        return _settingService.GetBoolValue(SettingDefinitions.DarkTheme);
    }

    private void SetDarkMode(bool darkMode)
    {
        _settingService.SetBoolValue(SettingDefinitions.DarkTheme, darkMode);
    }

    private void SettingChanged(object sender, SettingsChangedArgs e)
    {
        // Only the DarkTheme key changes the theme; every other setting change is ignored.
        if (e.Setting.Key.Equals(SettingDefinitions.DarkTheme))
        {
            _isLightTheme = !IsDarkMode();
            ApplyTheme();
        }            
    }    

    private bool _isLightTheme = true;
    /// <summary>
    /// Flips the local flag, stores its inverse as the dark setting, then applies it; e.g.
    /// _isLightTheme true becomes false, DarkTheme is stored as true, and Root switches to Dark.
    /// </summary>
    private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
        _isLightTheme = !_isLightTheme;
        SetDarkMode(!_isLightTheme);
        ApplyTheme();
    }

    private void ApplyTheme()
    {
        Root.RequestedTheme = _isLightTheme ? ElementTheme.Light : ElementTheme.Dark;
    }

    /// <summary>
    /// Page instances keyed by page type; each type is created once with its parameterless
    /// constructor and the same instance is shown again on later navigation.
    /// </summary>
    Dictionary<Type, Page> _pages = new();
    public NavigationViewItem AddMenuItem(string text, string tag, IconElement icon, bool toFooter = false)
    {
        NavigationViewItem ni = new NavigationViewItem
        {
            Content = text,
            Tag = tag,
            Icon = icon,
        };

        // Main items are appended in call order, while footer items are inserted at index 0, so
        // the footer item added last appears first.
        if (!toFooter)
        {
            NavigationView.MenuItems.Add(ni);
        }
        else
        {
            NavigationView.FooterMenuItems.Insert(0, ni);
        }
        return ni;
    }


    /// <summary>
    /// Builds an item without adding it to any menu; the caller decides where it goes.
    /// </summary>
    public NavigationViewItem GetMenuItem(string menuText, string viewName, Symbol symbol)
    {
        SymbolIcon icon = new SymbolIcon(symbol);
        return new NavigationViewItem
        {
            Content = menuText,
            Tag = viewName,
            Icon = icon,
        };
    }

    public bool GetPaneOpen()
    {
        return this.NavigationView.IsPaneOpen;
    }

    public NavigationViewItem RegisterMenuItemFromBitmap(string menuText, string viewName, string iconName, bool showAsMonochrome, bool toFooter = false)
    {
        BitmapIcon icon = new BitmapIcon()
        {
            UriSource = new Uri("ms-appx:///Assets/" + iconName),
            ShowAsMonochrome = showAsMonochrome
        };

        return AddMenuItem(menuText, viewName, icon, toFooter);
    }

    public NavigationViewItem RegisterMenuItemFromSymbol(string menuText, string viewName, Symbol symbol, bool toFooter = false)
    {
        var icon = new SymbolIcon(symbol);
        return AddMenuItem(menuText, viewName, icon, toFooter);
    }

    /// <summary>
    /// The group has no Tag, so selecting it makes navigation return early; callers add children to
    /// its MenuItems.
    /// </summary>
    public NavigationViewItem RegisterMenuItemGroup(string menuText, Symbol symbol)
    {
        var icon = new SymbolIcon(symbol);
        NavigationViewItem parent = new NavigationViewItem
        {
            Content = menuText,
            Icon = icon,
            IsExpanded = true
        };
        this.NavigationView.MenuItems.Add(parent);

        return parent;
    }

    /// <summary>
    /// Removes every top-level and footer item whose Content equals menuText, duplicates included;
    /// children of groups are not searched. Matches are collected first because removing from a
    /// collection while a foreach walks it breaks the enumeration.
    /// </summary>
    public void RemoveMenuItem(string menuText)
    {
        List<NavigationViewItem> list = new List<NavigationViewItem>();

        foreach (var i in this.NavigationView.MenuItems)
        {
            if ((string)((NavigationViewItem)i).Content == menuText)
            {
                list.Add((NavigationViewItem)i);
            }
        }
        foreach (var item in list)
        {
            this.NavigationView.MenuItems.Remove(item);
        }
        list.Clear();
        foreach (var i in this.NavigationView.FooterMenuItems)
        {
            if ((string)((NavigationViewItem)i).Content == menuText)
            {
                list.Add((NavigationViewItem)i);
            }
        }
        foreach (var item in list)
        {
            this.NavigationView.FooterMenuItems.Remove(item);
        }
    }
    /// <summary>
    /// True only while SetCurrentNavigationViewItemWithIndex runs, so its own SelectedItem
    /// assignment does not re-enter through NavigationView_SelectionChanged.
    /// </summary>
    bool _calledFromSetCurrentNavigationViewItem;
    public void SetCurrentNavigationViewItemWithIndex(NavigationViewItem item, int index)
    {
        _calledFromSetCurrentNavigationViewItem = true;
        try
        {
            if (item == null) return;
            if (item.Tag == null) return;
            var type = Type.GetType(item.Tag.ToString());
            // Type.GetType with a bare full name only looks in the calling assembly and the core
            // library, so page types in other assemblies are found by scanning every loaded
            // assembly for a matching FullName.
            if (type == null)
            {
                // Search all loaded assemblies for a type with matching FullName
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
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
            if (type == null) return;

            Page page = null;
            if (_pages.ContainsKey(type))
            {
                page = _pages[type];
            }
            else
            {
                page = (Page)Activator.CreateInstance(type);
                _pages.Add(type, page);
            }
            if (page == null) return;

            // The page being replaced is told it is left before the new one is shown.
            var p = this.ContentFrame.Content as Page;
            if (p != null)
            {
                // OnNavigatedFrom and OnNavigatedTo are protected on Page, so they are reached
                // through NonPublic reflection; the args are built from a zero pointer, and any
                // exception thrown by the call is swallowed so navigation continues.
                var onleave = typeof(Page).GetMethod("OnNavigatedFrom", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                try
                {
                    onleave.Invoke(p, new Microsoft.UI.Xaml.Navigation.NavigationEventArgs[] { Microsoft.UI.Xaml.Navigation.NavigationEventArgs.FromAbi(IntPtr.Zero) });
                }
                catch (Exception) { }
            }

            this.ContentFrame.Content = page;
            this.NavigationView.Header = item.Content;
            this.NavigationView.SelectedItem = item;

            var m = typeof(Page).GetMethod("OnNavigatedTo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (m != null)
            {
                try
                {
                    m.Invoke(page, new Microsoft.UI.Xaml.Navigation.NavigationEventArgs[] { Microsoft.UI.Xaml.Navigation.NavigationEventArgs.FromAbi(IntPtr.Zero) });
                }
                catch (Exception) { }
            }
            // A page can declare a public OnSetTabIndex taking the index; e.g.
            // SetCurrentNavigationViewItem passes 0, the status bar passes 2. Pages without it
            // simply skip this step.
            m = page.GetType().GetMethod("OnSetTabIndex", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (m != null)
            {
                try
                {
                    m.Invoke(page, new object[] { index });
                }
                catch (Exception) { }
            }
        }
        finally
        {
            // Runs on every exit, including the early returns, so user selections are never left
            // ignored.
            _calledFromSetCurrentNavigationViewItem = false;
        }
    }

    public void SetNoPageActive()
    {
        this.ContentFrame.Content = null;
        this.NavigationView.Header = string.Empty;
        this.NavigationView.SelectedItem = null;
    }

    public void SetPaneOpen(bool open)
    {
        this.NavigationView.IsPaneOpen = open;
    }

    /// <summary>
    /// Returns top-level and footer items first, then the direct children of each; children nested
    /// deeper than one level are not included.
    /// </summary>
    public List<NavigationViewItem> GetNavigationViewItems()
    {
        List<NavigationViewItem> list = new List<NavigationViewItem>();

        var l = this.NavigationView.MenuItems.Select(i => (NavigationViewItem)i).ToList();
        l.AddRange(this.NavigationView.FooterMenuItems.Select(i => (NavigationViewItem)i));
        list.AddRange(l);

        foreach (var item in l)
        {
            list.AddRange(item.MenuItems.Select(i => (NavigationViewItem)i));
        }

        return list;
    }

    public List<NavigationViewItem> GetNavigationViewItems(Type type)
    {
        // Matches on the Tag string equal to the type's full name, the same form navigation
        // resolves.
        return GetNavigationViewItems().Where(i => i.Tag?.ToString() == type.FullName).ToList();
    }
    public List<NavigationViewItem> GetNavigationViewItems(Type type, string title)
    {
        return GetNavigationViewItems(type).Where(ni => ni.Content.ToString() == title).ToList();
    }
    public void SetCurrentNavigationViewItem(NavigationViewItem? item)
    {
        SetCurrentNavigationViewItemWithIndex(item, 0);
    }

    public NavigationViewItem? GetCurrentNavigationViewItem()
    {
        return NavigationView.SelectedItem as NavigationViewItem;
    }

    /// <summary>
    /// Uses Frame.Navigate directly, bypassing the page cache, the menu selection and the header.
    /// </summary>
    public void SetCurrentPage(Type type)
    {
        ContentFrame.Navigate(type);
    }

    private void NavigationView_Loaded(object sender, RoutedEventArgs e)
    {
        AppCommon.NavigationViewLoaded = true;
    }

    private void NavigationView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        if (_calledFromSetCurrentNavigationViewItem) return;
        SetCurrentNavigationViewItem(args.SelectedItemContainer as NavigationViewItem);
    }
}
