/*
 * Builds a fixed-size, always-on-top settings window whose checkboxes, slider and stepper are
 * bound to a RenderFilterViewModel, which reads and writes the static Core.Render.ObjectRenderer
 * state. The view model's constructor copies the renderer's current face-type filter,
 * boundary-condition filter and note flag into its own fields, so the boxes open showing the
 * renderer's current settings. Ticking a box changes only those fields. Nothing reaches the
 * renderer until the Refresh button runs SetRendererSettings, which rewrites the filter lists,
 * picks the render mode from Display, clears the mesh cache and redraws. Transparency is the
 * exception: its setter writes to the renderer at once.
 */
using Eto.Drawing;
using Eto.Forms;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;


namespace Zaldetec.RH.UI
{
    /// <summary>
    /// A dialog class for adjusting the renderer filter settings
    /// </summary>
    public class Dialog_RenderFilter : Form
    {
        /// <summary>
        /// A dialog class for adjusting the renderer filter settings
        /// </summary>
        /// <param name="renderMode">Render mode to create view</param>
        public Dialog_RenderFilter(Core.Render.RenderMode renderMode)
        {
            // The view model is built first because every control below binds to it. It snapshots
            // the renderer's settings at this moment.
            RenderFilterViewModel vm = new RenderFilterViewModel(renderMode);

            Padding = new Padding(5);

            Icon = Honeybee.UI.Config.HoneybeeIcon;
            Title = "Renderer Settings - Pollination";

            WindowStyle = WindowStyle.Default;
            this.Width = 420;
            Topmost = true;
            Minimizable = false;
            Maximizable = false;
            Resizable = false;
            ShowInTaskbar = false;
            Icon = Honeybee.UI.DialogHelper.HoneybeeIcon;

            DynamicLayout mainLayout = new DynamicLayout();

            Button LoadDefaultsButton = new Button() { Text = "Refresh" };
            // This command is the only path that copies the checkbox states into the renderer. The
            // property builds a new RelayCommand on each read, and this is the one kept.
            LoadDefaultsButton.Command = vm.SetRendererSettingsCommand;

            Button closeButton = new Button() { Text = "Close" };
            // Closing does not apply pending checkbox changes; any not sent with Refresh are
            // dropped along with the view model.
            closeButton.Click += (sender, e) => this.Close();

            GroupBox faceFilterGroup = new GroupBox() { Text = "Face Type Filter" };
            DynamicLayout faceColumn = new DynamicLayout() { Width = 180 };
            CheckBox roofCheckBox = new CheckBox() { Text = "RoofCeiling" };
            // The bound property's setter raises no PropertyChanged, so ticks flow into the model
            // but later model changes are not pushed back to the box. The same holds for every
            // checkbox below.
            roofCheckBox.CheckedBinding.Bind(vm, m => m.RoofCeiling);
            faceColumn.AddRow(roofCheckBox);

            CheckBox wallCheckBox = new CheckBox() { Text = "Wall" };
            wallCheckBox.CheckedBinding.Bind(vm, m => m.Wall);
            faceColumn.AddRow(wallCheckBox);

            CheckBox apertureCheckBox = new CheckBox() { Text = "Aperture" };
            apertureCheckBox.CheckedBinding.Bind(vm, m => m.Aperture);
            faceColumn.AddRow(apertureCheckBox);

            CheckBox doorCheckBox = new CheckBox() { Text = "Door" };
            doorCheckBox.CheckedBinding.Bind(vm, m => m.Door);
            faceColumn.AddRow(doorCheckBox);

            CheckBox floorCheckBox = new CheckBox() { Text = "Floor" };
            floorCheckBox.CheckedBinding.Bind(vm, m => m.Floor);
            faceColumn.AddRow(floorCheckBox);

            CheckBox shadeCheckBox = new CheckBox() { Text = "Shade" };
            shadeCheckBox.CheckedBinding.Bind(vm, m => m.Shade);
            faceColumn.AddRow(shadeCheckBox);

            CheckBox airBoundaryCheckBox = new CheckBox() { Text = "AirBoundary" };
            airBoundaryCheckBox.CheckedBinding.Bind(vm, m => m.AirBoundary);
            faceColumn.AddRow(airBoundaryCheckBox);

            // A null row is Eto's scaling spacer. It takes the leftover height so the checkboxes
            // stay packed at the top of the group.
            faceColumn.AddRow(null);

            faceFilterGroup.Content = faceColumn;

            GroupBox bcFilterGroup = new GroupBox() { Text = "Boundary Condition Filter" };
            DynamicLayout bcColumn = new DynamicLayout();

            CheckBox outdoorCheckBox = new CheckBox() { Text = "Outdoors" };
            outdoorCheckBox.CheckedBinding.Bind(vm, m => m.Outdoor);
            bcColumn.AddRow(outdoorCheckBox);

            CheckBox surfaceCheckBox = new CheckBox() { Text = "Surface" };
            surfaceCheckBox.CheckedBinding.Bind(vm, m => m.Surface);
            bcColumn.AddRow(surfaceCheckBox);

            CheckBox groundCheckBox = new CheckBox() { Text = "Ground" };
            groundCheckBox.CheckedBinding.Bind(vm, m => m.Ground);
            bcColumn.AddRow(groundCheckBox);

            CheckBox adiabaticCheckBox = new CheckBox() { Text = "Adiabatic" };
            adiabaticCheckBox.CheckedBinding.Bind(vm, m => m.Adiabatic);
            bcColumn.AddRow(adiabaticCheckBox);

            // Same top-packing spacer as in the face column.
            bcColumn.AddRow(null);

            bcFilterGroup.Content = bcColumn;

            GroupBox noteSettingsGroup = new GroupBox() { Text = "Notes" };
            DynamicLayout notesColumn = new DynamicLayout();
            CheckBox showNotesCheckBox = new CheckBox() { Text = "Display notes" };
            showNotesCheckBox.CheckedBinding.Bind(vm, m => m.ShowNotes);
            notesColumn.AddRow(showNotesCheckBox);
            noteSettingsGroup.Content = notesColumn;

            DynamicLayout filterColumn = new DynamicLayout();
            filterColumn.AddRow(bcFilterGroup);
            filterColumn.AddRow(noteSettingsGroup);

            // The slider works in percent, from 0 to 100, matching the scale the Transparency
            // property exposes.
            Slider transparencySlider = new Slider();
            transparencySlider.MinValue = 0;
            transparencySlider.MaxValue = 100;
            transparencySlider.TickFrequency = 20;
            // Slider and stepper both bind to Transparency. Because its setter raises
            // PropertyChanged, moving one updates the other, and each change reaches the renderer
            // immediately instead of waiting for Refresh.
            transparencySlider.Bind(_ => _.Value, vm, m => m.Transparency);
            transparencySlider.Bind(_ => _.Enabled, vm, m => m.EnableTrans);

            NumericStepper transNumeric = new NumericStepper();
            transNumeric.MinValue = 0;
            transNumeric.MaxValue = 100;
            transNumeric.MaximumDecimalPlaces = 0;
            // With no decimal places and steps of 5, the stepper works in whole percents on the
            // slider's scale.
            transNumeric.Increment = 5;
            transNumeric.Bind(_ => _.Value, vm, m => m.Transparency);
            transNumeric.Bind(_ => _.Enabled, vm, m => m.EnableTrans);

            CheckBox displayCheckBox = new CheckBox() { Text = "Display" };
            // Display is read only when Refresh runs. It chooses between the dialog's render mode
            // and DefaultRhinoView.
            displayCheckBox.Bind(_ => _.Checked, vm, m => m.Display);

            mainLayout.DefaultSpacing = new Size(5, 5);
            mainLayout.DefaultPadding = new Padding(5);

            mainLayout.AddRow(displayCheckBox);
            mainLayout.AddSeparateRow(faceFilterGroup, filterColumn);
            mainLayout.AddSeparateRow("Transparency: ", null, transNumeric);
            mainLayout.AddRow(transparencySlider);
            // The null cells on both sides center the two buttons in the row.
            mainLayout.AddSeparateRow(null, LoadDefaultsButton, closeButton, null);
            mainLayout.AddRow(null);

            Content = mainLayout;

            // Closes the window whenever Rhino raises CloseDocument, whichever document is
            // closing.
            Rhino.RhinoDoc.CloseDocument += (s, e) => this.Close();
        }

