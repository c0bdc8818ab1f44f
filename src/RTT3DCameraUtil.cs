/*
 * Switches a render-texture camera object and its effects object on and off by reference counting.
 * Callers register their instance ids to keep both active, and both are turned off when the last
 * id is removed. The static methods use copies of the Inspector references made in Start, so Start
 * must have run first. Render1Frame briefly activates both when nobody holds them, so that a
 * single frame gets rendered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RTT3DCameraUtil : MonoBehaviour {

    [SerializeField]
    public GameObject RTT3DCamera;
    [SerializeField]
    public GameObject RTT3DCameraEffects;

    static private GameObject RTT3DCameraStatic;
    static private GameObject RTT3DCameraEffectsStatic;

    public GameObject[] RTT3DLayers;

    private static RTT3DCameraUtil _instance;
    static public RTT3DCameraUtil instance { get { return _instance; } }
    private void Start()
    {
        RTT3DCameraStatic = RTT3DCamera;
        RTT3DCameraEffectsStatic = RTT3DCameraEffects;

        EnableRTTRenderLayers();
    }
    private void Awake()
    {
        SingletonInstanceCheck();
    }

    private void SingletonInstanceCheck()
    {
        // A second instance destroys its whole GameObject, and the first registered instance is
        // kept.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else _instance = this;
    }

    static List<int> subscribers = new List<int>();
    static public void EnableRTT3DCamera(int subscriberInstanceID)
    {
        // Adding an id that is already present does nothing, so each id counts once however often
        // it enables.
        if (!subscribers.Contains(subscriberInstanceID))
        {
            if (!RTT3DCameraStatic.activeSelf)
            {
                RTT3DCameraStatic.SetActive(true);
            }
            if (!RTT3DCameraEffectsStatic.activeSelf)
            {
                RTT3DCameraEffectsStatic.SetActive(true);
            }
            subscribers.Add(subscriberInstanceID);
        }
    }

    static public void DisableRTT3DCamera(int subscriberInstanceID)
    {
        if (subscribers.Contains(subscriberInstanceID))
        {
            subscribers.Remove(subscriberInstanceID);
            subscribers.TrimExcess();
            
            // The id is removed before the null check, so the count stays correct even if an
            // object has been destroyed.
            if(RTT3DCameraStatic == null || RTT3DCameraEffectsStatic == null) return;

            if (RTT3DCameraStatic.activeSelf && subscribers.Count == 0)
            {
                RTT3DCameraStatic.SetActive(false);
            }
            if (RTT3DCameraEffectsStatic.activeSelf && subscribers.Count == 0)
            {
                RTT3DCameraEffectsStatic.SetActive(false);
            }
        }
    }

    static bool _alreadyRenderingAFrame;
    static float _timeRenderCoroutineStarted;
    public static IEnumerator Render1Frame()
    {
        // Only one run at a time is allowed, but a flag older than 0.1 seconds is treated as stale
        // and overridden. For example, a run started at 5.0 s blocks further calls until 5.1 s.
        if(!_alreadyRenderingAFrame || (Time.time - _timeRenderCoroutineStarted > 0.1f))
        {
            _alreadyRenderingAFrame = true;
            _timeRenderCoroutineStarted = Time.time;
        }
        else
        {
            yield break;
        }

        if (subscribers.Count == 0)
        {
            RTT3DCameraStatic.SetActive(true);
            RTT3DCameraEffectsStatic.SetActive(true);

            // The objects stay active through two frame ends before being switched off again.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            if(subscribers.Count == 0) // Make sure noone enabled it in those few frames
            {
                RTT3DCameraStatic.SetActive(false);
                RTT3DCameraEffectsStatic.SetActive(false);
            }
        }

        _alreadyRenderingAFrame = false;
    }

    public void HandleRender1Frame()
    {
        // Static coroutines need a component to run on, so this starts it on this component.
        StartCoroutine(Render1Frame());
    }

    public void EnableRTTRenderLayers()
    {
        foreach (GameObject go in RTT3DLayers)
        {
            if (go == null) continue;

            go.SetActive(true);
        }
    }
}
