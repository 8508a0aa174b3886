using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zaldetec.UI.ViewModel
{
    /// <summary>
    /// Base of the view models: property setters run their change through Set, which raises
    /// PropertyChanged so the bound controls follow.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs the setter, then reports the calling property as changed.
        /// </summary>
        protected void Set(Action setter, [CallerMemberName] string propertyName = null)
        {
            setter();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
