/*
 * Starts App as the plug-in would, on the fixture's UI thread and over a fresh unit table. Camera
 * 1 must play and show its name, and camera 2, whose status lacks Connect, must show the
 * disconnected error.
 */
using System.Collections.Generic;
using System.Windows;
using Xunit;
using static RenvoLin.Tests.Fixture;

namespace RenvoLin.Tests
{
    public class AppTests
    {
        private static (App, MediaPlayerCtrl) Start(string camera)
        {
            string site = Site();
            return OnUi(() =>
            {
                App app = new App();
                app.RaiseStartup(new Dictionary<string, string> { ["camera"] = camera, ["server"] = site });
                return (app, (MediaPlayerCtrl)app.RootVisual);
            });
        }

        [Fact]
        public void AppPlaysTheGivenCameraOrShowsWhyNot()
        {
            (App app, MediaPlayerCtrl player) = Start("1");
            // This waits until a capture time is shown and at least three samples are taken. The
            // next wait proves that samples keep arriving after that.
            WaitUntil(() => player.Time != null && player.MediaElementH264.Samples.Length > 2);
            int played = player.MediaElementH264.Samples.Length;
            WaitUntil(() => player.MediaElementH264.Samples.Length > played);
            Assert.Equal("Lobby", OnUi(() => player.GetValue(MediaPlayerCtrl.CameraNameProperty)));
            // Exit closes the media before the next App opens a camera.
            OnUi(() => { app.RaiseExit(); return 0; });

            (app, player) = Start("2");
            Assert.Equal("Camera disconnected", OnUi(() => player.GetValue(MediaPlayerCtrl.ErrorProperty)));
            OnUi(() => { app.RaiseExit(); return 0; });
        }
    }
}
