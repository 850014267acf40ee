/*
 * Shape of the JSON voice manifest; VoiceServer copies only Voices from it.
 */
using System;
using System.Collections.Generic;

namespace GetVoices.Models
{
  internal class VoiceServerManifest
  {
    public double Version { get; set; }
    public string Synthesizer { get; set; }
    public DateTime LastUpdate { get; set; }
    public IList<Voice> Voices { get; set; }
  }
}
