/*
 * Kinds of data that can be attached to geometry, including non-Honeybee and unset values.
 */
namespace Core.Data
{
  public enum DataType
  {
    NonHoneybee,
    Unset,
    Aperture,
    Door,
    Room,
    Face,
    SensorGrid,
    Shade,
    View,
    AnalyticalResult
  }
}