        /// <summary>
        /// Positions the form and opens it with Show, so the call returns at once and the owner
        /// stays usable.
        /// </summary>
        public void ShowModal(Window owner)
        {
            Owner = owner;
            // Example: an owner centered at (1000, 600) puts the 420-wide form's top-left at (790,
            // 400). The form is centered horizontally on the owner and starts 200 pixels above the
            // owner's center.
            Point p = owner.Bounds.Center;
            p.X = p.X - this.Width / 2;
            p.Y = p.Y - 200;
            Location = p;

            this.Show();
        }
    }

    /// <summary>
    /// Holds staged copies of the renderer's filter flags, applied together by SetRendererSettings.
    /// Transparency is the exception and is written straight through to the renderer.
    /// </summary>
    public class RenderFilterViewModel : Rhino.UI.ViewModel
    {
        #region field
        /// <summary>
        /// Each flag mirrors whether a value is in one of the renderer's filter lists. The
        /// constructor overwrites every field here except _display, so Display always starts true.
        /// </summary>
        private bool _airBoundary = true;
        private bool _aperture = true;
        private bool _door = true;
        private bool _floor = true;
        private bool _roofCeiling = true;
        private bool _shade = true;
        private bool _wall = true;
        private bool _outdoor = true;
        private bool _ground = true;
        private bool _surface = true;
        private bool _adiabatic = true;
        private bool _showNotes = true;
        private bool _display = true;
        private bool _enableTrans = true;
        /// <summary>
        /// The mode applied when Display is on. It is replaced once in the constructor.
        /// </summary>
        private Core.Render.RenderMode _renderMode = Core.Render.RenderMode.DefaultRhinoView;
        #endregion

