// Working replacement of the recorder data layer's types (DataMan), with the members RenvoLin uses.
using System;
using System.Threading;

namespace DataMan
{
    public enum TriState
    {
        INVALID = -1,
        FALSE = 0,
        TRUE = 1,
    }

    public enum ResponseCode
    {
        MEDIA_OPEN,
        MEDIA_CLOSE,
        PTZCTRL,
        PRESET_SETGET,
    }

    public enum EventCode
    {
        CS_Connection,
        CS_Status,
    }

    public enum Description
    {
        OK,
        NG,
    }

    [Flags]
    public enum DeviceStatus
    {
        None = 0,
        Connect = 1,
        ViewOn = 2,
    }

    public class DeviceEventArgs : EventArgs
    {
        public ResponseCode ResponseCode { get; set; }
        public EventCode EventCode { get; set; }
        public Description Description { get; set; }
        public uint Seq { get; set; }
    }

    public class CS_Camera
    {
        public uint UID;
        public string Name2;
        public DeviceStatus Status;
        public bool VideoOn;
        // What the recorder knows of the camera's stream: its size and the file that plays as its live feed.
        internal int Width;
        internal int Height;
        internal string Stream;
    }

    /// <summary>
    /// Request sequence numbers, shared by all requests of the process.
    /// </summary>
    public static class Seq
    {
        private static int last;

        public static uint Increment()
        {
            return (uint)Interlocked.Increment(ref last);
        }
    }

    public struct CS_SystemTime
    {
        public static readonly CS_SystemTime Zero = new CS_SystemTime();

        public long UnixTimeStamp;
    }

    public class MEDIA_VIDEO_HEADER
    {
        public uint frame_size;
        public byte frame_type;
        public int codec_type;
        public int frame_width;
        public int frame_height;
        public int rec_time_high;
    }

    public class CS_MEDIA_HEADER
    {
        /// <summary>
        /// 1 for a unit that holds an IDR slice, else 2.
        /// </summary>
        public int FrameType;
        public int Width;
        public int Height;
        /// <summary>
        /// The device clock in milliseconds.
        /// </summary>
        public long TimeStamp;
        public CS_SystemTime RecTime;
    }

    public class VideoStreamHeader
    {
        private readonly byte[] body;

        public VideoStreamHeader(CS_MEDIA_HEADER mediaHeader, byte[] body)
        {
            MediaHeader = mediaHeader;
            this.body = body;
        }

        public CS_MEDIA_HEADER MediaHeader { get; private set; }

        public byte[] GetBody(bool copy)
        {
            return copy ? (byte[])body.Clone() : body;
        }
    }

    public class VideoStream
    {
        public VideoStreamHeader Header;
        /// <summary>
        /// The codec id, 19 for H.264.
        /// </summary>
        public int VideoFormat;
    }
}
