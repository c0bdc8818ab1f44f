/*
 * Lets code that is not a MonoBehaviour start and stop coroutines through a host object that is
 * created on first use and kept across scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoroutineHandler : MonoBehaviour {
	private static CoroutineHandler instance;

	private static CoroutineHandler Instance {
		get {
			if (instance == null) {
				var gameObject = new GameObject("CoroutineHandler");
				DontDestroyOnLoad(gameObject);
                instance = gameObject.AddComponent<CoroutineHandler>();
			}
			return instance;
		}
	}

	public static Coroutine StartCoroutineExternal(IEnumerator coroutine) {
		return Instance.StartCoroutine(coroutine);
	}

	public static void StopCoroutineExternal(Coroutine coroutine) {
		Instance.StopCoroutine(coroutine);
	}
}
