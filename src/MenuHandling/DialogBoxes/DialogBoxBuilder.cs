/*
 * Adds UI elements as child GameObjects. Text, spacer and button-frame calls attach to the shared
 * CurrentFrame, while buttons go into whatever frame the caller passes. A dialog is built by
 * spawning its frame through DialogBoxHandler first and then calling these methods in display
 * order, since children are appended in the order they are created.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MenuHandling.DialogBoxes
{
    /// <summary>
    /// Builds dialog content: each Spawn call adds to the frame that DialogBoxHandler spawned last.
    /// </summary>
    public static class DialogBoxBuilder
    {
        /// <summary>
        /// Indexed by the numeric TextBaseType value, so XS (0) gets 14, M (2) gets 24 and XL (4)
        /// gets 36. There is one entry per enum member, so a new TextBaseType member needs a size
        /// added here or the lookup runs past the array.
        /// </summary>
        private static readonly float[] FontSizes = { 14, 18, 24, 30, 36 };

        /// <summary>
        /// SpawnButtonFrame does not change this, so text spawned after a button frame still goes
        /// into the dialog frame, not the button frame.
        /// </summary>
        internal static UIBuilderFrame CurrentFrame { get; set; }

        public static void SpawnTitle(string text)
        {
            SpawnTextElement("Title", text, TextBaseType.XL);
        }

        public static void SpawnHeader(string text)
        {
            SpawnTextElement("Header", text, TextBaseType.L);
        }

        public static void SpawnText(string text, TextBaseType textBaseType)
        {
            SpawnTextElement("Text", text, textBaseType);
        }

        public static void SpawnSpacer(float height)
        {
            SpawnElement("Spacer", CurrentFrame).AddComponent<RectTransform>().sizeDelta = new Vector2(0, height);
        }

        public static UIBuilderFrame SpawnButtonFrame()
        {
            return SpawnElement("ButtonFrame", CurrentFrame).AddComponent<UIBuilderFrame>();
        }

        public static void AddButtonActive(UIBuilderFrame frame, string text, Action onClick)
        {
            GameObject buttonObject = SpawnElement("Button", frame);
            buttonObject.AddComponent<Button>().onClick.AddListener(onClick.Invoke);
            // The label is a TextMeshProUGUI on the same GameObject as the Button, not on a
            // separate child.
            buttonObject.AddComponent<TextMeshProUGUI>().text = text;
        }

        private static void SpawnTextElement(string name, string text, TextBaseType textBaseType)
        {
            var textComponent = SpawnElement(name, CurrentFrame).AddComponent<TextMeshProUGUI>();
            textComponent.text = text;
            textComponent.fontSize = FontSizes[(int)textBaseType];
        }

        private static GameObject SpawnElement(string name, UIBuilderFrame parent)
        {
            var element = new GameObject(name);
            // Passing false keeps the new element's local transform values instead of preserving
            // its world position under the new parent.
            element.transform.SetParent(parent.transform, false);
            return element;
        }
    }
}
