#region Using directives

using System;
using System.Collections.Generic;

using Rhino;
using Rhino.DocObjects;

using Eto.Forms;
using Eto.Drawing;

using Honeybee.UI;
using Zaldetec.UI;
#endregion

namespace Zaldetec.RH.UI
{
    /// <summary>
    /// Eto form for user to check adjacency of geometries in Rhino.
    /// </summary>
    public class Dialog_CheckGeometryAdjacency : Form
    {
        private static Dialog_CheckGeometryAdjacency _instance;
        private CheckGeometryAdjacencyPanelViewModel _vm;
        internal GridView GridView { get; private set; }

        /// <summary>
        /// Return the single instance of the dialog
        /// </summary>
        public static Dialog_CheckGeometryAdjacency Instance
        {
            get { 
                // Created on first use; OnClosed clears it so the next access builds a fresh form.
                _instance = _instance ?? new Dialog_CheckGeometryAdjacency();
                return _instance;
            }
        }
       
        private Dialog_CheckGeometryAdjacency()
        {
            Icon = Config.HoneybeeIcon;
            Title = "Check Geometries - Pollination";
            // Kept above the Rhino window so it stays visible while the user works in the
            // viewport.
            Topmost = true;
            Minimizable = false;
            Maximizable = false;
            ShowInTaskbar = false;
            Width = 360;

            DynamicLayout layout = new DynamicLayout();
            layout.DefaultPadding = new Padding(5);
            layout.DefaultSpacing = new Size(5, 5);

            _vm = new CheckGeometryAdjacencyPanelViewModel();
            // create controls
            var maxTol = new NumericStepper { DecimalPlaces = 3, MaximumDecimalPlaces = 5, Increment = 0.01 };

            var minTol = new NumericStepper { DecimalPlaces = 3, MaximumDecimalPlaces = 5, Increment = 0.001 };

            maxTol.ValueBinding.Bind(_vm, _ => _.MaxTol);
            minTol.ValueBinding.Bind(_vm, _ => _.MinTol);

            var button = new Button { Command = _vm.CheckObjCommand };
            button.TextBinding.Bind(_vm, _ => _.Name);

            GridView pgList = new GridView
            {
                ShowHeader = false,
                Height = 100,
            };
            pgList.Bind(_ => _.DataStore, _vm, _ => _.PointGroupCollection);

            GridColumn column3 = new GridColumn()
            {
                DataCell = new TextBoxCell
                {
                    Binding = Binding.Delegate<PointGroup, string>(r => $"{r.Count} points")
                }
            };

            pgList.Columns.Add(column3);
            // A cleared selection passes null, which the zoom command treats as no selection.
            pgList.SelectedItemsChanged += (s, e) => _vm.ZoomToSelectCommand.Execute(pgList.SelectedItem as PointGroup);
            this.GridView = pgList;

            Label totalCount = new Label();
            totalCount.Bind(c => c.Text, _vm, c => c.TotalCount);

            Button zoomAllButton = new Button { Text = "Zoom to All", Command = _vm.ZoomToAllCommand };

            // add controls to layout
            layout.AddSeparateRow("Max threshold:", maxTol);
            layout.AddSeparateRow("Min threshold:", minTol);
            layout.AddRow(button);

            layout.AddRow(pgList);

            layout.AddSeparateRow("Found", totalCount, "point group(s)");
            layout.AddRow(zoomAllButton);
            layout.AddRow(null);
            // set the content
            Content = layout;

        }
        
        /// <summary>
        /// Show the window with pre-defined size and location.
        /// </summary>
        /// <param name="owner">Rhino window.</param>
        public void ShowModal(Window owner)
        {
            // Placed near the owner's centre only on first show; later shows keep the position the
            // user chose.
            if (! Loaded)
            {
                Point location = owner.Bounds.Center;
                location.X -= Width / 2;
                // Shifted up by a fixed 200 so the window sits above the owner's centre.
                location.Y -= 200;
                Location = location;
            }
            Show();
        }

        /// <summary>
        /// Update the geometry
        /// </summary>
        /// <param name="documentRuntimeSerialNumber">Runtime serial number of the document.</param>
        /// <param name="sourceObjs">Objects to check.</param>
        /// <param name="minTol">Min threshold.</param>
        /// <param name="maxTol">Max threshold.</param>
        /// <param name="checkCurves">Whether curves are checked too.</param>
        public static void Update(uint documentRuntimeSerialNumber, List<RhinoObject> sourceObjs, double minTol,
            double maxTol, bool checkCurves = false)
        {
            CheckGeometryAdjacencyPanelViewModel.Instance.Update(documentRuntimeSerialNumber, sourceObjs, minTol, maxTol, checkCurves);
        }

        /// <summary>
        /// Unload event will trigger when users closes the dialog by pressing Esc
        /// </summary>
        protected override void OnUnLoad(EventArgs e)
        {
            base.OnUnLoad(e);
            // Esc unloads the form without closing it, so results and event hooks are released
            // here as well.
            CheckGeometryAdjacencyPanelViewModel.Clear();
            _vm.UnhookRhinoEvents();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Events are hooked only while the window is shown, matching the unhook on unload.
            _vm.HookRhinoEvents();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // when window is closed clean up the instance so a new instance
            // could start again
            _instance?.Dispose();
            _instance = null;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ChangeSize();
        }

        public void ChangeSize()
        {
            // About 220 pixels are left for the other controls; the grid never drops below 100
            // pixels.
            int height = (this?.Height - 220) ?? 0;
            GridView.Height = height <= 100 ? 100 : height;
        }

    }
}
