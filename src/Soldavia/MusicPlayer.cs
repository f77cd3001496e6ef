/*
 * Caches songs loaded through the game's ContentManager under string tags, so AddSong must run
 * before GetSong can return anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using System.Threading;

namespace Soldavia
{
    public class MusicPlayer
    {
        Dictionary<string, Song> songs = new Dictionary<string, Song>();
        ContentManager Content;

        public MusicPlayer(Game game)
        {
            Content = game.Content;
        }

        public Song GetSong(string tag)  //metoda do zwracania piosenki w Dictionary
        {
            Song s = null;
            if (songs.ContainsKey(tag))
                s = songs[tag];
            else
                s = songs.First().Value;    // if tag not found, take the first one 
            return s;
        }

        public void AddSong(string tag, string path)     // do Dictionary dodaje piosenke
        {
            Song s = null;
            try
            {
                s = Content.Load<Song>(path);
                // Adding an existing tag throws ArgumentException, which neither catch handles.
                songs.Add(tag, s);
            }
            catch (ContentLoadException e)
            {
                // A failed load is only logged, leaving the tag absent so GetSong falls back for
                // it.
                Debug.WriteLine("Can't load song '" + tag + "': " + e.ToString());
            }
            catch (AccessViolationException)
            {
                // After a half-second pause the load is tried once more, outside any try, so a
                // second failure propagates to the caller.
                Thread.Sleep(500);
                songs.Add(tag, Content.Load<Song>(path));
            }
        }
    }
}
