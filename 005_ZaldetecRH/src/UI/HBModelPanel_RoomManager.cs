/*
 * Shows the view model's rooms in a sortable, multi-select tree grid and keeps its row selection
 * in step with Rhino objects in both directions. The constructor builds the grid, binds it to
 * GridViewRoomViewData and starts loading room data in the background. Header clicks are refused
 * until AllDataLoaded is set. Grid selection changes go to the view model and to Rhino's selection
 * through HighlightRhinoObjs, while SelectItems and DeselectItems go the other way, turning object
 * ids into flat row indexes that count every visible row, nested rows included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;

using Rhino.DocObjects;
using Rhino.Geometry;

namespace Zaldetec.RH.UI
{
    public class HBModelPanel_RoomManager : Panel
    {
        #region Fields

        /// <summary>
        /// Created once in Initialize; every other method reads it, so Initialize must run before
        /// any of them.
        /// </summary>
        internal TreeGridView ManagerPanel { get; private set; }
        private HBMainPanelViewModel _viewModel;
        /// <summary>
        /// Header text of the column last sorted ascending; it is emptied after a descending sort
        /// so that the next click on that column ascends again.
        /// </summary>
        private string _currentSortByColumn = string.Empty;
        private bool _gotFocused;

        private static Core.StringComparer _stringComparer = new Core.StringComparer(); 
        /// <summary>
        /// Static, like _reversed, so the last chosen sort key and direction are shared by all
        /// instances of this panel and reused by ReloadData(true).
        /// </summary>
        private static Func<RoomViewData, string> _sortFunc;
        static bool _reversed;

        #endregion


        public HBModelPanel_RoomManager(HBMainPanelViewModel viewModel)
        {
            try
            {
                _viewModel = viewModel;
                // Cleared before loading starts so that OnColumnHeaderClick refuses to sort a
                // partly filled list.
                _viewModel.AllDataLoaded = false;
                Initialize();
                // The task is discarded, not awaited, so the try block only covers the synchronous
                // setup; the flag and the reload happen later in LoadDataAsync.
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

        /// <summary>
        /// Update room manager grid view and make it responsive to panel height changes
        /// </summary>
        public void ChangeSize()
        {
            // Grid height follows the grandparent's height minus 200, with 100 when there is no
            // grandparent or the result is not positive: 650 gives 450, while 150 gives -50 and
            // falls back to 100.
            ManagerPanel.Height = (Parent?.Parent?.Height - 200) is int height and > 0 ? height : 100;
        }

        private async Task LoadDataAsync()
        {
            await _viewModel.LoadAllRoomViewDataAsync(false);
            // Set before ReloadData so sorting is allowed as soon as the rows appear.
            _viewModel.AllDataLoaded = true;
            ManagerPanel.ReloadData();
        }

        private void Initialize()
        {
            var layout = new DynamicLayout
            {
                Spacing = new Size(4, 4)
            };

            var table = CreateRoomTreeList();
            ManagerPanel = table;
            layout.AddRow(table);
            layout.AddRow(null);
            Content = layout;
        }


        /// <summary>Creates the room tree grid with its columns, context menu and events.</summary>
        private TreeGridView CreateRoomTreeList()
        {
            var room_GD = new TreeGridView() { AllowMultipleSelection = true, AllowColumnReordering = true};

            // The grid shows the view model's collection itself, so SortByColumn reorders the rows
            // by rewriting that collection and then reloading the grid.
            room_GD.Bind(t => t.DataStore, _viewModel, m => m.GridViewRoomViewData);

            // Room Name with ImageTextCell
            room_GD.Columns.Add(new GridColumn
            {
                HeaderText = "Name",
                DataCell = new ImageTextCell
                {
                    TextBinding = Binding.Delegate<BaseViewData, string>(r => r.Name),
                    ImageBinding = Binding.Delegate<BaseViewData, Image>(r => r.ItemTypeIcon)
                },
                Sortable = true,
            });

            // ModifierSet
            room_GD.Columns.Add(new GridColumn
            {
                DataCell = new ImageTextCell
                {
                    TextBinding = Binding.Delegate<BaseViewData, string>(r => r.ModifierSetName)
                },
                HeaderText = "Modifier",
                Sortable = true,
                Width = 12,
            });

            // Construction
            room_GD.Columns.Add(new GridColumn
            {
                DataCell = new ImageTextCell
                {
                    TextBinding = Binding.Delegate<BaseViewData, string>(r => r.ConstructionSetName)
                },
                HeaderText = "Construction",
                Sortable = true,
                Width = 12,
            });


            // Program
            room_GD.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Delegate<RoomViewData, string>(r => r.ProgramTypeName) },
                HeaderText = "Program",
                Sortable = true,
                Width = 100,
            });

            // HVAC
            room_GD.Columns.Add(new GridColumn
            {
                DataCell = new ImageTextCell
                {
                    TextBinding = Binding.Delegate<RoomViewData, string>(r => r.HVACName)
                },
                HeaderText = "HVAC",
                Sortable = true,
                Width = 12,
            });

            // Story
            room_GD.Columns.Add(new GridColumn
            {
                HeaderText = "Story",
                Sortable = true,
                DataCell = new TextBoxCell { Binding = Binding.Delegate<RoomViewData, string>(r => r.Story) }
            });

            // Openings
            room_GD.Columns.Add(new GridColumn
            {
                HeaderText = "Openings",
                Sortable = true,
                DataCell = new TextBoxCell { Binding = Binding.Delegate<RoomViewData, string>(r => r.Openings) }
            });

            // Notes
            room_GD.Columns.Add(new GridColumn
            {
                HeaderText = "Notes",
                Sortable = true,
                DataCell = new TextBoxCell { Binding = Binding.Delegate<RoomViewData, string>(r => r.Notes) },
                Width = 100,
            });

            var topMenu = new ContextMenu();
            // Each entry only forwards to a command on the view model; the grid supplies no
            // parameter.
            topMenu.Items.Add(new ButtonMenuItem
            {
                Text = "Zoom To Selection",
                Command = _viewModel.ZoomToSelectionCommand
            });

            topMenu.Items.Add(new ButtonMenuItem
            {
                Text = "Isolate",
                Command = _viewModel.IsolateSelectionCommand
            });

            topMenu.Items.Add(new ButtonMenuItem
            {
                Text = "Isolate with Adjacencies",
                Command = _viewModel.IsolateAdjacentCommand
            });

            topMenu.Items.Add(new ButtonMenuItem
            {
                Text = "Edit Properties",
                Command = _viewModel.EditObjectCommand
            });

            topMenu.Items.Add(new ButtonMenuItem
            {
                Text = "Remove Properties",
                Command = _viewModel.RemovePropertiesCommand
            });

            room_GD.ContextMenu = topMenu;

            // select the corresponding Geom when any grid cell is selected
            room_GD.SelectedItemsChanged += (s, e) =>
            {
                // Rows that are not BaseViewData are dropped, so SelectedRooms can hold fewer
                // items than the grid has selected.
                _viewModel.SelectedRooms = room_GD.SelectedItems.OfType<BaseViewData>().ToList();
                // Only this call passes isSelectChanged, so only a selection change can change
                // Rhino's selection.
                HighlightRhinoObjs(isSelectChanged: true);
            };

            room_GD.GotFocus += (s, e) =>
            {
                HighlightRhinoObjs();
            };

            //record got focus manually
            room_GD.MouseDown += (s, e) =>
            {
                // Read and cleared by HighlightRhinoObjs when it runs for focus or double-click.
                _gotFocused = true;
            };

            room_GD.CellDoubleClick += (s, e) => 
            {

                // Double-clicks on cells of other item types do nothing.
                if (e.Item is not BaseViewData treeGridItem) return;

                HighlightRhinoObjs();
                _viewModel.EditObjectCommand.Execute(null);
            };

            room_GD.ColumnHeaderClick += OnColumnHeaderClick;

            return room_GD;
        }

        private void HighlightRhinoObjs(bool isSelectChanged = false)
        {
            TreeGridView table = ManagerPanel;

            try
            {
                if (!isSelectChanged)
                {
                    // Without a selection change the method only consumes the mouse-down flag and
                    // returns, so focus and double-click never change Rhino's selection here.
                    if (!_gotFocused) return;
                    _gotFocused = false;
                    return;
                }

                // Selection changes made while the grid lacks focus leave Rhino's selection
                // untouched.
                if (!table.HasFocus) return;

                // Clearing first makes Rhino's selection match the grid; an empty grid selection
                // leaves nothing selected.
                Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                var selections = table.SelectedItems.OfType<BaseViewData>().ToList();
                if (!selections.Any()) return;

                // Raised only for the selection loop and lowered in finally, even when an
                // exception is swallowed.
                PollinationRhinoPlugIn.IsSelectingByManager = true;

                foreach (var sel in selections)
                {
                    if (sel is RoomViewData roomData)
                    {
                        // A room whose Rhino object is not a RoomObject is skipped without
                        // stopping the loop.
                        if (roomData.RoomObj.Object() is not Core.Objects.RoomObject obj) continue;
                        obj.SelectAndHighlight();
                    }
                    else
                    {
                        //must using single select mode
                        Core.Setting.SetSingleSelectMode(true);
                        
                        // Child rows also highlight their own child objects, in single select
                        // mode.
                        var coplanarChildren = sel.Children.OfType<RoomChildViewData>().Select(c => c.HBObj).ToList();
                        Core.GeometryBaseExtension.SelectHighlight(coplanarChildren);

                        // A brep face row selects just that face as a sub-object of its parent
                        // object; any other child row selects its whole object.
                        if (sel.ComponentIndex.ComponentIndexType == ComponentIndexType.BrepFace)
                        {
                            var rObj = sel.HBObj.Object();
                            rObj.SelectSubObject(sel.ComponentIndex, true, true, true);
                        }
                        else
                        {
                            Core.GeometryBaseExtension.SelectHighlight(sel.HBObj);
                        }
                        //restore select mode
                        Core.Setting.RestateSelectMode();
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                PollinationRhinoPlugIn.IsSelectingByManager = false;
                // The redraw runs on every path, including the early returns inside try.
                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            }
        }

        void OnColumnHeaderClick(object sender, GridColumnEventArgs e)
        {            
            if (!_viewModel.AllDataLoaded)
            {
                Rhino.RhinoApp.WriteLine("Still loading data, please try again a few seconds later!");
                return;
            }

            Cell cell = e.Column.DataCell;
            string colText = e.Column.HeaderText;

            // Header text must match these literals exactly; a header without an entry leaves the
            // current sort untouched.
            Func<RoomViewData, string> _sortFuncLocal = colText switch
            {
                "Openings" => c => c.Openings,
                "Name" => c => c.Name,
                "HVAC" => c => c.HVACName,
                "Program" => c => c.ProgramTypeName,
                "Modifier" => c => c.ModifierSetName,
                "Construction" => c => c.ConstructionSetName,
                "Story" => c => c.Story,
                "Notes" => c => c.Notes,
                _ => null,
            };

            if (_sortFuncLocal is null) return;

            _sortFunc = _sortFuncLocal;
            // Clicking "Name" after another column sorts ascending and stores "Name"; clicking
            // "Name" again sorts descending and empties the stored text; a third click sorts
            // ascending again.
            _reversed = colText == _currentSortByColumn;
            _currentSortByColumn = _reversed? string.Empty: colText;
            SortByColumn();
            ManagerPanel.ReloadData();
        }

        private void SortByColumn()
        {
            var ssc = _stringComparer;
            var localSortingFunc = _sortFunc;

            if (localSortingFunc is null) return;

            // Only RoomViewData rows are kept, so any other item type in the collection is removed
            // by the rewrite below.
            var sortedEnumerable = _reversed
                ? _viewModel.GridViewRoomViewData.OfType<RoomViewData>().OrderByDescending(localSortingFunc, ssc)
                : _viewModel.GridViewRoomViewData.OfType<RoomViewData>().OrderBy(localSortingFunc, ssc);

            // The query is lazy over the same collection, so it must be copied into a list before
            // Clear, or the rewrite would add nothing.
            var list = sortedEnumerable.ToList();

            _viewModel.GridViewRoomViewData.Clear();
            _viewModel.GridViewRoomViewData.AddRange(list);
        }

        internal void ReloadData(bool applySortByState)
        {
            // Reapplies the last header sort, for example after the collection has been refilled.
            if (applySortByState)
                SortByColumn();

            ManagerPanel.ReloadData();
        }

        public void SelectItems(IEnumerable<ViewDataSelection> items) 
        {
            var roomList = _viewModel.GridViewRoomViewData;

            // With no rooms loaded, the existing grid selection is kept.
            if (!roomList.Any()) return;

            ManagerPanel.UnselectAll();

            // Selections are grouped by their top object, so every row offset below is added to
            // that room's own row index.
            var groups = items.GroupBy(c => c.TopId);
            var selectedIndexes = new List<int>();

            foreach (var gp in groups)
            {
                var roomViewData = roomList.FirstOrDefault(c => gp.Key == c.Id);
                // An unknown room id gives -1 and its group is skipped.
                int topObjIndex = FindTopObjIndex(roomList, roomViewData);
                if (topObjIndex < 0) continue;

                var selectionList = gp.ToList();
                var topObjSel = gp.FirstOrDefault(c => c.ObjId == gp.Key);
                // If the group selects the room itself, the other selections in the group are
                // ignored.
                selectionList = topObjSel != null ? new List<ViewDataSelection>() { topObjSel } : selectionList;

                if (selectionList == null) { continue; }

                foreach (var selection in selectionList)
                {
                    // The whole room selected without sub-objects selects just the room's row.
                    if (selection.ObjId == gp.Key && selection.SubObjects == null)
                    {
                        selectedIndexes.Add(topObjIndex);
                        break;
                    }

                    var selectedIndexList = new List<int>();

                    // Brep face sub-objects map to face rows under the room; any other selection
                    // is searched for as a nested child row.
                    if (selection.SubObjects?.Length > 0)
                    {
                        selectedIndexList.AddRange(FindBrepFaceIndexes(roomViewData, selection));
                    }
                    else
                    {
                        int globalIndex = 0;
                        // A child that is not found, or sits under a collapsed room, gives offset
                        // 0, which selects the room's own row.
                        bool found = FindChildIndex(roomViewData, selection, ref globalIndex);
                        // if false it is not found
                        if (found) selectedIndexList.Add(globalIndex);
                        else selectedIndexList.Add(0);
                    }

                    // Offsets are relative to the room's row: a room at row 5 with a child offset
                    // of 2 selects row 7.
                    selectedIndexes.AddRange(selectedIndexList.Select(c => c + topObjIndex));
                }
            }

            try
            {
                // Removes duplicates from overlapping selections before the rows are set.
                selectedIndexes = selectedIndexes.Distinct().Where(c => c != -1).ToList();

                if (!selectedIndexes.Any()) return;

                this.ManagerPanel.SelectedRows = selectedIndexes;
                // Scrolls to the last index in the list, which is not always the lowest or highest
                // row.
                this.ManagerPanel.ScrollToRow(selectedIndexes.LastOrDefault());
            }
            catch (Exception)
            { }
        }

        private int FindTopObjIndex(IEnumerable<RoomViewData> list, RoomViewData obj)
        {
            // A null list or room gives -1, which callers treat as not found.
            if (list == null || obj == null) return -1;

            // Each room before the match adds one row plus its visible descendants: with room A
            // expanded and showing 4 descendants, the next room B is row 1 + 4 = 5.
            int globalIndex = 0;
            RoomViewData item = null;
            foreach (var gItem in list)
            {
                if (gItem.Id == obj.Id)
                {
                    item = gItem;
                    break;
                }
                else
                {
                    // add currentIndex
                    globalIndex++;
                    // add children
                    globalIndex += CountExpandedChildren(gItem);
                }
            }

            if (item == null) return -1;
            else return globalIndex;

        }

        /// <summary>
        /// Counts the visible rows under an item: nothing when it is collapsed, otherwise one per
        /// child plus that child's own visible rows. An expanded room with 3 children, one of them
        /// expanded over 2 rows, gives 3 + 2 = 5.
        /// </summary>
        private int CountExpandedChildren(TreeGridItem gItem)
        {
            int rCount = 0;
            if (gItem.Expanded)
            {
                foreach (var child in gItem.Children)
                {
                    var tree = child as TreeGridItem;
                    if (tree != null)
                    {
                        rCount += CountExpandedChildren(tree);
                    }
                    rCount++;
                }
            }
            return rCount;
        }

        private List<int> FindBrepFaceIndexes(RoomViewData host, ViewDataSelection selection)
        {
            var rList = new List<int>();

            // A collapsed or childless room returns offset 0, so the room's own row is selected
            // instead of its faces.
            if (!host.Expandable || !host.Expanded || !host.Children.Any()) return new List<int>() { 0 };

            // Only brep face components are matched; other component types are ignored.
            var indexes = selection.SubObjects?.Where(c => c.ComponentIndexType == ComponentIndexType.BrepFace);
            if (indexes == null) return rList;

            var childrenCopy = host.Children.OfType<BaseViewData>().ToList();
            int globalIndex = 0;
            foreach (var child in childrenCopy)
            {
                // The row counter advances once per child, and the child's expanded rows are added
                // once after it, whether or not it matches a face index.
                globalIndex++;
                // Children f0, f1 expanded over 2 rows, and f2: f0 is offset 1, f1 is 2, and f2 is
                // 2 + 2 + 1 = 5.
                if (indexes.Any(ind => child.ComponentIndex.Index == ind.Index))
                    rList.Add(globalIndex);
                globalIndex += CountExpandedChildren(child);
            }
            return rList;
        }

        private bool FindChildIndex(BaseViewData host, ViewDataSelection child, ref int globalIndex)
        {
            // A selection that names the top object itself is reported as not found, which keeps
            // the caller at offset 0.
            if (child.TopId == child.ObjId && child.ObjId == host.Id) return false;

            // A collapsed host whose ChildIDs holds the id counts as found without advancing the
            // counter, so the selection lands on the host's row.
            if (!host.Expanded && host.ChildIDs.Contains(child.ObjId))
            {
                return true;
            }

            // Hosts that cannot be expanded, or are collapsed without a match, add no rows.
            if (!host.Expandable || !host.Expanded)
                return false;

            var children = host.Children.OfType<BaseViewData>();
            foreach (var tChild in children)
            {
                // The counter grows for every visible row visited depth-first, so on success it
                // holds the match's offset below the original host; the ref value keeps counting
                // across recursive calls.
                globalIndex += 1;
                if (tChild.Id == child.ObjId)
                {
                    return true;
                }
                else
                {
                    bool found = FindChildIndex(tChild, child, ref globalIndex);

                    if (found)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the selected rows without the given rooms. A room's row index is its list
        /// position plus the visible rows below every expanded room before it, nested rows
        /// included.
        /// </summary>
        public void DeselectItems(IEnumerable<RoomViewData> items)
        {

            var selectedRows = ManagerPanel.SelectedRows;
            var allRoomData = _viewModel.GridViewRoomViewData;

            var tobeDeselected = new List<int>();
            foreach (var item in items)
            {
                int pIndex = 0;
                int cCount = 0;
                RoomViewData host = null;
                while (pIndex < allRoomData.Count)
                {
                    var gItem = allRoomData[pIndex];
                    // Rooms are matched by the Rhino object id of each item's HBObj, not by the
                    // item's own Id.
                    if (gItem.Id == item.HBObj.ObjectId)
                    {
                        host = gItem;
                        break;
                    }
                    else
                    {
                        if (gItem.Expanded)
                        {
                            cCount += CountExpandedChildren(gItem);
                        }
                    }
                    pIndex++;
                }

                // If any item is not found, the method returns without changing the selection,
                // even for items already matched.
                if (host == null) return;

                // The room's list position plus the visible rows of earlier expanded rooms:
                // position 2 after rooms showing 3 and 0 extra rows gives row 5.
                int globalIndex = pIndex + cCount;
                tobeDeselected.Add(globalIndex);
            }

            // Lazy, so the filter is run again by Any, by the assignment and by LastOrDefault.
            var refreshListt = selectedRows.Where(c => !tobeDeselected.Contains(c));
            try
            {
                if (!refreshListt.Any())
                {
                    // Removing every selected row clears the grid selection instead of assigning
                    // an empty list.
                    this.ManagerPanel.UnselectAll();
                    return;
                }

                this.ManagerPanel.SelectedRows = refreshListt;
                this.ManagerPanel.ScrollToRow(refreshListt.LastOrDefault());
            }
            catch (Exception)
            { }
        }
    }
}
