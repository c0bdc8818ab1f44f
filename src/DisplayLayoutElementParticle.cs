/*
 * Plays a particle system while any bound bool identifier is true, or while an override runs with
 * its forced value, and stops it otherwise. Work is done only on a change against the stored
 * state. A normal stop clears particles only when clearOnStop is set. StopEffect and the end of an
 * override always stop, clear and reset the state, so the next true value starts playback again.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

public class DisplayLayoutElementParticle : DisplayLayoutElementBase
{
   private bool state;
   [SerializeField] private ParticleSystem particleSystem;
   [SerializeField] private bool clearOnStop;
   protected override void DataUpdated()
   {
      // This local shadows the field so that the new value can be compared with the last one at
      // the check below.
      bool state = false;
      foreach (GameDataIdentifier identifier in data)
      {
         if (GameDataMediator.GetGameDataBool(identifier))
         {
            state = true;
            break;
         }
      }
      
      // While the override time from the base class is positive, the override value replaces what
      // was read from the data.
      if (overrideElementTime > 0)
      {
         state = overrideElementData;
      }
      
      if (state == this.state)
      {
         //no change detected
         return;
      }
      this.state = state;
      
      //turn particle on OR off
      if (this.state)
      {
         particleSystem.Play();
      }
      else
      {
         if (clearOnStop)
         {
            particleSystem.Stop();
            particleSystem.Clear();  
         }
         else
         {
            particleSystem.Stop();
         }
      }
   }

   protected override void Setup()
   {
      if (particleSystem == null)
      {
         particleSystem = gameObject.GetComponent<ParticleSystem>();
         if (particleSystem == null)
         {
            Debug.LogError("DisplayLayoutElementParticle- No particle element found, disabling gameObject");
            gameObject.SetActive(false);
         }
      }
   }

   protected override void ObjectStateChanged()
   {
      // When the active state changes and the effect is off, it is stopped and cleared; an effect
      // that is running keeps going.
      if (!state)
      {
         StopEffect();
      }
   }

   protected override void OverrideStateEnd()
   {
      StopEffect();
   }

   protected override void StopEffect()
   {
      particleSystem.Stop();
      particleSystem.Clear();
      state = false;
   }

   public override Color GetColor()
   {
      return particleSystem.main.startColor.color;
   }

   public override List<Color> GetColorPattern()
   {
      return new List<Color>{GetColor()};
   }
}
