/*
 * Wraps one camera that renders into a RenderTexture and reads its pixels back from the GPU
 * without blocking. Each render reserves one of two buffer slots and asks for an async readback
 * into it. On success, the slot index goes to the registered actions, and the slot is freed when
 * the readback finishes. When rendering is not allowed, the pending coroutine is stopped and the
 * actions are re-run with the last slot index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServicesAndManagers;
using StaticScripts;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class CameraRendererCamera {
	[SerializeField] private Camera camera;
	[SerializeField] public RenderTexture renderTexture;
	[SerializeField] public CameraRendererCameraIdentifier identifier;

	public RenderMethod renderMode;

	public bool renderAllowed = true;

	public CameraRendererCameraBuffer buffer = new();
	/// <summary>
	/// Slot index last handed to the actions, replayed when rendering is disallowed.
	/// </summary>
	private int lastBufferIndex;

	private Coroutine renderCoroutine;
	private List<Action<CameraRendererCamera, int>> asyncRenderActions = new();

	public void Render() {
		if (camera == null) {
			return;
		}

		if (!buffer.nativeArraysSetup) {
			// Buffers hold one Color32 per texel, e.g. 256 x 128 gives 32768 entries, and are
			// allocated only once.
			buffer.Setup(renderTexture.height * renderTexture.width);
		}
		
		camera.Render();
	}

	public void EnableCameraState(bool state) {
		camera.enabled = state;
	}

	public bool CompareCamera(Camera cam) {
		return cam == camera;
	}

	public void RenderToTexture2DAsync() {
		void RunAsyncRenderActions(int index) {
			lastBufferIndex = index;
			asyncRenderActions.RunActionListWithArguments(this, index);
		}
		
		if (!buffer.nativeArraysSetup) {
			buffer.Setup(renderTexture.height * renderTexture.width);
		}
		
		if (renderAllowed) {
			camera.Render();
			renderCoroutine = CoroutineHandler.StartCoroutineExternal(GetTextureFromGPU(RunAsyncRenderActions));
		}
		else {
			if (renderCoroutine != null) {
				CoroutineHandler.StopCoroutineExternal(renderCoroutine);
			}
			// Flags are cleared so the next allowed render can take a slot.
			buffer.ClearBusyFlags();
			RunAsyncRenderActions(lastBufferIndex);
		}
	}

	//Can be raw calculated, just requires a bit more work when calculating distance (used 2D tex only)
	//https://stackoverflow.com/questions/64922416/uses-a-shader-and-texture-creates-a-heightmap-on-the-gpu-and-passes-it-back/65557831#65557831
	private IEnumerator GetTextureFromGPU(Action<int> readbackAction) {
		//Coroutile ends old in tick, and must be recalled. Add Attribute [ExecuteAlways] for tick mode at object if needed
		yield return new WaitForEndOfFrame();

		// If both slots are still waiting on earlier readbacks, this readback is skipped and the
		// actions are not run for it.
		var available = buffer.GetCurrentlyAvailableArray();
		
		if(available == -1) {
			yield break;
		}

		NativeArray<Color32> nativeArray = buffer.GetNativeArray(available);
		AsyncGPUReadback.RequestIntoNativeArray(ref nativeArray, renderTexture, 0,
			request => {
				if (!request.hasError) {
					readbackAction.Invoke(available);
				}
				// Freed even on error, so a failed readback does not keep the slot reserved.
				buffer.arrayBusy[available] = false;
			});
	}

	public void AddAsyncRenderAction(Action<CameraRendererCamera, int> action) {
		asyncRenderActions.Add(action);
	}

	public void SetRenderAllowedState(bool state) {
		renderAllowed = state;
	}
}

public class CameraRendererCameraBuffer {
	/// <summary>
	/// Busy flags for the two readback slots. A slot is reserved by GetNativeArray and freed by the
	/// readback callback or ClearBusyFlags.
	/// </summary>
	public bool[] arrayBusy = new bool[2];
	
	private NativeArray<Color32> nativeArray0;
	private NativeArray<Color32> nativeArray1;
	private NativeArray<Color32> nativeArrayDump;
	
	public bool nativeArraysSetup = false;

	public void Setup(int arraySize) {
		nativeArray0 = new NativeArray<Color32>(arraySize, Allocator.Persistent);
		nativeArray1 = new NativeArray<Color32>(arraySize, Allocator.Persistent);
		nativeArrayDump = new NativeArray<Color32>(arraySize, Allocator.Persistent);

		nativeArraysSetup = true;
	}
	
	public int GetCurrentlyAvailableArray() {
		if (!arrayBusy[0]) {
			return 0;
		}
		
		if (!arrayBusy[1]) {
			return 1;
		}

		return -1;
	}

	public NativeArray<Color32> GetNativeArray(int index) {
		if (index == 0) {
			arrayBusy[0] = true;
			return nativeArray0;
		}

		if (index == 1) {
			arrayBusy[1] = true;
			return nativeArray1;
		}
		
		// Any other index returns the spare array without reserving anything.
		return nativeArrayDump;
	}

	public void ClearBusyFlags() {
		for (int i = 0; i < arrayBusy.Length; i++) {
			arrayBusy[i] = false;
		}
	}
}
