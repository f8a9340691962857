#pragma warning disable 1591

namespace SolmeRo.Common.Common_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2310")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember xamlMember = null;

            switch (longMemberName)
            {
            
                case "Windows.UI.Color.A":
                global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "A",  "Byte");
                xamlMember.Getter = get_0_Color_A;
                xamlMember.Setter = set_0_Color_A;
                break;
                case "Windows.UI.Color.R":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "R",  "Byte");
                xamlMember.Getter = get_1_Color_R;
                xamlMember.Setter = set_1_Color_R;
                break;
                case "Windows.UI.Color.G":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "G",  "Byte");
                xamlMember.Getter = get_2_Color_G;
                xamlMember.Setter = set_2_Color_G;
                break;
                case "Windows.UI.Color.B":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "B",  "Byte");
                xamlMember.Getter = get_3_Color_B;
                xamlMember.Setter = set_3_Color_B;
                break;
                case "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.XamlControlsResources");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "UseCompactResources",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_4_XamlControlsResources_UseCompactResources;
                xamlMember.Setter = set_4_XamlControlsResources_UseCompactResources;
                break;
                case "CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter.TrueValue":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TrueValue",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_5_BoolToObjectConverter_TrueValue;
                xamlMember.Setter = set_5_BoolToObjectConverter_TrueValue;
                break;
                case "CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter.FalseValue":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "FalseValue",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_6_BoolToObjectConverter_FalseValue;
                xamlMember.Setter = set_6_BoolToObjectConverter_FalseValue;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.TabItems":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TabItems",  "System.Collections.Generic.IList`1<Object>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_7_TabView_TabItems;
                xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.IsAddTabButtonVisible":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsAddTabButtonVisible",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_8_TabView_IsAddTabButtonVisible;
                xamlMember.Setter = set_8_TabView_IsAddTabButtonVisible;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.AddTabButtonCommand":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "AddTabButtonCommand",  "System.Windows.Input.ICommand");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_9_TabView_AddTabButtonCommand;
                xamlMember.Setter = set_9_TabView_AddTabButtonCommand;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.AddTabButtonCommandParameter":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "AddTabButtonCommandParameter",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_10_TabView_AddTabButtonCommandParameter;
                xamlMember.Setter = set_10_TabView_AddTabButtonCommandParameter;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.AllowDropTabs":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "AllowDropTabs",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_11_TabView_AllowDropTabs;
                xamlMember.Setter = set_11_TabView_AllowDropTabs;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.CanDragTabs":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CanDragTabs",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_12_TabView_CanDragTabs;
                xamlMember.Setter = set_12_TabView_CanDragTabs;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.CanReorderTabs":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CanReorderTabs",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_13_TabView_CanReorderTabs;
                xamlMember.Setter = set_13_TabView_CanReorderTabs;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.CloseButtonOverlayMode":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CloseButtonOverlayMode",  "Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_14_TabView_CloseButtonOverlayMode;
                xamlMember.Setter = set_14_TabView_CloseButtonOverlayMode;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.SelectedIndex":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectedIndex",  "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_15_TabView_SelectedIndex;
                xamlMember.Setter = set_15_TabView_SelectedIndex;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.SelectedItem":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectedItem",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_16_TabView_SelectedItem;
                xamlMember.Setter = set_16_TabView_SelectedItem;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.TabItemTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TabItemTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_17_TabView_TabItemTemplate;
                xamlMember.Setter = set_17_TabView_TabItemTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.TabItemTemplateSelector":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TabItemTemplateSelector",  "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_18_TabView_TabItemTemplateSelector;
                xamlMember.Setter = set_18_TabView_TabItemTemplateSelector;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.TabItemsSource":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TabItemsSource",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_19_TabView_TabItemsSource;
                xamlMember.Setter = set_19_TabView_TabItemsSource;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.TabStripFooter":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TabStripFooter",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_20_TabView_TabStripFooter;
                xamlMember.Setter = set_20_TabView_TabStripFooter;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.TabStripFooterTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TabStripFooterTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_21_TabView_TabStripFooterTemplate;
                xamlMember.Setter = set_21_TabView_TabStripFooterTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.TabStripHeader":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TabStripHeader",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_22_TabView_TabStripHeader;
                xamlMember.Setter = set_22_TabView_TabStripHeader;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.TabStripHeaderTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TabStripHeaderTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_23_TabView_TabStripHeaderTemplate;
                xamlMember.Setter = set_23_TabView_TabStripHeaderTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.TabView.TabWidthMode":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TabWidthMode",  "Microsoft.UI.Xaml.Controls.TabViewWidthMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_24_TabView_TabWidthMode;
                xamlMember.Setter = set_24_TabView_TabWidthMode;
                break;
                case "Microsoft.UI.Xaml.Controls.TabViewItem.Header":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Header",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_25_TabViewItem_Header;
                xamlMember.Setter = set_25_TabViewItem_Header;
                break;
                case "Microsoft.UI.Xaml.Controls.TabViewItem.IsClosable":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsClosable",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_26_TabViewItem_IsClosable;
                xamlMember.Setter = set_26_TabViewItem_IsClosable;
                break;
                case "Microsoft.UI.Xaml.Controls.TabViewItem.HeaderTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "HeaderTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_27_TabViewItem_HeaderTemplate;
                xamlMember.Setter = set_27_TabViewItem_HeaderTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.TabViewItem.IconSource":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IconSource",  "Microsoft.UI.Xaml.Controls.IconSource");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_28_TabViewItem_IconSource;
                xamlMember.Setter = set_28_TabViewItem_IconSource;
                break;
                case "Microsoft.UI.Xaml.Controls.TabViewItem.TabViewTemplateSettings":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TabViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TabViewTemplateSettings",  "Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_29_TabViewItem_TabViewTemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.ItemsSource":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ItemsSource",  "System.Collections.IEnumerable");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_30_DataGrid_ItemsSource;
                xamlMember.Setter = set_30_DataGrid_ItemsSource;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.SelectedItem":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectedItem",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_31_DataGrid_SelectedItem;
                xamlMember.Setter = set_31_DataGrid_SelectedItem;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.ClipboardCopyMode":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ClipboardCopyMode",  "CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_32_DataGrid_ClipboardCopyMode;
                xamlMember.Setter = set_32_DataGrid_ClipboardCopyMode;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.AutoGenerateColumns":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "AutoGenerateColumns",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_33_DataGrid_AutoGenerateColumns;
                xamlMember.Setter = set_33_DataGrid_AutoGenerateColumns;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.CanUserSortColumns":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CanUserSortColumns",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_34_DataGrid_CanUserSortColumns;
                xamlMember.Setter = set_34_DataGrid_CanUserSortColumns;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.SelectionMode":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectionMode",  "CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_35_DataGrid_SelectionMode;
                xamlMember.Setter = set_35_DataGrid_SelectionMode;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.IsReadOnly":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsReadOnly",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_36_DataGrid_IsReadOnly;
                xamlMember.Setter = set_36_DataGrid_IsReadOnly;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.VerticalScrollBarVisibility":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "VerticalScrollBarVisibility",  "Microsoft.UI.Xaml.Controls.ScrollBarVisibility");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_37_DataGrid_VerticalScrollBarVisibility;
                xamlMember.Setter = set_37_DataGrid_VerticalScrollBarVisibility;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.HorizontalScrollBarVisibility":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "HorizontalScrollBarVisibility",  "Microsoft.UI.Xaml.Controls.ScrollBarVisibility");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_38_DataGrid_HorizontalScrollBarVisibility;
                xamlMember.Setter = set_38_DataGrid_HorizontalScrollBarVisibility;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.Columns":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Columns",  "System.Collections.ObjectModel.ObservableCollection`1<CommunityToolkit.WinUI.UI.Controls.DataGridColumn>");
                xamlMember.Getter = get_39_DataGrid_Columns;
                xamlMember.SetIsReadOnly();
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.ActualWidth":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ActualWidth",  "Double");
                xamlMember.Getter = get_40_DataGridColumn_ActualWidth;
                xamlMember.SetIsReadOnly();
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.CanUserReorder":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CanUserReorder",  "Boolean");
                xamlMember.Getter = get_41_DataGridColumn_CanUserReorder;
                xamlMember.Setter = set_41_DataGridColumn_CanUserReorder;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.CanUserResize":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CanUserResize",  "Boolean");
                xamlMember.Getter = get_42_DataGridColumn_CanUserResize;
                xamlMember.Setter = set_42_DataGridColumn_CanUserResize;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.CanUserSort":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CanUserSort",  "Boolean");
                xamlMember.Getter = get_43_DataGridColumn_CanUserSort;
                xamlMember.Setter = set_43_DataGridColumn_CanUserSort;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.CellStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CellStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.Getter = get_44_DataGridColumn_CellStyle;
                xamlMember.Setter = set_44_DataGridColumn_CellStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.ClipboardContentBinding":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ClipboardContentBinding",  "Microsoft.UI.Xaml.Data.Binding");
                xamlMember.Getter = get_45_DataGridColumn_ClipboardContentBinding;
                xamlMember.Setter = set_45_DataGridColumn_ClipboardContentBinding;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.DisplayIndex":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "DisplayIndex",  "Int32");
                xamlMember.Getter = get_46_DataGridColumn_DisplayIndex;
                xamlMember.Setter = set_46_DataGridColumn_DisplayIndex;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.DragIndicatorStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "DragIndicatorStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.Getter = get_47_DataGridColumn_DragIndicatorStyle;
                xamlMember.Setter = set_47_DataGridColumn_DragIndicatorStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.HeaderStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "HeaderStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.Getter = get_48_DataGridColumn_HeaderStyle;
                xamlMember.Setter = set_48_DataGridColumn_HeaderStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.Header":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Header",  "Object");
                xamlMember.Getter = get_49_DataGridColumn_Header;
                xamlMember.Setter = set_49_DataGridColumn_Header;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.IsAutoGenerated":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsAutoGenerated",  "Boolean");
                xamlMember.Getter = get_50_DataGridColumn_IsAutoGenerated;
                xamlMember.SetIsReadOnly();
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.IsFrozen":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsFrozen",  "Boolean");
                xamlMember.Getter = get_51_DataGridColumn_IsFrozen;
                xamlMember.SetIsReadOnly();
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.IsReadOnly":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsReadOnly",  "Boolean");
                xamlMember.Getter = get_52_DataGridColumn_IsReadOnly;
                xamlMember.Setter = set_52_DataGridColumn_IsReadOnly;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.MaxWidth":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MaxWidth",  "Double");
                xamlMember.Getter = get_53_DataGridColumn_MaxWidth;
                xamlMember.Setter = set_53_DataGridColumn_MaxWidth;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.MinWidth":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MinWidth",  "Double");
                xamlMember.Getter = get_54_DataGridColumn_MinWidth;
                xamlMember.Setter = set_54_DataGridColumn_MinWidth;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.SortDirection":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SortDirection",  "System.Nullable`1<CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>");
                xamlMember.Getter = get_55_DataGridColumn_SortDirection;
                xamlMember.Setter = set_55_DataGridColumn_SortDirection;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.Tag":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Tag",  "Object");
                xamlMember.Getter = get_56_DataGridColumn_Tag;
                xamlMember.Setter = set_56_DataGridColumn_Tag;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.Visibility":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Visibility",  "Microsoft.UI.Xaml.Visibility");
                xamlMember.Getter = get_57_DataGridColumn_Visibility;
                xamlMember.Setter = set_57_DataGridColumn_Visibility;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.Width":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Width",  "CommunityToolkit.WinUI.UI.Controls.DataGridLength");
                xamlMember.Getter = get_58_DataGridColumn_Width;
                xamlMember.Setter = set_58_DataGridColumn_Width;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.AlternatingRowBackground":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "AlternatingRowBackground",  "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_59_DataGrid_AlternatingRowBackground;
                xamlMember.Setter = set_59_DataGrid_AlternatingRowBackground;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.AlternatingRowForeground":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "AlternatingRowForeground",  "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_60_DataGrid_AlternatingRowForeground;
                xamlMember.Setter = set_60_DataGrid_AlternatingRowForeground;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.AreRowDetailsFrozen":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "AreRowDetailsFrozen",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_61_DataGrid_AreRowDetailsFrozen;
                xamlMember.Setter = set_61_DataGrid_AreRowDetailsFrozen;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.AreRowGroupHeadersFrozen":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "AreRowGroupHeadersFrozen",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_62_DataGrid_AreRowGroupHeadersFrozen;
                xamlMember.Setter = set_62_DataGrid_AreRowGroupHeadersFrozen;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.CanUserReorderColumns":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CanUserReorderColumns",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_63_DataGrid_CanUserReorderColumns;
                xamlMember.Setter = set_63_DataGrid_CanUserReorderColumns;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.CanUserResizeColumns":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CanUserResizeColumns",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_64_DataGrid_CanUserResizeColumns;
                xamlMember.Setter = set_64_DataGrid_CanUserResizeColumns;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.CellStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CellStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_65_DataGrid_CellStyle;
                xamlMember.Setter = set_65_DataGrid_CellStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.ColumnHeaderHeight":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ColumnHeaderHeight",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_66_DataGrid_ColumnHeaderHeight;
                xamlMember.Setter = set_66_DataGrid_ColumnHeaderHeight;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.ColumnHeaderStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ColumnHeaderStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_67_DataGrid_ColumnHeaderStyle;
                xamlMember.Setter = set_67_DataGrid_ColumnHeaderStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.ColumnWidth":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ColumnWidth",  "CommunityToolkit.WinUI.UI.Controls.DataGridLength");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_68_DataGrid_ColumnWidth;
                xamlMember.Setter = set_68_DataGrid_ColumnWidth;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.DataFetchSize":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "DataFetchSize",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_69_DataGrid_DataFetchSize;
                xamlMember.Setter = set_69_DataGrid_DataFetchSize;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.DragIndicatorStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "DragIndicatorStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_70_DataGrid_DragIndicatorStyle;
                xamlMember.Setter = set_70_DataGrid_DragIndicatorStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.DropLocationIndicatorStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "DropLocationIndicatorStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_71_DataGrid_DropLocationIndicatorStyle;
                xamlMember.Setter = set_71_DataGrid_DropLocationIndicatorStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.FrozenColumnCount":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "FrozenColumnCount",  "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_72_DataGrid_FrozenColumnCount;
                xamlMember.Setter = set_72_DataGrid_FrozenColumnCount;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.GridLinesVisibility":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "GridLinesVisibility",  "CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_73_DataGrid_GridLinesVisibility;
                xamlMember.Setter = set_73_DataGrid_GridLinesVisibility;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.HeadersVisibility":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "HeadersVisibility",  "CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_74_DataGrid_HeadersVisibility;
                xamlMember.Setter = set_74_DataGrid_HeadersVisibility;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.HorizontalGridLinesBrush":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "HorizontalGridLinesBrush",  "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_75_DataGrid_HorizontalGridLinesBrush;
                xamlMember.Setter = set_75_DataGrid_HorizontalGridLinesBrush;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.IsValid":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsValid",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_76_DataGrid_IsValid;
                xamlMember.SetIsReadOnly();
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.IncrementalLoadingThreshold":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IncrementalLoadingThreshold",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_77_DataGrid_IncrementalLoadingThreshold;
                xamlMember.Setter = set_77_DataGrid_IncrementalLoadingThreshold;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.IncrementalLoadingTrigger":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IncrementalLoadingTrigger",  "Microsoft.UI.Xaml.Controls.IncrementalLoadingTrigger");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_78_DataGrid_IncrementalLoadingTrigger;
                xamlMember.Setter = set_78_DataGrid_IncrementalLoadingTrigger;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.MaxColumnWidth":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MaxColumnWidth",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_79_DataGrid_MaxColumnWidth;
                xamlMember.Setter = set_79_DataGrid_MaxColumnWidth;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.MinColumnWidth":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MinColumnWidth",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_80_DataGrid_MinColumnWidth;
                xamlMember.Setter = set_80_DataGrid_MinColumnWidth;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowBackground":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "RowBackground",  "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_81_DataGrid_RowBackground;
                xamlMember.Setter = set_81_DataGrid_RowBackground;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowDetailsTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "RowDetailsTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_82_DataGrid_RowDetailsTemplate;
                xamlMember.Setter = set_82_DataGrid_RowDetailsTemplate;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowDetailsVisibilityMode":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "RowDetailsVisibilityMode",  "CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_83_DataGrid_RowDetailsVisibilityMode;
                xamlMember.Setter = set_83_DataGrid_RowDetailsVisibilityMode;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowForeground":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "RowForeground",  "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_84_DataGrid_RowForeground;
                xamlMember.Setter = set_84_DataGrid_RowForeground;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowHeight":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "RowHeight",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_85_DataGrid_RowHeight;
                xamlMember.Setter = set_85_DataGrid_RowHeight;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowHeaderWidth":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "RowHeaderWidth",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_86_DataGrid_RowHeaderWidth;
                xamlMember.Setter = set_86_DataGrid_RowHeaderWidth;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowHeaderStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "RowHeaderStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_87_DataGrid_RowHeaderStyle;
                xamlMember.Setter = set_87_DataGrid_RowHeaderStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "RowStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_88_DataGrid_RowStyle;
                xamlMember.Setter = set_88_DataGrid_RowStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.SelectedIndex":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectedIndex",  "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_89_DataGrid_SelectedIndex;
                xamlMember.Setter = set_89_DataGrid_SelectedIndex;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.VerticalGridLinesBrush":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "VerticalGridLinesBrush",  "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_90_DataGrid_VerticalGridLinesBrush;
                xamlMember.Setter = set_90_DataGrid_VerticalGridLinesBrush;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.CurrentColumn":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CurrentColumn",  "CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                xamlMember.Getter = get_91_DataGrid_CurrentColumn;
                xamlMember.Setter = set_91_DataGrid_CurrentColumn;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowGroupHeaderPropertyNameAlternative":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "RowGroupHeaderPropertyNameAlternative",  "String");
                xamlMember.Getter = get_92_DataGrid_RowGroupHeaderPropertyNameAlternative;
                xamlMember.Setter = set_92_DataGrid_RowGroupHeaderPropertyNameAlternative;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowGroupHeaderStyles":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "RowGroupHeaderStyles",  "System.Collections.ObjectModel.ObservableCollection`1<Microsoft.UI.Xaml.Style>");
                xamlMember.Getter = get_93_DataGrid_RowGroupHeaderStyles;
                xamlMember.SetIsReadOnly();
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.SelectedItems":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectedItems",  "System.Collections.IList");
                xamlMember.Getter = get_94_DataGrid_SelectedItems;
                xamlMember.SetIsReadOnly();
                break;
                case "CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader.SeparatorBrush":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SeparatorBrush",  "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_95_DataGridColumnHeader_SeparatorBrush;
                xamlMember.Setter = set_95_DataGridColumnHeader_SeparatorBrush;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader.SeparatorVisibility":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SeparatorVisibility",  "Microsoft.UI.Xaml.Visibility");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_96_DataGridColumnHeader_SeparatorVisibility;
                xamlMember.Setter = set_96_DataGridColumnHeader_SeparatorVisibility;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn.Binding":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Binding",  "Microsoft.UI.Xaml.Data.Binding");
                xamlMember.Getter = get_97_DataGridBoundColumn_Binding;
                xamlMember.Setter = set_97_DataGridBoundColumn_Binding;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn.FontFamily":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "FontFamily",  "Microsoft.UI.Xaml.Media.FontFamily");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_98_DataGridTextColumn_FontFamily;
                xamlMember.Setter = set_98_DataGridTextColumn_FontFamily;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn.FontSize":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "FontSize",  "Double");
                xamlMember.Getter = get_99_DataGridTextColumn_FontSize;
                xamlMember.Setter = set_99_DataGridTextColumn_FontSize;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn.FontStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "FontStyle",  "Windows.UI.Text.FontStyle");
                xamlMember.Getter = get_100_DataGridTextColumn_FontStyle;
                xamlMember.Setter = set_100_DataGridTextColumn_FontStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn.FontWeight":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "FontWeight",  "Windows.UI.Text.FontWeight");
                xamlMember.Getter = get_101_DataGridTextColumn_FontWeight;
                xamlMember.Setter = set_101_DataGridTextColumn_FontWeight;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn.Foreground":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Foreground",  "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.Getter = get_102_DataGridTextColumn_Foreground;
                xamlMember.Setter = set_102_DataGridTextColumn_Foreground;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn.ClipboardContentBinding":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ClipboardContentBinding",  "Microsoft.UI.Xaml.Data.Binding");
                xamlMember.Getter = get_103_DataGridBoundColumn_ClipboardContentBinding;
                xamlMember.Setter = set_103_DataGridBoundColumn_ClipboardContentBinding;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn.EditingElementStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "EditingElementStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.Getter = get_104_DataGridBoundColumn_EditingElementStyle;
                xamlMember.Setter = set_104_DataGridBoundColumn_EditingElementStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn.ElementStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ElementStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.Getter = get_105_DataGridBoundColumn_ElementStyle;
                xamlMember.Setter = set_105_DataGridBoundColumn_ElementStyle;
                break;
                case "CommunityToolkit.WinUI.UI.Controls.DataGridCheckBoxColumn.IsThreeState":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridCheckBoxColumn");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsThreeState",  "Boolean");
                xamlMember.Getter = get_106_DataGridCheckBoxColumn_IsThreeState;
                xamlMember.Setter = set_106_DataGridCheckBoxColumn_IsThreeState;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.IsIndeterminate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsIndeterminate",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_107_ProgressBar_IsIndeterminate;
                xamlMember.Setter = set_107_ProgressBar_IsIndeterminate;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowError":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ShowError",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_108_ProgressBar_ShowError;
                xamlMember.Setter = set_108_ProgressBar_ShowError;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowPaused":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ShowPaused",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_109_ProgressBar_ShowPaused;
                xamlMember.Setter = set_109_ProgressBar_ShowPaused;
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.TemplateSettings":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TemplateSettings",  "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
                xamlMember.Getter = get_110_ProgressBar_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
                case "SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector.SelectTextSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectTextSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_111_SettingsDataTemplateSelector_SelectTextSettingTemplate;
                xamlMember.Setter = set_111_SettingsDataTemplateSelector_SelectTextSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector.SelectMultilineSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectMultilineSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_112_SettingsDataTemplateSelector_SelectMultilineSettingTemplate;
                xamlMember.Setter = set_112_SettingsDataTemplateSelector_SelectMultilineSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector.SelectBoolSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectBoolSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_113_SettingsDataTemplateSelector_SelectBoolSettingTemplate;
                xamlMember.Setter = set_113_SettingsDataTemplateSelector_SelectBoolSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector.SelectNumericSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectNumericSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_114_SettingsDataTemplateSelector_SelectNumericSettingTemplate;
                xamlMember.Setter = set_114_SettingsDataTemplateSelector_SelectNumericSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector.SelectPasswordSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectPasswordSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_115_SettingsDataTemplateSelector_SelectPasswordSettingTemplate;
                xamlMember.Setter = set_115_SettingsDataTemplateSelector_SelectPasswordSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector.SelectOptionsSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectOptionsSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_116_SettingsDataTemplateSelector_SelectOptionsSettingTemplate;
                xamlMember.Setter = set_116_SettingsDataTemplateSelector_SelectOptionsSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector.SelectFolderSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectFolderSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_117_SettingsDataTemplateSelector_SelectFolderSettingTemplate;
                xamlMember.Setter = set_117_SettingsDataTemplateSelector_SelectFolderSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector.SelectActionSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingEditors.SettingsDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectActionSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_118_SettingsDataTemplateSelector_SelectActionSettingTemplate;
                xamlMember.Setter = set_118_SettingsDataTemplateSelector_SelectActionSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingsItems.SettingsListItemDataTemplateSelector.TextSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingsItems.SettingsListItemDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TextSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_119_SettingsListItemDataTemplateSelector_TextSettingTemplate;
                xamlMember.Setter = set_119_SettingsListItemDataTemplateSelector_TextSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingsItems.SettingsListItemDataTemplateSelector.BoolSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingsItems.SettingsListItemDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "BoolSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_120_SettingsListItemDataTemplateSelector_BoolSettingTemplate;
                xamlMember.Setter = set_120_SettingsListItemDataTemplateSelector_BoolSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingsItems.SettingsListItemDataTemplateSelector.ActionSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingsItems.SettingsListItemDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ActionSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_121_SettingsListItemDataTemplateSelector_ActionSettingTemplate;
                xamlMember.Setter = set_121_SettingsListItemDataTemplateSelector_ActionSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingsItems.SettingsListItemDataTemplateSelector.PasswordSettingTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingsItems.SettingsListItemDataTemplateSelector");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "PasswordSettingTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_122_SettingsListItemDataTemplateSelector_PasswordSettingTemplate;
                xamlMember.Setter = set_122_SettingsListItemDataTemplateSelector_PasswordSettingTemplate;
                break;
                case "SolmeRo.Common.Views.Settings.SettingsEditorControl.ViewModel":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.Settings.SettingsEditorControl");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ViewModel",  "SolmeRo.Common.ViewModels.SettingsEditorViewModel");
                xamlMember.Getter = get_123_SettingsEditorControl_ViewModel;
                xamlMember.Setter = set_123_SettingsEditorControl_ViewModel;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackButtonVisible":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsBackButtonVisible",  "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_124_NavigationView_IsBackButtonVisible;
                xamlMember.Setter = set_124_NavigationView_IsBackButtonVisible;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsSettingsVisible":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsSettingsVisible",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_125_NavigationView_IsSettingsVisible;
                xamlMember.Setter = set_125_NavigationView_IsSettingsVisible;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItems":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "FooterMenuItems",  "System.Collections.Generic.IList`1<Object>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_126_NavigationView_FooterMenuItems;
                xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.AlwaysShowHeader":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "AlwaysShowHeader",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_127_NavigationView_AlwaysShowHeader;
                xamlMember.Setter = set_127_NavigationView_AlwaysShowHeader;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.AutoSuggestBox":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "AutoSuggestBox",  "Microsoft.UI.Xaml.Controls.AutoSuggestBox");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_128_NavigationView_AutoSuggestBox;
                xamlMember.Setter = set_128_NavigationView_AutoSuggestBox;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.CompactModeThresholdWidth":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CompactModeThresholdWidth",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_129_NavigationView_CompactModeThresholdWidth;
                xamlMember.Setter = set_129_NavigationView_CompactModeThresholdWidth;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.CompactPaneLength":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CompactPaneLength",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_130_NavigationView_CompactPaneLength;
                xamlMember.Setter = set_130_NavigationView_CompactPaneLength;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.ContentOverlay":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ContentOverlay",  "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_131_NavigationView_ContentOverlay;
                xamlMember.Setter = set_131_NavigationView_ContentOverlay;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.DisplayMode":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "DisplayMode",  "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_132_NavigationView_DisplayMode;
                xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.ExpandedModeThresholdWidth":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ExpandedModeThresholdWidth",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_133_NavigationView_ExpandedModeThresholdWidth;
                xamlMember.Setter = set_133_NavigationView_ExpandedModeThresholdWidth;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItemsSource":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "FooterMenuItemsSource",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_134_NavigationView_FooterMenuItemsSource;
                xamlMember.Setter = set_134_NavigationView_FooterMenuItemsSource;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.Header":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Header",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_135_NavigationView_Header;
                xamlMember.Setter = set_135_NavigationView_Header;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.HeaderTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "HeaderTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_136_NavigationView_HeaderTemplate;
                xamlMember.Setter = set_136_NavigationView_HeaderTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackEnabled":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsBackEnabled",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_137_NavigationView_IsBackEnabled;
                xamlMember.Setter = set_137_NavigationView_IsBackEnabled;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneOpen":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsPaneOpen",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_138_NavigationView_IsPaneOpen;
                xamlMember.Setter = set_138_NavigationView_IsPaneOpen;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneToggleButtonVisible":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsPaneToggleButtonVisible",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_139_NavigationView_IsPaneToggleButtonVisible;
                xamlMember.Setter = set_139_NavigationView_IsPaneToggleButtonVisible;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneVisible":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsPaneVisible",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_140_NavigationView_IsPaneVisible;
                xamlMember.Setter = set_140_NavigationView_IsPaneVisible;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsTitleBarAutoPaddingEnabled":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsTitleBarAutoPaddingEnabled",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_141_NavigationView_IsTitleBarAutoPaddingEnabled;
                xamlMember.Setter = set_141_NavigationView_IsTitleBarAutoPaddingEnabled;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MenuItemContainerStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_142_NavigationView_MenuItemContainerStyle;
                xamlMember.Setter = set_142_NavigationView_MenuItemContainerStyle;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyleSelector":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MenuItemContainerStyleSelector",  "Microsoft.UI.Xaml.Controls.StyleSelector");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_143_NavigationView_MenuItemContainerStyleSelector;
                xamlMember.Setter = set_143_NavigationView_MenuItemContainerStyleSelector;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplate":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MenuItemTemplate",  "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_144_NavigationView_MenuItemTemplate;
                xamlMember.Setter = set_144_NavigationView_MenuItemTemplate;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplateSelector":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MenuItemTemplateSelector",  "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_145_NavigationView_MenuItemTemplateSelector;
                xamlMember.Setter = set_145_NavigationView_MenuItemTemplateSelector;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItems":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MenuItems",  "System.Collections.Generic.IList`1<Object>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_146_NavigationView_MenuItems;
                xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemsSource":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MenuItemsSource",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_147_NavigationView_MenuItemsSource;
                xamlMember.Setter = set_147_NavigationView_MenuItemsSource;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.OpenPaneLength":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "OpenPaneLength",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_148_NavigationView_OpenPaneLength;
                xamlMember.Setter = set_148_NavigationView_OpenPaneLength;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.OverflowLabelMode":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "OverflowLabelMode",  "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_149_NavigationView_OverflowLabelMode;
                xamlMember.Setter = set_149_NavigationView_OverflowLabelMode;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneCustomContent":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "PaneCustomContent",  "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_150_NavigationView_PaneCustomContent;
                xamlMember.Setter = set_150_NavigationView_PaneCustomContent;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneDisplayMode":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "PaneDisplayMode",  "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_151_NavigationView_PaneDisplayMode;
                xamlMember.Setter = set_151_NavigationView_PaneDisplayMode;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneFooter":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "PaneFooter",  "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_152_NavigationView_PaneFooter;
                xamlMember.Setter = set_152_NavigationView_PaneFooter;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneHeader":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "PaneHeader",  "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_153_NavigationView_PaneHeader;
                xamlMember.Setter = set_153_NavigationView_PaneHeader;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneTitle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "PaneTitle",  "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_154_NavigationView_PaneTitle;
                xamlMember.Setter = set_154_NavigationView_PaneTitle;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneToggleButtonStyle":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "PaneToggleButtonStyle",  "Microsoft.UI.Xaml.Style");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_155_NavigationView_PaneToggleButtonStyle;
                xamlMember.Setter = set_155_NavigationView_PaneToggleButtonStyle;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.SelectedItem":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectedItem",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_156_NavigationView_SelectedItem;
                xamlMember.Setter = set_156_NavigationView_SelectedItem;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.SelectionFollowsFocus":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectionFollowsFocus",  "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_157_NavigationView_SelectionFollowsFocus;
                xamlMember.Setter = set_157_NavigationView_SelectionFollowsFocus;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.SettingsItem":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SettingsItem",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_158_NavigationView_SettingsItem;
                xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.ShoulderNavigationEnabled":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ShoulderNavigationEnabled",  "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_159_NavigationView_ShoulderNavigationEnabled;
                xamlMember.Setter = set_159_NavigationView_ShoulderNavigationEnabled;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.TemplateSettings":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "TemplateSettings",  "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_160_NavigationView_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
                case "SolmeRo.Common.Views.StatusBarUserControl.ViewModel":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("SolmeRo.Common.Views.StatusBarUserControl");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "ViewModel",  "SolmeRo.Common.ViewModels.StatusBarViewModel");
                xamlMember.Getter = get_161_StatusBarUserControl_ViewModel;
                xamlMember.Setter = set_161_StatusBarUserControl_ViewModel;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.Icon":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Icon",  "Microsoft.UI.Xaml.Controls.IconElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_162_NavigationViewItem_Icon;
                xamlMember.Setter = set_162_NavigationViewItem_Icon;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.CompactPaneLength":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "CompactPaneLength",  "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_163_NavigationViewItem_CompactPaneLength;
                xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.HasUnrealizedChildren":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "HasUnrealizedChildren",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_164_NavigationViewItem_HasUnrealizedChildren;
                xamlMember.Setter = set_164_NavigationViewItem_HasUnrealizedChildren;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.InfoBadge":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "InfoBadge",  "Microsoft.UI.Xaml.Controls.InfoBadge");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_165_NavigationViewItem_InfoBadge;
                xamlMember.Setter = set_165_NavigationViewItem_InfoBadge;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsChildSelected":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsChildSelected",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_166_NavigationViewItem_IsChildSelected;
                xamlMember.Setter = set_166_NavigationViewItem_IsChildSelected;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsExpanded":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsExpanded",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_167_NavigationViewItem_IsExpanded;
                xamlMember.Setter = set_167_NavigationViewItem_IsExpanded;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItems":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MenuItems",  "System.Collections.Generic.IList`1<Object>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_168_NavigationViewItem_MenuItems;
                xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItemsSource":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "MenuItemsSource",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_169_NavigationViewItem_MenuItemsSource;
                xamlMember.Setter = set_169_NavigationViewItem_MenuItemsSource;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.SelectsOnInvoked":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "SelectsOnInvoked",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_170_NavigationViewItem_SelectsOnInvoked;
                xamlMember.Setter = set_170_NavigationViewItem_SelectsOnInvoked;
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItemBase.IsSelected":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsSelected",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_171_NavigationViewItemBase_IsSelected;
                xamlMember.Setter = set_171_NavigationViewItemBase_IsSelected;
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Children":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Children",  "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                xamlMember.Getter = get_172_TreeViewNode_Children;
                xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Content":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Content",  "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_173_TreeViewNode_Content;
                xamlMember.Setter = set_173_TreeViewNode_Content;
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Depth":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Depth",  "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_174_TreeViewNode_Depth;
                xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasChildren":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "HasChildren",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_175_TreeViewNode_HasChildren;
                xamlMember.SetIsReadOnly();
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasUnrealizedChildren":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "HasUnrealizedChildren",  "Boolean");
                xamlMember.Getter = get_176_TreeViewNode_HasUnrealizedChildren;
                xamlMember.Setter = set_176_TreeViewNode_HasUnrealizedChildren;
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "IsExpanded",  "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_177_TreeViewNode_IsExpanded;
                xamlMember.Setter = set_177_TreeViewNode_IsExpanded;
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Parent":
                type = (global::SolmeRo.Common.Common_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember = new global::SolmeRo.Common.Common_XamlTypeInfo.XamlMember(this,  "Parent",  "Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember.Getter = get_178_TreeViewNode_Parent;
                xamlMember.SetIsReadOnly();
                break;
            }
            return xamlMember;
        }
    }
}

#pragma warning restore 1591
