/*
 * Builds an Eto panel for Rhino whose controls bind to, or call commands on, one shared
 * HBMainPanelViewModel: a right-aligned display and tools toolbar, a model-name box, two element
 * toolbar rows, a swappable manager area and simulation buttons. The constructor stores the view
 * model and then builds the whole layout once, so the view model must exist before any control is
 * made. Load and show hook Rhino events through the view model, and unload unhooks them. Size
 * changes are forwarded to whichever manager view the view model currently exposes. Typing in the
 * filter box reloads filtered data once the view model reports everything loaded.
 */
using System;
using Eto;
using Eto.Forms;
using Rhino;
using Eto.Drawing;

namespace Zaldetec.RH.UI
{
    /// <summary>
    /// Keeps no state of its own besides the view model: every command, enabled flag and text value
    /// lives there, so two panels built on one view model would show the same state.
    /// </summary>
    public class HBModelPanel : Panel
    {
        
        /// <summary>
        /// Set once in the constructor and read by every builder and event handler below; protected
        /// so subclasses reach the same instance.
        /// </summary>
        protected HBMainPanelViewModel ViewModel { get; }
        public HBModelPanel(HBMainPanelViewModel viewModel)
        {
            // Must be assigned before Initialize runs, because the builders read commands from
            // this property and bind to it; a null view model makes construction fail at the first
            // member access there.
            ViewModel = viewModel;
            Initialize();

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Paired with the unhook in OnUnLoad, so Rhino events stop reaching the view model
            // once the panel leaves its window.
            ViewModel.HookRhinoEvents();
        }

        protected override void OnUnLoad(EventArgs e)
        {
            base.OnUnLoad(e);
            ViewModel.UnhookRhinoEvents();
        }
        /// <summary>
        /// Calls the same hook as OnLoad, so HookRhinoEvents is reached from both the load and the
        /// shown events.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            ViewModel.HookRhinoEvents();
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            //Panel里面的哪个内容，内容的大小发生改变
            if (ViewModel.ObjManagerContent is HBModelPanel_RoomManager cRoom)
            {
                cRoom.ChangeSize();
            }
            else if (ViewModel.ObjManagerContent is HBModelPanel_OrphanObjManager cOrp)
            {
                cOrp.ChangeSize();
            }
        }

