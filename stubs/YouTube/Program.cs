// Stand-in for YouTube's web server, which the build machines can't reach. An HTTP proxy on 127.0.0.1
// that answers CONNECT www.youtube.com:443 itself, over TLS with a certificate of an authority it
// makes at start, and serves from a folder what YoutubeExplode asks for: the watch page, the visitor
// data, the player response and the streams. Each "<title>.mp4" with a "<title>.mp3" beside it is one
// video: its muxed stream and its audio-only stream.
// Start: dotnet run --project stubs/YouTube -- <videos folder> <port>
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

public static class YouTubeServer
{
    // Video id → the path of its two files without the extension.
    static readonly Dictionary<string, string> videos = new Dictionary<string, string>();
    static X509Certificate2 certificate;

    public static void Main(string[] args)
    {
        foreach (string mp4 in Directory.GetFiles(args[0], "*.mp4").Where(f => File.Exists(Path.ChangeExtension(f, ".mp3"))))
        {
            videos[Hash(Path.GetFileNameWithoutExtension(mp4), 11)] = mp4.Substring(0, mp4.Length - 4);
        }

        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        string authorityFile = Path.Combine(Path.GetTempPath(), $"youtube-authority-{port}.pem");
        certificate = MakeCertificate(authorityFile);

        Console.WriteLine($"HTTPS_PROXY=http://127.0.0.1:{port} SSL_CERT_FILE={authorityFile}");
        foreach (var video in videos)
        {
            Console.WriteLine($"https://youtu.be/{video.Key}  {Path.GetFileName(video.Value)}");
        }

        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            _ = Task.Run(() => Serve(client));
        }
    }

    // A stable id from [A-Za-z0-9_-]: the start of the URL-safe Base64 of the text's SHA-1.
    static string Hash(string text, int length)
    {
        return Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(text))).Replace('+', '-').Replace('/', '_').Substring(0, length);
    }

    // An authority, written as PEM to authorityFile, and the certificate for www.youtube.com it signs.
    static X509Certificate2 MakeCertificate(string authorityFile)
    {
        using RSA authorityKey = RSA.Create(2048);
        CertificateRequest authorityRequest = new CertificateRequest("CN=YouTube stand-in authority", authorityKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        authorityRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        authorityRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
        using X509Certificate2 authority = authorityRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        File.WriteAllText(authorityFile, authority.ExportCertificatePem());

        RSA key = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest("CN=www.youtube.com", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("www.youtube.com");
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using X509Certificate2 signed = request.Create(authority, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30), RandomNumberGenerator.GetBytes(8));
        return signed.CopyWithPrivateKey(key);
    }

    // One proxy connection: CONNECT, then TLS, then HTTP/1.1 requests until the client closes it.
    static async Task Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                Stream stream = client.GetStream();
                string connect = await ReadHead(stream);
                if (connect == null || !connect.StartsWith("CONNECT "))
                {
                    return;
                }
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                SslStream tls = new SslStream(stream);
                await tls.AuthenticateAsServerAsync(certificate);

                string head;
                while ((head = await ReadHead(tls)) != null)
                {
                    string[] lines = head.Split("\r\n");
                    string length = lines.FirstOrDefault(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
                    byte[] body = new byte[length == null ? 0 : int.Parse(length.Substring(15).Trim())];
                    await tls.ReadExactlyAsync(body);
                    await Answer(tls, lines[0].Split(' ')[1], Encoding.UTF8.GetString(body));
                }
            }
            catch (IOException)
            {
                // The client closed the connection.
            }
        }
    }

    // The request line and headers, without the blank line; null when the connection ends first.
    static async Task<string> ReadHead(Stream stream)
    {
        StringBuilder head = new StringBuilder();
        byte[] one = new byte[1];
        while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
        {
            if (await stream.ReadAsync(one) == 0)
            {
                return null;
            }
            head.Append((char)one[0]);
        }
        return head.ToString(0, head.Length - 4);
    }

    static async Task Answer(Stream stream, string target, string body)
    {
        string path = target.Split('?')[0];
        var query = HttpUtility.ParseQueryString(target.Contains('?') ? target.Substring(target.IndexOf('?')) : "");
        string id = path == "/youtubei/v1/player" ? JsonDocument.Parse(body).RootElement.GetProperty("videoId").GetString() : query["v"];
        byte[] content = null;
        string type = "text/html; charset=utf-8";

        if (path == "/sw.js_data")
        {
            object[] visitor = new object[14];
            visitor[13] = Hash(Guid.NewGuid().ToString(), 27);
            content = Encoding.UTF8.GetBytes(")]}'\n" + JsonSerializer.Serialize(new object[] { new object[] { null, null, new object[] { new object[] { visitor } } } }));
        }
        else if (id == null || !videos.ContainsKey(id))
        {
            // An unknown video: 404.
        }
        else if (path == "/watch")
        {
            content = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><meta property=\"og:url\" content=\"https://www.youtube.com/watch?v=" + id + "\"></head>" +
                "<body><div id=\"player\"></div><script>var ytInitialPlayerResponse = " + PlayerResponse(id) + ";</script></body></html>");
        }
        else if (path == "/youtubei/v1/player")
        {
            content = Encoding.UTF8.GetBytes(PlayerResponse(id));
            type = "application/json";
        }
        else if (path == "/videoplayback")
        {
            // itag 18 is the muxed .mp4, 140 the audio-only .mp3; range is "<first>-<last>", both included.
            byte[] file = File.ReadAllBytes(videos[id] + (query["itag"] == "18" ? ".mp4" : ".mp3"));
            long[] range = (query["range"] ?? "0-" + (file.Length - 1)).Split('-').Select(long.Parse).ToArray();
            content = file[(int)range[0]..(int)(Math.Min(range[1], file.Length - 1) + 1)];
            type = "application/octet-stream";
        }

        string status = content == null ? "404 Not Found" : "200 OK";
        content ??= Array.Empty<byte>();
        await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: {type}\r\nContent-Length: {content.Length}\r\n\r\n"));
        await stream.WriteAsync(content);
        await stream.FlushAsync();
    }

    // What the player asks for a video: its details and its two streams, from the video's files.
    static string PlayerResponse(string id)
    {
        string file = videos[id];
        string folder = Path.GetFileName(Path.GetDirectoryName(file));
        double seconds = double.Parse(Probe(file + ".mp4"), CultureInfo.InvariantCulture);
        return JsonSerializer.Serialize(new
        {
            playabilityStatus = new { status = "OK" },
            videoDetails = new
            {
                videoId = id,
                title = Path.GetFileName(file),
                author = folder,
                channelId = "UC" + Hash(folder, 22),
                lengthSeconds = ((int)Math.Ceiling(seconds)).ToString(CultureInfo.InvariantCulture),
            },
            microformat = new { playerMicroformatRenderer = new { uploadDate = File.GetLastWriteTime(file + ".mp4").ToString("yyyy-MM-dd'T'HH:mm:sszzz") } },
            streamingData = new
            {
                formats = new[] { Format(id, 18, file + ".mp4", "video/mp4; codecs=\"avc1.42001E, mp4a.40.2\"", seconds) },
                adaptiveFormats = new[] { Format(id, 140, file + ".mp3", "audio/mp3; codecs=\"mp3\"", seconds) },
            },
        });
    }

    static object Format(string id, int itag, string file, string mimeType, double seconds)
    {
        long size = new FileInfo(file).Length;
        return new
        {
            itag,
            url = $"https://www.youtube.com/videoplayback?v={id}&itag={itag}",
            mimeType,
            bitrate = (long)(size * 8 / seconds),
            contentLength = size.ToString(CultureInfo.InvariantCulture),
        };
    }

    // The file's duration in seconds, as ffprobe (Debian's ffmpeg package) prints it.
    static string Probe(string file)
    {
        ProcessStartInfo start = new ProcessStartInfo("ffprobe") { RedirectStandardOutput = true };
        foreach (string arg in new[] { "-v", "error", "-show_entries", "format=duration", "-of", "csv=p=0", file })
        {
            start.ArgumentList.Add(arg);
        }
        using Process process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        return output;
    }
}
