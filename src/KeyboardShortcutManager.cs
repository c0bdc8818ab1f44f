using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

/// <summary>Keyboard shortcuts: an action runs on each frame where the last key of its combination goes down while the others are held.</summary>
public static class KeyboardShortcutManager
{
    public static void RunActionWithKeyCombination(Action action, List<KeyControl> keys)
    {
        CoroutineHandler.StartCoroutineExternal(WatchKeyCombination(action, keys));
    }

    private static IEnumerator WatchKeyCombination(Action action, List<KeyControl> keys)
    {
        while (true)
        {
            if (keys.All(key => key.isPressed) && keys.Any(key => key.wasPressedThisFrame))
            {
                action();
            }
            yield return null;
        }
    }
}