        #region Generate UI 
        /// <summary>
        /// Builds one vertical stack of rows from top to bottom: model toolbar, name box, the
        /// action-button row, the tab and filter row, the manager area, the two simulation buttons,
        /// then an empty filler row.
        /// </summary>
        private void Initialize()
        {
            var layout = new DynamicLayout();
            layout.Padding = new Padding(4);
            layout.Spacing = new Size(4, 4);
            var modelToolbar = CreateModelToolbar();
            var modelDisplayName = new TextBox { PlaceholderText = "Model Name" };
            // Two-way, so edits in the box write ModelDisplayName and changes made by the view
            // model show up in the box.
            modelDisplayName.TextBinding.Bind(ViewModel, _ => _.ModelDisplayName, DualBindingMode.TwoWay);
            // One-way: the tooltip follows ModelIdentifier and is never written back.
            modelDisplayName.Bind(_ => _.ToolTip, ViewModel, _ => _.ModelIdentifier);
            var elementToolbars = CreateElementToolbar();
            var objManager = new Panel();
            // Binding Content to ObjManagerContent lets the view model swap the manager shown by
            // setting that property; OnSizeChanged reads the same property to forward resizes.
            objManager.Bind(_ => _.Content, ViewModel, _ => _.ObjManagerContent);

            var runSimButton = new Button { Text = "Run Simulation" };
            runSimButton.Command = ViewModel.RunSimulationCommand;
            var loadResultsButton = new Button { Text = "Load Results" };
            loadResultsButton.Command = ViewModel.LoadResultsCommand;

            layout.AddRow(modelToolbar);
            layout.AddRow(modelDisplayName);
            // CreateElementToolbar returns the add/edit/delete row first and the tab/filter row
            // second, and that order is kept here.
            foreach (var item in elementToolbars)
            {
                layout.AddRow(item);
            }
            layout.AddRow(objManager);
            layout.AddRow(runSimButton);
            layout.AddRow(loadResultsButton);
            // In an Eto DynamicLayout a null row is a scaling spacer that takes the leftover
            // height, keeping the rows above packed at the top.
            layout.AddRow(null);
            Content = layout;
            
        }
        /// <summary>
        /// Returns a right-aligned horizontal row of 24-wide icon buttons split into groups by gray
        /// one-pixel lines; each button only forwards to a view-model command.
        /// </summary>
        private StackLayout CreateModelToolbar()
        {
            var colorByFaceType = new Button
            {
                ToolTip = "Color by face type",
                Image = ViewDataHelper.ByFaceTypeIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var colorByBoundaryCondition = new Button
            {
                ToolTip = "Color by boundary condition",
                Image = ViewDataHelper.ByBoundaryConditionIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var colorByFaceNormal = new Button
            {
                ToolTip = "Color by face normal",
                Image = ViewDataHelper.ByFaceNormalIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var settingModelParam = new Button
            {
                ToolTip = "Renderer settings",
                Image = ViewDataHelper.RendererSettingIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var colorByRoomProperty = new Button
            {
                ToolTip = "Color by room property",
                Image = ViewDataHelper.ByRoomPropertyIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };
            var colorByFaceProperty = new Button
            {
                ToolTip = "Color by face property",
                Image = ViewDataHelper.ByFacePropertyIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            // A 1 by 24 gray Drawable acts as a vertical separator matching the button height.
            var statisDividLine = new Drawable { Width = 1, Height = 24, BackgroundColor = Colors.Gray };

            var selMode = new Button
            {
                ToolTip = "Room Selection On/Off",
                Image = ViewDataHelper.RoomSelectionIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };
            // The binding replaces the initial RoomSelectionIcon with SelectModeIcon, so the view
            // model controls which icon the selection toggle shows.
            selMode.Bind(_ => _.Image, ViewModel, _ => _.SelectModeIcon, DualBindingMode.TwoWay);
            var helperDividLine = new Drawable { Width = 1, Height = 24, BackgroundColor = Colors.Gray };

            var repairModel = new Button
            {
                ToolTip = "Repair Tools",
                Image = ViewDataHelper.RepairIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var energyResource = new Button
            {
                ToolTip = "Model Resources",
                Image = ViewDataHelper.HBResourcesIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var settingButton = new Button
            {
                ToolTip = "Settings",
                Image = ViewDataHelper.SettingsIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var helpButton = new Button
            {
                ToolTip = "Help",
                Image = ViewDataHelper.HelpIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            // The Items order sets the on-screen order, which differs from the declaration order
            // above: both property-colour buttons come before the renderer-settings button.
            var toolbarLayout = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                Spacing = 4,
                Items =
                {
                    colorByFaceType,
                    colorByBoundaryCondition,
                    colorByFaceNormal,
                    colorByRoomProperty,
                    colorByFaceProperty,
                    settingModelParam,
                    statisDividLine,
                    selMode,
                    helperDividLine,
                    repairModel,
                    energyResource,
                    settingButton,
                    helpButton
                }
            };

            // Commands are assigned after the row is built; Command is a plain property, so the
            // order relative to layout creation has no effect.
            colorByFaceType.Command = ViewModel.ColorByFaceTypeCommand;
            colorByBoundaryCondition.Command = ViewModel.ColorByBcCommand;
            colorByFaceNormal.Command = ViewModel.ColorByFaceNormalCommand;
            colorByRoomProperty.Command = ViewModel.ColorByRoomPropertyCommand;
            colorByFaceProperty.Command = ViewModel.ColorByFacePropertyCommand;
            settingModelParam.Command = ViewModel.RendererSettingCommand;
            selMode.Command = ViewModel.RoomSelCommand;
            repairModel.Command = ViewModel.RepairToolsCommand;
            energyResource.Command = ViewModel.EnergyResourceCommand;
            settingButton.Command = ViewModel.SettingParamCommand;
            helpButton.Command = ViewModel.HelperCommand;

            return toolbarLayout;
        }

        /// <summary>
        /// Returns two rows as an array: a centered row of add, edit and delete buttons, then a row
        /// with the manager tabs, refresh, filter, isolate and a keyword box.
        /// </summary>
        private Panel[] CreateElementToolbar()
        {
            var roomTab = new Button
            {
                ToolTip = "Room Manager",
                Image = ViewDataHelper.RoomTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var orphanedObjTab = new Button
            {
                ToolTip = "Orphaned Object Manager",
                Image = ViewDataHelper.OrphanedObjTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var radObjTab = new Button
            {
                ToolTip = "Sensor Grid and View manager",
                Image = ViewDataHelper.RadianceObjTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var addRoomBtn = new Button
            {
                ToolTip = "Add Rooms",
                Image = ViewDataHelper.AddRoomTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var addFaceBtn = new Button
            {
                ToolTip = "Add Opaque Faces",
                Image = ViewDataHelper.AddFaceTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var addApertureBtn = new Button
            {
                ToolTip = "Add Apertures",
                Image = ViewDataHelper.AddWindowTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var addDoorBtn = new Button
            {
                ToolTip = "Add Doors",
                Image = ViewDataHelper.AddDoorTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var addShadeBtn = new Button
            {
                ToolTip = "Add Shades",
                Image = ViewDataHelper.AddContextShadeTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var addGridBtn = new Button
            {
                ToolTip = "Add Sensor Grids",
                Image = ViewDataHelper.AddSensorGridTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var addViewsBtn = new Button
            {
                ToolTip = "Add Views",
                Image = ViewDataHelper.AddViewsTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };
            // The edit button is the only one here created disabled; no binding in this method
            // changes its Enabled state.
            var editObjBtn = new Button
            {
                ToolTip = "Edit",
                Image = ViewDataHelper.EditTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24,
                Enabled = false
            };
            var deleteObjBtn = new Button
            {
                ToolTip = "Delete",
                Image = ViewDataHelper.DeleteTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var refreshBtn = new Button
            {
                ToolTip = "Refresh Manager",
                Image = ViewDataHelper.RefreshManagerTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };
            var filterBtn = new Button
            {
                ToolTip = "Filter By",
                Image = ViewDataHelper.FilterTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            var isolateBtn = new Button
            {
                ToolTip = "Isolate Filtered Rooms",
                Image = ViewDataHelper.IsolateShowTabIcon,
                ImagePosition = ButtonImagePosition.Overlay,
                Width = 24
            };

            // The keyword box writes FilterKey two-way and has a fixed 200 by 24 size, so it does
            // not stretch with the panel.
            var filterByKeyword = new TextBox { PlaceholderText = "Filter" };
            filterByKeyword.TextBinding.Bind(ViewModel, _ => _.FilterKey, DualBindingMode.TwoWay);
            filterByKeyword.Height = 24;
            filterByKeyword.Width = 200;

            // The tab buttons follow separate clickable flags in the view model, while filter and
            // isolate share RoomManagerHelpersEnabled, so those two always switch together.
            roomTab.Bind(_ => _.Enabled, ViewModel, _ => _.RoomManagerClickable);
            orphanedObjTab.Bind(_ => _.Enabled, ViewModel, _ => _.FaceManagerClickable);
            radObjTab.Bind(_ => _.Enabled, ViewModel, _ => _.RadianceManagerClickable);
            filterBtn.Bind(_ => _.Enabled, ViewModel, _ => _.RoomManagerHelpersEnabled);
            isolateBtn.Bind(_ => _.Enabled, ViewModel, _ => _.RoomManagerHelpersEnabled);

            roomTab.Command = ViewModel.ShowRoomManagerCommand;
            orphanedObjTab.Command = ViewModel.ShowOrphanManagerCommand;
            radObjTab.Command = ViewModel.ShowRadianceManagerCommand;
            addRoomBtn.Command = ViewModel.AddRoomCommand;
            addFaceBtn.Command = ViewModel.AddFaceCommand;
            addApertureBtn.Command = ViewModel.AddApertureCommand;
            addDoorBtn.Command = ViewModel.AddDoorCommand;
            addShadeBtn.Command = ViewModel.AddShadeCommand;
            addGridBtn.Command = ViewModel.AddGridCommand;
            addViewsBtn.Command = ViewModel.AddViewCommand;
            editObjBtn.Command = ViewModel.EditObjectCommand;
            deleteObjBtn.Command = ViewModel.DeleteObjectCommand;
            refreshBtn.Command = ViewModel.RefreshManagerCommand;
            filterBtn.Command = ViewModel.FilterByClickCommand;
            isolateBtn.Command = ViewModel.IsolateShowCommand;

            //close all room related features
            roomTab.Enabled = false;
            // These direct sets give the starting state, overriding whatever the bindings just
            // applied: room tab off, orphan and radiance tabs on; each value stays until the view
            // model reports a change to its bound property.
            orphanedObjTab.Enabled = true;
            radObjTab.Enabled = true;

            // Action buttons sit centered in a fixed-spacing StackLayout, so they keep their 24
            // width instead of stretching.
            var layout1 = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Spacing = 4,
                Items =
                {
                    addRoomBtn,
                    addFaceBtn,
                    addApertureBtn,
                    addDoorBtn,
                    addShadeBtn,
                    addGridBtn,
                    addViewsBtn,
                    editObjBtn,
                    deleteObjBtn
                }
            };

            // A DynamicLayout row places the tabs, helper buttons and keyword box side by side
            // with 4-pixel gaps.
            var layout2 = new DynamicLayout { DefaultSpacing = new Size(4, 4) };
            layout2.AddRow(roomTab, orphanedObjTab, radObjTab, refreshBtn, filterBtn, isolateBtn,
                           filterByKeyword);

            // Runs on every text change, so each keystroke triggers a filtered reload once the
            // data has loaded.
            filterByKeyword.TextChanged += (s, e) => {
                // While loading is not finished, only a message goes to the Rhino command line and
                // no filtering happens; the typed text stays in the box and in FilterKey, so the
                // next edit after loading applies it.
                if (ViewModel.AllDataLoaded == false)
                {
                  
                    RhinoApp.WriteLine("Still loading data, please try again a few seconds later!");
                }
                else  ViewModel.ReloadDataWithFilter(true);

                };

            // The array order sets the row order in Initialize: action buttons above the tab and
            // filter row.
            return new Panel[] { layout1, layout2 };

        }
        #endregion
    }
}
