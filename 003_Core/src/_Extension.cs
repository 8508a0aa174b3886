/*
 * Applies a SnapGridSystem to Honeybee geometry and to Rhino points, polylines and breps, and
 * supplies two comparers. Honeybee objects are snapped by rewriting their Face3D boundaries vertex
 * by vertex. Breps are rebuilt face by face from snapped polyline outlines, then reassembled
 * according to whether the original was solid, single planar or neither. StringComparer orders
 * names by leading text and then by the number after it, and ObjRefComparer treats references as
 * equal by object id.
 */
using HoneybeeSchema;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Face = HoneybeeSchema.Face;

namespace Core
{

    public static class Extension
    {
        #region snap to grid

        public static Face3D SnapToGrid(this Face3D face, SnapGridSystem gridSystem)
        {
            // Works on a duplicate, so the input Face3D is left unchanged; each boundary vertex is
            // a list of three doubles passed through SnapGridSystem.Snap(List<double>).
            var f = face.DuplicateFace3D();
            f.Boundary = face.Boundary.Select(b => gridSystem.Snap(b))
                .ToList();
            return f;
        }
        public static Face SnapToGrid(this Face face, SnapGridSystem gridSystem)
        {
            // Unlike the Face3D overload, this mutates the given face and returns the same
            // instance; null aperture or door lists stay null.
            face.Geometry = SnapToGrid(face.Geometry, gridSystem);
            face.Apertures = face.Apertures?.Select(b => b.SnapToGrid(gridSystem)).ToList();
            face.Doors = face.Doors?.Select(b => b.SnapToGrid(gridSystem)).ToList();
            return face;
        }

        public static Aperture SnapToGrid(this Aperture obj, SnapGridSystem gridSystem)
        {
            obj.Geometry = SnapToGrid(obj.Geometry, gridSystem);
            return obj;
        }
        public static Door SnapToGrid(this Door obj, SnapGridSystem gridSystem)
        {
            obj.Geometry = SnapToGrid(obj.Geometry, gridSystem);
            return obj;
        }
        public static Shade SnapToGrid(this Shade obj, SnapGridSystem gridSystem)
        {
            obj.Geometry = SnapToGrid(obj.Geometry, gridSystem);
            return obj;
        }

        public static Room SnapToGrid(this Room room, SnapGridSystem gridSystem)
        {
            // Snaps the room's faces in place and returns the same room; a null Faces list makes
            // Select throw.
            room.Faces = room.Faces.Select(b => b.SnapToGrid(gridSystem)).ToList();
            return room;
        }
        public static Point3d SnapToGrid(this Point3d obj, SnapGridSystem gridSystem)
        {
            return gridSystem.Snap(obj);
        }


        public static Polyline SnapToGrid(this Polyline obj, SnapGridSystem gridSystem)
        {
            // Builds a new polyline from the snapped vertices, leaving the input polyline
            // unchanged.
            IEnumerable<Point3d> junkPoints = obj.Select(b => b.SnapToGrid(gridSystem));
            Polyline result = new Polyline(junkPoints);
            return result;
        }

        public static Brep SnapToGrid(this BrepFace obj, SnapGridSystem gridSystem, double tol)
        {
            // The face's polyline outlines are snapped and rebuilt into planar breps. Only the
            // first brep is kept, and an exception is thrown when none can be made.
            var polygs = obj.ToPolyline(tol);

            var curves = polygs.Select(b => b.SnapToGrid(gridSystem))
                .Select(b => b.ToPolylineCurve());
            var brep = Brep.CreatePlanarBreps(curves, tol)?.FirstOrDefault();
            if (brep == null)
                throw new ArgumentException("SnapToGrid(): failed to create a planar face after snapping to a grid system!");
            return brep;
        }

