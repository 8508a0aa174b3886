using Core.Data;
using Core.Entity;
using Honeybee.UI;
using HoneybeeSchema;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.NodeInCode;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Core.Objects
{
    /// <summary>
    /// This custom Rhino object draws a false-colour result mesh together with a legend mesh and
    /// legend texts. The result data lives in the mesh geometry's user data.
    /// </summary>
    public class AnalyticalMeshObject : HoneybeeMeshObject
    {
        /// <summary>
        /// Geometry status
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // Data is checked before Geometry, and Disposed is checked before
                // Geometry.IsValid, so a disposed mesh is never queried.
                if(Data == null || !Data.IsValid) return false;
                if(Geometry == null) return false;
                if(Geometry.Disposed) return false;
                if(!Geometry.IsValid) return false;

                return Data.IsValid;
            }
        }

        /// <summary>
        /// Analytical Result data
        /// </summary>
        public AnalyticalMeshData Data { get; private set; }
        public Mesh LegendMesh { get; set; }
        public IList<Text3d> LegendTexts { get; set; }
        /// <summary>
        /// The screen legend of the result, kept by the data.
        /// </summary>
        public Render.LegendScreen LegendScreen => Data?.LegendScreen;

        public AnalyticalMeshObject()
        {

        }

        public AnalyticalMeshObject(Mesh mesh, AnalyticalMeshData data) : base(mesh)
        {
            SetData(data);
        }

        /// <summary>
        /// Colours the mesh by the results through the legend; without a legend one is made over the
        /// results' range.
        /// </summary>
        public AnalyticalMeshObject(Mesh mesh, IList<double> results, LegendParameter legendPar)
            : this(RecolorMesh(mesh, results, out var aMesh, legendPar), new AnalyticalMeshData(aMesh.ResultMesh, results, aMesh.LegendParameter))
        {
        }



        public override string ShortDescription(bool plural)
        {
            if(!plural)
                return "Analytical Result";
            return "Analytical Results";
        }

        /// <summary>
        /// Recreate an analytical mesh object from a duplicated Rhino object
        /// </summary>
        /// <param name="duplicatedObj"></param>
        /// <param name="newHBObj"></param>
        /// <returns></returns>
        public static bool Recreate(RhinoObject duplicatedObj, out AnalyticalMeshObject newHBObj)
        {
            // The out value is always assigned, even when this returns false, so callers must rely
            // on the return value.
            newHBObj = new AnalyticalMeshObject();

            var _srfObject = duplicatedObj;
            if (!(_srfObject?.Geometry is Rhino.Geometry.Mesh))
                return false;

            // The return value is not used; a missing result leaves meshData null, and the check
            // below catches that.
            AnalyticalMeshData.TryGetData(_srfObject.Geometry, out var meshData);

            if(meshData == null || !meshData.IsValid)
                return false;
            // The data rebuilds the object around the duplicated mesh geometry.
            var obj = meshData.RecreateObject(_srfObject.Geometry as Mesh);

            newHBObj = obj;

            return true;
        }

        protected override void OnDuplicate(RhinoObject source)
        {
            base.OnDuplicate(source);

            var _source = source as AnalyticalMeshObject;
            if (_source == null)
                return;

            // The duplicate gets its own copies of the LegendMesh and LegendTexts.
            Data = _source.Data;
            LegendMesh = _source.LegendMesh?.DuplicateMesh();
            LegendTexts = CopyLegendTexts(_source.LegendTexts);
        }

        private static IList<Text3d> CopyLegendTexts(IList<Text3d> texts)
        {
            if (texts == null)
                return null;
            var copies = new List<Text3d>(texts.Count);
            foreach (var t in texts)
            {
                if (t == null) { copies.Add(null); continue; }
                var c = new Text3d(t.Text, t.TextPlane, t.Height);
                c.FontFace = t.FontFace;
                c.Bold = t.Bold;
                c.Italic = t.Italic;
                copies.Add(c);
            }
            return copies;
        }

        protected override void OnDraw(DrawEventArgs e)
        {
            if(!IsDrawableInView(e.Viewport))
                return;

            if(!IsValid)
                return;

            // The legend and the result mesh are drawn with their per-vertex colours.
            e.Display.DrawMeshFalseColors(LegendMesh);
            e.Display.DrawMeshFalseColors(MeshGeometry);
            foreach(var item in LegendTexts)
            {
                e.Display.Draw3dText(item, Color.Black);
            }
            base.OnDraw(e);
        }

        protected override void OnTransform(Transform transform)
        {
            // The base call moves only the result geometry, so the legend mesh and texts are moved
            // here to stay with it.
            base.OnTransform(transform);

            if(!IsValid)
                return;

            LegendMesh.Transform(transform);
            foreach(var item in LegendTexts)
            {
                // Plane is a struct, so it is copied, transformed, then assigned back.
                // Transforming item.TextPlane directly would change only a copy.
                var textPlane = item.TextPlane;
                textPlane.Transform(transform);
                item.TextPlane = textPlane;
            }

        }

        protected override void OnPicked(PickContext context, System.Collections.Generic.IEnumerable<ObjRef> pickedItems)
        {
            base.OnPicked(context, pickedItems);
        }

        private void SetData(AnalyticalMeshData data)
        {
            Data = data;
            AnalyticalMeshData.SetData(Geometry, data);
        }

        /// <summary>
        /// This returns the coloured mesh and also gives the full AnalyticalMesh through the out
        /// parameter.
        /// </summary>
        private static Mesh RecolorMesh(Mesh mesh, IList<double> results, out AnalyticalMesh analyticalMesh, LegendParameter legendPar)
        {
            var aMesh = Convert.ColorMeshWithValue(mesh, results,  legendPar);
            analyticalMesh = aMesh;
            return aMesh.ResultMesh;
        }

        private static Mesh RecolorMesh(Mesh3D mesh, IList<double> results, out AnalyticalMesh analyticalMesh, LegendParameter legendPar)
        {
            return RecolorMesh(mesh.ToRHMesh(), results, out analyticalMesh, legendPar);
        }

        /// <summary>
        /// Add an analytical mesh object to Rhino viewport
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="layerName"></param>
        /// <returns></returns>
        public Guid AddToRhino(RhinoDoc doc, string layerName = null)
        {
            var mEntity = ModelEntityTable.Instance.CurrentModelEntity;

            // The object is added first so it has an Id. Attributes changed afterwards need
            // CommitChanges.
            doc.Objects.AddRhinoObject(this);
            //add result to layer
            if(!string.IsNullOrEmpty(layerName))
            {
                var lay = CreateLayerForResults(doc, layerName);
                Attributes = new ObjectAttributes() { LayerIndex = lay.Index };
                CommitChanges();
            }
            // The object is recorded in the current model entity by its Id.
            mEntity.Add(new List<RhinoObject> { this });

            return Id;
        }

        private Layer CreateLayerForResults(RhinoDoc doc, string layerName)
        {
            //first add a layer for result type if it is not there
            Layer typeLayer = new Layer();
            typeLayer.Name = layerName;
            // Add does not add a layer whose name already exists, so the layer is looked up by
            // name either way.
            doc.Layers.Add(typeLayer);
            typeLayer = doc.Layers.FindName(typeLayer.Name);
            return typeLayer;
        }
    }
}
