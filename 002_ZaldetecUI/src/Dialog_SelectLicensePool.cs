/*
 * Lets the user pick one license pool from a list and returns it as the dialog's result. The
 * constructor builds the grid, fills it through SetupGridViewData, and adds Select and Close
 * buttons. A pool is returned either by selecting a row and pressing Select or by double-clicking
 * a row, while Close returns no pool.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using PollinationSDK;

namespace Zaldetec.UI
{
    internal class Dialog_SelectLicensePool : Dialog<LicensePoolPublic>
    {
        #region Eto controls as private fields
        /// <summary>
        /// Kept as a field so SetupGridViewData fills the same grid the constructor places in the
        /// layout.
        /// </summary>
        private GridView _grid;
        #endregion

        #region Constructors
        internal Dialog_SelectLicensePool(List<LicensePoolPublic> pools)
        {
            Title = "Select a license pool";
            WindowStyle = Eto.Forms.WindowStyle.Default;
            Width = 450;

            var layout = new DynamicLayout();
            layout.DefaultSpacing = new Size(5, 5);
            layout.DefaultPadding = new Padding(5);

            _grid = new GridView { Height = 180 };
            var grid = _grid;

            // set grid data
            SetupGridViewData(pools);

            var acceptBtn = new Button {Text = "Select"};
            acceptBtn.Click += (sender, e) =>
            {
                // SelectedItem is null when no row is selected; the user is then told and the
                // dialog stays open.
                var pool = grid.SelectedItem as LicensePoolPublic;
                if(pool == null)
                {
                    MessageBox.Show(this, "Nothing is selected", MessageBoxType.Error);
                }
                else
                {
                    Close(pool);
                }
            };

            AbortButton = new Button {Text = "Close"};
            AbortButton.Click += (sender, e) => Close();

            layout.AddRow("Select a license pool to retrieve a license key");
            layout.AddRow(grid);
            layout.AddSeparateRow(null, acceptBtn, AbortButton, null);

            Content = layout;
        }

        /// <summary>
        /// Populate grid view with the license pools
        /// </summary>
        /// <param name="pools"></param>
        private void SetupGridViewData(List<LicensePoolPublic> pools)
        {
            var grid = _grid;

            // The list itself is the data store, so each row is one pool in the list's order.
            grid.DataStore = pools;

            // add column for owner name
            grid.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Delegate<LicensePoolPublic, string>(r => r.Owner.Name) },
                HeaderText = "Owner"
            });

            // add column for description
            grid.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Delegate<LicensePoolPublic, string>(r => r.Description) },
                HeaderText = "Description",
                AutoSize = true,
                Width = 200
            });

            // Double-clicking a row is a shortcut for selecting it and pressing Select.
            grid.CellDoubleClick += (s, e) =>
            {
                var r = e.Row;
                // -1 if mouse is not inside a row
                if (r == -1) return;

                // Unlike the Select button, a missing item here is reported as information rather
                // than an error.
                var pool = e.Item as LicensePoolPublic;
                if (pool == null)
                {
                    MessageBox.Show(this, "Nothing is selected", MessageBoxType.Information);
                }
                else
                {
                    Close(pool);
                }

            };
        }
        #endregion
    }
}
