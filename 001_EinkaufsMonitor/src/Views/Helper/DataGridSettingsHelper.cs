/*
 * Persists per-view layout as JSON in a local settings store. It keeps DataGrid column widths and
 * order, the widths of columns 0 and 2 of a Grid, and the heights of rows 0 and 1 of a Grid. Each
 * kind has its own key derived from one base key, and each Save method has a Load that reads the
 * same shape back. Columns are matched by header text, so headers must be non-empty and unique to
 * restore correctly. Load and save errors are logged and not rethrown.
 */
using SolmeRo.CommonBL.Services;
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EinkaufsMonitor.Views.Helper
{
    /// <summary>
    /// Hilfsklasse zum Speichern der DataGrid-Spaltenbreiten und -anordnung
    /// </summary>
    public class DataGridColumnSettings
    {
        /// <summary>
        /// Text the column is matched by on load, so renaming a header drops its saved settings.
        /// </summary>
        public string Header { get; set; }
        /// <summary>
        /// Pixel width taken from ActualWidth at save time.
        /// </summary>
        public double Width { get; set; }
        public int DisplayIndex { get; set; }
    }

    /// <summary>
    /// Hilfsklasse zum Speichern der GridSplitter-Position
    /// </summary>
    public class GridSplitterSettings
    {
        /// <summary>
        /// Pixel widths at save time, used as star weights on load, so only their ratio matters.
        /// </summary>
        public double Column0Width { get; set; }
        public double Column2Width { get; set; }
    }

    /// <summary>
    /// Hilfsklasse zum Speichern der vertikalen GridSplitter-Position (Row-Splitter)
    /// </summary>
    public class GridRowSplitterSettings
    {
        /// <summary>
        /// Pixel heights at save time, restored as star weights like the column widths.
        /// </summary>
        public double Row0Height { get; set; }
        public double Row1Height { get; set; }
    }

    /// <summary>
    /// Hilfsklasse für DataGrid-Einstellungen
    /// </summary>
    public class DataGridSettingsHelper
    {
        private readonly ILocalSettingsService _localSettingsService;
        private readonly string _dataGridSettingsKey;
        private readonly string _gridSplitterSettingsKey;
        private readonly string _rowSplitterSettingsKey;

        /// <summary>
        /// With settingsKey "Orders" the entries are stored under "Orders_DataGrid",
        /// "Orders_GridSplitter" and "Orders_RowSplitter"; two helpers given the same key share one
        /// saved layout.
        /// </summary>
        public DataGridSettingsHelper(ILocalSettingsService localSettingsService, string settingsKey)
        {
            _localSettingsService = localSettingsService;
            _dataGridSettingsKey = settingsKey + "_DataGrid";
            _gridSplitterSettingsKey = settingsKey + "_GridSplitter";
            _rowSplitterSettingsKey = settingsKey + "_RowSplitter";
        }

        /// <summary>
        /// Lädt die gespeicherten Settings für das DataGrid
        /// </summary>
        public void LoadColumnSettings(DataGrid dataGrid)
        {
            try
            {
                if (dataGrid?.Columns == null)
                    return;

                // A missing entry yields the empty default, and the columns keep their current
                // layout.
                var settingsJson = _localSettingsService.GetValue(_dataGridSettingsKey, "");
                if (string.IsNullOrEmpty(settingsJson))
                    return;

                var settings = JsonConvert.DeserializeObject<List<DataGridColumnSettings>>(settingsJson);
                if (settings == null || !settings.Any())
                    return;

                // WICHTIG: Zuerst Width setzen, dann DisplayIndex
                foreach (var setting in settings.OrderByDescending(s => s.DisplayIndex))
                {
                    // Entries are applied from the highest DisplayIndex down, so saved indices 0,
                    // 1, 2 are assigned in the order 2, 1, 0. With duplicate headers only the
                    // first matching column receives the setting, and entries without a matching
                    // column are skipped.
                    var column = dataGrid.Columns.FirstOrDefault(c => GetColumnHeader(c) == setting.Header);
                    if (column != null)
                    {
                        // A DataGridLength built from a plain double is a fixed pixel width, so a
                        // column saved at 120.5 is restored at 120.5 px rather than auto or star
                        // size.
                        column.Width = new DataGridLength(setting.Width);
                        // DisplayIndex wird als letztes gesetzt, da es die Reihenfolge beeinflusst
                        column.DisplayIndex = setting.DisplayIndex;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Laden der DataGrid-Einstellungen");
            }
        }

        /// <summary>
        /// Lädt die GridSplitter-Position
        /// </summary>
        public void LoadGridSplitterPosition(Grid parentGrid)
        {
            try
            {
                // Index 2 is read, so at least three columns are required; column 1 between them
                // is not stored.
                if (parentGrid?.ColumnDefinitions == null || parentGrid.ColumnDefinitions.Count < 3)
                    return;

                var settingsJson = _localSettingsService.GetValue(_gridSplitterSettingsKey, "");
                if (string.IsNullOrEmpty(settingsJson))
                    return;

                var settings = JsonConvert.DeserializeObject<GridSplitterSettings>(settingsJson);
                if (settings == null)
                    return;

                var column0 = parentGrid.ColumnDefinitions[0];
                var column2 = parentGrid.ColumnDefinitions[2];

                // Saved pixel widths become star weights, so 300 and 600 become 300* and 600* and
                // the panes keep a 1:2 ratio even when the window size differs.
                column0.Width = new GridLength(settings.Column0Width, GridUnitType.Star);
                column2.Width = new GridLength(settings.Column2Width, GridUnitType.Star);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Laden der GridSplitter-Position");
            }
        }

        /// <summary>
        /// Speichert die aktuellen DataGrid-Einstellungen
        /// </summary>
        public void SaveColumnSettings(DataGrid dataGrid)
        {
            try
            {
                if (dataGrid?.Columns == null)
                    return;

                var settings = new List<DataGridColumnSettings>();

                foreach (var column in dataGrid.Columns)
                {
                    var header = GetColumnHeader(column);
                    // Columns without a header text, or of a type GetColumnHeader does not
                    // recognise, are not saved because they could not be matched on load.
                    if (!string.IsNullOrEmpty(header))
                    {
                        settings.Add(new DataGridColumnSettings
                        {
                            Header = header,
                            Width = column.ActualWidth,
                            DisplayIndex = column.DisplayIndex
                        });
                    }
                }

                // The new list replaces the whole previous entry, so columns no longer in the grid
                // drop out of the saved settings.
                var settingsJson = JsonConvert.SerializeObject(settings);
                _localSettingsService.SetValue(_dataGridSettingsKey, settingsJson);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Speichern der DataGrid-Einstellungen");
            }
        }

        /// <summary>
        /// Lädt die vertikale Row-Splitter-Position
        /// </summary>
        public void LoadRowSplitterPosition(Grid parentGrid)
        {
            try
            {
                // Only rows 0 and 1 are read, and any further rows keep their declared heights.
                if (parentGrid?.RowDefinitions == null || parentGrid.RowDefinitions.Count < 2)
                    return;

                var settingsJson = _localSettingsService.GetValue(_rowSplitterSettingsKey, "");
                if (string.IsNullOrEmpty(settingsJson))
                    return;

                var settings = JsonConvert.DeserializeObject<GridRowSplitterSettings>(settingsJson);
                if (settings == null)
                    return;

                var row0 = parentGrid.RowDefinitions[0];
                var row1 = parentGrid.RowDefinitions[1];

                row0.Height = new GridLength(settings.Row0Height, GridUnitType.Star);
                row1.Height = new GridLength(settings.Row1Height, GridUnitType.Star);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Laden der Row-Splitter-Position");
            }
        }

        /// <summary>
        /// Speichert die vertikale Row-Splitter-Position
        /// </summary>
        public void SaveRowSplitterPosition(Grid parentGrid)
        {
            try
            {
                if (parentGrid?.RowDefinitions == null || parentGrid.RowDefinitions.Count < 2)
                    return;

                var row0 = parentGrid.RowDefinitions[0];
                var row1 = parentGrid.RowDefinitions[1];

                // ActualHeight reflects the last layout pass, so saving before the grid has been
                // rendered stores zeros.
                var settings = new GridRowSplitterSettings
                {
                    Row0Height = row0.ActualHeight,
                    Row1Height = row1.ActualHeight
                };

                var settingsJson = JsonConvert.SerializeObject(settings);
                _localSettingsService.SetValue(_rowSplitterSettingsKey, settingsJson);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Speichern der Row-Splitter-Position");
            }
        }


        /// <summary>
        /// Speichert die GridSplitter-Position
        /// </summary>
        public void SaveGridSplitterPosition(Grid parentGrid)
        {
            try
            {
                if (parentGrid?.ColumnDefinitions == null || parentGrid.ColumnDefinitions.Count < 3)
                    return;

                var column0 = parentGrid.ColumnDefinitions[0];
                var column2 = parentGrid.ColumnDefinitions[2];

                // As with the rows, only the outer columns are stored, and column 1 keeps its
                // declared width.
                var settings = new GridSplitterSettings
                {
                    Column0Width = column0.ActualWidth,
                    Column2Width = column2.ActualWidth
                };

                var settingsJson = JsonConvert.SerializeObject(settings);
                _localSettingsService.SetValue(_gridSplitterSettingsKey, settingsJson);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Speichern der GridSplitter-Position");
            }
        }

        /// <summary>
        /// Löscht die gespeicherten Einstellungen und setzt auf Standard zurück
        /// </summary>
        public void ResetColumnSettings(DataGrid dataGrid = null)
        {
            // Lösche gespeicherte Einstellungen
            _localSettingsService.DeleteValue(_dataGridSettingsKey);

            // Only the column entry is deleted, so the splitter positions stay saved. This method
            // has no try/catch, so a failing settings store reaches the caller, and without a grid
            // the live columns stay as they are.
            if (dataGrid?.Columns == null)
            {
                return;
            }

            var columns = dataGrid.Columns.ToList();

            // DisplayIndex-Werte rückwärts auf die ursprüngliche Reihenfolge zurücksetzen
            foreach (var column in columns.OrderByDescending(c => columns.IndexOf(c)))
            {
                // Each column's DisplayIndex is set to its position in the Columns collection,
                // last column first; with three columns the indices 2, 1, 0 are assigned in that
                // order. Widths are not reset.
                column.DisplayIndex = columns.IndexOf(column);
            }
        }

        /// <summary>
        /// Ermittelt den Header-Text einer Spalte unabhängig vom Spaltentyp
        /// </summary>
        private string GetColumnHeader(DataGridColumn column)
        {
            // Only text, template and checkbox columns are recognised. The header's ToString is
            // used, so a non-string header object yields that object's string form.
            if (column is DataGridTextColumn textColumn)
                return textColumn.Header?.ToString() ?? string.Empty;

            if (column is DataGridTemplateColumn templateColumn)
                return templateColumn.Header?.ToString() ?? string.Empty;

            if (column is DataGridCheckBoxColumn checkBoxColumn)
                return checkBoxColumn.Header?.ToString() ?? string.Empty;

            return string.Empty;
        }
    }
}
