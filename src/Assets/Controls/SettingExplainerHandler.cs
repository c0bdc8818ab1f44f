using UnityEngine;

namespace Assets.Controls
{
    /// <summary>
    /// A setting row with its explanation; dropdownObject is the row's control, holding a
    /// DropDownMenuHandler.
    /// </summary>
    public class SettingExplainerHandler : MonoBehaviour
    {
        public GameObject dropdownObject;
    }
}
