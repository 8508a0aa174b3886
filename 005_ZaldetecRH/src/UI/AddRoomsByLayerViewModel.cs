/*
 * Turns solid or capped geometry on user-checked Rhino layers into room objects, with room
 * properties set per layer. The constructor builds a tree of layer items from the document's root
 * layers. EditRoomPropertyCommand lets the user attach a template room to a layer and keeps the
 * model properties that were edited. ConvertCommand gathers the checked layers and their objects,
 * and ConvertLayers builds the rooms inside one undo record. It then hands the rooms to the model
 * entity with undo and redo actions that swap the model properties. Objects that fail are labelled
 * and reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Eto.Forms;

using HoneybeeSchema;

using Honeybee.UI;

using Core;
using Core.Objects;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Zaldetec.RH.UI
{
    public class AddRoomsByLayerViewModel : ViewModel
    {

        private RhinoDoc _doc;
        private Dialog_AddRoomsByLayer _control;
        /// <summary>
        /// Re-read from ModelEntity.CurrentModel on every access, so it follows whichever model is
        /// current.
        /// </summary>
        private ModelEntity _modelEntity => ModelEntity.CurrentModel;
        /// <summary>
        /// Working set of model properties. It is edited through the room property dialog and
        /// reaches the model entity only through the redo action built in ConvertLayers.
        /// </summary>
        private ModelProperties _modelProperty { get; set; }

        public List<string> LayerNames { get; set; }

        private TreeGridLayerDataCollition _data;
        public TreeGridLayerDataCollition Data
        {
            get => _data;
            set => SetProperty(value, ref _data);
        }

        /// <summary>
        /// RunConvertCommand sets this to "Converting" and ResetFlags sets it back.
        /// </summary>
        private string _runBtnText = "Convert";
        public string RunBtnText
        {
            get => _runBtnText;
            set
            {
                // Returns early on an unchanged value, so no PropertyChanged event is raised.
                if (_runBtnText == value) return;
                _runBtnText = value;
                RaisePropertyChanged(nameof(RunBtnText));
            }
        }

        public AddRoomsByLayerViewModel(RhinoDoc doc, Dialog_AddRoomsByLayer control)
        {
            this._doc = doc;
            this._control = control;
            _modelProperty = _modelEntity.HBModelProperties
                .DuplicateModelProperties();

            // get all root layers
            var root = doc.Layers.Where(c => c.ParentLayerId == Guid.Empty);
            // Only root layers are filtered here; Mass2LayerItem adds child layers whatever their
            // state.
            root = root.Where(c => c.IsValid && !c.IsDeleted && !c.IsLocked && c.IsVisible);

            var allItems = root.Select(c => new Mass2LayerItem(c));

            Data = new TreeGridLayerDataCollition(allItems);
        }

        public ICommand EditRoomPropertyCommand
        {
            // A new RelayCommand is built on every read of this property.
            get => new RelayCommand<Mass2LayerItem>((obj) =>
            {
                if (obj == null) return;

                // The dialog works on a duplicate, so if it is cancelled (null result)
                // _modelProperty stays as it was.
                var oldProp = this._modelProperty.DuplicateModelProperties();

                // A layer with no template yet starts from an empty room named after the layer.
                var dummy = obj.DummyRoom ?? new Room("Empty", faces: new List<Face>(),
                    properties: new RoomPropertiesAbridged(),
                    name: obj.LayerName);
                var d = new Dialog_RoomProperty(oldProp, new List<Room> { dummy });
                var result = d.ShowModal(RhinoEtoApp.MainWindow);
                if (result == null) return;
                // Accepting the dialog checks the layer, and through the Checked setter all of its
                // descendants.
                obj.Checked = true;
                obj.DummyRoom = result.First();

                // set names
                var dItem = oldProp;

                // Display names are found by matching the template room's identifiers against the
                // edited properties. Each falls back to the identifier, or to null when nothing
                // matches.
                var programType = dItem.Energy.ProgramTypes?
                    .OfType<ProgramTypeAbridged>()?
                    .FirstOrDefault(c => c.Identifier == obj.DummyRoom.Properties.Energy?.ProgramType);
                obj.ProgramTypeName = programType?.DisplayName ?? programType?.Identifier;

                var constructionSet = dItem.Energy.ConstructionSets?
                    .OfType<ConstructionSetAbridged>()?
                    .FirstOrDefault(c => c.Identifier == obj.DummyRoom.Properties.Energy?.ConstructionSet);
                obj.ConstructionSetName = constructionSet?.DisplayName ?? constructionSet?.Identifier;

                var hvac = dItem.Energy.Hvacs?
                    .OfType<HoneybeeSchema.Energy.IHvac>()?
                    .FirstOrDefault(c => c.Identifier == obj.DummyRoom.Properties.Energy?.Hvac);
                obj.HVACName = hvac?.DisplayName ?? hvac?.Identifier;

                // keep track of last config for the next run
                _modelProperty = oldProp;
            });
        }

        /// <summary>
        /// Builds rooms for every object on each given layer and returns the InValidHBObj errors
        /// caught along the way. The progress callback receives a percentage after each layer.
        /// </summary>
        private List<Core.InValidHBObj> ConvertLayers(Dictionary<Mass2LayerItem, RhinoObject[]> layers,
            Action<int> reportProgressAction = null)
        {

            var doc = _doc;
            double tolerance = doc.ModelAbsoluteTolerance;
            var invalidObjs = new List<InValidHBObj>();

            // The progress denominator counts every object, including skipped and failed ones, so
            // progress may stop short of 100.
            var total = layers.SelectMany(c => c.Value).Count();

            // All additions share one undo record, which is closed only when BeginUndoRecord
            // returned a nonzero id.
            var undoId = doc.BeginUndoRecord("add rooms by layers");

            var added = 0;
            var newObjs = new List<RoomObject>();
            foreach (var item in layers)
            {

                var layer = item.Key;
                var objs = item.Value;

                var dummyRoom = layer.DummyRoom;

                var added_in_layer = 0;
                var skipped = 0;
                foreach (var obj in objs)
                {
                    // Objects that are already rooms are left alone while SkipExistingRooms is
                    // true, which is its default.
                    if (layer.SkipExistingRooms && obj is RoomObject)
                    {
                        skipped++;
                        continue;
                    }

                    Brep brep = null;
                    Core.Objects.RoomObject rhroom = null;
                    try
                    {
                        brep = Brep.TryConvertBrep(obj.Geometry);
                        // Objects that are not valid breps are skipped quietly and are neither
                        // counted nor reported.
                        if (brep == null || brep.Disposed || !brep.IsValid) continue;
                        // An open brep gets its planar holes capped. If the result is still not
                        // solid, the object is skipped.
                        if (brep.IsSolid == false)
                        {
                            var cap = brep.CapPlanarHoles(tolerance);
                            if (cap?.IsSolid != true) continue;
                            brep = cap;
                        }
                        rhroom = new Core.Objects.RoomObject(brep, tolerance, 30);

                        var newRoom = rhroom.Data.HBObjectCopy;
                        // The layer's template room, or a blank one named after the layer,
                        // supplies the properties for the new room.
                        var roomData = dummyRoom?.DuplicateRoom() ?? new Room("dummyId", new List<Face>(),
                            new RoomPropertiesAbridged(),
                            name: layer.LayerName ?? "");

                        // update the name
                        roomData.Identifier = newRoom.Identifier;
                        // A story set on the template wins; otherwise the story of the generated
                        // room is kept.
                        roomData.Story = roomData.Story ?? newRoom.Story;
                        rhroom.UpdateHBObjectProperty(roomData);

                        added_in_layer++;
                    }
                    catch (InValidHBObj err)
                    {
                        // The failed object stays in the document and is reported after
                        // conversion.
                        invalidObjs.Add(err);
                        continue;
                    }

                    // The room goes onto its source layer and takes the source object's Id.
                    rhroom.Attributes.LayerIndex = layer.Layer.Index;
                    rhroom.Id = obj.Id;
                    // add new room and remove old object
                    newObjs.Add(rhroom);
                }
                added += added_in_layer;

                // For example, with 40 objects in total and 10 rooms added after the first layer,
                // 10 / 40 * 100 reports 25.
                var perc = (double)added / (double)total * 100;
                reportProgressAction?.Invoke((int)perc);
                RhinoApp.WriteLine($"{added_in_layer} rooms are added to layer {layer.Layer.Name}; {skipped} existing rooms skipped.");
            }

            // add the room to the document
            var oldLib = _modelEntity.HBModelProperties.DuplicateModelProperties();
            // Undo restores a snapshot of the entity's properties from before conversion; redo
            // applies the properties edited through the dialog.
            var newLib = _modelProperty;
            var redoAction = new System.Action(() =>
            {
                _modelEntity.SetModelProperty(newLib);
            });
            var undoAction = new System.Action(() =>
            {
                _modelEntity.SetModelProperty(oldLib);
            });

            _modelEntity.Add(doc, newObjs, redoAction, undoAction);
            if (undoId != 0)
                doc.EndUndoRecord(undoId);

            return invalidObjs;
        }


        /// <summary>
        /// Runs the whole conversion. It collects the checked layers, converts them under a
        /// progress meter, and then shows either the errors or a done message.
        /// </summary>
        private void RunConvertCommand()
        {
            // callback to deactivate the panel
            RunBtnText = "Converting";

            // get all the children from all layers and collect the ones that are checked
            var layersToProcess = Data
                .SelectMany(c => c.GetAllChildren())
                .Where(c => c.Checked)
                .ToList();

            // create a dictionary of all the layers and the objects on those layers
            // they will be used later
            var mapper = layersToProcess.ToDictionary(c => c, c => _doc.Objects.FindByLayer(c.Layer));

            // Forwards the percentages from ConvertLayers to the status bar meter.
            Action<int> updateProgress = (int v) => {
                StatusBar.UpdateProgressMeter(v, true);
            };

            // The 0–100 range matches the percentages that ConvertLayers reports.
            StatusBar.ShowProgressMeter(0, 100, "Creating Rooms", true, true);

            var invalidHBObjs = ConvertLayers(mapper, updateProgress);

            // The button text is restored before any result dialog is shown.
            ResetFlags();
            StatusBar.HideProgressMeter();

            if (invalidHBObjs.Count > 0)
            {

                // errors will be left in the document so label them
                Utility.LabelInValid(_doc, invalidHBObjs);
                var info = invalidHBObjs.Select(c => c.FormatedErrorMessage);
                var infoStr = string.Join(Environment.NewLine, info);
                var text = "Failed to convert some objects! Please double check the labeled objects: " +
                Environment.NewLine + infoStr;
                // show some message to user
                Dialogs.ShowTextDialog(text, "Zaldetec");
            }
            else
            {
                Dialogs.ShowMessage("Done.", "Zaldetec");
            }

            _doc.Views.Redraw();
        }


        private void ResetFlags()
        {
            // enable the component after processing the result
            RunBtnText = "Convert";
        }


        public ICommand ConvertCommand => new RelayCommand(RunConvertCommand);
    }



    /// <summary>
    /// A tree node for one layer. It holds the checkbox state, the template room and the display
    /// names of its properties.
    /// </summary>
    public class Mass2LayerItem : TreeGridItem
    {
        public Room DummyRoom { get; set; }
        public Layer Layer { get; set; }
        public string LayerName { get; set; }
        private bool _checked = false;
        public bool SkipExistingRooms { get; set; } = true;

        /// <summary>
        /// Setting the value cascades to every descendant. The cast holds because the constructor
        /// only adds Mass2LayerItem children.
        /// </summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                foreach (ITreeGridItem child in Children)
                {
                    (child as Mass2LayerItem).Checked = _checked;
                }
            }
        }
        public string ProgramTypeName { get; set; }
        public string ConstructionSetName { get; set; }
        public string HVACName { get; set; }

        public Mass2LayerItem(Layer layer)
        {
            this.Layer = layer;
            this.LayerName = layer.Name;

            // Recursion builds the whole subtree of the layer. Expanded mirrors the layer only
            // when children were returned.
            var children = layer.GetChildren()?.Select(c => new Mass2LayerItem(c));
            if (children != null)
            {
                Children.AddRange(children);
                this.Expanded = layer.IsExpanded;
            }

        }

        /// <summary>
        /// Flattens the subtree in pre-order, with this item first, so a caller can filter checked
        /// items at any depth.
        /// </summary>
        public List<Mass2LayerItem> GetAllChildren()
        {
            var output = new List<Mass2LayerItem> { this };
            output.AddRange(Children.OfType<Mass2LayerItem>().SelectMany(c => c.GetAllChildren()));
            return output;
        }
    }

    /// <summary>
    /// Holds the root layer items as the tree grid's data store.
    /// </summary>
    public class TreeGridLayerDataCollition : DataStoreCollection<Mass2LayerItem>, ITreeGridStore<Mass2LayerItem>
    {
        public TreeGridLayerDataCollition() : base()
        {
        }

        public TreeGridLayerDataCollition(IEnumerable<Mass2LayerItem> items)
        {
            AddRange(items);
        }
    }
}
