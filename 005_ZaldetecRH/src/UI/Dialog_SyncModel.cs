/*
 * Shows a dialog that lists the differences between the current and a new Honeybee model as Diff
 * rows in a grid. For each row the user chooses whether to accept the change and whether to sync
 * its geometry, its metadata or both. The view model owns the row collection, the selection
 * indices, the select-all flag, sorting and the sync command. The dialog binds to the view model
 * and edits the Diff flags directly from cell clicks. Double-clicking a row opens a comparison of
 * the old and new object, and clicking a header re-sorts the rows through the view model.
 */
using Eto.Drawing;
using Eto.Forms;

using Honeybee.UI;
using HoneybeeSchema;

using Rhino;

using System;
using System.Linq;
using System.Collections.Generic;

namespace Zaldetec.RH.UI
{
    public class Dialog_SyncModel : Dialog
    {
        /// <summary>
        /// View model built with this dialog passed in; holds the Diff rows the grid is bound to
        /// and the sync command.
        /// </summary>
        SyncModelViewModel _vm;
        public GridView GridView;
        /// <summary>
        /// Header text of the last column sorted; used to alternate the direction flag passed to
        /// SortList, and reset to empty after every second click on the same header.
        /// </summary>
        string _currentSortByColumn;

        public Dialog_SyncModel(RhinoDoc doc, Model current, Model newModel)
        {
            // The view model must exist before CreateObjList runs, because the grid binds its data
            // store and selection to it.
            this._vm = new SyncModelViewModel(doc, current, newModel, this);

            this.Title = "Sync Model";
            this.WindowStyle = WindowStyle.Default;
            this.Width = 750;

            this.Icon = DialogHelper.HoneybeeIcon;

            #region content
            var layout = new DynamicLayout();

            // GridView
            this.GridView = CreateObjList();
            this.GridView.Height = 300;


            var syncall = new CheckBox { Text = "Select/Unselect All" };
            // Two-way binding, so the checkbox both drives and reflects the view model's SelectAll
            // flag.
            syncall.Bind(_ => _.Checked, _vm, _ => _.SelectAll, DualBindingMode.TwoWay);

            // buttons
            var ok = new Button { Text = "Sync" };
            // Sync runs the view model's command; the dialog itself applies no changes.
            ok.Command = _vm.SetMergeCommand;

            var close = new Button { Text = "Close" };

            // Close serves as the dialog's abort button and also closes the window on click.
            AbortButton = close;
            AbortButton.Click += (sender, e) => this.Close();

            layout.DefaultSpacing = new Size(5, 5);
            layout.DefaultPadding = new Padding(5);

            // add controls to layout
            layout.AddRow(GridView);
            layout.AddRow(syncall);

            // The null entries on both sides act as stretchers that center the two buttons.
            layout.AddSeparateRow(null, ok, AbortButton, null);
            layout.AddRow();

            Content = layout;
            #endregion content
        }

        /// <summary>
        /// Builds the grid, its columns and its click handlers. The accept and sync columns are
        /// checkbox cells whose bindings only read Diff values; toggling happens in CellClick so
        /// one click can change every selected row.
        /// </summary>
        private GridView CreateObjList()
        {
            var gridView = new GridView { AllowMultipleSelection = true, AllowColumnReordering = true };
            gridView.Bind(_ => _.DataStore, _vm, _ => _.GridViewDataCollection, DualBindingMode.TwoWay);

            gridView.SelectedItemsChanged += (s, e) =>
            {
                // Keeps the view model's copy of the selected row indices current; the CellClick
                // handler reads it back.
                _vm.SelectedRows = gridView.SelectedRows.ToList();
            };

            gridView.AllowColumnReordering = true;
            
            gridView.ColumnHeaderClick += OnColumnHeaderClick;
            // define visible columns

            // checkbox
            var chkBox = new GridColumn
            {
                HeaderText = string.Empty,
                DataCell = new CheckBoxCell { Binding = Binding.Delegate<Diff, bool?>(r => r.Accept) }
            };
            // The empty header matters: OnColumnHeaderClick sorts this column under the
            // empty-string case, and CellClick finds it by column index 0.
            gridView.Columns.Add(chkBox);

            // Type
            var col = new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Delegate<Diff, string>(r => r.DiffType.ToString()) },
                HeaderText = "Type",
                Sortable = true
            };
            gridView.Columns.Add(col);

