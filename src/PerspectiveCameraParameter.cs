/*
 * Value-type bundle of camera and video-output settings: camera code, step mode, field of view in
 * degrees, FarViewDistance, metres per frame, and the frame size, rate, codec and bit rate of the
 * video.
 */
namespace Talrodex.Core
{
    /// <summary>
    /// 透视相机参数
    /// </summary>
    public struct PerspectiveCameraParameter
    {
        /// <summary>
        /// 相机编码
        /// </summary>
        public PerspectiveCameraCode CameraCode { get; set; }
        /// <summary>
        /// 自动步长
        /// </summary>
        public bool AutoStep { get; set; }
        /// <summary>
        /// 相机视角（度）
        /// </summary>
        public int FOV { get; set; }
        /// <summary>
        /// 相隔多少米里程步进一次
        /// </summary>
        public double FarViewDistance { get; set; }
        /// <summary>
        /// 帧速（米/帧）
        /// </summary>
        public double FrameSpeed { get; set; }

        /// <summary>
        /// 视频宽度
        /// </summary>
        public int FrameWidth { get; set; }
        /// <summary>
        /// 视频高度
        /// </summary>
        public int FrameHeight { get; set; }
        /// <summary>
        /// 视频码率
        /// </summary>
        public int FrameRate { get; set; }
        /// <summary>
        /// 视频编码格式
        /// </summary>
        public Accord.Video.FFMPEG.VideoCodec Codec { get; set; }
        /// <summary>
        /// 视频比特率
        /// </summary>
        public int BitRate { get; set; }

        /// <summary>
        /// Sets every property. Defaults are 0.04 m per frame, FarViewDistance 15, a 60° view, and
        /// 1920 × 1080 video at FrameRate 25 and bit rate 30,000,000. AutoStep is always set to
        /// true. At 0.04 m per frame, one metre of mileage takes 1 / 0.04 = 25 frames. A value made
        /// with default or new PerspectiveCameraParameter() skips this constructor, leaving
        /// AutoStep false and every number 0.
        /// </summary>
        public PerspectiveCameraParameter(PerspectiveCameraCode code,
            double frameSpeed = 0.04d,
            double farViewDistance = 15,
            int fov = 60,
            int frameWidth = 1920,
            int frameHeight = 1080,
            int frameRate = 25,
            Accord.Video.FFMPEG.VideoCodec codec = Accord.Video.FFMPEG.VideoCodec.Default,
            int bitRate = 30000000)
        {
            CameraCode= code;
            FarViewDistance = farViewDistance;
            FOV = fov;
            FrameSpeed = frameSpeed;
            FrameWidth = frameWidth;
            FrameHeight = frameHeight;
            FrameRate = frameRate;
            Codec = codec;
            BitRate = bitRate;
            AutoStep = true;
        }
    }
}
