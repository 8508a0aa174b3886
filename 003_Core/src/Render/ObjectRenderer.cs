/*
 * Holds the shared display state for render items and a store of those items for each object.
 * Static members set the colouring mode and its optional property name, the face-type and
 * boundary-condition filters, and one set of display materials whose transparency the Transparency
 * setter rewrites in one pass. Each instance maps a property name to a list of render items. The
 * copy constructor and OnDuplicate deep-copy those items, OnTransform moves their geometry in
 * place, and ClearRenderMesh empties the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Display;


namespace Core.Render
{
    public class ObjectRenderer
    {
        public static bool ShowSettingDialog { get; set; } = true;

        public static bool RecreateRenderMesh { get; set; }

        /// <summary>
        /// Whether notes, such as "Invalid: missing host", are drawn with the render items.
        /// </summary>
        public static bool ShowRenderNote { get; set; } = true;

        /// <summary>
        /// The property named with the render mode; null when the mode needs none.
        /// </summary>
        public static string RenderProperty { get; private set; }

        /// <summary>
        /// Current colouring mode, shared by every renderer; RenderBy sets it together with
        /// RenderProperty.
        /// </summary>
        public static RenderMode RenderType = RenderMode.DefaultRhinoView;

        /// <summary>
        /// Face types that pass the filter; every listed type starts included, and the list is
        /// shared and can be edited in place.
        /// </summary>
        public static List<RenderFaceType> RenderObjectFilter = new List<RenderFaceType>
        {
            RenderFaceType.AirBoundary,
            RenderFaceType.Door,
            RenderFaceType.Floor,
            RenderFaceType.RoofCeiling,
            RenderFaceType.Shade,
            RenderFaceType.Wall,
            RenderFaceType.Aperture
        };

        /// <summary>
        /// Boundary conditions that pass the filter; all four listed start included.
        /// </summary>
        public static List<RenderBoundaryCondition> RenderBoundaryConditionFilter = new List<RenderBoundaryCondition>
        {
            RenderBoundaryCondition.Ground,
            RenderBoundaryCondition.Outdoors,
            RenderBoundaryCondition.Surface,
            RenderBoundaryCondition.Adiabatic
        };

        /// <summary>
        /// Backing value for Transparency, read by the material initialisers below; static
        /// initialisers run in textual order, so those materials start at 0.
        /// </summary>
        private static double _trans = 0.0;
        public static double Transparency
        {
            get { return _trans; }
            // Storing the value alone would not change what is drawn: SetTransparency writes it
            // into the shared materials, so render items already holding one of them pick up the
            // change.
            set
            {
                _trans = value;
                SetTransparency(value);
            }
        }

        /// <summary>
        /// Exact comparison: any nonzero value, however small, counts as see-through.
        /// </summary>
        public static bool DrawSolid => Transparency == 0;

        /// <summary>
        /// Colours by face kind; these instances are shared by reference, so changing one affects
        /// every item that uses it.
        /// </summary>
        public static DisplayMaterial ExteriorWallMat = new DisplayMaterial(System.Drawing.Color.FromArgb(230, 180, 60), _trans);
        public static DisplayMaterial InteriorWallMat = new DisplayMaterial(System.Drawing.Color.FromArgb(230, 215, 150), _trans);
        public static DisplayMaterial UndergroundWallMat = new DisplayMaterial(System.Drawing.Color.FromArgb(165, 82, 0), _trans);
        public static DisplayMaterial RoofMat = new DisplayMaterial(System.Drawing.Color.FromArgb(128, 20, 20), _trans);
        public static DisplayMaterial CeilingMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 128, 128), _trans);
        public static DisplayMaterial UndergroundRoofMat = new DisplayMaterial(System.Drawing.Color.FromArgb(64, 128, 128), _trans);
        public static DisplayMaterial ExposedFloorMat = new DisplayMaterial(System.Drawing.Color.FromArgb(128, 128, 128), _trans);
        public static DisplayMaterial InteriorFloorMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 128, 128), _trans);
        /// <summary>
        /// Built without a transparency argument, like the other ground materials and NonBCMat, but
        /// SetTransparency still updates the ground ones.
        /// </summary>
        public static DisplayMaterial GroundFloorMat = new DisplayMaterial(System.Drawing.Color.FromArgb(128, 64, 0));
        /// <summary>
        /// Windows stay at least partly see-through: 1.5 times the transparency, held between 0.3
        /// and 1.0.
        /// </summary>
        public static DisplayMaterial ApertureMat = new DisplayMaterial(System.Drawing.Color.FromArgb(64, 180, 255), Math.Min(Math.Max(_trans * 1.5, 0.3), 1.0));
        public static DisplayMaterial DoorMat = new DisplayMaterial(System.Drawing.Color.FromArgb(160, 150, 100), _trans);
        public static DisplayMaterial ShadeMat = new DisplayMaterial(System.Drawing.Color.FromArgb(120, 75, 190), _trans);
        public static DisplayMaterial SiteContextMat = new DisplayMaterial(System.Drawing.Color.FromArgb(154, 120, 206), _trans);
        /// <summary>
        /// Fixed at 0.5; SetTransparency does not change it.
        /// </summary>
        public static DisplayMaterial AirBoundaryMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 255, 200), 0.5);

        /// <summary>
        /// Colours by boundary condition; the explicit alpha of 255 keeps the colour opaque, and
        /// any see-through comes from the material transparency.
        /// </summary>
        public static DisplayMaterial AdiabaticMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 190, 120, 180), _trans);
        public static DisplayMaterial OutdoorsMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 68, 113, 165), _trans);
        public static DisplayMaterial SurfaceMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 40, 180, 65), _trans);
        public static DisplayMaterial GroundMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 200, 140, 40));

        public static DisplayMaterial NonBCMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 255, 255, 255));
        /// <summary>
        /// Lighter shades of the four boundary-condition colours above.
        /// </summary>
        public static DisplayMaterial AdiabaticChildMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 203, 147, 195), _trans);
        public static DisplayMaterial OutdoorsChildMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 105, 141, 183), _trans);
        public static DisplayMaterial SurfaceChildMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 83, 195, 103), _trans);
        public static DisplayMaterial GroundChildMat = new DisplayMaterial(System.Drawing.Color.FromArgb(255, 211, 163, 83));

        /// <summary>
        /// Two-sided, with cyan on front faces and magenta on back faces; RenderMesh skips vertex
        /// colouring for two-sided materials.
        /// </summary>
        public static DisplayMaterial FrontBackMat = new DisplayMaterial(System.Drawing.Color.Cyan)
        {
            IsTwoSided = true,
            BackDiffuse = System.Drawing.Color.Magenta
        };

        private static void SetTransparency(double trans)
        {
            ExteriorWallMat.Transparency = trans;
            InteriorWallMat.Transparency = trans;
            UndergroundWallMat.Transparency = trans;
            RoofMat.Transparency = trans;
            CeilingMat.Transparency = trans;
            UndergroundRoofMat.Transparency = trans;
            ExposedFloorMat.Transparency = trans;
            InteriorFloorMat.Transparency = trans;
            GroundFloorMat.Transparency = trans;
            // Same clamp as at construction: 0 gives 0.3, 0.4 gives 0.6, and 0.8 gives 1.2, which
            // is cut to 1.0.
            ApertureMat.Transparency = Math.Min(Math.Max(trans * 1.5, 0.3), 1.0);
            DoorMat.Transparency = trans;
            ShadeMat.Transparency = trans;
            AdiabaticMat.Transparency = trans;
            OutdoorsMat.Transparency = trans;
            SurfaceMat.Transparency = trans;
            GroundMat.Transparency = trans;
            AdiabaticChildMat.Transparency = trans;
            OutdoorsChildMat.Transparency = trans;
            SurfaceChildMat.Transparency = trans;
            GroundChildMat.Transparency = trans;
        }

        /// <summary>
        /// Disabling any mode sets DefaultRhinoView, even if a different mode was active.
        /// </summary>
        public static void RenderBy(RenderMode mode, bool enable) => RenderBy(mode, null, enable);

        /// <summary>
        /// Enabling sets both the mode and the property; disabling resets both, so a stale property
        /// never stays with the default view.
        /// </summary>
        public static void RenderBy(RenderMode mode, string property, bool enable)
        {
            RenderType = enable ? mode : RenderMode.DefaultRhinoView;
            RenderProperty = enable ? property : null;
            // The value mesh follows: built for a custom property, dropped otherwise.
            GlobalRenderer.UpdateRenderMesh();
        }

        /// <summary>
        /// Back to Rhino's own display, as for a newly opened document.
        /// </summary>
        public static void Reset()
        {
            // Leaving the property colouring also drops its value mesh.
            RenderBy(RenderMode.DefaultRhinoView, false);
            GlobalRenderer.ClearMeshCache();
        }

        /// <summary>
        /// Render items keyed by property name; each list is the same object the caller added or
        /// later gets back from GetRenderItems.
        /// </summary>
        private Dictionary<string, List<IRenderItem>> _renderList { get; set; }

        public ObjectRenderer()
        {
            _renderList = new Dictionary<string, List<IRenderItem>>();
        }

        /// <summary>
        /// Deep copy: a new dictionary and new lists of duplicated items, so transforming the copy
        /// leaves the source untouched. The argument must not be null.
        /// </summary>
        public ObjectRenderer(ObjectRenderer existingRenderer)
        {
            _renderList = existingRenderer._renderList.ToDictionary(
                b => b.Key,
                b => b.Value.Select(m => m.Duplicate()).ToList());
        }

        /// <summary>
        /// Dictionary lookup; a null name throws ArgumentNullException.
        /// </summary>
        public bool HasPropertyMesh(string propertyName)
        {
            return _renderList.ContainsKey(propertyName);
        }

        /// <summary>
        /// Throws ArgumentException if the name is already present; the list is stored as given,
        /// not copied.
        /// </summary>
        public void AddRenderItems(string propertyName, List<IRenderItem> renderItems)
        {
            _renderList.Add(propertyName, renderItems);
        }

        /// <summary>
        /// Appends to the existing list for the name, which may be a list the caller passed to
        /// AddRenderItems, or else starts a new list.
        /// </summary>
        public void AddRenderItem(string propertyName, IRenderItem renderItem)
        {
            if (_renderList.TryGetValue(propertyName, out var frMeshes))
            {
                frMeshes.Add(renderItem);
            }
            else
            {
                AddRenderItems(propertyName, new List<IRenderItem> { renderItem });
            }
        }

        /// <summary>
        /// Never returns null: an unknown name gives a fresh empty list, while a known name returns
        /// the stored list itself, so changes made through a cast reach this renderer.
        /// </summary>
        public IEnumerable<IRenderItem> GetRenderItems(string propertyName)
        {
            var renderItems = new List<IRenderItem>();
            if (!HasPropertyMesh(propertyName))
            {
                return renderItems;
            }

            renderItems = _renderList[propertyName];
            return renderItems;
        }

        /// <summary>
        /// Merges deep copies of the source items into this renderer; a null source does nothing. A
        /// name present in both throws ArgumentException partway through, and the names added
        /// before it stay.
        /// </summary>
        public void OnDuplicate(ObjectRenderer source)
        {
            if (source == null)
            {
                return;
            }

            foreach (var kvp in source._renderList)
            {
                var newRenderItems = kvp.Value.Select(
                    b => b.Duplicate()).ToList();
                _renderList.Add(kvp.Key, newRenderItems);
            }
        }

        /// <summary>
        /// Moves every item's geometry in place: the mesh for RenderMesh and the anchor point for
        /// RenderText and RenderVector. Items without geometry are skipped.
        /// </summary>
        public void OnTransform(Rhino.Geometry.Transform transform)
        {
            foreach (var kvp in _renderList)
            {
                foreach (var item in kvp.Value)
                {
                    item.Geometry?.Transform(transform);
                }
            }
        }

        /// <summary>
        /// Removes every property entry; the static materials and mode are left as they are.
        /// </summary>
        public void ClearRenderMesh()
        {
            _renderList.Clear();
        }
    }
}
