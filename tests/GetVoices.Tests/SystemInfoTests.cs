/*
 * Tests voice discovery by writing registry keys under HKLM, calling DiscoverInstalledVoices on
 * the SystemInfo singleton and checking how it sorted what it found. AddUninstallEntry writes one
 * entry per call under a fresh key. CreateKey records the top key each write added. Dispose
 * deletes those keys, clears ReferenceVoices and runs discovery again, so the singleton no longer
 * holds the test's voices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GetVoices.Models;
using Microsoft.Win32;
using Xunit;

namespace GetVoices.Tests
{
  /// <summary>
  /// SystemInfo reads the installed voices from HKLM, which mono keeps in files under
  /// /etc/mono/registry. Each test removes every key it created.
  /// </summary>
  public class SystemInfoTests : IDisposable
  {
    private const string UninstallRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    private const string VE1Install = @"SOFTWARE\NordaVo\VocalizerExpressive\1.1";
    private const string HarrietCode = "0A1B2C3D-1111-2222-3333-444455556666";
    private const string OdileCode = "9F8E7D6C-AAAA-BBBB-CCCC-DDDDEEEEFFFF";

    [Fact]
    public void DiscoverInstalledVoices_SplitsPremiumAndCompact_WithProductCodesAndLanguages ()
    {
      // The display name carries the voice name and type expected back, and the braces of the
      // MsiExec command carry the product code.
      AddUninstallEntry ("Vocalizer Expressive 2.2 Harriet Premium", "MsiExec.exe /X{" + HarrietCode + "}");
      // The same product listed twice counts once.
      AddUninstallEntry ("Vocalizer Expressive 2.2 Harriet Premium", "MsiExec.exe /I{" + HarrietCode + "}");
      AddUninstallEntry ("Vocalizer Expressive 2.2 Odile Compact", "MsiExec.exe /X{" + OdileCode + "}");
      // Not voices: another product, and a voice entry without a product code.
      AddUninstallEntry ("Other Program 2.2 Bertram Premium", "MsiExec.exe /X{" + Guid.NewGuid () + "}");
      AddUninstallEntry ("Vocalizer Expressive 2.2 Gaspard Premium", "uninstall.exe");

      SystemInfo systemInfo = SystemInfo.Instance;
      // The languages asserted below come from this list, matched by voice name.
      systemInfo.ReferenceVoices = new[]
      {
        new Voice { VoiceName = "Harriet", Language = "English (United Kingdom)" },
        new Voice { VoiceName = "Odile", Language = "French (France)" }
      };
      systemInfo.DiscoverInstalledVoices ();

      InstalledVoice harriet = Assert.Single (systemInfo.InstalledPremiumVoices, v => v.VoiceName == "Harriet");
      Assert.Equal (HarrietCode, harriet.ProductCode);
      Assert.Equal ("Premium", harriet.VoiceType);
      Assert.Equal ("English (United Kingdom)", harriet.Language);
      InstalledVoice odile = Assert.Single (systemInfo.InstalledCompactVoices, v => v.VoiceName == "Odile");
      Assert.Equal (OdileCode, odile.ProductCode);
      Assert.DoesNotContain (systemInfo.InstalledVoices, v => v.VoiceName == "Bertram" || v.VoiceName == "Gaspard");
      Assert.True (systemInfo.IsPremiumVoiceInstalled ("Harriet"));
      // The Compact entry lands in the compact list, so IsPremiumVoiceInstalled is false for it.
      Assert.False (systemInfo.IsPremiumVoiceInstalled ("Odile"));
    }

    [Fact]
    public void AreOnlyVE1VoicesInstalled_WhileNoVersion2VoiceIsFound ()
    {
      SystemInfo systemInfo = SystemInfo.Instance;
      using (RegistryKey ve1 = CreateKey (VE1Install))
      {
        ve1.SetValue ("Target", @"C:\VE1");
      }
      systemInfo.DiscoverInstalledVoices ();
      // Whether version 2 voices already exist on the machine is not fixed, so the expectation
      // follows what discovery found: true only with none.
      Assert.Equal (!systemInfo.InstalledVoices.Any (), systemInfo.AreOnlyVE1VoicesInstalled ());

      // One version 2 voice is enough to make it false.
      AddUninstallEntry ("Vocalizer Expressive 2.2 Harriet Premium", "MsiExec.exe /X{" + HarrietCode + "}");
      systemInfo.DiscoverInstalledVoices ();
      Assert.False (systemInfo.AreOnlyVE1VoicesInstalled ());
    }

    public void Dispose ()
    {
      // Deepest first, so a created parent is removed after the keys under it.
      for (int i = m_createdKeys.Count - 1; i >= 0; --i)
        Registry.LocalMachine.DeleteSubKeyTree (m_createdKeys[i], false);
      // Discovery runs again after the keys are gone, so later tests see only the machine's own
      // voices.
      SystemInfo.Instance.ReferenceVoices = null;
      SystemInfo.Instance.DiscoverInstalledVoices ();
    }

    private void AddUninstallEntry (string displayName, string uninstallString)
    {
      // The "B" format gives a braced GUID, so every entry gets its own key and none is
      // overwritten.
      using (RegistryKey entry = CreateKey (UninstallRoot + @"\" + Guid.NewGuid ().ToString ("B")))
      {
        entry.SetValue ("DisplayName", displayName);
        entry.SetValue ("UninstallString", uninstallString);
        entry.SetValue ("DisplayVersion", "2.2.1");
      }
    }

    /// <summary>
    /// Creates the key and remembers the highest key on its path that did not exist before.
    /// </summary>
    private RegistryKey CreateKey (string path)
    {
      // Walks one segment deeper at a time and stops at the first missing key: for A\B\C, with A
      // present and B missing, it records A\B, whose tree holds all that CreateSubKey adds. A path
      // that already exists records nothing and is left in place.
      string[] parts = path.Split ('\\');
      for (int depth = 1; depth <= parts.Length; ++depth)
      {
        string partial = string.Join (@"\", parts, 0, depth);
        using (RegistryKey existing = Registry.LocalMachine.OpenSubKey (partial))
        {
          if (existing == null)
          {
            m_createdKeys.Add (partial);
            break;
          }
        }
      }
      // CreateSubKey creates any missing keys on the path or opens the existing one, and it is
      // writable either way.
      return Registry.LocalMachine.CreateSubKey (path);
    }

    private readonly List<string> m_createdKeys = new List<string> ();
  }
}
