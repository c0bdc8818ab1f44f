/*
 * Drives offscreen rendering for a serialized set of cameras in two modes. SYNC cameras all render
 * together in one director pass. TICK cameras are spread across syncCount groups, and one group
 * renders per director callback. A post-render hook collects finished cameras and, once a full
 * count is reached, runs that mode's done actions. UpdateRenderingCamSetup builds the groups and
 * counts, so it must run before the director callbacks index them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServicesAndManagers;
using StaticScripts;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class CameraRenderer : SingletonMonoBehaviour<CameraRenderer> {
	/// <summary>
	/// One list per sync slot. The tick callback picks group currentSync % syncCount, e.g.
	/// currentSync 7 with syncCount 3 renders group 1.
	/// </summary>
	private List<List<CameraRendererCamera>> tickCameraOffsets = new();

	[SerializeField] private List<CameraRendererCamera> cameras;
	private List<Camera> camerasDoneRenderingTick = new();
	private List<Camera> camerasDoneRenderingSync = new();
	/// <summary>
	/// Number of SYNC cameras allowed to render, i.e. how many post-renders complete a sync pass.
	/// tickCams is the total of TICK cameras over every group.
	/// </summary>
	private int syncCams;
	private int tickCams;
	[SerializeField] private bool renderWithDirector = true;

	private List<Action> renderDoneActionsTick = new();
	private List<Action> renderDoneActionsSync = new();
	private TimeDeltaTool timeDeltaTool = new();
	private bool renderCoroutineRunning;
	private int syncCount;

	private void Start() {
		// Fires for every camera that renders, so RunRenderDoneActions matches each one against
		// the serialized cameras.
		Camera.onPostRender += RunRenderDoneActions;

		UpdateRenderingCamSetup();

		if (renderWithDirector) {
			DeviceRenderingDirector.AddRenderAction(() => { RenderCameras(cameras, RenderMethod.SYNC); });
			DeviceRenderingDirector.AddRenderAlwaysAction(currentSync => {
				RenderCameras(tickCameraOffsets[currentSync % syncCount], RenderMethod.TICK);
			});
		}
	}

	public static void UpdateRenderingCamSetup() {
		Instance.syncCount = DeviceRenderingDirector.GetSyncCount();
		// Clamped to 1 so the modulo in the tick callback and in SetRenderingCamAmounts never
		// divides by zero.
		if (Instance.syncCount < 1) {
			Instance.syncCount = 1;
		}
		Instance.SetRenderingCamAmounts();
	}

	private void SetRenderingCamAmounts() {
		syncCams = 0;
		tickCams = 0;

		tickCameraOffsets.Clear();
		for (var i = 0; i < syncCount; i++) {
			tickCameraOffsets.Add(new List<CameraRendererCamera>());
		}

		// Round-robin placement: with syncCount 3 and TICK cameras A, B, C, D in order, the groups
		// become [A, D], [B], [C]. Camera components are disabled so they render only through
		// explicit Render calls.
		foreach (var camera in cameras) {
			//Disable all camera rendering until manually started later
			camera.EnableCameraState(false);

			// A SYNC camera that may not render never post-renders, so it is not waited for.
			if (camera.renderMode == RenderMethod.SYNC && camera.renderAllowed) {
				syncCams++;
			}
			else if (camera.renderMode == RenderMethod.TICK && syncCount != 0) {
				//Places them into separate lists based on syncCount so they are spread out inside different syncCount
				tickCameraOffsets[tickCams % syncCount].Add(camera);

				tickCams++;
			}
		}
	}

	private void RenderCameras(List<CameraRendererCamera> cams, RenderMethod method) {
		// A non-empty sync list means some SYNC cameras of the previous pass have not yet
		// post-rendered, so a new pass is refused.
		if (camerasDoneRenderingSync.Count != 0 && method == RenderMethod.SYNC) {
			Debug.LogError("Attempted to sync render before last sync render was done.");
			return;
		}

		foreach (var camera in cams) {
			// The SYNC pass receives the whole camera list, so this filter is what drops TICK
			// cameras from it.
			if (camera == null || !camera.renderMode.Equals(method)) {
				continue;
			}

			camera.RenderToTexture2DAsync();
		}
	}

	private void RunRenderDoneActions(Camera cam) {
		foreach (var camera in cameras) {
			//If camera stopped rendering, add it into finished cams so it won't anymore be waited
			if (camera.CompareCamera(cam)) {
				if (camera.renderMode == RenderMethod.SYNC || !camera.renderAllowed) {
					camerasDoneRenderingSync.Add(cam);
				}
				else if (camera.renderMode == RenderMethod.TICK || !camera.renderAllowed) {
					camerasDoneRenderingTick.Add(cam);
				}
			}
		}

		// Done actions fire only when the collected count equals the expected count, and the list
		// is then cleared for the next pass. Counts are list lengths, not distinct cameras.
		if (syncCams > 0 && camerasDoneRenderingSync.Count == syncCams) {
			camerasDoneRenderingSync.Clear();
			ActionUtil.RunActionList(renderDoneActionsSync);
		}

		// tickCams covers all groups while each tick renders one group, so this total is reached
		// only after post-renders from several ticks add up.
		if (tickCams > 0 && camerasDoneRenderingTick.Count == tickCams) {
			camerasDoneRenderingTick.Clear();
			ActionUtil.RunActionList(renderDoneActionsTick);
		}
	}

	public static void AddRenderDoneActionTick(Action action) {
		Instance.renderDoneActionsTick.Add(action);
	}

	public static void AddRenderDoneActionSync(Action action) {
		Instance.renderDoneActionsSync.Add(action);
	}

	public static void AddAsyncRenderAction(Action<CameraRendererCamera, int> action,
		CameraRendererCameraIdentifier identifier) {
		// Only the first camera with a matching identifier receives the action; with no match
		// nothing is added.
		foreach (var camera in Instance.cameras) {
			//Identifier based on serialized elements
			if (camera.identifier == identifier) {
				camera.AddAsyncRenderAction(action);
				return;
			}
		}
	}

	/// <summary>
	/// Returns CameraRendererCamera element, or null with wrong identifier input
	/// </summary>
	public static CameraRendererCamera GetCameraRendererCamera(CameraRendererCameraIdentifier identifier)
		=> Instance.cameras.FirstOrDefault(camera => camera.identifier == identifier);

	public static void SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier identifier, bool state) {
		SetRenderAllowedStateForCameras(new List<CameraRendererCameraIdentifier> {identifier}, state);
	}

	public static void SetRenderAllowedStateForCameras(List<CameraRendererCameraIdentifier> identifiers, bool state) {
		foreach (var camera in Instance.cameras) {
			if (identifiers.Contains(camera.identifier)) {
				camera.SetRenderAllowedState(state);
			}
		}
		
		// Recounted because syncCams includes only allowed SYNC cameras. This also disables every
		// camera component again.
		Instance.SetRenderingCamAmounts();
	}
}
