// Stand-in for the Unity engine: serialization and inspector attributes and the serialization
// callback.
using System;

namespace UnityEngine
{
    /// <summary>Like Unity's, it may stand on any declaration; only fields are serialized.</summary>
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute
    {
    }

    /// <summary>Inspector spacing above a field; no inspector here.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
