/*
 * Turns named events into sounds, footstep callbacks and model-look callbacks by matching the name
 * against three inspector lists, and one name can trigger all three. Sounds play on a single
 * AudioSource built in Awake from audioSourceSettings, and optional Animator parameters can switch
 * them off or set their volume.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AnimatorEventHandler : MonoBehaviour
{
    [System.Serializable]
    public class Event
    {
        public string name;
    }

    [System.Serializable]
    public class SoundEvent : Event
    {
        public Sound[] sounds;
        public string volumeParameter;
        public string enableParameter;
    }

    [System.Serializable]
    public class FootstepEvent : Event
    {
        public FootstepType footstepType;
    }

    [System.Serializable]
    public class ModelLookEvent : Event
    {
        public bool enabled;
    }

    public List<SoundEvent> soundEvents;
    public List<FootstepEvent> footstepEvents;
    public List<ModelLookEvent> modelLookEvents;
    public AudioSourceSettings audioSourceSettings;

    public Action<FootstepType> Footstepped;
    public Action<bool> ModelLookChanged;

    private AudioSource m_audio;
    private Animator m_animator;
    private string m_lastEventName;
    private float m_lastEventTime;

    private void HandleEvent(string eventName)
    {
        float time = Time.time;
        // Time.time is constant within a frame, so a name that arrives twice in one frame, say
        // from two blended clips, is handled only once.
        if (m_lastEventName == eventName && m_lastEventTime == time)
        {
            return;
        }
        m_lastEventName = eventName;
        m_lastEventTime = time;

        var soundEvt = soundEvents.Find(s => s.name == eventName);
        if (soundEvt != null && soundEvt.sounds.Length > 0)
        {
            bool enabled = true;
            // Sound stays enabled unless an Animator exists and a bool parameter is named.
            if (m_animator && !string.IsNullOrEmpty(soundEvt.enableParameter))
            {
                enabled = m_animator.GetBool(soundEvt.enableParameter);
            }

            if (enabled)
            {
                // The int overload excludes the maximum, so three sounds give index 0, 1 or 2.
                Sound soundToPlay = soundEvt.sounds[UnityEngine.Random.Range(0, soundEvt.sounds.Length)];
                float volume = 1.0f;
                if (m_animator && !string.IsNullOrEmpty(soundEvt.volumeParameter))
                {
                    // A parameter value of 1.4 plays at volume 1, and -0.2 plays at 0.
                    volume = Mathf.Clamp01(m_animator.GetFloat(soundEvt.volumeParameter));
                }

                PlaySound(soundToPlay, volume);
            }
        }

        var footstepEvt = footstepEvents.Find(f => f.name == eventName);
        if (footstepEvt != null)
        {
            if (Footstepped != null)
            {
                Footstepped(footstepEvt.footstepType);
            }
        }

        // The list is only searched when there is a listener.
        if (ModelLookChanged != null)
        {
            var modelLookEvt = modelLookEvents.Find(f => f.name == eventName);
            if (modelLookEvt != null)
            {
                ModelLookChanged(modelLookEvt.enabled);
            }
        }
    }

    public void PlaySound(Sound sound, float volume)
    {
        // Without audio source settings there is no source to play on.
        if (!m_audio)
        {
            return;
        }
        // Reassigning the clip and calling Play restarts the one source, which cuts off any
        // earlier sound.
        m_audio.clip = sound.clip;
        m_audio.volume = volume;
        m_audio.Play();
    }

    private void Awake()
    {
        // May be null; the parameter checks in HandleEvent then fall back to enabled and full
        // volume.
        m_animator = GetComponent<Animator>();

        if (audioSourceSettings)
        {
            m_audio = audioSourceSettings.CreateSource(gameObject);
        }
    }
}
