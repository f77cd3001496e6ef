/*
 * A clickable textured rectangle, drawn with the game's shared SpriteBatch. Update polls the mouse
 * each frame and raises ButtonClicked or ButtonRClicked on the frame a button goes from released
 * to pressed, if a small box at the InputManager cursor position overlaps the button. When the
 * button has an owning Menu, that menu must be visible and have ButtonsActive set for any event to
 * fire. Size defaults to the texture's dimensions.
 */
using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Soldavia
{
    public class Button : DrawableGameComponent
    {
        /// <summary>
        /// Both mouse states are refreshed only while the button is enabled and the game window is
        /// active, so the previous state can be several frames old after focus returns.
        /// </summary>
        MouseState mouseStateCurrent;
        MouseState mouseStatePrevious;

        public event EventHandler ButtonClicked;
        public event EventHandler ButtonRClicked;

        Menu btnOwner;
        Texture2D btnTex;

        public Texture2D Texture
        {
            get { return btnTex; }
            set { btnTex = value; }
        }

        Vector2 pos = Vector2.Zero;

        public Vector2 Position
        {
            get { return pos; }
            set { pos = value;  }
        }

        Vector2 size = Vector2.Zero;

        public Vector2 Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Size is taken from the texture, so the hit area and the drawn area match the image until
        /// Size is changed.
        /// </summary>
        public Button(Game game, Texture2D texture, Vector2 position,
            Menu owner)
            : base(game)
        {
            pos = position;

            size.X = texture.Width;
            size.Y = texture.Height;

            btnTex = texture;
            btnOwner = owner;
        }

        /// <summary>
        /// With no owner, clicks depend only on the cursor overlap and not on the state of any
        /// menu.
        /// </summary>
        public Button(Game game, Texture2D texture, Vector2 position)
            : base(game)
        {
            pos = position;

            size.X = texture.Width;
            size.Y = texture.Height;

            btnTex = texture;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Draw(GameTime gameTime)
        {
            // The cast requires the running game to be a Game1. Each call opens and closes its own
            // batch, and SaveState restores device state afterwards so 3D drawing is not
            // disturbed.
            SpriteBatch batch = ((Game1)Game).SpriteBatch;

            batch.Begin(SpriteBlendMode.AlphaBlend,
                SpriteSortMode.Deferred, SaveStateMode.SaveState);

            Rectangle bounds =
                new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);

            batch.Draw(btnTex, bounds, Color.White);

            batch.End();

            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
 	        if (Enabled && Game.IsActive)
            {
                mouseStateCurrent = Mouse.GetState();

                // Comparing against the previous state makes the event fire once per press rather
                // than on every frame the button is held.
                if(mouseStateCurrent.LeftButton == ButtonState.Pressed &&
                    mouseStatePrevious.LeftButton == ButtonState.Released)
                {
                    // The cursor box is 3 by 3 pixels, so the hit area reaches 2 pixels left of
                    // and above the button. For a button at x 100, a cursor at x 98 gives a box
                    // spanning 98 to 101, which overlaps; at x 97 the box ends at 100 and misses.
                    Rectangle mouseRect = new Rectangle(InputManager.CurrentMousePosition.X,
                        InputManager.CurrentMousePosition.Y, 3, 3);

                    Rectangle btnRect =
                        new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);

                    // An owner that exists but is hidden or inactive matches neither branch, so
                    // the click is ignored.
                    if (btnOwner != null && btnOwner.Visible && btnOwner.ButtonsActive)
                    {
                        if (mouseRect.Intersects(btnRect) && ButtonClicked != null)
                        {
                            ButtonClicked(this, new EventArgs());                            
                        }
                    }
                    else if (btnOwner == null)
                    {
                        if (mouseRect.Intersects(btnRect) && ButtonClicked != null)
                        {
                            ButtonClicked(this, new EventArgs());
                        }
                    }
                }

                // Right clicks follow the same rules as left clicks but raise ButtonRClicked.
                if (mouseStateCurrent.RightButton == ButtonState.Pressed &&
                    mouseStatePrevious.RightButton == ButtonState.Released)
                {
                    Rectangle mouseRect = new Rectangle(InputManager.CurrentMousePosition.X,
                        InputManager.CurrentMousePosition.Y, 3, 3);

                    Rectangle btnRect =
                        new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);
                    if (btnOwner != null && btnOwner.Visible && btnOwner.ButtonsActive)
                    {
                        if (mouseRect.Intersects(btnRect) && ButtonRClicked != null)
                        {
                            ButtonRClicked(this, new EventArgs());
                        }
                    }
                    else if (btnOwner == null)
                    {
                        if (mouseRect.Intersects(btnRect) && ButtonRClicked != null)
                        {
                            ButtonRClicked(this, new EventArgs());
                        }
                    }
                }

                // Saved only inside the enabled-and-active branch, which is what makes the
                // press-edge test work across frames.
                mouseStatePrevious = mouseStateCurrent;
            }
            base.Update(gameTime);
        }
    }
}
