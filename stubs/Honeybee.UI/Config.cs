// Stand-in for Honeybee.UI (a library of Eto dialogs): settings, helpers, the interior set, the shared minimal layout. Plain replacement, see README.
using System;
using System.Collections;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using HoneybeeSchema;
using HoneybeeSchema.Radiance;

namespace Honeybee.UI
{
    /// <summary>Settings the host plug-in gives the dialogs.</summary>
    public static class Config
    {
        /// <summary>Owner window of the dialogs.</summary>
        public static Window Owner { get; set; }

        /// <summary>Name of the host plug-in (shown in titles).</summary>
        public static string PluginName { get; set; } = "Honeybee";

        /// <summary>Icon of the dialogs.</summary>
        public static Icon HoneybeeIcon { get; set; }
    }

    /// <summary>Helpers shared by the dialogs.</summary>
    public static class DialogHelper
    {
        /// <summary>The dialogs' icon (Config.HoneybeeIcon).</summary>
        public static Icon HoneybeeIcon => Config.HoneybeeIcon;

        /// <summary>Shows a modifier editor and returns the edited modifier, or null when closed without OK.</summary>
        public static IModifier EditModifier(IModifier modifier, bool lockedMode, Window owner)
        {
            var dialog = new Dialog<IModifier>();
            DialogLayout.Fill(dialog, "Modifier", modifier, $"{modifier?.GetType().Name} {modifier?.Identifier}", $"Locked: {lockedMode}");
            return dialog.ShowModal(owner);
        }
    }

    /// <summary>Identifiers of the constructions (or modifiers) used for interior surfaces.</summary>
    public class InteriorSet
    {
        /// <summary>Interior walls.</summary>
        public string Wall { get; set; }

        /// <summary>Interior floors.</summary>
        public string Floor { get; set; }

        /// <summary>Interior ceilings.</summary>
        public string Ceiling { get; set; }

        /// <summary>Interior windows.</summary>
        public string Window { get; set; }

        /// <summary>Interior doors.</summary>
        public string Door { get; set; }

        /// <summary>Interior glass doors.</summary>
        public string GlassDoor { get; set; }

        /// <summary>A copy.</summary>
        public InteriorSet Duplicate() => (InteriorSet)MemberwiseClone();
    }

    /// <summary>The minimal layout of every dialog: a title, lines describing its data, OK (closes with the data) and Cancel.</summary>
    internal static class DialogLayout
    {
        /// <summary>Text lines for a list: its count and the identifiers (or text) of the first items.</summary>
        public static string Describe(IEnumerable items)
        {
            var list = items?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();
            var names = list.Take(10).Select(i => (i as IIDdBase)?.Identifier ?? i?.ToString());
            return $"{list.Count} item(s): {string.Join(", ", names)}{(list.Count > 10 ? ", ..." : "")}";
        }

        /// <summary>Lays out a dialog with a result type.</summary>
        public static void Fill<T>(Dialog<T> dialog, string title, T data, params string[] lines)
        {
            var ok = new Button { Text = "OK" };
            ok.Click += (s, e) => dialog.Close(data);
            Fill(dialog, title, ok, lines);
        }

        /// <summary>Lays out a dialog with the given OK button.</summary>
        public static void Fill(Dialog dialog, string title, Button ok, params string[] lines)
        {
            dialog.Title = string.IsNullOrEmpty(Config.PluginName) ? title : $"{title} - {Config.PluginName}";
            dialog.Icon = Config.HoneybeeIcon;
            dialog.Padding = new Padding(5);
            var cancel = new Button { Text = "Cancel" };
            cancel.Click += (s, e) => dialog.Close();
            dialog.DefaultButton = ok;
            dialog.AbortButton = cancel;
            var layout = new DynamicLayout { DefaultSpacing = new Size(5, 5) };
            foreach (var line in lines)
                layout.AddRow(new Label { Text = line });
            layout.AddSeparateRow(null, ok, cancel);
            dialog.Content = layout;
        }
    }
}

namespace Honeybee.UI.Dialogs
{
    /// <summary>Keeps the namespace, which the project imports but takes nothing from.</summary>
    internal static class NamespaceAnchor
    {
    }
}
