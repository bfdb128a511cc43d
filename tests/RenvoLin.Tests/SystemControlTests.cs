/*
 * Tests SystemControl's start, open, close and response handling, and StreamBuffer's backlog rule.
 * Each test builds a control through the shared Fixture and checks the shared TileInfo.Instance
 * and StreamBuffer.Instance singletons. Responses are gathered in a ConcurrentQueue, and WaitUntil
 * polls until the pump has filled the buffer.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;
using static RenvoLin.Tests.Fixture;

namespace RenvoLin.Tests
{
    public class SystemControlTests
    {
        [Fact]
        public void StartOpensTheLiveStreamAndPumpsFromTheFirstIFrame()
        {
            ConcurrentQueue<UIEventArgs> responses = new ConcurrentQueue<UIEventArgs>();
            SystemControl control = Control(1, responses);
            control.Start();

            // Start must report the close confirmation before play-ready, and nothing else yet.
            Assert.Equal(new[] { UI_RESPONSE.MEDIACLOSE_OK, UI_RESPONSE.MEDIA_PLAYREADY }, responses.Select(r => r.Description));
            TileInfo tile = TileInfo.Instance;
            Assert.Equal((1, "Lobby", TILE_STATUS.MEDIA_PLAYREADY, (ushort)2), (tile.CameraUID, tile.Name, tile.Status, tile.StreamType));

            // Waiting for three buffered frames means the open has finished before close is
            // requested.
            WaitUntil(() => StreamBuffer.Instance.GetVideoCount() >= 3);
            control.RequestMediaClose();
            // MEDIAOPEN_OK arrives only after the two responses checked above, and exactly one is
            // expected; its Data is compared as an int array.
            UIEventArgs opened = responses.Single(r => r.Description == UI_RESPONSE.MEDIAOPEN_OK);
            Assert.Equal(new[] { 1, 19, 160, 120 }, (int[])opened.Data);
        }

        [Fact]
        public void PumpDropsFramesUntilTheFirstIFrame()
        {
            SystemControl control = Control(1, new ConcurrentQueue<UIEventArgs>());
            control.Start();
            WaitUntil(() => StreamBuffer.Instance.GetVideoCount() >= 2);
            // Peek reads the head without removing it, so the head shows where the pump began
            // keeping frames.
            FrameInfo first = StreamBuffer.Instance.PeekVideoFrame();
            control.RequestMediaClose();

            Assert.Equal(1, first.frame_type);
            Assert.Equal(Key, first.Frame);
        }

        [Fact]
        public void OpenRefusesWhatCannotPlay()
        {
            ConcurrentQueue<UIEventArgs> responses = new ConcurrentQueue<UIEventArgs>();
            SystemControl control = Control(0, responses);

            control.RequestMediaOpen(2, 2);
            Assert.Equal((UI_RESPONSE.MEDIA_DISCONNECTED, TILE_STATUS.DISCONNECTED), (responses.Last().Description, TileInfo.Instance.Status));
            control.RequestMediaOpen(3, 2);
            Assert.Equal((UI_RESPONSE.MEDIA_VIDEO_OFF, TILE_STATUS.VIDEO_OFF), (responses.Last().Description, TileInfo.Instance.Status));
            // Resetting the tile means the VIDEO_OFF for camera 4 comes from this open, not from
            // the status camera 3 left behind.
            TileInfo.Instance.Init();
            control.RequestMediaOpen(4, 2);
            Assert.Equal((UI_RESPONSE.MEDIA_VIDEO_OFF, TILE_STATUS.VIDEO_OFF), (responses.Last().Description, TileInfo.Instance.Status));
            control.RequestMediaOpen(9, 2);
            // Camera 9 adds no response, so the count stays at three.
            Assert.Equal(3, responses.Count);
        }

        [Fact]
        public void AStaleOpenResponseLeavesThePumpOff()
        {
            SystemControl control = Control(1, new ConcurrentQueue<UIEventArgs>());
            TileInfo.Instance.Init();
            // The sequence number comes from a fresh Increment that no open request issued, and
            // the response must not start the pump.
            control.dm_Response(new DataMan.DeviceEventArgs { ResponseCode = DataMan.ResponseCode.MEDIA_OPEN, Seq = DataMan.Seq.Increment() });
            Assert.False(control.isRunning);
        }

        [Fact]
        public void CloseStopsThePumpAndClearsTheBuffer()
        {
            ConcurrentQueue<UIEventArgs> responses = new ConcurrentQueue<UIEventArgs>();
            SystemControl control = Control(1, responses);
            control.Start();
            WaitUntil(() => StreamBuffer.Instance.GetVideoCount() > 0);

            control.RequestMediaClose();
            // The pause gives the pump thread time to stop before the state is checked.
            Thread.Sleep(100);
            Assert.Equal(UI_RESPONSE.MEDIACLOSE_OK, responses.Last().Description);
            Assert.Equal((false, 0, 0), (control.isRunning, StreamBuffer.Instance.GetVideoCount(), TileInfo.Instance.TotalFrameCount));
            Assert.Null(control.DM.GetNextVideoFrame());
        }

        [Fact]
        public void AnIFrameDropsABacklogOfMoreThan100Frames()
        {
            StreamBuffer buffer = StreamBuffer.Instance;
            buffer.Clear();
            for (int i = 0; i < 101; i++)
                buffer.PutVideoFrame(Frame(P, i));
            buffer.PutVideoFrame(Frame(P, 101));
            Assert.Equal(102, buffer.GetVideoCount());

            // With more than 100 frames queued, the I-frame replaces the backlog, leaving only
            // itself with FrameTime 102.
            buffer.PutVideoFrame(Frame(Key, 102));
            Assert.Equal((1, 102L), (buffer.GetVideoCount(), buffer.PeekVideoFrame().FrameTime));
        }
    }
}
