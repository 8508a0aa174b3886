/*
 * Shows the view model's radiance objects in a tree grid, lets the user sort them by column, and
 * highlights the matching Rhino objects when the grid selection changes. The constructor builds
 * the grid and binds its data store one way to the view model's list. It then starts an async load
 * that sets AllDataLoaded and reloads the grid; header clicks are refused until that flag is true.
 * The sort key and direction live in static fields, so ReloadData can apply the last sort again,
 * and sorting rewrites the bound list in place. SelectItems and DeselectItems turn objects into
 * visible row indexes by counting earlier top-level rows plus their expanded descendants.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using Eto.Forms;
using Eto.Drawing;
using Rhino;
using Rhino.Geometry;
using Core;

namespace Zaldetec.RH.UI
{
    public class HBModelPanel_RadianceObjManager : Panel
    {
        private HBMainPanelViewModel _viewModel;
        /// <summary>
        /// Set by a mouse press on the grid and cleared by the next HighlightRhinoObjs(false) call.
        /// </summary>
        private bool _gotFocused = false;
        /// <summary>
        /// These statics are shared by every instance of this panel, so each one sorts with the
        /// last key and direction chosen in any of them.
        /// </summary>
        private static Core.StringComparer _stringComparer = new Core.StringComparer();
        private static Func<RadianceObjViewData, string> _sortFunc;
        /// <summary>
        /// Holds the header of the last ascending sort, or is empty after a descending one.
        /// Clicking the same header twice in a row flips the direction.
        /// </summary>
        private string _currentSortByColumn = string.Empty;
        private static bool _reversed = false;
        internal TreeGridView ManagerPanel { get; private set; }

        public HBModelPanel_RadianceObjManager(HBMainPanelViewModel viewModel)
        {
            try
            {
                _viewModel = viewModel;
                _viewModel.AllDataLoaded = false;
               
                Initialize();
                // The load is not awaited, so the constructor returns while data is still loading
                // and AllDataLoaded stays false until it ends.
                Task taskLoadData = LoadDataAsync();

            }
            catch (Exception e)
            {
                RhinoApp.WriteLine(e.Message);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            ChangeSize();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ChangeSize();
        }

        public void ChangeSize()
        {
            // Uses the grandparent's height minus 200. A missing parent gives null and then 0, so
            // the result becomes 100. For example, 700 gives 500, and 150 gives -50, which also
            // becomes 100.
            var height = (this.Parent?.Parent?.Height - 200).GetValueOrDefault();
            this.ManagerPanel.Height = height <= 0 ? 100 : height;
        }

        private async Task LoadDataAsync()
        {
            await _viewModel.LoadAllRadianceObjViewDataAsync(false);
            _viewModel.AllDataLoaded = true;
            ManagerPanel.ReloadData();
        }

        private void Initialize()
        {
            var grid = new DynamicLayout();
            grid.Spacing = new Size(4, 4);

            var radianceObjList_GD = CreateObjList();
            this.ManagerPanel = radianceObjList_GD;
            grid.AddRow(radianceObjList_GD);
            // The null row takes up the space left below the grid.
            grid.AddRow(null);
            this.Content = grid;
        }

        private TreeGridView CreateObjList()
        {
            var room_GD = new TreeGridView
            {
                AllowMultipleSelection = true,
                AllowColumnReordering = true
            };

            #region Edit columns
            // OneWay means the grid follows the view model's property. Sorting changes the list's
            // contents in place, so callers must call ReloadData on the grid to show the new
            // order.
            room_GD.Bind(c => c.DataStore, _viewModel, _ => _.GridViewRadianceObjViewData, DualBindingMode.OneWay);

            room_GD.AllowColumnReordering = true;

            room_GD.ColumnHeaderClick += OnColumnHeaderClick;

            // Each HeaderText below is also the key matched in OnColumnHeaderClick, so renaming a
            // header stops that column from sorting.
            var iconCell = new ImageViewCell() { Binding = Binding.Delegate<RadianceObjViewData, Image>(r => r.ItemTypeIcon) };
            room_GD.Columns.Add(new GridColumn
            {
                DataCell = iconCell,
                HeaderText = "Type",
                Sortable = true
            });

            var nameCell = new TextBoxCell() { Binding = Binding.Delegate<RadianceObjViewData, string>(r => r.Name) };
            room_GD.Columns.Add(new GridColumn
            {
                DataCell = nameCell,
                HeaderText = "Name",
                Sortable = true
            });

            var noteCell = new TextBoxCell() { Binding = Binding.Delegate<RadianceObjViewData, string>(r => r.Notes) };
            room_GD.Columns.Add(new GridColumn
            {
                DataCell = noteCell,
                HeaderText = "Note",
                Sortable = true,
                Width = 100,
            });

            var groupIDCell = new TextBoxCell() { Binding = Binding.Delegate<RadianceObjViewData, string>(r => r.GroupIdentifier) };
            room_GD.Columns.Add(new GridColumn
            {
                DataCell = groupIDCell,
                HeaderText = "GroupID",
                Sortable = true,
                Width = 50,
            });

            var roomIDCell = new TextBoxCell() { Binding = Binding.Delegate<RadianceObjViewData, string>(r => r.RoomIdentifier) };
            room_GD.Columns.Add(new GridColumn
            {
                DataCell = roomIDCell,
                HeaderText = "RoomID",
                Sortable = true,
                Width = 50,
            });
            #endregion

            #region Context Menu
            var cm = new ContextMenu();
            cm.Items.Add(new ButtonMenuItem
            {
                Text = "Zoom To Selection",
                Command = _viewModel.ZoomToSelectionCommand
            });

            cm.Items.Add(new ButtonMenuItem
            {
                Text = "Isolate",
                Command = _viewModel.IsolateSelectionCommand
            });
            cm.Items.Add(new ButtonMenuItem
            {
                Text = "Edit Properties",
                Command = _viewModel.EditObjectCommand
            });
            cm.Items.Add(new ButtonMenuItem
            {
                Text = "Remove Properties",
                Command = _viewModel.RemovePropertiesCommand
            });

            room_GD.ContextMenu = cm;
            #endregion

            #region Events
            // Copies the selected rows into the view model before highlighting, so the context
            // menu commands act on the current selection.
            room_GD.SelectedItemsChanged += (s, e) =>
            {
                _viewModel.SelectedRadianceObjs = room_GD.SelectedItems.OfType<RadianceObjViewData>().ToList();
                HighlightRhinoObjs(true);
            };

            // A double click outside any row has no item and does nothing. Otherwise the focus
            // flag is cleared and the edit command runs.
            room_GD.CellDoubleClick += (s, e) =>
            {
                var host = e.Item;
                if (host == null)
                {
                    return;
                }

                HighlightRhinoObjs(false);
                _viewModel.EditObjectCommand.Execute(null);
            };

            // GotFocus and MouseDown together make the false path of HighlightRhinoObjs only
            // consume the flag that the press set. It never selects anything in Rhino.
            room_GD.GotFocus += (s, e) => HighlightRhinoObjs(false);

            room_GD.MouseDown += (s, e) => _gotFocused = true;
            #endregion

            return room_GD;
        }

        /// <summary>
        /// Every call, including the early returns, passes through the finally block, so the Rhino
        /// views are redrawn each time.
        /// </summary>
        private void HighlightRhinoObjs(bool isSelectChanged = false)
        {
            TreeGridView modelGrid = ManagerPanel;

            try
            {
                if(!isSelectChanged)
                {
                    // see if user got here by clicking on another panel and then clicking back to this current tree
                    if (!_gotFocused)
                        return;

                    _gotFocused = false;


                    return;
                }

                // Only acts when the grid has focus, so rows selected in code by SelectItems while
                // focus is elsewhere do not reselect objects in Rhino.
                if (!modelGrid.HasFocus)
                    return;

                // Rhino's selection is cleared before the empty check, so an empty grid selection
                // leaves nothing selected in Rhino.
                RhinoDoc.ActiveDoc.Objects.UnselectAll(false);
                var items = modelGrid.SelectedItems.OfType<RadianceObjViewData>().ToList();

                if (!items.Any())
                    return;

                // The flag is raised only while the highlighting loop runs, and the finally block
                // lowers it again even if a highlight throws.
                PollinationRhinoPlugIn.IsSelectingByManager = true;

                foreach (var item in items)
                    item.HBObj.SelectHighlight();
            }
            catch (Exception)
            {
            }
            finally
            {
                PollinationRhinoPlugIn.IsSelectingByManager = false;
                RhinoDoc.ActiveDoc.Views.Redraw();
            }
        }

        private void OnColumnHeaderClick(object sender, GridColumnEventArgs e)
        {
            if (!_viewModel.AllDataLoaded)
            {
                RhinoApp.WriteLine("Still loading data, please try again a few seconds later!");
                return;
            }

            var sortCol = e.Column.HeaderText;
            var currentList = _viewModel.GridViewRadianceObjViewData;

            Func<RadianceObjViewData, string> func = null;

            switch (sortCol)
            {
                case "Type":
                    // A constant key makes every row compare equal, and LINQ ordering is stable,
                    // so a Type click keeps the current order but still flips the direction state.
                    func = _ => "DataType";
                    break;

                case "Name":
                    func = c => c.Name;
                    break;

                case "Note":
                    func = c => c.Notes;
                    break;

                case "GroupID":
                    func = c => c.GroupIdentifier;
                    break;

                case "RoomID":
                    func = c => c.RoomIdentifier;
                    break;

                default:
                    break;
            }

            if (func == null)
                return;

            // Trace for three clicks on Name: first, the last header is empty, so the sort is
            // ascending and "Name" is stored; second, it matches, so the sort is descending and
            // the field is emptied; third, the sort is ascending again.
            _sortFunc = func;
            _reversed = sortCol == _currentSortByColumn;
            _currentSortByColumn = _reversed ? string.Empty : sortCol;

            SortByColumn();

            ManagerPanel.ReloadData();
        }

        /// <summary>
        /// Does nothing until a header has been clicked, because the key function is null before
        /// then.
        /// </summary>
        private void SortByColumn()
        {
            var comparer = _stringComparer;

            if (_sortFunc == null)
                return;

            var items = _viewModel.GridViewRadianceObjViewData.OfType<RadianceObjViewData>();
            var result = _reversed ? items.OrderByDescending(_sortFunc, comparer) : items.OrderBy(_sortFunc, comparer);

            // The query is lazy over the same list, so it must be copied before Clear. Otherwise
            // clearing would also empty the result.
            var sortedResult = result.ToList();
            _viewModel.GridViewRadianceObjViewData.Clear();
            _viewModel.GridViewRadianceObjViewData.AddRange(sortedResult);
        }
        /// <summary>
        /// With applySortByState true, the last key and direction are applied again before the grid
        /// refreshes, for example after the view model's list changes.
        /// </summary>
        internal void ReloadData(bool applySortByState)
        {
            if (applySortByState)
                SortByColumn();

           ManagerPanel.ReloadData();
        }

        public void SelectItems(IEnumerable<Guid> items)
        {
            var currentList = _viewModel.GridViewRadianceObjViewData;

            if (!currentList.Any())
                return;

            ManagerPanel.UnselectAll(); // it's better to clear the selections before everytime we do a new selection
            var rowIndex = new List<int>();

            // find the index of every item
            foreach (var id in items)
            {
                // An unknown id gives null, and FindTopObjIndex then returns -1, so that id is
                // skipped.
                var obj = currentList.FirstOrDefault(c => id == c.Id);
                int i = FindTopObjIndex(currentList, obj);
                if (i < 0)
                    continue;
                
                rowIndex.Add(i);

                // we don't need to select multiple items in the manager even though we select multiple items in Rhino 
                break;
            }

            try
            {
                // remove duplicates
                rowIndex = rowIndex.Distinct().Where(c => c != -1).ToList();
                if (!rowIndex.Any())
                    return;

                ManagerPanel.SelectedRows = rowIndex;
                // Scrolls so that the chosen row is visible.
                ManagerPanel.ScrollToRow(rowIndex.LastOrDefault());
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// Only top-level items are matched, so a child's id returns -1. Example: A is expanded
        /// with two collapsed children, followed by B and then C. C's index is (1 + 2) + 1 = 4,
        /// matching the visible rows A, a1, a2, B, C.
        /// </summary>
        private int FindTopObjIndex(IEnumerable<RadianceObjViewData> list, RadianceObjViewData obj)
        {
            if (list == null || obj == null)
                return -1;

            int topObjIndex = 0;
            RadianceObjViewData topRadianceObj = null;

            foreach (var item in list)
            {
                if (item.Id == obj.Id)
                {
                    topRadianceObj = item;
                    break;
                }

                topObjIndex += 1; // count +1 for current item
                topObjIndex += CountExpandedChildren(item); 
            }

            if (topRadianceObj == null)
                return -1;
            
            return topObjIndex;
        }

        /// <summary>
        /// A collapsed item counts 0 even if it has children. Example: an expanded item whose first
        /// child is expanded with three leaves and whose second child is a leaf gives (3 + 1) + 1 =
        /// 5.
        /// </summary>
        private int CountExpandedChildren(TreeGridItem gItem)
        {
            int count = 0;

            if (gItem.Expanded)
            {
                foreach (var child in gItem.Children)
                {
                    // Children that are not TreeGridItem are still counted once but are not looked
                    // into.
                    if (child is TreeGridItem childItem)
                    {
                        // Increase count recursively for each child item and its expanded children
                        count += CountExpandedChildren(childItem);
                    }
                    count++; // count +1 for current child item
                }
            }

            return count;
        }

        /// <summary>
        /// Items are matched by HBObj.ObjectId against each row's Id, not by the item's own Id.
        /// </summary>
        public void DeselectItems(IEnumerable<RadianceObjViewData> items)
        {
            // Captured before any change, so indexes are filtered against the rows that were
            // selected when the call began.
            var previousSelectedItemIndexs = ManagerPanel.SelectedRows;
            var currentList = _viewModel.GridViewRadianceObjViewData;

            List<int> tobeDeselected = new List<int>();

            // find the index of every item
            foreach (var obj in items)
            {
                // We need to count every top object index ahead of the current object index plus the count of tree children
                int topObjIndex = 0;
                int plusCount = 0;
                RadianceObjViewData topRadianceObj = null;

                for (int i = 0; i < currentList.Count; i++)
                {
                    var item = currentList[i];
                    if (item.Id == obj.HBObj.ObjectId)
                    {
                        topRadianceObj = item;
                        break;
                    }
                    else
                    {
                        if (item.Expanded)
                        {
                            plusCount += CountExpandedChildren(item);
                        }
                        // After the loop, topObjIndex equals the number of top-level rows before
                        // the match, giving the same row index as FindTopObjIndex.
                        topObjIndex = i + 1;
                    }
                }

                if (topRadianceObj == null)
                    return;

                // The index counts earlier top-level rows plus the visible rows below those that
                // are expanded. If any item is not found, the method returns and the selection
                // stays unchanged.
                var index = topObjIndex + plusCount;
                tobeDeselected.Add(index);
            }

            // This is evaluated lazily against the rows that were selected before the change. If
            // nothing would remain, the selection is cleared.
            var toBeSelected = previousSelectedItemIndexs.Where(c => !tobeDeselected.Contains(c));
            try
            {
                if (!toBeSelected.Any())
                {
                    ManagerPanel.UnselectAll();
                    return;
                }

                ManagerPanel.SelectedRows = toBeSelected;
                // Scrolls to the last row that is still selected.
                ManagerPanel.ScrollToRow(toBeSelected.LastOrDefault());
            }
            catch (Exception)
            {
                
            }
        }
    }
}
