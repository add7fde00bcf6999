// Part of the engine stand-in: audio. Nothing is heard; sources keep their settings and play state, and the
// play position advances with game time while playing.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private float _startTime;
        private float _pausedTime;
        private bool _isPaused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }

        /// <summary>Play position in seconds; 0 when stopped.</summary>
        public float time
        {
            get { return isPlaying ? _pausedTime + (Time.time - _startTime) : _pausedTime; }
        }

        public void Play()
        {
            _pausedTime = 0f;
            _startTime = Time.time;
            _isPaused = false;
            isPlaying = true;
        }

        public void Stop()
        {
            _pausedTime = 0f;
            _isPaused = false;
            isPlaying = false;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                _pausedTime = time;
                _isPaused = true;
                isPlaying = false;
            }
        }

        public void UnPause()
        {
            if (_isPaused)
            {
                _startTime = Time.time;
                _isPaused = false;
                isPlaying = true;
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioListener : Behaviour
    {
    }

    public static class AudioSettings
    {
        private static readonly long _start = System.Diagnostics.Stopwatch.GetTimestamp();

        /// <summary>Seconds of real time since the audio system started.</summary>
        public static double dspTime
        {
            get { return System.Diagnostics.Stopwatch.GetElapsedTime(_start).TotalSeconds; }
        }
    }
}
