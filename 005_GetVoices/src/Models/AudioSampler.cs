/*
 * Plays an mp3 sample for the selected voice from a "Samples" folder beside the executable,
 * through one shared MediaPlayer. Setting CurrentVoice maps the voice name to a file path and
 * checks that the file exists. PlaySampleForCurrentVoice then stops any playback, opens that path
 * and plays it. IsPlaying is set on play and cleared by Stop or when the media ends.
 */
using FSLogging;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media;

namespace GetVoices.Models
{
  internal sealed class AudioSampler
  {
    /// <summary>
    /// The static constructor builds the single instance, so the samples root and the MediaEnded
    /// handler are set up once per process.
    /// </summary>
    static AudioSampler() =>
      Instance = new AudioSampler();
    private AudioSampler ()
    {
      // Remove the trailing "GetVoices.exe" from the exe path and append "Samples".
      string exePath = Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location);
      m_samplesRoot = Path.Combine (exePath, "Samples");

      // Subscribe to the MediaPlayer completed event.
      m_mediaPlayer.MediaEnded += OnMediaEnded;
    }

    public static AudioSampler Instance { get; }
    public string CurrentVoice
    {
      get => m_currentVoice;
      set
      {
        m_currentVoice = value;
        // Each assignment recomputes the sample path, so a voice with no sample file leaves the
        // path null and CanPlaySampleForCurrentVoice false.
        UpdateCurrentSamplePath ();
      }
    }
    public bool IsPlaying { get; set; } = false;

    public void PlaySampleForCurrentVoice ()
    {
      // Check preconditions.
      if (string.IsNullOrEmpty (m_currentSamplePath))
      {
        Logging.FSLogError (Logger.General, "Current sample path is null or empty.");
        return;
      }

      // Play current sample.
      try
      {
        // Stopping first lets a new request replace a sample that is still playing.
        Stop ();
        m_mediaPlayer.Open (new Uri (m_currentSamplePath));
        m_mediaPlayer.Play ();
        IsPlaying = true;
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, ex);
      }
    }

    public bool CanPlaySampleForCurrentVoice ()
    {
      return (m_currentSamplePath != null);
    }

    public void Stop ()
    {
      // Stop the currently playing sample.
      m_mediaPlayer.Stop ();
      IsPlaying = false;
    }

    private void UpdateCurrentSamplePath ()
    {
      m_currentSamplePath = null;

      // Check precondition.
      if (string.IsNullOrEmpty (CurrentVoice))
      {
        Logging.FSLogError (Logger.General, "CurrentVoice is null or empty.");
        return;
      }

      // Create the path.
      string sampleFilename = CurrentVoice.Replace (' ', '_') + ".mp3";
      // Spaces become underscores, so voice "Tom Premium" maps to Samples\Tom_Premium.mp3.
      string path = Path.Combine (m_samplesRoot, sampleFilename);

      // Make sure the path exists.
      if (!File.Exists (path))
      {
        Logging.FSLogError (Logger.General, "Expected sample does not exist: {0}", path);
        return;
      }

      m_currentSamplePath = path;
    }

    private void OnMediaEnded (object sender, EventArgs e)
    {
      IsPlaying = false;
    }

    private string m_currentVoice;
    private string m_currentSamplePath;
    private readonly string m_samplesRoot;
    private MediaPlayer m_mediaPlayer = new MediaPlayer ();
  }
}
