using Core.Runner;
using Eto.Forms;
using Pollination.Key;
using PollinationSDK;
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zaldetec.UI;
using Zaldetec.UI.ViewModel;

namespace Zaldetec.Tests
{
    /// <summary>
    /// The UI part's dialogs with their view models on the headless Eto platform: download, upload, licence, settings.
    /// </summary>
    public class UITests
    {
        /// <summary>
        /// Six groups of six characters. The lowercased form is used below, and it still passes the
        /// format check.
        /// </summary>
        const string ValidKey = "ABCDEF-123456-ABCDEF-123456-ABCDEF-123456";

        /// <summary>What the test's user does in the key dialog once it shows; null leaves it unanswered.</summary>
        static Action<Dialog_EnterLicenseKey> _keyDialogUser;

        static UITests()
        {
            Eto.StandIn.HeadlessPlatform.EnsureInitialized();
            // The hook is attached to every key dialog and calls whatever _keyDialogUser holds
            // when the dialog shows. The field is static, so a test has to clear it afterwards.
            Eto.Style.Add<Dialog_EnterLicenseKey>(null, d => d.Shown += (s, e) => _keyDialogUser?.Invoke(d));
        }

        /// <summary>Runs the action with a user counted as signed in (no one can sign in here).</summary>
        static void AsSignedInUser(Action action)
        {
            // CurrentUser is static. The finally restores null so that later tests see nobody
            // signed in.
            Helper.CurrentUser = new UserPrivate { Id = "u1", Username = "tester", Name = "Tester" };
            try
            {
                action();
            }
            finally
            {
                Helper.CurrentUser = null;
            }
        }

        /// <summary>The key dialog's user types the key and presses Activate.</summary>
        static void EnterKey(string key)
        {
            _keyDialogUser = d =>
            {
                // The dialog must have exactly one masked box and one Activate button, or Single
                // throws.
                d.Children.OfType<MaskedTextBox>().Single().Text = key;
                d.Children.OfType<Button>().Single(b => b.Text == "Activate").PerformClick();
            };
        }

        [Fact]
        public void DownloadReportsThatNobodyCanSignIn()
        {
            var dialog = new Dialog_Download();
            var vm = DownloadViewModel.Instance;

            var told = CoreTests.Told(() => vm.StartDownloadCommand.Execute(null));

            Assert.Contains("Failed to sign in", told);
            Assert.Contains("cannot be reached", told);
            Assert.Equal("Please sign in", vm.CurrentUserName);
            // Nothing is picked in the headless dialog, so ShowModal returns null or empty.
            Assert.True(string.IsNullOrEmpty(dialog.ShowModal()));
        }

        [Fact]
        public void DownloadWithoutASelectedFileIsRefused()
        {
            AsSignedInUser(() =>
            {
                new Dialog_Download();
                var vm = DownloadViewModel.Instance;

                var told = CoreTests.Told(() => vm.StartDownloadCommand.Execute(null));

                Assert.Contains("Please select a file to download first", told);
                // The refusal comes before any status is set.
                Assert.Null(vm.StatusText);
            });
        }

        [Fact]
        public void ProjectPickerReportsNoServiceAndKeepsTheProject()
        {
            AsSignedInUser(() =>
            {
                new Dialog_Download();
                var vm = DownloadViewModel.Instance;

                var told = CoreTests.Told(() => vm.GetProjectCommand.Execute(null));

                Assert.Contains("Failed to get the list from the server!", told);
                Assert.Equal("tester/demo", vm.SelectedProjectName);
            });
        }

        [Fact]
        public void UploadReportsThatNobodyCanSignIn()
        {
            var file = Path.GetTempFileName();
            new Dialog_Upload(file);
            var vm = UploadViewModel.Instance;

            var told = CoreTests.Told(() => vm.StartUploadCommand.Execute(null));
            // The temporary file is deleted before the asserts, so a failing assert does not leave
            // it behind.
            File.Delete(file);

            Assert.Contains("Failed to sign in", told);
            Assert.False(vm.ShowStatus);
        }

        [Fact]
        public void UploadOfASignedInUserReportsNoService()
        {
            var file = Path.GetTempFileName();
            AsSignedInUser(() =>
            {
                new Dialog_Upload(file);
                var vm = UploadViewModel.Instance;

                var told = CoreTests.Told(() => vm.StartUploadCommand.Execute(null));
                File.Delete(file);

                Assert.Contains("cannot be reached", told);
                Assert.False(vm.ShowLink);
                Assert.NotEqual("Finished: [100%]", vm.StatusText);
            });
        }

        [Fact]
        public void LicenceActivationIsRefusedWithItsMessage()
        {
            AsSignedInUser(() =>
            {
                new Dialog_LicenseManager("rhino_plugin");
                var vm = LicenseViewModel.Instance;
                EnterKey(ValidKey.ToLower());

                var told = CoreTests.Told(() => vm.EnterKeyCommand.Execute(null));
                // Cleared so that later key dialogs show unanswered.
                _keyDialogUser = null;

                Assert.Contains("Failed to activate with your license key!", told);
                // The well-formed key passes the format check, so the refusal comes from the
                // unreachable server.
                Assert.Contains("licence server cannot be reached", told);
                Assert.Equal("Your license is expired", vm.LicenseState);
                Assert.Equal(Key.RefusalMessage, vm.LicenseInfo);
            });
        }

        [Fact]
        public void EmptyLicenceKeyIsRefusedByTheFormatCheck()
        {
            AsSignedInUser(() =>
            {
                new Dialog_LicenseManager("rhino_plugin");
                var vm = LicenseViewModel.Instance;
                // An empty key is stopped by the format check, so activation is never attempted.
                EnterKey("");

                var told = CoreTests.Told(() => vm.EnterKeyCommand.Execute(null));
                _keyDialogUser = null;

                Assert.Contains("doesn't match the following format", told);
                Assert.DoesNotContain("Failed to activate", told);
            });
        }

        [Fact]
        public void SettingsKeepTheFolders()
        {
            var setting = new RunSetting { RunFolder = "/runs", LBTFolder = "/tools" };
            var vm = new RunnerViewModel(setting);
            var dialog = new Dialog_Settings(vm);
            dialog.ShowModal();
            var boxes = dialog.Children.OfType<TextBox>().ToList();
            // The first box holds the run folder and the second the tools folder.
            Assert.Equal(new[] { "/runs", "/tools" }, boxes.Select(b => b.Text));

            // The folder dialog closes unanswered here, so the folder stays.
            vm.GetProjectFolderCommand.Execute(null);
            // Setting the view model writes through to the RunSetting and to the second box.
            vm.LBTFolder = "/other";

            Assert.Equal("/runs", setting.RunFolder);
            Assert.Equal("/other", setting.LBTFolder);
            Assert.Equal("/other", boxes[1].Text);
        }
    }
}
