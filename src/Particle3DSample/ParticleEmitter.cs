using Microsoft.Xna.Framework;
using System;


namespace Particle3DSample
{
    /// <summary>
    /// Helper for spawning particles at a steady rate as an object moves around the world.
    /// </summary>
    public class ParticleEmitter
    {
        ParticleSystem particleSystem;
        float timeBetweenParticles;
        Vector3 previousPosition;
        float timeLeftOver;

        /// <summary>
        /// Constructs a new particle emitter object.
        /// </summary>
        public ParticleEmitter(ParticleSystem particleSystem,
                                 float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            // For example, 20 particles per second gives 0.05 s.
            this.timeBetweenParticles = 1.0f / particlesPerSecond;
            this.previousPosition = initialPosition;
        }


        /// <summary>
        /// Updates the emitter, creating the proper number of particles based on how
        /// much time has passed and how far the emitter has moved.
        /// </summary>
        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
                throw new ArgumentNullException("gameTime");

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A zero-length frame would divide by zero below; the position is still stored.
            if (dt > 0)
            {
                // Work out the emitter velocity, based on how far we moved and how
                // much time has passed.
                Vector3 velocity = (newPosition - previousPosition) / dt;

                float timeToSpend = timeLeftOver + dt;
                // Starting at minus the carry-over spaces particles evenly across frames. With
                // 0.05 s spacing, 0.02 s carried and dt 0.1, particles land at 0.03 and 0.08 (mu
                // 0.3 and 0.8), carrying 0.02 on.
                float currentTime = -timeLeftOver;

                // Counter for looping over the time interval.
                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;

                    // Interpolate the position of this particle along the path.
                    float mu = currentTime / dt;

                    Vector3 pos = Vector3.Lerp(previousPosition,
                                               newPosition, mu);

                    particleSystem.AddParticle(pos, velocity);
                }

                // We should be left with less than timeBetweenParticles left
                // to use on the next pass.
                timeLeftOver = timeToSpend;
            }

            // Store the current position for the next update.
            previousPosition = newPosition;
        }
    }
}
