/*
 * Wraps the current game state so that setting it records the previous state and raises
 * PropertyChanged for any subscribers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.ComponentModel;

namespace Soldavia
{
    public class GameStateListener : INotifyPropertyChanged
    {
        string name;
        public event PropertyChangedEventHandler PropertyChanged;
        Game1.GameState gs;
        Game1.GameState gs_old;

        public GameStateListener()
        {
        }
        public GameStateListener(string value)
        {
            name = value;
        }
        public Game1.GameState StateOfGame
        {
            get { return gs; }
            set
            {
                
                // The old value is saved before overwriting, and the event fires on every set,
                // even when the new state equals the current one.
                gs_old = gs;
                gs = value;
                // Subscribers receive the name "GameState", not "StateOfGame", and must compare
                // against that string.
                NotifyPropertyChanged("GameState");
            }
        }
        //! Property only used to check is the previous state of game
        public Game1.GameState PreviousStateOfGame
        {
            //Getter of gs_old
            get { return gs_old; }
        }
        private void NotifyPropertyChanged(string info)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(info));              
            
        }

    }
}
