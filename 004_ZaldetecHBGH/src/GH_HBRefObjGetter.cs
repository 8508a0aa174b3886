/*
 * Prompts the user in Rhino to pick Honeybee-tagged geometry of one model entity type and wraps
 * each pick as a Grasshopper reference goo holding the object's id and the type name. The
 * single-pick helpers go through GetObject, which narrows the geometry filter by entity type and
 * asks again until a supported object is chosen. The list helpers go through GetObjects, which
 * accepts any brep, mesh or point and filters afterwards. Both paths test candidates with
 * IsSupportedType.
 */
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Linq;


namespace Zaldetec.HB.GH
{
    public sealed class GH_HBRefObjGetter
    {
        public static GH_HBRefBrepObjGoo GetBrepObject(Core.ModelEntity.ObjectType objectType)
        {
            // A cancelled or aborted pick gives back an empty goo rather than null, so callers
            // always receive an instance.
            var obj = GetObject(objectType);
            if (obj == null) return new GH_HBRefBrepObjGoo();
            return new GH_HBRefBrepObjGoo(obj.ObjectId, objectType.ToString());
        }

        public static GH_HBRefMeshObjGoo GetMeshObject(Core.ModelEntity.ObjectType objectType)
        {
            var obj = GetObject(objectType);
            if (obj == null) return new GH_HBRefMeshObjGoo();
            return new GH_HBRefMeshObjGoo(obj.ObjectId, objectType.ToString());
        }

        public static GH_HBRefPointObjGoo GetPointObject(Core.ModelEntity.ObjectType objectType)
        {
            var obj = GetObject(objectType);
            if (obj == null) return new GH_HBRefPointObjGoo();
            var pt = new GH_HBRefPointObjGoo(obj.ObjectId, objectType.ToString());
            return pt;
        }

        // GetObjects
        public static List<GH_HBRefBrepObjGoo> GetBrepObjects(Core.ModelEntity.ObjectType objectType)
        {
            // GetObjects returns null on a cancel, and the null-conditional passes that null on to
            // the caller. A pick where nothing matched gives an empty list instead.
            var objs = GetObjects(objectType);
            return objs?.Select(e => new GH_HBRefBrepObjGoo(e.ObjectId, objectType.ToString())).ToList();
        }

        public static List<GH_HBRefMeshObjGoo> GetMeshObjects(Core.ModelEntity.ObjectType objectType)
        {
            var objs = GetObjects(objectType);
            return objs?.Select(e => new GH_HBRefMeshObjGoo(e.ObjectId, objectType.ToString())).ToList();
        }

        public static List<GH_HBRefPointObjGoo> GetPointObjects(Core.ModelEntity.ObjectType objectType)
        {
            var objs = GetObjects(objectType);
            return objs?.Select(e => new GH_HBRefPointObjGoo(e.ObjectId, objectType.ToString())).ToList();
        }

        public static ObjRef GetObject(Core.ModelEntity.ObjectType objectType)
        {
            var typeName = objectType.ToString();
            var go = new GetObject();
            go.SetCommandPrompt($"Select a {typeName}");
            // mesh object
            if (objectType == Core.ModelEntity.ObjectType.SensorGrid || objectType == Core.ModelEntity.ObjectType.AnalyticalMesh)
                go.GeometryFilter = ObjectType.Mesh;
            else if (objectType == Core.ModelEntity.ObjectType.View)
                go.GeometryFilter = ObjectType.Point;
            else go.GeometryFilter = ObjectType.Brep;
            // Sensor grids and analytical meshes are picked as meshes, views as points and every
            // other type as breps. The loop repeats on an option result and when no selected
            // object passes IsSupportedType. Any other result, such as a cancel, ends it with
            // null.
            while (true)
            {
                go.ClearCommandOptions();
                go.DisablePreSelect();
                GetResult rc = go.Get();
                if (rc == GetResult.Option) continue;
                else if (rc == GetResult.Object)
                {
                    // Only the first selection that passes the type check is used.
                    var obj = go.Objects().FirstOrDefault(e => IsSupportedType(e.Object(), objectType));
                    // no item found, ask again
                    if (obj == null) continue;
                    return obj;
                }
                else return null;
            }
        }
        public static List<ObjRef> GetObjects(Core.ModelEntity.ObjectType objectType)
        {
            var typeName = objectType.ToString();
            var go = new GetObject();
            go.SetCommandPrompt($"Select {typeName}s");
            go.GeometryFilter = ObjectType.Brep | ObjectType.Mesh | ObjectType.Point;
            while (true)
            {
                go.ClearCommandOptions();
                go.DisablePreSelect();
                // A minimum of 1 and a maximum of 0 lets the user pick one or more objects with no
                // upper limit.
                GetResult rc = go.GetMultiple(1, 0);
                if (rc == GetResult.Option) continue;
                else if (rc == GetResult.Object)
                {
                    // Objects that don't match are dropped without a prompt, so the list can be
                    // empty after a successful pick, unlike GetObject, which asks again.
                    var objs = go.Objects()
                        .Where(e => IsSupportedType(e.Object(), objectType)).ToList();
                    return objs;
                }
                else return null;
            }
        }

        private static bool IsSupportedType(RhinoObject obj, Core.ModelEntity.ObjectType objectType)
        {
            if (obj == null) return false;
            if (!Core.EntityHelper.IsHBObj(obj)) return false;
            var objtypeName = obj?.GetType().Name;
            // The Rhino object's runtime class name must equal the entity name plus "Object", e.g.
            // ObjectType.SensorGrid matches only a class named SensorGridObject. The IsHBObj check
            // runs before this comparison.
            var goalTypeName = $"{objectType}Object";
            return objtypeName == goalTypeName;
        }
    }
}
