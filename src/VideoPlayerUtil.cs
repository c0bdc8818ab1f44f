using UnityEngine;
using UnityEngine.Video;

/// <summary>The app's background video, played while the window has focus and paused while it has not.</summary>
public class VideoPlayerUtil : MonoBehaviour
{
    public static VideoPlayerUtil instance;

    [SerializeField] private VideoPlayer videoPlayer;

    private void Awake()
    {
        instance = this;
    }

    public void VideoPlay()
    {
        videoPlayer.Play();
    }

    /// <summary>Pauses the video; with stop it also goes back to the start.</summary>
    public void VideoPause(bool stop)
    {
        if (stop)
        {
            videoPlayer.Stop();
        }
        else
        {
            videoPlayer.Pause();
        }
    }
}
