/*
 * Dialog requests go through RunOnMainThread. On the thread recorded by SetMainThread they are
 * built at once; on any other thread they join a concurrent queue that ShowQueued drains each
 * frame. Building a dialog means SpawnDialogFrame creating a frame under the scene's dialog parent
 * and making it the builder's current frame, after which builder calls fill that frame. Each
 * button destroys its frame and then runs the caller's action. Notifications wait in a second
 * queue; ShowQueued keeps one on screen until its end time, then destroys it and shows the next.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using QuavaVex.Services;
using UnityEngine;
using UnityEngine.Localization;
using Object = UnityEngine.Object;

namespace MenuHandling.DialogBoxes
{
    /// <summary>
    /// Opens the app's dialogs and notifications. A call from a worker thread, or before the
    /// dialog system has started, is queued and shown on the main thread. Notifications are shown
    /// one at a time, each for its duration.
    /// </summary>
    public static class DialogBoxHandler
    {
        /// <summary>
        /// Concurrent because worker threads enqueue while the main thread dequeues.
        /// </summary>
        private static readonly ConcurrentQueue<Action> MainThreadQueue = new ConcurrentQueue<Action>();
        /// <summary>
        /// A plain queue is enough here, since it is only touched by actions that run on the main
        /// thread.
        /// </summary>
        private static readonly Queue<(string Name, string Message, float Duration)> Notifications = new Queue<(string, string, float)>();
        /// <summary>
        /// Starts at -1, so until SetMainThread runs, every call takes the queued path.
        /// </summary>
        private static int _mainThreadId = -1;
        private static GameObject _notification;
        /// <summary>
        /// Time.time after which the current notification may be replaced.
        /// </summary>
        private static float _notificationEndTime;

        public static void SpawnConfirmationDialog(string title, string text, string okText = null, Action onOk = null)
        {
            RunOnMainThread(() =>
            {
                UIBuilderFrame frame = SpawnDialogFrame("ConfirmationDialog");
                DialogBoxBuilder.SpawnTitle(title);
                DialogBoxBuilder.SpawnText(text, TextBaseType.M);
                UIBuilderFrame buttonFrame = DialogBoxBuilder.SpawnButtonFrame();
                // When okText is null, the scene's default localized OK text is used.
                DialogBoxBuilder.AddButtonActive(buttonFrame, okText ?? UIBuilderSerializedVars.Instance.defaultOKText.GetLocalizedString(),
                    () => CloseAndRun(frame, onOk));
            });
        }

        public static void SpawnConfirmationDialog(LocalizedString title, LocalizedString text, LocalizedString okText = null, Action onOk = null)
        {
            // The localized lookups happen inside the main-thread action. The string overload it
            // calls then runs directly, because it is already on the main thread.
            RunOnMainThread(() => SpawnConfirmationDialog(title.GetLocalizedString(), text.GetLocalizedString(), okText?.GetLocalizedString(), onOk));
        }

        public static void SpawnConfirmationDialogAsync(string title, string text)
        {
            // Always queues, even on the main thread, so the dialog appears at the next ShowQueued
            // rather than during this call; it uses the default OK text and no action.
            MainThreadQueue.Enqueue(() => SpawnConfirmationDialog(title, text));
        }

        public static void SpawnUserAskDialog(string title, string text, Action onAccept, LocalizedString acceptText, LocalizedString cancelText)
        {
            RunOnMainThread(() =>
            {
                UIBuilderFrame frame = SpawnDialogFrame("UserAskDialog");
                DialogBoxBuilder.SpawnTitle(title);
                DialogBoxBuilder.SpawnText(text, TextBaseType.M);
                UIBuilderFrame buttonFrame = DialogBoxBuilder.SpawnButtonFrame();
                DialogBoxBuilder.AddButtonActive(buttonFrame, acceptText.GetLocalizedString(), () => CloseAndRun(frame, onAccept));
                // Cancel closes the dialog without running anything.
                DialogBoxBuilder.AddButtonActive(buttonFrame, cancelText.GetLocalizedString(), () => CloseAndRun(frame, null));
            });
        }

        public static void SpawnUserAskDialog(LocalizedString title, LocalizedString text, LocalizedString acceptText, LocalizedString cancelText, Action onAccept)
        {
            // Parameter order differs from the string overload: onAccept comes last here but third
            // there.
            RunOnMainThread(() => SpawnUserAskDialog(title.GetLocalizedString(), text.GetLocalizedString(), onAccept, acceptText, cancelText));
        }

        /// <summary>An empty warning dialog; DialogBoxBuilder calls after this fill it.</summary>
        public static UIBuilderFrame SpawnWarningUserAskDialogFrame()
        {
            // Not routed through RunOnMainThread, so it builds on the calling thread. It also sets
            // CurrentFrame, so the caller's builder calls must follow before another dialog is
            // spawned.
            return SpawnDialogFrame("WarningUserAskDialog");
        }

        /// <param name="addToLog">False where the caller has logged the error itself.</param>
        public static void AddToNotificationQueueError(string message, float duration = 5f, bool addToLog = true)
        {
            if (addToLog)
            {
                // Logging happens immediately on the calling thread; only the display is deferred.
                ErrorInformer.AddErrorMessage(message);
            }
            // From a worker thread the enqueue itself is queued, so the notification joins
            // Notifications only at the next ShowQueued.
            RunOnMainThread(() => Notifications.Enqueue(("NotificationError", message, duration)));
        }

        public static void AddToNotificationQueueSuccess(string message, float duration = 5f, bool addToLog = true)
        {
            if (addToLog)
            {
                ErrorInformer.AddMessage(message);
            }
            RunOnMainThread(() => Notifications.Enqueue(("NotificationSuccess", message, duration)));
        }

        internal static void SetMainThread()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>Runs on the main thread each frame: queued dialogs, then the notifications.</summary>
        internal static void ShowQueued()
        {
            // Also runs anything enqueued while this loop is draining.
            while (MainThreadQueue.TryDequeue(out Action action))
            {
                action();
            }

            // For example, a notification shown at time 10 with a 5 s duration ends at 15. Until
            // then this returns early, so at most one notification is on screen.
            if (_notification != null && Time.time < _notificationEndTime)
            {
                return;
            }
            if (_notification != null)
            {
                Object.Destroy(_notification);
            }
            if (Notifications.Count > 0)
            {
                (string name, string message, float duration) = Notifications.Dequeue();
                UIBuilderFrame frame = SpawnDialogFrame(name);
                DialogBoxBuilder.SpawnText(message, TextBaseType.S);
                // Kept so later frames can time it and destroy it.
                _notification = frame.gameObject;
                _notificationEndTime = Time.time + duration;
            }
        }

        private static void RunOnMainThread(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == _mainThreadId)
            {
                // Synchronous on the main thread, so the action's effects are in place before the
                // caller continues.
                action();
            }
            else
            {
                MainThreadQueue.Enqueue(action);
            }
        }

        private static UIBuilderFrame SpawnDialogFrame(string name)
        {
            var dialog = new GameObject(name);
            dialog.transform.SetParent(UIBuilderSerializedVars.Instance.dialogParent, false);
            // Every spawned dialog or notification retargets the builder to its own frame.
            DialogBoxBuilder.CurrentFrame = dialog.AddComponent<UIBuilderFrame>();
            return DialogBoxBuilder.CurrentFrame;
        }

        private static void CloseAndRun(UIBuilderFrame frame, Action action)
        {
            // The frame is destroyed before the action runs, which leaves the action free to open
            // a new dialog.
            Object.Destroy(frame.gameObject);
            action?.Invoke();
        }
    }
}
