using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

namespace Zaldetec.UI
{
    /// <summary>
    /// Base of the dialogs that pick one item from a list fetched from the cloud service; the
    /// result stays null when closed without a choice.
    /// </summary>
    public abstract class CloudListDialog<TItem, TResult> : Dialog<TResult> where TItem : class
    {
        readonly GridView _grid = new GridView { Height = 250 };

        protected CloudListDialog(string title, string header, Func<TItem, string> itemText)
        {
            Title = Utility.CheckDialogTitle(title);
            WindowStyle = Eto.Forms.WindowStyle.Default;
            Width = 450;

            _grid.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Delegate(itemText) },
                HeaderText = header,
                AutoSize = true
            });
            // Double-clicking a row picks it, the same as pressing Select.
            _grid.CellDoubleClick += (s, e) => Pick(e.Item as TItem);

            var selectBtn = new Button { Text = "Select" };
            selectBtn.Click += (s, e) => Pick(_grid.SelectedItem as TItem);

            AbortButton = new Button { Text = "Close" };
            AbortButton.Click += (s, e) => Close();

            var layout = new DynamicLayout();
            layout.DefaultSpacing = new Size(5, 5);
            layout.DefaultPadding = new Padding(5);
            layout.AddRow(_grid);
            layout.AddSeparateRow(null, selectBtn, AbortButton, null);
            Content = layout;
        }

        /// <summary>
        /// Fills the list; when the service fails the error is shown and the list is empty.
        /// </summary>
        protected void Load(Func<IEnumerable<TItem>> fetch)
        {
            try
            {
                _grid.DataStore = fetch().ToList();
            }
            catch (Exception ex)
            {
                _grid.DataStore = new List<TItem>();
                MessageBox.Show(this, $"Failed to get the list from the server!\n{ex.Message}", MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Acts on the chosen item, usually by closing with it as the result.
        /// </summary>
        protected abstract void OnPicked(TItem item);

        void Pick(TItem item)
        {
            if (item == null)
                MessageBox.Show(this, "Nothing is selected", MessageBoxType.Error);
            else
                OnPicked(item);
        }
    }
}
