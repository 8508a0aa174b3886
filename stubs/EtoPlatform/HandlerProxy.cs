// Stand-in for an Eto platform (the window system Eto draws with): the recording handler, a RealProxy over
// an Eto handler interface. Plain replacement, see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.StandIn
{
    /// <summary>Handler for any Eto handler interface: keeps property values, answers calls with defaults, draws nothing.</summary>
    internal sealed class HandlerProxy : RealProxy
    {
        readonly Type _type;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        bool _closed;

        HandlerProxy(Type type) : base(type)
        {
            _type = type;
        }

        /// <summary>A new handler implementing <paramref name="type"/>.</summary>
        internal static object Create(Type type) => new HandlerProxy(type).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            var args = call.Args;
            try
            {
                var result = Answer(method, args);
                var parameters = method.GetParameters();
                for (var i = 0; i < args.Length; i++)
                {
                    var type = parameters[i].ParameterType;
                    if (type.IsByRef && args[i] == null && type.GetElementType().IsValueType)
                    {
                        args[i] = Activator.CreateInstance(type.GetElementType());
                    }
                }
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException ex)
            {
                return new ReturnMessage(ex.InnerException, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }

        object Answer(MethodInfo method, object[] args)
        {
            var name = method.Name;
            var widget = _values.TryGetValue("Widget", out var w) ? w as Widget : null;
            if (method.DeclaringType == typeof(object))
            {
                switch (name)
                {
                    case "Equals": return ReferenceEquals(args[0], GetTransparentProxy());
                    case "GetHashCode": return RuntimeHelpers.GetHashCode(this);
                    case "GetType": return _type;
                    default: return $"Headless {_type.FullName}";
                }
            }
            if (name == "get_VisualControls" && widget is Eto.Forms.Container container)
            {
                // What is seen of a container is its own controls, so loading reaches them.
                return container.Controls;
            }
            if (name == "get_SelectedItems" && _values.TryGetValue("DataStore", out var store) && store is IEnumerable items)
            {
                // A grid's selected items are its data at the selected rows.
                var list = items.Cast<object>().ToList();
                var rows = _values.TryGetValue("SelectedRows", out var r) && r is IEnumerable<int> ints ? ints : new int[0];
                return rows.Where(i => i >= 0 && i < list.Count).Select(i => list[i]).ToList();
            }
            if (method.IsSpecialName && name.StartsWith("get_") && args.Length == 0)
            {
                var key = name.Substring(4);
                if (!_values.TryGetValue(key, out var value) || (value == null && method.ReturnType.IsValueType))
                {
                    // Containers pass loading on to their children, as the real platforms do.
                    value = key == "Enabled" || key == "Visible" || key == "RecurseToChildren" ? true : DefaultOf(method.ReturnType);
                    if (value != null && !method.ReturnType.IsValueType)
                    {
                        _values[key] = value;
                    }
                }
                return value;
            }
            if (method.IsSpecialName && name.StartsWith("set_") && args.Length == 1)
            {
                // A changed value raises the widget's matching change event (TextChanged ...), as a platform does.
                var key = name.Substring(4);
                _values.TryGetValue(key, out var old);
                _values[key] = args[0];
                if (!Equals(old, args[0]))
                {
                    Raise(widget, $"On{key}Changed");
                }
                return null;
            }
            if (method.IsSpecialName && (name.StartsWith("add_") || name.StartsWith("remove_")))
            {
                return null;
            }
            switch (name)
            {
                case "Create":
                    Remember(method, args);
                    break;
                // Both calls run the action at once on the calling thread, unlike a real Eto
                // platform, where Invoke runs it on the UI thread and AsyncInvoke queues it there
                // and returns before it runs.
                case "Invoke":
                case "AsyncInvoke":
                    (args.FirstOrDefault() as Action)?.Invoke();
                    break;
                // In this stub, ShowModal returns at once after loading, showing and closing the
                // window, unlike a real Eto platform, where the call waits until the user closes
                // the window.
                case "ShowModal":
                case "ShowModalAsync":
                    ShowModal(widget);
                    break;
                case "Show":
                    Raise(widget, "OnPreLoad", "OnLoad", "OnLoadComplete", "OnShown");
                    break;
                case "Close":
                    Close(widget);
                    break;
                // A message box prints its text and answers with its default button, and any other
                // dialog answers Cancel, where a real platform shows the dialog and returns what
                // the user chose.
                case "ShowDialog" when method.ReturnType == typeof(DialogResult):
                    return _type == typeof(MessageBox.IHandler) ? ShowMessage() : DialogResult.Cancel;
            }
            return DefaultOf(method.ReturnType);
        }

        /// <summary>Keeps the arguments of a Create call as the values of the properties of the same name.</summary>
        void Remember(MethodInfo method, object[] args)
        {
            var parameters = method.GetParameters();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == null)
                {
                    continue;
                }
                var key = char.ToUpperInvariant(parameters[i].Name[0]) + parameters[i].Name.Substring(1);
                _values[key] = args[i];
                if (key.EndsWith("Name"))
                {
                    _values["Name"] = args[i];
                }
            }
            if (_values.TryGetValue("Width", out var width) && _values.TryGetValue("Height", out var height))
            {
                _values["Size"] = new Size((int)width, (int)height);
            }
        }

        /// <summary>Shows a modal window: it loads, is shown, and is closed at once as if the user closed it.</summary>
        void ShowModal(Widget widget)
        {
            _closed = false;
            Raise(widget, "OnPreLoad", "OnLoad", "OnLoadComplete", "OnShown");
            Close(widget);
        }

        void Close(Widget widget)
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            var closing = widget?.GetType().GetMethod("OnClosing", BindingFlags.Instance | BindingFlags.NonPublic,
                null, new[] { typeof(CancelEventArgs) }, null);
            // The CancelEventArgs given to OnClosing is not read afterwards, so a Closing handler
            // that sets Cancel still gets the window closed, unlike Eto, where a cancelled Closing
            // keeps the window open.
            closing?.Invoke(widget, new object[] { new CancelEventArgs() });
            // Eto's Window.OnClosed unloads the window itself.
            Raise(widget, "OnClosed");
        }

        /// <summary>Writes the message to the console and answers with the default button (OK, else No or Cancel).</summary>
        DialogResult ShowMessage()
        {
            var caption = _values.TryGetValue("Caption", out var c) ? c as string : null;
            var text = _values.TryGetValue("Text", out var t) ? t as string : null;
            Console.WriteLine(string.IsNullOrEmpty(caption) ? text : $"[{caption}] {text}");
            var buttons = _values.TryGetValue("Buttons", out var b) ? (MessageBoxButtons)b : MessageBoxButtons.OK;
            var choice = _values.TryGetValue("DefaultButton", out var d) ? (MessageBoxDefaultButton)d : MessageBoxDefaultButton.Default;
            if (buttons == MessageBoxButtons.OK)
            {
                return DialogResult.Ok;
            }
            switch (choice)
            {
                case MessageBoxDefaultButton.Yes:
                    return buttons == MessageBoxButtons.OKCancel ? DialogResult.Ok : DialogResult.Yes;
                case MessageBoxDefaultButton.No:
                    return buttons == MessageBoxButtons.OKCancel ? DialogResult.Cancel : DialogResult.No;
                default:
                    return buttons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.Cancel;
            }
        }

        /// <summary>Calls the widget's protected event raisers (OnLoad, OnShown ...) in order.</summary>
        static void Raise(Widget widget, params string[] raisers)
        {
            foreach (var raiser in raisers)
            {
                var method = widget?.GetType().GetMethod(raiser, BindingFlags.Instance | BindingFlags.NonPublic,
                    null, new[] { typeof(EventArgs) }, null);
                method?.Invoke(widget, new object[] { EventArgs.Empty });
            }
        }

        /// <summary>Answer for a value never set: empty text, empty collections, a font, else the type's default.</summary>
        static object DefaultOf(Type type)
        {
            if (type == typeof(void))
            {
                return null;
            }
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var value = DefaultOf(type.GetGenericArguments()[0]);
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, new[] { value });
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsInterface && type.IsGenericType && type.GetGenericArguments().Length == 1)
            {
                var list = typeof(List<>).MakeGenericType(type.GetGenericArguments());
                return type.IsAssignableFrom(list) ? Activator.CreateInstance(list) : null;
            }
            if (type == typeof(IEnumerable) || type == typeof(IList) || type == typeof(ICollection))
            {
                return new ArrayList();
            }
            if (type == typeof(Font))
            {
                return new Font(SystemFont.Default);
            }
            if (type == typeof(FontFamily))
            {
                return new FontFamily("Sans");
            }
            if (type == typeof(Screen))
            {
                return new Screen();
            }
            return null;
        }
    }
}
