/*
 * Moves an object between named target transforms as a game data string changes. DataUpdated reads
 * data[0], and on a new string GetStringMatchingTransform finds the target. The move either starts
 * a timed tween from the current position or, in linear mode when the step skips list neighbors,
 * jumps straight there. LateUpdate waits out moveDelayTime, then advances moveTimeCurrent up to
 * moveTime, placing the object on a Slerp from oldPos to newPos shaped by the chosen curve. With
 * both timers at their limits LateUpdate does nothing.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.RenroTorDevices.XML;
using UnityEngine;

public class DisplayLayoutElementPosition : DisplayLayoutElementBase
{
   [SerializeField] GameObject positionObject;
   /// <summary>
   /// Keys are compared exactly with the data string. In linear mode their order matters, because
   /// only moves between neighboring entries animate.
   /// </summary>
   [SerializeField] private List<SerializableKeyValuePair<string, Transform>> stringToTransform;
   /// <summary>
   /// After any jump, the curve is set to NONE and the delay to 0, and no code here restores them,
   /// so later moves land at once.
   /// </summary>
   [SerializeField] private bool disableTweeningOnNonLinear = true;
   [SerializeField] private bool mustMoveLinearThroughTransforms;
   [SerializeField] private float moveTime = 2f;
   [SerializeField] private float moveDelayTime;
   [SerializeField] private bool invertTween;
   [SerializeField] private TweenType positionChangeMethod;
   [SerializeField] private TweenLinear tweenLinear;
   [SerializeField] private TweenExponential tweenExponential;
   [SerializeField] private TweenSigmoid tweenSigmoid;
   /// <summary>
   /// These two timers count up from 0 after a move starts, and movement runs only while both are
   /// below their limits.
   /// </summary>
   private float moveTimeCurrent;
   private float moveDelayTimeCurrent;
   private Vector3 newPos;
   private Vector3 oldPos;
   private TweenBase tween;

   private string currentString = string.Empty;

   void LateUpdate()
   {
      if (moveDelayTimeCurrent < moveDelayTime)
      {
         moveDelayTimeCurrent += Time.deltaTime;
      }
      else
      {
         if (moveTimeCurrent < moveTime)
         {
            moveTimeCurrent += Time.deltaTime;
            // Snaps to the target on the frame that passes moveTime. With moveTime 2, going from
            // 1.98 to 2.01 sets newPos exactly.
            if (moveTimeCurrent > moveTime)
            {
               //done tweening; ensure final position is as desired
               positionObject.transform.position = newPos;
            }
            else
            {
               //update tween
               float tweenTime = NormalizationUtil.GetNormalizedValue(moveTimeCurrent, 0, moveTime, false);
               // Feeds the curve values running from 1 down to 0 instead of 0 up to 1; the snap
               // above still ends the move at newPos.
               if (invertTween)
               {
                  tweenTime = 1 - tweenTime;
               }
               positionObject.transform.position = GetTweenPosition(tweenTime);
            }
         }
      }
   }
   
   protected override void DataUpdated()
   {
      string str = GameDataMediator.GetGameDataString(data[0]);
      // A repeated string returns here, so an unchanged value never restarts a move.
      if (str == currentString)
      {
         return;
      }

      GetStringMatchingTransform(str);
      currentString = str;
   }
   
   private void GetStringMatchingTransform(string str)
   {
      for (int i = 0; i < stringToTransform.Count; i++)
      {
         SerializableKeyValuePair<string, Transform> kvp = stringToTransform[i];
         string key = kvp.Key;
         // When several entries share a key, each is handled in turn and the last one decides the
         // target.
         if (key == str && key != currentString)
         {
            Vector3 newPos = kvp.Val.position;
            if (mustMoveLinearThroughTransforms)
            {
               CheckLinearMode(i, newPos);
            }
            else
            {
               SetNewAndOldPosAndStartTimer(newPos);
            }
         }
      }
   }

   /// <summary>
   /// Animates only when the previous string is the list neighbor of the new one. For keys A, B, C,
   /// a move from B to C tweens but a move from A to C jumps. Linear mode expects at least two
   /// entries, since index 0 reads entry 1.
   /// </summary>
   private void CheckLinearMode(int index, Vector3 pos)
   {
      
      if (index == 0)
      {
         //first element in the list
         //can only move to next index

         if (currentString == stringToTransform[1].Key)
         {
            //correct value; move position
            SetNewAndOldPosAndStartTimer(pos);
         }
         else
         {
            //incorrect value; jump position and cancel timer
            SetNewPosAndCancelTimer(pos);
         }
      }
      else if (index == stringToTransform.Count - 1)
      {
         //last element in the list
         //can only return to index - 1;
         if (currentString == stringToTransform[stringToTransform.Count - 2].Key)
         {
            //correct value; move position
            SetNewAndOldPosAndStartTimer(pos);
         }
         else
         {
            //incorrect value, jump position and cancel timer
            SetNewPosAndCancelTimer(pos);
         }
      }
      else
      {
         //index is internal
         //animate if moving to/from index - 1 or index + 1
         if (currentString == stringToTransform[index - 1].Key ||
             currentString == stringToTransform[index + 1].Key)
         {
            //correct value; animate
            SetNewAndOldPosAndStartTimer(pos);
         }
         else
         {
            //incorrect value; jump and cancel timer
            SetNewPosAndCancelTimer(pos);
         }
      }
   }

   private void SetNewAndOldPosAndStartTimer(Vector3 newPosition)
   {
      newPos = newPosition;
      // The start point is read from where the object is now, so a move cut off midway continues
      // from its current place.
      oldPos = positionObject.transform.position;
      SetTimer();
   }

   private void SetNewPosAndCancelTimer(Vector3 newPosition)
   {
      SetPosition(newPosition);
      // Setting the timers to their limits stops LateUpdate, which would otherwise keep pulling
      // the object along an older tween.
      moveTimeCurrent = moveTime;
      moveDelayTimeCurrent = moveDelayTime;

      if (disableTweeningOnNonLinear)
      {
         positionChangeMethod = TweenType.NONE;
         moveDelayTime = 0;
      }
   }

   private Vector3 GetTweenPosition (float tweenTime)
   {
      // A curve type outside these cases leaves tween at 0, which holds the object at oldPos until
      // the final snap.
      float tween = 0;
      switch (positionChangeMethod)
      {
         case TweenType.NONE:
            return newPos;
         case TweenType.LINEAR:
            tween = tweenLinear.TweenValue(tweenTime);
            break;
         case TweenType.EXPONENTIAL:
            tween = tweenExponential.TweenValue(tweenTime);
            break;
         case TweenType.SIGMOID:
            tween = tweenSigmoid.TweenValue(tweenTime);
            break;
      }
      // Vector3.Slerp treats both positions as directions from the world origin, so the path bends
      // around the origin instead of following a straight line.
      return Vector3.Slerp(oldPos, newPos, tween);
   }
   
   private void SetTimer()
   {
      moveTimeCurrent = 0;
      moveDelayTimeCurrent = 0;
   }

   private void SetPosition(Vector3 pos)
   {
      positionObject.transform.position = pos;
      oldPos = pos;
   }
   
   protected override void Setup()
   {
      if (positionObject == null)
      {
         positionObject = gameObject;
         if (positionObject == null)
         {
            Debug.LogError("DisplayLayoutElementRotate- No rotation element found, disabling gameObject");
            gameObject.SetActive(false);
         }
      }

      // Idle until the first matching string, so the object stays where it was placed.
      moveTimeCurrent = moveTime;
      moveDelayTimeCurrent = moveDelayTime;
   }
}
