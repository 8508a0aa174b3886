/*
 * Public enum of three model file choices: open, sync or import.
 */
namespace Zaldetec.RH.UI
{
    public enum FileOption
    {
        OpenModel,
        SyncModel,
        ImportModel,
    }
}
