/*
 * Component whose Start and Update do nothing, so it has no effect.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneH : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