        #region properties
        public bool AirBoundary
        {
            get => _airBoundary;

            set
            {
                // The early return skips identical writes. The setter notifies no listener, and
                // the value stays local until SetRendererSettings copies it out.
                if (_airBoundary == value) return;

                _airBoundary = value;
            }
        }

        public bool Aperture
        {
            get => _aperture;

            set
            {
                if (_aperture == value) return;

                _aperture = value;
            }
        }

        public bool Door
        {
            get => _door;

            set
            {
                if (_door == value) return;

                _door = value;
            }
        }

        public bool Floor
        {
            get => _floor;

            set
            {
                if (_floor == value) return;

                _floor = value;
            }
        }

        public bool RoofCeiling
        {
            get => _roofCeiling;

            set
            {
                if (_roofCeiling == value) return;

                _roofCeiling = value;
            }
        }

        public bool Shade
        {
            get => _shade;

            set
            {
                if (_shade == value) return;

                _shade = value;
            }
        }

        public bool Wall
        {
            get => _wall;

            set
            {
                if (_wall == value) return;

                _wall = value;
            }
        }

        public bool Outdoor
        {
            get => _outdoor;

            set
            {
                if (_outdoor == value) return;

                _outdoor = value;
            }
        }

        public bool Ground
        {
            get => _ground;

            set
            {
                if (_ground == value) return;

                _ground = value;
            }
        }

        public bool Surface
        {
            get => _surface;

            set
            {
                if (_surface == value) return;

                _surface = value;
            }
        }

        public bool Adiabatic
        {
            get => _adiabatic;

            set
            {
                if (_adiabatic == value) return;

                _adiabatic = value;
            }
        }

        public bool ShowNotes
        {
            get => _showNotes;

            set
            {
                if (_showNotes == value) return;

                _showNotes = value;
            }
        }

        /// <summary>
        /// Exposed as a percent from 0 to 100 over a renderer value stored as a fraction, so the
        /// getter multiplies by 100.
        /// </summary>
        public double Transparency
        {
            get => Core.Render.ObjectRenderer.Transparency * 100;

            set
            {
                // Values above 0.999 are treated as percents and divided by 100; smaller ones are
                // taken as fractions already. For example, 40 becomes 0.4 and 100 becomes 1.0,
                // while 0.5 stays 0.5 and 0 stays 0.
                double val = (value > 0.999) ? value / 100 : value;

                // An unchanged value returns before notifying, so the update echoed back from the
                // other bound control stops here.
                if (Core.Render.ObjectRenderer.Transparency == val) return;
                Core.Render.ObjectRenderer.Transparency = val;
                // Notifying lets both the slider and the stepper pick up the new value.
                RaisePropertyChanged("Transparency");
            }
        }

        public bool Display
        {
            get => _display;

            set
            {
                if (_display == value) return;

                _display = value;
            }
        }

        public bool EnableTrans
        {
            // Drives the Enabled state of both transparency controls.
            get => _enableTrans;

            set
            {
                if (_enableTrans == value) return;

                _enableTrans = value;
            }
        }
        #endregion

