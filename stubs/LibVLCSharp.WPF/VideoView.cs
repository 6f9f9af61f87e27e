// Stand-in for VideoView from LibVLCSharp.WPF, which no registry here serves. The real one is a video
// surface, a renderer; this one draws no video. It only shows its content and holds the player.
using System.Windows.Controls;
using LibVLCSharp.Shared;

namespace LibVLCSharp.WPF
{
    /// <summary>
    /// Shows its content (the window's empty-state panel) in place of the video.
    /// </summary>
    public class VideoView : ContentControl
    {
        public MediaPlayer? MediaPlayer { get; set; }
    }
}
