/*
 * Drives SettingViewModel as the host would, without showing a window. Each test saves a setting
 * with a chosen source type and the mount point "OLD", then builds the dialog from a container
 * holding a window manager and a UAVAdmin. Closing the screen through IScreen is expected to save
 * the page values. The CORS page is checked both fetching mount points from a caster and keeping
 * its list when no caster answers.
 */
using HostShare.UAV;
using Stylet;
using StyletIoC;
using Xunit;

namespace RTKBase.Tests
{
    public class SettingDialogTests
    {
        /// <summary>
        /// The dialog's view model as RTKBaseViewModel.DoCmdSetting gets it, from a container set up as the host's.
        /// </summary>
        static SettingViewModel OpenDialog(RTKBaseSourceType sourceType)
        {
            var saved = new RTKBaseSetting();
            saved.SourceType = sourceType;
            saved.CorsMountpint = "OLD";
            saved.Save();
            var container = new Container();
            container.Register<IWindowManager>(new WindowManager());
            container.Register(new UAVAdmin());
            // The container builds SettingViewModel through its constructor with the most
            // parameters, resolving each parameter from the registrations.
            return container.Get<SettingViewModel>();
        }

        [Fact]
        public void DialogOpensOnTheSavedSourceAndSavesTheChosenOne()
        {
            var dialog = OpenDialog(RTKBaseSourceType.COM);
            // The dialog must open on the label for the saved COM source, with the serial page
            // active.
            Assert.Equal("基站串口", dialog.SelectedSourceType);
            Assert.Same(dialog.SerialSourceVM, dialog.ActiveItem);

            dialog.SelectedSourceType = "CORS站";
            // Setting the property is followed by an explicit call to the change command.
            dialog.DoCmdSourceTypeChanged();
            dialog.CorsSourceVM.StrServerAddr = "127.0.0.1";
            dialog.CorsSourceVM.ServerPort = 2102;
            dialog.CorsSourceVM.StrUserName = "user2";
            ((IScreen)dialog).Close();

            var loaded = new RTKBaseSetting();
            Assert.Equal(RTKBaseSourceType.CORS, loaded.SourceType);
            Assert.Equal("127.0.0.1", loaded.CorsServerAddr);
            // The page holds the port as an int, but the setting stores it as text, so 2102
            // becomes "2102".
            Assert.Equal("2102", loaded.CorsServerPort);
            Assert.Equal("user2", loaded.CorsUser);
        }

        [Fact]
        public void CorsPageTakesMountPointsFromTheCaster()
        {
            using var caster = new Str2StrCaster();
            var page = OpenDialog(RTKBaseSourceType.CORS).CorsSourceVM;
            page.StrServerAddr = "127.0.0.1";
            page.ServerPort = caster.Port;
            page.StrUserName = Str2StrCaster.User;
            page.StrPassword = Str2StrCaster.Password;
            page.DoCmdGetMountPoints();
            // The caster offers one mount point, which becomes both the list and the selection.
            Assert.Equal(new[] { Str2StrCaster.MountPoint }, page.MountPoints);
            Assert.Equal(Str2StrCaster.MountPoint, page.SelectedMountPoint);

            var setting = new RTKBaseSetting();
            page.Update(setting);
            Assert.Equal(Str2StrCaster.MountPoint, setting.CorsMountpint);
        }

        [Fact]
        public void CorsPageKeepsItsMountPointsWhenNoCasterAnswers()
        {
            var page = OpenDialog(RTKBaseSourceType.CORS).CorsSourceVM;
            page.StrServerAddr = "127.0.0.1";
            // FreePort returns a port that was just released, so nothing is listening on it.
            page.ServerPort = Str2StrCaster.FreePort();
            page.DoCmdGetMountPoints();
            // With no answer, the list and the selection are expected to stay as they were, the
            // selection being the saved "OLD".
            Assert.Equal(new[] { "RTCM32_GGB" }, page.MountPoints);
            Assert.Equal("OLD", page.SelectedMountPoint);
        }
    }
}
