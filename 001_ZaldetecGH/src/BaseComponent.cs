/*
 * Base class for Grasshopper components that adds Pollination account items to the component's
 * context menu. The menu offers a login or sign-out toggle that recomputes the component
 * afterwards. It also offers a way to drop a LoginComponent onto the canvas, and an About dialog
 * listing login status, related loaded assemblies and the latest log file. Sign-in itself is
 * delegated to UI.LoginHelper through CheckIfLoggedIn.
 */
using Core;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using PollinationSDK;
using Serilog;
using Serilog.Core;
using System;
using Rhino.UI;
using Serilog.Events;
using PollinationSDK.Api;
using PollinationSDK.Client;
using PollinationSDK.Model;
using Grasshopper.GUI.Canvas;
using Pollination.RhinoHandlers;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI;
using System.Linq;
using System.Runtime.InteropServices;

namespace Zaldetec.GH
{
    public abstract class BaseComponent : GH_Component
    {
        /// <summary>
        /// This and PollinationURL are read from LoginHelper on every access, so changes there show
        /// up without rebuilding the component.
        /// </summary>
        bool UseStagingServer => Zaldetec.UI.LoginHelper.UseStagingServer;

        public string PollinationURL => Zaldetec.UI.LoginHelper.PollinationURL;

        public string InstanceVersion = String.Empty;

        public BaseComponent(string name, string nickname, string description, string category, string subCategor) :
            base(name, nickname, description, category, subCategor)
        {
            // Records the plug-in version at construction; the About menu item shows it.
            InstanceVersion = PollinationGHInfo.version;
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            GH_DocumentObject.Menu_AppendSeparator(menu);

            // The label reflects the login state when the menu opens, but the click handler
            // re-checks CurrentUser so it acts on the state at click time.
            string userName = PollinationSDK.Helper.CurrentUser == null ? "Login" : $"Sign out: {PollinationSDK.Helper.CurrentUser.Username}";
            GH_DocumentObject.Menu_AppendItem(menu, userName, (s, e) =>
            {
                if (PollinationSDK.Helper.CurrentUser == null)
                {
                    LogHelper.Log.Information("Start logging");
                    // ExpireSolution(true) is passed as the callback so the component recomputes
                    // once sign-in completes.
                    CheckIfLoggedIn(() => ExpireSolution(true));
                }
                else
                {
                    LogHelper.Log.Information("Logged out");
                    // Signing out here just clears the SDK's current user, then recomputes so
                    // outputs reflect the logged-out state.
                    PollinationSDK.Helper.CurrentUser = null;
                    ExpireSolution(true);
                }
            }
                , Zaldetec.GH.Resource.Pollination);

            // Offered only when nobody is signed in and this component is not itself a
            // LoginComponent. Attributes are created before the pivot is set, and the new
            // component is placed at this component's pivot X, 40 units above its top edge.
            if (PollinationSDK.Helper.CurrentUser == null && !(this is LoginComponent))
                GH_DocumentObject.Menu_AppendItem(menu, "Login component", (sender, e) =>
                                                                {
                                                                    LoginComponent comp = new LoginComponent();
                                                                    comp.CreateAttributes();
                                                                    var bounds = this.Attributes.Bounds;
                                                                    var pivot = new PointF(this.Attributes.Pivot.X, bounds.Top - 40);
                                                                    comp.Attributes.Pivot = pivot;
                                                                    OnPingDocument().AddObject(comp, true);
                                                                });
            var versionString = $"VER {InstanceVersion}";
            GH_DocumentObject.Menu_AppendItem(menu, $"About - {versionString}", AboutClick);

            // Builds the About text in this order: login status, a blank line, each loaded
            // assembly whose name starts with a listed prefix together with its file location,
            // another blank line, and the latest log file when one exists.
            void AboutClick(object sender, EventArgs e)
            {
                var stringbuilder = new List<string>();
                stringbuilder.AddRange(Zaldetec.UI.LoginHelper.GetLoginStatus());
                stringbuilder.Add($"{Environment.NewLine}");

                var ass = AppDomain.CurrentDomain.GetAssemblies();
                var assNames = new[] { "HoneybeeSchema", "Honeybee.UI", "Pollination", "LBT.RestSharp", "LBT.Newtonsoft.Json" };
                // StartsWith matches prefixes, so "Pollination" also picks up any assembly whose
                // name begins with that word.
                var loadedAssemblies = ass.Where(_ => assNames.Any(n => _.GetName().Name.StartsWith(n)))
                    .Select(s => $"{s.GetName()}{Environment.NewLine} - {s.Location}");

                stringbuilder.AddRange(loadedAssemblies);
                stringbuilder.Add($"{Environment.NewLine}");
                string theLatestLogFileName = LogHelper.GetTheLatestLog();
                if (theLatestLogFileName != null)
                {
                    stringbuilder.Add($"Logs: {theLatestLogFileName}");
                }


                Dialogs.ShowTextDialog(String.Join(Environment.NewLine, stringbuilder), "About");
            }


            // Base items are appended after the custom ones, so they appear below them.
            base.AppendAdditionalComponentMenuItems(menu);
        }

        internal void CheckIfLoggedIn(Action actionWhenSignedIn = null)
        {
            UI.LoginHelper.CheckIfLoggedIn(actionWhenSignedIn);
        }
    }
}
