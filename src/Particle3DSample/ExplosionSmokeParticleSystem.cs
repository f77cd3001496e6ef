/*
 * Sets up the smoke part of an explosion by overriding InitializeSettings with fixed values for a
 * ParticleSettings object; the constructor only passes game and content to the ParticleSystem
 * base.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Particle3DSample
{
    /// <summary>
    /// Custom particle system for creating the smoky part of the explosions.
    /// </summary>
    class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }


        /// <summary>
        /// Set the properties that will be used by ParticleSystem.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke";

            // At most 200 particles at a time, each with a four-second duration.
            settings.MaxParticles = 200;

            settings.Duration = TimeSpan.FromSeconds(4);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 50;

            // The vertical range starts below zero, so some puffs begin moving downward, and
            // gravity of -20 on Y pulls every puff down over its life.
            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 50;

            settings.Gravity = new Vector3(0, -20, 0);

            settings.EndVelocity = 0;

            settings.MinColor = Color.LightGray;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            // Start size is fixed at 10 while end size varies from 100 to 200, so each puff grows
            // by a factor of 10 to 20.
            settings.MinStartSize = 10;
            settings.MaxStartSize = 10;
            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;
        }
    }
}
