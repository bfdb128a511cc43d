/*
 * Carries one video frame from the background pump into the stream buffer. It holds the inherited
 * header fields, the payload bytes and two time values.
 */
using DataMan;

namespace RenvoLin
{
    /// <summary>
    /// Returned by VideoMediaStreamSource.GetTimeStamp. The player shows LocalTime as seconds since
    /// 1970.
    /// </summary>
    public class FrameTime
    {
        public long UTCTime;
        public long LocalTime;
    }

    public class FrameInfo : MEDIA_VIDEO_HEADER
    {
        private byte[] _frame;
        private long _frameTime;
        private long _printTimeStamp;

        public FrameInfo()
        {
        }

        public byte[] Frame
        {
            get { return _frame; }
            set { _frame = value; }
        }

        /// <summary>
        /// The pump stores this in 100 ns ticks.
        /// </summary>
        public long FrameTime
        {
            get { return _frameTime; }
            set { _frameTime = value; }
        }

        public long PrintTimeStamp
        {
            get { return _printTimeStamp; }
            set { _printTimeStamp = value; }
        }
    }
}
