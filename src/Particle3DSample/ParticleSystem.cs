/*
 * Simulates and draws a pool of particles whose settings come from a subclass. Initialize asks
 * InitializeSettings for the values and sizes two arrays from MaxParticles, and LoadContent then
 * loads the texture and effect. AddParticle appends randomized particles to a circular buffer, and
 * Update advances the clock and retires the expired ones. Draw works out each live particle's
 * current position, size and rotation on the CPU and sends them all as one point list. Each
 * particle keeps only its start state and StartTime, and everything later is derived from its age,
 * so a stored particle never changes. Until SetCamera is called, view and projection stay
 * identity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Particle3DSample
{
    /// <summary>
    /// Base of the particle systems: keeps up to MaxParticles particles in a circular buffer, ages
    /// them in Update and draws the live ones as point sprites whose positions are worked out on
    /// the CPU.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public Color Color;
            /// <summary>
            /// These are start values only: Draw derives the current state from them and the age.
            /// Life is never more than Duration (see AddParticle).
            /// </summary>
            public float StartSize, EndSize, RotateSpeed, Life, StartTime;
        }

        /// <summary>
        /// What the effect gets per particle: world position, size, colour and (rotation, normalized age).
        /// </summary>
        struct ParticlePoint
        {
            public Vector3 Position;
            public float Size;
            public Color Color;
            public Vector2 Data;

            /// <summary>
            /// The byte offsets follow ParticlePoint's field order: Position at 0 to 11, Size at 12
            /// to 15, Color as a packed 4-byte value at 16 to 19, and Data at 20 to 27, for 28
            /// bytes per vertex. Reordering or resizing a field means changing these offsets as
            /// well. Data reaches the effect as a texture coordinate.
            /// </summary>
            public static readonly VertexElement[] VertexElements = new VertexElement[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.PointSize, 0),
                new VertexElement(0, sizeof(float) * 4, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
                new VertexElement(0, sizeof(float) * 5, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
            };
        }

        static Random random = new Random();

        ParticleSettings settings = new ParticleSettings();
        ContentManager content;
        Texture2D texture;
        Effect particleEffect;
        VertexDeclaration vertexDeclaration;

        Particle[] particles;
        ParticlePoint[] points;
        /// <summary>
        /// firstActive is the slot of the oldest particle, and activeCount is how many follow it,
        /// wrapping at the end of the array.
        /// </summary>
        int firstActive, activeCount;
        /// <summary>
        /// Seconds summed from ElapsedGameTime; every StartTime is on this clock.
        /// </summary>
        float currentTime;

        Matrix view = Matrix.Identity, projection = Matrix.Identity;

        /// <summary>
        /// Runs before the graphics device exists, so it only keeps the content manager.
        /// </summary>
        protected ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            this.content = content;
        }

        public override void Initialize()
        {
            // The settings must be filled before base.Initialize, because
            // DrawableGameComponent.Initialize calls LoadContent, which reads
            // settings.TextureName.
            InitializeSettings(settings);
            particles = new Particle[settings.MaxParticles];
            points = new ParticlePoint[settings.MaxParticles];
            base.Initialize();
        }

        /// <summary>
        /// Each system fills in its settings here.
        /// </summary>
        protected abstract void InitializeSettings(ParticleSettings settings);

        protected override void LoadContent()
        {
            texture = content.Load<Texture2D>(settings.TextureName);
            particleEffect = content.Load<Effect>("ParticleEffect");
            vertexDeclaration = new VertexDeclaration(GraphicsDevice, ParticlePoint.VertexElements);
            base.LoadContent();
        }

        /// <summary>
        /// Advances the clock and retires the particles older than Duration, oldest first.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            float duration = (float)settings.Duration.TotalSeconds;
            // Retirement goes by Duration rather than by each particle's own Life, and it stops at
            // the first particle that is still young enough. This works because AddParticle always
            // appends at the newest end, so StartTime never decreases along the buffer. A particle
            // whose shorter Life is over therefore keeps its slot, hidden by Draw, until Duration
            // has passed.
            while (activeCount > 0 && currentTime - particles[firstActive].StartTime >= duration)
            {
                firstActive = (firstActive + 1) % particles.Length;
                activeCount--;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Starts a particle at position; its velocity is velocity plus the random parts of the
        /// settings. Dropped when MaxParticles are alive.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            // The buffer is full when activeCount equals the array length, and this count includes
            // particles that are already invisible but not yet retired. The new particle is then
            // discarded without notice.
            if (activeCount == particles.Length)
                return;

            // The horizontal speed is uniform between the two limits and points in a random
            // direction in the XZ plane. For example, speed 2 at angle 0 adds (2, 0, 0).
            float horizontal = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double angle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontal * (float)Math.Cos(angle);
            velocity.Z += horizontal * (float)Math.Sin(angle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            Particle particle;
            particle.Position = position;
            particle.Velocity = velocity;
            particle.Color = Color.Lerp(settings.MinColor, settings.MaxColor, (float)random.NextDouble());
            particle.StartSize = MathHelper.Lerp(settings.MinStartSize, settings.MaxStartSize, (float)random.NextDouble());
            particle.EndSize = MathHelper.Lerp(settings.MinEndSize, settings.MaxEndSize, (float)random.NextDouble());
            particle.RotateSpeed = MathHelper.Lerp(settings.MinRotateSpeed, settings.MaxRotateSpeed, (float)random.NextDouble());
            // Life is Duration divided by a factor in [1, 1 + DurationRandomness). With Duration 2
            // s, randomness 1 and a random value of 0.5, Life is 2 / 1.5 = 1.33 s.
            particle.Life = (float)settings.Duration.TotalSeconds / (1 + settings.DurationRandomness * (float)random.NextDouble());
            particle.StartTime = currentTime;

            // Example: with 4 slots, firstActive 3 and activeCount 2, the new particle goes to
            // slot (3 + 2) % 4 = 1.
            particles[(firstActive + activeCount) % particles.Length] = particle;
            activeCount++;
        }

        /// <summary>
        /// Keeps the camera for the next Draw.
        /// </summary>
        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        public override void Draw(GameTime gameTime)
        {
            // count packs the visible particles at the front of points. That array is sized
            // MaxParticles, so they always fit.
            int count = 0;
            for (int i = 0; i < activeCount; i++)
            {
                Particle particle = particles[(firstActive + i) % particles.Length];
                float age = currentTime - particle.StartTime;
                // A particle past its own Life but not yet retired by Update is skipped and not
                // drawn.
                if (age >= particle.Life)
                    continue;
                float normalizedAge = age / particle.Life;

                // The velocity goes linearly from its start value to EndVelocity times it over the life.
                float travel = age + (settings.EndVelocity - 1) * age * normalizedAge / 2;
                // The travel term is the integral of the velocity over the age. With EndVelocity 0
                // and Life 2, at age 2 travel is 2 + (-1) * 2 * 1 / 2 = 1, half the distance a
                // constant velocity would cover. Gravity adds its own half-g-t-squared term.
                points[count].Position = particle.Position + particle.Velocity * travel + settings.Gravity * (age * age / 2);
                points[count].Size = MathHelper.Lerp(particle.StartSize, particle.EndSize, normalizedAge);
                points[count].Color = particle.Color;
                // X is the rotation so far, RotateSpeed times age. Y is the age as a fraction of
                // Life, running from 0 up to just under 1.
                points[count].Data = new Vector2(particle.RotateSpeed * age, normalizedAge);
                count++;
            }

            if (count > 0)
            {
                GraphicsDevice device = GraphicsDevice;
                device.RenderState.AlphaBlendEnable = true;
                device.RenderState.SourceBlend = settings.SourceBlend;
                device.RenderState.DestinationBlend = settings.DestinationBlend;

                particleEffect.Parameters["View"].SetValue(view);
                particleEffect.Parameters["Projection"].SetValue(projection);
                particleEffect.Parameters["ViewportHeight"].SetValue((float)device.Viewport.Height);
                particleEffect.Parameters["Texture"].SetValue(texture);

                device.VertexDeclaration = vertexDeclaration;
                particleEffect.Begin();
                foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    // For a point list the primitive count is the number of points, since each
                    // point is one vertex.
                    device.DrawUserPrimitives(PrimitiveType.PointList, points, 0, count);
                    pass.End();
                }
                particleEffect.End();

                // Only the blend factors go back to ordinary alpha blending; AlphaBlendEnable
                // stays true for whatever draws next.
                device.RenderState.SourceBlend = Blend.SourceAlpha;
                device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            }
            base.Draw(gameTime);
        }
    }
}
