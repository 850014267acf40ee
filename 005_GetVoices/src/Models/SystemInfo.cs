/*
 * Keeps the voices found installed on this machine, split into compact and premium lists, by
 * scanning the 32-bit view of the uninstall registry keys. DiscoverInstalledVoices clears and
 * refills both lists. Each subkey whose DisplayName matches the product pattern and whose
 * UninstallString holds a braced GUID becomes an InstalledVoice, with its language looked up by
 * name in ReferenceVoices. ReferenceVoices must therefore be set before discovery, and
 * AreOnlyVE1VoicesInstalled reads the lists, so discovery must run first.
 */
using FSLogging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace GetVoices.Models
{
  internal sealed class SystemInfo
  {
    static SystemInfo () =>
      Instance = new SystemInfo ();
    public static SystemInfo Instance { get; }
    public IEnumerable<InstalledVoice> InstalledCompactVoices => m_installedCompactVoices;
    public IEnumerable<InstalledVoice> InstalledPremiumVoices => m_installedPremiumVoices;
    /// <summary>
    /// Premium voices come first, then compact ones; the result is a live view over both lists.
    /// </summary>
    public IEnumerable<InstalledVoice> InstalledVoices =>
      Enumerable.Concat (m_installedPremiumVoices, m_installedCompactVoices);
    public IEnumerable<Voice> ReferenceVoices { get; set; } = null;
    /// <summary>
    /// True only when the 64-bit registry view holds the legacy install key with a non-empty Target
    /// value and discovery found no voices at all; any registry error is logged and yields false.
    /// </summary>
    public bool AreOnlyVE1VoicesInstalled ()
    {
      // Determine if VE1.1's Target is set.
      bool ve1LegacyVoicesOnly = false;
      try
      {
        using (RegistryKey hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        {
          using (RegistryKey vocalizerSubkey = hklmKey.OpenSubKey (RegistryVE1Install))
          {
            if (vocalizerSubkey != null)
            {
              string ve1target = (string) vocalizerSubkey.GetValue ("Target");
              if (!string.IsNullOrEmpty(ve1target) && (InstalledVoices?.Any() == false))
              {
                ve1LegacyVoicesOnly = true;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, "An error occurred while attempting to search for a VE1 installation.");
        Logging.FSLogError (Logger.General, ex);
      }
      return ve1LegacyVoicesOnly;
    }

    public void DiscoverInstalledVoices ()
    {
      // Clear the current list.
      m_installedCompactVoices.Clear ();
      m_installedPremiumVoices.Clear ();

      // Search the registry for installed voices.
      try
      {
        using (RegistryKey hklmKey = RegistryKey.OpenBaseKey (RegistryHive.LocalMachine, RegistryView.Registry32))
        {
          using (RegistryKey uninstallKey = hklmKey.OpenSubKey (RegistryUninstallRoot))
          {
            // Any exception, including a missing uninstall key, ends the scan and is logged,
            // leaving the voices found up to that point in the lists.
            foreach (string subkeyName in uninstallKey.GetSubKeyNames ())
            {
              using (RegistryKey programKey = uninstallKey.OpenSubKey (subkeyName))
              {
                InstalledVoice installedVoice = GetInstalledVoiceFromRegistryKey (programKey);
                if (installedVoice != null)
                {
                  // Only a voiceType of exactly "Compact" goes to the compact list; anything else,
                  // including an empty type, is counted as premium. Contains compares by
                  // ProductCode, so a product listed under several subkeys is added once.
                  if (installedVoice.VoiceType == "Compact")
                  {
                    if (!m_installedCompactVoices.Contains (installedVoice))
                      m_installedCompactVoices.Add (installedVoice);
                  }
                  else
                  {
                    if (!m_installedPremiumVoices.Contains (installedVoice))
                      m_installedPremiumVoices.Add (installedVoice);
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, "An error occurred while attempting to discover installed voices.");
        Logging.FSLogError (Logger.General, ex);
      }
    }

    /// <summary>
    /// Matches on the exact voice name, case-sensitive.
    /// </summary>
    public bool IsPremiumVoiceInstalled (string voiceName)
    {
      return InstalledPremiumVoices.Any (v => v.VoiceName == voiceName);
    }

    private InstalledVoice GetInstalledVoiceFromRegistryKey (RegistryKey key)
    {
      // Raise an exception if key is null.
      if (key == null) throw new ArgumentNullException (nameof (key));

      // This key is not of interest if it doesn't have a DisplayName entry.
      string displayName = (string) key.GetValue ("DisplayName");
      if (string.IsNullOrEmpty (displayName))
      {
        return null;
      }

      // Attempt to match on the "Vocalizer Expressive" name.
      var match = VocalizerExpressiveProductRegex.Match (displayName);
      if (match.Success)
      {
        // Attempt to get the product code.
        string uninstallString = (string) key.GetValue ("UninstallString");
        if (uninstallString != null)
        {
          var productMatch = ProductCodeRegex.Match (uninstallString);
          if (productMatch.Success)
          {
            // Create the InstalledVoice object.
            var installedVoice = new InstalledVoice
            {
              VoiceName = match.Groups["voiceName"].Value,
              VoiceType = match.Groups["voiceType"].Value,
              DisplayVersion = (string) key.GetValue ("DisplayVersion"),
              ProductCode = productMatch.Groups["productCode"].Value
            };

            // Get the language from the reference voices if possible.
            if (ReferenceVoices != null)
            {
              var referenceVoices = from v in ReferenceVoices
                                    where v.VoiceName == installedVoice.VoiceName
                                    select v;
              Voice referenceVoice = referenceVoices.FirstOrDefault();
              // Language stays null when ReferenceVoices is unset and becomes an empty string when
              // no reference voice has the same name.
              installedVoice.Language = referenceVoice?.Language ?? "";
            }

            // Success!
            return installedVoice;
          }
        }
      }

      // Not a supported product.
      return null;
    }


    /// <summary>
    /// The version is one or more digits and dots, then voiceName takes one run of word characters
    /// and voiceType takes the rest: after the expected prefix, "2.2 Tom Premium High" gives
    /// voiceName "Tom" and voiceType "Premium High".
    /// </summary>
    private readonly Regex VocalizerExpressiveProductRegex = new Regex("^Vocalizer Expressive\\s+[\\d\\.]+\\s+(?<voiceName>\\w+)\\s*(?<voiceType>.*)$");
    /// <summary>
    /// Captures the first GUID written in braces, as 8-4-4-4-12 hex digits, and returns it without
    /// the braces.
    /// </summary>
    private readonly Regex ProductCodeRegex = new Regex("{(?<productCode>[0-9A-Fa-f]{8}-(?:[0-9A-Fa-f]{4}-){3}[0-9A-Fa-f]{12})}");
    private readonly string RegistryUninstallRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    private readonly string RegistryVE1Install = @"SOFTWARE\NordaVo\VocalizerExpressive\1.1";

    private List<InstalledVoice> m_installedCompactVoices = new List<InstalledVoice>();
    private List<InstalledVoice> m_installedPremiumVoices = new List<InstalledVoice>();
  }
}
