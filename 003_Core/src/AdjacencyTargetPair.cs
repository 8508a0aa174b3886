/*
 * Pairs a child Honeybee brep object with the path of identifiers naming its boundary-condition
 * target, and stores boundary-condition object names under a top-level Rhino object id.
 */
using Core.Objects;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
   {
    public class AdjacencyTargetPair
    {
        public string TopHostHBObjID => TargetIDsPath.LastOrDefault();
        public string DirectHostHBObjID => TargetIDsPath.FirstOrDefault();

        public List<string> TargetIDsPath { get; set; }
        public HoneybeeBrepObject ChildObject { get; set; }

        public AdjacencyTargetPair(List<string> targetBCPath, HoneybeeBrepObject childObj)
        {
            // Exactly two items are required: the first is the direct host (face) and the last is
            // the top host (room). For example, ["F1","R1"] gives DirectHostHBObjID F1 and
            // TopHostHBObjID R1.
            if (targetBCPath.Count != 2) throw new ArgumentException("TargetBCPath has to contain 2 items: face identifier and room identifier");
            ChildObject = childObj;
            TargetIDsPath = targetBCPath;
        }

    }

    public class AdjacencyData
    {      
        public Guid TopHostRhinoObjID { get; set; }
        public List<string> BoundaryConditionObjects { get; set; }

        public AdjacencyData(Guid rhinoObjID, List<string> bcObjs)
        {
            TopHostRhinoObjID = rhinoObjID;
            BoundaryConditionObjects = bcObjs;
        }
    }
}
