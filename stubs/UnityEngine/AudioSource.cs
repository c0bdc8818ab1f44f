// Stand-in for the engine's audio: a source plays its clip, a blank placeholder that makes no
// sound and lasts as long as its length; nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioSource : Behaviour
    {
        private float _playStartTime = float.NegativeInfinity;

        public AudioClip clip = new AudioClip { name = "Placeholder" };
        public bool loop;
        public float volume = 1f;

        public bool isPlaying => enabled && (loop ? !float.IsNegativeInfinity(_playStartTime) : Time.time - _playStartTime < (clip?.length ?? 0));

        public void Play()
        {
            _playStartTime = Time.time;
        }

        public void Stop()
        {
            _playStartTime = float.NegativeInfinity;
        }
    }
}
