using Core.Data;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Core.Objects
{
  /// <summary>
  /// This interface stands as standard for hosts that is going to be changing their geometry
  /// as the result of changing another host.
  /// </summary>
  public interface ITopHost
  {
    /// <summary>
    /// Settable so the document object id can be assigned once the host is added.
    /// </summary>
    Guid Id { get; set; }

    bool IsTopHost { get; }

    /// <summary>
    /// Objects whose geometry must update when this top host changes.
    /// </summary>
    List<ObjRef> ChildObjects { get; }

    ObjRef TopObj { get; }
  }
}
