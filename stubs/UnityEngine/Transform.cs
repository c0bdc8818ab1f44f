// Stand-in for the Unity engine: Transform and RectTransform, the object tree with local and
// world position, rotation and scale; a RectTransform also holds its size and anchors.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public int childCount => Children.Count;

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException here, while
            // Unity throws its own "Transform child out of bounds" exception.
            return Children[index];
        }

        public void SetAsLastSibling()
        {
            // A root transform is left where it is here, while Unity moves it to the end of the
            // scene's root objects.
            if (_parent == null)
            {
                return;
            }
            _parent.Children.RemoveAll(c => ReferenceEquals(c, this));
            _parent.Children.Add(this);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            _parent?.Children.RemoveAll(c => ReferenceEquals(c, this));
            _parent = newParent;
            _parent?.Children.Add(this);
            // Only world position and rotation are kept here, and localScale is left as it was,
            // while Unity also adjusts localScale to keep the world scale as near as it can.
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
            }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = _parent == null ? point : _parent.InverseTransformPoint(point);
            Vector3 local = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public void LookAt(Transform target)
        {
            Vector3 direction = target.position - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction);
            }
        }

        /// <summary>Hands this transform's place in the tree to a replacement (RectTransform).</summary>
        internal void MoveTo(Transform replacement)
        {
            replacement.localPosition = localPosition;
            replacement.localRotation = localRotation;
            replacement.localScale = localScale;
            replacement._parent = _parent;
            if (_parent != null)
            {
                _parent.Children[_parent.Children.FindIndex(c => ReferenceEquals(c, this))] = replacement;
            }
            foreach (Transform child in Children)
            {
                child._parent = replacement;
                replacement.Children.Add(child);
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    }
}
