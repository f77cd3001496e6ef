/*
 * Checks the physics of Tropical level 1 frame by frame, stepping the physics system itself.
 * InLevel reloads the level on the game thread and takes the character body and the ball. Frame
 * repeats for one 1/60 s step what the game's update does to those two bodies. Run records the
 * lowest and highest Y and whether the player touched something in every frame. Rests and
 * JumpsOncePerPress turn those values into checks of resting height, jitter and jump height, and
 * the tests add walking, rolling, a pushed crate and the camera and shadow rays.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Soldavia.Tests
{
    public class PhysicsTests
    {
        /// <summary>
        /// Covers public and private instance members, since most fields and methods reached here
        /// are private.
        /// </summary>
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        Game1 g;
        Character chr;
        SphereActor ball;
        /// <summary>
        /// Which body is the player: false for the character, true for the ball. Frame and Player
        /// both switch on it.
        /// </summary>
        bool isBall;

        static object F(object o, string name)
        {
            return o.GetType().GetField(name, All).GetValue(o);
        }

        void Set(string name, object value)
        {
            typeof(Game1).GetField(name, All).SetValue(g, value);
        }

        void Call(string name)
        {
            typeof(Game1).GetMethod(name, All).Invoke(g, null);
        }

        // Starts Tropical 1 as the game does when a level starts (ReloadGame runs InitPhysics), on the game thread.
        void InLevel(Action test)
        {
            var d = GameDriver.Get();
            d.Do(() =>
            {
                g = d.Game1Instance;
                Game1.zone = "Tropical";
                Game1.lvlNum = 1;
                Call("ReloadGame");
                // The character body is the private _character field of Game1's chr object.
                chr = (Character)F(F(g, "chr"), "_character");
                ball = g.ChrSphere;
                isBall = false;
                test();
            });
        }

        // One frame as Game1.UpdateGame/UpdateInput drive the bodies; mv is Game1's move vector.
        void Frame(Vector3 mv, bool jump = false)
        {
            // Only one body is enabled at a time. While walking, the ball is moved to the
            // character's position; while rolling, the character sits 7 above the ball's centre.
            // Either way, a switch starts from where the other body was.
            if (!isBall)
            {
                ball.Body.Position = chr.Position;
                ball.Body.DisableBody();
                chr.EnableBody();
            }
            else
            {
                chr.DisableBody();
                ball.Body.EnableBody();
                chr.Position = ball.Body.Position + Vector3.Up * 7f;
            }
            // A character jump is a DoJump call; the ball jumps through Game1's own doJump flag
            // and UpdateSphereJump.
            if (jump && !isBall)
                chr.DoJump();
            if (jump && isBall)
            {
                Set("doJump", true);
                Call("UpdateSphereJump");
            }
            if (isBall)
            {
                // The unused body's velocity is zeroed so that no leftover speed carries over into
                // a later switch.
                chr.Velocity = Vector3.Zero;
                // The ball is pushed by a force of twice the move vector, applied by its
                // controller for one step. The character instead takes mv directly as its desired
                // velocity.
                ball.BodyController.Force = mv * 2f;
                ball.BodyController.UpdateController(1f / 60f);
            }
            else
            {
                ball.Body.AngularVelocity = Vector3.Zero;
                ball.Body.Velocity = Vector3.Zero;
                chr.DesiredVelocity = mv;
            }
            PhysicsSystem.CurrentPhysicsSystem.Integrate(1f / 60f);
        }

        Body Player => isBall ? ball.Body : chr;

        // Runs n frames; returns the lowest and highest Y of the player and whether it touched something in each.
        Vector3 Run(int n, Vector3 mv, int jumpFrames = 0)
        {
            // touch starts at 1 and drops to 0 for good on the first frame without collisions, so
            // Z = 1 means contact in every frame.
            float lo = 1e9f, hi = -1e9f, touch = 1;
            for (int i = 0; i < n; i++)
            {
                Frame(mv, i < jumpFrames);
                lo = Math.Min(lo, Player.Position.Y);
                hi = Math.Max(hi, Player.Position.Y);
                if (Player.CollisionSkin.Collisions.Count == 0)
                    touch = 0;
            }
            return new Vector3(lo, hi, touch);
        }

        static void Near(Vector3 actual, Vector3 expected, float tolerance)
        {
            Assert.True(Vector3.Distance(actual, expected) < tolerance, actual + " is not " + expected);
        }

        // The player comes to rest at y0 without jitter, touching the floor in every frame.
        static void Rests(Vector3 run, float y0)
        {
            Assert.InRange(run.X, y0 - 0.1f, y0 + 0.1f);
            // Y minus X is the spread of heights over the run, so at most 0.01 means no visible
            // bobbing.
            Assert.InRange(run.Y - run.X, 0f, 0.01f);
            Assert.Equal(1f, run.Z);
        }

        // A jump of 120 up under gravity 150 rises 48 and lands back; holding the key in the air adds nothing.
        void JumpsOncePerPress()
        {
            float y0 = Player.Position.Y;
            // The jump key is held for one frame. The flight lasts 2·120/150 = 1.6 s, or 96
            // frames, so 110 frames include the landing.
            Vector3 press = Run(110, Vector3.Zero, 1);
            Assert.InRange(press.Y - y0, 45f, 52f);
            Assert.InRange(Player.Position.Y - y0, -0.1f, 0.1f);
            Assert.True(Player.CollisionSkin.Collisions.Count > 0);
            // Holding jump for 20 frames must peak within 0.5 of the single press's peak.
            Vector3 held = Run(110, Vector3.Zero, 20);
            Assert.InRange(held.Y - press.Y, -0.5f, 0.5f);
        }

        [Fact]
        public void CharacterRestsOnTheFloorWalksAndJumpsOncePerPress()
        {
            InLevel(() =>
            {
                // Two seconds to fall and settle before resting is measured. The character rests
                // at y = 17.6 above the level's start at x 0, z -200.
                Run(120, Vector3.Zero);
                Rests(Run(60, Vector3.Zero), 17.6f);
                Near(chr.Position, new Vector3(0, 17.6f, -200), 0.1f);
                Vector3 p = chr.Position, mv = new Vector3(-145, 0, 145);
                Rests(Run(60, mv), 17.6f);
                // mv is a velocity per second, so 60 frames of 1/60 s move the character by about
                // mv itself, within 2.
                Near(chr.Position - p, mv, 2f);
                Run(5, Vector3.Zero);
                Near(chr.Velocity, Vector3.Zero, 0.5f);
                JumpsOncePerPress();
            });
        }

        [Fact]
        public void BallRollsUnderItsForceAndJumpsOnlyWhileTouching()
        {
            InLevel(() =>
            {
                Run(60, Vector3.Zero);
                isBall = true;
                Run(60, Vector3.Zero);
                // The ball rests lower than the character, with its centre at 12.4.
                Rests(Run(30, Vector3.Zero), 12.4f);
                Near(ball.Body.Position, new Vector3(0, 12.4f, -200), 0.1f);
                JumpsOncePerPress();
                Matrix o = ball.Body.Orientation;
                float z0 = ball.Body.Position.Z;
                // A force of 2·200 along +Z for half a second must roll the ball more than 50,
                // spin it about X and turn its up axis by more than 0.5.
                Rests(Run(30, new Vector3(0, 0, 200)), 12.4f);
                Assert.True(ball.Body.Position.Z - z0 > 50f, "rolled to " + ball.Body.Position);
                Assert.True(ball.Body.AngularVelocity.X > 1f, "spin " + ball.Body.AngularVelocity);
                Assert.True(Vector3.Distance(ball.Body.Orientation.Up, o.Up) > 0.5f);
            });
        }

        [Fact]
        public void CrateRestsOnTheFloorAndSlidesWhenTheCharacterWalksIntoIt()
        {
            InLevel(() =>
            {
                // The first entry of Game1's private crates list, which rests near (120, 12.5, 0).
                BoxActor crate = ((List<BoxActor>)F(g, "crates"))[0];
                Run(120, Vector3.Zero);
                Near(crate.Body.Position, new Vector3(120, 12.5f, 0), 0.2f);
                Assert.True(crate.Skin.Collisions.Count > 0);
                // The character starts 130 to the crate's +X side and walks at -205 per second for
                // one second. The crate must be pushed below x 60 while the character stays more
                // than 25 behind it.
                chr.Position = new Vector3(250, 17.6f, 0);
                Run(60, new Vector3(-205, 0, 0));
                Assert.True(crate.Body.Position.X < 60f, "crate at " + crate.Body.Position);
                Assert.True(chr.Position.X - crate.Body.Position.X > 25f, "character at " + chr.Position);
                Assert.InRange(crate.Body.Velocity.X, -215f, -150f);
                // Once the push stops, the crate keeps sliding but slower, still flat on the floor
                // and upright.
                Run(60, Vector3.Zero);
                Assert.InRange(crate.Body.Velocity.X, -190f, -100f);
                Assert.InRange(crate.Body.Position.Y, 12.3f, 12.7f);
                Near(crate.Body.Orientation.Up, Vector3.Up, 0.05f);
                Assert.True(crate.Skin.Collisions.Count > 0);
            });
        }

        [Fact]
        public void CameraAndShadowSegmentsFindTheLevel()
        {
            InLevel(() =>
            {
                Run(60, Vector3.Zero);
                // RaycastCam reads Game1.plPos, so plPos is set from the character body first.
                // Yaw, height and camera distance are zeroed so the rays start from known values.
                Game1.plPos = chr.Position;
                Set("cameraYaw", 0f);
                Set("camH", 0f);
                Set("camResDist", 0f);
                Call("RaycastCam");
                Assert.True((bool)F(g, "HasShadow"));
                Near((Vector3)F(g, "shadowPos"), new Vector3(0, 0, -200), 0.01f);
                Near((Vector3)F(g, "shadowNormal"), Vector3.Up, 0.01f);
                Assert.Equal(200f, (float)F(g, "camResDist"));
                // An upright copy of the level model, rotated a quarter turn about X and placed
                // 120 ahead of the player, becomes the mesh RaycastCam tests against; the real
                // mesh is put back right after. The shadow is then lost, and camResDist drops from
                // 200 to 80.
                object level = F(g, "triMesh");
                Model model = g.Content.Load<Model>("Levels/Tropical/01/Tropical1");
                Set("triMesh", new TriangleMeshObject(g, model, Matrix.CreateRotationX(MathHelper.PiOver2), Game1.plPos + Vector3.Forward * 120f));
                Call("RaycastCam");
                Set("triMesh", level);
                Assert.False((bool)F(g, "HasShadow"));
                Assert.Equal(80f, (float)F(g, "camResDist"), 2);
            });
        }
    }
}
