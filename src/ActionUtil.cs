using System;
using System.Collections.Generic;
using QuavaVex.Services;

/// <summary>
/// Runs lists of listeners. Each runs over a copy, so a listener may add or remove listeners.
/// </summary>
public static class ActionUtil
{
    public static void RunActionList(this List<Action> actions)
    {
        foreach (Action action in actions.ToArray())
        {
            action();
        }
    }

    public static void RunActionListWithArguments<T>(List<Action<T>> actions, T argument)
    {
        foreach (Action<T> action in actions.ToArray())
        {
            action(argument);
        }
    }

    /// <summary>A listener that throws is logged, and the others still run.</summary>
    public static void TryRunActionListWithT<T>(this List<Action<T>> actions, T argument)
    {
        foreach (Action<T> action in actions.ToArray())
        {
            try
            {
                action(argument);
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }
    }
}
