/*
 * A drop-down text console drawn over the top of the screen and toggled with the tilde key. Each
 * Update polls the keyboard and compares it with the previous frame, so only new key presses
 * count. While the console is open, letters, digits, space and backspace edit the command string,
 * and Enter adds it to the log and runs ExecuteCommand. Draw shows the background, the prompt and
 * the log only while the static active flag is set. Commands match without regard to case and
 * write their replies back into the log.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio; 

#endregion

#region NOTES

/*
		
	0 - 9		48 - 57
	a - z		65 - 90
	- n+		107 (add)
	- n-		109 (subtract)
	- n*		106 (multiply)
	- n/		111 (divide)
	- n.		110 period
	bkspace		08
	space...	32	
	enter...	13
	umlaut...	192

	shift		160, 161
	

*/

#endregion

namespace Soldavia
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class ConsoleMenu : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Constructor for the Console
        /// </summary>
        /// <param name="game">The game that this component is initialized with</param>
        /// 
        ContentManager content;
        public ConsoleMenu(Game game)
            : base(game)
        {
            // Has its own ContentManager rooted at Content, so the console's font and background
            // are loaded and held separately from the game's content.
            content = new ContentManager(game.Services, "Content");
        }

        #region Fields

        //SpriteBatch
        private SpriteBatch batch;
        private SpriteFont font;
        private string command = "";
        /// <summary>
        /// Static, so a single toggle state is shared by every ConsoleMenu and can be read by the
        /// rest of the game.
        /// </summary>
        public static bool active = false; //console toggle
        private string prefix = ">"; // command prefix
        private string line = "------------\n";
        private string logPrefix = "--> ";
        private string message = "Type HELP to begin";
        private List<string> log = new List<string>();
        private int width;
        private int height;
        KeyboardState currKey;
        KeyboardState prevKey;
        /// <summary>
        /// Only these keys become typed characters; punctuation and numpad keys are ignored.
        /// </summary>
        private Keys[] keys = new Keys[] { Keys.D0, Keys.D1, Keys.D2, Keys.D3, Keys.D4, Keys.D5, Keys.D6, Keys.D7, Keys.D8, Keys.D9,
                                           Keys.A, Keys.B, Keys.C, Keys.D, Keys.E, Keys.F, Keys.G, Keys.H, Keys.I, Keys.J,
                                           Keys.K, Keys.L, Keys.M, Keys.N, Keys.O, Keys.P, Keys.Q, Keys.R, Keys.S, Keys.T,
                                           Keys.U, Keys.V, Keys.W, Keys.X, Keys.Y, Keys.Z};

        private int scrWidth = 800;
        private int scrHeight = 600;

        #endregion

        #region Properties

        public int ScreenW
        {
            get { return scrWidth; }
            set { scrWidth = value; }
        }

        public int ScreenH
        {
            get { return scrHeight; }
            set { scrHeight = value; }
        }

        #endregion

        Texture2D consoleback;

        /// <summary>
        /// Initializes the variables + sets the required default states for the console
        /// </summary>
        public override void Initialize()
        {
            log.Add(message);
            base.Initialize();
        }

        /// <summary>
        /// Loads the content from xnb to load into batch
        /// </summary>
        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            font = content.Load<SpriteFont>("Console");
            consoleback = content.Load<Texture2D>("consoleback");

            // Subscribed here, so resizes are only tracked once LoadContent has run.
            Game.Window.ClientSizeChanged += new EventHandler(Window_ClientSizeChanged);

            width = GraphicsDevice.Viewport.Width;
            // The console covers the top half of the viewport minus 100 pixels: a 600-pixel
            // viewport gives 200.
            height = GraphicsDevice.Viewport.Height / 2 - 100;

            base.LoadContent();
        }

        void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            width = GraphicsDevice.Viewport.Width;
            height = GraphicsDevice.Viewport.Height / 2 - 100;
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // Runs even while the console is hidden so the toggle key can still be seen.
            CheckInput();

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (active)
            {
                batch.Begin();
                batch.Draw(consoleback, new Rectangle(0, 0, width, height), Color.White);
                // The line string ends in a newline, so the dashes sit on one row and the prompt
                // with the typed command on the next, two text heights plus 4 pixels above the
                // bottom edge.
                batch.DrawString(font, line + prefix + command, new Vector2(10, height - font.MeasureString(prefix).Y * 2 - 4), Color.White);
                for (int i = 0; i < log.Count; i++)
                {
                    // Entry i is placed at height - 34 - lineHeight*(count - i), so the newest
                    // entry sits one line above that base and older ones move up as the log grows.
                    // Example: height 200, line height 20 and three entries give y values of 106,
                    // 126 and 146.
                    batch.DrawString(font, log[i], new Vector2(10, height - 34 - (font.MeasureString(prefix).Y) * -i - font.MeasureString(prefix).Y * log.Count), Color.Silver);
                }
                batch.End();
            }

            base.Draw(gameTime);
        }

        #region Console Methods / Operations

        /// <summary>
        /// This is where the magic happens
        /// </summary>
        private void CheckInput()
        {
            // save the previous state of the keyboard and get the current state
            
            prevKey = currKey;
            // prevKey starts as a default state with every key up, so a key already held on the
            // first frame counts as a new press.
            currKey = Keyboard.GetState();

            // add an if statement to activate/deactivate the console box by pressing umlaut...
            if (currKey.IsKeyDown(Keys.OemTilde) && prevKey.IsKeyUp(Keys.OemTilde))
            {
                active = !active;
            }
            // add logic to type in console box... 	0 - 9		48 - 57		-48
            if (active)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    // The key must be down now and up in the last frame, so a held key types only
                    // once.
                    if (currKey.IsKeyDown(keys[i]) && prevKey.IsKeyUp(keys[i]))
                    {
                        // Keys.ToString gives names such as A or D5, and the digit names are
                        // mapped to the bare digit below.
                        string temp = keys[i].ToString();

                        if(temp.ToLower() == "d0"){ temp = "0"; }
                        if (temp.ToLower() == "d1") { temp = "1"; }
                        if (temp.ToLower() == "d2") { temp = "2"; }
                        if (temp.ToLower() == "d3") { temp = "3"; }
                        if (temp.ToLower() == "d4") { temp = "4"; }
                        if (temp.ToLower() == "d5") { temp = "5"; }
                        if (temp.ToLower() == "d6") { temp = "6"; }
                        if (temp.ToLower() == "d7") { temp = "7"; }
                        if (temp.ToLower() == "d8") { temp = "8"; }
                        if (temp.ToLower() == "d9") { temp = "9"; }

                        // Letters stay uppercase only while a Shift key is held; digits are
                        // unaffected either way.
                        if (currKey.IsKeyUp(Keys.LeftShift) && currKey.IsKeyUp(Keys.RightShift))
                        {
                            temp = temp.ToLower();
                        }

                        command = command + temp ;
                    }
                }
                // further logic to check for space + backspace... 	32			08
                if (currKey.IsKeyDown(Keys.Space) && prevKey.IsKeyUp(Keys.Space))
                {
                    // Allows no leading space and no two spaces in a row.
                    if (command != "")
                    {
                        if (command[command.Length - 1].ToString() != " ")
                        {
                            command = command + " ";
                        }
                    }
                }
                if (currKey.IsKeyDown(Keys.Back) && prevKey.IsKeyUp(Keys.Back) && command != "" && command != prefix)
                {
                    command = command.Remove(command.Length - 1, 1);
                }
                
                // finally add an if statement to run Execute when the user pressed enter and type is not blank 
                if (currKey.IsKeyDown(Keys.Enter) && prevKey.IsKeyUp(Keys.Enter) && command != "")
                {
                    // The blank entry separates each command and its replies in the log.
                    log.Add("");
                    log.Add(command);
                    ExecuteCommand();
                    // Cleared only after execution, because ExecuteCommand reads the command
                    // string.
                    command = "";
                }
            }
        }
        #endregion

        private void ExecuteCommand()
        {
            // StartsWith with ignoreCase true and a null culture compares in the current culture.
            // Requiring both the start and the end means help or HELP match, while help me does
            // not.
            if (command.StartsWith("Help", true, null) && command.EndsWith("Help", true, null))
            {
                log.Add(logPrefix + "COMMANDS - Displays a list of commands");
                log.Add(logPrefix + "COMPONENTS - Displays a list of components to use with the commands");
            }
            else if (command.StartsWith("Commands", true, null) && command.EndsWith("Commands", true, null))
            {
                log.Add(logPrefix + "CLS - clear console");
                log.Add(logPrefix + "TITLE string - Change the title to a user defined string");
                log.Add(logPrefix + "TOGGLE component - Turns the component on or off");
                log.Add(logPrefix + "QUIT - Exits the program");
            }
            else if (command.StartsWith("Components", true, null) && command.EndsWith("Components", true, null))
            {
                log.Add(logPrefix + "FPS - Displays the current frames per second");
            }
            else if (command.StartsWith("Title ", true, null))
            {
                // Removing six characters drops the Title prefix and its space, so Title Foo sets
                // the window title to Foo.
                Game.Window.Title = command.Remove(0,6);
                log.Add(logPrefix + "Title updated");
            }
            else if (command.StartsWith("Cls", true, null))
            {
                // Clears everything, including the welcome message and the echoed command; only
                // later entries appear afterwards.
                log.Clear();
            }
            
            else
            {
                // Any input that matches none of the branches above gets this reply.
                log.Add(logPrefix + "Command does not exist");
            }
        }
    }
}
