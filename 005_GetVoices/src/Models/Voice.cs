/*
 * One downloadable voice as listed in the server manifest and deserialized from its JSON; the
 * shown code reads VoiceName to match installed voices and Language to label them.
 */
namespace GetVoices.Models
{
  public class Voice
  {
    public string VoiceName { get; set; }
    public string VoiceType { get; set; }
    public int MajorVersion { get; set; }
    public int MinorVersion { get; set; }
    public int BuildVersion { get; set; }
    public string Extension { get; set; }
    public string Language { get; set; }
    public string MajorLanguage { get; set; }
    public string ShortLanguage { get; set; }
    public string FileName { get; set; }
    public string DownloadURL { get; set; }
  }
}
