// Stand-in for RhinoCommon (the CAD host's API): dockable panels, view models and mouse callbacks. Panels are
// recorded and created on request; no window is shown. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using Rhino.Display;
using Rhino.PlugIns;

namespace Rhino.UI
{
    /// <summary>Dockable panels of plug-ins.</summary>
    public static class Panels
    {
        private static readonly Dictionary<Type, string> s_registered = new Dictionary<Type, string>();
        private static readonly Dictionary<Type, object> s_open = new Dictionary<Type, object>();

        /// <summary>Host side: the registered panel types with their captions.</summary>
        public static IReadOnlyDictionary<Type, string> Registered => s_registered;

        /// <summary>Records a panel type of a plug-in.</summary>
        public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, Icon icon) => s_registered[panelType] = caption;

        /// <summary>True when the panel was opened (by the host).</summary>
        public static bool IsPanelVisible(Type panelType, bool isSelectedTab) => s_open.ContainsKey(panelType);

        /// <summary>
        /// Host side: creates a registered panel for the active document (its constructor taking the document serial
        /// number, else its parameterless one), shows it in a dock window, which loads it, and marks it visible; an Eto
        /// platform must be initialised.
        /// </summary>
        public static object OpenPanel(Type panelType)
        {
            if (!s_open.TryGetValue(panelType, out var panel))
            {
                var serial = RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0;
                panel = panelType.GetConstructor(new[] { typeof(uint) }) != null
                    ? Activator.CreateInstance(panelType, serial) : Activator.CreateInstance(panelType);
                s_open[panelType] = panel;
                new Eto.Forms.Form { Content = panel as Eto.Forms.Control }.Show();
            }
            return panel;
        }
    }

    /// <summary>Base of view models: raises PropertyChanged.</summary>
    public class ViewModel : INotifyPropertyChanged
    {
        /// <summary>Raised when a property changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets a field and raises PropertyChanged when the value changes; returns true then.</summary>
        protected bool SetProperty<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>Raises PropertyChanged.</summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>Event data of a mouse event in a view.</summary>
    public class MouseCallbackEventArgs : EventArgs
    {
        internal MouseCallbackEventArgs(RhinoView view, Point viewportPoint)
        {
            View = view;
            ViewportPoint = viewportPoint;
        }

        /// <summary>The view.</summary>
        public RhinoView View { get; }

        /// <summary>The mouse position in the viewport.</summary>
        public Point ViewportPoint { get; }
    }

    /// <summary>Receives the mouse events of the views while enabled (no mouse here).</summary>
    public class MouseCallback
    {
        /// <summary>True when the callback receives events.</summary>
        public bool Enabled { get; set; }

        /// <summary>Called after a mouse button went down.</summary>
        protected virtual void OnEndMouseDown(MouseCallbackEventArgs e)
        {
        }

        /// <summary>Called after the mouse moved.</summary>
        protected virtual void OnEndMouseMove(MouseCallbackEventArgs e)
        {
        }

        /// <summary>Called on a double click.</summary>
        protected virtual void OnMouseDoubleClick(MouseCallbackEventArgs e)
        {
        }
    }
}
