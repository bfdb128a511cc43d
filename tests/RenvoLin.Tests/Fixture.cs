using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Xunit;

// TileInfo and StreamBuffer are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenvoLin.Tests
{
    static class Fixture
    {
        public static readonly byte[] P = { 0, 0, 0, 1, 0x41, 0x9a, 0x02 };
        // SPS, PPS and an IDR slice: one access unit.
        public static readonly byte[] Key = { 0, 0, 0, 1, 0x67, 0x42, 0xc0, 0x0b, 0, 0, 0, 1, 0x68, 0xcb, 0, 0, 0, 1, 0x65, 0x88, 0x84 };

        /// <summary>
        /// Writes a unit table over a stream of P, SPS, PPS, IDR and P, and returns its path.
        /// </summary>
        public static string Site()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(folder, "cam.h264"), P.Concat(Key).Concat(P).ToArray());
            File.WriteAllLines(Path.Combine(folder, "site.txt"), new[]
            {
                "1;Lobby;Connect;true;160;120;cam.h264",
                "2;Parking;None;true;160;120;cam.h264",
                "3;Office;Connect, ViewOn;true;160;120;cam.h264",
                "4;Yard;Connect;false;160;120;cam.h264",
            });
            return Path.Combine(folder, "site.txt");
        }

        /// <summary>
        /// A SystemControl joined to a connected DM as App joins them, with the responses it raises.
        /// </summary>
        public static SystemControl Control(uint camera, ConcurrentQueue<UIEventArgs> responses)
        {
            SystemControl control = new SystemControl { DM = new DataMan.DM(), CameraUID = camera };
            control.DM.Event += control.dm_Event;
            control.DM.Response += control.dm_Response;
            control.Response += (s, e) => responses.Enqueue(e);
            control.DM.Connect(Site());
            return control;
        }

        public static FrameInfo Frame(byte[] data, long frameTime, long printTimeStamp = 0)
        {
            return new FrameInfo { Frame = data, FrameTime = frameTime, PrintTimeStamp = printTimeStamp, frame_type = (byte)(data == Key ? 1 : 2) };
        }

        public static void WaitUntil(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        private static readonly Dispatcher ui = StartUi();

        private static Dispatcher StartUi()
        {
            TaskCompletionSource<Dispatcher> started = new TaskCompletionSource<Dispatcher>();
            Thread thread = new Thread(() => { started.SetResult(Dispatcher.CurrentDispatcher); Dispatcher.CurrentDispatcher.Run(); });
            thread.IsBackground = true;
            thread.Start();
            return started.Task.Result;
        }

        /// <summary>
        /// Runs on the UI thread, after all that was queued there before.
        /// </summary>
        public static T OnUi<T>(Func<T> function)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            ui.BeginInvoke(() =>
            {
                try { done.SetResult(function()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.Result;
        }
    }
}
