// Stand-in for RhinoCommon (the CAD host's API): the layer and view tables of the in-memory document. Plain
// replacement, see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;

namespace Rhino.DocObjects.Tables
{
    /// <summary>Event data of a layer table change.</summary>
    public class LayerTableEventArgs : EventArgs
    {
        internal LayerTableEventArgs()
        {
        }
    }

    /// <summary>The layers of a document.</summary>
    public class LayerTable : IEnumerable<Layer>
    {
        private readonly List<Layer> _layers = new List<Layer>();
        private readonly RhinoDoc _doc;
        private int _current;

        internal LayerTable(RhinoDoc doc)
        {
            _doc = doc;
            Add(new Layer { Name = "Default" });
        }

        // Number of layers (deleted ones included, as indices stay stable).
        internal int Count => _layers.Count;

        /// <summary>The layer at an index.</summary>
        public Layer this[int index] => _layers[index];

        /// <summary>Index of the current layer, where new objects go.</summary>
        public int CurrentLayerIndex
        {
            get => _current;
            set
            {
                if (value >= 0 && value < _layers.Count && value != _current)
                {
                    _current = value;
                    RhinoDoc.OnLayerTable(_doc);
                }
            }
        }

        /// <summary>Adds a layer; returns its index, or -1 when its name is empty or taken under the same parent.</summary>
        public int Add(Layer layer)
        {
            if (layer == null || !layer.IsValid
                || _layers.Any(l => !l.IsDeleted && l.ParentLayerId == layer.ParentLayerId && string.Equals(l.Name, layer.Name, StringComparison.OrdinalIgnoreCase)))
            {
                return -1;
            }
            layer.Index = _layers.Count;
            layer.Document = _doc;
            if (layer.Id == Guid.Empty)
            {
                layer.Id = Guid.NewGuid();
            }
            _layers.Add(layer);
            RhinoDoc.OnLayerTable(_doc);
            return layer.Index;
        }

        /// <summary>Finds a layer by name, or null.</summary>
        public Layer FindName(string layerName) =>
            _layers.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));

        /// <summary>Finds a layer by its full path ("Parent::Child"); returns its index or <paramref name="notFoundReturnValue"/>.</summary>
        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            var found = _layers.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.FullPath, layerPath, StringComparison.OrdinalIgnoreCase));
            return found?.Index ?? notFoundReturnValue;
        }

        internal Layer FindId(Guid layerId) => layerId == Guid.Empty ? null : _layers.FirstOrDefault(l => l.Id == layerId);

        /// <inheritdoc/>
        public IEnumerator<Layer> GetEnumerator() => _layers.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The views of a document: one view with one viewport here.</summary>
    public class ViewTable
    {
        internal ViewTable(RhinoDoc doc)
        {
            ActiveView = new RhinoView(doc, "Perspective");
        }

        /// <summary>The active view.</summary>
        public RhinoView ActiveView { get; }

        /// <summary>Redraws the views: a drawing pass on the active view (nothing is drawn here).</summary>
        public void Redraw() => ActiveView.Redraw();
    }
}
