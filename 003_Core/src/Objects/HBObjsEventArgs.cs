/*
 * Event arguments that hand listeners a sequence of Rhino objects, stored exactly as passed.
 */
using Rhino.DocObjects;
using System;
using System.Collections.Generic;

namespace Core.Objects
{
    public class HBObjsEventArgs : EventArgs
    {
        public IEnumerable<RhinoObject> HBObjects { get; }

        public HBObjsEventArgs(IEnumerable<RhinoObject> hbObjects)
        {
            HBObjects = hbObjects;
        }
    }
}
