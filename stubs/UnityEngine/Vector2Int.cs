// Stand-in for the Unity engine: Vector2Int, an integer pair (serialized as x and y).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
