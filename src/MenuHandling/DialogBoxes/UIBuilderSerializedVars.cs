using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;

namespace MenuHandling.DialogBoxes
{
    /// <summary>
    /// The scene's settings of the dialog system: where dialogs open and the default button
    /// texts. It also shows, on the main thread, what DialogBoxHandler queued.
    /// </summary>
    public class UIBuilderSerializedVars : SingletonMonoBehaviour<UIBuilderSerializedVars>
    {
        [SerializeField] public LocalizedString defaultOKText;
        [SerializeField] public Transform dialogParent;

        private void Awake()
        {
            DialogBoxHandler.SetMainThread();
        }

        private void Update()
        {
            DialogBoxHandler.ShowQueued();
        }
    }
}
