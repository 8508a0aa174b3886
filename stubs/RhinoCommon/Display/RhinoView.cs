// Stand-in for RhinoCommon (the CAD host's API): the view and its viewport (camera and construction plane kept as
// values; a redraw runs a drawing pass that shows nothing). Plain replacement, see README.
using System;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>Event data naming a view.</summary>
    public class ViewEventArgs : EventArgs
    {
        internal ViewEventArgs(RhinoView view)
        {
            View = view;
        }

        /// <summary>The view.</summary>
        public RhinoView View { get; }
    }

    /// <summary>A view of a document with one viewport.</summary>
    public class RhinoView
    {
        internal RhinoView(RhinoDoc doc, string name)
        {
            Document = doc;
            ActiveViewport = new RhinoViewport(this, name);
        }

        /// <summary>Raised when a view becomes active.</summary>
        public static event EventHandler<ViewEventArgs> SetActive;

        /// <summary>The document shown.</summary>
        public RhinoDoc Document { get; }

        /// <summary>The active viewport.</summary>
        public RhinoViewport ActiveViewport { get; }

        /// <summary>Id of the active viewport.</summary>
        public Guid ActiveViewportID => ActiveViewport.Id;

        /// <summary>Screen rectangle of the view.</summary>
        public Rectangle Bounds => ActiveViewport.Bounds;

        /// <summary>Redraws the view: one drawing pass on the active viewport (nothing is drawn here).</summary>
        public void Redraw() => DisplayConduit.DrawPass(ActiveViewport);

    }

    /// <summary>A viewport: camera and construction plane.</summary>
    public class RhinoViewport
    {
        private ConstructionPlane _cplane = new ConstructionPlane();

        internal RhinoViewport(RhinoView parent, string name)
        {
            ParentView = parent;
            Name = name;
        }

        /// <summary>Viewport id.</summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>Viewport name.</summary>
        public string Name { get; set; }

        internal RhinoView ParentView { get; }

        /// <summary>Screen rectangle of the viewport.</summary>
        public Rectangle Bounds { get; } = new Rectangle(0, 0, 800, 600);

        /// <summary>Camera position.</summary>
        public Point3d CameraLocation { get; private set; } = new Point3d(-50, -50, 50);

        // Point the camera looks at.
        internal Point3d CameraTarget { get; private set; } = Point3d.Origin;

        /// <summary>Direction the camera looks in.</summary>
        public Vector3d CameraDirection => CameraTarget - CameraLocation;

        /// <summary>Camera up direction: the world Z axis made square to the view direction.</summary>
        public Vector3d CameraUp
        {
            get
            {
                var d = CameraDirection;
                d.Unitize();
                var up = Vector3d.ZAxis - d * (d * Vector3d.ZAxis);
                up.Unitize();
                return up;
            }
        }

        /// <summary>Sets the camera target, moving the camera along with it when asked.</summary>
        public void SetCameraTarget(Point3d targetLocation, bool updateCameraLocation)
        {
            if (updateCameraLocation)
            {
                CameraLocation = new Point3d(CameraLocation.X + targetLocation.X - CameraTarget.X,
                    CameraLocation.Y + targetLocation.Y - CameraTarget.Y, CameraLocation.Z + targetLocation.Z - CameraTarget.Z);
            }
            CameraTarget = targetLocation;
        }

        /// <summary>Aims the camera at a box from a distance that shows it.</summary>
        public bool ZoomBoundingBox(BoundingBox box)
        {
            if (!box.IsValid)
            {
                return false;
            }
            var c = box.Center;
            var d = box.Min.DistanceTo(box.Max) + 1.0;
            CameraTarget = c;
            CameraLocation = new Point3d(c.X - d, c.Y - d, c.Z + d);
            return true;
        }

        /// <summary>The construction plane with its grid settings.</summary>
        public ConstructionPlane GetConstructionPlane() => _cplane;

        /// <summary>Sets the construction plane with its grid settings.</summary>
        public void SetConstructionPlane(ConstructionPlane cplane) => _cplane = cplane ?? new ConstructionPlane();

        /// <summary>The plane of the construction plane.</summary>
        public Plane ConstructionPlane() => _cplane.Plane;

        /// <summary>True when the box can be seen (always, as nothing is clipped here).</summary>
        public bool IsVisible(BoundingBox box) => true;

        /// <summary>Transformation between coordinate systems (identity here: there is no projection).</summary>
        public Transform GetTransform(CoordinateSystem sourceSystem, CoordinateSystem destinationSystem) => Transform.Identity;
    }
}
