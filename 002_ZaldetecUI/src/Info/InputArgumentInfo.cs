using PollinationSDK.Interface.Io.Inputs;

namespace Zaldetec.UI.Info
{
    /// <summary>
    /// One recipe input as shown on a platform.
    /// </summary>
    public class InputArgumentInfo
    {
        /// <summary>
        /// The recipe input.
        /// </summary>
        public IDag DagInput { get; }

        /// <summary>
        /// Platform whose alias of the input is shown.
        /// </summary>
        public string Platform { get; }

        public InputArgumentInfo(IDag input, string platform)
        {
            DagInput = input;
            Platform = platform;
        }
    }
}
