/*
 * Fills in the settings for a smoke plume effect: up to 600 "smoke"-textured particles, each
 * living two seconds, launched upward at 10 to 20 units against a downward gravity of 5, with slow
 * random spin and sizes that can grow.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;

namespace Particle3DSample
{
    class SmokePlumeParticleSystem : ParticleSystem
    {
        public SmokePlumeParticleSystem(Microsoft.Xna.Framework.Game game, ContentManager content)
            : base(game, content)
        { }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke";
            settings.MaxParticles = 600;

            settings.Duration = TimeSpan.FromSeconds(2);

            // Both horizontal bounds are zero, so particles get no sideways launch speed and rise
            // as a narrow column.
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;

            settings.MinVerticalVelocity = 10;
            settings.MaxVerticalVelocity = 20;

            settings.Gravity = new Vector3(0, -5, 0);

            settings.EndVelocity = 0.75f;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 5;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 5;
            settings.MaxEndSize = 20;
        }
    }
}
