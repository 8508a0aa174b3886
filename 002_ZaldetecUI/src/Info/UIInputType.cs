/*
 * Names the display kinds a recipe input can map to, including hidden.
 */
using System;

namespace Zaldetec.UI.Info
{
    public enum UIInputType
    {
        Generic,
        String,
        Integer,
        Number,
        Boolean,
        File,
        Folder,
        Path,
        JSONObject,
        Hidden
    }
}
