/*
 * Shows one camera's H.264 stream in a MediaElement, with caption overlays for camera name, clock
 * time, frame rate, error text and logo. Each setter writes its dependency property directly on
 * the UI thread and otherwise queues the write through the Dispatcher, so any thread may call it.
 * Start records the frame size, starts a 10 ms clock timer and creates the stream source on the UI
 * thread. On each tick the control asks that source for the time at the current playback position
 * and shows it. Stop halts the timer and closes the source.
 */
using RenvoLin.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace RenvoLin
{
    public partial class MediaPlayerCtrl : UserControl
    {
        string time;
        public int cameraUID;
        private int frameWidth;
        private int frameHeight;
        private VideoMediaStreamSource h264VideoSource;
        DispatcherTimer frameTimer; // For H.264 time display


        public string CameraName
        {
            set
            {
                if (this.Dispatcher.CheckAccess())
                    this.SetValue(CameraNameProperty, value);
                else
                    this.Dispatcher.BeginInvoke(() => this.SetValue(CameraNameProperty, value));
            }
        }

        //for h264
        public string Time
        {
            get
            {
                return time;
            }
            set
            {
                // Skipping equal values keeps the 10 ms timer from queuing a property write when
                // the displayed second has not changed.
                if (time == value) return;
                time = value;
                if (this.Dispatcher.CheckAccess())
                    this.SetValue(TimeProperty, value);
                else
                    this.Dispatcher.BeginInvoke(() => this.SetValue(TimeProperty, value));
            }
        }

        public long TimeStamp
        {
            set
            {
                // The value is read as seconds since 1970-01-01, so 86400 shows as 1970-01-02
                // 00:00:00. No time zone is applied here.
                DateTime utcTime = new DateTime(1970, 1, 1).AddSeconds(value);
                Time = String.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", utcTime.Year, utcTime.Month, utcTime.Day, utcTime.Hour, utcTime.Minute, utcTime.Second);
            }
        }

        public string FPS
        {
            set
            {
                if (this.Dispatcher.CheckAccess())
                    this.SetValue(FPSProperty, value);
                else
                    this.Dispatcher.BeginInvoke(() => this.SetValue(FPSProperty, value));
            }
        }

		// TILE이 가진 Status가 바뀜에 따라 Logo 또는 Error 메시지로 화면 표시
		public string Error
        {
            set
            {
                // Showing an error hides the logo. The off-thread branch queues both writes in the
                // same order.
                if (this.Dispatcher.CheckAccess())
                {
                    this.SetValue(LogoProperty, Visibility.Collapsed);
					this.SetValue(ErrorProperty, value);
				}
                else
                {
					this.Dispatcher.BeginInvoke(()=> { this.SetValue(LogoProperty, Visibility.Collapsed); } );
					this.Dispatcher.BeginInvoke(() => this.SetValue(ErrorProperty, value));
				}
            }
        }

        public Visibility Logo
        {
            set
            {
                if (this.Dispatcher.CheckAccess())
                {
                    // The logo and the error text are exclusive: setting the logo blanks any error
                    // first.
                    this.SetValue(ErrorProperty, "");
                    this.SetValue(LogoProperty, value);
                }
                else
                {
					this.Dispatcher.BeginInvoke(() => { this.SetValue(ErrorProperty, ""); } );
					this.Dispatcher.BeginInvoke(() => this.SetValue(LogoProperty, value));
                }
            }
        }

        public static readonly DependencyProperty CameraNameProperty = DependencyProperty.Register("CameraName", typeof(string), typeof(MediaPlayerCtrl), null);
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(string), typeof(MediaPlayerCtrl), null);
        public static readonly DependencyProperty FPSProperty = DependencyProperty.Register("FPS", typeof(string), typeof(MediaPlayerCtrl), null);
        public static readonly DependencyProperty ErrorProperty = DependencyProperty.Register("Error", typeof(string), typeof(MediaPlayerCtrl), null);
        public static readonly DependencyProperty LogoProperty = DependencyProperty.Register("Logo", typeof(Visibility), typeof(MediaPlayerCtrl), null);


        public MediaPlayerCtrl()
        {
            InitializeComponent();

            frameTimer = new DispatcherTimer();
            frameTimer.Tick += frameTimer_Tick;
            // The timer is only created here. Start and Stop switch it on and off through the
            // Dispatcher.
            frameTimer.Interval = TimeSpan.FromMilliseconds(10);
        }



        //for h264
        void frameTimer_Tick(object sender, EventArgs e)
        {
            // Read once: Stop may clear the field from another thread.
            VideoMediaStreamSource source = h264VideoSource;
            if (source != null)
            {
                // Position is the MediaElement's playback position, which the source maps to a
                // frame time. A null result leaves the previous text on screen.
                FrameTime frameTime = source.GetTimeStamp(MediaElementH264.Position);
                if (frameTime != null)
                    TimeStamp = frameTime.LocalTime;
            }
        }

        public void Stop()
        {
            // The timer stop is queued to the UI thread, while the source below is closed at once
            // on the calling thread.
            this.Dispatcher.BeginInvoke(() =>
            {
                if (frameTimer != null)
                    frameTimer.Stop();
            }
            );

            if (h264VideoSource != null)
            {
                h264VideoSource.Close();
                h264VideoSource = null;
            }
        }

        public void Start(int cameraID, int width, int height)
        {
            DebugHelper.WriteLine("[Start]cameraID={0},width={1},height={2})", cameraID, width, height);
            // This is queued rather than called directly, so Start can run off the UI thread.
            this.Dispatcher.BeginInvoke(() => {frameTimer.Start(); });

            // for common
            CameraName = TileInfo.Instance.Name;
            // Clearing the error also collapses the logo, through the Error setter.
            Error = "";
            cameraUID = cameraID;
            frameWidth = width;
            frameHeight = height;

            // The source is built and attached on the UI thread because MediaElement.SetSource
            // must be called there. The lambda reads the size fields set just above.
            this.Dispatcher.BeginInvoke(() =>
            {
                h264VideoSource = new VideoMediaStreamSource(frameWidth, frameHeight, CodecType.MEDIA_CODEC_H264);
                if (h264VideoSource != null)
                {
                    MediaElementH264.SetSource(h264VideoSource);
                }
            }
            );

            DebugHelper.WriteLine("TILE VideoPlay_H264() OK");

            // The tile is marked MEDIA_OK right away, possibly before the queued source creation
            // has run.
            TileInfo.Instance.Status = TILE_STATUS.MEDIA_OK;
        }
    }
}
