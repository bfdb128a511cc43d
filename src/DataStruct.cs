/*
 * Enumerations shared by the viewer: camera and tile connection states, media codec identifiers
 * grouped into numbered ranges for video and audio, MPEG frame types and UI response codes. Of
 * these, only CodecType is used by the stream source, where MEDIA_CODEC_H264 is the only value
 * that yields a stream.
 */
using System;

namespace RenvoLin
{
    public enum CAMERA_STATUS
    {
        UNKNOWN = 0, // 0
        /// <summary>
        /// Members without an explicit value count up from the previous one, so CONNECT is 1 and
        /// VIDEO_OFF is 4.
        /// </summary>
        CONNECT,
        DISCONNECT,
        COVERT,
        VIDEO_OFF,
    }

    // Media Codec Type
    public enum CodecType
    {
        MEDIA_CODEC_UNKNOWN = 0,
        /********************** MJPEG ***********************/
        MEDIA_CODEC_JPEG = 1,
        MEDIA_CODEC_MJPEG = 2,
        MEDIA_CODEC_MPEG = 3,
        MEDIA_CODEC_MPEG_ASP = 4,



        /**************** PENTA 17 -> 64 *******************/
        MEDIA_CODEC_MPEG_PENTA = 17,
        MEDIA_CODEC_MPEG_SOLO = 18,
        /// <summary>
        /// This is the only codec for which VideoMediaStreamSource describes a stream and delivers
        /// samples.
        /// </summary>
        MEDIA_CODEC_H264 = 19,


        /***************** Use by Silverlight ***********/
        MEDIA_CODEC_SILVERLIGHT_NOT = 20,




        /****************** AUDIO **********************/
        MEDIA_CODEC_PCM = 65,
        MEDIA_CODEC_ADPCM = 66,
        MEDIA_CODEC_G711_PENTA = 67,
        MEDIA_CODEC_G711_IPCAM = 68,
        MEDIA_CODEC_G723_SOLO = 69,
        MEDIA_CODEC_G726_4XXX = 70,
        MEDIA_CODEC_G726_504X = 71,




        /******************* V1 :RESERVED AUDIO CODEC FOR BACKWARD BACKWARD COMPATIBILITY **************/
        MEDIA_CODEC_ADPCM_IMA = 72,
        MEDIA_CODEC_G723_SVR = 80,
        MEDIA_CODEC_PCM_WESP = 81,

        MEDIA_CODEC_G726_SNR = 82,
        MEDIA_CODEC_G711U_HISILICON = 84,
        /// <summary>
        /// Every value here is explicit, so listing 73 after 84 changes nothing; it still falls
        /// between ADPCM_IMA (72) and G723_SVR (80).
        /// </summary>
        MEDIA_CODEC_G726_VER = 73,
    }

    public enum MPEG_FRAME_TYPE
    {
        XNSE_MPEG_UNKNOWN = 0,
        XNSE_MPEG_IVOP = 1,
        XNSE_MPEG_PVOP = 2,
        XNSE_MPEG_BVOP = 3,
        XNSE_BACKUP_END = 4
    }

    public enum TILE_STATUS
    {
        EMPTY = 0,             // tile does not have any source
        MEDIA_OK = 1,          // dataman data set
        /// <summary>
        /// Takes the value 2, so MEDIA_PLAYREADY is 3 and VIDEO_OFF is 4.
        /// </summary>
        DISCONNECTED,          // connection closed by device
        MEDIA_PLAYREADY,       // media codec is ready
        VIDEO_OFF
    }

    public enum UI_RESPONSE
    {
        None = 0,
        MEDIAOPEN_OK = 1,
        MEDIACLOSE_OK = 2,
        MEDIA_DISCONNECTED = 3,
        MEDIA_VIDEO_OFF = 4,
        MEDIA_PLAYREADY = 5,
    }

}
