/*
 * Starts in-place editing of one room or orphaned object. It asks for a single whole brep, with no
 * group or sub-object picks, and keeps the first picked Honeybee brep object that is a top host.
 * It then selects and highlights that object's children, if it has any, and switches
 * OrphanedObjectMouseCallback into editing mode.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using System;
using System.Linq;
using Core.Objects;
using Core;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_EditInPlace : Command
    {
        /// <summary>
        /// Holds the object most recently created by the constructor, which Instance returns.
        /// </summary>
        static PO_EditInPlace _instance;
        public PO_EditInPlace()
        {
            _instance = this;
        }
        public static PO_EditInPlace Instance
        {
            get { return _instance; }
        }
        public override string EnglishName
        {
            get { return "PO_EditInPlace"; }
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
                HoneybeeBrepObject selRoom = null;
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select a room or orphaned object to edit in place");
                    go.GeometryFilter = ObjectType.Brep;
                    go.GroupSelect = false;
                    go.SubObjectSelect = false;

                    go.Get();
                    // Any result other than success, including a cancel, is reported as Failure
                    // here.
                    if (go.CommandResult() != Result.Success)
                    {
                        return Result.Failure;
                    }
                    if (go.ObjectCount > 0)
                    {
                        // Objects that are not Honeybee breps, and ones that are not top hosts,
                        // are ignored, which leaves selRoom null.
                        selRoom = go.Objects().Select(c => c.Object()).OfType<HoneybeeBrepObject>().FirstOrDefault(c => c.IsTopHost);
                    }
                }
                if (selRoom == null)
                {
                    RhinoApp.WriteLine("Nothing valid is selected!");
                    return Result.Failure;
                }
                var childs = selRoom.ChildObjects;
                // A host without children still enters editing mode; only the highlighting is
                // skipped.
                if (childs != null)
                {
                    childs.SelectHighlight();
                }
                OrphanedObjectMouseCallback.EnableEditingMode();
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
