/*
 * Plain data holder for one RPM LED: active and blink values, index, and color handlers keyed by
 * RpmLedDataPriorityIndex.
 */
using System.Collections.Generic;
using MyBox;
using UnityEngine;

namespace Mediators.LedRendering
{
    public class RpmLedColorPriorityHandler
    {
        public float activeValue;
        public float blinkValue;
        public int ledIndex;
        public Dictionary<RpmLedDataPriorityIndex, LedColorPriorityHandler> ledPriorities = new Dictionary<RpmLedDataPriorityIndex, LedColorPriorityHandler>();
    }
}
