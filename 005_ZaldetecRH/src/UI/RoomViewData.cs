/*
 * Turns a Honeybee room kept as a Rhino brep object into a tree of view-data rows. RoomViewData
 * reads the room's own names and properties, then builds one RoomChildViewData per brep face. Each
 * face row builds rows for its apertures, doors and shades, and aperture and door rows add rows
 * for their own shades. Every constructor turns stored property identifiers into display names
 * through HBMainPanelViewModel's static lookups. Every constructor also wraps any failure in an
 * ArgumentException that names the object, so an error deep in the tree reaches the caller with
 * each enclosing level's message around it.
 */
using Core;
using Core.Objects;
using Zaldetec.RH.UI;
using HoneybeeSchema;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldetec.RH.UI
{
    public class RoomChildViewData : BaseViewData
    {
        /// <summary>
        /// Builds the row for one face of the room's brep, picked by faceIndex.Index from the face
        /// list; an index past the end throws and is rewrapped by the catch below.
        /// </summary>
        public RoomChildViewData(RoomObject obj, ComponentIndex faceIndex) : base(obj)
        {
            try
            {
                var face = obj.BrepGeometry.Faces[faceIndex.Index];
                this.ComponentIndex = faceIndex;
                var faceData = EntityHelper.TryGetFaceDataCopy(face);

                // Face data that cannot be read is treated as a broken object rather than shown as
                // an empty row.
                if (!faceData.IsValid)
                    throw new ArgumentException($"Failed to get face data from object [{obj.Id}]'s face [{faceIndex.Index}]");


                // Only a null DisplayName falls back to Identifier; an empty display name is kept
                // as is.
                Name = faceData.DisplayName ?? faceData.Identifier;
                var hbObj = faceData.HBObjectCopy;
                var faceType = ViewDataHelper.HBType.Face;
                // A FaceType that matches none of the four checks keeps the generic Face type and
                // icon.
                if (hbObj.FaceType == FaceType.AirBoundary) faceType = ViewDataHelper.HBType.AirBoundary;
                else if (hbObj.FaceType == FaceType.Floor) faceType = ViewDataHelper.HBType.Floor;
                else if (hbObj.FaceType == FaceType.RoofCeiling) faceType = ViewDataHelper.HBType.Roof;
                else if (hbObj.FaceType == FaceType.Wall) faceType = ViewDataHelper.HBType.Wall;

                this.DataType = faceType;
                this.ItemTypeIcon = ViewDataHelper.HBTypeIcons[faceType];
                var properties = faceData.HBObjectCopy.Properties;
                var eProperties = properties.Energy;
                var rProperties = properties.Radiance;
                var modifierName = rProperties?.Modifier ?? String.Empty;
                ModifierSetName = HBMainPanelViewModel.GetModifierName(modifierName);
                var constructionName = eProperties?.Construction ?? String.Empty;
                ConstructionSetName = HBMainPanelViewModel.GetConstructionName(constructionName);
                var apertures = faceData.ApertureObjects;
                var doors = faceData.DoorObjects;
                // Children are added in a fixed order (apertures, doors, indoor shades, outdoor
                // shades), which sets their order under the face.
                Children.AddRange(apertures.Select(c => new RoomChildViewData(c)));
                Children.AddRange(doors.Select(c => new RoomChildViewData(c)));
                var shdIn = faceData.IndoorShadeObjects;
                var shdOut = faceData.OutdoorShadeObjects;
                Children.AddRange(shdIn.Select(c => new RoomChildViewData(c)));
                Children.AddRange(shdOut.Select(c => new RoomChildViewData(c)));

                // ChildIDs reaches deeper than Children: besides the direct apertures, doors and
                // shades, it also lists the ObjectIds of the objects held under each aperture and
                // door.
                ChildIDs.AddRange(apertures.Select(c => c.Id));
                ChildIDs.AddRange(doors.Select(c => c.Id));
                ChildIDs.AddRange(apertures.SelectMany(c => c.ChildObjects.Select(e => e.ObjectId)));
                ChildIDs.AddRange(doors.SelectMany(c => c.ChildObjects.Select(e => e.ObjectId)));
                ChildIDs.AddRange(shdIn.Select(c => c.Id));
                ChildIDs.AddRange(shdOut.Select(c => c.Id));
            }
            catch (Exception e)
            {
                // Only the message text of the original exception is carried into the new one.
                throw new ArgumentException($"Failed to read Rhino object [{obj.Id}..{faceIndex.Index}] as a room face, you have to recreate this object.\n  [ERROR]:{e.Message}");
            }
        }
        /// <summary>
        /// Row for an aperture; its only children are its indoor and then outdoor shades, and
        /// ChildIDs lists just those shade ids.
        /// </summary>
        public RoomChildViewData(ApertureObject obj) : base(obj)
        {
            try
            {
                var aperture = obj.HBObjectCopy;
                Name = aperture.DisplayName ?? aperture.Identifier;
                this.ItemTypeIcon = ViewDataHelper.HBTypeIcons[ViewDataHelper.HBType.Aperture];
                this.DataType = ViewDataHelper.HBType.Aperture;
                var properties = aperture.Properties;
                var eProperties = properties.Energy;
                var rProperties = properties.Radiance;
                var modifierName = rProperties?.Modifier ?? String.Empty;
                ModifierSetName = HBMainPanelViewModel.GetModifierName(modifierName);
                var constructionName = eProperties?.Construction ?? String.Empty;
                ConstructionSetName = HBMainPanelViewModel.GetConstructionName(constructionName);
                var shdIn = obj.IndoorShadeObjects;
                var shdOut = obj.OutdoorShadeObjects;
                Children.AddRange(shdIn.Select(c => new RoomChildViewData(c)));
                Children.AddRange(shdOut.Select(c => new RoomChildViewData(c)));
                ChildIDs.AddRange(shdIn.Select(c => c.Id));
                ChildIDs.AddRange(shdOut.Select(c => c.Id));
            }
            catch (Exception e)
            {
                throw new ArgumentException($"Failed to read Rhino object [{obj.Id}] as an aperture, you have to recreate this object.\n  [ERROR]:{e.Message}");
            }

        }

        /// <summary>
        /// Same pattern as the aperture row, with the Door type and icon.
        /// </summary>
        public RoomChildViewData(DoorObject obj) : base(obj)
        {
            try
            {
                var door = obj.HBObjectCopy;
                Name = door.DisplayName ?? door.Identifier;
                this.ItemTypeIcon = ViewDataHelper.HBTypeIcons[ViewDataHelper.HBType.Door];
                this.DataType = ViewDataHelper.HBType.Door;
                var properties = door.Properties;
                var eProperties = properties.Energy;
                var rProperties = properties.Radiance;
                var modifierName = rProperties?.Modifier ?? String.Empty;
                ModifierSetName = HBMainPanelViewModel.GetModifierName(modifierName);
                var constructionName = eProperties?.Construction ?? String.Empty;
                ConstructionSetName = HBMainPanelViewModel.GetConstructionName(constructionName);
                var shdIn = obj.IndoorShadeObjects;
                var shdOut = obj.OutdoorShadeObjects;
                Children.AddRange(shdIn.Select(c => new RoomChildViewData(c)));
                Children.AddRange(shdOut.Select(c => new RoomChildViewData(c)));
                ChildIDs.AddRange(shdIn.Select(c => c.Id));
                ChildIDs.AddRange(shdOut.Select(c => c.Id));
            }
            catch (Exception e)
            {
                throw new ArgumentException($"Failed to read Rhino object [{obj.Id}] as a door, you have to recreate this object.\n  [ERROR]:{e.Message}");
            }
        }
        /// <summary>
        /// Shades are leaf rows: they add nothing to Children or ChildIDs.
        /// </summary>
        public RoomChildViewData(ShadeObject obj) : base(obj)
        {
            try
            {
                var shade = obj.HBObjectCopy;
                Name = shade.DisplayName ?? shade.Identifier;
                this.ItemTypeIcon = ViewDataHelper.HBTypeIcons[ViewDataHelper.HBType.Shade];
                this.DataType = ViewDataHelper.HBType.Shade;
                var properties = shade.Properties;
                var eProperties = properties.Energy;
                var rProperties = properties.Radiance;
                var modifierName = rProperties?.Modifier ?? String.Empty;
                ModifierSetName = HBMainPanelViewModel.GetModifierName(modifierName);
                var constructionName = eProperties?.Construction ?? String.Empty;
                ConstructionSetName = HBMainPanelViewModel.GetConstructionName(constructionName);
            }
            catch (Exception e)
            {
                throw new ArgumentException($"Failed to read Rhino object [{obj.Id}] as a shade, you have to recreate this object.\n  [ERROR]:{e.Message}");
            }
        }
    }

    public class RoomViewData: BaseViewData
    {
        public string ProgramTypeName { get; }
        public string HVACName { get; }
        public string Story { get; }
        public string Openings { get; }
        public string Notes { get; }
        public string SearchableText { get; }
        public ObjRef RoomObj { get; }

        /// <summary>
        /// Reads a whole room; a deleted room fails at once, and that message ends up nested inside
        /// the catch's wrapper.
        /// </summary>
        public RoomViewData(RoomObject room) : base(room)
        {
            try
            {
                if (room.IsDeleted) throw new ArgumentException($"Input room object [{room.Id}] has been deleted!");

                RoomObj = new ObjRef(room.Id);
                // A null or empty ErrorMessage counts as no error; any text switches the icon to
                // Unknown and is also shown as Notes.
                var noError = String.IsNullOrEmpty(room.ErrorMessage);
                Name = room.Data.DisplayName;

                ItemTypeIcon = noError? ViewDataHelper.HBTypeIcons[ViewDataHelper.HBType.Room] : ViewDataHelper.HBTypeIcons[ViewDataHelper.HBType.Unknown];
                var properties = room.HBPropertiesCopy;
                var eProperties = properties.Energy;
                var rProperties = properties.Radiance;
                var modifierSetName = rProperties?.ModifierSet ?? String.Empty;
                ModifierSetName = HBMainPanelViewModel.GetModifierSetName(modifierSetName);
                var constructionSetName = eProperties?.ConstructionSet ?? String.Empty;
                ConstructionSetName = HBMainPanelViewModel.GetConstructionSetName(constructionSetName);
                var programTypeName = eProperties?.ProgramType ?? String.Empty;
                ProgramTypeName = HBMainPanelViewModel.GetProgramTypeName(programTypeName);
                var hvacName = eProperties?.Hvac ?? String.Empty;
                HVACName = HBMainPanelViewModel.GetHVACName(hvacName);
                Story = room.Data.HBObjectCopy.Story;
                // The face query is deferred, so faces are read when AddRange enumerates it, still
                // inside this try. Sorting by DataType groups faces of the same type while keeping
                // brep order within each group.
                var faces = ((BrepObject) room).BrepGeometry.Faces.Select(c => new RoomChildViewData(room, c.ComponentIndex())).OrderBy(c => c.DataType);
                Children.AddRange(faces);
                var openingCount = room.ApertureCount + room.DoorCount;
                // For example, 2 apertures and 1 door give "3"; a room with no openings shows an
                // empty cell instead of "0".
                Openings = openingCount == 0 ? String.Empty : openingCount.ToString();
                Children.AddRange(room.IndoorShadeObjects.Select(c => new RoomChildViewData(c)));
                Children.AddRange(room.OutdoorShadeObjects.Select(c => new RoomChildViewData(c)));
                // The room's ChildIDs come from its child object list, not from the face rows
                // built above.
                ChildIDs.AddRange(((HoneybeeBrepObject) room).ChildObjects.Select(c => c.ObjectId));
                // Builds one string from the identifier and every display name, e.g.
                // ID=[id]_[name]_MO=[...]_..._FL=[story], so that a single text match can search
                // all of these columns.
                SearchableText = $"ID=[{room.Data.Identifier}]_[{Name}]_MO=[{ModifierSetName}]_CO=[{ConstructionSetName}]_PT=[{ProgramTypeName}]_HVAC=[{HVACName}]_FL=[{Story}]";

                Notes = room.ErrorMessage;
            }
            catch (Exception e)
            {
                // Failures from any face, aperture, door or shade row end up here as well, wrapped
                // one more time.
                throw new ArgumentException($"Failed to read Rhino object [{room.Id}] as a room, you have to recreate this object.\n  [ERROR]:{e.Message}");
            }
        }
    }
}
