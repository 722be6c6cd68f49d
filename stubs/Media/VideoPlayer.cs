// Stand-in for the Unity engine: VideoPlayer (keeps what it was told to play; no decoding).
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public string url = "";
        public bool isLooping;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
