using UnityEngine;
using UnityEngine.UI;

namespace Assets.Controls
{
    /// <summary>
    /// A button among the items it folds: a click shows or hides its sibling items under the
    /// parent given to Init.
    /// </summary>
    public class FoldoutMenuButton : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private bool _foldOutState;

        private Transform _foldoutParent;

        public void Init(Transform foldoutParent)
        {
            _foldoutParent = foldoutParent;
            _button.onClick.AddListener(OnClick);
        }

        /// <summary>True while the items are folded away (hidden).</summary>
        public bool GetFoldOutState()
        {
            return _foldOutState;
        }

        public void SetAsLastSibling()
        {
            transform.SetAsLastSibling();
        }

        private void OnClick()
        {
            _foldOutState = !_foldOutState;
            for (int i = 0; i < _foldoutParent.childCount; i++)
            {
                Transform child = _foldoutParent.GetChild(i);
                if (child != transform)
                {
                    child.gameObject.SetActive(!_foldOutState);
                }
            }
        }
    }
}
