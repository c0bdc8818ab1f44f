using UnityEngine;

/// <summary>
/// Simple fixed function component to handle slider handle effects for pedal pressure and rudder graphs.
/// </summary>
public class PedalMapsSliderHandleHandler : MonoBehaviour
{
    /// <summary>
    /// Fraction Slerp moves toward the target each frame. The step depends on frame rate, not time.
    /// </summary>
    public float scaleFactor = 0.05f;
    public float scaleClosenessBeforeStopping = 0.01f; // proximity test before stopping the scaling
    public float scaleUpScale;
    public float scaleDownScale;
    public RectTransform transformToScale; // The game object the rect transform is attached to

    private bool scaleDirection; // true for up false for down
    private bool scaleActive;
    private Vector3 scaleUpScaleVector; // keep scale up vector to prevent garbage spawning
    private Vector3 scaleDownScaleVector; // keep scale down vector to prevent garbage spawning

    private void Start()
    {
        // Cache these scaling values so we don't need to instantiate a new Vector3 every 
        // frame,which is expensive.
        scaleUpScaleVector = new Vector3(scaleUpScale, scaleUpScale, scaleUpScale);
        scaleDownScaleVector = new Vector3(scaleDownScale, scaleDownScale, scaleDownScale);
    }

    /// <summary>
    /// Will scale the handle up to the preset size from the inspector.
    /// </summary>
    public void ScaleUp()
    {
        // Calling the opposite method mid-animation just reverses direction from the current
        // scale.
        scaleDirection = true;
        scaleActive = true;
    }

    /// <summary>
    /// Will scale the handle down to the preset size from the inspector.
    /// </summary>
    public void ScaleDown()
    {
        scaleDirection = false;
        scaleActive = true;
    }

    /// <summary>
    /// Triggers the scaling of the slider handles. Handles have to get set by marking the class
    /// parameters in the inspector.
    /// </summary>
    private void Update()
    {
        if (scaleActive)
        {
            if (scaleDirection)
            {
                //update the value
                transformToScale.localScale = Vector3.Slerp(transformToScale.localScale, scaleUpScaleVector, scaleFactor);

                //close enough
                if (transformToScale.localScale.x > (scaleUpScale - scaleClosenessBeforeStopping))
                {
                    scaleActive = false;
                    transformToScale.localScale = scaleUpScaleVector;
                }
            }
            else
            {
                //update the value
                transformToScale.localScale = Vector3.Slerp(transformToScale.localScale, scaleDownScaleVector, scaleFactor);

                //close enough
                if (transformToScale.localScale.x < (scaleDownScale + scaleClosenessBeforeStopping))
                {
                    scaleActive = false;
                    transformToScale.localScale = scaleDownScaleVector;
                }
            }
        }
    }
}
