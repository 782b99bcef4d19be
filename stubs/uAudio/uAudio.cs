// Stand-in for the uAudio audio plug-in (MP3 player and streamer): no sound here; while playing,
// each frame moves the object's AudioSource.time on by Time.deltaTime and reports it through
// uAudioPlayer.Update_UI_songTime, which is what the app's player reads.
using System;
using UnityEngine;

namespace uAudio
{
    public static class uAudio_backend
    {
        public enum PlayBackState { Stopped, Playing, Paused }
    }

    [RequireComponent(typeof(AudioSource))]
    public class uAudioPlayer : MonoBehaviour
    {
        public Action<float> Update_UI_songTime;
        public uAudio_backend.PlayBackState playbackState = uAudio_backend.PlayBackState.Stopped;
        AudioSource source;

        // The AudioSource on this object; found on first use, since other scripts' Awake may ask first.
        public AudioSource myAudioSource
        {
            get
            {
                if (source == null) source = GetComponent<AudioSource>();
                return source;
            }
        }

        public void Play() { playbackState = uAudio_backend.PlayBackState.Playing; }

        public void Pause()
        {
            if (playbackState == uAudio_backend.PlayBackState.Playing) playbackState = uAudio_backend.PlayBackState.Paused;
        }

        // Like AudioSource.Stop: playback ends and the position goes back to 0.
        public void Stop()
        {
            playbackState = uAudio_backend.PlayBackState.Stopped;
            myAudioSource.time = 0;
        }

        void Update()
        {
            if (playbackState != uAudio_backend.PlayBackState.Playing) return;
            AudioSource s = myAudioSource;
            float t = s.time + Time.deltaTime;
            if (s.clip != null && t > s.clip.length) t = s.clip.length;
            s.time = t;
            if (Update_UI_songTime != null) Update_UI_songTime(t);
        }
    }

    // Streams through the uAudioPlayer on the same object: the stream's position is that player's
    // AudioSource.time, and the player's Pause/Play pause and resume it.
    [RequireComponent(typeof(uAudioPlayer))]
    public class uAudioStreamer : MonoBehaviour
    {
        public string url;
        uAudioPlayer player { get { return GetComponent<uAudioPlayer>(); } }

        public void PlayAudioStream(string streamUrl)
        {
            url = streamUrl;
            player.Stop();
            player.Play();
        }

        public void Stop()
        {
            if (url != null) player.Stop();
            url = null;
        }

        public void Dispose() { Stop(); }
    }
}
