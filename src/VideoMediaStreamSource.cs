/*
 * Delivers H.264 frames from the shared StreamBuffer to the media pipeline as a MediaStreamSource.
 * OpenMediaAsync describes one video stream sized from the constructor and sets isRunning. Each
 * pipeline call to GetSampleAsync then takes one frame through PrepareH264Video; when the buffer
 * is empty, a background thread polls it and re-enters GetSampleAsync once a frame arrives. Each
 * sample's presentation time is queued with its clock times so that GetTimeStamp can return them
 * as playback passes that point. Clearing isRunning through Close or CloseMedia ends the stream
 * with a single empty sample.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using RenvoLin.Common;

namespace RenvoLin
{
    public class VideoMediaStreamSource : MediaStreamSource
    {
        private Dictionary<MediaSampleAttributeKeys, string> sampleAttributes;
        private bool isRunning;
        private Dictionary<MediaSourceAttributesKeys, string> mediaSourceAttributes;
        private List<MediaStreamDescription> mediaStreamDescriptions;
        /// <summary>
        /// FrameTime of the first delivered frame; 0 means no frame has been seen yet, and
        /// SeekAsync resets it.
        /// </summary>
        public long Offset;
        private CodecType videoCodecType;
        private MediaStreamDescription videoStreamDescription;
        private int width;
        private int height;
        /// <summary>
        /// Holds the presentation times of reported samples in delivery order; all access goes
        /// through queueTimeLock because GetTimeStamp runs on the caller's thread.
        /// </summary>
        private Queue<H264TimeStamp> queueTime = new Queue<H264TimeStamp>();
        /// <summary>
        /// Stays false until an SPS or PPS frame arrives; frames before that are dropped.
        /// </summary>
        private bool firstIFrame = false;
        private Thread waitFrame;
        /// <summary>
        /// Makes sure the end-of-stream sample is reported at most once.
        /// </summary>
        private bool isEnd;
        private Object queueTimeLock = new Object();
        /// <summary>
        /// Base presentation time added to every frame's relative time, in the same units as the
        /// sample timestamp.
        /// </summary>
        private int startTS = 1000000;

        public VideoMediaStreamSource(int width, int height, CodecType type)
        {
            sampleAttributes = new Dictionary<MediaSampleAttributeKeys, string>();
            this.width = width;
            this.height = height;
            videoCodecType = type;
        }

        /// <summary>
        /// Returns the clock times of the oldest queued sample only once the position's ticks
        /// exceed its presentation time, dequeuing one entry per call. For example, with 1000000 at
        /// the head, a position of 1200000 returns and removes it, while 900000 returns null.
        /// </summary>
        public FrameTime GetTimeStamp(TimeSpan position)
        {
            long currTime = position.Ticks;
            lock (queueTimeLock)
            {
                if (!isRunning) return null;
                if (queueTime == null) return null;
                if (queueTime.Count == 0) return null;
                H264TimeStamp frame = queueTime.Peek();

                if (currTime > frame.TimeStamp)
                {
                    frame = queueTime.Dequeue();
                    return new FrameTime { UTCTime = frame.UTCTime, LocalTime = frame.LocalTime };
                }
            }

            return null;
        }

        public void Close()
        {
            DebugHelper.WriteLine("VNPMediaVideoStreamSource : Close() calles by MainPage");
            // Clearing the flag first makes the WaitingPutFrame loop end, so the Join below can
            // return.
            isRunning = false;
            if (waitFrame != null)
            {
                if (waitFrame.ThreadState == ThreadState.Running)
                {
                    waitFrame.Join();
                    waitFrame = null;
                }
            }
        }

        protected override void CloseMedia()
        {
            DebugHelper.WriteLine("VNPMediaVideoStreamSource CloseMedia() called.");

            isRunning = false;
            // Emptying the queue under the lock makes later GetTimeStamp calls return null.
            lock (queueTimeLock)
            {
                if (queueTime != null)
                {
                    queueTime.Clear();
                    queueTime.TrimExcess();
                }
            }

            if (waitFrame != null)
            {
                if (waitFrame.ThreadState == ThreadState.Running)
                {
                    waitFrame.Join();
                    waitFrame = null;
                }
            }

            mediaSourceAttributes = null;
            mediaStreamDescriptions = null;
        }

        ~VideoMediaStreamSource()
        {
            DebugHelper.WriteLine("VNPMediaVideoStreamSource Destructor called.");

            isRunning = false;
        }

        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
            DebugHelper.WriteLine("VNPMediaVideoStreamSource : GetDiagnosticAsync called");
        }

        /// <summary>
        /// result is false only when H.264 preparation is stopped or the buffer yields null; a
        /// started wait thread or a dropped frame still counts as success.
        /// </summary>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            bool result = true;

            if (mediaStreamType == MediaStreamType.Video)
            {
                if (videoCodecType == CodecType.MEDIA_CODEC_H264)
                {
                    result = PrepareH264Video();
                }
            }

            if (!isRunning || !result)
            {
                try
                {
                    if (!isEnd)
                    {
                        isEnd = true;
                        DebugHelper.WriteLine("VNPMediaVideoStreamSource : Terminating GetSampleAsync for {0}", mediaStreamType);
                        // A sample with a null stream tells the pipeline that the stream has
                        // ended.
                        MediaStreamSample emptySample = new MediaStreamSample(videoStreamDescription, null, 0L, 0L, 0L, sampleAttributes);
                        ReportGetSampleCompleted(emptySample);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// For example, a first FrameTime of 5000 sets Offset to 5000 and returns 1000000; a later
        /// 5400 gives 5400 - 5000 + 1000000 = 1000400. If the first FrameTime is 0, Offset stays 0
        /// and the next frame is treated as the first again.
        /// </summary>
        private long GetVideoPT(FrameInfo frameInfo)
        {
            if (Offset == 0)
            {
                Offset = frameInfo.FrameTime;
                return startTS;
            }
            else return (frameInfo.FrameTime - Offset + startTS);
        }

        protected override void OpenMediaAsync()
        {
            DebugHelper.WriteLine("VNPMediaVideoStreamSource : OpenMediaAsync called..........");

            videoStreamDescription = null;
            mediaStreamDescriptions = new List<MediaStreamDescription>();
            mediaSourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();

            if (videoCodecType == CodecType.MEDIA_CODEC_H264)
            {
                Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
                streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "H264";
                streamAttributes[MediaStreamAttributeKeys.Width] = width.ToString();
                streamAttributes[MediaStreamAttributeKeys.Height] = height.ToString();

                videoStreamDescription = new MediaStreamDescription(MediaStreamType.Video, streamAttributes);  
                mediaStreamDescriptions.Add(videoStreamDescription);
            }

            // A zero duration with seeking disabled describes an open-ended live stream.
            mediaSourceAttributes[MediaSourceAttributesKeys.Duration] = TimeSpan.FromSeconds(0).Ticks.ToString(CultureInfo.InvariantCulture);
            mediaSourceAttributes[MediaSourceAttributesKeys.CanSeek] = false.ToString();

            // Set before open is reported, since the pipeline may ask for a sample straight away.
            isRunning = true;

            // Only the H.264 case adds a description, so for other codecs the open is never
            // reported as complete.
            if (mediaStreamDescriptions.Count != 0)
            {
                ReportOpenMediaCompleted(mediaSourceAttributes, mediaStreamDescriptions);
            }

            ReportGetSampleProgress(0);
        }

        /// <summary>
        /// Polls the buffer every millisecond and, when the first frame arrives, serves the pending
        /// sample request from this thread, then exits.
        /// </summary>
        private void WaitingPutFrame()
        {
            try
            {
                while (isRunning)
                {
                    if (StreamBuffer.Instance.GetVideoCount() > 0)
                    {
                        GetSampleAsync(MediaStreamType.Video);
                        return;
                    }

                    Thread.Sleep(1);
                }
            }
            catch (Exception)
            {
            }
        }

        private bool PrepareH264Video()
        {
            if (!isRunning) return false;

            FrameInfo currentBuffer = null;
            // Holding the buffer's lock keeps the count check and the frame removal consistent
            // with the producer.
            lock (StreamBuffer.Instance.GetVideoBufferLock())
            {
                if (StreamBuffer.Instance.GetVideoCount() == 0)
                {
                    // Returning true without reporting leaves the pipeline's request pending until
                    // the wait thread fills it.
                    waitFrame = new Thread(WaitingPutFrame);
                    waitFrame.IsBackground = true;
                    waitFrame.Name = "[VideoStreamSource], WaitingPutFrame";
                    waitFrame.Start();
                    return true;
                }

                currentBuffer = StreamBuffer.Instance.GetVideoFrame();

                if (currentBuffer == null) return false;

                // Skips a 4-byte start code; the low five bits of the NAL header give its type,
                // where 7 is SPS and 8 is PPS.
                byte nalType = (byte)(currentBuffer.Frame[4] & 0x1f);
                bool isSPSOrPPS = false;
                if (nalType == 0x07 || nalType == 0x08)
                {
                    isSPSOrPPS = true;
                }

                if (isSPSOrPPS)
                {
                    if (!firstIFrame) firstIFrame = true;
                    // Frames that start with parameter sets are flagged as key frames, and they
                    // also open the gate for the frames that follow.
                    sampleAttributes[MediaSampleAttributeKeys.KeyFrameFlag] = true.ToString();
                }
                else
                {
                    if (!firstIFrame)
                    {
                        // Drops this frame by recursing for the next one while still holding the
                        // re-entrant buffer lock; each dropped frame adds one stack level.
                        GetSampleAsync(MediaStreamType.Video);
                        return true;
                    }
                    else sampleAttributes[MediaSampleAttributeKeys.KeyFrameFlag] = false.ToString();
                }
                // for use timestamp
                long presentTime = GetVideoPT(currentBuffer);

               

                using (MemoryStream media = new MemoryStream(currentBuffer.Frame))
                {
                    // The sample covers the whole frame buffer from offset 0 and reuses the shared
                    // attribute dictionary.
                    MediaStreamSample sample = new MediaStreamSample(videoStreamDescription, media, 0L, currentBuffer.Frame.Length, presentTime, sampleAttributes);
                    ReportGetSampleCompleted(sample);
                    try
                    {
                        lock (queueTimeLock)
                        {
                            // Queued after reporting, pairing the presentation time with the
                            // frame's local print time and rec_time_high.
                            queueTime.Enqueue(new H264TimeStamp() { TimeStamp = presentTime, LocalTime = currentBuffer.PrintTimeStamp, UTCTime = currentBuffer.rec_time_high });
                        }
                    }
                    catch (Exception)
                    { 
                    }

                    
                }

                return true;
            }
        }

        protected override void SeekAsync(long seekToTime)
        {
            // Clearing Offset makes the next frame rebase to startTS.
            Offset = 0;
            ReportSeekCompleted(seekToTime);
        }

        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
            throw new NotSupportedException();
        }
    }
}
