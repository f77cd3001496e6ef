// Stand-in for Microsoft XNA Framework 3.1: XACT audio that opens its files and plays nothing.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    public class AudioEngine
    {
        public AudioEngine(string settingsFile) { Open(settingsFile); }

        public void Update() { }

        internal static void Open(string path)
        {
            path = path.Replace('\\', '/');
            if (!File.Exists(path)) throw new FileNotFoundException("Audio file not found: " + path, path);
        }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename) { AudioEngine.Open(filename); }

        /// <summary>
        /// Only writes the cue name to the console, whereas XNA's PlayCue plays the cue's sound.
        /// </summary>
        public void PlayCue(string name) => Console.WriteLine("PlayCue: " + name);
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) { AudioEngine.Open(nonStreamingWaveBankFilename); }
    }
}
