/*
 * Downloads the audio or video of a YouTube link into a folder the user picks. StartDownload
 * checks the link text and starts a coroutine. The coroutine asks for a folder, stores it in
 * JSONPlayerPrefs and launches the async YouTubeClientDownload. The two then share
 * currentDownloadProgress and currentDownloadFinished: the async method writes them and the
 * coroutine reads them each frame to drive the percent label and the bar. The MP3 toggle chooses
 * the highest-bitrate audio-only stream, and otherwise the highest-quality muxed stream is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using YoutubeExplode;
using YoutubeExplode.Converter;
using YoutubeExplode.Videos;
using YoutubeExplode.Videos.Streams;

public class MP3Downloader : MonoBehaviour
{
    [SerializeField] private Animator downloadsTrayAnimator;

    [Space]
    [SerializeField] private Zalvoria_InputField URLInputField;
    [SerializeField] private Toggle MP3Toggle;
    [SerializeField] private Toggle MP4Toggle;

    [Space]
    [SerializeField] private TextMeshProUGUI fileNameDisplay;
    [SerializeField] private TextMeshProUGUI progressDisplay;
    [SerializeField] private Slider progressBar;

    [Space]
    [SerializeField] private UnityEvent onDownloadRequest;
    [SerializeField] private UnityEvent onDowloadBegin;
    [SerializeField] private UnityEvent onDownloadEnd;

    private bool trayIsOpen;
    private string latestSelectedDownloadFolder;

    private double currentDownloadProgress;
    private bool currentDownloadFinished;

    [ContextMenu("Download Demo MP3")]
    public void _demoMP3()
    {
        YouTubeClientDownload("https://youtu.be/AoWOz6BmWhE?si=UKdx9sHAy9EY455c", Application.persistentDataPath);
    }

    IEnumerator Start()
    {
        // Until the saved prefs have loaded, latestSelectedDownloadFolder stays null. After that
        // it falls back to the Downloads known folder when no folder has been saved.
        yield return new WaitUntil(() => JSONPlayerPrefs.alreadyLoaded);
        latestSelectedDownloadFolder = JSONPlayerPrefs.GetString("LatestDownloadFolder", MainMenu.KnownFolders.GetPath(MainMenu.KnownFolder.Downloads));
    }

    public void ToggleDownloadsTray()
    {
        trayIsOpen = !trayIsOpen;
        downloadsTrayAnimator.SetBool("Show", trayIsOpen);
    }

    public void ApplyAudioToggle(bool enable)
    {
        // Only switching a toggle on clears the other one. Switching one off can leave both off,
        // and then MP3Toggle.isOn is false, so the download takes the video branch.
        if (enable)
        {
            MP4Toggle.isOn = false;
        }
    }

    public void ApplyVideoToggle(bool enable)
    {
        if (enable)
        {
            MP3Toggle.isOn = false;
        }
    }

    public void ClearStartPage()
    {
        URLInputField.text = string.Empty;
        MP3Toggle.isOn = true;
        MP4Toggle.isOn = false;
        fileNameDisplay.text = string.Empty;
        progressDisplay.text = string.Empty;
        progressBar.value = 0;
    }

    public void StartDownload()
    {
        if (string.IsNullOrEmpty(URLInputField.text))
        {
            ToastNotification.Show("No has ingresado ningún enlace.", ToastNotification.NotificationType.Error);
            return;
        }

        // This is a substring test, so any text containing either prefix anywhere passes.
        if (!URLInputField.text.Contains("https://youtu.be") && !URLInputField.text.Contains("https://youtube"))
        {
            ToastNotification.Show("Sólo se admiten enlaces de YouTube.", ToastNotification.NotificationType.Error);
            return;
        }

        StartCoroutine(DownloadMP3Coroutine());
    }

    private IEnumerator DownloadMP3Coroutine()
    {
        string[] selectedFolder = StandaloneFileBrowser.OpenFolderPanel("Elige dónde Guardar la Descarga", latestSelectedDownloadFolder, false);

        // Cancelling the folder panel ends the coroutine before any event fires or any pref is
        // written.
        if (selectedFolder == null || selectedFolder.Length == 0)
        {
            yield break;
        }

        latestSelectedDownloadFolder = selectedFolder[0];

        if (string.IsNullOrEmpty(latestSelectedDownloadFolder))
        {
            yield break;
        }

        JSONPlayerPrefs.SetString("LatestDownloadFolder", latestSelectedDownloadFolder);
        JSONPlayerPrefs.Save(null);
        // onDownloadRequest fires as soon as a folder is chosen. onDowloadBegin fires later, once
        // the stream has been picked.
        onDownloadRequest.Invoke();

        YouTubeClientDownload(URLInputField.text, latestSelectedDownloadFolder);

        // The loop polls the shared fields once per frame. It ends when the async method sets
        // currentDownloadFinished, on success or in its catch block.
        while (!currentDownloadFinished)
        {
            // For example, a progress of 0.423 becomes 42.3, rounds up to 43 and is shown as "43"
            // followed by a bold, smaller percent sign.
            progressDisplay.text = $"{Mathf.Ceil((float)currentDownloadProgress * 100f)}<b><size=20>%";
            progressBar.value = (float)currentDownloadProgress;
            yield return null;
        }

        yield return null;
    }

    private void CallDownloadBegin()
    {
        onDowloadBegin.Invoke();
    }

    private void CallDownloadEnd()
    {
        // ClearStartPage runs after the toast and empties the link, the labels and the bar, and
        // turns the toggles back to MP3.
        onDownloadEnd.Invoke();
        ToastNotification.Show("¡La descarga terminó!", ToastNotification.NotificationType.Message);
        ClearStartPage();
    }

    /// <summary>
    /// Runs as async void, so the caller gets no completion or exception. The end is signalled only
    /// through currentDownloadFinished, with CallDownloadEnd on success or an error toast on failure.
    /// </summary>
    public async void YouTubeClientDownload(string url, string folderPath)
    {
        try
        {
            YoutubeClient client = new YoutubeClient();

            // This runs synchronously, before the first await returns control to the coroutine. A
            // finished flag left true by an earlier download is therefore cleared before the
            // polling loop first checks it.
            currentDownloadFinished = false;
            Video videoInfo = await client.Videos.GetAsync(url);
            StreamManifest manifest = await client.Videos.Streams.GetManifestAsync(url);

            IStreamInfo videoStreamInfo;

            if (MP3Toggle.isOn)
            {
                // In MP3 mode the file is always named .mp3, whatever container the audio stream
                // has.
                videoStreamInfo = manifest.GetAudioOnlyStreams().GetWithHighestBitrate();
            }
            else
            {
                videoStreamInfo = manifest.GetMuxedStreams().GetWithHighestVideoQuality();
            }

            CallDownloadBegin();
            // The label shows the raw title, while the saved path uses the title passed through
            // MainMenu.RemoveInvalidChars.
            fileNameDisplay.text = $"{videoInfo.Title}" + (MP3Toggle.isOn ? ".mp3" : $".{videoStreamInfo.Container}");
            progressDisplay.text = $"0<b><size=20>%";

            using Stream video = await client.Videos.Streams.GetAsync(videoStreamInfo);

            // The callback only stores the latest fraction, from 0 to 1, for the coroutine to
            // read.
            var currentProgress = new Progress<double>(p =>
            {
                currentDownloadProgress = p;
            });

            // DownloadAsync is given the URL again, together with the output path built from the
            // folder, the cleaned title and the chosen extension.
            await client.Videos.DownloadAsync
            (
                url,
                new ConversionRequestBuilder(folderPath + "/" + MainMenu.RemoveInvalidChars(videoInfo.Title) + (MP3Toggle.isOn ? ".mp3" : $".{videoStreamInfo.Container}"))
                .Build(), currentProgress
            );

            // The flag is set before CallDownloadEnd, so the polling loop stops on its next frame
            // and the page reset is not overwritten.
            currentDownloadFinished = true;
            CallDownloadEnd();
        }
        catch (Exception e)
        {
            // A missing or private video, or a network error: the polling loop ends and the tray
            // leaves the downloading state, with the link kept for another try.
            Debug.LogException(e);
            currentDownloadFinished = true;
            onDownloadEnd.Invoke();
            ToastNotification.Show("No se pudo descargar el video.", ToastNotification.NotificationType.Error);
        }
    }
}
