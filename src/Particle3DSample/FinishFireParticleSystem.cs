using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Particle3DSample
{
    /// <summary>
    /// The ring of flames around the finish point, fed six particles per update by Game1.
    /// </summary>
    class FinishFireParticleSystem : ParticleSystem
    {
        public FinishFireParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "fire";

            // 360 particles per second over a life of at most two seconds, with some headroom.
            settings.MaxParticles = 800;

            settings.Duration = TimeSpan.FromSeconds(2);
            settings.DurationRandomness = 1.0f;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 5;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 5;

            // Upward gravity, so the flames rise as a wall around the finish.
            settings.Gravity = new Vector3(0, 30, 0);

            settings.MinColor = new Color(255, 255, 255, 60);
            settings.MaxColor = new Color(255, 255, 255, 100);

            settings.MinStartSize = 15;
            settings.MaxStartSize = 20;

            settings.MinEndSize = 20;
            settings.MaxEndSize = 40;
        }
    }
}
