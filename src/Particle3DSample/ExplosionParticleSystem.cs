/*
 * Fills in the fixed settings for one kind of particle system. The constructor only forwards to
 * the base ParticleSystem, and all configuration happens in the InitializeSettings override, which
 * writes into the settings object it is handed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Particle3DSample
{
    /// <summary>
    /// Custom particle system for creating an expanding burst of explosion particles.
    /// </summary>
    internal class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {}


        /// <summary>
        /// Each minimum and maximum pair bounds a range, and equal pairs such as the start size fix
        /// one value. Particles start at size 10 and end between 100 and 200, so each one grows
        /// over its life.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "explosion";

            settings.MaxParticles = 100;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1;
            
            settings.MinHorizontalVelocity = 20;
            settings.MaxHorizontalVelocity = 30;

            settings.MinVerticalVelocity = -20;
            settings.MaxVerticalVelocity = 20;

            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 10;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;

            // Use additive blending.
            settings.SourceBlend = Blend.SourceAlpha;
            // SourceAlpha with One is additive blending: whatever is already drawn keeps full
            // weight, and each particle's color is added on top, scaled by its alpha.
            settings.DestinationBlend = Blend.One;
        }
    }
}
