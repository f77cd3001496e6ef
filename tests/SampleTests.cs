/*
 * These xUnit tests check the CPU-side rules of the particle system, the weather and the model
 * drawing on the objects a live game built, which are reached through the shared GameDriver. Each
 * test gets the driver, sends the game to the main menu where needed, and reads private fields by
 * reflection. Every step that reads or changes game objects is wrapped in g.Get, and the results
 * are asserted afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Particle3DSample;
using WeatherDemo;
using Xunit;

namespace Soldavia.Tests
{
    /// <summary>
    /// The CPU rules of the sample classes, through the instances the running game made and drives.
    /// </summary>
    public class SampleTests
    {
        /// <summary>
        /// Reads a private instance field declared on the given type. A wrong name makes GetField
        /// return null and the call throw, and a wrong T fails the cast.
        /// </summary>
        static T Field<T>(object owner, Type type, string name)
        {
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void Particles_AtMostMaxLive_EachRetiredWhenItsDurationHasPassed()
        {
            GameDriver g = GameDriver.Get();
            g.GoTo(Game1.GameState.MainMenu);
            Type t = typeof(ParticleSystem);
            var p = Field<ParticleSystem>(g.Game1Instance, typeof(Game1), "bnPart");
            var settings = g.Get(() => Field<ParticleSettings>(p, t, "settings"));
            // The first batch fills three fifths of the pool, so for max 1000 it holds 600 and
            // leaves room for only 400 more.
            int max = settings.MaxParticles, first = max * 3 / 5;
            float duration = (float)settings.Duration.TotalSeconds;
            // Samples the pair (activeCount, currentTime).
            Func<Tuple<int, float>> read = () => Tuple.Create(Field<int>(p, t, "activeCount"), Field<float>(p, t, "currentTime"));
            var batches = new List<Tuple<float, int>>();
            // Adds n particles at the origin moving up, checks the live count afterwards, and
            // returns currentTime as the batch's start time.
            Func<int, int, float> add = (n, live) =>
            {
                var s = g.Get(() =>
                {
                    for (int i = 0; i < n; i++)
                        p.AddParticle(Vector3.Zero, Vector3.Up);
                    return read();
                });
                Assert.Equal(live, s.Item1);
                return s.Item2;
            };
            Action<float> watch = until =>
            {
                // Polls until currentTime reaches the given time. Samples within 5 ms of any
                // batch's expiry are skipped, because retirement is ambiguous there. Every other
                // sample must count exactly the particles of the batches that are younger than
                // duration.
                for (var s = g.Get(read); s.Item2 < until; s = g.Get(read))
                    if (batches.All(b => Math.Abs(s.Item2 - b.Item1 - duration) > 0.005f))
                        Assert.Equal(batches.Where(b => s.Item2 - b.Item1 < duration).Sum(b => b.Item2), s.Item1);
            };
            // Starts from an empty pool so that the expected counts are exact.
            g.Until(() => read().Item1 == 0, 300);
            batches.Add(Tuple.Create(add(first, first), first));
            watch(batches[0].Item1 + duration / 2);
            // Full: of max more, only max - first are kept; once the first batch is gone, first more fit (wrapping).
            batches.Add(Tuple.Create(add(max, max), max - first));
            watch(batches[0].Item1 + duration + 0.1f);
            // By now only the second batch is live, holding max - first particles, so exactly
            // first more fit: 1000 - 400 = 600.
            batches.Add(Tuple.Create(add(max, max), first));
            watch(batches[2].Item1 + duration + 0.1f);
            // The last watch ran past the third batch's expiry, so nothing may be left.
            Assert.Equal(0, g.Get(read).Item1);
        }

        [Fact]
        public void Weather_DropsFallAndAreRecycledInTheirBoxAroundTheCamera()
        {
            GameDriver g = GameDriver.Get();
            g.GoTo(Game1.GameState.MainMenu);
            Weather w = g.Game1Instance.Weather;
            Type t = typeof(Weather);
            foreach (Climate climate in new[] { Climate.Tropical, Climate.Polar })
            {
                var r = g.Get(() =>
                {
                    // The camera position is static and shared, so it is restored in the finally
                    // block even if a step throws.
                    Vector3 cam = Game1.camPos;
                    try
                    {
                        w.BuildWeather(climate);
                        w.Active = true;
                        // A clone keeps the starting positions apart from the array that Update
                        // changes.
                        var before = (Vector3[])Field<Vector3[]>(w, t, "drops").Clone();
                        w.Update();
                        var drops = Field<Vector3[]>(w, t, "drops");
                        // Counts the drops whose height went down in one update, and more than 90%
                        // must have fallen.
                        int fell = drops.Where((d, i) => d.Y < before[i].Y).Count();
                        // Moves the camera far away, then gives 500 updates so every drop has the
                        // chance to be recycled into the box around the new position.
                        Game1.camPos = cam + new Vector3(1000, -500, 250);
                        for (int k = 0; k < 500; k++)
                            w.Update();
                        drops = Field<Vector3[]>(w, t, "drops");
                        Box box = Field<Box>(w, t, "box");
                        // The box's half extents, with 0.01 of slack for rounding at the faces.
                        Vector3 half = new Vector3(box.W, box.H, box.L) / 2 + Vector3.One * 0.01f;
                        int outside = drops.Count(d => Math.Abs(d.X - Game1.camPos.X) > half.X
                            || Math.Abs(d.Y - Game1.camPos.Y) > half.Y || Math.Abs(d.Z - Game1.camPos.Z) > half.Z);
                        return new[] { before.Length, fell, drops.Length, outside };
                    }
                    finally
                    {
                        Game1.camPos = cam;
                    }
                });
                Assert.True(r[0] > 100, climate + ": " + r[0] + " drops");
                Assert.True(r[1] > r[0] * 9 / 10, climate + ": " + r[1] + " of " + r[0] + " fell");
                // Recycling must keep the number of drops unchanged.
                Assert.Equal(r[0], r[2]);
                Assert.Equal(0, r[3]);
            }
        }

        [Fact]
        public void BasicModel_EveryDrawPlacesAMeshByItsBonesAbsoluteTransformThenTheWorld()
        {
            GameDriver g = GameDriver.Get();
            // A hand turned and lifted with its arm, then moved along it.
            Directory.CreateDirectory("nested");
            File.WriteAllText("nested/arm.x", "xof 0303txt 0032\nFrame Arm{FrameTransformMatrix{0,0,-1,0,0,1,0,0,1,0,0,0,0,10,0,1;;}\n"
                + "Frame Hand{FrameTransformMatrix{1,0,0,0,0,1,0,0,0,0,1,0,5,0,0,1;;}\nMesh{3;0;0;0;,1;0;0;,0;1;0;;1;3;0,1,2;;}}}\n");
            Matrix[] r = g.Get(() =>
            {
                // A ContentManager rooted in the folder just written loads the model from it.
                Model m = new ContentManager(g.Game1Instance.Services, "nested").Load<Model>("arm");
                var model = new GaldeNia.BasicModel(m) { WorldMatrix = Matrix.CreateRotationY(0.5f) * Matrix.CreateTranslation(100, 0, 0) };
                Matrix[] bones = new Matrix[m.Bones.Count];
                m.CopyAbsoluteBoneTransformsTo(bones);
                var effect = (BasicEffect)m.Meshes[0].Effects[0];
                // The expected world matrix is the mesh's parent bone in absolute form, followed
                // by the model's world matrix.
                var worlds = new List<Matrix> { bones[m.Meshes[0].ParentBone.Index] * model.WorldMatrix };
                foreach (Action draw in new Action[] { () => model.Draw(Matrix.Identity, Matrix.Identity),
                    () => model.DrawWireframe(Matrix.Identity, Matrix.Identity), () => model.DrawBasic(Matrix.Identity, Matrix.Identity, true) })
                {
                    // Resetting World before each draw keeps a value left by the previous draw
                    // from passing for this one.
                    effect.World = Matrix.Identity;
                    draw();
                    worlds.Add(effect.World);
                }
                return worlds.ToArray();
            });
            // All three draw paths must set the same world matrix as the one expected.
            Assert.Equal(new[] { r[0], r[0], r[0] }, r.Skip(1));
        }
    }
}
