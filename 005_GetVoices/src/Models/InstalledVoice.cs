/*
 * Describes a voice found installed on the machine. Equality and hashing use only ProductCode, so
 * two entries with the same code count as one, which the discovery lists rely on when skipping
 * duplicates.
 */
using System;

namespace GetVoices.Models
{
  public class InstalledVoice : IEquatable<InstalledVoice>
  {
    public string DisplayVersion { get; set; }
    public string Language { get; set; }
    public string ProductCode { get; set; }
    public string VoiceName { get; set; }
    public string VoiceType { get; set; }

    public bool Equals (InstalledVoice other)
    {
      if (other == null) return false;
      return this.ProductCode == other.ProductCode;
    }

    public override bool Equals (object obj)
    {
      if (obj == null) return false;
      if (ReferenceEquals (this, obj)) return true;
      // Requires the same runtime type, so a derived instance never equals a base one.
      if (obj.GetType () != this.GetType ()) return false;
      return this.Equals (obj as InstalledVoice);
    }

    public override int GetHashCode ()
    {
      int hash = 13;
      hash = (hash * 23) + this.ProductCode.GetHashCode ();
      return hash;
    }
  }
}
