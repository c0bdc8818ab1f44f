// Stand-in for the Unity engine: the legacy Animation component and its clip states. The
// stand-in loads no clips, so an animation has no states and Play() finds nothing to play.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> _states = new List<AnimationState>();

        /// <summary>Plays the default clip; false when there is none.</summary>
        public bool Play()
        {
            return _states.Count > 0;
        }

        public IEnumerator GetEnumerator()
        {
            return _states.GetEnumerator();
        }
    }

    public class AnimationState
    {
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1;
    }
}
