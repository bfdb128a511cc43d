/*
 * Drives one live camera view. It asks the data layer to open or close a media stream, tracks each
 * request through the shared TileInfo, and reports outcomes through the Response event. The
 * constructor starts a background thread that pulls frames from DM once a MEDIA_OPEN response with
 * a recorded sequence number sets isRunning. That thread wraps each frame as a FrameInfo and
 * queues it in StreamBuffer. The first queued frame must be an I-frame; it fixes the codec and
 * raises MEDIAOPEN_OK. Start resets the tile, closes any earlier stream and opens stream type 2.
 */
using System;
using System.Collections.Generic;

using RenvoLin.Common;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Threading;

namespace RenvoLin
{
    public class SystemControl
    {
        public uint CameraUID;

        public delegate void DeviceEventSink(object sender, UIEventArgs e);

        /// <summary>
        /// Guards Start, so a second call does nothing until Stop clears the flag.
        /// </summary>
        private bool isConnect = false;
        /// <summary>
        /// Set by the open response and cleared by the close path. The pump thread polls it and
        /// only reads frames while it is true.
        /// </summary>
        public bool isRunning = false;
        private object thisLock = new Object();
        private List<uint> activateCameraIDList = new List<uint>();



        public DataMan.DM DM;

        //Data layer의 이벤트를 Player로 알려주는 이벤트 핸들러 
        public event DeviceEventSink Response;

        public SystemControl()
        {
            // The pump runs on a background thread, so it does not keep the process alive. Its
            // loop has no exit.
            Thread t = new Thread(H264timer_Tick);
            t.IsBackground = true;
            t.Name = "[LIVE] H264timer_Tick";
            t.Start();
        }

        public void dm_Event(DataMan.DeviceEventArgs e)
        {
            if (e == null || DM == null)
                return;

            switch (e.EventCode)
            {
                case DataMan.EventCode.CS_Connection:
                    break;
                case DataMan.EventCode.CS_Status:
                    break;
            }
        }

        public void dm_Response(DataMan.DeviceEventArgs e)
        {
            if (DM == null)
                return;
            DebugHelper.WriteLine("[CSystemControl.dm_Response]" + e.ResponseCode.ToString() + " ");
            switch (e.ResponseCode)
            {
                case DataMan.ResponseCode.MEDIA_OPEN:
                    // Only a response carrying a sequence number recorded in TileInfo starts the
                    // pump. Other responses are ignored.
                    if (TileInfo.Instance.IsSeq(e.Seq))
                    {
                        isRunning = true;
                    }
                    break;
                case DataMan.ResponseCode.MEDIA_CLOSE:
                    // 상위제어 불필요
                    break;
                case DataMan.ResponseCode.PTZCTRL:
                    break;
                case DataMan.ResponseCode.PRESET_SETGET:
                    break;
            }
        }

