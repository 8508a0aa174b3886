/*
 * Keeps plugin-wide selection state in static members, so every caller shares one mode, Room or
 * Single. Passing temporary true to either setter saves the current mode for RestateSelectMode to
 * restore. Only one saved mode is kept, so a second temporary switch overwrites the first.
 */
using Rhino;
using Rhino.Geometry;
using System;
using Rhino.FileIO;
using Rhino.Render.DataSources;

namespace Core
{
    /// <summary>
    /// Setting object for plugin
    /// </summary>
    public static class Setting
    {

        private static SelectMode _tempPreviousMode;
        public static SelectMode ObjectSelectMode { get; private set; }

        public static bool IsRoomSelectionMode => ObjectSelectMode == SelectMode.Room;

        public static bool IsSingleSelectionMode => ObjectSelectMode == SelectMode.Single;

        /// <summary>
        /// Force to redraw host mesh of Shading and Aperture
        /// </summary>
        public static bool AlwaysRedrawHostMesh { get; set; }

        public enum SelectMode { Room, Single }

        public static void SetRoomSelectMode(bool temporary = false)
        {
            if (temporary)
                _tempPreviousMode = ObjectSelectMode;

            ObjectSelectMode = SelectMode.Room;
        }

        public static void SetSingleSelectMode(bool temporary = false)
        {
            if (temporary)
                _tempPreviousMode = ObjectSelectMode;

            ObjectSelectMode = SelectMode.Single;
        }

        public static void RestateSelectMode()
        {
            // If no temporary switch has happened, the saved mode is the enum default, Room.
            ObjectSelectMode = _tempPreviousMode;
        }

    }
}