            // Object Type
            col = new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Delegate<Diff, string>(r => r.ObjType) },
                HeaderText = "Object Type",
                Sortable = true
            };
            gridView.Columns.Add(col);

            // ID
            col = new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Delegate<Diff, string>(r => r.ID) },
                HeaderText = "ID",
                Sortable = true,
                Width = 150
            };
            gridView.Columns.Add(col);

            // name
            col = new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Delegate<Diff, string>(r => r.Name) },
                HeaderText = "Name",
                Sortable = true,
                Width = 200,
            };
            gridView.Columns.Add(col);

            // sync geometry
            string syncGeometry_text = "Sync Geometry";
            // The sync columns are not sortable, and their header text is kept in a variable
            // because CellClick matches on it.
            col = new GridColumn
            {
                DataCell = new CheckBoxCell { Binding = Binding.Delegate<Diff, bool?>(r => r.SyncGeometry) },
                HeaderText = syncGeometry_text,
            };
            gridView.Columns.Add(col);

            // sync metadata
            string syncMetadata_text = "Sync Metadata";
            col = new GridColumn
            {
                DataCell = new CheckBoxCell { Binding = Binding.Delegate<Diff, bool?>(r => r.SyncMetadata) },
                HeaderText = syncMetadata_text,
            };
            gridView.Columns.Add(col);

            // click accept/overwrite
            gridView.CellClick += (s, e) =>
            {
                object selectedItem = e.Item;
                // Clicks on anything that is not a Diff row are ignored.
                if (!(selectedItem is Diff selectedDiff)
                    )
                    return;
                var selected_rows = _vm.SelectedRows?.Select(c => c);
                // if row is not selected, add it to selected_rows
                if (selected_rows == null || !selected_rows.Contains(e.Row))
                {
                    // A click outside the current selection acts on that row alone; with rows 1
                    // and 3 selected, clicking row 5 changes only row 5, while clicking row 3
                    // changes rows 1 and 3.
                    selected_rows = new List<int>() { e.Row };
                }

                // Rows are matched by their position in the view model's collection, so these
                // indices must line up with the grid's row order.
                var selected_records = _vm.GridViewDataCollection.Where((c, i) => selected_rows.Contains(i));

                string col_name = e.GridColumn?.HeaderText;
                int col_index = e.Column;
                bool refresh = false;
                if (col_index == 0) // accept
                {
                    // The new value is the clicked row's Accept inverted and is applied to every
                    // affected row, so mixed rows all end up equal; both sync flags are set to
                    // match.
                    bool accept = !selectedDiff.Accept;
                    foreach (var item in selected_records)
                    {
                        item.Accept = accept;
                        item.SyncGeometry = accept;
                        item.SyncMetadata = accept;
                    }
                    refresh = true;
                }
                else if (col_name == syncGeometry_text)
                {
                    // Only the clicked row's DiffType is checked; for other types a message is
                    // shown and nothing changes.
                    if (selectedDiff.DiffType == DiffEnum.Updated)
                    {
                        bool syncgeo = !selectedDiff.SyncGeometry;
                        foreach (var item in selected_records)
                        {
                            item.SyncGeometry = syncgeo;
                            // Accept stays true while at least one sync flag is on; turning
                            // geometry off while metadata is already off clears Accept.
                            item.Accept = item.SyncMetadata || item.SyncGeometry;
                        }
                        refresh = true;
                    }
                    else
                    {
                        MessageBox.Show("This option only works for updated objects.");
                    }
                }
                else if (col_name == syncMetadata_text)
                {
                    if (selectedDiff.DiffType == DiffEnum.Updated)
                    {
                        bool syncmeta = !selectedDiff.SyncMetadata;
                        foreach (var item in selected_records)
                        {
                            item.SyncMetadata = syncmeta;
                            // Same rule as the geometry column: Accept is the OR of the two sync
                            // flags.
                            item.Accept = item.SyncGeometry || item.SyncMetadata;
                        }
                        refresh = true;
                    }
                    else
                    {
                        MessageBox.Show("This option only works for updated objects.");
                    }
                }
                // refresh only if values are changed
                if (refresh)
                {
                    // Reloads only the affected rows, then reapplies them as the selection so a
                    // multi-row choice stays selected for the next click.
                    gridView.ReloadData(selected_rows);
                    gridView.SelectedRows = selected_rows;
                }
            };

            // double click to show a model diff
            gridView.CellDoubleClick += (s, e) =>
            {
                var selectedDiff = e.Item as Diff;
                if (selectedDiff == null)
                    return;
                // Opens a modal comparison of the row's old and new objects, owned by this dialog.
                var diffDialog = new Dialog_DiffModel(selectedDiff.OldObj, selectedDiff.NewObj);
                diffDialog.ShowModal(this);
            };

            return gridView;
        }

        /// <summary>
        /// Maps a header to a string key for sorting; headers not listed, such as the two sync
        /// columns, do nothing. The empty header is the accept column, which is sorted by Accept as
        /// text.
        /// </summary>
        void OnColumnHeaderClick(object sender, GridColumnEventArgs e)
        {
            Cell cell = e.Column.DataCell;
            string headerText = e.Column.HeaderText;
            Func<Diff, string> sort_func = null;
            switch (headerText)
            {
                case "Name":
                    sort_func = c => c.Name;
                    break;
                case "Type":
                    sort_func = c => c.DiffType.ToString();
                    break;
                case "ID":
                    sort_func = c => c.ID;
                    break;
                case "Object Type":
                    sort_func = c => c.ObjType;
                    break;
                case "":
                    sort_func = c => c.Accept.ToString();
                    break;
                default:
                    break;
            }
            if (sort_func == null)
                return;
            // The first click on a header passes false and records that header; the next click on
            // it passes true and clears the record, so repeated clicks alternate. Clicking a
            // different header starts again with false.
            bool ascending = headerText == _currentSortByColumn;
            _vm.SortList(sort_func, ascending);
            _currentSortByColumn = headerText == _currentSortByColumn ? string.Empty : headerText;
        }

        void onChange(object sender, EventArgs e) => Close();
    }
}
