using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WF = System.Windows.Forms;

namespace Soldavia.Tests
{
    /// <summary>
    /// Starts the game's own Game1 as Program.Main does, on a thread of its own, and lets a test act on the game
    /// thread between two updates: press keys and click through the window's own input events, and read the state.
    /// One game serves the tests until one of them exits it; the next test then starts a new one.
    /// </summary>
    public sealed class GameDriver : GameComponent
    {
        static GameDriver current;
        readonly BlockingCollection<Action> steps = new BlockingCollection<Action>();
        readonly WF.Form form;
        volatile bool exited;

        public Game1 Game1Instance { get; }
        public GameTime Time { get; private set; }

        GameDriver(Game1 game)
            : base(game)
        {
            Game1Instance = game;
            form = (WF.Form)WF.Control.FromHandle(game.Window.Handle);
            UpdateOrder = int.MaxValue;
        }

        public bool Exited => exited;

        static readonly AutoResetEvent startRequest = new AutoResetEvent(false);
        static readonly AutoResetEvent started = new AutoResetEvent(false);

        /// <summary>The running game, started and past its boot screen.</summary>
        public static GameDriver Get()
        {
            if (current != null && !current.exited)
                return current;
            if (current == null)
            {
                // Every game runs on this one thread: Mono's window system stays with the thread that first used it.
                var thread = new Thread(RunGames);
                thread.IsBackground = true;
                thread.Start();
            }
            startRequest.Set();
            started.WaitOne();
            current.Until(() => current.Time != null && current.Time.TotalGameTime.TotalSeconds > 6.5, 900);
            return current;
        }

        static void RunGames()
        {
            typeof(Game1).Assembly.GetType("Soldavia.Program").GetField("log").SetValue(null, new Logger("log.txt", false));
            while (startRequest.WaitOne())
            {
                var game = new Game1();
                current = new GameDriver(game);
                game.Components.Add(current);
                started.Set();
                try
                {
                    game.Run();
                }
                catch (Exception e) when (!(e is ThreadAbortException))
                {
                    Console.WriteLine("The game stopped with " + e);
                }
                finally
                {
                    current.exited = true;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            Time = gameTime;
            Action step;
            if (steps.TryTake(out step))
                step();
        }

        /// <summary>Runs the action on the game thread in one update and waits for it.</summary>
        public T Get<T>(Func<T> read)
        {
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            steps.Add(() =>
            {
                try { result = read(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            while (!done.Wait(100))
                if (exited)
                    throw new InvalidOperationException("The game has exited.");
            if (error != null)
                throw new InvalidOperationException("Failed on the game thread", error);
            return result;
        }

        public void Do(Action action)
        {
            Get(() => { action(); return 0; });
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Do(() => { });
        }

        /// <summary>Waits, update by update, until the condition holds; fails after the given number of updates.</summary>
        public void Until(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
                if (Get(condition))
                    return;
            throw new TimeoutException("The condition did not hold within " + maxFrames + " updates.");
        }

        public void Press(Keys key)
        {
            KeyDown(key);
            KeyUp(key);
        }

        public void Type(string text)
        {
            foreach (char c in text.ToUpperInvariant())
                Press((Keys)c);
        }

        public void KeyDown(Keys key)
        {
            Do(() => Raise("OnKeyDown", new WF.KeyEventArgs((WF.Keys)key)));
        }

        public void KeyUp(Keys key)
        {
            Do(() => Raise("OnKeyUp", new WF.KeyEventArgs((WF.Keys)key)));
            Frames(2);
        }

        public void Hold(Keys key, int frames)
        {
            KeyDown(key);
            Frames(frames);
            KeyUp(key);
        }

        public void Click(int x, int y, bool right = false)
        {
            var button = right ? WF.MouseButtons.Right : WF.MouseButtons.Left;
            Do(() => Mouse.SetPosition(x, y));
            Frames(2);
            Do(() => Raise("OnMouseDown", new WF.MouseEventArgs(button, 1, x, y, 0)));
            Do(() => Raise("OnMouseUp", new WF.MouseEventArgs(button, 1, x, y, 0)));
            Frames(3);
        }

        /// <summary>Sets the game state as the game's own code does.</summary>
        public void GoTo(Game1.GameState state)
        {
            Do(() => Game1.gameListener.StateOfGame = state);
            Frames(3);
        }

        public Game1.GameState State => Get(() => Game1.gameListener.StateOfGame);

        public string Log => File.ReadAllText("log.txt");

        void Raise(string method, EventArgs args)
        {
            typeof(WF.Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { args });
        }

        /// <summary>Waits for the game to end after a test made it exit.</summary>
        public void WaitForExit()
        {
            for (int i = 0; i < 100 && !exited; i++)
                Thread.Sleep(100);
            if (!exited)
                throw new TimeoutException("The game did not exit.");
        }
    }
}
