// Stand-in for Silverlight's System.Windows.Media: the MediaStreamSource contract between a
// source and the media pipeline (stubs/Silverlight/Controls.cs), with only the keys src/ uses.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Media
{
    public enum MediaStreamType
    {
        Video,
    }

    public enum MediaSourceAttributesKeys
    {
        Duration,
        CanSeek,
    }

    public enum MediaStreamAttributeKeys
    {
        VideoFourCC,
        Width,
        Height,
    }

    public enum MediaSampleAttributeKeys
    {
        KeyFrameFlag,
    }

    public enum MediaStreamSourceDiagnosticKind
    {
    }

    public class MediaStreamDescription
    {
        /// <summary>
        /// In this stub the type argument is dropped and there is no Type property; Silverlight's
        /// MediaStreamDescription keeps the type.
        /// </summary>
        public MediaStreamDescription(MediaStreamType type, IDictionary<MediaStreamAttributeKeys, string> mediaStreamAttributes)
        {
            MediaAttributes = mediaStreamAttributes;
        }

        public IDictionary<MediaStreamAttributeKeys, string> MediaAttributes { get; private set; }
    }

    public class MediaStreamSample
    {
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count, long timestamp, IDictionary<MediaSampleAttributeKeys, string> attributes)
        {
            Stream = stream;
            Offset = offset;
            Count = count;
            Timestamp = timestamp;
            Attributes = attributes;
        }

        public Stream Stream { get; private set; }
        public long Offset { get; private set; }
        public long Count { get; private set; }
        public long Timestamp { get; private set; }
        public IDictionary<MediaSampleAttributeKeys, string> Attributes { get; private set; }
    }

    public abstract class MediaStreamSource
    {
        // Set by the MediaElement that plays this source.
        internal Action<IEnumerable<MediaStreamDescription>> Opened;
        internal Action<MediaStreamSample> SampleCompleted;

        protected abstract void OpenMediaAsync();
        protected abstract void GetSampleAsync(MediaStreamType mediaStreamType);
        protected abstract void SeekAsync(long seekToTime);
        protected abstract void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind);
        protected abstract void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription);
        protected abstract void CloseMedia();

        /// <summary>
        /// Source attributes such as Duration and CanSeek are dropped in this stub, while
        /// Silverlight's pipeline reads them.
        /// </summary>
        protected void ReportOpenMediaCompleted(IDictionary<MediaSourceAttributesKeys, string> mediaStreamAttributes, IEnumerable<MediaStreamDescription> availableMediaStreams)
        {
            Opened(availableMediaStreams);
        }

        protected void ReportGetSampleCompleted(MediaStreamSample mediaStreamSample)
        {
            SampleCompleted(mediaStreamSample);
        }

        /// <summary>
        /// This stub has an empty body, so buffering progress reaches no pipeline, unlike
        /// Silverlight.
        /// </summary>
        protected void ReportGetSampleProgress(double bufferingProgress)
        {
        }

        /// <summary>
        /// This stub has an empty body, and its pipeline requests samples without waiting for it.
        /// Silverlight waits for this report after a seek.
        /// </summary>
        protected void ReportSeekCompleted(long timelineTime)
        {
        }

        internal void Open()
        {
            OpenMediaAsync();
        }

        internal void Seek(long seekToTime)
        {
            SeekAsync(seekToTime);
        }

        internal void RequestSample(MediaStreamType mediaStreamType)
        {
            GetSampleAsync(mediaStreamType);
        }

        internal void Release()
        {
            CloseMedia();
        }
    }
}
