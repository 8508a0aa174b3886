using System;
using System.Linq.Expressions;
using Eto.Forms;

namespace Zaldetec.UI
{
    /// <summary>
    /// Fluent binding: declared in Zaldetec.UI so calls from this namespace find it before Eto's
    /// Bind, which returns the binding instead of the control.
    /// </summary>
    internal static class BindingExtension
    {
        /// <summary>
        /// Binds a control property two-way to a view model property and returns the control.
        /// </summary>
        public static T Bind<T, TVM, TV>(this T control, Expression<Func<T, TV>> controlProperty,
            TVM viewModel, Expression<Func<TVM, TV>> viewModelProperty) where T : Control
        {
            BindableExtensions.Bind(control, controlProperty, viewModel, viewModelProperty);
            return control;
        }
    }
}
