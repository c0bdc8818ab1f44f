/*
 * Keeps one live manager in the scene: Awake claims the static Instance or destroys a duplicate's
 * game object, Start resets global and sim data before starting SimConnect, and quitting stops it.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using UnityEngine;

public class GameDataManager : MonoBehaviour
{
    public static GameDataManager Instance { get; private set; }
    public bool enableGameData = false;

    void Awake()
    {
        SingletonInstanceCheck();
    }

    private void Start()
    {
        GlobalData.Initialize();
        GlobalSimData.Clear(0, false);
        SimConnect.Start();
    }

    void SingletonInstanceCheck()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    private void OnApplicationQuit()
    {
        SimConnect.Stop();
    }
}
