/*
 * Holds the single process-wide queue of video frames between the background pump in
 * SystemControl, which fills it, and the readers that take frames out. Queue changes and reads run
 * under one lock. GetVideoBufferLock hands that lock out so callers can hold it across several
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenvoLin.Common;

namespace RenvoLin
{
    public class StreamBuffer
    {
        // Singleton
        private static StreamBuffer instance = null;
        private static readonly object padlock = new object();
        private object vBufferLock = new object();


        private Queue<FrameInfo> videoFrameQueue;
        /// <summary>
        /// This is a soft limit: the queue only drops its backlog when an I-frame arrives (see
        /// PutVideoFrame).
        /// </summary>
        private const Int32 MAX_VIDEO_BUFFER = 100;


        StreamBuffer()
        {
            videoFrameQueue = new Queue<FrameInfo>();
        }

        public static StreamBuffer Instance
        {

            get
            {
                // Creation is lazy and done under a lock, so concurrent first calls get the same
                // instance.
                lock (padlock)
                {
                    if (instance == null)
                        instance = new StreamBuffer();

                    return instance;
                }

            }
        }

        public void Clear()
        {
            lock (vBufferLock)
            {
                videoFrameQueue.Clear();
            }
        }

        ~StreamBuffer()
        {
            videoFrameQueue.Clear();
        }

        public Int32 GetVideoCount()
        {
            return videoFrameQueue.Count;
        }

        public object GetVideoBufferLock()
        {
            return vBufferLock;
        }

        public FrameInfo GetVideoFrame()	// GetStreamBufferVideo
        {
            lock (vBufferLock)
            {
                // Returns null rather than throwing when the queue is empty.
                if (videoFrameQueue.Count > 0)
                    return videoFrameQueue.Dequeue();
            }
            return null;
        }

        public FrameInfo PeekVideoFrame()
        {
            lock (vBufferLock)
            {
                // Same as GetVideoFrame, but the frame stays queued.
                if (videoFrameQueue.Count > 0)
                    return videoFrameQueue.Peek();

            }
            return null;
        }

        public void PutVideoFrame(FrameInfo frame)
        {
            lock (vBufferLock)
            {
                // With more than 100 frames already queued, an incoming I-frame flushes the
                // backlog, so the queue restarts at a frame that needs no earlier data. Other
                // frames are still appended: with 101 queued, a P-frame makes 102.
                if (videoFrameQueue.Count > MAX_VIDEO_BUFFER)
                {
                    if (frame.frame_type == (byte)MPEG_FRAME_TYPE.XNSE_MPEG_IVOP)
                    {
                        DebugHelper.WriteLine("StreamVideoBuffer is cleared(cnt{0})", videoFrameQueue.Count);
                        videoFrameQueue.Clear();
                    }
                }

                videoFrameQueue.Enqueue(frame);
            }
        }
    }
}
