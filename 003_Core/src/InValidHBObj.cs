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

        public InValidHBObj(GeometryBase geometry, string message, string description = null) : this(message, description)
        {
            AttachGeometry(geometry);
        }

        /// <summary>
        /// An error without geometry yet; AttachGeometry can add it later.
        /// </summary>
        public InValidHBObj(string message, string description) : base(message)
        {
            this.ErrorDescription = description;
        }

        /// <summary>
        /// The message followed by the description when there is one, e.g. "ConflictID: Conflict ID with ...".
        /// </summary>
        public string FormatedErrorMessage => string.IsNullOrEmpty(ErrorDescription) ? Message : $"{Message}: {ErrorDescription}";

        public void AttachGeometry(GeometryBase geometry)
        {
            // Geometry must not be null; the centre of its loose bounding box is kept as the
            // message location.
            this.MessageLocation = geometry.GetBoundingBox(false).Center;
            this.BadGeo = geometry;
        }

    }

}
