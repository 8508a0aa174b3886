/*
 * Backs the main model panel as its view model. It exposes the commands behind the panel's buttons
 * and pop-up menus, many of which pass a fixed command name to Rhino for this panel's document. It
 * also keeps view-data rows for three manager panels (rooms, orphaned objects, sensor grids and
 * views), only one of which is shown at a time. Each kind of row is held twice: an All* list with
 * every row, and a grid collection with the rows the current filter key lets through. Full loads
 * fill the grid and copy it into the All* list; model events rebuild single rows in the All*
 * lists, copy them back into the grids and reapply the filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Threading.Tasks;
using Rhino;
using Rhino.UI;
using Rhino.DocObjects;
using Eto.Forms;
using Eto.Drawing;
using Core.Objects;
using Core.Render;
using Honeybee.UI;
using HoneybeeSchema;
using Core;

namespace Zaldetec.RH.UI
{
    /// <summary>
    /// Each constructor call stores the new instance in the static Instance field. The static
    /// loader and the name helpers go through that field, so if several instances exist they all
    /// act on the most recently built one.
    /// </summary>
    public class HBMainPanelViewModel : ViewModel
    {
        /// <summary>
        /// ObjManagerContent is set before HBModelPanel is created, so the room manager, built here
        /// on first access, is already the active manager when the main panel receives this view
        /// model. The document is kept only as its runtime serial number and is looked up again on
        /// every use.
        /// </summary>
        public HBMainPanelViewModel(uint documentRuntimeSerialNumber)
        {
            Instance = this;
            DocumentRuntimeSerialNumber = documentRuntimeSerialNumber;
            ObjManagerContent = ModelPanel_RoomManager;
            Content = new HBModelPanel(this);
        }

        /// <summary>
        /// Returns true while Rhino is still opening, creating or initializing the document. The
        /// three load methods use it to skip reloads asked for during that phase, unless the caller
        /// passes fileOpened. Returns false when the serial number no longer resolves to a
        /// document.
        /// </summary>
        public bool IsRhinoFileOpenning()
        {
            var doc = this.Document;
            if (doc == null)
                return false;
            return doc.IsOpening || doc.IsCreating || doc.IsInitializing;
        }

        /// <summary>
        /// Assigning the two properties raises change notifications, so bound controls re-read the
        /// ID and name from the current model entity; ModelIdentifier's setter ignores the value it
        /// is given. The data load is started but not awaited, so this method returns before the
        /// rows are in.
        /// </summary>
        public void ResetBindingModel()
        {
            ModelIdentifier = CurrentModelEntity.ModelNameID;
            ModelDisplayName = CurrentModelEntity.ModelDisplayName;
            LoadDataAfterFileOpenedAsync();
        }

        /// <summary>
        /// Reloads data only for the manager panel currently shown. The matching load runs with
        /// fileOpened set to true, so it ignores IsRhinoFileOpenning, and afterwards that panel's
        /// grid reloads. AllDataLoaded stays false for the whole span, awaits included. Does
        /// nothing if no view model has been built yet.
        /// </summary>
        public static async Task LoadDataAfterFileOpenedAsync()
        {
            if (Instance == null)
                return;

            Instance.AllDataLoaded = false;

            var panel = Instance.ObjManagerContent;
            if (panel is HBModelPanel_RoomManager rm)
            {
                await Instance.LoadAllRoomViewDataAsync(fileOpened: true);
                rm.ManagerPanel.ReloadData();
            }
            else if (panel is HBModelPanel_OrphanObjManager om)
            {
                await Instance.LoadAllOrphanObjViewDataAsync(fileOpened: true);
                om.ManagerPanel.ReloadData();
            }
            else if (panel is HBModelPanel_RadianceObjManager rad)
            {
                await Instance.LoadAllRadianceObjViewDataAsync(fileOpened: true);
                rad.ManagerPanel.ReloadData();
            }

            Instance.AllDataLoaded = true;
        }

        #region Properties
        /// <summary>
        /// Read-only in effect: the getter always reads the current model entity, and the setter
        /// only raises a change notification. ResetBindingModel relies on that to refresh bindings.
        /// </summary>
        public string ModelIdentifier
        {
            get { return CurrentModelEntity.ModelNameID; }
            set { RaisePropertyChanged("ModelIdentifier"); }
        }

        /// <summary>
        /// Unlike ModelIdentifier, setting this writes the name through to the current model entity
        /// before notifying, and reading always comes back from the entity.
        /// </summary>
        public string ModelDisplayName
        {
            get { return CurrentModelEntity.ModelDisplayName; }
            set
            {
                CurrentModelEntity.SetModelDisplayName(value);
                RaisePropertyChanged("ModelDisplayName");
            }
        }

        /// <summary>
        /// Starts with the room-selection icon; RoomSelCommand swaps it each time the selection
        /// mode toggles.
        /// </summary>
        Image _selectionModelIcon = ViewDataHelper.RoomSelectionIcon;
        public Image SelectModeIcon
        {
            get => _selectionModelIcon;
            set => SetProperty(value, ref _selectionModelIcon);
        }

        /// <summary>
        /// Rows the room manager shows after filtering. ApplyFilter and the sync methods rebuild
        /// its contents, while AllRoomData keeps every row.
        /// </summary>
        public TreeGridViewDataCollition<RoomViewData> GridViewRoomViewData
        {
            get => _roomViewDataColletion;
            set => SetProperty(value, ref _roomViewDataColletion);
        }
        /// <summary>
        /// Filtered rows of the orphaned-object manager, paired with the full list AllOrphanedData.
        /// </summary>
        public TreeGridViewDataCollition<OrphanObjViewData> GridViewOrphanObjViewData
        {
            get => _orphanObjViewColletion;
            set => SetProperty(value, ref _orphanObjViewColletion);
        }

        /// <summary>
        /// Filtered rows of the sensor grid and view manager, paired with the full list
        /// AllRadianceData.
        /// </summary>
        public TreeGridViewDataCollition<RadianceObjViewData> GridViewRadianceObjViewData
        {
            get => _radianceObjViewColletion;
            set => SetProperty(value, ref _radianceObjViewColletion);
        }

        /// <summary>
        /// The getter never returns null: a missing list is created on first read, so
        /// ClearSelectedObjs and the commands can call Clear, Any and Select on it directly. It
        /// holds BaseViewData because a room selection can mix whole-room rows and face rows;
        /// DeleteObjectCommand and EditObjectCommand tell them apart by component index.
        /// </summary>
        private List<BaseViewData> _selectedRooms;
        public List<BaseViewData> SelectedRooms
        {
            get
            {
                _selectedRooms = _selectedRooms ?? new List<BaseViewData>();
                return _selectedRooms;
            }
            set => SetProperty(value, ref _selectedRooms);
        }

        /// <summary>
        /// Created on first read like SelectedRooms, so callers never see null.
        /// </summary>
        private List<OrphanObjViewData> _selectedOrphanObjs;
        public List<OrphanObjViewData> SelectedOrphanObjs
        {
            get
            {
                _selectedOrphanObjs = _selectedOrphanObjs ?? new List<OrphanObjViewData>();
                return _selectedOrphanObjs;
            }
            set => SetProperty(value, ref _selectedOrphanObjs);
        }

        /// <summary>
        /// Created on first read like SelectedRooms; filled with rows of the sensor grid and view
        /// manager.
        /// </summary>
        private List<RadianceObjViewData> _selectedRadianceObjs;
        public List<RadianceObjViewData> SelectedRadianceObjs
        {
            get
            {
                _selectedRadianceObjs = _selectedRadianceObjs ?? new List<RadianceObjViewData>();
                return _selectedRadianceObjs;
            }
            set => SetProperty(value, ref _selectedRadianceObjs);
        }

        /// <summary>
        /// Null or blank means no filter. Setting the key only raises a change notification;
        /// ApplyFilter reads it when called, and ignores keys of one character.
        /// </summary>
        private string _filterKey;
        public string FilterKey
        {
            get => _filterKey;
            set => SetProperty(value, ref _filterKey);
        }
        
        /// <summary>
        /// The setter first sets RoomManagerHelpersEnabled to the opposite value, so that flag is
        /// true exactly while RoomManagerClickable is false, that is while the room manager is the
        /// one shown.
        /// </summary>
        public bool RoomManagerClickable
        {
            get => _roomManagerClickable;
            set
            {
                RoomManagerHelpersEnabled = !value;
                SetProperty(value, ref _roomManagerClickable);
            }
        }
        public bool RoomManagerHelpersEnabled
        {
            get => _roomManagerHelpersEnabled;
            set => SetProperty(value, ref _roomManagerHelpersEnabled);
        }
        /// <summary>
        /// Each clickable flag is false only for the manager currently shown; the three Show
        /// commands set all three together.
        /// </summary>
        public bool FaceManagerClickable
        {
            get => _faceManagerClickable;
            set => SetProperty(value, ref _faceManagerClickable);
        }
        public bool RadianceManagerClickable
        {
            get => _radianceManagerClickable;
            set => SetProperty(value, ref _radianceManagerClickable);
        }


        /// <summary>
        /// Assigning the same control again returns early and raises no notification.
        /// </summary>
        private Control _content;
        public Control Content
        {
            get => _content;
            set
            {
                if (_content == value)
                    return;
                _content = value;
                RaisePropertyChanged("Content");
            }
        }


        /// <summary>
        /// The equality check skips the notification when the same panel is assigned again.
        /// LoadDataAfterFileOpenedAsync, the edit and isolate commands, ApplyFilter and the event
        /// handlers all branch on the runtime type of this value.
        /// </summary>
        Panel _objManagerContent;
        public Panel ObjManagerContent
        {
            get => _objManagerContent;
            set
            {
                if (_objManagerContent == value)
                    return;
                SetProperty(value, ref _objManagerContent);
            }
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand. Switching managers clears the
        /// filter key, marks only the target manager's button as not clickable, shows the target
        /// panel and empties all three selection lists, so no selection from the previous manager
        /// carries over.
        /// </summary>
        public ICommand ShowRoomManagerCommand => new RelayCommand(() =>
        {
            FilterKey = string.Empty;

            RoomManagerClickable = false;
            FaceManagerClickable = true;
            RadianceManagerClickable = true;

            ObjManagerContent = ModelPanel_RoomManager;
            ClearSelectedObjs();
        });
        /// <summary>
        /// Same switching steps as ShowRoomManagerCommand, with the orphaned-object manager as the
        /// target.
        /// </summary>
        public ICommand ShowOrphanManagerCommand => new RelayCommand(() =>
        {
            FilterKey = string.Empty;

            RoomManagerClickable = true;
            FaceManagerClickable = false;
            RadianceManagerClickable = true;

            ObjManagerContent = ModelPanel_OrphanObjManager;
            ClearSelectedObjs();
        });
        /// <summary>
        /// Same switching steps as ShowRoomManagerCommand, with the sensor grid and view manager as
        /// the target.
        /// </summary>
        public ICommand ShowRadianceManagerCommand => new RelayCommand(() =>
        {
            FilterKey = string.Empty;

            RoomManagerClickable = true;
            FaceManagerClickable = true;
            RadianceManagerClickable = false;
            ObjManagerContent = ModelPanel_RadianceObjManager;
            ClearSelectedObjs();
        });

        //Create Room
        public ICommand AddRoomCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    // Builds a pop-up menu whose three items point to the command properties
                    // below; the object parameter is not read.
                    var contextMenu = new Eto.Forms.ContextMenu();
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Select Geometries",
                        Command = AddRoomByGeoCommand
                    });
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Select by Layers",
                        Command = AddRoomByLayersCommand
                    });
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Draw a Room",
                        Command = DrawRoomCommand
                    });
                    contextMenu.Show();
                }
            );

        /// <summary>
        /// This and the other single-step commands pass a fixed name to RunRhinoCommand, which runs
        /// it against this panel's document rather than the active one.
        /// </summary>
        public ICommand AddRoomByGeoCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddRooms");
                });
        public ICommand DrawRoomCommand => new RelayCommand<object>(
            (object obj) =>
            {
                RunRhinoCommand("PO_DrawRoom");
            });


        public ICommand AddRoomByLayersCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddRoomsByLayer");
                });

        //Create Face
        public ICommand AddFaceCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddOpaqueFaces");
                });

        //Create Aperture
        public ICommand AddApertureByFaceCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddApertures");
                });

        public ICommand AddApertureByWWRCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddAperturesByWWR");
                });

        public ICommand DrawApertureCommand => new RelayCommand<object>(
        (object obj) =>
        {
            RunRhinoCommand("PO_DrawApertures");
        });

        public ICommand AddApertureCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    // Aperture menu with three entries: pick existing geometry, add by window-wall
                    // ratio, or draw; each runs one of the aperture commands above.
                    var contextMenu = new Eto.Forms.ContextMenu();
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Select Geometries",
                        Command = AddApertureByFaceCommand
                    });
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Add by Window-wall Ratio",
                        Command = AddApertureByWWRCommand
                    });
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Draw an Aperture",
                        Command = DrawApertureCommand
                    });
                    contextMenu.Show();
                }
            );

        //Create Door
        public ICommand AddDoorByGeoCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddDoors");
                });

        public ICommand DrawDoorCommand => new RelayCommand<object>(
        (object obj) =>
        {
            RunRhinoCommand("PO_DrawDoors");
        });

        public ICommand AddDoorCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    // The door menu has two entries, since there is no door counterpart to the
                    // window-wall ratio option.
                    var contextMenu = new Eto.Forms.ContextMenu();
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Select Geometries",
                        Command = AddDoorByGeoCommand
                    });

                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Draw a Door",
                        Command = DrawDoorCommand
                    });

                    contextMenu.Show();
                }
            );


        //Create Shade
        public ICommand AddApertureShadeCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddApertureShades");
                });

        public ICommand AddHosteShadesCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddShades");
                });

        public ICommand AddBuildingShadeCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddBuildingShades");
                });

        public ICommand AddContextShadeCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddSiteContext");
                });

        public ICommand AddShadeCommand => new RelayCommand(
                () =>
                {
                    // Shade menu with four entries, one per shade kind, each running its own Rhino
                    // command.
                    var contextMenu = new Eto.Forms.ContextMenu();
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Aperture Shade(s)",
                        Command = AddApertureShadeCommand
                    });
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Hosted Shade(s)",
                        Command = AddHosteShadesCommand
                    });
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Building Shade(s)",
                        Command = AddBuildingShadeCommand
                    });
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Site Context/Shade(s)",
                        Command = AddContextShadeCommand
                    });
                    contextMenu.Show();
                }
            );

        //Create Grid
        public ICommand AddSensorGridCommand => new RelayCommand(
                () =>
                {
                    RunRhinoCommand("PO_AddSensorGrid");
                });

        public ICommand AddRadialGridCommand => new RelayCommand(
                () =>
                {
                    RunRhinoCommand("PO_AddRadialGrid");
                });


        public ICommand AddGridCommand => new RelayCommand(
                () =>
                {
                    // Grid menu with two entries, sensor grids and radial grids.
                    var contextMenu = new Eto.Forms.ContextMenu();
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Sensor Grid(s)",
                        Command = AddSensorGridCommand
                    });
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"Radial Grid(s)",
                        Command = AddRadialGridCommand
                    });
                    contextMenu.Show();
                }
            );

        //Create View
        public ICommand AddViewCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_AddView");
                });

        public ICommand RemovePropertiesCommand => new RelayCommand<object>(
                (object obj) =>
                {
                    RunRhinoCommand("PO_RemoveProperties");
                });

        public ICommand EditObjectCommand => new RelayCommand(
                () =>
                {
                    // rhinoComponent ends up as the Rhino object of the first selected row, and
                    // hasFaceComponent tells a whole-room row from one of its face rows; together
                    // they choose the edit command below.
                    RhinoObject rhinoComponent = null;
                    bool hasFaceComponent = false;

                    if (ObjManagerContent is HBModelPanel_RoomManager roomManager)
                    {
                        // Rows are grouped by the runtime type of their HB object. No group means
                        // nothing is selected, more than one group means mixed types, and editing
                        // goes on only when every row in the single group is visible in Rhino.
                        var grpRooms = SelectedRooms.GroupBy(c => c.HBObj.GetType());
                        if (!grpRooms.Any())
                        {
                            MessageBox.Show("Nothing is selected in RoomManager!");
                            return;
                        }
                        else if (grpRooms.Count() > 1)
                        {
                            MessageBox.Show("You selected more than one types, please select items with the same type!");
                            return;
                        }
                        else if (grpRooms.FirstOrDefault().Any(c => !c.HBObj.Object().Visible))
                        {
                            MessageBox.Show("You selected one or more items are hidden in Rhino view, please unhide them first!");
                            return;
                        }

                        // With one type left, the first selected row stands for the whole
                        // selection. Its object is taken as a HoneybeeBrepObject, so any other
                        // kind leaves rhinoComponent null and ends in the final message.
                        var fC = SelectedRooms.FirstOrDefault();
                        rhinoComponent = fC.HBObj.Object() as HoneybeeBrepObject;
                        // A component index of -1 marks a row for the whole object; an index of 0
                        // or more marks a sub-object row, which for a room selects the face editor
                        // below.
                        hasFaceComponent = fC.ComponentIndex.Index > -1;
                    }
                    else if (ObjManagerContent is HBModelPanel_OrphanObjManager orphanObjManager)
                    {
                        var grpObj = SelectedOrphanObjs.GroupBy(c => c.HBObj.GetType());
                        if (!grpObj.Any())
                        {
                            MessageBox.Show("Nothing is selected in OrphanObjManager!");
                            return;
                        }
                        else if (grpObj.Count() > 1)
                        {
                            // The message lists the distinct type names from the grouping keys,
                            // joined with commas.
                            var disc = string.Join(",", grpObj.Select(c => c.Key));
                            MessageBox.Show($"You selected more than one types [{disc}], please select items with the same type!");
                            return;
                        }

                        var rhObjs = grpObj.FirstOrDefault().Select(c => c.HBObj.Object()).ToList();
                        if (grpObj.FirstOrDefault().Any(c => !c.HBObj.Object().Visible))
                        {
                            MessageBox.Show("You selected one or more items are hidden in Rhino view, please unhide them first!");
                            return;
                        }

                        var fC = SelectedOrphanObjs.FirstOrDefault();
                        rhinoComponent = fC.HBObj.Object() as HoneybeeBrepObject;
                    }
                    else if (ObjManagerContent is HBModelPanel_RadianceObjManager radObjManager)
                    {
                        var grpObj = SelectedRadianceObjs.GroupBy(c => c.HBObj.GetType());
                        if (!grpObj.Any())
                        {
                            MessageBox.Show("Nothing is selected in SensorGrid and View Manager!");
                            return;
                        }
                        else if (grpObj.Count() > 1)
                        {
                            var disc = string.Join(",", grpObj.Select(c => c.Key));
                            MessageBox.Show($"You selected more than one types [{disc}], please select items with the same type!");
                            return;
                        }

                        var rhObjs = grpObj.FirstOrDefault().Select(c => c.HBObj.Object()).ToList();
                        if (grpObj.FirstOrDefault().Any(c => !c.HBObj.Object().Visible))
                        {
                            MessageBox.Show("You selected one or more items are hidden in Rhino view, please unhide them first!");
                            return;
                        }

                        var fC = SelectedRadianceObjs.FirstOrDefault();
                        // Sensor grid and view objects are kept as plain Rhino objects without the
                        // HoneybeeBrepObject cast, so the type tests below can still match them.
                        rhinoComponent = fC.HBObj.Object();
                    }

                    // Rooms are tested first, and the face flag matters only for rooms; room faces
                    // and orphaned faces both open the face property editor.
                    if (rhinoComponent is RoomObject && !hasFaceComponent)
                    {
                        RunRhinoCommand("PO_EditRoomProperties");
                    }
                    else if (rhinoComponent is RoomObject && hasFaceComponent)
                    {
                        RunRhinoCommand("PO_EditFaceProperties");
                    }
                    else if (rhinoComponent is ApertureObject)
                    {
                        RunRhinoCommand("PO_EditApertureProperties");
                    }
                    else if (rhinoComponent is DoorObject)
                    {
                        RunRhinoCommand("PO_EditDoorProperties");
                    }
                    else if (rhinoComponent is ShadeObject)
                    {
                        RunRhinoCommand("PO_EditShadeProperties");
                    }
                    else if (rhinoComponent is OrphanedFaceObject)
                    {
                        RunRhinoCommand("PO_EditFaceProperties");
                    }
                    else if (rhinoComponent is SensorGridObject)
                    {
                        RunRhinoCommand("PO_EditSensorGridProperties");
                    }
                    else if (rhinoComponent is ViewObject)
                    {
                        RunRhinoCommand("PO_EditViewProperties");
                    }
                    else
                    {
                        MessageBox.Show("Nothing is selected from ModelPanel!");
                    }

                    // Redraws the active document's views after every branch, the message-only
                    // branches included.
                    Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
                }
            ); 

        public ICommand DeleteObjectCommand => new RelayCommand(
                () =>
                {
                    if (ObjManagerContent is HBModelPanel_RoomManager)
                    {
                        // Only the room manager guards deletion: any selected row whose component
                        // index is a Brep face stops it. Rhino's Delete then acts on the
                        // document's current selection, not on the rows in the list.
                        var hasFaces = SelectedRooms.Any(c => c.ComponentIndex.ComponentIndexType == Rhino.Geometry.ComponentIndexType.BrepFace);
                        if (hasFaces)
                        {
                            MessageBox.Show("You cannot remove a face from a room!");
                            return;
                        }
                    }

                    RunRhinoCommand("Delete");
                }
            );


        public ICommand RefreshManagerCommand => new RelayCommand(
                () =>
                {
                    // With no key, the active manager is fully reloaded without awaiting.
                    // Otherwise only the key is set to null, which raises a FilterKey change
                    // notification; no reload is started here.
                    if (string.IsNullOrEmpty(FilterKey))
                        LoadDataAfterFileOpenedAsync();
                    else
                        FilterKey = null;
                }
            );

        public ICommand FilterByClickCommand => new RelayCommand(
            () =>
            {
                if (ObjManagerContent is HBModelPanel_RoomManager roomManager)
                {
                    // The menu is built from the full room list, not the filtered grid, so every
                    // story and program type stays on offer while a filter is active.
                    var rooms = AllRoomData;
                    var comparer = new Core.StringComparer();
                    // Duplicates are removed before sorting and empty or null names after it, so
                    // rooms without a story add no item. Story items pass keys of the form
                    // FL=[name] and program items PT=[name]; a story named Level 1 gives FL=[Level
                    // 1], which ApplyFilter looks for literally in each row's SearchableText.
                    var allStories = rooms
                        .Select(c => c.Story)
                        .Distinct()
                        .OrderBy(c => c, comparer)
                        .Where(c => !string.IsNullOrEmpty(c))
                        .ToList();
                    var allProgType = rooms
                        .Select(c => c.ProgramTypeName)
                        .Distinct()
                        .OrderBy(c => c, comparer)
                        .Where(c => !string.IsNullOrEmpty(c))
                        .ToList();

                    var contextMenu = new Eto.Forms.ContextMenu();

                    contextMenu.Items.Add(new ButtonMenuItem
                    {
                        Text = "All Items",
                        Command = FilterByCommand,
                        CommandParameter = "All Items"
                    });

                    // Each group gets its separator only when it has at least one item, so an
                    // empty group leaves no stray separator.
                    if (allStories.Any())
                    {
                        contextMenu.Items.Add(new SeparatorMenuItem());

                        foreach (var filter in allStories)
                        {
                            contextMenu.Items.Add(new ButtonMenuItem
                            {
                                Text = filter,
                                Command = FilterByCommand,
                                CommandParameter = $"FL=[{filter}]"
                            });
                        }
                    }

                    if (allProgType.Any())
                    {
                        contextMenu.Items.Add(new SeparatorMenuItem());

                        foreach (var filter in allProgType)
                        {
                            contextMenu.Items.Add(new ButtonMenuItem
                            {
                                Text = filter,
                                Command = FilterByCommand,
                                CommandParameter = $"PT=[{filter}]"
                            });
                        }
                    }
                    contextMenu.Show();
                }
                else
                {
                    MessageBox.Show("Filter by function only works for rooms!");
                }
            }
        );

        public ICommand FilterByCommand => new RelayCommand<string>(
            (filter) =>
            {
                // A null or empty parameter is ignored. All Items maps to null, which ApplyFilter
                // treats as no filter; any other string becomes the key unchanged.
                if (string.IsNullOrEmpty(filter))
                    return;
                FilterKey = filter == "All Items" ? null : filter;
                return;
            }
            );

        public ICommand IsolateShowCommand => new RelayCommand(
            () =>
            {
                if (ObjManagerContent is HBModelPanel_RoomManager roomManager)
                {
                    // Uses the grid collection, so only rows passing the current filter, plus
                    // their children, stay visible. _Show first unhides everything, then every
                    // other document object is hidden with no lock check, and _SelAll _Zoom
                    // _Selected selects and frames what remains.
                    var roomViewData = GridViewRoomViewData.OfType<RoomViewData>();
                    var ids = roomViewData.SelectMany(c => c.ChildIDs).ToList();
                    ids = ids.Concat(roomViewData.Select(c => c.Id)).ToList();

                    RunRhinoScript("_Show");
                    var rhObjs = Document.Objects.Where(c => !ids.Contains(c.Id));
                    foreach (var r in rhObjs)
                    {
                        Document.Objects.Hide(r, true);
                    }
                    RunRhinoScript("_SelAll _Zoom _Selected");
                }
                else
                {
                    MessageBox.Show("Isolate show function only works for rooms!");
                }
            }
            );

        public ICommand ZoomToSelectionCommand => new RelayCommand(
            () =>
            {
                // The manager's own selection list only decides whether the zoom runs; _Zoom
                // _Selected frames whatever is currently selected in Rhino.
                if (ObjManagerContent is HBModelPanel_RoomManager roomManager)
                {
                    if (!SelectedRooms.Any())
                    {
                        MessageBox.Show("Nothing is selected!");
                        return;
                    }
                }
                else if (ObjManagerContent is HBModelPanel_OrphanObjManager orphailManager)
                {
                    if (!SelectedOrphanObjs.Any())
                    {
                        MessageBox.Show("Nothing is selected!");
                        return;
                    }
                }
                else if (ObjManagerContent is HBModelPanel_RadianceObjManager radManager)
                {
                    if (!SelectedRadianceObjs.Any())
                    {
                        MessageBox.Show("Nothing is selected!");
                        return;
                    }
                }

                RunRhinoScript("_Zoom _Selected");
            }
            );

        public ICommand IsolateSelectionCommand => new RelayCommand(
            () =>
            {
                // Collects the ids to keep: for rooms and orphaned objects the row ids plus their
                // child ids, for the radiance manager the row ids alone. Every unlocked object
                // outside that set is then hidden, and the visible objects left are selected and
                // framed.
                List<Guid> ids = new List<Guid>();
                if (ObjManagerContent is HBModelPanel_RoomManager roomManager)
                {
                    // A hidden selected object stops the command before anything is hidden, so the
                    // isolation never starts from an incomplete set.
                    if (SelectedRooms.Any(c => !c.HBObj.Object().Visible))
                    {
                        MessageBox.Show("One or more selected items are not visible in Rhino's view. The geometry might be hidden, please unhide them first!");
                        return;
                    }

                    ids.AddRange(SelectedRooms.Select(c => c.Id));
                    ids.AddRange(SelectedRooms.SelectMany(c => c.ChildIDs));
                }
                else if (ObjManagerContent is HBModelPanel_OrphanObjManager orphailManager)
                {
                    if (SelectedOrphanObjs.Any(c => !c.HBObj.Object().Visible))
                    {
                        MessageBox.Show("One or more selected items are not visible in Rhino's view. The geometry might be hidden, please unhide them first!");
                        return;
                    }

                    ids.AddRange(SelectedOrphanObjs.Select(c => c.Id));
                    ids.AddRange(SelectedOrphanObjs.SelectMany(c => c.ChildIDs));
                }
                else if (ObjManagerContent is HBModelPanel_RadianceObjManager radManager)
                {
                    if (SelectedRadianceObjs.Any(c => !c.HBObj.Object().Visible))
                    {
                        MessageBox.Show("One or more selected items are not visible in Rhino's view. The geometry might be hidden, please unhide them first!");
                        return;
                    }

                    ids.AddRange(SelectedRadianceObjs.Select(c => c.Id));
                }

                var rhObjs = Document.Objects.Where(c => !ids.Contains(c.Id) && !c.IsLocked);
                foreach (var r in rhObjs)
                {
                    Document.Objects.Hide(r, true);
                }
                RunRhinoScript("_SelAll _Zoom _Selected");


            }
            );

        public ICommand IsolateAdjacentCommand => new RelayCommand(
            () =>
            {
                var ids = new List<Guid>();
                if (ObjManagerContent is HBModelPanel_RoomManager roomManager)
                {
                    // Only the room manager checks visibility here; the adjacency command then
                    // runs whichever manager is shown.
                    if (SelectedRooms.Any(c => !c.HBObj.Object().Visible))
                    {
                        MessageBox.Show("One or more selected items are not visible in Rhino's view. The geometry might be hidden, please unhide them first!");
                        return;
                    }

                    ids.AddRange(SelectedRooms.Select(c => c.Id));
                }

                RunRhinoCommand("PO_IsolateAdjacencies");
            }
        );

        public ICommand WIPCommand => new RelayCommand(
            () =>
            {
                MessageBox.Show("Working in progress!");
            }
        );

        public ICommand ColorByFaceTypeCommand => new RelayCommand(
            () =>
            {
                // The renderer's settings dialog flag is off only for the span of the command call
                // and set back to true afterwards, whatever it was before.
                ObjectRenderer.ShowSettingDialog = false;
                RunRhinoCommand("PO_ColorByFaceType");
                ObjectRenderer.ShowSettingDialog = true;
            }
        );

        public ICommand ColorByBcCommand => new RelayCommand(
            () =>
            {
                ObjectRenderer.ShowSettingDialog = false;
                RunRhinoCommand("PO_ColorByBoundaryCondition");
                ObjectRenderer.ShowSettingDialog = true;
            }
        );

        public ICommand ColorByFaceNormalCommand => new RelayCommand(
            () =>
            {
                ObjectRenderer.ShowSettingDialog = false;
                RunRhinoCommand("PO_ColorByFaceNormal");
                ObjectRenderer.ShowSettingDialog = true;
            }
        );

        public ICommand RendererSettingCommand => new RelayCommand(
            () =>
            {
                // Opens the render filter dialog modally over the main window, seeded with the
                // renderer's current render type.
                var type = ObjectRenderer.RenderType;
                var dialog = new Dialog_RenderFilter(type);
                dialog.ShowModal(RhinoEtoApp.MainWindow);
            }
        );

        public ICommand RoomSelCommand => new RelayCommand(
            () =>
            {
                // Toggles the mode: single-element mode switches to room mode and room mode back
                // to single-element. The icon shows the mode now in effect, and the message is
                // written to the command line.
                if(Setting.IsSingleSelectionMode)
                {
                    Setting.SetRoomSelectMode();
                    SelectModeIcon = ViewDataHelper.RoomSelectionIcon;
                    RhinoApp.WriteLine("Enabled RoomSelection mode");
                }
                else
                {
                    Setting.SetSingleSelectMode();
                    SelectModeIcon = ViewDataHelper.ElementSelectionIcon;
                    RhinoApp.WriteLine("Disabled RoomSelection mode");
                }
                RhinoDoc.ActiveDoc.Views.Redraw();
            }
        );

        internal static string GetRoomPropertyTitle(CustomRoomProperties prop)
        {
            // Uses the title registered for the property when there is one. Otherwise the title
            // comes from the enum name, with a dash after an Energy or Radiance prefix.
            return RenderUtility.CustomRoomPropDiscription.TryGetValue(prop, out RenderUnit unit) ? unit.Title : prop.ToString().Replace("Energy","Energy - ").Replace("Radiance", "Radiance - ");
        }

        public ICommand ColorByRoomPropertyCommand => new RelayCommand(
            () =>
            {
                var contextMenu = new Eto.Forms.ContextMenu();
                // One item per enum member, in Enum.GetValues order. Each passes the member name
                // as text so RunColorByRoomPropertyCommand can parse it back; the Turn off item
                // passes Off, which names no member.
                var roomProps = Enum.GetValues(typeof(CustomRoomProperties))
                    .OfType<CustomRoomProperties>();
                foreach (var roomProp in roomProps)
                {
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"{GetRoomPropertyTitle(roomProp)}",
                        Command = RunColorByRoomPropertyCommand,
                        CommandParameter = roomProp.ToString()
                    });
                }
                contextMenu.Items.Add(new SeparatorMenuItem());
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Turn off",
                    Command = RunColorByRoomPropertyCommand,
                    CommandParameter = "Off"
                });

                contextMenu.Show();
            }
        );

        private ICommand RunColorByRoomPropertyCommand => new RelayCommand<string>(
            (prop) =>
            {
                // When parsing fails, as it does for Off, val is false and type holds the enum's
                // default value. RenderBy then gets that default with val false, and the log line
                // reads ColorByRoomProperty: Off. The mesh cache is cleared before rendering in
                // both cases.
                var val = Enum.TryParse(prop, out CustomRoomProperties type);
                GlobalRenderer.ClearMeshCache();
                ObjectRenderer.RenderBy(RenderMode.ByRoomCustomProperty, type.ToString(), val);
                Document.Views.Redraw();
                var msg = val ? $"ColorByRoomProperty-{prop}: {val}" : $"ColorByRoomProperty: Off";
                RhinoApp.WriteLine(msg);
            });


        internal static string GetFacePropertyTitle(CustomFaceProperties prop)
        {
            // Same fallback as the room version. For example, EnergyUValue with no registered
            // title becomes Energy - UValue.
            return RenderUtility.CustomFacePropDiscription.TryGetValue(prop, out RenderUnit unit) ? unit.Title : prop.ToString().Replace("Energy","Energy - ").Replace("Radiance", "Radiance - ");
        }

        public ICommand ColorByFacePropertyCommand => new RelayCommand(
            () =>
            {
                var contextMenu = new Eto.Forms.ContextMenu();
                // Same menu shape as the room property menu, built from CustomFaceProperties and
                // ending with a Turn off item that passes Off.
                var roomProps = Enum.GetValues(typeof(CustomFaceProperties))
                    .OfType<CustomFaceProperties>();
                foreach (var roomProp in roomProps)
                {
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"{GetFacePropertyTitle(roomProp)}",
                        Command = RunColorByFacePropertyCommand,
                        CommandParameter = roomProp.ToString()
                    });
                }
                contextMenu.Items.Add(new SeparatorMenuItem());
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Turn off",
                    Command = RunColorByFacePropertyCommand,
                    CommandParameter = "Off"
                });

                contextMenu.Show();
            }
        );

        private ICommand RunColorByFacePropertyCommand => new RelayCommand<string>(
            (prop) =>
            {
                var val = Enum.TryParse(prop, out CustomFaceProperties type);
                // For the five energy value properties the energy library source is refreshed
                // before the mesh cache is cleared and the faces are rendered again; other
                // properties skip that step.
                switch(type)
                {
                    case CustomFaceProperties.EnergyUValue:
                    case CustomFaceProperties.EnergyRValue:
                    case CustomFaceProperties.EnergyUFactor:
                    case CustomFaceProperties.EnergySHGC:
                    case CustomFaceProperties.EnergyTSolar:
                        GlobalRenderer.RefreshEnergyTempLibSource();
                        break;
                }

                GlobalRenderer.ClearMeshCache();
                ObjectRenderer.RenderBy(RenderMode.ByFaceCustomProperty, type.ToString(), val);
                Document.Views.Redraw();
                var msg = val ? $"ColorByFaceProperty-{prop}: {val}" : $"ColorByFaceProperty: Off";
                RhinoApp.WriteLine(msg);
            });

        public ICommand RepairToolsCommand => new RelayCommand(
            () =>
            {
                var contextMenu = new Eto.Forms.ContextMenu();

                // The repair menu's commands are built once and cached in a field of this panel
                // instance. The menu lists them in insertion order.
                if (_repairCommands == null)
                {
                    _repairCommands = new Dictionary<string, ICommand>();
                    _repairCommands.Add("Align 2D Plans", new RelayCommand(()=> RunRhinoCommand("PO_Align2DPlans")));
                    _repairCommands.Add("Align To Grid", new RelayCommand(()=> RunRhinoCommand("PO_AlignToGrid")));
                    _repairCommands.Add("Check 2D Orthogonal", new RelayCommand(()=> RunRhinoCommand("PO_Check2DOrtho")));
                    _repairCommands.Add("Check 2D Plans", new RelayCommand(()=> RunRhinoCommand("PO_Check2DPlans")));
                    _repairCommands.Add("Check Geometry Adjacency", new RelayCommand(()=> RunRhinoCommand("PO_CheckGeometryAdjacency")));
                    _repairCommands.Add("Extract 2D Plans", new RelayCommand(()=> RunRhinoCommand("PO_Extract2DPlans")));
                    _repairCommands.Add("Extrude 2D Plans", new RelayCommand(()=> RunRhinoCommand("PO_Extrude2DPlans")));
                    _repairCommands.Add("Fix Room Children Links", new RelayCommand(()=> RunRhinoCommand("PO_FixRoomChildrenLinks")));
                    _repairCommands.Add("Rebuild Rooms", new RelayCommand(()=> RunRhinoCommand("PO_RebuildRooms")));
                    _repairCommands.Add("Reset Boundary Condition", new RelayCommand(()=> RunRhinoCommand("PO_ResetBoundaryCondition")));
                    _repairCommands.Add("Remove Properties", new RelayCommand(()=> RunRhinoCommand("PO_RemoveProperties")));
                    _repairCommands.Add("Solve Adjacency", new RelayCommand(()=> RunRhinoCommand("PO_SolveAdjacency")));
                    _repairCommands.Add("Split Room", new RelayCommand(()=> RunRhinoCommand("PO_SplitRoom")));
                    _repairCommands.Add("Merge Rooms", new RelayCommand(()=> RunRhinoCommand("PO_MergeRooms")));
                    _repairCommands.Add("Validate Model", new RelayCommand(()=> RunRhinoCommand("PO_ValidateModel")));
                }

                // Each time the menu opens, new menu items are built, but they reuse the cached
                // command objects.
                foreach (var item in _repairCommands)
                {
                    contextMenu.Items.Add(new ButtonMenuItem()
                    {
                        Text = $"{item.Key}",
                        Command = item.Value
                    });
                }

                contextMenu.Show();
            }
        );

        public ICommand RunSimulationCommand => new RelayCommand(() =>
        {
            // Calls RhinoApp.ExecuteCommand directly with the panel's document, the same call
            // RunRhinoCommand makes.
            RhinoApp.ExecuteCommand(Document, "PO_RunSimulation");
        });

        public ICommand LoadResultsCommand => new RelayCommand(() =>
        {
            RhinoApp.ExecuteCommand(Document, "PO_LoadResults");
        });

        public ICommand EnergyResourceCommand => new RelayCommand(
            () =>
            {
                // Separators split the menu into energy items, radiance items and shared
                // resources; each item runs a fixed Rhino command through the properties below.
                var contextMenu = new Eto.Forms.ContextMenu();
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Energy Materials",
                    Command = EMaterialCommand
                });
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Energy Constructions",
                    Command = ConstrcutionCommand
                });
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Energy Construction Sets",
                    Command = ConstrSetCommand
                });
                contextMenu.Items.Add(new SeparatorMenuItem());
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Radiance Modifier",
                    Command = ModifierCommand
                });
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Radiance Modifier Sets",
                    Command = ModifierSetCommand
                });
                contextMenu.Items.Add(new SeparatorMenuItem());
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Schedules",
                    Command = ScheduleCommand
                });
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Program Types",
                    Command = ProgramTypeCommand
                });
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"HVAC Systems",
                    Command = HVACCommand
                });
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Service Hot Water Systems",
                    Command = SHWCommand
                });

                contextMenu.Show();
            }
        );

        /// <summary>
        /// This and the next eight commands open a resource manager each by running a fixed Rhino
        /// command against the panel's document.
        /// </summary>
        public ICommand EMaterialCommand => new RelayCommand(() =>
        {
            RunRhinoCommand("PO_EnergyMaterials");
        });

        public ICommand ConstrcutionCommand => new RelayCommand(() =>
        {
            RunRhinoCommand("PO_EnergyConstructions");
        });

        public ICommand ModifierCommand => new RelayCommand(() =>
        {
            RunRhinoCommand("PO_RadianceModifiers");
        });

        public ICommand ConstrSetCommand => new RelayCommand(() =>
        {
            RunRhinoCommand("PO_EnergyConstructionSets");
        });

        public ICommand ModifierSetCommand => new RelayCommand(() =>
        {
            RunRhinoCommand("PO_RadianceModifierSets");
        });

        public ICommand ScheduleCommand => new RelayCommand(() =>
        {
            RunRhinoCommand("PO_EnergySchedules");
        });

        public ICommand ProgramTypeCommand => new RelayCommand(() =>
        {
            RunRhinoCommand("PO_EnergyProgramTypes");
        });

        public ICommand HVACCommand => new RelayCommand(() =>
        {
            RunRhinoCommand("PO_EnergyHVACs");
        });

        public ICommand SHWCommand => new RelayCommand(() =>
        {
            RunRhinoCommand("PO_EnergySHWs");
        });


        public ICommand SettingParamCommand => new RelayCommand(
            () =>
            {
                // Settings menu with three entries, each bound to a command property further down.
                var contextMenu = new Eto.Forms.ContextMenu();
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Energy Simulation Parameters",
                    Command = ESimuParamCommand
                });
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Units",
                    Command = UnitSettingCommand
                });
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"License Manager",
                    Command = LicenseManagerCommand
                });

                contextMenu.Show();
            }
        );

        public ICommand HelperCommand => new RelayCommand(
            () =>
            {
                // Link items pass their address to OpenLinkCommand as the command parameter; the
                // other items run Rhino commands.
                var contextMenu = new Eto.Forms.ContextMenu();
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"User manual",
                    Command = UserManualCommand
                });

                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Discourse forum",
                    Command = OpenLinkCommand,
                    CommandParameter = "https://forum.vendor.example/"
                });
                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Posts and news",
                    Command = OpenLinkCommand,
                    CommandParameter = "https://www.vendor.example/blog"
                });

                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"Check updates",
                    ToolTip = "Check if there is a new version of the plugin available",
                    Command = CheckUpdatesCommand,
                });

                contextMenu.Items.Add(new ButtonMenuItem()
                {
                    Text = $"About",
                    Command = PluginInfoCommand
                });

                contextMenu.Show();
            }
        );

        public ICommand UserManualCommand => new RelayCommand(() =>
        {
            RunRhinoCommand("PO_UserManual");
        });

        public ICommand OpenLinkCommand => new RelayCommand<string>(
            (s) =>
            {
                // Writes the address to the command line and hands it to Process.Start. Any
                // exception is caught and shown through Utility.ShowMessage instead of leaving the
                // command.
                try
                {
                    string url = s;
                    RhinoApp.WriteLine($"Opening {url} in the browser");
                    System.Diagnostics.Process.Start(url);
                }
                catch (Exception e)
                {
                    Utility.ShowMessage(e);
                }
            }
        );

        public ICommand ESimuParamCommand => new RelayCommand(
            () =>
            {
                // The dialog edits a duplicate, so the original stays unchanged for comparison and
                // undo. A null result is ignored, and a result equal to the original changes
                // nothing and records no undo step.
                var modelEnt = ModelEntity.CurrentModel;
                var simuParam = modelEnt.GetSimulationParameter();
                var clone = simuParam.DuplicateSimulationParameter(); 
                var dialog = new Dialog_SimulationParameter(clone);
                var ret = dialog.ShowModal(RhinoEtoApp.MainWindow);
                if (ret != null)
                {
                    if (ret.Equals(simuParam))
                        return;

                    // The new parameter is set inside an undo record together with a custom undo
                    // event. That event puts the captured original back on the same model entity,
                    // so Rhino's undo restores it.
                    uint undoRecord = Document.BeginUndoRecord("Set Simulation Parameter");
                    modelEnt.SetSimulationParameter(ret);
                    Document.AddCustomUndoEvent("Set Simulation Parameter", delegate (object sender, Rhino.Commands.CustomUndoEventArgs eventArgs)
                    {
                        // Reset data in Rhino doc
                        modelEnt.SetSimulationParameter(simuParam);
                    });
                    Document.EndUndoRecord(undoRecord);
                }
            }
        );

        /// <summary>
        /// This and the next three commands each run one fixed Rhino command for updates, plug-in
        /// info, units and licensing.
        /// </summary>
        public ICommand CheckUpdatesCommand => new RelayCommand(
                () =>
                {
                    RunRhinoCommand("PO_CheckUpdates");
                }
            );

        public ICommand PluginInfoCommand => new RelayCommand(
                () =>
                {
                    RunRhinoCommand("PO_PluginInfo");
                }
            );

        public ICommand UnitSettingCommand => new RelayCommand(
                () =>
                {
                    RunRhinoCommand("PO_UnitsSetting");
                }
            );

        public ICommand LicenseManagerCommand => new RelayCommand(
                () =>
                {
                    RunRhinoCommand("PO_LicenseManager");
                }
            );

        #endregion

        #region Private fields
        /// <summary>
        /// Every loaded row for each manager, unfiltered. The event handlers edit these lists, and
        /// the Sync methods copy them into the grid collections.
        /// </summary>
        List<RoomViewData> AllRoomData = new List<RoomViewData>();
        TreeGridViewDataCollition<RoomViewData> _roomViewDataColletion = new TreeGridViewDataCollition<RoomViewData>();

        List<OrphanObjViewData> AllOrphanedData = new List<OrphanObjViewData>();
        TreeGridViewDataCollition<OrphanObjViewData> _orphanObjViewColletion = new TreeGridViewDataCollition<OrphanObjViewData>();

        List<RadianceObjViewData> AllRadianceData = new List<RadianceObjViewData>();
        TreeGridViewDataCollition<RadianceObjViewData> _radianceObjViewColletion = new TreeGridViewDataCollition<RadianceObjViewData>();
        #endregion

        /// <summary>
        /// Backing fields of the clickable flags; the starting values match the room manager being
        /// shown first.
        /// </summary>
        public bool _roomManagerClickable = false;
        public bool _roomManagerHelpersEnabled = true;
        public bool _faceManagerClickable = true;
        public bool _radianceManagerClickable = true;

        public uint DocumentRuntimeSerialNumber { get; }
        /// <summary>
        /// Looked up from the serial number on every access, so it is null once that document no
        /// longer exists.
        /// </summary>
        public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerialNumber);
        /// <summary>
        /// Set by each constructor call; static members reach the view model only through this
        /// field.
        /// </summary>
        public static HBMainPanelViewModel Instance;

        /// <summary>
        /// Repair menu commands, built on the first menu opening and kept afterwards.
        /// </summary>
        Dictionary<string, ICommand> _repairCommands;

        HBModelPanel_RoomManager _modelPanel_RoomManager;
        /// <summary>
        /// Created on first read and kept for the life of the view model, so switching managers
        /// reuses the same panel and its state.
        /// </summary>
        private HBModelPanel_RoomManager ModelPanel_RoomManager
        {
            get
            {
                if (_modelPanel_RoomManager == null)
                {
                    var panel = new HBModelPanel_RoomManager(this);
                    _modelPanel_RoomManager = panel;
                }
                return _modelPanel_RoomManager;
            }
        }

        HBModelPanel_OrphanObjManager _modelPanel_OrphanObjManager;
        /// <summary>
        /// Lazily created and kept, like the room manager panel.
        /// </summary>
        private HBModelPanel_OrphanObjManager ModelPanel_OrphanObjManager
        {
            get
            {
                if (_modelPanel_OrphanObjManager == null)
                {
                    var panel = new HBModelPanel_OrphanObjManager(this);
                    _modelPanel_OrphanObjManager = panel;
                }
                return _modelPanel_OrphanObjManager;
            }
        }

        HBModelPanel_RadianceObjManager _modelPanel_RadianceObjManager;
        /// <summary>
        /// Lazily created and kept, like the room manager panel.
        /// </summary>
        private HBModelPanel_RadianceObjManager ModelPanel_RadianceObjManager
        {
            get
            {
                if (_modelPanel_RadianceObjManager == null)
                {
                    var panel = new HBModelPanel_RadianceObjManager(this);
                    _modelPanel_RadianceObjManager = panel;
                }
                return _modelPanel_RadianceObjManager;
            }
        }

        #region Functions
        /// <summary>
        /// False while LoadDataAfterFileOpenedAsync is loading; set back to true when it completes.
        /// </summary>
        internal bool AllDataLoaded { get; set; }
        public ModelProperties HoneybeeModelProperties => CurrentModelEntity.HBModelProperties;
        /// <summary>
        /// Resolved through ModelEntity.CurrentModel on every access rather than stored.
        /// </summary>
        public ModelEntity CurrentModelEntity => ModelEntity.CurrentModel;

        #region Helpers

        /// <summary>
        /// Looks up a radiance modifier by identifier in the current model's properties, through
        /// the static Instance. Returns an empty string for an empty id, when any list on the way
        /// is null, or when nothing matches; otherwise returns the display name, or the identifier
        /// when that name is null.
        /// </summary>
        public static string GetModifierName(string id)
        {
            string discription = string.Empty;
            if (string.IsNullOrEmpty(id))
                return discription;

            var modifier = Instance.HoneybeeModelProperties?.Radiance?.ModifierList?.FirstOrDefault(c => c.Identifier == id);
            if (modifier == null)
                return discription;

            return modifier.DisplayName ?? modifier.Identifier;
        }

        /// <summary>
        /// Same lookup as GetModifierName, over the energy construction list.
        /// </summary>
        public static string GetConstructionName(string id)
        {
            string discription = string.Empty;
            if (string.IsNullOrEmpty(id))
                return discription;

            var modifier = Instance.HoneybeeModelProperties?.Energy?.ConstructionList?.FirstOrDefault(c => c.Identifier == id);
            if (modifier == null)
                return discription;

            return modifier.DisplayName ?? modifier.Identifier;
        }

        /// <summary>
        /// Same lookup as GetModifierName, over the radiance modifier set list.
        /// </summary>
        public static string GetModifierSetName(string id)
        {
            string discription = string.Empty;
            if (string.IsNullOrEmpty(id))
                return discription;

            var modifier = Instance.HoneybeeModelProperties?.Radiance?.ModifierSetList?.FirstOrDefault(c => c.Identifier == id);
            if (modifier == null)
                return discription;

            return modifier.DisplayName ?? modifier.Identifier;
        }

        /// <summary>
        /// Same lookup as GetModifierName, over the energy construction set list.
        /// </summary>
        public static string GetConstructionSetName(string id)
        {
            string discription = string.Empty;
            if (string.IsNullOrEmpty(id))
                return discription;

            var modifier = Instance.HoneybeeModelProperties?.Energy?.ConstructionSetList?.FirstOrDefault(c => c.Identifier == id);
            if (modifier == null)
                return discription;

            return modifier.DisplayName ?? modifier.Identifier;
        }

        /// <summary>
        /// Same lookup as GetModifierName, over the energy HVAC list.
        /// </summary>
        public static string GetHVACName(string id)
        {
            string discription = string.Empty;
            if (string.IsNullOrEmpty(id))
                return discription;

            var modifier = Instance.HoneybeeModelProperties?.Energy?.HVACList?.FirstOrDefault(c => c.Identifier == id);
            if (modifier == null)
                return discription;

            return modifier.DisplayName ?? modifier.Identifier;
        }

        /// <summary>
        /// Same lookup as GetModifierName, over the energy program type list.
        /// </summary>
        public static string GetProgramTypeName(string id)
        {
            string discription = string.Empty;
            if (string.IsNullOrEmpty(id))
                return discription;

            var modifier = Instance.HoneybeeModelProperties?.Energy?.ProgramTypeList?.FirstOrDefault(c => c.Identifier == id);
            if (modifier == null)
                return discription;

            return modifier.DisplayName ?? modifier.Identifier;
        }

        private void RunRhinoCommand(string commandName)
        {
            // Runs the named command against the panel's document, not necessarily the active one.
            var result = RhinoApp.ExecuteCommand(Document, commandName);
        }

        private void RunRhinoScript(string script)
        {
            // Runs a script string with echo off. Unlike RunRhinoCommand, it names no document.
            RhinoApp.RunScript(script, false);
        }
        #endregion

        //Data for RoomManager
        public async Task LoadAllRoomViewDataAsync(bool fileOpened = false)
        {
            // Skips the load while Rhino is opening the document, unless the call comes from the
            // file-opened path.
            if (IsRhinoFileOpenning() && !fileOpened)
                return;

            GridViewRoomViewData.Clear();
            var rooms = CurrentModelEntity.RoomObjects;
            // Starts one task per room object, each building its RoomViewData on a thread-pool
            // thread.
            var tasks = rooms.Select(_ => Task.Run(() => new RoomViewData(_))).ToList();
            var errs = new List<string>();
            StatusBar.ShowProgressMeter(0, tasks.Count, $"Reading {tasks.Count} room objects.", true, true);
            // Takes tasks as they finish, so rows enter the grid in completion order, not model
            // order. A faulted task adds its messages to errs instead of a row, and the progress
            // meter counts only added rows. With 10 rooms of which one fails, the meter ends at 9
            // of 10 and the error is shown once at the end.
            while (tasks.Count > 0)
            {
                var finished = await Task.WhenAny(tasks);
                if (!finished.IsFaulted && finished.Exception == null )
                {
                    GridViewRoomViewData.Add(finished.Result);
                }
                else
                {
                    var e = finished.Exception;
                    errs.Add(finished.Exception.Message);
                    if (e.InnerExceptions.Any())
                    {
                        var msgs = e.InnerExceptions.Select(x => x.Message);
                        errs.AddRange(msgs);
                    }
                }
                tasks.Remove(finished);


                StatusBar.UpdateProgressMeter(GridViewRoomViewData.Count, true);
            }

            // The full list is copied from the grid after loading, so the grid and AllRoomData
            // hold the same rows until a filter is applied.
            AllRoomData = GridViewRoomViewData.OfType<RoomViewData>().ToList();
            StatusBar.HideProgressMeter();

            if (errs.Any())
            {
                // All collected messages are shown together in one message, one per line.
                Utility.ShowMessage(string.Join(Environment.NewLine, errs));
            }
        }

        //Data for FaceManager
        public async Task LoadAllOrphanObjViewDataAsync(bool fileOpened = false)
        {
            if (IsRhinoFileOpenning() && !fileOpened)
                return;

            GridViewOrphanObjViewData.Clear();
            // Orphaned apertures, doors, faces and shades are queued in that order, but rows still
            // reach the grid in completion order.
            var objs = new List<HoneybeeBrepObject>();
            objs.AddRange(CurrentModelEntity.OrphanedApertureObjects);
            objs.AddRange(CurrentModelEntity.OrphanedDoorObjects);
            objs.AddRange(CurrentModelEntity.OrphanedFaceObjects);
            objs.AddRange(CurrentModelEntity.OrphanedShadeObjects);

            // Same completion-order loop as the room load, with the same error collection and
            // progress meter.
            var tasks = objs.Select(_ => Task.Run(() => new OrphanObjViewData(_))).ToList();
            int total = tasks.Count;
            var finishedResults = new List<OrphanObjViewData>();
            var errs = new List<string>();
            StatusBar.ShowProgressMeter(0, total, $"Reading {total} orphaned objects.", true, true);
            while (tasks.Count > 0)
            {
                var finished = await Task.WhenAny(tasks);
                if (!finished.IsFaulted && finished.Exception == null)
                {
                    GridViewOrphanObjViewData.Add(finished.Result);
                }
                else
                {
                    var e = finished.Exception;
                    errs.Add(finished.Exception.Message);
                    if (e.InnerExceptions.Any())
                    {
                        var msgs = e.InnerExceptions.Select(x => x.Message);
                        errs.AddRange(msgs);
                    }
                }

                tasks.Remove(finished);
                StatusBar.UpdateProgressMeter(GridViewOrphanObjViewData.Count, true);
            }

            AllOrphanedData = GridViewOrphanObjViewData.OfType<OrphanObjViewData>().ToList();
            StatusBar.HideProgressMeter();

            if (errs.Any())
            {
                Utility.ShowMessage(string.Join(Environment.NewLine, errs));
            }
        }

        //Data for RadianceManager
        public async Task LoadAllRadianceObjViewDataAsync(bool fileOpened = false)
        {
            if (IsRhinoFileOpenning() && !fileOpened)
                return;

            GridViewRadianceObjViewData.Clear();
            var objs = new List<RhinoObject>();
            // Sensor grids and views share one list and one grid; both go through the same loop as
            // the room load.
            objs.AddRange(CurrentModelEntity.SensorGridObjects);
            objs.AddRange(CurrentModelEntity.ViewObjects);
            var tasks = objs.Select(_ => Task.Run(() => new RadianceObjViewData(_))).ToList();
            int total = tasks.Count;
            var finishedResults = new List<RadianceObjViewData>();
            var errs = new List<string>();
            StatusBar.ShowProgressMeter(0, total, $"Reading {total} radiance objects.", true, true);
            while (tasks.Count > 0)
            {
                var finished = await Task.WhenAny(tasks);
                if (!finished.IsFaulted && finished.Exception == null)
                {
                    GridViewRadianceObjViewData.Add(finished.Result);
                }
                else
                {
                    var e = finished.Exception;
                    errs.Add(finished.Exception.Message);
                    if (e.InnerExceptions.Any())
                    {
                        var msgs = e.InnerExceptions.Select(x => x.Message);
                        errs.AddRange(msgs);
                    }
                }

                tasks.Remove(finished);
                StatusBar.UpdateProgressMeter(GridViewRadianceObjViewData.Count, true);
            }

            AllRadianceData = GridViewRadianceObjViewData.OfType<RadianceObjViewData>().ToList();
            StatusBar.HideProgressMeter();

            if (errs.Any())
            {
                Utility.ShowMessage(string.Join(Environment.NewLine, errs));
            }
        }



        /// <summary>
        /// Clears the three lists in place; the getters create any that are still null, so none is
        /// skipped.
        /// </summary>
        private void ClearSelectedObjs()
        {
            SelectedRooms.Clear();
            SelectedOrphanObjs.Clear();
            SelectedRadianceObjs.Clear();
        }

        #region Hook Rhino Events
        bool _events_hooked;

        internal void HookRhinoEvents()
        {
            // Unhooking first means the flag is always false when the check runs, so each handler
            // is attached once no matter how often this is called.
            UnhookRhinoEvents();
            if (!_events_hooked)
            {
                PollinationRhinoPlugIn.EndSelectHBObjects += OnSelectObjects;
                PollinationRhinoPlugIn.EndDeselectHBObjects += OnEndDeselectHBObjects;
                PollinationRhinoPlugIn.EndDeselectAllHBObjects += OnEndDeselectAllHBObjects;

                // The model-entity events keep the All* lists in step with added, deleted, updated
                // and transformed objects; the plug-in class events above mirror Rhino selection.
                ModelEntity.EndAddingObjects += OnEndAddingHBObject;
                ModelEntity.EndDeletingObjects += OnEndDeletingHBObjects;
                ModelEntity.EndUpdatingObjects += OnEndReplacingHBObjects;
                ModelEntity.EndTransformObjects += ModelEntity_EndTransformObjects;

                _events_hooked = true;
            }
        }

        internal void UnhookRhinoEvents()
        {
            // Does nothing when the flag is false, so calling it before any hook has no effect.
            if (_events_hooked)
            {
                PollinationRhinoPlugIn.EndSelectHBObjects -= OnSelectObjects;
                PollinationRhinoPlugIn.EndDeselectHBObjects -= OnEndDeselectHBObjects;
                PollinationRhinoPlugIn.EndDeselectAllHBObjects -= OnEndDeselectAllHBObjects;

                ModelEntity.EndAddingObjects -= OnEndAddingHBObject;
                ModelEntity.EndDeletingObjects -= OnEndDeletingHBObjects;
                ModelEntity.EndUpdatingObjects -= OnEndReplacingHBObjects;
                ModelEntity.EndTransformObjects -= ModelEntity_EndTransformObjects;

                _events_hooked = false;
            }
        }

        #region event process
        private void ModelEntity_EndTransformObjects(object sender, HBObjsEventArgs e)
        {
            if (this == null || e == null)
                return;

            // Only views need handling after a transform. Each moved view's row is rebuilt, then
            // only the radiance grid is refilled from its full list and the filter is reapplied
            // without forcing.
            var modifiedViews = e.HBObjects.OfType<ViewObject>().Distinct();
            if (!modifiedViews.Any())
                return;

            foreach (var rv in modifiedViews)
            {
                RecreateTopObj(rv);
            }

            SyncRadianceObjViewData();

            ReloadDataWithFilter(false);
        }

        /// <summary>
        /// The event wrapper always reloads; the three-argument form lets a caller rebuild rows
        /// without syncing the grids.
        /// </summary>
        void OnEndReplacingHBObjects(object sender, HBObjsEventArgs e) => OnEndReplacingHBObjects(sender, e, true);
        void OnEndReplacingHBObjects(object sender, HBObjsEventArgs e, bool reloadData)
        {
            if (this == null || e == null)
                return;

            var toBeModified = new List<RhinoObject>();
            // Child objects are mapped to their top host's Rhino object, so a changed aperture
            // rebuilds its room's row; Distinct drops repeats of the same top object. Sensor grids
            // and views are rebuilt directly.
            var reBuiltOjbs = e.HBObjects.OfType<ITopHost>().Select(c => c.TopObj.Object()).OfType<HoneybeeBrepObject>().Distinct();
            var reBuiltSensorGrids = e.HBObjects.OfType<SensorGridObject>();
            var reBuiltViews = e.HBObjects.OfType<ViewObject>();
            toBeModified.AddRange(reBuiltOjbs);
            toBeModified.AddRange(reBuiltSensorGrids);
            toBeModified.AddRange(reBuiltViews);

            foreach (var rv in toBeModified)
            {
                RecreateTopObj(rv);
            }

            if (reloadData)
            {
                // The grids are refilled from the full lists, which drops any filter, and
                // ReloadDataWithFilter(false) reapplies a key of two or more characters.
                SyncViewData();
                ReloadDataWithFilter(false);
            }
        }

        void OnEndDeletingHBObjects(object sender, HBObjsEventArgs e) => OnEndDeletingHBObjects(sender, e, true);
        void OnEndDeletingHBObjects(object sender, HBObjsEventArgs e, bool reloadData)
        {
            if (this == null || e == null)
                return;

            var topObjTobeDeleted = new List<HoneybeeBrepObject>();
            var childObjsTobeReloaded = new List<HoneybeeBrepObject>();
            var otherObjTobeDeleted = new List<RhinoObject>();
            // Sorts each deleted object: a top-host brep has its row removed, a child queues its
            // top host for rebuilding, and sensor grids and views have their rows removed. Nulls
            // and other types are skipped.
            foreach (var hboT in e.HBObjects) 
            {
                if (hboT == null)
                    continue;
                
                if (hboT is HoneybeeBrepObject hbo)
                {
                    if (hbo.IsTopHost)
                    {
                        topObjTobeDeleted.Add(hbo);
                    }
                    else
                    {
                        // A child whose top object no longer resolves to a brep object is skipped.
                        hbo = hbo.TopObj.Object() as HoneybeeBrepObject;
                        if (hbo == null)
                            continue;

                        childObjsTobeReloaded.Add(hbo);
                    }
                }
                else if (hboT is SensorGridObject || hboT is ViewObject)
                {
                    otherObjTobeDeleted.Add(hboT);
                }
            }

            topObjTobeDeleted = topObjTobeDeleted.Distinct().ToList();
            // Hosts being deleted are not rebuilt. For example, deleting room A together with one
            // aperture of room B removes A's row and rebuilds B's, while deleting B with its own
            // aperture only removes B's row.
            childObjsTobeReloaded = childObjsTobeReloaded.Distinct().Where(c => !topObjTobeDeleted.Contains(c)).ToList();

            var deleteObjs = otherObjTobeDeleted.Concat(topObjTobeDeleted);
            foreach (var rv in deleteObjs)
            {
                DeleteTopObj(rv);
            }

            foreach (var rv in childObjsTobeReloaded)
            {
                RecreateTopObj(rv);
            }

            if (reloadData)
            {
                SyncViewData();
                ReloadDataWithFilter(false);
            }
        }

        void OnEndAddingHBObject(object sender, HBObjsEventArgs e) => OnEndAddingHBObject(sender, e, true);
        /// <summary>
        /// Same flow as replacing: new children rebuild their host's row, and new grids or views
        /// get a row, appended when no row with that id exists.
        /// </summary>
        void OnEndAddingHBObject(object sender, HBObjsEventArgs e, bool reloadData)
        {
            if (this == null || e == null)
                return;

            var toBeModified = new List<RhinoObject>();
            var reBuiltOjbs = e.HBObjects.OfType<ITopHost>().Select(c => c.TopObj.Object()).OfType<HoneybeeBrepObject>().Distinct();
            var reBuiltSensorGrids = e.HBObjects.OfType<SensorGridObject>();
            var reBuiltViews = e.HBObjects.OfType<ViewObject>();
            toBeModified.AddRange(reBuiltOjbs);
            toBeModified.AddRange(reBuiltSensorGrids);
            toBeModified.AddRange(reBuiltViews);

            foreach (var rv in toBeModified)
            {
                RecreateTopObj(rv);
            }

            if (reloadData)
            {
                SyncViewData();
                ReloadDataWithFilter(false);
            }
        }

        void OnSelectObjects(object sender, HBObjsEventArgs e)
        {
            // Mirroring is skipped when there is no content, when the main panel is hidden, or
            // while the manager panel has focus.
            if (this?.Content is null)
                return;

            if (!Rhino.UI.Panels.IsPanelVisible(typeof(HBMainPanel), true))
                return;

            if (ObjManagerContent.HasFocus)
                return;

            try
            {
                if (ObjManagerContent is HBModelPanel_RoomManager roomManager)
                {
                    // Room rows are matched by top object id, object id and the sub-objects
                    // currently selected on that object.
                    var sectedIdsData = e.HBObjects.OfType<HoneybeeBrepObject>().Select(c =>
                    {
                        Guid topGuid = c.TopObj.ObjectId;
                        return new ViewDataSelection(topGuid, c.Id, c.GetSelectedSubObjects());
                    });
                    if (sectedIdsData == null || !sectedIdsData.Any())
                        return;

                    roomManager.SelectItems(sectedIdsData);
                }
                else if (ObjManagerContent is HBModelPanel_OrphanObjManager orphanObjManager)
                {
                    // Orphaned rows are matched by top object id and object id only, with no
                    // sub-objects.
                    var sectedIdsData = e.HBObjects.OfType<HoneybeeBrepObject>().Select(c =>
                    {
                        Guid topGuid = c.TopObj.ObjectId;
                        return new ViewDataSelection(topGuid, c.Id, null);
                    });
                    if (sectedIdsData == null || !sectedIdsData.Any())
                        return;

                    orphanObjManager.SelectItems(sectedIdsData);
                }
                else if (ObjManagerContent is HBModelPanel_RadianceObjManager radianceObjManager)
                {
                    // The radiance manager is given the plain object ids.
                    var sectedIdsData = e.HBObjects.Select(c => c.Id);
                    if (sectedIdsData == null || !sectedIdsData.Any())
                        return;

                    radianceObjManager.SelectItems(sectedIdsData);
                }

            }
            catch (Exception ex)
            {
                return;
            }

        }

        void OnEndDeselectAllHBObjects(object sender, EventArgs e)
        {
            if (this?.Content is null)
                return;

            if (!Rhino.UI.Panels.IsPanelVisible(typeof(HBMainPanel), true))
                return;

            if (ObjManagerContent.HasFocus)
                return;

            // Clears every row selection in the active manager.
            if (ObjManagerContent is HBModelPanel_RoomManager roomManager)
            {
                roomManager.ManagerPanel.UnselectAll();
            }
            else if (ObjManagerContent is HBModelPanel_OrphanObjManager orphanObjManager)
            {
                orphanObjManager.ManagerPanel.UnselectAll();
            }
            else if (ObjManagerContent is HBModelPanel_RadianceObjManager radObjManager)
            {
                radObjManager.ManagerPanel.UnselectAll();
            }
        }

        void OnEndDeselectHBObjects(object sender, HBObjsEventArgs e)
        {
            if (this?.Content is null)
                return;

            if (!Rhino.UI.Panels.IsPanelVisible(typeof(HBMainPanel), true))
                return;

            if (ObjManagerContent.HasFocus)
                return;

            if (ObjManagerContent is HBModelPanel_RoomManager roomManager)
            {
                // In the room manager only room objects count, matched by id against the grid
                // collection, so rows filtered out of the grid are not touched.
                var selectedObjs = e.HBObjects.OfType<RoomObject>().Select(c => c.Id);
                if (selectedObjs == null || !selectedObjs.Any())
                    return;

                var itemToBeDeselected = GridViewRoomViewData
                    .Where(c => selectedObjs.Contains(c.Id));

                roomManager.DeselectItems(itemToBeDeselected);
            }
            else if (ObjManagerContent is HBModelPanel_OrphanObjManager orphanObjManager)
            {
                // The orphaned and radiance managers match every deselected object by id against
                // their grids.
                var selectedObjs = e.HBObjects.Select(c => c.Id);
                if (selectedObjs == null || !selectedObjs.Any())
                    return;

                var itemToBeDeselected = GridViewOrphanObjViewData
                    .Where(c => selectedObjs.Contains(c.Id));

                orphanObjManager.DeselectItems(itemToBeDeselected);
            }
            else if (ObjManagerContent is HBModelPanel_RadianceObjManager radObjManager)
            {
                var selectedObjs = e.HBObjects.Select(c => c.Id);
                if (selectedObjs == null || !selectedObjs.Any())
                    return;

                var itemToBeDeselected = GridViewRadianceObjViewData
                    .Where(c => selectedObjs.Contains(c.Id));

                radObjManager.DeselectItems(itemToBeDeselected);
            }
        }
        #endregion

        #endregion
        void RecreateTopObj(RhinoObject oldObj)
        {
            // Dispatches on type: rooms first, then any other brep object as an orphaned row, then
            // sensor grids and views as radiance rows; other types are ignored. Because rooms are
            // tested first, a room object goes to the room list even if it also matches the brep
            // test.
            if (oldObj == null)
                return;

            if (oldObj is RoomObject oldRoomObj)
            {
                RecreateRoomObj(oldRoomObj);
            }
            else if (oldObj is HoneybeeBrepObject hO)
            {
                RecreateOrphanedObj(hO);
            }
            else if (oldObj is SensorGridObject sM)
            {
                RecreateRadianceObj(oldObj);
            }
            else if (oldObj is ViewObject rV)
            {
                RecreateRadianceObj(oldObj);
            }

            return;
        }

        void RecreateRadianceObj(RhinoObject oldObj)
        {
            if (oldObj == null)
                return;

            // Builds a fresh row. An existing row with the same id is replaced in place, keeping
            // its position and expanded state; otherwise the row is appended. Only the full list
            // changes, and the grid follows on the next sync.
            var newTopObj = new RadianceObjViewData(oldObj);

            var aData = AllRadianceData;
            var oriTopObj = aData.FirstOrDefault(c => c.Id == oldObj.Id);

            if (oriTopObj == null)
            {
                aData.Add(newTopObj);
            }
            else
            {
                var index = aData.IndexOf(oriTopObj);
                newTopObj.Expanded = oriTopObj.Expanded;
                aData[index] = newTopObj;
            }
        }

        void RecreateOrphanedObj(HoneybeeBrepObject oldObj)
        {
            if (oldObj == null)
                return;

            // Same replace-or-append step as RecreateRadianceObj, on the orphaned list.
            var newTopObj = new OrphanObjViewData(oldObj);

            var aData = AllOrphanedData;
            var oriTopObj = aData.FirstOrDefault(c => c.Id == oldObj.Id);

            if (oriTopObj == null)
            {
                aData.Add(newTopObj);
            }
            else
            {
                var index = aData.IndexOf(oriTopObj);
                newTopObj.Expanded = oriTopObj.Expanded;
                aData[index] = newTopObj;
            }
        }

        void RecreateRoomObj(RoomObject oldRoomObj)
        {
            if (oldRoomObj == null)
                return;

            var oldRoom = oldRoomObj;
            var newRoomData = new RoomViewData(oldRoom);

            var aData = AllRoomData;
            var oriRoomData = aData.FirstOrDefault(c => c.Id == oldRoom.Id);

            if(oriRoomData == null)
            {
                aData.Add(newRoomData);
            }
            else
            {
                // Child expansion is copied by position only when the child counts match. A room
                // that has six children before and after keeps each child's state; one going from
                // six to seven leaves all new child rows in their default state.
                newRoomData.Expanded = oriRoomData.Expanded;
                if (newRoomData.Children.Count == oriRoomData.Children.Count)
                {
                    for (int i = 0; i < newRoomData.Children.Count; i++)
                    {
                        newRoomData.Children[i].Expanded = oriRoomData.Children[i].Expanded;
                    }
                }
                var index = aData.IndexOf(oriRoomData);
                aData[index] = newRoomData;
            }
        }


        void DeleteTopObj(RhinoObject obj)
        {
            // Removes the row whose id matches from the full list chosen by the object's type;
            // with no match the list is left as is.
            var id = obj.Id;
            var rhObj = obj.Document;
            // Rooms are checked before the broader HoneybeeBrepObject test, so a room object is
            // removed from the room list rather than the orphaned one.
            if (obj is RoomObject)
            {
                var datas = AllRoomData;
                var toBeRemoved = datas.FirstOrDefault(c => c.Id == id);
                if (toBeRemoved == null)
                    return;

                datas.Remove(toBeRemoved);
            }
            else if(obj is SensorGridObject || obj is ViewObject)
            {
                var datas = AllRadianceData;
                var toBeRemoved = datas.FirstOrDefault(c => c.Id == id);
                if (toBeRemoved == null)
                    return;

                datas.Remove(toBeRemoved);
            }
            else if (obj is HoneybeeBrepObject)
            {
                var datas = AllOrphanedData;
                var toBeRemoved = datas.FirstOrDefault(c => c.Id == id);
                if (toBeRemoved == null)
                    return;

                datas.Remove(toBeRemoved);
            }
        }

        void SyncViewData()
        {
            // Refills all three grids from the full lists, discarding any filter; callers follow
            // this with ReloadDataWithFilter to reapply the key.
            SyncRoomViewData();
            SyncOrphanObjViewData();
            SyncRadianceObjViewData();
        }

        void SyncRoomViewData()
        {
            GridViewRoomViewData.Clear();
            GridViewRoomViewData.AddRange(AllRoomData);
        }

        void SyncOrphanObjViewData()
        {
            GridViewOrphanObjViewData.Clear();
            GridViewOrphanObjViewData.AddRange(AllOrphanedData);
        }

        void SyncRadianceObjViewData()
        {
            GridViewRadianceObjViewData.Clear();
            GridViewRadianceObjViewData.AddRange(AllRadianceData);
        }

        internal void ReloadDataWithFilter(bool forceRefresh)
        {
            // Filters the active manager's grid, then reloads every manager panel; the lazy
            // getters build any panel not yet created.
            ApplyFilter(forceRefresh);
            ModelPanel_RoomManager?.ReloadData(true);
            ModelPanel_OrphanObjManager?.ReloadData(true);
            ModelPanel_RadianceObjManager?.ReloadData(true);
        }

        private void ApplyFilter(bool forceRefresh = true)
        {
            // Only the active manager's grid is filtered; the others keep whatever the last sync
            // gave them.
            var f = FilterKey;
            // The key is wrapped as a contains-anywhere pattern. For example, "FL=[Level 1]"
            // becomes ".*FL=\[Level\ 1\].*".
            string regexPatten = ".*" + Regex.Escape(f ?? string.Empty) + ".*";
            // Every character of the key is escaped, so the FL=[...] and PT=[...] keys built by
            // FilterByClickCommand and any typed key match literally. The closing bracket, which
            // Regex.Escape leaves as is, is escaped as well.
            regexPatten = regexPatten.Replace("]", "\\]");

            if (ObjManagerContent is HBModelPanel_RoomManager)
            {
                var allData = AllRoomData;
                // A blank key, whitespace included, refills the grid with every row only when
                // forceRefresh is true; with false the grid is left as the caller's sync left it.
                if (string.IsNullOrWhiteSpace(f))
                {
                    if (!forceRefresh)
                        return;
                    GridViewRoomViewData.Clear();
                    GridViewRoomViewData.AddRange(allData);
                }
                else 
                {
                    // A one-character key leaves the grid unchanged. For example, typing L keeps
                    // the current rows, while LE filters them.
                    if (f.Length <= 1)
                        return;

                    // Case-insensitive search of each row's SearchableText. For the key le, a row
                    // whose text holds Level 1 matches.
                    var filteredData = allData.Where(c => Regex.IsMatch(c.SearchableText, regexPatten, RegexOptions.IgnoreCase));
                    GridViewRoomViewData.Clear();
                    GridViewRoomViewData.AddRange(filteredData);
                }

            }
            else if (ObjManagerContent is HBModelPanel_OrphanObjManager)
            {
                var allData = AllOrphanedData;
                if (string.IsNullOrWhiteSpace(f))
                {
                    if (!forceRefresh)
                        return;
                    GridViewOrphanObjViewData.Clear();
                    GridViewOrphanObjViewData.AddRange(allData);
                }
                else
                {
                    if (f.Length <= 1)
                        return;

                    // Same blank, one-character and match rules as the room branch, applied to the
                    // orphaned rows.
                    var filteredData = allData.Where(c => Regex.IsMatch(c.SearchableText, regexPatten, RegexOptions.IgnoreCase)).ToList();
                    GridViewOrphanObjViewData.Clear();
                    GridViewOrphanObjViewData.AddRange(filteredData);
                }
            }
            else if (ObjManagerContent is HBModelPanel_RadianceObjManager)
            {
                var allData = AllRadianceData;
                if (string.IsNullOrWhiteSpace(f))
                {
                    if (!forceRefresh)
                        return;
                    GridViewRadianceObjViewData.Clear();
                    GridViewRadianceObjViewData.AddRange(allData);
                }
                else
                {
                    if (f.Length <= 1)
                        return;

                    // Same rules again for sensor grid and view rows.
                    var filteredData = allData.Where(c => Regex.IsMatch(c.SearchableText, regexPatten, RegexOptions.IgnoreCase)).ToList();
                    GridViewRadianceObjViewData.Clear();
                    GridViewRadianceObjViewData.AddRange(filteredData);
                }
            }
        }

        #endregion
    }

}
