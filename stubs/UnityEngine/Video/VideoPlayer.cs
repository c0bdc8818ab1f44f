// Stand-in for the engine's video player: it keeps whether it plays; no video is decoded or shown.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Play()
        {
            isPlaying = true;
            isPaused = false;
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
        }
    }
}
