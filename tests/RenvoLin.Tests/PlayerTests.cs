/*
 * Drives MediaPlayerCtrl directly, filling the process-wide StreamBuffer with fixture frames.
 * Through the stub MediaElement it checks which samples are taken, with their timestamps and key
 * flags, and the capture time that is shown. It also checks that the text properties can be set
 * from any thread, and that Stop ends sample requests so a later Start plays again.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xunit;
using static RenvoLin.Tests.Fixture;

namespace RenvoLin.Tests
{
    public class PlayerTests
    {
        private static MediaPlayerCtrl StartPlayer(params FrameInfo[] frames)
        {
            // StreamBuffer is shared by all tests, so it is emptied first; tests run one at a time
            // because of the assembly attribute.
            StreamBuffer.Instance.Clear();
            foreach (FrameInfo frame in frames)
                StreamBuffer.Instance.PutVideoFrame(frame);
            // The player is created on the UI thread, so its Dispatcher is that thread's
            // dispatcher.
            MediaPlayerCtrl player = OnUi(() => new MediaPlayerCtrl());
            // From the pump's thread, as App does on MEDIAOPEN_OK.
            player.Start(1, 160, 120);
            return player;
        }

        [Fact]
        public void StartPlaysTheBufferedStreamFromTheFirstKeyFrame()
        {
            // The P frame at 10 comes before any key frame and is never taken. Timestamps count
            // from the key frame: 5000 becomes 1000000, and 5400 becomes 1000400.
            MediaPlayerCtrl player = StartPlayer(Frame(P, 10), Frame(Key, 5000), Frame(P, 5400));
            MediaElement media = player.MediaElementH264;
            WaitUntil(() => media.Samples.Length == 2);
            // The pause leaves the player waiting on an empty buffer; a frame added later must
            // still be taken.
            Thread.Sleep(50);
            StreamBuffer.Instance.PutVideoFrame(Frame(P, 6000));
            WaitUntil(() => media.Samples.Length == 3);
            player.Stop();

            var attributes = media.Streams.Single().MediaAttributes;
            Assert.Equal(("H264", "160", "120"), (attributes[MediaStreamAttributeKeys.VideoFourCC], attributes[MediaStreamAttributeKeys.Width], attributes[MediaStreamAttributeKeys.Height]));
            Assert.Equal(new[] { new TakenSample(1000000, true, Key), new TakenSample(1000400, false, P), new TakenSample(1001000, false, P) },
                media.Samples, (a, b) => (a.Timestamp, a.KeyFrame) == (b.Timestamp, b.KeyFrame) && a.Data.SequenceEqual(b.Data));
            // TileInfo is a singleton too, so its status reflects this player's start.
            Assert.Equal(TILE_STATUS.MEDIA_OK, TileInfo.Instance.Status);
        }

        [Fact]
        public void TimeShowsTheCaptureTimeOfTheFramePlayedPast()
        {
            // PrintTimeStamp 86400 is 1970-01-02 00:00:00 UTC, and 86401 is one second later.
            MediaPlayerCtrl player = StartPlayer(Frame(Key, 5000, 86400), Frame(P, 5400, 86401), Frame(P, 5800, 86402));
            // The second frame's time appears once the third frame is taken and the second has
            // been played past.
            WaitUntil(() => player.Time == "1970-01-02 00:00:01");
            Thread.Sleep(100);
            player.Stop();
            // The last frame is never played past.
            Assert.Equal("1970-01-02 00:00:01", player.Time);
        }

        [Fact]
        public void NameErrorAndLogoShowFromAnyThread()
        {
            MediaPlayerCtrl player = OnUi(() => new MediaPlayerCtrl());
            object[] Shown() => OnUi(() => new[] { player.GetValue(MediaPlayerCtrl.CameraNameProperty), player.GetValue(MediaPlayerCtrl.ErrorProperty), player.GetValue(MediaPlayerCtrl.LogoProperty) });

            OnUi(() => player.CameraName = "Lobby");
            // This is set from the test thread, not the UI thread.
            player.Error = "Video off";
            Assert.Equal(new object[] { "Lobby", "Video off", Visibility.Collapsed }, Shown());
            OnUi(() => player.Logo = Visibility.Visible);
            player.CameraName = "Yard";
            // Making the logo visible empties the error text.
            Assert.Equal(new object[] { "Yard", "", Visibility.Visible }, Shown());
            OnUi(() => player.Error = "Camera disconnected");
            // Setting an error collapses the logo.
            Assert.Equal(new object[] { "Yard", "Camera disconnected", Visibility.Collapsed }, Shown());
            player.Logo = Visibility.Visible;
            Assert.Equal(new object[] { "Yard", "", Visibility.Visible }, Shown());
        }

        [Fact]
        public void StopEndsSampleRequestsAndStartPlaysAgain()
        {
            MediaPlayerCtrl player = StartPlayer(Frame(Key, 5000));
            MediaElement media = player.MediaElementH264;
            WaitUntil(() => media.Samples.Length == 1);
            player.Stop();

            StreamBuffer.Instance.PutVideoFrame(Frame(Key, 9000));
            Thread.Sleep(100);
            // After Stop the new frame stays buffered, and no sample is requested.
            Assert.Equal((1, 1), (media.Samples.Length, StreamBuffer.Instance.GetVideoCount()));

            player.Start(1, 160, 120);
            WaitUntil(() => media.Samples.Length == 2);
            player.Stop();
            // After a restart, timestamps count from the new key frame, so 9000 maps to 1000000
            // again.
            Assert.Equal(1000000, media.Samples[1].Timestamp);
        }
    }
}
