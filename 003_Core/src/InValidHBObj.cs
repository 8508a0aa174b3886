using Rhino.Geometry;
using System;

namespace Core
{
    /// <summary>
    /// Class to exception if geometry is not valid Honeybee Object
    /// </summary>
    public class InValidHBObj : ArgumentException
    {
        /// <summary>
        /// Geometry that's bad
        /// </summary>
        public GeometryBase BadGeo { get; set; }
        public Point3d MessageLocation { get; set; }
        public string ErrorDescription { get; set; }

        public InValidHBObj(GeometryBase geometry, string message, string description = null) : base(message)
        {
            // Geometry must not be null; the centre of its loose bounding box is kept as the
            // message location.
            this.MessageLocation = geometry.GetBoundingBox(false).Center;
            this.ErrorDescription = description;
            this.BadGeo = geometry;
        }

    }

}
