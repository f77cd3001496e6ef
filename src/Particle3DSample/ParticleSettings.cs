using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Particle3DSample
{
    /// <summary>
    /// Settings of one particle system, filled in by its InitializeSettings. Fields a system leaves
    /// alone keep the defaults below.
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName = null;

        public int MaxParticles = 100;

        /// <summary>
        /// Longest life of a particle. DurationRandomness shortens it by up to 1/(1 + randomness).
        /// </summary>
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        public float DurationRandomness = 0;

        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;

        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;

        public Vector3 Gravity = Vector3.Zero;

        /// <summary>
        /// Fraction of the start velocity left at the end of life (1 keeps it, 0 stops the particle).
        /// </summary>
        public float EndVelocity = 1;

        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;

        /// <summary>
        /// Spin of the sprite in radians per second.
        /// </summary>
        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;

        public float MinStartSize = 100;
        public float MaxStartSize = 100;

        public float MinEndSize = 100;
        public float MaxEndSize = 100;

        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
    }
}
