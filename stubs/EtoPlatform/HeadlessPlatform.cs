// Stand-in for an Eto platform (the window system Eto draws with): a headless platform that registers a
// recording handler for every Eto handler interface. Plain replacement, see README.
using System;
using Eto.Forms;

namespace Eto.StandIn
{
    /// <summary>Eto platform that draws nothing: each widget gets a handler that keeps the values set on it.</summary>
    public class HeadlessPlatform : Platform
    {
        static readonly object _lock = new object();
        static HeadlessPlatform _current;

        /// <summary>Registers a recording handler for each public handler interface of Eto.</summary>
        public HeadlessPlatform()
        {
            foreach (var type in typeof(Platform).Assembly.GetTypes())
            {
                if (type.IsInterface && (type.IsPublic || type.IsNestedPublic) && !type.IsGenericTypeDefinition
                    && type.Name.EndsWith("Handler"))
                {
                    Add(type, () => HandlerProxy.Create(type));
                }
            }
        }

        /// <summary>Platform id.</summary>
        public override string ID => "Headless";

        /// <summary>Behaves as a desktop platform.</summary>
        public override bool IsDesktop => true;

        /// <summary>Creates and initialises the platform and the Eto application once per process (reusing one set up by hand) and returns the platform.</summary>
        public static HeadlessPlatform EnsureInitialized()
        {
            lock (_lock)
            {
                if (_current == null)
                {
                    var platform = Application.Instance?.Platform as HeadlessPlatform;
                    if (platform == null)
                    {
                        try
                        {
                            platform = new HeadlessPlatform();
                            Initialize(platform);
                        }
                        catch (InvalidOperationException)
                        {
                            // Already initialised by the caller (Platform.Initialize without an application).
                            platform = Instance as HeadlessPlatform ?? throw new InvalidOperationException("Another Eto platform is in use.");
                        }
                        if (Application.Instance == null)
                        {
                            new Application(platform);
                        }
                    }
                    _current = platform;
                }
                return _current;
            }
        }
    }
}
