/*
 * Converts picked surfaces and polysurfaces into standalone shade objects used as site context and
 * registers them with the current model. After the license check the user picks one or more
 * objects. ConvertToShades then makes one shade per planar face, while each curved face is meshed
 * and the mesh is converted into Honeybee shades. Each shade takes the source object's Id as its
 * group ID and a copy of its attributes. The source object is then deleted, and all shades are
 * added to ModelEntity.CurrentModel in one call.
 */
using Core;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using HoneybeeSchema;
using System;
using System.Collections.Generic;
using System.Linq;

using Core.Objects;
namespace Zaldetec.RH.RhinoCommands
{
    public class PO_AddSiteContext : Command
    {
        private static PO_AddSiteContext _instance;
        public PO_AddSiteContext()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_AddSiteContext command.</summary>
        public static PO_AddSiteContext Instance => _instance;

        public override string EnglishName => "PO_AddSiteContext";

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
                // select shades
                List<ObjRef> objs = new List<ObjRef>();
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select planar surfaces");
                    go.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
                    go.GroupSelect = false;
                    go.SubObjectSelect = false;

                    // Asks for at least one object with no upper limit; when cancelled, the
                    // command returns the getter's own result.
                    go.GetMultiple(1, 0);
                    if (go.CommandResult() != Result.Success) return go.CommandResult();
                    if (go.Objects().Count() == 0) return Result.Failure;
                    var values = go.Objects();
                    objs = values.ToList();
                }

                ConvertToShades(doc, objs);

                doc.Views.Redraw();
                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        private void ConvertToShades(RhinoDoc doc, IEnumerable<Rhino.DocObjects.ObjRef> shadeObjRefs)
        {
            int count = 0;
            List<ShadeObject> shades = new List<ShadeObject>();

            var tol = doc.ModelAbsoluteTolerance;
            foreach (var item in shadeObjRefs)
            {
                RhinoObject rhObj = item.Object();
                // A Brep is used as it is; any other picked geometry, such as a single surface, is
                // converted with TryConvertBrep.
                Brep topology = rhObj.Geometry as Brep ?? Brep.TryConvertBrep(rhObj.Geometry);
                Rhino.DocObjects.ObjectAttributes attributes = rhObj.Attributes;
                string groupId = rhObj.Id.ToString();

                foreach (var f in topology.Faces)
                {
                    if (f.IsPlanar(tol))
                    {
                        // Unlike PO_AddShades, every shade here, planar or not, is built with true
                        // as the second constructor argument.
                        var shade = new ShadeObject(f.DuplicateFace(false), true);
                        shade.SetGroupID(groupId);

                        doc.Objects.AddRhinoObject(shade);
                        shade.Attributes = attributes.Duplicate();
                        shade.CommitChanges();

                        shades.Add(shade);
                        count += 1;
                    }
                    else
                    {
                        //convert to mesh
                        MeshingParameters mp = MeshingParameters.Default;
                        // A curved face is meshed with a minimum edge length equal to the model
                        // tolerance before conversion. Only each Honeybee shade's geometry is
                        // kept, because the ShadeObject is rebuilt from the brep with true.
                        mp.MinimumEdgeLength = tol;
                        Mesh[] meshes = Mesh.CreateFromBrep(f.DuplicateFace(false), mp);
                        var mesh = new Mesh();
                        mesh.Append(meshes);

                        var hbShades = Core.Convert.ToHBShades(mesh, tol);
                        foreach (var hbShade in hbShades)
                        {
                            var geo = Core.Convert.ToRHBrep(hbShade, tol);
                            var shade = new ShadeObject(geo, true);
                            shade.SetGroupID(groupId);
                            // Pieces from one face get fresh Guids so that each one is a separate
                            // document object.
                            shade.Id = Guid.NewGuid();

                            doc.Objects.AddRhinoObject(shade);
                            shade.Attributes = attributes.Duplicate();
                            shade.CommitChanges();

                            shades.Add(shade);
                            count += 1;
                        }
                    }
                }


                // delete incoming object
                doc.Objects.Delete(new ObjRef(rhObj.Id), true, true);
            }

            // All shades are registered in one call after the loop, and count always equals
            // shades.Count.
            ModelEntity.CurrentModel.Add(
                doc,
                shades);
            RhinoApp.WriteLine($"{count} shades are added");

        }
    }
}
