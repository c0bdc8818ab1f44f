/*
 * Produces one LED color from either a named color style or a directly set color, scaled by a
 * prioritized tween whose active state and priority level it exposes.
 */
using System;
using UnityEngine;

namespace Mediators.LedRendering
{
	[Serializable]
	public class LedColorPriorityHandler
	{
		[SerializeField]
		private ColorStyleNamesDisplay colorStyle;
		public bool overrideColorStyle;

		public bool IsActive => _tweenDataHandler.IsActive;

		public int PriorityLevel => _tweenDataHandler.priorityLevel;

		[SerializeField]
		public PrioritizedTweenDataHandler _tweenDataHandler = new PrioritizedTweenDataHandler();
		
		public Color color = Color.black;

		public Color GetColor(float tweenTime)
		{
			// Unless overridden, the style color overwrites the public color field on every call,
			// so direct writes to it only stick while overriding.
			if (!overrideColorStyle)
			{
				color = ColorStyleUtil.GetDisplayColorFromStyle(colorStyle);
			}

			if (_tweenDataHandler.tweenType == TweenType.NONE)
			{
				return color;
			}

			return color * _tweenDataHandler.GetTweenValue(tweenTime);
		}

		public void GetDataAndCheckIfActive()
		{
			_tweenDataHandler.GetDataAndCheckIfActive();
		}

		public void SetTweenDataHandler(PrioritizedTweenDataHandler tweenDataHandler)
		{
			// A null handler is ignored and the current one stays in place.
			if (tweenDataHandler == null)
			{
				return;
			}

			_tweenDataHandler = tweenDataHandler;
		}
	}
}
