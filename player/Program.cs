using System;
using System.Threading;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Plays the Unity player's part: builds the scene and runs frames until the app quits. Ctrl+C
    /// or the end of standard input asks Application.Quit(), as closing the window does.
    /// </summary>
    internal static class Program
    {
        private static volatile bool _quitAsked;

        private static int Main()
        {
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                _quitAsked = true;
            };
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                _quitAsked = true;
            }) { IsBackground = true }.Start();

            Scene.Build();
            Debug.Log($"Player started with {UnityEngine.Object.FindObjectsOfType<Component>().Length} components; Ctrl+C quits");
            PlayerLoop.Run(() =>
            {
                if (_quitAsked)
                {
                    _quitAsked = false;
                    Application.Quit();
                }
            });
            Debug.Log("Player stopped");
            // As the Unity player's process does, this one ends here, whatever threads the app left running.
            Environment.Exit(0);
            return 0;
        }
    }
}
