/*
 * Shows a single floating window that lists non-orthogonal lines found by a view model and lets
 * the user set a plane and angle tolerance, re-select curves, zoom to lines, and align or auto-fix
 * the selected line. Instance creates the window lazily. OnClosed disposes it and clears the
 * static field, so the next access builds a new window with a new view model. Showing the window
 * hooks Rhino events through the view model, and unloading clears Check2DOrthogonalPanelViewModel
 * and unhooks them. The static Update forwards new curves, plane and tolerance to the view model's
 * static Instance.
 */
using Honeybee.UI;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Generic;
using Rhino.Display;

namespace Zaldetec.RH.UI
{
  /// <summary>
  /// A dialog for geometry validation and selection.
  /// </summary>
  public class Dialog_Check2DOrthogonal : Eto.Forms.Form
  {
    #region Private vars
    /// <summary>
    /// Internal so other code can read the grid; ChangeSize changes its height when the window is
    /// resized.
    /// </summary>
    internal GridView GridView { get; private set; }
    private Check2DOrthogonalPanelViewModel _vm;
    private static Dialog_Check2DOrthogonal _instance;
    #endregion
    public static Dialog_Check2DOrthogonal Instance {
      get
      {
        // Created on first access and then reused until OnClosed clears it.
        _instance = _instance ?? new Dialog_Check2DOrthogonal();
        return _instance;
      }

    }

    #region constructor
    private Dialog_Check2DOrthogonal()
    {
      // ---- create dialog -----
          {
        Icon = Config.HoneybeeIcon;
        Title = "Check Orthogonal - Pollination";
        Topmost = true;
        Minimizable = false;
        Maximizable = false;
        ShowInTaskbar = false;

        var layout = new DynamicLayout();
        layout.DefaultPadding = new Padding(5);
        layout.DefaultSpacing = new Size(5, 5);
        _vm = new Check2DOrthogonalPanelViewModel();

        #region Plane

        var planeButton = new Button {  Text = "Set Custom Plane" };
        planeButton.Command = _vm.SetPlaneCommand;
        // Once the binding applies, the button shows PlaneName in place of the initial text.
        planeButton.TextBinding.Bind(_vm, @_ => @_.PlaneName);

        #endregion

        #region ATol
        // The tolerance is in degrees, cannot go below 0, and steps by 0.5.
        var aTolController = new Eto.Forms.NumericStepper
        {
          DecimalPlaces = 2,
          MaximumDecimalPlaces = 5,
          Increment = 0.5,
          MinValue = 0
        };
        aTolController.ValueBinding.Bind(_vm, @_ => @_.ATol);

        #endregion

        var recheckButton = new Button { Text = "Re-select Curves" };
        recheckButton.Command = _vm.CheckObjCommand;

        GridView = new GridView { ShowHeader = false};
        GridView.Height = 100;
        GridView.Bind(@_ => @_.DataStore, _vm, @_ => @_.LineCollection);
        GridView.Columns.Add(new GridColumn
        {
          DataCell = new TextBoxCell { Binding = Binding.Property<NonOrthoLine, string>(r => r.ToString()) }
        });

        // Each selection change zooms to the chosen line, and the command gets null when the
        // selection is cleared.
        GridView.SelectedItemsChanged += (s, e) => _vm.ZoomToSelectCommand.Execute(GridView.SelectedItem as NonOrthoLine);

        var countLabel = new Label();
        countLabel.Bind(@_ => @_.Text, _vm, @_ => @_.TotalCount);
        var zoomToButton = new Eto.Forms.Button { Text = "Zoom to All" };
        zoomToButton.Command = _vm.ZoomToAllCommand;

        var alignYButton = new Eto.Forms.Button { Text = "Align to Y axis" };
        // The align and fix buttons pass the selected line, or null when no row is selected, to
        // their commands.
        alignYButton.Click += (s, e) => _vm.AlignYSelectedCommand.Execute(GridView.SelectedItem as NonOrthoLine);

        var alignXButton = new Eto.Forms.Button { Text = "Align to X axis" };
        alignXButton.Click += (s, e) => _vm.AlignXSelectedCommand.Execute(GridView.SelectedItem as NonOrthoLine);
        var fixButton = new Eto.Forms.Button { Text = "Auto Fix" };
        fixButton.Click += (s, e) => _vm.AutoFixSelectedCommand.Execute(GridView.SelectedItem as NonOrthoLine);

        // layout elements
        layout.AddSeparateRow("Plane:", planeButton);
        layout.AddSeparateRow("Angle Tolerance (degree):", aTolController);

        layout.AddRow(recheckButton);
        layout.AddRow(GridView);
        layout.AddSeparateRow("Found", countLabel, "non-orthogonal line(s)");
        layout.AddRow(zoomToButton);
        layout.AddRow(alignXButton);
        layout.AddRow(alignYButton);
        layout.AddRow(fixButton);
        layout.AddRow(null);


        Content = layout;
      }

    }
    #endregion

    #region public methods
    /// <summary>
    /// The window is placed only before its first load, then shown with Show, which returns without
    /// waiting for the user.
    /// </summary>
    public void ShowModal(Eto.Forms.Window owner)
    {
      if (!Loaded)
      {
        // Example: an owner centered at (800, 500) with this window 400 wide puts the top-left
        // corner at (600, 300), centered horizontally and 200 above the owner's center.
        var point = owner.Bounds.Center;
        point.X -= Width / 2;
        point.Y -= 200;
        Location = point;
      }
      Show();
    }

    public static void Update(uint documentRuntimeSerialNumber, Plane plane, double aTol, List<CurveObject> geos)
    {
      Check2DOrthogonalPanelViewModel.Instance.Update(documentRuntimeSerialNumber, plane, aTol, geos);
    }
    #endregion

    #region Win Events
    /// <summary>
    /// Unloading resets the shared view model state and removes the Rhino event handlers added in
    /// OnShown.
    /// </summary>
    protected override void OnUnLoad(EventArgs e)
    {
      base.OnUnLoad(e);
      Check2DOrthogonalPanelViewModel.Clear();
      _vm.UnhookRhinoEvents();
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      _vm.HookRhinoEvents();
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);
      // Disposing and clearing the singleton means Instance builds a new window after a close.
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
      // The grid gets the window height minus 300, with a floor of 100. For example, a height of
      // 350 gives 100 and a height of 600 gives 300.
      GridView.Height = this?.Height - 300 <= 100 ? 100 : this?.Height - 300 ?? 100;

    }
    #endregion
  }


}
