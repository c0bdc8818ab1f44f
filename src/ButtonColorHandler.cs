using UnityEngine;

/// <summary>
/// Button colours of the pedal graph editor. The pedal maps mediator only hands it on to the
/// editor; nothing calls a member of it yet.
/// </summary>
public class ButtonColorHandler : MonoBehaviour
{
}
