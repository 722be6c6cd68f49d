// Stand-in for the Unity engine: UnityWebRequest for local audio files (MP3 decoded with NLayer).
using System;
using System.IO;
using NLayer;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public bool streamAudio;
        public bool compressed;

        public AudioClip audioClip { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal bool done;

        public override bool isDone => done;
    }

    public class UnityWebRequest
    {
        public string url { get; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; }

        internal UnityWebRequest(string url, DownloadHandler handler)
        {
            this.url = url;
            downloadHandler = handler;
        }

        // Decodes at once; the returned operation is already done.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            if (!File.Exists(path))
            {
                error = "Cannot open file: " + path;
            }
            else
            {
                try
                {
                    ((DownloadHandlerAudioClip)downloadHandler).audioClip = DecodeMp3(path);
                }
                catch (Exception e)
                {
                    error = "Cannot decode audio " + path + ": " + e.Message;
                }
            }
            return new UnityWebRequestAsyncOperation { done = true };
        }

        // The frame count comes from the stream's length; the first samples are decoded to check the data.
        private static AudioClip DecodeMp3(string path)
        {
            using MpegFile mp3 = new MpegFile(path);
            long samples = mp3.Length / (sizeof(float) * mp3.Channels);
            if (samples == 0 || mp3.ReadSamples(new float[1152 * mp3.Channels], 0, 1152 * mp3.Channels) == 0)
            {
                throw new InvalidDataException("no MPEG audio frames");
            }
            return AudioClip.Create(Path.GetFileNameWithoutExtension(path), (int)samples, mp3.Channels, mp3.SampleRate, false);
        }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored and every file is decoded as MP3, whereas Unity decodes by the
        /// given type.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAudioClip());
        }
    }
}
