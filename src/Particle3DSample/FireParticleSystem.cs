/*
 * Sets up the flame effect by filling in the ParticleSettings handed to the InitializeSettings
 * override of the ParticleSystem base class. The class keeps no state of its own, and its
 * constructor only passes game and content on to the base.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
#endregion

namespace Particle3DSample
{
   /// <summary>
   /// Custom particle system for creating a flame effect.
   /// </summary>
   class FireParticleSystem : ParticleSystem
   {
       public FireParticleSystem(Game game, ContentManager content)
           : base(game, content)
       { }

       protected override void InitializeSettings(ParticleSettings settings)
       {
           settings.TextureName = "fire";

           // The particle count is capped at 2400.
           settings.MaxParticles = 2400; 

           settings.Duration = TimeSpan.FromSeconds(2);
           // Lifetimes vary around the 2 second base duration by a randomness factor of 1.0.
           settings.DurationRandomness = 1.0f;

           settings.MinHorizontalVelocity = 0;
           settings.MaxHorizontalVelocity = 10;

           settings.MinVerticalVelocity = -3;
           settings.MaxVerticalVelocity = 3;

           // Set gravity upside down, so the flames will 'fall' upward.
           settings.Gravity = new Vector3(0, 35, 0);

           // The alpha values of 50 to 80 out of 255 keep each flame particle mostly see-through,
           // so many particles must overlap before the fire looks solid.
           settings.MinColor = new Color(255, 255, 255, 50);
           settings.MaxColor = new Color(255, 255, 255, 80);

           settings.MinStartSize = 25;
           settings.MaxStartSize = 30;

           // End sizes of 30 to 60 are at least as large as the start sizes of 25 to 30, so
           // particles grow or hold their size as they rise.
           settings.MinEndSize = 30;
           settings.MaxEndSize = 60;
       }
   }
}
