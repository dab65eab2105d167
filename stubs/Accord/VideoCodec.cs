// Stand-in for Accord.NET's FFMPEG video codec choice (Accord is served by no registry here).
namespace Accord.Video.FFMPEG
{
    public enum VideoCodec
    {
        Default,
    }
}