        public static Brep SnapToGrid(this Brep obj, SnapGridSystem gridSystem, double tol)
        {
            // Faces are snapped independently and then reassembled. A solid must rejoin into a
            // solid or an exception is thrown. A single planar brep uses its one face directly or
            // joins several. Any other brep is merged without joining.
            var llB = obj.Faces.Select(b => b.SnapToGrid(gridSystem, tol)).ToList();

            Brep brep;
            if (obj.IsSolid)
            {
                if (!llB.JoinToSolid(tol, out brep))
                    throw new ArgumentException("SnapToGrid(): failed to create a solid brep after snapping to a grid system!");
            }
            else if (obj.IsSinglePlanar(tol))
            {
                brep = (llB.Count == 1 ? llB.First() : Brep.JoinBreps(llB, tol)?.FirstOrDefault());
                if (brep == null)
                    throw new ArgumentException("SnapToGrid(): failed to create a single planar brep after snapping to a grid system!");

            }
            else
            {
                brep = Brep.MergeBreps(llB, tol);
            }
            return brep;
        }




        #endregion
    }

    public class StringComparer : IComparer<string>
    {
        /// <summary>
        /// Nulls compare as empty strings. When the leading non-digit text is equal and both
        /// numbers after it parse, the numbers decide, so Room2 sorts before Room10. Otherwise, or
        /// when the numbers tie, a case-insensitive ordinal comparison of the whole strings
        /// decides.
        /// </summary>
        public int Compare(string x, string y)
        {
            x = x ?? string.Empty;
            y = y ?? string.Empty;

            // regex to focus only on the prefix of the strings
            string prefixRegex = @"^(\D*)";

            // match the prefix
            string prefixX = System.Text.RegularExpressions.Regex.Match(x, prefixRegex).Value;
            string prefixY = System.Text.RegularExpressions.Regex.Match(y, prefixRegex).Value;

            // compare the prefixes. If they don't match, return the result
            var prefixComparision = string.Compare(prefixX, prefixY, StringComparison.OrdinalIgnoreCase);
            // The number pattern also captures trailing non-digits. For Room2a the match is 2a,
            // which does not parse, so that pair falls back to whole-string comparison.
            if (prefixComparision == 0)
            {
                // if the prefixes match, get the suffix ..
                // regex to match the numbers on the suffix
                string numberRegex = @"\d+(\.\d)*(\D)*";

                // match the numbers and try to parse it
                var isNumberX = double.TryParse(System.Text.RegularExpressions.Regex.Match(x, numberRegex).Value, out double numberX);
                var isNumberY = double.TryParse(System.Text.RegularExpressions.Regex.Match(y, numberRegex).Value, out double numberY);
                // the strings has the same prefix
                // compare the suffix only if there's a number after the prefix.
                prefixComparision = isNumberX == true && isNumberY == true
                    ? numberX.CompareTo(numberY)
                    : prefixComparision;

                // the strings are still equal
                // just return the value of string comparison ...
                prefixComparision = prefixComparision != 0
                    ? prefixComparision
                    : string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
            }
            return prefixComparision;
        }
    }

    public class ObjRefComparer : IEqualityComparer<Rhino.DocObjects.ObjRef>
    {
        private static ObjRefComparer _instance;
        /// <summary>
        /// Lazily created shared instance; the comparer holds no state.
        /// </summary>
        public static ObjRefComparer Instance
        {
            get
            {
                _instance = _instance ?? new ObjRefComparer();
                return _instance;
            }
        }
        /// <summary>
        /// Only ObjectId is compared, so references to different parts of the same Rhino object
        /// count as equal. Two nulls are equal; one null and one non-null are not.
        /// </summary>
        public bool Equals(Rhino.DocObjects.ObjRef x, Rhino.DocObjects.ObjRef y)
        {
            if (x == null)
                return y == null;
            if (y == null)
                return false;
            return x.ObjectId == y.ObjectId;
        }

        public int GetHashCode(Rhino.DocObjects.ObjRef obj)
        {
            if (obj == null)
                return 0;
            return obj.ObjectId.GetHashCode();
        }
    }
}
