using UnityEngine;

namespace MenuHandling.DialogBoxes
{
    /// <summary>
    /// A container that the dialog builder fills with texts, spacers, buttons and inner frames.
    /// Destroying its GameObject closes the dialog.
    /// </summary>
    public class UIBuilderFrame : MonoBehaviour
    {
    }
}
