// Stand-in for Silverlight's System.Windows.Controls. MediaElement stands in for the media
// pipeline as a renderer would drive it; nothing is decoded or drawn. It keeps what it took
// from its source, for the tests to look at.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class UserControl : UIElement
    {
    }

    public readonly record struct TakenSample(long Timestamp, bool KeyFrame, byte[] Data);

    public class MediaElement : UIElement
    {
        private readonly List<TakenSample> taken = new List<TakenSample>();
        private volatile MediaStreamSource source;

        public TimeSpan Position { get; set; }

        /// <summary>
        /// The streams that the last source opened.
        /// </summary>
        public List<MediaStreamDescription> Streams { get; private set; }

        public TakenSample[] Samples
        {
            get { lock (taken) return taken.ToArray(); }
        }

        public void SetSource(MediaStreamSource mediaStreamSource)
        {
            MediaStreamSource old = source;
            source = mediaStreamSource;
            Thread pipeline = new Thread(() => Play(old, mediaStreamSource));
            // A request that is never answered leaves this thread waiting, without holding the process.
            pipeline.IsBackground = true;
            pipeline.Name = "[MediaElement] pipeline";
            pipeline.Start();
        }

        private void Play(MediaStreamSource old, MediaStreamSource next)
        {
            if (old != null)
                old.Release();

            SemaphoreSlim answered = new SemaphoreSlim(0);
            bool ended = false;
            next.Opened = streams =>
            {
                Streams = new List<MediaStreamDescription>(streams);
                // The pipeline goes on as soon as open is reported, before OpenMediaAsync returns.
                next.Seek(0);
                next.RequestSample(MediaStreamType.Video);
            };
            next.SampleCompleted = sample =>
            {
                // Read here: the source disposes the sample's stream once this returns.
                if (sample.Stream == null)
                    ended = true;
                else
                    Take(sample);
                answered.Release();
            };

            next.Open();
            answered.Wait();
            // One sample at a time, each asked for once the previous one has been answered.
            while (!ended && source == next)
            {
                next.RequestSample(MediaStreamType.Video);
                answered.Wait();
            }
        }

        private void Take(MediaStreamSample sample)
        {
            byte[] data = new byte[sample.Count];
            sample.Stream.Position = sample.Offset;
            sample.Stream.ReadExactly(data, 0, data.Length);
            string keyFrame;
            sample.Attributes.TryGetValue(MediaSampleAttributeKeys.KeyFrameFlag, out keyFrame);
            lock (taken)
                taken.Add(new TakenSample(sample.Timestamp, keyFrame == bool.TrueString, data));
            Position = TimeSpan.FromTicks(sample.Timestamp);
        }
    }
}
