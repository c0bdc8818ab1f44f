using UnityEngine;

/// <summary>
/// Panel that handles the pedal debug visuals
/// </summary>
public class PanelPedalDebugHandler : MonoBehaviour
{
    [SerializeField] private ModelHandlerPedals pedalModelHandler;

    private void OnEnable()
    {
        // Hides the pedal model whenever this debug panel is shown.
        pedalModelHandler.PedalModelSetActive(false);
    }
}
