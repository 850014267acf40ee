/*
 * Loads the list of downloadable voices from a JSON manifest whose location comes from the path
 * attribute of configuration/voiceservermanifest in GetVoices.xml beside the executable. Connect
 * resolves that path and downloads it to the temp folder when it is an HTTP or HTTPS URL. It then
 * parses the local file and records the outcome in IsConnected and ErrorString instead of
 * throwing. The helpers log and rethrow, so every failure ends in Connect's catch block.
 */
using FSLogging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;
using GetVoices.Localization;

namespace GetVoices.Models
{
  internal class VoiceServer
  {
    // Localized errors.
    private static readonly string StandardError =
      Localizer.Localize ("Unable to communicate with the server. Check your Internet connection and try again. " +
                          "If the problem persists, contact technical support for assistance.");
    private static readonly string ErrorCodeFormat = Localizer.Localize ("\n\nError Code:  {0}");

    public string ErrorString { get; private set; }
    public bool IsConnected { get; private set; }
    public IEnumerable<Voice> Voices => m_voices;

    public bool Connect ()
    {
      // Reset so a status code from an earlier failed attempt is not appended to this attempt's
      // error.
      m_httpStatusCode = null;
      try
      {
        // Get the manifest path.
        string manifestPath = GetManifestPath ();

        // Download the manifest if it's an HTTP(S) URL.
        Uri uri;
        if (Uri.TryCreate (manifestPath, UriKind.Absolute, out uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
          // The download keeps the URL's file name and overwrites any earlier copy, so a URL
          // ending in /voices.json is saved as voices.json in the temp folder.
          string localPath = Path.Combine (Path.GetTempPath (), Path.GetFileName (uri.LocalPath));
          DownloadManifest (uri, localPath);
          manifestPath = localPath;
        }

        // Parse the local manifest file.
        ParseManifestFile (manifestPath);
        IsConnected = true;
        ErrorString = null;
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, "Failed to connect to the voice server.");
        Logging.FSLogError (Logger.General, ex);
        IsConnected = false;
        string errorString = StandardError;
        // Only download failures that carried an HTTP response set the status code; for a 404 the
        // message ends with a blank line and "Error Code:  404".
        if (m_httpStatusCode.HasValue)
          errorString += string.Format (ErrorCodeFormat, (int) m_httpStatusCode.Value);
        ErrorString = errorString;
      }

      return (IsConnected);
    }

    private void DownloadManifest (Uri manifestUri, string localPath)
    {
      // Download the file at 'manifestUri' to local path 'localPath'.
      try
      {
        using (WebClient webClient = new WebClient ())
        {
          webClient.DownloadFile (manifestUri, localPath);
        }
      }
      catch (WebException ex)
      {
        // Response is null when no server reply arrived, such as on a failed connection, leaving
        // the status unset.
        m_httpStatusCode = ((HttpWebResponse) ex.Response)?.StatusCode;
        Logging.FSLogError (Logger.General, "Error downloading the server manifest file. Status code: {0}", m_httpStatusCode);
        throw;
      }
    }

    private void ParseManifestFile(string manifestFile)
    {
      // Parse the manifest file (JSON format) and save the voices.
      try
      {
        using (StreamReader file = File.OpenText(manifestFile))
        {
          JsonSerializer jsonReader = new JsonSerializer();
          var manifestData = (VoiceServerManifest) jsonReader.Deserialize(file, typeof(VoiceServerManifest));

          // Copy the voices to the member list.
          m_voices.Clear ();
          // The list is cleared only after deserialization succeeds, so a malformed file keeps the
          // previous voices; a manifest without Voices throws here and leaves the list empty.
          foreach (var voice in manifestData.Voices)
          {
            m_voices.Add (voice);
          }
        }
      }
      catch (Exception)
      {
        Logging.FSLogError (Logger.General, "Error parsing the server manifest file.");
        throw;
      }
    }

    private string GetManifestPath ()
    {
      // Read the GetVoices.xml file in the application directory and
      // extract the manifest path.
      try
      {
        string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        var xmlDoc = new XmlDocument();
        xmlDoc.Load (Path.Combine(exePath, "GetVoices.xml"));
        var versionNode = xmlDoc.SelectSingleNode("/configuration/voiceservermanifest");
        // A relative file path is read beside the executable, like GetVoices.xml itself.
        string path = versionNode.Attributes["path"].Value;
        // An absolute, well-formed URI is returned as is; anything else is joined to the
        // executable's folder.
        return Uri.IsWellFormedUriString (path, UriKind.Absolute) ? path : Path.Combine (exePath, path);
      }
      catch (Exception)
      {
        Logging.FSLogError (Logger.General, "Failed to get the manifest path from GetVoices.xml.");
        throw;
      }
    }

    private List<Voice> m_voices = new List<Voice>();
    private HttpStatusCode? m_httpStatusCode;
  }
}
