// Stand-in for the Unity engine: AudioClip, AudioSource, AudioListener, AudioType (nothing is heard; playback time follows game time).
namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's many audio types are defined here.
    /// </summary>
    public enum AudioType
    {
        UNKNOWN,
        MPEG
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public int samples { get; private set; }

        internal static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0
            };
        }
    }

    public class AudioSource : Behaviour
    {
        private AudioClip currentClip;
        private bool playing;
        private bool paused;
        private float offset;
        private float startedAt;

        public AudioClip clip
        {
            get => currentClip;
            set
            {
                Stop();
                currentClip = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return playing;
            }
        }

        public float time
        {
            get
            {
                Advance();
                // The playback position advances with Time.time, so it slows or stops with
                // Time.timeScale, whereas Unity's audio keeps playing at its normal rate whatever
                // the time scale is.
                return playing ? offset + (Time.time - startedAt) : offset;
            }
            set
            {
                offset = currentClip != null ? Mathf.Clamp(value, 0, currentClip.length) : Mathf.Max(0, value);
                startedAt = Time.time;
            }
        }

        public void Play()
        {
            if (currentClip == null)
            {
                return;
            }
            float from = time;
            offset = from >= currentClip.length ? 0 : from;
            playing = true;
            paused = false;
            startedAt = Time.time;
        }

        public void Pause()
        {
            if (!isPlaying)
            {
                return;
            }
            offset = time;
            playing = false;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused)
            {
                return;
            }
            paused = false;
            playing = true;
            startedAt = Time.time;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            offset = 0;
        }

        // Ends playback once the clip's end is reached; the time then stays at the end.
        private void Advance()
        {
            if (playing && offset + (Time.time - startedAt) >= currentClip.length)
            {
                playing = false;
                offset = currentClip.length;
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1;
    }
}
