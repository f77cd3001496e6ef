// Stand-in for Microsoft XNA Framework 3.1: media playback that plays nothing.
using System;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing,
        Paused
    }

    public sealed class Song
    {
        internal Song(string name) { Name = name; }

        public string Name { get; }
    }

    public static class MediaPlayer
    {
        public static float Volume { get; set; } = 1f;
        public static bool IsRepeating { get; set; }
        public static MediaState State { get; private set; }

        public static void Play(Song song)
        {
            Console.WriteLine("MediaPlayer.Play: " + song.Name);
            State = MediaState.Playing;
        }

        public static void Stop() => State = MediaState.Stopped;
    }
}
