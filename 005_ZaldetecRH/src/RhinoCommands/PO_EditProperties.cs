/*
 * Routes a mixed selection of points, breps and meshes to the property editor for its Honeybee
 * object type. RunCommand runs only interactively and keeps the objects that pass IsHBObj. It then
 * groups them by type name and chooses one type to edit. That type's objects go to the matching
 * static SetProperties of its edit command, for example PO_EditFaceProperties.SetProperties for
 * orphaned faces.
 */
using Core;
using Core.Objects;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using System;
using System.Linq;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_EditProperties : Command
    {
        /// <summary>
        /// Holds the object most recently created by the constructor, which Instance returns.
        /// </summary>
        static PO_EditProperties _instance;
        public PO_EditProperties()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_EditProperties command.</summary>
        public static PO_EditProperties Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "PO_EditProperties"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            string msg;
            if (!Utility.CheckIfLicensed(out msg))
            {
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }
            try
            {
                // Scripted runs are refused before any prompt appears.
                if (mode != RunMode.Interactive)
                {
                    msg = string.Format("Scriptable version of {0} command not implemented.", this.EnglishName);
                    Rhino.RhinoApp.WriteLine(msg);
                    return Result.Failure;
                }

                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select objects");
                    go.GeometryFilter = ObjectType.Point | ObjectType.Brep | ObjectType.Mesh;
                    go.GetMultiple(1, 0);
                    if (go.CommandResult() != Result.Success)
                    {
                        return go.CommandResult();
                    }
                    if (go.ObjectCount == 0)
                    {
                        return Result.Nothing;
                    }
                    var selObjs = go.Objects().Select(c => c.Object()).Where(c => c.IsHBObj());
                    // Grouping uses the runtime type name, so each Honeybee class forms its own
                    // group.
                    var gps = selObjs.GroupBy(c => c.GetType().Name);
                    // True when any group is rooms or orphaned faces, and in that case mixed
                    // selections are accepted instead of refused.
                    bool containsSingleObjWithMultKind = gps.Any(c => c.Key == "RoomObject" || c.Key == "OrphanedFaceObject");
                    // For example, one aperture and one door give two groups with the flag false,
                    // so the user sees "ApertureObject:1" and "DoorObject:1" on separate lines and
                    // nothing is edited.
                    if (gps.Count() > 1 && !containsSingleObjWithMultKind)
                    {
                        string result = string.Join("\n", gps.Select(c => $"{c.Key}:{c.Count()}"));
                        var msg2 = "Found more than one type of objects are selected, please select only one type for setting properties:\n" + result;
                        Utility.ShowMessage(msg2);
                        return Result.Failure;
                    }
                    var obj = selObjs.FirstOrDefault();
                    if (containsSingleObjWithMultKind)
                    {
                        // Rooms win over orphaned faces; for example, two rooms, one orphaned face
                        // and a shade send only the two rooms to the room editor, and the other
                        // objects are left unedited.
                        obj = selObjs.FirstOrDefault(c => c is RoomObject) ?? (RhinoObject)selObjs.FirstOrDefault(c => c is OrphanedFaceObject);
                    }
                    // Only objects of the chosen type are passed on, and each editor opens its own
                    // dialog and handles undo.
                    if (obj is RoomObject)
                    {
                        var rms = selObjs.OfType<RoomObject>().ToList();
                        PO_EditRoomProperties.SetProperties(doc, rms);
                    }
                    else if (obj is ApertureObject)
                    {
                        var aps = selObjs.OfType<ApertureObject>().ToList();
                        PO_EditApertureProperties.SetProperties(doc, aps);
                    }
                    else if (obj is DoorObject)
                    {
                        var drs = selObjs.OfType<DoorObject>().ToList();
                        PO_EditDoorProperties.SetProperties(doc, drs);
                    }
                    else if (obj is OrphanedFaceObject)
                    {
                        var ofcs = selObjs.OfType<OrphanedFaceObject>().ToList();
                        PO_EditFaceProperties.SetProperties(doc, ofcs);
                    }
                    else if (obj is ShadeObject)
                    {
                        var shms = selObjs.OfType<ShadeObject>().ToList();
                        PO_EditShadeProperties.SetProperties(doc, shms);
                    }
                    else if (obj is SensorGridObject)
                    {
                        var sgs = selObjs.OfType<SensorGridObject>().ToList();
                        PO_EditSensorGridProperties.SetProperties(doc, sgs);
                    }
                    else if (obj is ViewObject)
                    {
                        var vs = selObjs.OfType<ViewObject>().ToList();
                        PO_EditViewProperties.SetProperties(doc, vs);
                    }
                    else
                    {
                        // Reached by Honeybee types that have no branch above, and the exception
                        // is shown by the catch below.
                        throw new ArgumentException($"{obj.GetType().Name} is not supported");
                    }

                }
                doc.Views.Redraw();
                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }
    }
}
