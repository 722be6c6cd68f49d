// Stand-in for the YoutubeExplode conversion add-on: downloads a stream and converts it with ffmpeg.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using YoutubeExplode.Videos;
using YoutubeExplode.Videos.Streams;

namespace YoutubeExplode.Converter
{
    public class ConversionRequest
    {
        public string OutputFilePath { get; }
        // The output file's extension without the dot, e.g. "mp3" or "mp4".
        public string Format { get; }

        public ConversionRequest(string outputFilePath, string format)
        {
            OutputFilePath = outputFilePath;
            Format = format;
        }
    }

    public class ConversionRequestBuilder
    {
        private readonly string _outputFilePath;

        public ConversionRequestBuilder(string outputFilePath)
        {
            _outputFilePath = outputFilePath;
        }

        public ConversionRequest Build()
        {
            // The format comes only from the output path's extension, and this builder takes no
            // other settings, whereas YoutubeExplode's builder can also set the container, the
            // preset and the ffmpeg path.
            return new ConversionRequest(_outputFilePath, Path.GetExtension(_outputFilePath).TrimStart('.').ToLowerInvariant());
        }
    }

    public static class ConversionExtensions
    {
        // Audio output (.mp3) takes the audio-only stream with the highest bitrate, anything else the
        // muxed stream with the highest video quality. The download reports 0..0.9, ffmpeg the rest.
        public static async ValueTask DownloadAsync(this VideoClient videoClient, VideoId videoId, ConversionRequest request,
            IProgress<double> progress = null, CancellationToken cancellationToken = default)
        {
            StreamManifest manifest = await videoClient.Streams.GetManifestAsync(videoId, cancellationToken);
            // For any format other than mp3, this takes the single best stream that already holds
            // both video and audio, whereas YoutubeExplode's converter downloads the best separate
            // video and audio streams and joins them with ffmpeg.
            IStreamInfo streamInfo = request.Format == "mp3"
                ? manifest.GetAudioOnlyStreams().GetWithHighestBitrate()
                : manifest.GetMuxedStreams().GetWithHighestVideoQuality();

            string tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + streamInfo.Container.Name);
            try
            {
                await videoClient.Streams.DownloadAsync(streamInfo, tempPath, new ScaledProgress(progress, 0.9), cancellationToken);
                await RunFfmpegAsync(tempPath, request.OutputFilePath, streamInfo.Container.Name == request.Format, cancellationToken);
                progress?.Report(1.0);
            }
            finally
            {
                File.Delete(tempPath);
            }
        }

        private static async Task RunFfmpegAsync(string input, string output, bool sameFormat, CancellationToken cancellationToken)
        {
            var startInfo = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true, UseShellExecute = false };
            foreach (string arg in new[] { "-nostdin", "-y", "-loglevel", "error", "-i", input })
            {
                startInfo.ArgumentList.Add(arg);
            }
            if (sameFormat)
            {
                startInfo.ArgumentList.Add("-c");
                startInfo.ArgumentList.Add("copy");
            }
            startInfo.ArgumentList.Add(output);

            Process process;
            try
            {
                process = Process.Start(startInfo);
            }
            catch (Win32Exception e)
            {
                throw new InvalidOperationException("ffmpeg was not found on PATH; install Debian's ffmpeg package (apt-get install ffmpeg).", e);
            }
            using (process)
            {
                string errors = await process.StandardError.ReadToEndAsync(cancellationToken);
                await process.WaitForExitAsync(cancellationToken);
                if (process.ExitCode != 0)
                {
                    string tail = errors.Length > 1000 ? errors.Substring(errors.Length - 1000) : errors;
                    throw new InvalidOperationException($"ffmpeg failed with exit code {process.ExitCode}: {tail.Trim()}");
                }
            }
        }

        private sealed class ScaledProgress : IProgress<double>
        {
            private readonly IProgress<double> _target;
            private readonly double _scale;

            public ScaledProgress(IProgress<double> target, double scale)
            {
                _target = target;
                _scale = scale;
            }

            public void Report(double value)
            {
                _target?.Report(value * _scale);
            }
        }
    }
}
