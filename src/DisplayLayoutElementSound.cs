using System.Collections;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

/// <summary>
/// Plays an alert sound when any bound identifier turns true, gated by a cooldown, a permission
/// flag and a string progression.
/// </summary>
public class DisplayLayoutElementSound : DisplayLayoutElementBase
{
    private bool state;
    private bool stateChanged;
    [SerializeField] private AudioSource sound;
    [SerializeField] private bool playConstant;
    [SerializeField] private float playConstantLerpFactor = 0.1f;
    [SerializeField] private float MinimumDelayBetweenPlays;
    [SerializeField] private DisplayLayoutElementStringProgression stringProgression;
    [SerializeField] private int deferPlaybackByFrames;
    [SerializeField] private float soundPlayAllowedAutoDisableTime = 0.2f;
    
    private float soundPlayAllowedAutoDisableTimeCurrent;
    private float MinimumDelayBetweenPlaysCurrent;
    private float originalVolume;
    private bool soundPlayAllowed;

    /// <summary>
    /// Reloads the saved volume every time the object is enabled.
    /// </summary>
    private void OnEnable()
    {
        GetSavedVolumeLevel();
        if (playConstant)
        {
            //looping sound should run constantly, just set the volume to 0 if it shouldn't be playing
            sound.loop = true;
            // Constant mode keeps the loop running and fades volume instead of starting and
            // stopping it.
            sound.volume = 0;
            PlaySound(0);
        }
    }


    private void LateUpdate()
    {
        // Cooldowns count down in LateUpdate, so they shrink by frame time.
        if (MinimumDelayBetweenPlaysCurrent > 0)
        {
            MinimumDelayBetweenPlaysCurrent -= Time.deltaTime;
        }
        
        if (soundPlayAllowedAutoDisableTimeCurrent > 0)
        {
            soundPlayAllowedAutoDisableTimeCurrent -= Time.deltaTime;
            if (soundPlayAllowedAutoDisableTimeCurrent <= 0)
            {
                // Once the timer runs out after a block, playback is allowed again.
                SoundPlayAllowed(true);
            }
        }
    }

    /// <summary>
    /// Change detection comes before playing, so playback only triggers on a false-to-true edge.
    /// </summary>
    protected override void DataUpdated()
    {
        bool state = GetNewState();
        CheckStateChange(state);
        
        //try to play, or turn volume on
        CheckStateAndPlay();
    }

    protected override void Setup()
    {
        if (sound == null)
        {
            sound = gameObject.GetComponent<AudioSource>();
            if (sound == null)
            {
                Debug.LogError("DisplayLayoutElementParticle- No sound element found, disabling gameObject");
                gameObject.SetActive(false);
            }
        }

        if (stringProgression != null)
        {
            stringProgression.AddStringIndexChangedAction(SoundPlayAllowed);
        }
    }

    private bool GetNewState()
    {
        bool state = false;
        foreach (GameDataIdentifier identifier in data)
        {
            if (GameDataMediator.GetGameDataBool(identifier))
            {
                state = true;
                break;
            }
        }

        return state;
    }

    private void CheckStateChange(bool newState)
    {
        if (state != newState)
        {
            stateChanged = true;
            state = newState;
        }
    }

    private void CheckStateAndPlay()
    {
        if ((stateChanged || playConstant) && state)
        {
            if (playConstant || sound.isPlaying)
            {
                //sound is allowed to play constantly, just update the volume
                sound.volume = Mathf.Lerp(sound.volume, originalVolume, playConstantLerpFactor);
            }
            else
            {
                //sound is not allowed to play constantly, make sure it is not playing then play
                if (MinimumDelayBetweenPlaysCurrent <= 0)
                {
                    PlaySound(deferPlaybackByFrames);
                    //remove any current cooldown; stops overlap issue with mutli-state alarms
                    MinimumDelayBetweenPlaysCurrent = MinimumDelayBetweenPlays -
                                                      (MinimumDelayBetweenPlaysCurrent % 1);
                }
            }
        }
        else
        {
            if (playConstant)
            {
                //turn volume off
                sound.volume = Mathf.Lerp(sound.volume, 0, playConstantLerpFactor);
            }
        }

        // Cleared on every update, so the next rise needs a new change in the data.
        stateChanged = false;
    }

    /// <summary>
    /// Returns the clamped volume as a whole percent, for example 0.456 becomes "45%".
    /// </summary>
    public string SetVolumeLevel(float volume)
    {
        //volume is 0-1 as a percent
      volume = Mathf.Clamp(volume, 0, 1);
      sound.volume = volume;
      originalVolume = sound.volume;
      
      //return for ui 
      return ((int)(originalVolume * 100)).ToString() + "%";
    }

   public float GetSavedVolumeLevel()
   {
      sound.volume = SettingsManager.GetFloatSetting(RaceHubSettingsFloat.OspAudioVolume);
      originalVolume = sound.volume;
      return originalVolume;
   }

   /// <summary>
   /// Blocking silences and stops the sound at once, then starts a timer that lifts the block again
   /// after the set time.
   /// </summary>
   private void SoundPlayAllowed(bool allowed)
   {
      soundPlayAllowed = allowed;
      if (!allowed)
      {
         soundPlayAllowedAutoDisableTimeCurrent = soundPlayAllowedAutoDisableTime;
         sound.volume = 0;
         sound.Stop();
      }
      else
      {
         soundPlayAllowedAutoDisableTimeCurrent = 0;
         if (playConstant)
         {
            // The loop could not start while playback was blocked, or was stopped by the block.
            PlaySound(0);
         }
      }
   }
   //used for effects that need a few frames to self-initialize
   private void PlaySound(int framesToDefer)
   {
      // Without a stringProgression only the permission gates. The progression check also
      // advances the progression's index as a side effect.
      if (!soundPlayAllowed || sound.isPlaying || (stringProgression != null && !stringProgression.GetStringProgressionState()))
      {
         return;
      }
      
      if (framesToDefer > 0)
      {
         // Re-enters after the wait with zero frames, so every check runs again at that point.
         StartCoroutine(PlaySoundInFrames(framesToDefer));
         return;
      }
      // A constant loop starts silent; its volume then follows the state.
      sound.volume = playConstant ? 0 : originalVolume;
      sound.Play();
   }

   private IEnumerator PlaySoundInFrames(int frames)
   {
      for (int i = 0; i < frames; i++)
      {
         yield return new WaitForEndOfFrame();
      }
      PlaySound(0);
   }

   public override string GenerateName()
   {
      return sound.clip.name;
   }

   protected override void StopEffect()
   {
      SoundPlayAllowed(false);
   }
   
   protected override void OverrideStateStart(float timeToOverride)
   {
      // Plays directly, skipping all the gating in PlaySound.
      sound.Play();
   }
}
