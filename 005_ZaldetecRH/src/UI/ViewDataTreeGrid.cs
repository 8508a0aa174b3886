/*
 * Builds the rows and icons for an Eto tree grid that lists Honeybee objects in a Rhino document.
 * ViewDataHelper turns embedded System.Drawing resources into Eto icons, either on first use (the
 * 24-pixel tab icons) or fresh on every read (the per-type icon map keyed by HBType).
 * OrphanObjViewData and RadianceObjViewData are tree rows that read a Rhino object once, in their
 * constructor, and copy out its type, icon, display name and a searchable text string. Orphan rows
 * also build a child row for each related aperture, door or shade object, so the tree nests. Both
 * row constructors turn any failure into an ArgumentException that carries the object id.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Rhino;

using Eto.Forms;
using Eto.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;
using Core.Objects;
using HoneybeeSchema;

namespace Zaldetec.RH.UI
{
    /// <summary>
    /// Each tab icon is a Lazy field paired with a public getter, so a resource is converted only
    /// when its icon is first read and the same Image is returned afterwards.
    /// </summary>
    public static class ViewDataHelper
    {
        /// <summary>
        /// Lazy&lt;T&gt; built this way uses its default thread-safe mode, so concurrent first
        /// reads still run the conversion once.
        /// </summary>
        private static readonly Lazy<Image> _defaultTabIcon =
            new Lazy<Image>(() => Resource.honeybee.ToEto(24));
        public static Image DefaultTabIcon => _defaultTabIcon.Value;
        
        private static readonly Lazy<Image> _roomTabIcon =
            new Lazy<Image>(() => Resource.Room.ToEto(24));
        public static Image RoomTabIcon => _roomTabIcon.Value;
        
        private static readonly Lazy<Image> _orphanedObjTabIcon =
            new Lazy<Image>(() => Resource.Face.ToEto(24));
        public static Image OrphanedObjTabIcon => _orphanedObjTabIcon.Value;
        
        private static readonly Lazy<Image> _radianceObjTabIcon =
            new Lazy<Image>(() => Resource.SensorGrid.ToEto(24));
        public static Image RadianceObjTabIcon => _radianceObjTabIcon.Value;
        
        private static readonly Lazy<Image> _addRoomTabIcon =
            new Lazy<Image>(() => Resource.AddRoom.ToEto(24));
        public static Image AddRoomTabIcon => _addRoomTabIcon.Value;
        
        private static readonly Lazy<Image> _addFaceTabIcon =
            new Lazy<Image>(() => Resource.AddFace.ToEto(24));
        public static Image AddFaceTabIcon => _addFaceTabIcon.Value;
        
        private static readonly Lazy<Image> _addWindowTabIcon =
            new Lazy<Image>(() => Resource.AddWindow.ToEto(24));
        public static Image AddWindowTabIcon => _addWindowTabIcon.Value;
        
        private static readonly Lazy<Image> _addDoorTabIcon =
            new Lazy<Image>(() => Resource.AddDoor.ToEto(24));
        public static Image AddDoorTabIcon => _addDoorTabIcon.Value;
        
        private static readonly Lazy<Image> _addContextShadeTabIcon =
            new Lazy<Image>(() => Resource.AddContextShade.ToEto(24));
        public static Image AddContextShadeTabIcon => _addContextShadeTabIcon.Value;
        
        private static readonly Lazy<Image> _deleteTabIcon =
            new Lazy<Image>(() => Resource.Delete.ToEto(24));
        public static Image DeleteTabIcon => _deleteTabIcon.Value;

        private static readonly Lazy<Image> _addSensorGridTabIcon =
            new Lazy<Image>(() => Resource.AddSensorGrids.ToEto(24));
        public static Image AddSensorGridTabIcon => _addSensorGridTabIcon.Value;
        
        private static readonly Lazy<Image> _addViewsTabIcon =
            new Lazy<Image>(() => Resource.AddViews.ToEto(24));
        public static Image AddViewsTabIcon => _addViewsTabIcon.Value;
        
        private static readonly Lazy<Image> _refreshTabIcon =
            new Lazy<Image>(() => Resource.RefreshManager.ToEto(24));
        public static Image RefreshManagerTabIcon => _refreshTabIcon.Value;
        
        private static readonly Lazy<Image> _filterIcon =
            new Lazy<Image>(() => Resource.Filter.ToEto(24));
        public static Image FilterTabIcon => _filterIcon.Value;
        
        private static readonly Lazy<Image> _isolateShowIcon =
            new Lazy<Image>(() => Resource.IsolateShow.ToEto(24));
        public static Image IsolateShowTabIcon => _isolateShowIcon.Value;
        
        private static readonly Lazy<Image> _editTabIcon =
            new Lazy<Image>(() => Resource.Edit.ToEto(24));
        public static Image EditTabIcon => _editTabIcon.Value;
        
        private static readonly Lazy<Image> _ByBoundaryConditionIcon =
            new Lazy<Image>(() => Resource.ByBoundaryCondition.ToEto(24));
        public static Image ByBoundaryConditionIcon => _ByBoundaryConditionIcon.Value;
        
        private static readonly Lazy<Image> _ByFaceNormalIcon =
            new Lazy<Image>(() => Resource.ByFaceNormal.ToEto(24));
        public static Image ByFaceNormalIcon => _ByFaceNormalIcon.Value;
        
        private static readonly Lazy<Image> _ByFacePropertyIcon =
            new Lazy<Image>(() => Resource.ByFaceProperty.ToEto(24));
        public static Image ByFacePropertyIcon => _ByFacePropertyIcon.Value;
        
        private static readonly Lazy<Image> _ByFaceTypeIcon =
            new Lazy<Image>(() => Resource.ByFaceType.ToEto(24));
        public static Image ByFaceTypeIcon => _ByFaceTypeIcon.Value;

        private static readonly Lazy<Image> _ByRoomPropertyIcon =
          new Lazy<Image>(() => Resource.ByRoomProperty.ToEto(24));
        public static Image ByRoomPropertyIcon => _ByRoomPropertyIcon.Value;

        private static readonly Lazy<Image> _RendererSettingIcon =
          new Lazy<Image>(() => Resource.RendererSetting.ToEto(24));
        public static Image RendererSettingIcon => _RendererSettingIcon.Value;
        
        private static readonly Lazy<Image> _ElementSelectionIcon =
          new Lazy<Image>(() => Resource.ElementSelection.ToEto(24));
        public static Image ElementSelectionIcon => _ElementSelectionIcon.Value;
        
        private static readonly Lazy<Image> _RoomSelectionIcon =
          new Lazy<Image>(() => Resource.RoomSelection.ToEto(24));
        public static Image RoomSelectionIcon => _RoomSelectionIcon.Value;
        
        private static readonly Lazy<Image> _HBResourcesIcon =
          new Lazy<Image>(() => Resource.HBResources.ToEto(24));
        public static Image HBResourcesIcon => _HBResourcesIcon.Value;
        
        private static readonly Lazy<Image> _SettingsIcon =
          new Lazy<Image>(() => Resource.Settings.ToEto(24));
        public static Image SettingsIcon => _SettingsIcon.Value;
        
        private static readonly Lazy<Image> _RepairIcon =
          new Lazy<Image>(() => Resource.Repair.ToEto(24));
        public static Image RepairIcon => _RepairIcon.Value;

        private static readonly Lazy<Image> _helpIcon =
          new Lazy<Image>(() => Resource.Help.ToEto(24));
        public static Image HelpIcon => _helpIcon.Value;
        
        /// <summary>
        /// Classifies a row for icon lookup; Unknown is used when a row constructor meets an object
        /// type it has no branch for.
        /// </summary>
        public enum HBType
        {
            Unknown,
            Face,
            Wall,
            Floor,
            Roof,
            AirBoundary,
            Aperture,
            Door,
            Shade,
            Room,
            ContextShade,
            CameraView,
            SensorGrid
        }
        
        /// <summary>
        /// The getter builds a new dictionary on every read and converts all thirteen bitmaps at
        /// the default size of 12. It has one entry per HBType member, so indexing it with any enum
        /// value finds a key.
        /// </summary>
        private static Dictionary<HBType, Eto.Drawing.Image> _HBTypeIcons
        {
            get => new Dictionary<HBType, Eto.Drawing.Image>
            {
                { HBType.Unknown, Resource.Warning.ToEto() },
                { HBType.Face, Resource.Face.ToEto() },
                { HBType.Wall, Resource.Wall.ToEto() },
                { HBType.Roof, Resource.Roof.ToEto() },
                { HBType.Floor, Resource.Floor.ToEto() },
                { HBType.AirBoundary, Resource.AirBoundary.ToEto() },
                { HBType.Aperture, Resource.Aperture.ToEto() },
                { HBType.Door, Resource.Door.ToEto() },
                { HBType.Shade, Resource.BuildingShade.ToEto() },
                { HBType.Room, Resource.Room.ToEto() },
                { HBType.ContextShade, Resource.ContextShade.ToEto() },
                { HBType.CameraView, Resource.View.ToEto() },
                { HBType.SensorGrid, Resource.SensorGrid.ToEto() },
            };
        }
        /// <summary>
        /// Each read goes through the getter above, so callers get a new dictionary with newly
        /// converted images every time.
        /// </summary>
        public static Dictionary<HBType, Eto.Drawing.Image> HBTypeIcons => _HBTypeIcons;
        
        /// <summary>
        /// String-keyed image cache whose values are Lazy, so an image is built only when its value
        /// is first read; the concurrent dictionary allows lookups and adds from several threads.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Lazy<Eto.Drawing.Image>> _icons
            = new System.Collections.Concurrent.ConcurrentDictionary<string, Lazy<Image>>();
        public static System.Collections.Concurrent.ConcurrentDictionary<string, Lazy<Image>> Icons => _icons;

        /// <summary>
        /// Encodes the GDI+ bitmap into a memory stream and decodes those bytes as an Eto bitmap,
        /// then returns it as an Icon of size by size, for example 24 by 24 for the tab icons.
        /// </summary>
        public static Icon ToEto(this System.Drawing.Bitmap image, int size = 12)
        {
            Icon returnIcon = null;
            try
            {
                using (var stream = new System.IO.MemoryStream())
                {
                    // Saving in the bitmap's own RawFormat keeps the original encoding, so Eto
                    // decodes the same bytes the resource held. In-memory bitmaps are saved as PNG.
                    var format = image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.MemoryBmp)
                        ? System.Drawing.Imaging.ImageFormat.Png
                        : image.RawFormat;
                    image.Save(stream, format);
                    // ToArray copies the whole buffer no matter where the stream position is, so
                    // the stream need not be rewound after Save.
                    var bytes = stream.ToArray();
                    var ico = new Eto.Drawing.Bitmap(bytes);
                    // WithSize returns an Icon set to report the requested size for display.
                    returnIcon = ico.WithSize(size, size);
                }
            }
            catch (Exception) { }

            // Stays null when any step above throws, because the empty catch swallows the
            // exception; callers can receive a null icon.
            return returnIcon;
        }

        /// <summary>
        /// Converts the icon to a bitmap and reuses the bitmap overload, so size handling and the
        /// null-on-failure result are the same.
        /// </summary>
        public static Icon ToEto(this System.Drawing.Icon image, int size = 12)
        {
            return image.ToBitmap().ToEto(size);
        }
    }

    /// <summary>
    /// Row data shared by tree items; the setters are protected so only derived constructors fill
    /// these values.
    /// </summary>
    public abstract class BaseViewData : TreeGridItem
    {
        public ViewDataHelper.HBType DataType { get; protected set; }
        public string ModifierSetName { get; protected set; }
        public string ConstructionSetName { get; protected set; }
        public Image ItemTypeIcon { get; protected set; }
        public string Name { get; protected set; }
        public ObjRef HBObj { get; protected set; }
        public Guid Id { get; protected set; }
        /// <summary>
        /// Unset marks a row that refers to a whole Rhino object rather than one of its subobjects.
        /// </summary>
        public ComponentIndex ComponentIndex { get; protected set; } = ComponentIndex.Unset;
        
        /// <summary>
        /// Starts as an empty list, so readers never see null here.
        /// </summary>
        public List<Guid> ChildIDs { get; protected set;} = new List<Guid>();

        /// <summary>
        /// Builds the ObjRef from the id alone; a derived constructor may replace it with one built
        /// from the object.
        /// </summary>
        public BaseViewData(HoneybeeBrepObject obj)
        {
            HBObj = new ObjRef(obj.Id);
            Id = obj.Id;
        }
    }

    /// <summary>
    /// Immutable selection target: a top-level object id, the picked object's id and optional
    /// subobject indices; SubObjects is null when none are passed.
    /// </summary>
    public class ViewDataSelection
    {
        public Guid TopId { get; }
        public Guid ObjId { get; }
        public ComponentIndex[] SubObjects { get; }

        public ViewDataSelection(Guid topId, Guid objId, ComponentIndex[] subObjects = null)
        {
            TopId = topId;
            ObjId = objId;
            SubObjects = subObjects;
        }
    }

    /// <summary>
    /// Row for an orphaned Honeybee object, one that has no parent room, with nested rows for its
    /// child objects.
    /// </summary>
    public class OrphanObjViewData : BaseViewData
    {
        public string SearchableText { get; }

        public OrphanObjViewData(Core.Objects.HoneybeeBrepObject obj) : base(obj)
        {
            try
            {
                // Thrown before any data is read; the outer catch rewraps it with the object id.
                if (obj.IsDeleted) throw new ArgumentException("Input object has been deleted!");
                HBObj = new ObjRef(obj);

                IDdBaseModel mObj = null;
                List<HoneybeeBrepObject> children = new List<HoneybeeBrepObject>();

                string modifierIdentifier = string.Empty;

                string constructionIdentifier = string.Empty;

                if (obj is OrphanedFaceObject)
                {
                    mObj = ((OrphanedFaceObject)obj).HBObjectCopy;
                    // Child row order follows these calls: apertures, then doors, indoor shades
                    // and outdoor shades.
                    children.AddRange(((OrphanedFaceObject)obj).ApertureObjects);
                    children.AddRange(((OrphanedFaceObject)obj).DoorObjects);
                    children.AddRange(((OrphanedFaceObject)obj).IndoorShadeObjects);
                    children.AddRange(((OrphanedFaceObject)obj).OutdoorShadeObjects);

                    HoneybeeSchema.Face val = ((OrphanedFaceObject)obj).HBObjectCopy;
                    ViewDataHelper.HBType faceType = ViewDataHelper.HBType.Face;
                    // Only these four face types get a specific HBType; any other face type stays
                    // as the generic Face.
                    if (val.FaceType == FaceType.AirBoundary)
                        faceType = ViewDataHelper.HBType.AirBoundary;
                    else if (val.FaceType == FaceType.Floor)
                        faceType = ViewDataHelper.HBType.Floor;
                    else if (val.FaceType == FaceType.RoofCeiling)
                        faceType = ViewDataHelper.HBType.Roof;
                    else if (val.FaceType == FaceType.Wall)
                        faceType = ViewDataHelper.HBType.Wall;
                    DataType = faceType;
                    // The null-conditional chain leaves the identifier null when the face has no
                    // radiance or energy properties.
                    modifierIdentifier = val.Properties?.Radiance?.Modifier;
                    constructionIdentifier = val.Properties?.Energy?.Construction;
                }
                else if (obj is ApertureObject)
                {
                    mObj = ((ApertureObject)obj).HBObjectCopy;
                    DataType = ViewDataHelper.HBType.Aperture;
                    // Each child reference is resolved through Object(), and OfType drops results
                    // that are null or not HoneybeeBrepObject, so only Honeybee children become
                    // rows.
                    children.AddRange(((Core.Objects.HoneybeeBrepObject)obj).ChildObjects.Select(c => c.Object())
                        .OfType<HoneybeeBrepObject>());
                    modifierIdentifier = ((ApertureObject)obj).HBObjectCopy.Properties?.Radiance?.Modifier;
                    constructionIdentifier = ((ApertureObject)obj).HBObjectCopy.Properties?.Energy?.Construction;
                }
                else if (obj is DoorObject)
                {
                    mObj = ((DoorObject)obj).HBObjectCopy;
                    DataType = ViewDataHelper.HBType.Door;
                    children.AddRange(((Core.Objects.HoneybeeBrepObject)obj).ChildObjects.Select(c => c.Object())
                        .OfType<HoneybeeBrepObject>());
                    modifierIdentifier = ((DoorObject)obj).HBObjectCopy.Properties?.Radiance?.Modifier;
                    constructionIdentifier = ((DoorObject)obj).HBObjectCopy.Properties?.Energy?.Construction;
                }
                else if (obj is ShadeObject)
                {
                    mObj = ((ShadeObject)obj).HBObjectCopy;
                    // An attached shade (IsDetached false) is a Shade; a detached one is a
                    // ContextShade.
                    if (!((ShadeObject)obj).HBObjectCopy.IsDetached)
                        DataType = ViewDataHelper.HBType.Shade;
                    else DataType = ViewDataHelper.HBType.ContextShade;
                    modifierIdentifier = ((ShadeObject)obj).HBObjectCopy.Properties?.Radiance?.Modifier;
                    constructionIdentifier = ((ShadeObject)obj).HBObjectCopy.Properties?.Energy?.Construction;
                }
                else
                {
                    // For an unrecognised object mObj stays null, so Name is null and both
                    // identifiers remain empty strings.
                    DataType = ViewDataHelper.HBType.Unknown;
                }

                // Every HBType has a key in the map, so this lookup covers the Unknown case as
                // well.
                ItemTypeIcon = ViewDataHelper.HBTypeIcons[DataType];
                Name = mObj is null ? null : Core.Utility.GetDisplayName(mObj);

                var identifier = mObj?.Identifier;
                //check modifier name
                ModifierSetName = HBMainPanelViewModel.GetModifierName(modifierIdentifier);

                ConstructionSetName = HBMainPanelViewModel.GetConstructionName(constructionIdentifier);
                // Each child is read by the same constructor, recursively; if any child throws,
                // this parent's constructor fails too, and the message nests the child's error
                // under the parent's id.
                Children.AddRange(children.Select(c => new OrphanObjViewData(c)));

                // With identifier wall_1, name Wall 1, modifier Generic and construction Ext Wall
                // this yields ID=[wall_1]_[Wall 1]_MO=[Generic]_CO=[Ext Wall]_TP=[HBType]; null
                // parts give empty brackets.
                SearchableText = $"ID=[{identifier}]_[{Name}]_MO=[{ModifierSetName}]_CO=[{ConstructionSetName}]_TP=[HBType]";
            }
            catch (Exception e)
            {
                // The message names the object id and its runtime type, and appends the inner
                // exception text including its stack.
                throw new ArgumentException(
                    $"Failed to read Rhino object [{obj.Id}] as an orphaned {obj.GetType().Name}, you have to recreate this object.\n{e}");
            }
        }
    }

    /// <summary>
    /// Row for a camera view or sensor grid; it derives straight from TreeGridItem, so it has no
    /// modifier, construction or child rows.
    /// </summary>
    public class RadianceObjViewData : TreeGridItem
    {
        public Image ItemTypeIcon { get; protected set; }
        public string Name { get; protected set; }
        public ObjRef HBObj { get; protected set; }
        public Guid Id { get; protected set; }

        public ViewDataHelper.HBType DataType { get; }
        public string GroupIdentifier { get; }
        public string RoomIdentifier { get; }
        public string SearchableText { get; }
        public string Notes { get; }

        /// <summary>
        /// Fills Notes as semicolon-separated text that is shown to the user and also folded into
        /// SearchableText.
        /// </summary>
        public RadianceObjViewData(RhinoObject obj)
        {
            try
            {
                // A deleted object is rejected here and the catch below rewraps the error with its
                // id.
                if (obj.IsDeleted) throw new ArgumentException("Input object has been deleted!");
                HBObj = new ObjRef(obj.Id);
                Id = obj.Id;

                IIDdBase mObj = null;
                if (obj is ViewObject)
                {
                    var _view = ((ViewObject)obj).HBObjectCopy;
                    DataType = ViewDataHelper.HBType.CameraView;
                    // The group part is added only when a group is set; Notes starts null, and C#
                    // concatenation treats null as empty, so the next line still yields text.
                    if (!string.IsNullOrEmpty(_view.GroupIdentifier))
                        Notes = "GroupID: " + _view.GroupIdentifier + "; ";
                    Notes = Notes + "Definition: " + ((ViewObject)obj).GetRadianceDefinition() + "; ";
                    mObj = _view;
                    GroupIdentifier = _view.GroupIdentifier;
                    // RoomIdentifier is read through a cast to RadianceAsset.
                    RoomIdentifier = ((RadianceAsset)_view).RoomIdentifier;
                }
                else if (obj is SensorGridObject)
                {
                    var _grid = ((SensorGridObject)obj).HBObjectCopy;
                    DataType = ViewDataHelper.HBType.SensorGrid;

                    // For 100 sensors with a mesh in room r1, Notes becomes #sensors: 100;
                    // Includes mesh: Yes; RoomID: r1; and the room part is left out when the id is
                    // empty.
                    Notes = $"#sensors: {_grid.Sensors.Count}; ";
                    if (((SensorGridObject)obj).Data.HasMesh)
                        Notes = Notes + "Includes mesh: Yes; ";
                    if (!string.IsNullOrEmpty(((RadianceAsset)_grid).RoomIdentifier))
                        Notes = Notes + "RoomID: " + ((RadianceAsset)_grid).RoomIdentifier + "; ";
                    mObj = _grid;
                    GroupIdentifier = _grid.GroupIdentifier;
                    RoomIdentifier = ((RadianceAsset)_grid).RoomIdentifier;
                }
                else
                    DataType = ViewDataHelper.HBType.Unknown;
                
                // An Unknown object still gets the warning icon, while Name and the identifier
                // stay null.
                ItemTypeIcon = ViewDataHelper.HBTypeIcons[DataType];
                Name = mObj is null ? null : Core.Utility.GetDisplayName(mObj);
                var identifier = mObj is null ? null : mObj.Identifier;
                // Notes, room and group ids are included so a text filter can also match on them;
                // empty values leave empty brackets.
                SearchableText = $"ID=[{identifier}]_[{Name}]_[{Notes}]_[{RoomIdentifier}]_[{GroupIdentifier}]_TP=[HBType]";
            }
            catch (Exception e)
            {
                // Same wrapping as the orphan rows: the message carries the object id, its runtime
                // type name and the inner exception text.
                throw new ArgumentException(
                    $"Failed to read Rhino object [{obj.Id}] as a Radiance object {obj.GetType().Name}, you have to recreate this object.\n{e}");
            }
        }
    }
}
