/*
 * Lists orphaned objects in a multi-select tree grid whose DataStore is bound to the view model's
 * GridViewOrphanObjViewData collection, and mirrors the grid's selection into the active Rhino
 * document. The constructor builds the grid and starts an asynchronous load. AllDataLoaded stays
 * false until that load finishes, and header-click sorting is refused until then. The sort column
 * and direction live in static fields, so every instance shares them, and ReloadData can apply
 * them again. SelectItems and DeselectItems turn object ids into flat visible row numbers by
 * counting the rows shown under expanded tree items.
 */
using Eto.Drawing;
using Eto.Forms;
using Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zaldetec.RH.UI
{
    public class HBModelPanel_OrphanObjManager : Panel
    {
        private HBMainPanelViewModel _viewModel;
        /// <summary>
        /// Set on any mouse-down in the grid. A highlight call made without isSelectChanged only
        /// clears this flag and returns.
        /// </summary>
        private bool _gotFocused = false;
        internal TreeGridView ManagerPanel { get; private set; }
        /// <summary>
        /// Header text of the last ascending sort. A second click on the same column sorts
        /// descending and empties this, so a third click sorts ascending again.
        /// </summary>
        private string _currentSortByColumn = string.Empty;

        public HBModelPanel_OrphanObjManager(HBMainPanelViewModel viewModel)
        {
            try
            {
                _viewModel = viewModel;
                // Cleared before the load starts so OnColumnHeaderClick rejects sorting while the
                // collection is still being filled.
                _viewModel.AllDataLoaded = false;
                Initialize();
                // Started without awaiting so the constructor returns at once; the grid is redrawn
                // when the load completes.
                _ = LoadDataAsync();
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.WriteLine(e.Message);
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
            // Null when the panel has no grandparent, and a null height fails the <= 0 test and
            // becomes 0. A grandparent 700 high gives 500, while one 150 high gives -50 and falls
            // back to 100.
            var height = this.Parent?.Parent?.Height - 200;
            this.ManagerPanel.Height = height <= 0 ? 100 : height.GetValueOrDefault();
        }

        private async Task LoadDataAsync()
        {
            await _viewModel.LoadAllOrphanObjViewDataAsync(false);
            _viewModel.AllDataLoaded = true;
            // Redraws the grid once the bound collection holds the loaded rows.
            ManagerPanel.ReloadData();
        }


        private void Initialize()
        {
            // create layout
            var dl = new DynamicLayout();
            dl.Spacing = new Size(4, 4);

            // add scrollable list
            ManagerPanel = CreateObjList();
            dl.AddRow(ManagerPanel);

            // The empty trailing row takes up the leftover space below the grid.
            dl.AddRow(null);

            Content = dl;
        }

        private TreeGridView CreateObjList()
        {
            var room_GD = new TreeGridView()
            {
                AllowMultipleSelection = true,
                AllowColumnReordering = true,
            };

            // The grid shows whatever the view model collection holds, so SortByColumn reorders
            // that collection in place rather than the grid.
            room_GD.Bind(_ => _.DataStore, _viewModel, _ => _.GridViewOrphanObjViewData);
            room_GD.AllowColumnReordering = true;
            room_GD.ColumnHeaderClick += OnColumnHeaderClick;

            // Define the columns
            var typeCol = new ImageViewCell { Binding = Binding.Delegate<OrphanObjViewData, Image>(r => r.ItemTypeIcon) };
            room_GD.Columns.Add(new GridColumn { DataCell = typeCol, HeaderText = "Type", Sortable = true });

            var nameCol = new TextBoxCell() { Binding = Binding.Delegate<OrphanObjViewData, string>(r => r.Name) };
            room_GD.Columns.Add(new GridColumn { DataCell = nameCol, HeaderText = "Name", Sortable = true });

            var modifierCol = new TextBoxCell() { Binding = Binding.Delegate<OrphanObjViewData, string>(r => r.ModifierSetName) };
            room_GD.Columns.Add(new GridColumn { DataCell = modifierCol, HeaderText = "Modifier", Sortable = true, Width = 50 });

            var constrCol = new TextBoxCell() { Binding = Binding.Delegate<OrphanObjViewData, string>(r => r.ConstructionSetName) };
            room_GD.Columns.Add(new GridColumn { DataCell = constrCol, HeaderText = "Construction", Sortable = true, Width = 50 });

            var contextMenu = new ContextMenu();
            contextMenu.Items.Add(new ButtonMenuItem { Text = "Zoom To Selection", Command = _viewModel.ZoomToSelectionCommand });
            contextMenu.Items.Add(new ButtonMenuItem { Text = "Isolate", Command = _viewModel.IsolateSelectionCommand });
            contextMenu.Items.Add(new ButtonMenuItem { Text = "Edit Properties", Command = _viewModel.EditObjectCommand });
            contextMenu.Items.Add(new ButtonMenuItem { Text = "Remove Properties", Command = _viewModel.RemovePropertiesCommand });
            room_GD.ContextMenu = contextMenu;

            room_GD.SelectedItemsChanged += (s, e) =>
            {
                // Stores the grid selection on the view model before the Rhino highlight is
                // attempted.
                _viewModel.SelectedOrphanObjs = room_GD.SelectedItems.OfType<OrphanObjViewData>().ToList();
                HighlightRhinoObjs(true);
            };
            room_GD.GotFocus += (s, e) => HighlightRhinoObjs();
            room_GD.MouseDown += (s, e) => _gotFocused = true;
            room_GD.CellDoubleClick += (s, e) =>
            {
                var sender = e.Item;
                // A double-click that hits no row is ignored.
                if (sender is null) return;
                HighlightRhinoObjs();
                _viewModel.EditObjectCommand.Execute(null);
            };

            return room_GD;
        }

        /// <summary>
        /// Only a selection change made while the grid has focus reaches the Rhino document; every
        /// other call returns early. The document selection is cleared first, so only the rows now
        /// selected stay selected.
        /// </summary>
        void HighlightRhinoObjs(bool isSelectChanged = false)
        {
            var grid = ManagerPanel;
            try
            {
                if (!isSelectChanged)
                {
                    if (!_gotFocused) return;
                    else
                    {
                        _gotFocused = false;
                        return;
                    }
                }
                else
                {
                    if (!grid.HasFocus) return;
                }

                Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll(false);

                var selected = grid.SelectedItems.OfType<OrphanObjViewData>().ToList();
                if (!selected.Any())
                    return;

                // Raised while the document selection is changed and always lowered in the finally
                // block, even when an exception is swallowed.
                PollinationRhinoPlugIn.IsSelectingByManager = true;
                foreach (var so in selected)
                {
                    var hbRef = so.HBObj.Object();
                    // Orphaned faces select themselves. Other objects select their child rows and
                    // then themselves in single-select mode, and the prior mode is restored
                    // afterwards.
                    if (hbRef is Core.Objects.OrphanedFaceObject obj)
                    {
                        obj.SelectAndHighlight();
                        continue;
                    }
                    Core.Setting.SetSingleSelectMode(true);
                    var children = so.Children.OfType<OrphanObjViewData>().Select(c => c.HBObj).ToList();
                    children.SelectHighlight();
                    so.HBObj.SelectHighlight();
                    Core.Setting.RestateSelectMode();

                }
            }
            catch (Exception)
            {
            }
            finally
            {
                PollinationRhinoPlugIn.IsSelectingByManager = false;
                // Redraws the views on every path, including the early returns above.
                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            }
        }

        #region Sort by column header click
        void OnColumnHeaderClick(object sender, GridColumnEventArgs e)
        {
            // Sorting is refused until LoadDataAsync has set AllDataLoaded.
            if (!_viewModel.AllDataLoaded)
            {
                Rhino.RhinoApp.WriteLine("Still loading data, please try again a few seconds later!");
                return;
            }

            var dC = e.Column.DataCell;
            var columnName = e.Column.HeaderText;
            TreeGridViewDataCollition<OrphanObjViewData> dataCollection = _viewModel.GridViewOrphanObjViewData;
            Func<OrphanObjViewData, string> sortFunc = null;

            switch (columnName)
            {
                case "Type":
                    // Every row gets the same key, and the LINQ sort is stable, so the Type column
                    // keeps the current order in both directions.
                    sortFunc = _ => "DataType";
                    break;
                case "Name":
                    sortFunc = c => c.Name;
                    break;
                case "Modifier":
                    sortFunc = c => c.ModifierSetName;
                    break;
                case "Construction":
                    sortFunc = c => c.ConstructionSetName;
                    break;
            }
            if (sortFunc is null)
                return;
            _sortFunc = sortFunc;
            // Clicking Name sorts ascending and stores "Name"; clicking Name again sorts
            // descending and clears the stored name. Clicking Modifier after Name sorts Modifier
            // ascending.
            _reversed = columnName == _currentSortByColumn;
            _currentSortByColumn = _reversed ? string.Empty : columnName;
            SortByColumn();
            ManagerPanel.ReloadData();
        }

        /// <summary>
        /// These static fields are shared by every instance, so a sort chosen in one panel is
        /// applied again by ReloadData on any other.
        /// </summary>
        private static Core.StringComparer _stringComparer = new Core.StringComparer();

        private static Func<OrphanObjViewData, string> _sortFunc;
        private static bool _reversed;
        void SortByColumn()
        {
            var comparer = _stringComparer;

            var orderFunc = _sortFunc;
            if (orderFunc is null)
                return;

            // Only top-level rows are reordered; children stay under their parents.
            var items = _viewModel.GridViewOrphanObjViewData.OfType<OrphanObjViewData>();

            var orderedItems = _reversed ? items.OrderByDescending(orderFunc, comparer) : items.OrderBy(orderFunc, comparer);

            // Materialized before Clear because the ordered query reads the same collection lazily
            // and would be empty once cleared.
            var sortedList = orderedItems.ToList();

            _viewModel.GridViewOrphanObjViewData.Clear();
            _viewModel.GridViewOrphanObjViewData.AddRange(sortedList);

        }
        #endregion
        /// <summary>
        /// Applies the last chosen sort again when asked, for example after the collection was
        /// refilled, and then redraws.
        /// </summary>
        internal void ReloadData(bool applySortByState)
        {
            if (applySortByState)
                SortByColumn();
            ManagerPanel.ReloadData();

        }

        /// <summary>
        /// Groups the requests by top-level id, finds that top row's visible index, and adds the
        /// row offset of each target inside its expanded descendants.
        /// </summary>
        public void SelectItems(IEnumerable<ViewDataSelection> items)
        {
            var data = _viewModel.GridViewOrphanObjViewData;
            // An empty grid leaves the current selection untouched.
            if (!data.Any()) return;

            ManagerPanel.UnselectAll();

            IEnumerable<IGrouping<Guid, ViewDataSelection>> groups = items.GroupBy(c => c.TopId);

            var tobeExpanded = new List<int>();
            foreach (var gp in groups)
            {
                var topObj = data.FirstOrDefault(c => gp.Key == c.Id);
                var topIndex = FindTopObjIndex(data, topObj);
                if (topIndex < 0)
                    continue;
 
                var objSelection = gp.ToList();
                var topSelection = gp.FirstOrDefault(c => c.ObjId == gp.Key);
                // If the top object itself is requested, only its row is selected and the group's
                // nested targets are ignored.
                var tobeSelected = topSelection != null ? new List<ViewDataSelection> { topSelection } : objSelection;
                if(tobeSelected == null)
                {
                    continue;
                }
                foreach (var targetItem in tobeSelected)
                {
                    if (targetItem.ObjId == gp.Key && targetItem.SubObjects == null) // top obj is target
                    {
                        tobeExpanded.Add(topIndex);
                        break;
                    }
                    else
                    {
                        var pathToTarget = new List<int>();
                        var index = 0;
                        // If topIndex is 3 and the target is the second visible child, index ends
                        // at 2, which gives row 5. A target that is not found adds offset 0, which
                        // selects the top row instead.
                        var inside = FindChildIndex(topObj, targetItem, ref index);
                        if(inside)
                            pathToTarget.Add(index);
                        else
                            pathToTarget.Add(0);

                        tobeExpanded.AddRange(pathToTarget.Select(c => c + topIndex));
                    }
                    
                }
            }


            // Select the items
            try
            {
                // Duplicate rows from several targets sharing a collapsed parent are merged before
                // being assigned.
                tobeExpanded = tobeExpanded.Distinct().Where(c => c != -1).ToList();
                if (tobeExpanded.Any())
                {
                    ManagerPanel.SelectedRows = tobeExpanded;
                    ManagerPanel.ScrollToRow(tobeExpanded.LastOrDefault());
                }
            }
            catch (Exception)
            { }


        }

        /// <summary>
        /// Returns a flat row index. If A is expanded with two visible children and is followed by
        /// B, then B is at 0 + 1 + 2 = 3. Returns -1 for a null list, a null obj or no match.
        /// </summary>
        int FindTopObjIndex(IEnumerable<OrphanObjViewData> list, OrphanObjViewData obj)
        {
            if (list == null || obj == null)
                return -1;

            var index = 0;
            OrphanObjViewData itemToCalc = null;
            foreach (var item in list)
            {
                if (item.Id == obj.Id)
                {
                    itemToCalc = item;
                    break;
                }

                index++;
                // Increment index for children of expanded items recursively
                index += CountExpandedChildren(item);
            }

            if (itemToCalc == null)
                return -1;
            return index;

        }

        /// <summary>
        /// Counts every visible row below an expanded item, nested rows included. A collapsed item
        /// contributes 0, and each child adds itself plus its own expanded descendants.
        /// </summary>
        private int CountExpandedChildren(TreeGridItem gItem)
        {
            int count = 0;
            if (gItem.Expanded)
            {
                foreach (var child in gItem.Children)
                {
                    if (child is TreeGridItem childItem)
                    {
                        count += CountExpandedChildren(childItem);
                    }
                    count++; // Count the child itself
                }
            }
            return count;
        }
        /// <summary>
        /// Advances globalIndex once for each visible descendant row visited in order and returns
        /// true when the target is reached. A collapsed host whose ChildIDs holds the target
        /// returns true without advancing, so the host row stands in for the hidden target.
        /// </summary>
        private bool FindChildIndex(BaseViewData host, ViewDataSelection child, ref int globalIndex)
        {
            // The top object itself is not a child, so this returns false and the caller falls
            // back to offset 0.
            if(child.TopId == child.ObjId && child.ObjId == host.Id)
                return false;
            else if(!host.Expanded && host.ChildIDs.Contains(child.ObjId))
                return true;

            if (!host.Expandable || !host.Expanded)
                return false;


            var children = host.Children.OfType<BaseViewData>();
            foreach (var gItem in children)
            {
                globalIndex++;
                if (gItem.Id == child.ObjId)
                {
                    return true;
                }

                var inside = FindChildIndex(gItem, child, ref globalIndex);
                if (inside)
                    return true;
                
            }
            return false;
        }

        /// <summary>
        /// Searches only top-level rows by HBObj.ObjectId and removes their visible row numbers
        /// from the current selection, keeping every other selected row.
        /// </summary>
        public void DeselectItems(IEnumerable<OrphanObjViewData> items)
        {
            var selectedIdx = ManagerPanel.SelectedRows;
            var data = _viewModel.GridViewOrphanObjViewData;

            var tobeDeselected = new List<int>();

            foreach (var item in items)
            {
                var index = 0;
                var expandedChildrenCount = 0;
                OrphanObjViewData targetItem = null;

                // Find the index of the target item
                for (int i = 0; i < data.Count; i++)
                {
                    var topItem = data[i];
                    if (topItem.Id == item.HBObj.ObjectId)
                    {
                        targetItem = topItem;
                        index = i;
                        break;
                    }

                    if (topItem.Expanded)
                    {
                        expandedChildrenCount += CountExpandedChildren(topItem);
                    }
                }

                // If any item is missing from the top-level rows, the method ends here and the
                // selection stays as it was.
                if (targetItem == null)
                    return;
                // This row index adds the visible rows below every expanded item above the target,
                // nested rows included.
                var trueIndex = index + expandedChildrenCount;

                tobeDeselected.Add(trueIndex);
            }

            // Preserve the current selection
            var tobeSelected = selectedIdx.Where(c => !tobeDeselected.Contains(c));

            try
            {
                // When nothing remains selected the grid selection is cleared.
                if (!tobeSelected.Any())
                {
                    ManagerPanel.UnselectAll();
                    return;
                }
                // The remaining rows are assigned again, and the grid scrolls to the last one.
                ManagerPanel.SelectedRows = tobeSelected;
                ManagerPanel.ScrollToRow(tobeSelected.LastOrDefault());
            }
            catch (Exception)
            {
            }
        }
    }
}