        public void RequestMediaOpen(int cameraID, ushort streamType)
        {
            DebugHelper.WriteLine("CSystemControl.RequestMediaOpen");
            CAMERA_STATUS cameraStatus = CAMERA_STATUS.UNKNOWN;
            // An unknown ID, or a unit that is not a CS_Camera, ends the request with the tile
            // unchanged.
            DataMan.CS_Camera camera = DM.GetUnit((uint)cameraID) as DataMan.CS_Camera;
            if (camera == null)
                return;
            // A connected camera counts as VIDEO_OFF when its ViewOn flag is set or VideoOn is
            // false. For example, Connect with ViewOn gives VIDEO_OFF even when VideoOn is true.
            // Without the Connect flag the status is DISCONNECT.
            if ((camera.Status & DataMan.DeviceStatus.Connect) == DataMan.DeviceStatus.Connect)
            {
                cameraStatus = CAMERA_STATUS.CONNECT;
                if ((camera.Status & DataMan.DeviceStatus.ViewOn) == DataMan.DeviceStatus.ViewOn)
                {
                    cameraStatus = CAMERA_STATUS.VIDEO_OFF;
                }
                if (camera.VideoOn == false)
                {
                    cameraStatus = CAMERA_STATUS.VIDEO_OFF;
                }

            }
            else
            {
                cameraStatus = CAMERA_STATUS.DISCONNECT;
            }
            switch (cameraStatus)
            {
                case CAMERA_STATUS.UNKNOWN:
                    TileInfo.Instance.Init();
                    break;
                case CAMERA_STATUS.CONNECT:
                    if (Response != null)
                        Response(this, new UIEventArgs { Description = UI_RESPONSE.MEDIA_PLAYREADY });

                    TileInfo.Instance.CameraUID = (int)camera.UID;
                    TileInfo.Instance.Name = camera.Name2;
                    TileInfo.Instance.Status = TILE_STATUS.MEDIA_PLAYREADY;
                    TileInfo.Instance.VideoCodecType = 0;
                    TileInfo.Instance.TotalFrameCount = 0;
                    TileInfo.Instance.StreamType = streamType;

                    // Two sequence numbers are drawn. This one is recorded at once. The one below
                    // is sent with the request and recorded only if DM returns TRUE.
                    TileInfo.Instance.AddSeq(DataMan.Seq.Increment());

                    uint seq = DataMan.Seq.Increment();
                    int ret = DM.RequestMediaOpen((uint)TileInfo.Instance.CameraUID, TileInfo.Instance.StreamType, DataMan.CS_SystemTime.Zero, DataMan.CS_SystemTime.Zero, 0, -1, seq);
                    switch ((DataMan.TriState)ret)
                    {
                        case DataMan.TriState.INVALID:
                            // 여기서 처리가 실패했다면, Track.Status가 MEDIA_READY로 바뀐 이후이기 때문에,
                            // DM.RequestMediaOpen()에서 MEDIA_OPEN_NG(StatusFlag == MEDIA_READY) 메세지가 오지 않는다.
                            break;
                        case DataMan.TriState.TRUE:
                            TileInfo.Instance.AddSeq(seq);
                            break;
                        case DataMan.TriState.FALSE:
                            // MEDIA_STATUS가 CONNECT되지 않았다는 에러 메세지가 온다.
                            break;
                    }
                    break;

                case CAMERA_STATUS.DISCONNECT:
                    // Stores the camera ID and clears name, codec and frame count before the
                    // player is told, so no values from a previous stream remain.
                    TileInfo.Instance.CameraUID = (int)camera.UID;
                    TileInfo.Instance.Name = "";
                    TileInfo.Instance.Status = TILE_STATUS.DISCONNECTED;
                    TileInfo.Instance.VideoCodecType = 0;
                    TileInfo.Instance.TotalFrameCount = 0;

                    if (Response != null)
                        Response(this, new UIEventArgs { Description = UI_RESPONSE.MEDIA_DISCONNECTED });
                    break;

                case CAMERA_STATUS.COVERT:
                    break;

                case CAMERA_STATUS.VIDEO_OFF:
                    TileInfo.Instance.CameraUID = (int)camera.UID;
                    TileInfo.Instance.Name = "";
                    TileInfo.Instance.Status = TILE_STATUS.VIDEO_OFF;
                    TileInfo.Instance.VideoCodecType = 0;
                    TileInfo.Instance.TotalFrameCount = 0;

                    if (Response != null)
                        Response(this, new UIEventArgs { Description = UI_RESPONSE.MEDIA_VIDEO_OFF });
                    break;

                default:
                    TileInfo.Instance.Init();
                    break;
            }


        }

        public void RequestMediaClose()
        {
            if (DM == null)
                return;

            // Cleared first, so the pump thread stops pulling frames before the buffer is emptied
            // below.
            isRunning = false;

            uint seq = DataMan.Seq.Increment();
            int ret = DM.RequestMediaClose(seq);
            switch ((DataMan.TriState)ret)
            {
                case DataMan.TriState.INVALID:
                    // 여기서 처리가 실패했다면, Track.Status가 MEDIA_READY로 바뀐 이후이기 때문에,
                    // DM.RequestMediaClose()에서 MEDIA_CLOSE_NG(StatusFlag == MEDIA_READY) 메세지가 오지 않는다.
                    break;
                case DataMan.TriState.TRUE:
                    // 여기서 server로 message가 가서 응답이 오면 OnDeviceResponse()에서 TILE.Status = MEDIA_CLOSE_OK로 바꾼다.
                    TileInfo.Instance.AddSeq(seq);
                    break;
                case DataMan.TriState.FALSE:
                    break;
            }

            // The player is told the close succeeded, and the buffer is cleared, whatever DM
            // returned above.
            if (Response != null)
                Response(this, new UIEventArgs { Description = UI_RESPONSE.MEDIACLOSE_OK });
            ClearStreamBuffer();
        }

