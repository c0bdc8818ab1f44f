// Stand-in for the Unity engine (UnityEngine.Random).
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        /// <summary>An int from min up to, but not including, max.</summary>
        public static int Range(int min, int max)
        {
            lock (Generator)
            {
                return max <= min ? min : Generator.Next(min, max);
            }
        }
    }
}
