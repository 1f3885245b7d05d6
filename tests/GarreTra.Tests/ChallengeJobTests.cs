using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarreTra.Tests
{
    public class ChallengeJobTests : DeviceTest
    {
        [Fact]
        public void Probe()
        {
            AppDomain.CurrentDomain.FirstChanceException += (s, e) =>
            {
                if (e.Exception is NullReferenceException) System.IO.File.AppendAllText("/tmp/chal-probe/log.txt", e.Exception.ToString() + "\n" + Environment.StackTrace + "\n\n");
            };
            System.IO.File.Copy("/tmp/chal-keep.mp4", "/tmp/chal-clip2.mp4", true);
            try {
            LogIn();
            Do("tap Add video", "stage /tmp/chal-clip2.mp4", "tap Select video");
            AssertScreen("VideoEdit");
            Do("wait 1", "drag > 148", "tap Submit Video");
            AssertScreen("UploadVideo");
            Do("wait 3");
            AndroidDevice.Phone.OnMain(() => { var vm = (GarreTra.Mobile.ViewModels.VideoManagement.UploadVideoViewModel)Xamarin.Forms.Platform.Android.Platform.ShownPage.BindingContext; System.IO.File.AppendAllText("/tmp/chal-probe/log.txt", $"STATE {vm.PostEnabled} {vm.VideoUploadProgress} {vm.VideoThumbnail}\n"); });
            } finally {
            AndroidDevice.Phone.OnMain(() => { var vm = Xamarin.Forms.Platform.Android.Platform.ShownPage.BindingContext as GarreTra.Mobile.ViewModels.VideoManagement.VideoEditViewModel; if (vm != null) System.IO.File.AppendAllText("/tmp/chal-probe/log.txt", $"EDIT {vm.Start} {vm.End} {vm.Path}\n"); });
            System.IO.File.AppendAllLines("/tmp/chal-probe/log.txt", Phone.Log);
            }
        }
    }
}