        void ClearStreamBuffer()
        {
            // Zeroing TotalFrameCount re-arms the pump's I-frame check. The next stream therefore
            // starts again at a key frame and raises MEDIAOPEN_OK once.
            TileInfo.Instance.VideoCodecType = 0;
            TileInfo.Instance.TotalFrameCount = 0;
            StreamBuffer.Instance.Clear();
        }

        public void Start()
        {
            if (isConnect)
                return;
            isConnect = true;
            // Resets the tile, including its recorded sequence numbers, before the close and open
            // requests add new ones.
            TileInfo.Instance.Init();
            RequestMediaClose();
            // Stream type 2 is passed as is; the open request stores it in TileInfo.StreamType.
            RequestMediaOpen((int)CameraUID, 2);
        }

        public void Stop()
        {
            // Only re-enables Start; the stream is not closed here.
            isConnect = false;
        }

        //H264 Code
        private void H264timer_Tick()
        {
            while (true)
            {
                if (DM == null)
                    continue;
                if (isRunning)
                {
                    try
                    {
                        // No frames are taken while the tile status is EMPTY, the value Init
                        // leaves.
                        if (TileInfo.Instance.Status == TILE_STATUS.EMPTY)
                            continue;

                        DataMan.VideoStream videoStream = DM.GetNextVideoFrame();
                        if (videoStream == null)
                            continue;

                        DataMan.CS_MEDIA_HEADER mediaHeader = videoStream.Header.MediaHeader;
                        // The body bytes become the frame payload, and frame_size is their length.
                        byte[] data = videoStream.Header.GetBody(false);

                        // FrameTime converts the header's millisecond stamp to 100 ns ticks, so 40
                        // ms becomes 400000. PrintTimeStamp and rec_time_high take the recording
                        // time as Unix seconds.
                        FrameInfo videoFrame = new FrameInfo
                        {
                            frame_size = (uint)data.Length,
                            frame_type = (byte)mediaHeader.FrameType,
                            codec_type = videoStream.VideoFormat,
                            frame_width = mediaHeader.Width,
                            frame_height = mediaHeader.Height,
                            Frame = data,
                            FrameTime = (long)mediaHeader.TimeStamp * TimeSpan.TicksPerMillisecond,
                            PrintTimeStamp = (long)mediaHeader.RecTime.UnixTimeStamp,
                            rec_time_high = (Int32)mediaHeader.RecTime.UnixTimeStamp,
                        };

                        // Until a frame has been counted, non-I-frames are dropped, because later
                        // frames cannot be decoded without a preceding key frame.
                        if (TileInfo.Instance.TotalFrameCount == 0)
                        {
                            if (videoFrame.frame_type != (byte)MPEG_FRAME_TYPE.XNSE_MPEG_IVOP)
                                continue;// I-Frame이어야 함.

                            TileInfo.Instance.VideoCodecType = videoFrame.codec_type;
                            // Data carries CameraUID, codec, width and height, in that order.
                            Response(this, new UIEventArgs { Description = UI_RESPONSE.MEDIAOPEN_OK, Data = new Int32[] { TileInfo.Instance.CameraUID, videoFrame.codec_type, videoFrame.frame_width, videoFrame.frame_height } });
                        }

                        TileInfo.Instance.TotalFrameCount++;
                        // 읽어들인 Frame을 Stream Buffer에 넣은 후 return 한다.
                        StreamBuffer.Instance.PutVideoFrame(videoFrame);
                    }
                    catch (Exception e)
                    {
                        // A failing frame is logged and skipped, and the loop keeps running.
                        DebugHelper.WriteLine("[H264timer_Tick]" + e.Message);
                        continue;
                    }
                }

                // This pause follows each queued frame and each pass while isRunning is false. The
                // continue branches above loop again without it.
                System.Threading.Thread.Sleep(2);

            }
        }         // H264 Timer End


    }             // SystemControl End
}                 // Namespace End
