/*
 * Adds Honeybee shades to an existing host. The user picks one host brep object, then the shade
 * surfaces, and chooses whether the shades are indoor or outdoor. Single-face extrusions among the
 * picks are first replaced in the document by breps so they can be used as well. AddShadesToHost
 * has AddShades turn each picked brep into ShadeObjects, which are added to the document while the
 * source object is deleted. It then duplicates the host under its original Id, attaches the shades
 * and passes the copy to ModelEntity.CurrentModel.Update. Shades are created before the host is
 * touched, and an empty result stops before any host change.
 */
using Core;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Core.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_AddShades : Command
    {
        private static PO_AddShades _instance;
        public PO_AddShades()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_AddShades command.</summary>
        public static PO_AddShades Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get
            {
                return "PO_AddShades";
            }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //Call Check Licence here
            if (!Utility.CheckIfLicensed(out string license))
            {
                RhinoApp.WriteLine(license);
                return Result.Failure;
            }

            try
            {
                // select host
                HostBrepObject host = null;
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select a Room or OrphanedFace for adding shades to");
                    go.GeometryFilter = ObjectType.Brep;
                    go.GroupSelect = false;
                    go.SubObjectSelect = false;
                    // Takes a single pick; if this prompt is cancelled or fails, the command ends
                    // with Result.Failure.
                    go.Get();
                    if (go.CommandResult() != Result.Success)
                        return Result.Failure;

                    if (go.ObjectCount == 0)
                        return Result.Nothing;

                    // Only a HostBrepObject is accepted; a plain brep or another kind of object
                    // leads to the message below.
                    host = go.Objects().Select(c => c.Object())
                        .OfType<HostBrepObject>().FirstOrDefault();
                    if (host == null)
                    {
                        RhinoApp.WriteLine("No valid host is selected!");
                        return Result.Failure;
                    }
                }


                // select shades
                List<ObjRef> objs = new List<ObjRef>();
                bool isIndoorShade = true;
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select shade surfaces");
                    // make sure the user can pick a complex geometry type
                    go.GeometryFilter = ObjectType.Surface | ObjectType.PolysrfFilter | ObjectType.Brep;

                    go.GroupSelect = false;
                    // Preselected objects are ignored, so shades must be picked at this prompt and
                    // cannot come from an earlier selection.
                    go.DisablePreSelect();
                    go.SubObjectSelect = false;

                    // The toggle starts as true, which is the "Indoor" label, matching the
                    // initial isIndoorShade value.
                    OptionToggle toggle = new OptionToggle(true, "Outdoor", "Indoor");
                    while (true)
                    {
                        go.ClearCommandOptions();
                        go.AddOptionToggle("ShadeType", ref toggle);

                        // GetMultiple returns Option when the toggle is clicked, which updates
                        // isIndoorShade and asks again. Object ends the loop, and Escape or any
                        // other result ends the command with Result.Nothing.
                        var gres = go.GetMultiple(1, 0);

                        if (gres == GetResult.Option)
                        {
                            isIndoorShade = toggle.CurrentValue;
                            continue;
                        }
                        else if (gres == GetResult.Object)
                        {
                            break;
                        }
                        else
                        {
                            return Result.Nothing;
                        }
                    }
                    if (go.CommandResult() != Result.Success) return Result.Failure;
                    if (go.ObjectCount == 0) return Result.Nothing;
                    objs = go.Objects().ToList();
                }

                // Only BrepObject and ExtrusionObject picks go on; the OfType filters drop every
                // other object kind.
                var rhObjs = objs.Select(c => c.Object());
                //check if there is any Extrusion object
                var breps = rhObjs.OfType<BrepObject>().ToList();
                var extrusions = rhObjs.OfType<ExtrusionObject>();
                foreach (var item in extrusions)
                {
                    Brep srf = Brep.TryConvertBrep(item.Geometry);
                    // Extrusions that convert to more than one face are skipped.
                    if (srf.Faces.Count > 1) { continue; }
                    // Replace swaps the extrusion for the brep under the same Id, and FindId then
                    // returns the new BrepObject so it is handled like the other picks.
                    doc.Objects.Replace(item.Id, srf);
                    BrepObject bObj = doc.Objects.FindId(item.Id) as BrepObject;
                    breps.Add(bObj);
                }

                AddShadesToHost(doc, host, breps, isIndoorShade);

                doc.Views.Redraw();
                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        /// <summary>
        /// Adds shapes to Honeybee Host (Room or OrphanedFace)
        /// </summary>
        /// <param name="doc">Rhino document</param>
        /// <param name="host">shade host (Room or OphranedFace)</param>
        /// <param name="shadeObjs">list of Brep objects for shades</param>
        /// <param name="isIndoorShade">True of indoor shades, False for outdoor shades</param>
        public static void AddShadesToHost(
            Rhino.RhinoDoc doc,
            HostBrepObject host,
            IEnumerable<BrepObject> shadeObjs,
            bool isIndoorShade = true)
        {
            // Shades are created first; if none result, the host is left unchanged.
            var addedShades = AddShades(doc, shadeObjs);

            if (!addedShades.Any())
            {
                RhinoApp.WriteLine("No valid shade is added");
                return;
            }

            HostBrepObject newHost = null;
            string name = string.Empty;

            // Each branch duplicates the host and gives the copy the original Id before attaching
            // the shades, so the copy refers to the same document object as the selected host.
            if (host is RoomObject room)
            {
                var r = room.DuplicateRoomObject();
                r.Id = room.Id;

                r.AddShades(addedShades, isIndoorShade);
                newHost = r;
                name = r.Data.DisplayName;
            }
            else if (host is OrphanedFaceObject orphanedface)
            {
                var ofaceObj = orphanedface.DuplicateOrphanedFaceObject();
                ofaceObj.Id = orphanedface.Id;

                ofaceObj.AddShades(addedShades, isIndoorShade);
                newHost = ofaceObj;
                name = ofaceObj.Data.DisplayName;

            }
            else if (host is ApertureObject aperture)
            {
                var apertureObj = aperture.DuplicateApertureObject();
                apertureObj.Id = aperture.Id;

                apertureObj.AddShades(addedShades, isIndoorShade);
                newHost = apertureObj;
                name = apertureObj.Data.DisplayName;

            }
            else if (host is DoorObject door)
            {
                var doorObj = door.DuplicateDoorObject();
                doorObj.Id = door.Id;

                doorObj.AddShades(addedShades, isIndoorShade);
                newHost = doorObj;
                name = doorObj.Data.DisplayName;
            }

            // For a host type not covered above, newHost stays null. The model is then not updated
            // and no count is printed, though the shades already exist in the document.
            if (newHost != null)
            {
                ModelEntity.CurrentModel.Update(
                doc,
                new List<HoneybeeBrepObject>() { newHost });

                RhinoApp.WriteLine($"{addedShades.Count} shades are added to {name}");
            }
        }

        /// <summary>
        /// Adds shades to the model
        /// </summary>
        /// <param name="doc">Rhino document</param>
        /// <param name="shadeObjs">list of Brep objects for shades</param>
        private static List<ShadeObject> AddShades(RhinoDoc doc, IEnumerable<BrepObject> shadeObjs)
        {

            var rhShades = new List<ShadeObject>();

            var tol = doc.ModelAbsoluteTolerance;

            int count = 0;
            // Each shade gets the source object's Id as its group ID and a copy of the source
            // attributes, so the pieces can be traced back to one input.
            foreach (BrepObject rhObj in shadeObjs)
            {
                Brep topology = rhObj.BrepGeometry;
                ObjectAttributes attributes = rhObj.Attributes;
                string groupId = rhObj.Id.ToString();

                foreach (var f in topology.Faces)
                {
                    // A face that is planar within the model tolerance becomes exactly one shade.
                    if (f.IsPlanar(tol))
                    {
                        var shade = new ShadeObject(f.DuplicateFace(false), false);
                        shade.SetGroupID(groupId);

                        doc.Objects.AddRhinoObject(shade);
                        // Attributes are set after AddRhinoObject and written by CommitChanges, so
                        // the shade keeps the source object's layer and other attributes.
                        shade.Attributes = attributes.Duplicate();
                        shade.CommitChanges();

                        rhShades.Add(shade);
                        count += 1;
                    }
                    else
                    {
                        //convert to mesh
                        MeshingParameters mp = MeshingParameters.Default;
                        mp.MinimumEdgeLength = tol;
                        Mesh[] meshes = Mesh.CreateFromBrep(f.DuplicateFace(false), mp);
                        var mesh = new Mesh();
                        mesh.Append(meshes);

                        var hbShades = Core.Convert.ToHBShades(mesh, tol);
                        foreach (var hbShade in hbShades)
                        {
                            var geo = Core.Convert.ToRHBrep(hbShade, tol);
                            var shade = new ShadeObject(geo, hbShade);
                            shade.SetGroupID(groupId);
                            // Every shade made from the same face gets a fresh Guid before it is
                            // added to the document.
                            shade.Id = Guid.NewGuid();

                            doc.Objects.AddRhinoObject(shade);
                            shade.Attributes = attributes.Duplicate();
                            shade.CommitChanges();

                            rhShades.Add(shade);
                            count += 1;
                        }
                    }
                }

                // delete incoming object
                doc.Objects.Delete(new ObjRef(rhObj.Id), true, true);
            }

            return rhShades;
        }
    }
}
