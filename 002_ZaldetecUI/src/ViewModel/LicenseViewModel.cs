/*
 * Backs a license panel for one product. It shows whether the signed-in user holds a valid license
 * and lets them enter a key by hand, take a key from a license pool, deactivate, open the license
 * web page, or sign in and out. The key and pool actions end with UpdateLicenseData unless they
 * return early. UpdateLicenseData asks Key.CheckIfLicensed for the state and refreshes
 * LicenseState, StatusColor and LicenseInfo. RetreveLicense combines GetPools and
 * GetValidLicenseKey: it lists the pools for _product and lets the user choose when there are
 * several. It then deactivates the current license and activates the key read from the chosen
 * pool.
 */
using Eto.Drawing;
using Eto.Forms;
using PollinationSDK;
using Pollination.Key;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace Zaldetec.UI.ViewModel
{
    public class LicenseViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently created instance.
        /// </summary>
        public static LicenseViewModel Instance;

        readonly Control _control;
        /// <summary>
        /// Compared with each pool's Product in GetPools; only pools for this exact value are
        /// offered.
        /// </summary>
        readonly string _product;

        public string CurrentUserName
        {
            get
            {
                // Unlike the download form's greeting, reading this has no effect on other
                // properties.
                if (Helper.CurrentUser == null)
                    return "Please sign in";

                _currentUserName = Helper.CurrentUser.Username;
                var name = $"Hi {_currentUserName}! :)";
                return name;
            }
            private set
            {
                // Follows the incoming value before the placeholder substitution. Null or empty,
                // as on logout, disables key entry; any name enables it.
                EnableEnteringKey = !string.IsNullOrEmpty(value);
                if (string.IsNullOrEmpty(value))
                {
                    value = "Please sign in";
                }

                if (_currentUserName == value) return;
                Set(() => _currentUserName = value);
            }
        }

        string _currentUserName = "Please sign in";

        public string LicenseInfo
        {
            get
            {
                return _licenseInfo;
            }
            set
            {
                // Empty text is ignored, so LicenseInfo keeps its previous text when the check
                // returns no message.
                if (_licenseInfo == value || string.IsNullOrEmpty(value)) return;
                Set(() => _licenseInfo = value);
            }
        }
        string _licenseInfo = "Please sign in";

        public string LicenseState
        {
            get
            {
                return _statusText;
            }
            set
            {
                if (_statusText == value) return;
                Set(() => _statusText = value);
            }
        }

        string _statusText;

        public Color StatusColor
        {
            get
            {
                return _statusColor;
            }
            set
            {
                if (_statusColor == value) return;
                Set(() => _statusColor = value);
            }
        }

        Color _statusColor;

        public bool EnableEnteringKey
        {
            get
            {
                return _enableKey;
            }
            set
            {
                if (_enableKey == value) return;
                Set(() => _enableKey = value);
            }
        }

        bool _enableKey;

        /// <summary>
        /// A null or empty key from the dialog means the user cancelled and nothing is activated.
        /// The early returns leave the lambda before UpdateLicenseData runs. The display is
        /// therefore refreshed only after an activation attempt or an exception.
        /// </summary>
        public ICommand EnterKeyCommand => new RelayCommand(() =>
        {
            try
            {
                if (Helper.CurrentUser == null)
                {
                    MessageBox.Show(_control, "Please login first");
                    return;
                }

                var licenseForm = new Dialog_EnterLicenseKey();
                var licenseKey = licenseForm.ShowModal(_control);
                if (string.IsNullOrEmpty(licenseKey))
                    return;

                bool res;
                string errMsg;

                res = Key.ActivateLicense(licenseKey, Helper.CurrentUser.Id, Helper.CurrentUser.Username, out errMsg);

                if (!res)
                    MessageBox.Show(_control, $"Failed to activate with your license key!\n{errMsg}");
                else
                    MessageBox.Show(_control, "Input license is valid");
            }
            catch (Exception ex)
            {
                MessageBox.Show(_control, ex.Message);
            }

            UpdateLicenseData();
        });

        /// <summary>
        /// Passes true here, while RetreveLicense passes false before activating a pool key. The
        /// display is refreshed whether or not the call throws.
        /// </summary>
        public ICommand DeactivateCommand => new RelayCommand(() =>
        {
            try
            {
                Key.DeactivateLicense(true);
                MessageBox.Show(_control, "License is deactivated");
            }
            catch (Exception ex)
            {
                MessageBox.Show(_control, ex.Message);
            }

            UpdateLicenseData();
        });

        public ICommand ManageLinkCommand => new RelayCommand(() =>
        {
            try
            {
                var site = $"{LoginHelper.PollinationURL}/licenses";
                // UseShellExecute lets the operating system open the address with its default
                // handler. Without it, Process.Start would try to run the address as an
                // executable.
                var processInfo = new ProcessStartInfo(site)
                {
                    UseShellExecute = true
                };
                Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(_control, ex.Message);
            }
        });

        public ICommand SignInCommand => new RelayCommand(() =>
        {
            Login();
        });

        /// <summary>
        /// Binds the method group directly rather than through a lambda.
        /// </summary>
        public ICommand RetreveCommand => new RelayCommand(RetreveLicense);
        /// <summary>
        /// Sets key entry from the current sign-in state and refreshes the license display, so the
        /// view shows the state as soon as it is built.
        /// </summary>
        public LicenseViewModel(Control control, string product)
        {
            Instance = this;
            _control = control;
            _product = product;

            EnableEnteringKey = (Helper.CurrentUser != null);
            UpdateLicenseData();
        }
        /// <summary>
        /// Same toggle as in the other forms, but the callback prefers the display Name and falls
        /// back to Username. The getter still shows Username. What matters is that any non-empty
        /// value passed to the setter enables key entry.
        /// </summary>
        public void Login()
        {
            if (Helper.CurrentUser == null)
            {
                Action acc = () =>
                {
                    var name = Helper.CurrentUser.Name ?? Helper.CurrentUser.Username;
                    CurrentUserName = name;
                };

                LoginHelper.CheckIfLoggedIn(acc);

                return;
            }
            else
            {
                var res = MessageBox.Show($"Do you want to logout {Helper.CurrentUser.Name}",
                  "Pollination", MessageBoxButtons.YesNo, MessageBoxType.Question,
                  MessageBoxDefaultButton.Default);

                if (res == DialogResult.No) return;

                Helper.CurrentUser = null;
                CurrentUserName = null;
            }
        }
        /// <summary>
        /// The finally block always rewrites the display, even when the check throws. In that case
        /// isLicensed stays false and the text reads 'expired'. msg is filled by reference. If it
        /// contains 'Trial', the wording changes; for example, a valid trial reads 'Your trial
        /// license is valid!'. The first color is used when licensed, the second otherwise.
        /// </summary>
        private void UpdateLicenseData()
        {
            bool isLicensed = false;
            string msg = string.Empty;
            try
            {
                // check license
                isLicensed = Key.CheckIfLicensed(ref msg, true);
            }
            catch (Exception ex0)
            {
                MessageBox.Show(_control, ex0.Message);
            }
            finally
            {
                var message = isLicensed ? "Your license is valid!" : "Your license is expired";

                message = msg.Contains("Trial") ? message.Replace("Your license", "Your trial license") : message;

                LicenseState = message;
                StatusColor = isLicensed ?
                  Color.FromArgb(0, 145, 0, 255) :
                  Color.FromArgb(145, 0, 0, 255);

                LicenseInfo = msg;
            }
        }

        /// <summary>
        /// With exactly one pool it is used without asking. With two or more, a dialog lets the
        /// user choose, and a null choice returns. With none, selectedPool stays null and a message
        /// is shown. Errors from the pool or key lookup reach the catch below.
        /// </summary>
        private void RetreveLicense()
        {
            try
            {
                if (Helper.CurrentUser == null)
                {
                    MessageBox.Show(_control, "Please login first");
                    return;
                }

                // select the first available pool as default
                var availablePools = GetPools(_product);
                var selectedPool = availablePools.FirstOrDefault();

                // if user has access to multiple pools
                // show the select a pool dialog
                if (availablePools.Count > 1)
                {
                    var pool = new Dialog_SelectLicensePool(availablePools);
                    var selected = pool.ShowModal(_control);

                    if (selected == null) return;

                    selectedPool = selected;
                }

                if (selectedPool == null)
                {
                    MessageBox.Show(_control, $"No valid license pool was found!");
                    return;
                }

                // deactivate existing license and remove file
                Key.DeactivateLicense(false);

                // get a valid license key info
                string licensekey = GetValidLicenseKey(selectedPool);


                string errMsg;

                // Unlike the manual path in EnterKeyCommand, the pool owner's name is passed with
                // the key. Activation runs after the earlier deactivation, so if it fails or the
                // key lookup throws, no license is active until another key is activated.
                var result = Key.ActivateLicense(licensekey, Helper.CurrentUser.Id, Helper.CurrentUser.Username, selectedPool.Owner.Name, out errMsg);

                if (!result)
                    MessageBox.Show(_control, $"Failed to activate with your license key!\n{errMsg}");
                else
                    MessageBox.Show(_control, $"A valid license is retrieved from {selectedPool.Owner.Name}'s pool");

            }
            catch (Exception ex)
            {
                MessageBox.Show(_control, ex.Message);
            }

            UpdateLicenseData();
        }

        /// <summary>
        /// Keeps only the available pools whose Product equals the given value, so the list may be
        /// empty. Failures are logged and rethrown for the caller's message box.
        /// </summary>
        static List<LicensePoolPublic> GetPools(string product)
        {
            try
            {
                var licensesApi = new PollinationSDK.Api.LicensesApi();

                var relevantPools = licensesApi.GetAvailablePools(null)
                    .Resources.Where(e => e.Product == product).ToList();

                return relevantPools;
            }
            catch (Exception ex)
            {
                Helper.Logger?.Error(ex, "Failed to get license pools!");
                throw ex;
            }
        }

        /// <summary>
        /// Returns the pool license's key only if it is neither revoked nor suspended and still has
        /// a free activation. For example, 5 total against 5 allowed is rejected, while 4 against 5
        /// passes. Each rejection throws ArgumentException with the pool's LicenseId; it is logged
        /// here and rethrown.
        /// </summary>
        static string GetValidLicenseKey(LicensePoolPublic pool)
        {
            try
            {
                if (pool == null)
                    throw new ArgumentException("Failed to find any available license pool");


                var licensesApi = new PollinationSDK.Api.LicensesApi();

                var poolKey = pool.Id; ;
                Helper.Logger.Information($"GetValidLicenseKey: Pool ID: {poolKey}");
                var license = licensesApi.GetPoolLicense(poolKey);

                if (license.Revoked)
                    throw new ArgumentException($"License is revoked. \nLicense ID: {pool.LicenseId}");

                if (license.Suspended)
                    throw new ArgumentException($"License is suspended. \nLicense ID: {pool.LicenseId}");

                if (license.TotalActivations >= license.AllowedActivations)
                    throw new ArgumentException($"License has reached the max allowed activations. " +
                        $"\nLicense ID: {pool.LicenseId}");

                return license.Key;
            }
            catch (Exception ex)
            {
                Helper.Logger?.Error(ex, "Failed to get a valid license key!");
                throw ex;
            }
        }
    }
}
