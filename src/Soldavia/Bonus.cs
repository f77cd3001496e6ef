/*
 * Represents a collectible pickup that the player gathers by coming close, drawn as a spinning,
 * bobbing model. Update compares its position with the static player position in Game1, then bumps
 * the counter for this pickup's type, requests an emit at its position, plays a sound and hides
 * it. DrawBonus is called apart from the component's Draw and renders only while visible.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Soldavia
{ //klasa odz-edla banan pomarancza wisnia
    public class Bonus : DrawableGameComponent
    {
        GaldeNia.BasicModel model;
        int type;
        float rot;
        bool visible = true;
        Vector3 position;
        /// <summary>
        /// Defaults to "Cherry"; the constructor does not set it, so only the Name setter changes
        /// it.
        /// </summary>
        string name = "Cherry";

        public GaldeNia.BasicModel BonusMdl
        {
            get { return model; }
            set { model = value; }
        }
        public int Type
        {
            get { return type; }
            set { type = value; }
        }
        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }
        public bool IsVisible
        {
            get { return visible; }
            set { visible = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Bonus(Game game, GaldeNia.BasicModel BonusModel, int BonusType, Vector3 BonusPos)
            : base(game)
        {
            model = BonusModel;
            type = BonusType;
            position = BonusPos;
            visible = true;
        }

        public override void Initialize()
        {
            
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // Collection needs the player within 22 units and the pickup still visible; hiding it
            // right after means each pickup counts once.
            if (Vector3.Distance(Game1.plPos, position) < 22f && IsVisible)        //collectimg esle sounds
            {
                // Type 0 counts as cherry, 1 as banana and 2 as orange; any other type increments
                // nothing but is still hidden, with sound and emit.
                switch (type)
                {
                    case 0:
                        Game1.cherryCnt++;
                        break;
                    case 1:
                        Game1.bananaCnt++;
                        break;
                    case 2:
                        Game1.orangeCnt++;
                        break;
                }
                Game1.bEmitPos = position;
                Game1.bEmitReq = true;
                Game1.PlaySound("thing");
                IsVisible = false;
            }
            base.Update(gameTime);
        }

        public void DrawBonus()
        {
            if (IsVisible)
            {
                // Advances the angle by 0.02 per draw call and resets it to zero once past two pi,
                // which happens on call 315.
                rot += 0.02f;
                if (rot > MathHelper.TwoPi)
                {
                    rot = 0;
                }
                if (type != 1 && type != 2)
                {
                    // Types other than 1 and 2 only spin about Y and bob by sin(3*rot)*3, up to 3
                    // units above or below the position.
                    model.WorldMatrix =
                    Matrix.CreateRotationY(rot) *
                    Matrix.CreateTranslation(position + Vector3.Up * (float)Math.Sin(rot * 3) * 3);
                }
                if (type == 2)
                {
                    // Type 2 is drawn at twice its model size before the same spin and bob.
                    model.WorldMatrix =
                    Matrix.CreateScale(2) *
                    Matrix.CreateRotationY(rot) *
                    Matrix.CreateTranslation(position + Vector3.Up * (float)Math.Sin(rot * 3) * 3);
                }

                if (type == 1)
                {
                    // Type 1 is tilted -0.5 radians about Z before spinning and sits 2 units
                    // higher than the others.
                    model.WorldMatrix =
                    Matrix.CreateRotationZ(-0.5f) *
                    Matrix.CreateRotationY(rot) *
                    Matrix.CreateTranslation(position + Vector3.Up * (float)Math.Sin(rot * 3) * 3 + Vector3.Up * 2);
                }
                
                // Checked last, so a bonus named "Candle" replaces whatever matrix its type chose,
                // turned a quarter turn about X.
                if (name == "Candle")
                {
                    model.WorldMatrix =
                    Matrix.CreateRotationX(MathHelper.PiOver2) *
                        Matrix.CreateRotationY(rot) *
                    Matrix.CreateTranslation(position + Vector3.Up * (float)Math.Sin(rot * 3) * 3 + Vector3.Up * 2);
                }
                //Metoda rysujaca bonusy
                model.Draw(Game1.view, Game1.projection);
            }

        }





    }
}
