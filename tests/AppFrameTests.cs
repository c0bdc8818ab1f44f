/*
 * Exercises the app's frame-driven pieces on the fixture's simulated engine. Most tests add or
 * build scene objects through Scene, advance time with RunFrames, and then assert on object state
 * or on the text gathered in Log. Static state such as singleton Instances and PointerReceiver's
 * lists lasts across those frames. The last test instead starts Player.exe under mono as a process
 * of its own, with the simulated devices named in an environment variable, and judges it by its
 * output, exit code and log file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Player;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Tests
{
    public class AppFrameTests : EngineFixture
    {
        /// <summary>
        /// An empty singleton type used only here, so the scene never sets its Instance and only
        /// this test's objects can take it.
        /// </summary>
        private class LateSingleton : SingletonMonoBehaviour<LateSingleton>
        {
        }

        [Fact]
        public void SingletonRegistrySetsInstancesAndDestroysSecondOnes()
        {
            SingletonManager manager = Scene.Add<SingletonManager>("SingletonManager");
            Assert.Same(manager, SingletonManager.Instance);

            // Made after the manager's Awake: its check waits for the manager's LateUpdate.
            LateSingleton first = Scene.Add<LateSingleton>("First");
            Assert.True(LateSingleton.Instance == null);
            RunFrames(1);
            Assert.Same(first, LateSingleton.Instance);

            LateSingleton second = Scene.Add<LateSingleton>("Second");
            RunFrames(1);
            // The duplicate is destroyed at the next check: Unity's == reports the component as
            // null while its GameObject is kept, and Instance stays with first.
            Assert.True(second == null);
            Assert.True(second.gameObject != null);
            Assert.Same(first, LateSingleton.Instance);
            Assert.Contains("is a singleton. You can only create one instance of it", Log.ToString());

            // An object destroyed before its queued check runs is skipped, so it takes no Instance.
            Object.Destroy(first);
            LateSingleton destroyedEarly = Scene.Add<LateSingleton>("DestroyedEarly");
            Object.Destroy(destroyedEarly);
            RunFrames(1);
            // With first destroyed and destroyedEarly skipped, nothing is left to take Instance,
            // so it reads as null.
            Assert.True(LateSingleton.Instance == null);
        }

        [Fact]
        public void DebugManagerCachesTheEnvironmentFlagsInAwake()
        {
            // Seeds the static flags opposite to what the simulated player reports, so the asserts
            // below show that Awake overwrote them.
            DebugManager.IsPlaying = false;
            DebugManager.IsEditor = true;
            Debug.isDebugBuild = true;
            Scene.Add<DebugManager>("DebugManager");
            // Changed after Awake: IsDebugging staying true shows the flag was read once in Awake,
            // not on each get.
            Debug.isDebugBuild = false;
            Assert.True(DebugManager.IsDebugging);
            Assert.True(DebugManager.IsPlaying);
            Assert.False(DebugManager.IsEditor);
        }

        /// <summary>
        /// Notes each point where the coroutine resumes: after a timed wait, at the end of that
        /// frame, and one frame later.
        /// </summary>
        private static IEnumerator Steps(List<string> steps)
        {
            steps.Add("start");
            yield return new WaitForSeconds(0.25f);
            steps.Add("after seconds");
            yield return new WaitForEndOfFrame();
            steps.Add("end of frame");
            yield return null;
            steps.Add("next frame");
        }

        [Fact]
        public void CoroutineHandlerRunsAndStopsCoroutinesOfPlainClasses()
        {
            var steps = new List<string>();
            // The steps up to the first yield run inside the start call, as with Unity's
            // StartCoroutine.
            CoroutineHandler.StartCoroutineExternal(Steps(steps));
            Assert.Equal(new[] { "start" }, steps);
            GameObject host = GameObject.FindObjectOfType<CoroutineHandler>().gameObject;
            // The 0.25 s wait outlasts two frames of the fixture's clock and ends in the third,
            // and the end-of-frame step then runs in that same frame.
            RunFrames(2);
            Assert.Equal(new[] { "start" }, steps);
            RunFrames(1);
            Assert.Equal(new[] { "start", "after seconds", "end of frame" }, steps);
            RunFrames(1);
            Assert.Equal("next frame", steps[3]);

            var stopped = new List<string>();
            Coroutine coroutine = CoroutineHandler.StartCoroutineExternal(Steps(stopped));
            // Stopped just after its first step, so none of the five frames resumes it.
            CoroutineHandler.StopCoroutineExternal(coroutine);
            RunFrames(5);
            Assert.Equal(new[] { "start" }, stopped);

            // A destroyed handler is made again on the next use.
            Object.Destroy(host);
            CoroutineHandler.StartCoroutineExternal(Steps(new List<string>()));
            Assert.NotSame(host, GameObject.FindObjectOfType<CoroutineHandler>().gameObject);
        }

        [Fact]
        public void PedalMapPresetsResetAndSliderHandleScales()
        {
            Scene.Build();
            RunFrames(1);
            resetColorMapPresets presets = Object.FindObjectOfType<resetColorMapPresets>();
            // Tints another preset's button red so that clicking preset 1 can be seen resetting it
            // to opaque white.
            presets.presetbtn2.image.color = new Color(1, 0, 0);
            presets.presetbtn1.onClick.Invoke();
            Assert.Equal(new Color(1, 1, 1, 1), presets.presetbtn2.image.color);

            PedalMapsSliderHandleHandler handle = Object.FindObjectOfType<PedalMapsSliderHandleHandler>();
            EventTrigger handleTrigger = handle.GetComponent<EventTrigger>();
            // Presses the handle through its EventTrigger; null event data is passed, and the
            // handler works with it.
            handleTrigger.OnPointerDown(null);
            RunFrames(1);
            // Partway after one frame, so the scale grows over several frames rather than jumping
            // to its target.
            Assert.InRange(handle.transformToScale.localScale.x, 1.01f, 1.49f);
            RunFrames(100);
            // Assert.Equal uses Vector3.Equals, which compares exactly rather than with the
            // tolerance of ==, so the scale must settle on exactly 1.5, not merely near it.
            Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), handle.transformToScale.localScale);
            handleTrigger.OnPointerUp(null);
            RunFrames(100);
            Assert.Equal(1f, handle.transformToScale.localScale.x);
        }

        /// <summary>A UI object of the rendered UI that notes the pointer messages reaching it.</summary>
        private class PointerReceiver : MonoBehaviour
        {
            public static readonly List<string> Heard = new List<string>();
            public static readonly List<float> DragX = new List<float>();

            private void OnPointerDown(PointerEventData data) => Heard.Add(name + " down");
            private void OnPointerClick(PointerEventData data) => Heard.Add(name + " click");
            private void OnBeginDrag(PointerEventData data) => Heard.Add(name + " begin drag");
            /// <summary>
            /// Drag messages keep the pointer's x instead of a name, so the test can check that the
            /// drag follows the mouse.
            /// </summary>
            private void OnDrag(PointerEventData data) => DragX.Add(data.position.x);
            private void OnEndDrag(PointerEventData data) => Heard.Add(name + " end drag");
            private void OnPointerUp(PointerEventData data) => Heard.Add(name + " up");
        }

        /// <summary>One frame with the mouse at x over the given UI object (none: over nothing).</summary>
        private static void Mouse(float x, bool held, GameObject over)
        {
            Input.mousePosition = new Vector3(x, 500);
            Input.mouseButtonsHeld[0] = held;
            // Cleared first so that only the given object, if any, is under the pointer this
            // frame.
            EventSystem.current.pointerHits.Clear();
            if (over != null)
            {
                EventSystem.current.pointerHits.Add(over);
            }
            RunFrames(1);
        }

        [Fact]
        public void MouseOnTheRenderedUiPressesDragsAndClicksAsUnitysEventSystemDoes()
        {
            Scene.Build();
            RunFrames(1);
            Transform canvas = Object.FindObjectsOfType<Canvas>().Single(c => c.name == "CanvasRTT").transform;
            GameObject button = Scene.Add<PointerReceiver>("Button", parent: canvas).gameObject;
            GameObject other = Scene.Add<PointerReceiver>("Other", parent: canvas).gameObject;
            PointerReceiver.Heard.Clear();
            PointerReceiver.DragX.Clear();

            // Pressed over nothing and released over the other object: nothing was pressed, so nothing is sent.
            Mouse(100, true, null);
            Mouse(100, true, other);
            Mouse(100, false, other);
            Assert.Empty(PointerReceiver.Heard);
            Assert.DoesNotContain("NullReferenceException", Log.ToString());

            // Pressed on the button, dragged right onto the other and released there: the drag is the button's, with no click.
            Mouse(100, true, button);
            Mouse(400, true, other);
            Mouse(700, true, other);
            Mouse(700, false, other);
            // Traced: the press over the button gives down, moving while held starts the drag, and
            // releasing over the other ends it and gives up to the button, with no click.
            Assert.Equal(new[] { "Button down", "Button begin drag", "Button end drag", "Button up" }, PointerReceiver.Heard);
            // Two drag messages with rising x, as the mouse moves right; the values are printed if
            // the check fails.
            Assert.True(PointerReceiver.DragX.Count == 2 && PointerReceiver.DragX[0] < PointerReceiver.DragX[1], string.Join(" ", PointerReceiver.DragX));

            // A click on release over the button; a release over nothing still ends the press.
            PointerReceiver.Heard.Clear();
            Mouse(100, true, button);
            Mouse(100, false, button);
            Mouse(100, true, button);
            Mouse(100, true, null);
            Mouse(100, false, null);
            // Traced: a press and a release over the button give down, up and click; the second
            // press gives down, moving off while held sends nothing, and the release over nothing
            // gives up without a click.
            Assert.Equal(new[] { "Button down", "Button up", "Button click", "Button down", "Button up" }, PointerReceiver.Heard);
        }

        [Fact]
        public void BillboardUnderATurnedParentKeepsItsLockedAngleInTheSpaceItLocksIn()
        {
            Scene.Build();
            Billboard label = Object.FindObjectOfType<Billboard>();
            Transform stand = new GameObject("LabelStand").transform;
            // A turned parent makes local and world angles differ, so the test can tell which
            // space the lock keeps.
            stand.eulerAngles = new Vector3(30, 90, 0);
            label.transform.SetParent(stand);
            label.transform.position = new Vector3(0, 1, 5);
            label.lockY = true;
            foreach (bool local in new[] { false, true })
            {
                label.UseLocalSpace = local;
                label.transform.localEulerAngles = new Vector3(0, 20, 0);
                // Reads the yaw in the space the billboard works in; one frame of its update must
                // leave that angle unchanged to two decimal places.
                float before = local ? label.transform.localEulerAngles.y : label.transform.eulerAngles.y;
                RunFrames(1);
                Assert.Equal(before, local ? label.transform.localEulerAngles.y : label.transform.eulerAngles.y, 2);
            }
        }

        [Fact]
        public void PlayerWithDevicesQuitsAtTheEndOfInputAndWritesTheLog()
        {
            // As the README starts it, with the warning accepted so that the wheelbase's LEDs stream while it quits.
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            string logFile = Path.Combine(Application.persistentDataPath, "RaceHubLog.txt");
            // Deleted first, so File.Exists at the end proves this run wrote the log.
            File.Delete(logFile);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Player.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.EnvironmentVariables[SimulatedHardware.SimulatedDevices.EnvironmentVariable] = "Forte,ForteFormula,ForteWheelbase";
            using (Process player = Process.Start(start))
            {
                // Both streams are read while waiting, so the 30 s bounds hold and a full pipe can't stall the player.
                var output = new LogWriter();
                player.OutputDataReceived += (sender, e) => output.WriteLine(e.Data);
                player.BeginOutputReadLine();
                var errors = player.StandardError.ReadToEndAsync();
                // Allows up to 30 s for the wheelbase to report its connection in the output.
                bool connected = Wait(() => output.ToString().Contains("Forte Wheelbase connected"), 30);
                // Closing standard input is the end of input after which the player is expected to
                // quit.
                player.StandardInput.Close();
                bool exited = player.WaitForExit(30000);
                if (!exited)
                {
                    player.Kill();
                }
                // Waits for the last lines of the output too.
                player.WaitForExit();
                Assert.True(connected && exited, output.ToString());
                // An exception that ends a device thread during the quit is logged and the quit goes on.
                Assert.True(player.ExitCode == 0, errors.Result);
                Assert.Contains("--- Running Quit Actions ---", output.ToString());
                Assert.Contains("Player stopped", output.ToString());
                Assert.True(File.Exists(logFile));
            }
        }
    }
}
