#pragma warning disable 1591

namespace EinkaufsMonitor.EinkaufsMonitor_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2310")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal partial class XamlTypeInfoProvider
    {
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByType.TryGetValue(type, out xamlType))
                {
                    return xamlType;
                }

                int typeIndex = LookupTypeIndexByType(type);
                if (typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }

                global::EinkaufsMonitor.EinkaufsMonitor_XamlTypeInfo.XamlUserType userType = xamlType as global::EinkaufsMonitor.EinkaufsMonitor_XamlTypeInfo.XamlUserType;
                if (xamlType == null || (userType is { IsReturnTypeStub: true, IsLocalType : false }))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType foundXamlType = CheckOtherMetadataProvidersForType(type);
                    if (foundXamlType != null)
                    {
                        if (foundXamlType.IsConstructible || xamlType == null)
                        {
                            xamlType = foundXamlType;
                        }
                    }
                }

                if (xamlType != null)
                {
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }

            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByName.TryGetValue(typeName, out xamlType))
                {
                    return xamlType;
                }

                int typeIndex = LookupTypeIndexByName(typeName);
                if (typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }

                global::EinkaufsMonitor.EinkaufsMonitor_XamlTypeInfo.XamlUserType userType = xamlType as global::EinkaufsMonitor.EinkaufsMonitor_XamlTypeInfo.XamlUserType;
                if (xamlType == null || (userType is { IsReturnTypeStub: true, IsLocalType : false }))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType foundXamlType = CheckOtherMetadataProvidersForName(typeName);
                    if (foundXamlType != null)
                    {
                        if (foundXamlType.IsConstructible || xamlType == null)
                        {
                            xamlType = foundXamlType;
                        }
                    }
                }

                if (xamlType != null)
                {
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }

            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }

            global::Microsoft.UI.Xaml.Markup.IXamlMember xamlMember;
            lock (_xamlMembers)
            {
                if (_xamlMembers.TryGetValue(longMemberName, out xamlMember))
                {
                    return xamlMember;
                }

                xamlMember = CreateXamlMember(longMemberName);
                if (xamlMember != null)
                {
                    _xamlMembers.Add(longMemberName, xamlMember);
                }
            }

            return xamlMember;
        }

        private string[] _typeNameTable;
        private global::System.Type[] _typeTable;
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;

        private void InitTypeTables()
        {
            _typeNameTable = new string[120];
            _typeNameTable[0] = "Microsoft.UI.Xaml.Controls.ProgressBar";
            _typeNameTable[1] = "Microsoft.UI.Xaml.Controls.Primitives.RangeBase";
            _typeNameTable[2] = "Boolean";
            _typeNameTable[3] = "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings";
            _typeNameTable[4] = "Microsoft.UI.Xaml.DependencyObject";
            _typeNameTable[5] = "SolmeRo.Common.AdminToolsWindow";
            _typeNameTable[6] = "Microsoft.UI.Xaml.Window";
            _typeNameTable[7] = "SolmeRo.Common.Views.Converter.DecimalToCurrencyConverter";
            _typeNameTable[8] = "Object";
            _typeNameTable[9] = "SolmeRo.Common.Views.Converter.DecimalToIntegerConverter";
            _typeNameTable[10] = "SolmeRo.Common.Views.Converter.BoolToVisibilityConverter";
            _typeNameTable[11] = "SolmeRo.Common.Views.Converter.DateTimeToDateConverter";
            _typeNameTable[12] = "CommunityToolkit.WinUI.UI.Controls.DataGrid";
            _typeNameTable[13] = "Microsoft.UI.Xaml.Controls.Control";
            _typeNameTable[14] = "System.Collections.IEnumerable";
            _typeNameTable[15] = "CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode";
            _typeNameTable[16] = "System.Enum";
            _typeNameTable[17] = "System.ValueType";
            _typeNameTable[18] = "CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode";
            _typeNameTable[19] = "Microsoft.UI.Xaml.Controls.ScrollBarVisibility";
            _typeNameTable[20] = "System.Collections.ObjectModel.ObservableCollection`1<CommunityToolkit.WinUI.UI.Controls.DataGridColumn>";
            _typeNameTable[21] = "System.Collections.ObjectModel.Collection`1<CommunityToolkit.WinUI.UI.Controls.DataGridColumn>";
            _typeNameTable[22] = "CommunityToolkit.WinUI.UI.Controls.DataGridColumn";
            _typeNameTable[23] = "Double";
            _typeNameTable[24] = "Microsoft.UI.Xaml.Style";
            _typeNameTable[25] = "Microsoft.UI.Xaml.Data.Binding";
            _typeNameTable[26] = "Int32";
            _typeNameTable[27] = "System.Nullable`1<CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>";
            _typeNameTable[28] = "CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection";
            _typeNameTable[29] = "Microsoft.UI.Xaml.Visibility";
            _typeNameTable[30] = "CommunityToolkit.WinUI.UI.Controls.DataGridLength";
            _typeNameTable[31] = "Microsoft.UI.Xaml.Media.Brush";
            _typeNameTable[32] = "CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility";
            _typeNameTable[33] = "CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility";
            _typeNameTable[34] = "Microsoft.UI.Xaml.Controls.IncrementalLoadingTrigger";
            _typeNameTable[35] = "Microsoft.UI.Xaml.DataTemplate";
            _typeNameTable[36] = "CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode";
            _typeNameTable[37] = "String";
            _typeNameTable[38] = "System.Collections.ObjectModel.ObservableCollection`1<Microsoft.UI.Xaml.Style>";
            _typeNameTable[39] = "System.Collections.ObjectModel.Collection`1<Microsoft.UI.Xaml.Style>";
            _typeNameTable[40] = "System.Collections.IList";
            _typeNameTable[41] = "CommunityToolkit.WinUI.UI.Controls.GridSplitter";
            _typeNameTable[42] = "Microsoft.UI.Xaml.UIElement";
            _typeNameTable[43] = "CommunityToolkit.WinUI.UI.Controls.GridSplitter.GridResizeBehavior";
            _typeNameTable[44] = "CommunityToolkit.WinUI.UI.Controls.GridSplitter.GridResizeDirection";
            _typeNameTable[45] = "CommunityToolkit.WinUI.UI.Controls.GridSplitter.GripperCursorType";
            _typeNameTable[46] = "CommunityToolkit.WinUI.UI.Controls.GridSplitter.SplitterCursorBehavior";
            _typeNameTable[47] = "Microsoft.UI.Xaml.Controls.WebView2";
            _typeNameTable[48] = "Microsoft.UI.Xaml.FrameworkElement";
            _typeNameTable[49] = "System.Uri";
            _typeNameTable[50] = "Microsoft.Web.WebView2.Core.CoreWebView2";
            _typeNameTable[51] = "Windows.UI.Color";
            _typeNameTable[52] = "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn";
            _typeNameTable[53] = "CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn";
            _typeNameTable[54] = "Microsoft.UI.Xaml.Media.FontFamily";
            _typeNameTable[55] = "Windows.UI.Text.FontStyle";
            _typeNameTable[56] = "Windows.UI.Text.FontWeight";
            _typeNameTable[57] = "CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader";
            _typeNameTable[58] = "Microsoft.UI.Xaml.Controls.ContentControl";
            _typeNameTable[59] = "CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn";
            _typeNameTable[60] = "CommunityToolkit.WinUI.UI.Controls.DataGridCheckBoxColumn";
            _typeNameTable[61] = "CommunityToolkit.WinUI.UI.Controls.DataGridCell";
            _typeNameTable[62] = "EinkaufsMonitor.Views.BelegDataPage";
            _typeNameTable[63] = "Microsoft.UI.Xaml.Controls.Page";
            _typeNameTable[64] = "Microsoft.UI.Xaml.Controls.UserControl";
            _typeNameTable[65] = "SolmeRo.Common.Views.Converter.InvertBoolConverter";
            _typeNameTable[66] = "SolmeRo.Common.Views.Converter.BoolToErrorBrushConverter";
            _typeNameTable[67] = "EinkaufsMonitor.Views.BelegErfassungPage";
            _typeNameTable[68] = "SolmeRo.Common.Views.Converter.BoolToColorConverter";
            _typeNameTable[69] = "CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter";
            _typeNameTable[70] = "EinkaufsMonitor.Views.Controls.ExtraStatusBarUserControl";
            _typeNameTable[71] = "EinkaufsMonitor.ViewModels.ExtraStatusBarViewModel";
            _typeNameTable[72] = "SolmeRo.Common.ViewModels.ViewModelBase";
            _typeNameTable[73] = "Microsoft.UI.Xaml.Thickness";
            _typeNameTable[74] = "EinkaufsMonitor.Views.Dialog.AktualisierenDialog";
            _typeNameTable[75] = "Microsoft.UI.Xaml.Controls.ContentDialog";
            _typeNameTable[76] = "System.DateTimeOffset";
            _typeNameTable[77] = "EinkaufsMonitor.Views.Dialog.EditRechnungDialog";
            _typeNameTable[78] = "EinkaufsMonitor.ViewModels.Data.BelegData";
            _typeNameTable[79] = "EinkaufsMonitor.BL.Data.Types.HT.Beleg";
            _typeNameTable[80] = "SolmeRo.Common.Data.Types.Base";
            _typeNameTable[81] = "EinkaufsMonitor.Views.Dialog.ExportDialog";
            _typeNameTable[82] = "EinkaufsMonitor.Views.Dialog.MandantenDialog";
            _typeNameTable[83] = "EinkaufsMonitor.Views.Dialog.OrderLicenseDialog";
            _typeNameTable[84] = "EinkaufsMonitor.Views.Dialog.SelectBestellNummerDialog";
            _typeNameTable[85] = "EinkaufsMonitor.Views.Dialog.BestellNummerInfo";
            _typeNameTable[86] = "EinkaufsMonitor.Views.Dialog.SelectLieferantDialog";
            _typeNameTable[87] = "EinkaufsMonitor.BL.Data.Types.LieferantInfos";
            _typeNameTable[88] = "System.Collections.Generic.List`1<EinkaufsMonitor.BL.Data.Types.LieferantInfos>";
            _typeNameTable[89] = "System.Decimal";
            _typeNameTable[90] = "EinkaufsMonitor.Views.Dialog.SelectProjektDialog";
            _typeNameTable[91] = "EinkaufsMonitor.Views.Dialog.ProjektInfo";
            _typeNameTable[92] = "EinkaufsMonitor.Views.Dialog.SelectProjektleitungDialog";
            _typeNameTable[93] = "SolmeRo.Common.Data.Types.User";
            _typeNameTable[94] = "System.Collections.Generic.List`1<SolmeRo.Common.Data.Types.User>";
            _typeNameTable[95] = "System.Collections.Generic.List`1<String>";
            _typeNameTable[96] = "Guid";
            _typeNameTable[97] = "System.DateTime";
            _typeNameTable[98] = "EinkaufsMonitor.Views.Dialog.SetRechnungStatusDialog";
            _typeNameTable[99] = "SolmeRo.Common.Views.Base.MasterBaseControl";
            _typeNameTable[100] = "SolmeRo.Common.Views.Base.DetailBaseControl";
            _typeNameTable[101] = "EinkaufsMonitor.Views.GhMasterDetailPage";
            _typeNameTable[102] = "EinkaufsMonitor.ViewModels.GhMasterDetailViewModel";
            _typeNameTable[103] = "SolmeRo.Common.ViewModels.MasterDetailViewModel`2<EinkaufsMonitor.BL.Data.Types.Grosshaendler, EinkaufsMonitor.ViewModels.DataViewModels.GhDataViewModel>";
            _typeNameTable[104] = "CommunityToolkit.WinUI.UI.Converters.BoolToVisibilityConverter";
            _typeNameTable[105] = "EinkaufsMonitor.Views.Converter.PruefungsStatusToColorConverter";
            _typeNameTable[106] = "EinkaufsMonitor.Views.Converter.KwpStatusToColorConverter";
            _typeNameTable[107] = "EinkaufsMonitor.Views.Converter.EmptyStringToSpaceConverter";
            _typeNameTable[108] = "EinkaufsMonitor.Views.Converter.IsGutschriftToBackgroundConverter";
            _typeNameTable[109] = "EinkaufsMonitor.Views.InvoiceControlPage";
            _typeNameTable[110] = "EinkaufsMonitor.Views.LieferscheinErfassungPage";
            _typeNameTable[111] = "EinkaufsMonitor.Views.MaterialbuchungPage";
            _typeNameTable[112] = "EinkaufsMonitor.Views.Converter.PkStatusToColorConverter";
            _typeNameTable[113] = "EinkaufsMonitor.Views.PreiskontrollePage";
            _typeNameTable[114] = "EinkaufsMonitor.Views.Converter.EingangsStatusToColorConverter";
            _typeNameTable[115] = "EinkaufsMonitor.Views.Converter.BoolToColorConverter";
            _typeNameTable[116] = "EinkaufsMonitor.Views.RechnungsEingangProxy";
            _typeNameTable[117] = "EinkaufsMonitor.Views.RechnungsEingangPage";
            _typeNameTable[118] = "Microsoft.UI.Xaml.Controls.TreeViewNode";
            _typeNameTable[119] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>";

            _typeTable = new global::System.Type[120];
            _typeTable[0] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar);
            _typeTable[1] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase);
            _typeTable[2] = typeof(bool);
            _typeTable[3] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings);
            _typeTable[4] = typeof(global::Microsoft.UI.Xaml.DependencyObject);
            _typeTable[5] = typeof(global::SolmeRo.Common.AdminToolsWindow);
            _typeTable[6] = typeof(global::Microsoft.UI.Xaml.Window);
            _typeTable[7] = typeof(global::SolmeRo.Common.Views.Converter.DecimalToCurrencyConverter);
            _typeTable[8] = typeof(object);
            _typeTable[9] = typeof(global::SolmeRo.Common.Views.Converter.DecimalToIntegerConverter);
            _typeTable[10] = typeof(global::SolmeRo.Common.Views.Converter.BoolToVisibilityConverter);
            _typeTable[11] = typeof(global::SolmeRo.Common.Views.Converter.DateTimeToDateConverter);
            _typeTable[12] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGrid);
            _typeTable[13] = typeof(global::Microsoft.UI.Xaml.Controls.Control);
            _typeTable[14] = typeof(global::System.Collections.IEnumerable);
            _typeTable[15] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode);
            _typeTable[16] = typeof(global::System.Enum);
            _typeTable[17] = typeof(global::System.ValueType);
            _typeTable[18] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode);
            _typeTable[19] = typeof(global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility);
            _typeTable[20] = typeof(global::System.Collections.ObjectModel.ObservableCollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>);
            _typeTable[21] = typeof(global::System.Collections.ObjectModel.Collection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>);
            _typeTable[22] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn);
            _typeTable[23] = typeof(double);
            _typeTable[24] = typeof(global::Microsoft.UI.Xaml.Style);
            _typeTable[25] = typeof(global::Microsoft.UI.Xaml.Data.Binding);
            _typeTable[26] = typeof(int);
            _typeTable[27] = typeof(global::System.Nullable<global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>);
            _typeTable[28] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection);
            _typeTable[29] = typeof(global::Microsoft.UI.Xaml.Visibility);
            _typeTable[30] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridLength);
            _typeTable[31] = typeof(global::Microsoft.UI.Xaml.Media.Brush);
            _typeTable[32] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility);
            _typeTable[33] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility);
            _typeTable[34] = typeof(global::Microsoft.UI.Xaml.Controls.IncrementalLoadingTrigger);
            _typeTable[35] = typeof(global::Microsoft.UI.Xaml.DataTemplate);
            _typeTable[36] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode);
            _typeTable[37] = typeof(string);
            _typeTable[38] = typeof(global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Style>);
            _typeTable[39] = typeof(global::System.Collections.ObjectModel.Collection<global::Microsoft.UI.Xaml.Style>);
            _typeTable[40] = typeof(global::System.Collections.IList);
            _typeTable[41] = typeof(global::CommunityToolkit.WinUI.UI.Controls.GridSplitter);
            _typeTable[42] = typeof(global::Microsoft.UI.Xaml.UIElement);
            _typeTable[43] = typeof(global::CommunityToolkit.WinUI.UI.Controls.GridSplitter.GridResizeBehavior);
            _typeTable[44] = typeof(global::CommunityToolkit.WinUI.UI.Controls.GridSplitter.GridResizeDirection);
            _typeTable[45] = typeof(global::CommunityToolkit.WinUI.UI.Controls.GridSplitter.GripperCursorType);
            _typeTable[46] = typeof(global::CommunityToolkit.WinUI.UI.Controls.GridSplitter.SplitterCursorBehavior);
            _typeTable[47] = typeof(global::Microsoft.UI.Xaml.Controls.WebView2);
            _typeTable[48] = typeof(global::Microsoft.UI.Xaml.FrameworkElement);
            _typeTable[49] = typeof(global::System.Uri);
            _typeTable[50] = typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2);
            _typeTable[51] = typeof(global::Windows.UI.Color);
            _typeTable[52] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn);
            _typeTable[53] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn);
            _typeTable[54] = typeof(global::Microsoft.UI.Xaml.Media.FontFamily);
            _typeTable[55] = typeof(global::Windows.UI.Text.FontStyle);
            _typeTable[56] = typeof(global::Windows.UI.Text.FontWeight);
            _typeTable[57] = typeof(global::CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader);
            _typeTable[58] = typeof(global::Microsoft.UI.Xaml.Controls.ContentControl);
            _typeTable[59] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn);
            _typeTable[60] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridCheckBoxColumn);
            _typeTable[61] = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridCell);
            _typeTable[62] = typeof(global::EinkaufsMonitor.Views.BelegDataPage);
            _typeTable[63] = typeof(global::Microsoft.UI.Xaml.Controls.Page);
            _typeTable[64] = typeof(global::Microsoft.UI.Xaml.Controls.UserControl);
            _typeTable[65] = typeof(global::SolmeRo.Common.Views.Converter.InvertBoolConverter);
            _typeTable[66] = typeof(global::SolmeRo.Common.Views.Converter.BoolToErrorBrushConverter);
            _typeTable[67] = typeof(global::EinkaufsMonitor.Views.BelegErfassungPage);
            _typeTable[68] = typeof(global::SolmeRo.Common.Views.Converter.BoolToColorConverter);
            _typeTable[69] = typeof(global::CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter);
            _typeTable[70] = typeof(global::EinkaufsMonitor.Views.Controls.ExtraStatusBarUserControl);
            _typeTable[71] = typeof(global::EinkaufsMonitor.ViewModels.ExtraStatusBarViewModel);
            _typeTable[72] = typeof(global::SolmeRo.Common.ViewModels.ViewModelBase);
            _typeTable[73] = typeof(global::Microsoft.UI.Xaml.Thickness);
            _typeTable[74] = typeof(global::EinkaufsMonitor.Views.Dialog.AktualisierenDialog);
            _typeTable[75] = typeof(global::Microsoft.UI.Xaml.Controls.ContentDialog);
            _typeTable[76] = typeof(global::System.DateTimeOffset);
            _typeTable[77] = typeof(global::EinkaufsMonitor.Views.Dialog.EditRechnungDialog);
            _typeTable[78] = typeof(global::EinkaufsMonitor.ViewModels.Data.BelegData);
            _typeTable[79] = typeof(global::EinkaufsMonitor.BL.Data.Types.HT.Beleg);
            _typeTable[80] = typeof(global::SolmeRo.Common.Data.Types.Base);
            _typeTable[81] = typeof(global::EinkaufsMonitor.Views.Dialog.ExportDialog);
            _typeTable[82] = typeof(global::EinkaufsMonitor.Views.Dialog.MandantenDialog);
            _typeTable[83] = typeof(global::EinkaufsMonitor.Views.Dialog.OrderLicenseDialog);
            _typeTable[84] = typeof(global::EinkaufsMonitor.Views.Dialog.SelectBestellNummerDialog);
            _typeTable[85] = typeof(global::EinkaufsMonitor.Views.Dialog.BestellNummerInfo);
            _typeTable[86] = typeof(global::EinkaufsMonitor.Views.Dialog.SelectLieferantDialog);
            _typeTable[87] = typeof(global::EinkaufsMonitor.BL.Data.Types.LieferantInfos);
            _typeTable[88] = typeof(global::System.Collections.Generic.List<global::EinkaufsMonitor.BL.Data.Types.LieferantInfos>);
            _typeTable[89] = typeof(decimal);
            _typeTable[90] = typeof(global::EinkaufsMonitor.Views.Dialog.SelectProjektDialog);
            _typeTable[91] = typeof(global::EinkaufsMonitor.Views.Dialog.ProjektInfo);
            _typeTable[92] = typeof(global::EinkaufsMonitor.Views.Dialog.SelectProjektleitungDialog);
            _typeTable[93] = typeof(global::SolmeRo.Common.Data.Types.User);
            _typeTable[94] = typeof(global::System.Collections.Generic.List<global::SolmeRo.Common.Data.Types.User>);
            _typeTable[95] = typeof(global::System.Collections.Generic.List<string>);
            _typeTable[96] = typeof(global::System.Guid);
            _typeTable[97] = typeof(global::System.DateTime);
            _typeTable[98] = typeof(global::EinkaufsMonitor.Views.Dialog.SetRechnungStatusDialog);
            _typeTable[99] = typeof(global::SolmeRo.Common.Views.Base.MasterBaseControl);
            _typeTable[100] = typeof(global::SolmeRo.Common.Views.Base.DetailBaseControl);
            _typeTable[101] = typeof(global::EinkaufsMonitor.Views.GhMasterDetailPage);
            _typeTable[102] = typeof(global::EinkaufsMonitor.ViewModels.GhMasterDetailViewModel);
            _typeTable[103] = typeof(global::SolmeRo.Common.ViewModels.MasterDetailViewModel<global::EinkaufsMonitor.BL.Data.Types.Grosshaendler, global::EinkaufsMonitor.ViewModels.DataViewModels.GhDataViewModel>);
            _typeTable[104] = typeof(global::CommunityToolkit.WinUI.UI.Converters.BoolToVisibilityConverter);
            _typeTable[105] = typeof(global::EinkaufsMonitor.Views.Converter.PruefungsStatusToColorConverter);
            _typeTable[106] = typeof(global::EinkaufsMonitor.Views.Converter.KwpStatusToColorConverter);
            _typeTable[107] = typeof(global::EinkaufsMonitor.Views.Converter.EmptyStringToSpaceConverter);
            _typeTable[108] = typeof(global::EinkaufsMonitor.Views.Converter.IsGutschriftToBackgroundConverter);
            _typeTable[109] = typeof(global::EinkaufsMonitor.Views.InvoiceControlPage);
            _typeTable[110] = typeof(global::EinkaufsMonitor.Views.LieferscheinErfassungPage);
            _typeTable[111] = typeof(global::EinkaufsMonitor.Views.MaterialbuchungPage);
            _typeTable[112] = typeof(global::EinkaufsMonitor.Views.Converter.PkStatusToColorConverter);
            _typeTable[113] = typeof(global::EinkaufsMonitor.Views.PreiskontrollePage);
            _typeTable[114] = typeof(global::EinkaufsMonitor.Views.Converter.EingangsStatusToColorConverter);
            _typeTable[115] = typeof(global::EinkaufsMonitor.Views.Converter.BoolToColorConverter);
            _typeTable[116] = typeof(global::EinkaufsMonitor.Views.RechnungsEingangProxy);
            _typeTable[117] = typeof(global::EinkaufsMonitor.Views.RechnungsEingangPage);
            _typeTable[118] = typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode);
            _typeTable[119] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>);
        }

        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if (string.CompareOrdinal(_typeNameTable[i], typeName)==0)
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private object Activate_0_ProgressBar() { return new global::Microsoft.UI.Xaml.Controls.ProgressBar();}
        private object Activate_5_AdminToolsWindow() { return new global::SolmeRo.Common.AdminToolsWindow();}
        private object Activate_7_DecimalToCurrencyConverter() { return new global::SolmeRo.Common.Views.Converter.DecimalToCurrencyConverter();}
        private object Activate_9_DecimalToIntegerConverter() { return new global::SolmeRo.Common.Views.Converter.DecimalToIntegerConverter();}
        private object Activate_10_BoolToVisibilityConverter() { return new global::SolmeRo.Common.Views.Converter.BoolToVisibilityConverter();}
        private object Activate_11_DateTimeToDateConverter() { return new global::SolmeRo.Common.Views.Converter.DateTimeToDateConverter();}
        private object Activate_12_DataGrid() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGrid();}
        private object Activate_20_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>();}
        private object Activate_21_Collection() { return new global::System.Collections.ObjectModel.Collection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>();}
        private object Activate_38_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Style>();}
        private object Activate_39_Collection() { return new global::System.Collections.ObjectModel.Collection<global::Microsoft.UI.Xaml.Style>();}
        private object Activate_41_GridSplitter() { return new global::CommunityToolkit.WinUI.UI.Controls.GridSplitter();}
        private object Activate_47_WebView2() { return new global::Microsoft.UI.Xaml.Controls.WebView2();}
        private object Activate_52_DataGridTextColumn() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn();}
        private object Activate_57_DataGridColumnHeader() { return new global::CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader();}
        private object Activate_59_DataGridTemplateColumn() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn();}
        private object Activate_60_DataGridCheckBoxColumn() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGridCheckBoxColumn();}
        private object Activate_61_DataGridCell() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGridCell();}
        private object Activate_62_BelegDataPage() { return new global::EinkaufsMonitor.Views.BelegDataPage();}
        private object Activate_65_InvertBoolConverter() { return new global::SolmeRo.Common.Views.Converter.InvertBoolConverter();}
        private object Activate_66_BoolToErrorBrushConverter() { return new global::SolmeRo.Common.Views.Converter.BoolToErrorBrushConverter();}
        private object Activate_67_BelegErfassungPage() { return new global::EinkaufsMonitor.Views.BelegErfassungPage();}
        private object Activate_68_BoolToColorConverter() { return new global::SolmeRo.Common.Views.Converter.BoolToColorConverter();}
        private object Activate_69_BoolToObjectConverter() { return new global::CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter();}
        private object Activate_70_ExtraStatusBarUserControl() { return new global::EinkaufsMonitor.Views.Controls.ExtraStatusBarUserControl();}
        private object Activate_72_ViewModelBase() { return new global::SolmeRo.Common.ViewModels.ViewModelBase();}
        private object Activate_74_AktualisierenDialog() { return new global::EinkaufsMonitor.Views.Dialog.AktualisierenDialog();}
        private object Activate_77_EditRechnungDialog() { return new global::EinkaufsMonitor.Views.Dialog.EditRechnungDialog();}
        private object Activate_79_Beleg() { return new global::EinkaufsMonitor.BL.Data.Types.HT.Beleg();}
        private object Activate_80_Base() { return new global::SolmeRo.Common.Data.Types.Base();}
        private object Activate_81_ExportDialog() { return new global::EinkaufsMonitor.Views.Dialog.ExportDialog();}
        private object Activate_82_MandantenDialog() { return new global::EinkaufsMonitor.Views.Dialog.MandantenDialog();}
        private object Activate_83_OrderLicenseDialog() { return new global::EinkaufsMonitor.Views.Dialog.OrderLicenseDialog();}
        private object Activate_84_SelectBestellNummerDialog() { return new global::EinkaufsMonitor.Views.Dialog.SelectBestellNummerDialog();}
    }
}

#pragma warning restore 1591
