/*
 * Builds a resizable dialog where the user ticks Rhino layers whose solid geometry should become
 * rooms and sets each layer's room properties. The constructor creates an AddRoomsByLayerViewModel
 * from the document and this dialog, then lays out a tree grid bound to the view model's Data, an
 * Edit Property button, and Run and Close buttons. Rows are Mass2LayerItem objects: single clicks
 * on the check column or the Skip Existing column flip those flags by hand, while double clicks on
 * other columns or the Edit button run the view model's EditRoomPropertyCommand. Any exception
 * during construction is shown in a Rhino message box instead of being thrown, so the dialog may
 * end up partly built.
 */
using Eto.Drawing;
using Eto.Forms;
using Honeybee.UI;
using Rhino.UI.Controls;
using Rhino.UI;
using Rhino;
using System;

namespace Zaldetec.RH.UI
{
  public class Dialog_AddRoomsByLayer : Eto.Forms.Dialog
  {
    public ProgressBar ProgressBar;

    public Dialog_AddRoomsByLayer(RhinoDoc doc)
    {
      try
      {
        var viewModel = new AddRoomsByLayerViewModel(doc, this);

        Resizable = true;

        // Sets up layout
        var layout = new DynamicLayout();
        layout.Padding = new Padding(15);
        layout.DefaultSpacing = new Size(8, 8);



        Title = "Add rooms by layer";        
        WindowStyle = WindowStyle.Default;
        Width = 700;
        Icon = DialogHelper.HoneybeeIcon;
        var treeList = CreateTreeList(viewModel);

        var editBtn = new Eto.Forms.Button { Text = "Edit Property" };
        editBtn.Click += (s, e) =>
        {
          // The cast gives null both when nothing is selected and when the selected row is not a
          // Mass2LayerItem, and either case stops with a message.
          var selected = treeList.SelectedItem as Mass2LayerItem;
          if (selected == null)
          {
            MessageBox.Show(this, "Nothing is selected"); return;
          }
          viewModel.EditRoomPropertyCommand.Execute(selected);
          // Reloading the row makes the grid show the names that the edit command may have
          // changed.
          treeList.ReloadItem(selected);
        };


        layout.AddSeparateRow("Select layers that contains solid geometries to convert to rooms.", null, editBtn);
        layout.AddSeparateRow(treeList);
        layout.AddSeparateRow("Note: only unlocked and unhidden layers are available.", null);

        // Sets up Buttons

        var runBtn = new Eto.Forms.Button();
        // With a two-way binding, the button label follows whatever RunBtnText the view model
        // sets.
        runBtn.TextBinding.Bind(viewModel, m => m.RunBtnText, Eto.Forms.DualBindingMode.TwoWay);
        runBtn.Command = viewModel.ConvertCommand;

        Eto.Forms.Button closeBtn = new Eto.Forms.Button() { Text = "Close" };
        closeBtn.Click += (sender, e) => Close();
        layout.AddSeparateRow(null, runBtn, closeBtn, null);

        // A null row takes up the extra height so the controls above stay at their natural size
        // when the dialog is resized.
        layout.AddRow(null);
        Content = layout;
      }
      catch (Exception ex)
      {
        // Errors end up here, so the caller still gets a dialog object, possibly without content.
        Rhino.UI.Dialogs.ShowMessage(ex.Message, "Honeybee Rhino PlugIn");
      }
    }

    private TreeGridView CreateTreeList(AddRoomsByLayerViewModel viewModel)
    {
      var layerGrid = new TreeGridView();
      // Column reordering stays off because the click handlers find the check column by its index,
      // 1.
      layerGrid.AllowColumnReordering = false;

      // Single selection matches the Edit button and commands, which work on one SelectedItem.
      layerGrid.AllowMultipleSelection = false;
      // Create the bindings

      layerGrid.Bind(t => t.DataStore, viewModel, m => m.Data, DualBindingMode.TwoWay);

      layerGrid.Height = 300;

      layerGrid.Columns.Add(new GridColumn
      {
        Editable = false,
        HeaderText = "Layer",
        DataCell = new TextBoxCell { Binding = Binding.Property<Mass2LayerItem, string>(r => r.LayerName) },
        Width = 150
      });

      // This column has no header, so the click handlers can only find it by its position, index
      // 1.
      layerGrid.Columns.Add(new GridColumn
      {
        DataCell = new CheckBoxCell { Binding = Binding.Property<Mass2LayerItem, bool?>(r => r.Checked) }
      });

      layerGrid.Columns.Add(new GridColumn
      {
        Editable = false,
        DataCell = new TextBoxCell { Binding = Binding.Property<Mass2LayerItem, string>(r => r.ProgramTypeName) },
        HeaderText = "Program",
        Width = 150
      });
      layerGrid.Columns.Add(new GridColumn
      {
        Editable = false,
        DataCell = new TextBoxCell { Binding = Binding.Property<Mass2LayerItem, string>(r => r.ConstructionSetName) },
        HeaderText = "Construction",
        Width = 150
      });
      layerGrid.Columns.Add(new GridColumn
      {
        Editable = false,
        DataCell = new TextBoxCell { Binding = Binding.Property<Mass2LayerItem, string>(r => r.HVACName) },
        HeaderText = "HVAC",
        Width = 100
      });

      layerGrid.Columns.Add(new GridColumn
      {
        DataCell = new CheckBoxCell { Binding = Binding.Property<Mass2LayerItem, bool?>(r => r.SkipExistingRooms) },
        HeaderText = "Skip Existing",
      });

      // Click events change the flags directly and then reload the row, rather than relying on the
      // cell editors.
      layerGrid.CellClick += (s, e) =>
      {


        var item = e.Item;
        if (item is Mass2LayerItem layerItem)
        {
          var header = e.GridColumn?.HeaderText;
          var column = e.Column;
          bool doRefresh = false;

          // Index 1 is the Checked column, the second column added above.
          if (column == 1)
          {
            // Single cell click toggles the "Checked" property
            layerItem.Checked = !layerItem.Checked;
            doRefresh = true;
          }
          else if (header == "Skip Existing")
          {
            // clicking the "Skip Existing" column toggles the corresponding value
            layerItem.SkipExistingRooms = !layerItem.SkipExistingRooms;
            doRefresh = true;
          }

          // Refresh the data in the view if change
          if (doRefresh)
          {
            // Reloading redraws the toggled checkbox, and setting SelectedRow again keeps the
            // clicked row highlighted.
            layerGrid.ReloadItem(layerItem);
            layerGrid.SelectedRow = e.Row;
          }
        }
      };

      layerGrid.CellDoubleClick += (s, e) =>
      {
        var item = e.Item;
        if (item is Mass2LayerItem layerItem)
        {
          var header = e.GridColumn?.HeaderText;
          var column = e.Column;
          // Double clicks on the two toggle columns and the Layer name are ignored, so a toggle
          // does not also open the property editor.
          if (column == 1 || header == "Skip Existing" || header == "Layer") return;

          viewModel.EditRoomPropertyCommand.Execute(layerItem);
          layerGrid.ReloadItem(layerItem);
          layerGrid.SelectedRow = e.Row;
        }
      };


      return layerGrid;
    }

    
  }
}