        #region contructor
        /// <summary>
        /// Reads the renderer's settings into the fields. ToList makes a new list, so reading here
        /// never alters the renderer's own lists.
        /// </summary>
        public RenderFilterViewModel(Core.Render.RenderMode renderMode)
        {
            _renderMode = renderMode;

            List<Core.Render.RenderFaceType> filters = Core.Render.ObjectRenderer.RenderObjectFilter.ToList();
            // A type missing from the renderer's list starts unticked, so an empty filter list
            // opens with every face box clear.
            this._airBoundary = filters.Contains(Core.Render.RenderFaceType.AirBoundary);
            this._aperture = filters.Contains(Core.Render.RenderFaceType.Aperture);
            this._door = filters.Contains(Core.Render.RenderFaceType.Door);
            this._floor = filters.Contains(Core.Render.RenderFaceType.Floor);
            this._roofCeiling = filters.Contains(Core.Render.RenderFaceType.RoofCeiling);
            this._shade = filters.Contains(Core.Render.RenderFaceType.Shade);
            this._wall = filters.Contains(Core.Render.RenderFaceType.Wall);

            List<Core.Render.RenderBoundaryCondition> bcs = Core.Render.ObjectRenderer.RenderBoundaryConditionFilter.ToList();
            this._outdoor = bcs.Contains(Core.Render.RenderBoundaryCondition.Outdoors);
            this._ground = bcs.Contains(Core.Render.RenderBoundaryCondition.Ground);
            this._surface = bcs.Contains(Core.Render.RenderBoundaryCondition.Surface);
            this._adiabatic = bcs.Contains(Core.Render.RenderBoundaryCondition.Adiabatic);

            this._showNotes = Core.Render.ObjectRenderer.ShowRenderNote;

            // This goes through the setter rather than a field, so the stored fraction is passed
            // as a percent and the setter writes it back as the same fraction.
            this.Transparency = Core.Render.ObjectRenderer.Transparency * 100;
            // None of this renderer's modes is transparent by itself, so the transparency controls
            // stay on.
            _enableTrans = true;
        }
        #endregion

        #region method
        /// <summary>
        /// Pushes the staged flags into the static renderer, then forces a redraw so the views show
        /// the new filters.
        /// </summary>
        private void SetRendererSettings()
        {
            // With Display unchecked the renderer falls back to DefaultRhinoView instead of the mode
            // the dialog was opened with.
            if (this.Display)
                Core.Render.ObjectRenderer.RenderType = _renderMode;
            else
                Core.Render.ObjectRenderer.RenderType = Core.Render.RenderMode.DefaultRhinoView;

            // Unlike the constructor, no copy is made here. Clear and Add act on the list object
            // the renderer property returns, and ticked types are re-added in a fixed order.
            List<Core.Render.RenderFaceType> filters = Core.Render.ObjectRenderer.RenderObjectFilter;
            filters.Clear();
            // If every box is unticked, the list is left empty.
            if (this._airBoundary) filters.Add(Core.Render.RenderFaceType.AirBoundary);
            if (this._aperture) filters.Add(Core.Render.RenderFaceType.Aperture);
            if (this._door) filters.Add(Core.Render.RenderFaceType.Door);
            if (this._floor) filters.Add(Core.Render.RenderFaceType.Floor);
            if (this._roofCeiling) filters.Add(Core.Render.RenderFaceType.RoofCeiling);
            if (this._shade) filters.Add(Core.Render.RenderFaceType.Shade);
            if (this._wall) filters.Add(Core.Render.RenderFaceType.Wall);

            // Boundary conditions are rebuilt the same way, from the four boundary-condition
            // flags.
            List<Core.Render.RenderBoundaryCondition> bcs = Core.Render.ObjectRenderer.RenderBoundaryConditionFilter;
            bcs.Clear();
            if (this._outdoor) bcs.Add(Core.Render.RenderBoundaryCondition.Outdoors);
            if (this._ground) bcs.Add(Core.Render.RenderBoundaryCondition.Ground);
            if (this._surface) bcs.Add(Core.Render.RenderBoundaryCondition.Surface);
            if (this._adiabatic) bcs.Add(Core.Render.RenderBoundaryCondition.Adiabatic);

            Core.Render.ObjectRenderer.ShowRenderNote = this.ShowNotes;

            // The cache is dropped and RecreateRenderMesh is raised just around the Redraw call.
            // That redraw runs with the flag set, and the flag is off again once Redraw returns.
            Core.Render.GlobalRenderer.ClearMeshCache();
            Core.Render.ObjectRenderer.RecreateRenderMesh = true;
            // Only the active document's views are redrawn.
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            Core.Render.ObjectRenderer.RecreateRenderMesh = false;
        }

        /// <summary>
        /// Each read builds a new RelayCommand; the dialog reads it once, when wiring the Refresh
        /// button.
        /// </summary>
        public ICommand SetRendererSettingsCommand => new RelayCommand(SetRendererSettings);
        #endregion

    }
}
