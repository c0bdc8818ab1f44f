// Stand-in for the Unity engine: ParticleSystem. It holds whether it plays and its start colour;
// no particles are simulated or drawn, so a stop ends the system at once.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private MinMaxGradient _startColor = new MinMaxGradient(new Color(1, 1, 1, 1));

        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Clear()
        {
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxGradient startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }
        }
    }
}
