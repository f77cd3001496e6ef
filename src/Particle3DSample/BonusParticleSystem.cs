/*
 * Configures a particle system for bonus effects by overriding InitializeSettings, which fills the
 * base class's settings object with this effect's texture, particle count and value ranges.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Particle3DSample
{
    class BonusParticleSystem:ParticleSystem
    {
        public BonusParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings )
        {
            settings.TextureName = "bnPart";

            settings.MaxParticles = 100;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 20;
            settings.MaxHorizontalVelocity = 30;

            // Vertical speed spans -20 to 20, so particles scatter both up and down, while
            // horizontal speed stays between 20 and 30.
            settings.MinVerticalVelocity = -20;
            settings.MaxVerticalVelocity = 20;

            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 10;
            settings.MaxStartSize = 10;

            // Particles start at size 10 and end between 100 and 200, so each grows 10 to 20
            // times.
            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;
        }

    }
}
