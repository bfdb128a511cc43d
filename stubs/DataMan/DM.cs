// Working replacement of the recorder's data layer (DataMan.DM) and of the recorder and camera it
// talks to: the unit table is a text file, and each camera's live feed is an H.264 Annex-B file
// that a device thread plays in a loop, one access unit per frame period.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DataMan
{
    public class DM
    {
        private const int FramePeriod = 40;
        private const int H264 = 19;

        private readonly Dictionary<uint, CS_Camera> units = new Dictionary<uint, CS_Camera>();
        private readonly ConcurrentQueue<VideoStream> frames = new ConcurrentQueue<VideoStream>();
        private Thread device;
        private ManualResetEvent deviceStop;

        public event Action<DeviceEventArgs> Event;
        public event Action<DeviceEventArgs> Response;

        /// <summary>
        /// Loads the unit table, one camera a line: uid;name;status;videoOn;width;height;stream,
        /// where status holds DeviceStatus names and stream is a path relative to the table.
        /// </summary>
        public void Connect(string server)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(server));
            foreach (string line in File.ReadAllLines(server))
            {
                string[] field = line.Split(';');
                CS_Camera camera = new CS_Camera
                {
                    UID = uint.Parse(field[0]),
                    Name2 = field[1],
                    Status = Enum.Parse<DeviceStatus>(field[2]),
                    VideoOn = bool.Parse(field[3]),
                    Width = int.Parse(field[4]),
                    Height = int.Parse(field[5]),
                    Stream = Path.Combine(folder, field[6]),
                };
                units[camera.UID] = camera;
            }
            if (Event != null)
                Event(new DeviceEventArgs { EventCode = EventCode.CS_Connection });
        }

        public CS_Camera GetUnit(uint uid)
        {
            CS_Camera camera;
            return units.TryGetValue(uid, out camera) ? camera : null;
        }

        public int RequestMediaOpen(uint cameraUID, ushort streamType, CS_SystemTime start, CS_SystemTime end, int unused1, int unused2, uint seq)
        {
            CS_Camera camera = GetUnit(cameraUID);
            if (device != null || camera == null)
                return (int)TriState.INVALID;
            if ((camera.Status & DeviceStatus.Connect) == 0)
                return (int)TriState.FALSE;

            List<(byte[] Body, int FrameType)> accessUnits = SplitAccessUnits(File.ReadAllBytes(camera.Stream));
            ManualResetEvent stop = deviceStop = new ManualResetEvent(false);
            device = new Thread(() => RunDevice(camera, accessUnits, seq, stop));
            device.IsBackground = true;
            device.Name = "[DM] camera " + cameraUID;
            device.Start();
            return (int)TriState.TRUE;
        }

        public int RequestMediaClose(uint seq)
        {
            if (device == null)
                return (int)TriState.INVALID;
            deviceStop.Set();
            device.Join();
            device = null;
            frames.Clear();
            ThreadPool.QueueUserWorkItem(_ => Respond(ResponseCode.MEDIA_CLOSE, seq));
            return (int)TriState.TRUE;
        }

        public VideoStream GetNextVideoFrame()
        {
            VideoStream frame;
            return frames.TryDequeue(out frame) ? frame : null;
        }

        private void Respond(ResponseCode code, uint seq)
        {
            if (Response != null)
                Response(new DeviceEventArgs { ResponseCode = code, Description = Description.OK, Seq = seq });
        }

        /// <summary>
        /// The camera: answers the open after one frame period, as over a network, then queues one
        /// access unit a frame period, starting over at the end of the file, until stopped.
        /// </summary>
        private void RunDevice(CS_Camera camera, List<(byte[] Body, int FrameType)> accessUnits, uint seq, WaitHandle stop)
        {
            if (stop.WaitOne(FramePeriod))
                return;
            Respond(ResponseCode.MEDIA_OPEN, seq);
            int next = 0;
            do
            {
                CS_MEDIA_HEADER header = new CS_MEDIA_HEADER
                {
                    FrameType = accessUnits[next].FrameType,
                    Width = camera.Width,
                    Height = camera.Height,
                    TimeStamp = Environment.TickCount64,
                    RecTime = new CS_SystemTime { UnixTimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() },
                };
                frames.Enqueue(new VideoStream { Header = new VideoStreamHeader(header, accessUnits[next].Body), VideoFormat = H264 });
                next = (next + 1) % accessUnits.Count;
            } while (!stop.WaitOne(FramePeriod));
        }

        /// <summary>
        /// Splits an Annex-B stream into access units, each with its start codes. A unit ends where
        /// an SPS, PPS, SEI or AUD, or a slice with first_mb_in_slice 0, follows a slice.
        /// </summary>
        private static List<(byte[] Body, int FrameType)> SplitAccessUnits(byte[] data)
        {
            List<(byte[] Body, int FrameType)> accessUnits = new List<(byte[] Body, int FrameType)>();
            int start = 0;
            bool hasSlice = false, hasIdr = false;
            for (int i = 0; i + 4 < data.Length; i++)
            {
                if (data[i] != 0 || data[i + 1] != 0 || data[i + 2] != 1)
                    continue;
                int nal = i > 0 && data[i - 1] == 0 ? i - 1 : i;
                int type = data[i + 3] & 0x1f;
                bool isSlice = type == 1 || type == 5;
                // first_mb_in_slice is ue(v) coded; its value is 0 when its first bit is 1.
                bool firstSlice = isSlice && (data[i + 4] & 0x80) != 0;
                if (hasSlice && (firstSlice || (type >= 6 && type <= 9)))
                {
                    accessUnits.Add((data[start..nal], hasIdr ? 1 : 2));
                    start = nal;
                    hasSlice = hasIdr = false;
                }
                hasSlice |= isSlice;
                hasIdr |= type == 5;
                i += 3;
            }
            accessUnits.Add((data[start..], hasIdr ? 1 : 2));
            return accessUnits;
        }
    }
}
