/*
 * Rhino command that replaces the user's selected surfaces or polysurfaces with shade objects.
 * RunCommand checks the license, collects the selection and passes it to ConvertToShades. Each
 * planar face becomes one shade; each non-planar face is meshed and split by Core.Convert into one
 * or more shades. Every new shade copies the source object's attributes and uses the source's Id
 * as its group ID. The source object is then deleted, and all new shades are registered with the
 * current model in one call.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using System.Collections.Generic;
using Rhino.DocObjects;
using System.Linq;
using System;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_AddBuildingShades : Command
    {
        /// <summary>
        /// Holds the most recently constructed instance, which the static Instance property
        /// returns.
        /// </summary>
        private static PO_AddBuildingShades _instance;

        public PO_AddBuildingShades()
        {
            _instance = this;
        }

        public static PO_AddBuildingShades Instance => _instance;

        public override string EnglishName => "PO_AddBuildingShades";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            string msg;
            // The license check runs before any prompt, so an unlicensed user sees only the
            // message and the command cancels.
            if (!Core.Utility.CheckIfLicensed(out msg))
            {
                RhinoApp.WriteLine(msg);
                return Result.Cancel;
            }

            try
            {
                List<ObjRef> shadeObjRefs = new List<ObjRef>();

                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select planar shade surfaces");
                    go.GeometryFilter = ObjectType.Brep | ObjectType.Surface;
                    go.GroupSelect = false;
                    go.SubObjectSelect = false;
                    // Requires at least one object, with no upper limit.
                    go.GetMultiple(1, 0);
                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    if (go.Objects().Count() == 0)
                        return Result.Cancel;

                    var objrefs = go.Objects();
                    shadeObjRefs = objrefs.ToList();
                }

                ConvertToShades(doc, shadeObjRefs);

                doc.Views.Redraw();
                return Result.Success;
            }
            catch (Exception ex)
            {
                // Shades added to the document before an exception are not removed here.
                Core.Utility.ShowMessage(ex);
                return Result.Cancel;
            }
        }

        private void ConvertToShades(RhinoDoc doc, IEnumerable<ObjRef> shadeObjRefs)
        {
            int count = 0;

            var shades = new List<Core.Objects.ShadeObject>();
            double tol = doc.ModelAbsoluteTolerance;
            foreach (var objRef in shadeObjRefs)
            {
                var rhObj = objRef.Object();
                var brep = rhObj.Geometry as Rhino.Geometry.Brep ?? Rhino.Geometry.Brep.TryConvertBrep(rhObj.Geometry);
                var att = rhObj.Attributes;

                // Shades made from one source object share this group ID.
                string groupID = rhObj.Id.ToString();

                foreach (var f in brep.Faces)
                {
                    // Planarity is tested against the model's absolute tolerance, so a slightly
                    // bent face may still count as planar.
                    if (f.IsPlanar(tol))
                    {
                        var shade = new Core.Objects.ShadeObject(f.DuplicateFace(false), false);
                        shade.SetGroupID(groupID);
                        doc.Objects.AddRhinoObject(shade);
                        // Attributes are copied after the object is added, and CommitChanges
                        // stores them on the document object.
                        shade.Attributes = att.Duplicate();
                        shade.CommitChanges();
                        shades.Add(shade);
                        count++;
                    }
                    else
                    {
                        var mshParam = Rhino.Geometry.MeshingParameters.Default;
                        mshParam.MinimumEdgeLength = tol;

                        var meshes = Rhino.Geometry.Mesh.CreateFromBrep(f.DuplicateFace(false), mshParam);

                        // The face's meshes are merged into one mesh so ToHBShades receives a
                        // single input.
                        Rhino.Geometry.Mesh msh = new Rhino.Geometry.Mesh();
                        msh.Append(meshes);

                        var hbShades = Core.Convert.ToHBShades(msh, tol);
                        foreach (var hbShade in hbShades)
                        {
                            var brp = Core.Convert.ToRHBrep(hbShade, tol);
                            var rhSf = new Core.Objects.ShadeObject(brp, hbShade);
                            rhSf.SetGroupID(groupID);
                            rhSf.Id = Guid.NewGuid();
                            doc.Objects.AddRhinoObject(rhSf);
                            rhSf.Attributes = att.Duplicate();
                            rhSf.CommitChanges();
                            shades.Add(rhSf);
                            count++;
                        }
                    }
                }

                // The source is deleted only after all of its faces have been converted.
                doc.Objects.Delete(new ObjRef(rhObj.Id), true, true);
            }

            // The whole list goes to the model at once, after every selected object is processed.
            Core.ModelEntity.CurrentModel.Add(doc, shades);
            // count always equals shades.Count.
            RhinoApp.WriteLine($"{count} shades are added");
        }
    }
}
