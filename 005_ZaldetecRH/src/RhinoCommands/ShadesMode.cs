/*
 * Two internal modes for shades: border shades and louver shades.
 */
using Rhino.Commands;
using Core.UI;
using Core;
using Rhino;

namespace Zaldetec.RH.RhinoCommands
{
    internal enum ShadesMode
    {
        BorderShades,
        LouverShades
    }
}
