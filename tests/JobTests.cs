/*
 * Drives the running game end to end through GameDriver. Each test sets static Game1 state on the
 * game thread with Do, then clicks, types and presses keys at window coordinates and checks the
 * resulting GameState, save files, log text and the requests FakeServers saw. Private fields are
 * read by reflection through Field. WithProfile and StartLevel put the game into a known offline
 * profile or a started first Tropical level, because static game state outlives any single test.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using State = Soldavia.Game1.GameState;

namespace Soldavia.Tests
{
    /// <summary>
    /// One test a job a player can do, driven through the running game's window (1024x768).
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Reads a private instance field by name; a missing field or a wrong type T makes it
        /// throw.
        /// </summary>
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>A fresh offline profile, as "play offline" makes it.</summary>
        static GameDriver WithProfile(string name)
        {
            GameDriver g = GameDriver.Get();
            // The save file is named after the profile, so deleting it first keeps earlier runs
            // out of the new profile.
            File.Delete(name);
            g.Do(() =>
            {
                // Sets what the login screen would leave behind: offline, logged in, the profile
                // name in cfg[0], then that profile's save loaded.
                Game1.HasInternet = false;
                Game1.Logged = true;
                Game1.cfg[0] = name;
                Game1.LoadSavegame(name);
            });
            return g;
        }

        static void Erase(GameDriver g, int x, int y)
        {
            // Focuses the text field under (x, y) and sends twelve Backspaces, which clears up to
            // twelve characters.
            g.Click(x, y);
            for (int i = 0; i < 12; i++)
                g.Press(Keys.Back);
        }

        static void StartLevel(GameDriver g)
        {
            // Sets the level, zone and opened level that level select would set, then switching to
            // InGame starts the level. Three frames later Enter is pressed.
            g.Do(() =>
            {
                // The camera looks down the level as at the first start, whatever earlier levels turned it to.
                typeof(Game1).GetField("cameraYaw", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g.Game1Instance, 0f);
                Game1.lvlNum = 1;
                Game1.zoneN = 0;
                Game1.zone = "Tropical";
                Mouse.SetPosition(400, 300);
                // Level select opens level 1 of a zone before it starts it.
                Game1.PlayerSave.lvls[0] = 1;
                Game1.gameListener.StateOfGame = State.InGame;
            });
            g.Frames(3);
            g.Press(Keys.Enter);
        }

        [Fact]
        public void Start_BootThenTitleScreen()
        {
            GameDriver g = GameDriver.Get();
            Assert.Contains("Initialized screen manager", g.Log);
            // The test runner's arguments are not numbers: the error is logged and the default size stays.
            Assert.Contains("Input string was not in a correct format", g.Log);
            Assert.Equal(1024, g.Get(() => g.Game1Instance.GraphicsDevice.Viewport.Width));
            g.GoTo(State.PressEnter);
            // On the title screen the window title follows the whole seconds of game time, and
            // Until waits for a frame in which the two match.
            g.Until(() => g.Game1Instance.Window.Title == g.Time.TotalGameTime.Seconds.ToString());
        }

        [Fact]
        public void PlayOffline_MakesTheSaveAndOpensTheMainMenu()
        {
            GameDriver g = GameDriver.Get();
            File.Delete("offliner");
            g.Do(() => Game1.HasInternet = false);
            g.GoTo(State.PressEnter);
            // With HasInternet off, Enter on the title screen opens the login screen with a
            // message box; (430, 460) is the OK button that closes it.
            g.Press(Keys.Enter);
            Assert.Equal(State.Login, g.State);
            Assert.True(g.Get(() => Game1.scrMgr.MsgBox.Visible));
            g.Click(430, 460);
            Assert.False(g.Get(() => Game1.scrMgr.MsgBox.Visible));
            // (450, 390) is the name field and (300, 730) the play-offline button that leads to
            // the main menu.
            Erase(g, 450, 390);
            g.Type("offliner");
            g.Click(300, 730);
            Assert.Equal(State.MainMenu, g.State);
            // Playing offline writes the save under the typed name and keeps that name in cfg[0].
            Assert.True(File.Exists("offliner"));
            Assert.Equal("offliner", g.Get(() => Game1.cfg[0]));
        }

        [Fact]
        public void LogIn_RightPasswordLoadsServerSave_WrongOneIsRefused()
        {
            GameDriver g = GameDriver.Get();
            File.Delete("onliner");
            using (var servers = new FakeServers())
            {
                // login_check.php replies SUCCESS only when the verify parameter is the hash of
                // "pw", FAILED for "bad" and an empty reply for anything else. Every other path
                // gets the same scores document, from which the test expects money 12, lvls[0] of
                // 3 and a tropical score of 7.
                servers.Answer = uri => uri.AbsolutePath == "/login_check.php"
                    ? (uri.Query.EndsWith("verify=" + Game1.HashString("pw")) ? "SUCCESS" : uri.Query.EndsWith("verify=" + Game1.HashString("bad")) ? "FAILED" : "")
                    : "<scores><tropical>7</tropical><money>12</money><lvls>3000000000</lvls></scores>";
                // Goes online and clears the login flags these statics keep between attempts, so
                // the login screen sends a fresh request.
                g.Do(() => { Game1.HasInternet = true; Game1.CheckLogin = false; LoginMenu.requestSent = false; });
                g.GoTo(State.Login);
                Erase(g, 450, 390);
                g.Type("onliner");
                // A FAILED reply, then an empty one, is refused.
                foreach (string refused in new[] { "bad", "none" })
                {
                    Erase(g, 450, 455);
                    g.Type(refused);
                    // (480, 500) submits. The reply comes from the listener thread, so Until waits
                    // for the message box instead of checking at once.
                    g.Click(480, 500);
                    g.Until(() => Game1.scrMgr.MsgBox.Visible);
                    Assert.Equal(State.Login, g.State);
                    g.Click(430, 460);
                }

                Erase(g, 450, 455);
                g.Type("pw");
                g.Click(480, 500);
                // Success loads the server's save into PlayerSave and writes the tropical score
                // into the local save file's scores[8].
                g.Until(() => Game1.gameListener.StateOfGame == State.MainMenu);
                Assert.Equal(12, g.Get(() => Game1.PlayerSave.money));
                Assert.Equal(3, g.Get(() => Game1.PlayerSave.lvls[0]));
                Assert.Equal(7, Savegame.Load("onliner").scores[8]);
                // The scores request carries the profile name as its only query parameter.
                Assert.Contains(servers.Requests, u => u.AbsolutePath == "/get_scores.php" && u.Query == "?name=onliner");
                g.Do(() => Game1.CheckLogin = false);
            }
        }

        [Fact]
        public void MainMenu_ButtonsOpenTheirScreens()
        {
            GameDriver g = WithProfile("menus");
            // Each pair is a button's y at x = 512 and the state that button opens; GoTo returns
            // to the menu before every click.
            var clicks = new[] { Tuple.Create(300, State.Levels), Tuple.Create(420, State.Options), Tuple.Create(520, State.Profile) };
            foreach (var click in clicks)
            {
                g.GoTo(State.MainMenu);
                g.Click(512, click.Item1);
                Assert.Equal(click.Item2, g.State);
            }
            g.GoTo(State.MainMenu);
            // (900, 740) is the credits button.
            g.Click(900, 740);
            Assert.Equal(State.Credits, g.State);
        }

        [Fact]
        public void Options_ToggleFlagsAndRewriteConfig()
        {
            GameDriver g = GameDriver.Get();
            g.GoTo(State.Options);
            // The five flags in the order of their option buttons, which sit 90 pixels apart
            // starting at y = 120.
            Func<bool>[] flags = { () => Game1.mus, () => Game1.bloooom, () => Game1.part, () => Game1.eff, () => Game1.shad };
            for (int i = 0; i < flags.Length; i++)
            {
                // Deleting cfg.dat before each click shows that the toggle itself writes the
                // config again, three lines long.
                File.Delete("cfg.dat");
                bool before = g.Get(flags[i]);
                g.Click(100, 120 + 90 * i);
                Assert.NotEqual(before, g.Get(flags[i]));
                Assert.Equal(3, File.ReadAllLines("cfg.dat").Length);
                // A second click on the same button sets the flag back, so the options end as they
                // started.
                g.Click(100, 120 + 90 * i);
            }
            g.Press(Keys.Escape);
            Assert.Equal(State.MainMenu, g.State);
        }

        [Fact]
        public void Profile_ChangesTheLookAndSavesItOnEscape()
        {
            GameDriver g = WithProfile("skinner");
            // All four look indices start at 0. The click with true on the first row turns
            // accessory 0 into 15, and the other clicks step eyes, mouth and colour (twice) to 1,
            // 1 and 2. Escape saves the look as "acc;eyes;mouth;colour".
            g.Do(() => Game1.accNum = Game1.chrEyes = Game1.chrMouth = Game1.chrClr = 0);
            g.GoTo(State.Profile);
            g.Click(100, 230, true);
            Assert.Equal(15, g.Get(() => Game1.accNum));
            g.Click(100, 330);
            g.Click(100, 430);
            g.Click(100, 530);
            g.Click(100, 530);
            g.Press(Keys.Escape);
            Assert.Equal(State.MainMenu, g.State);
            Assert.Equal("15;1;1;2", Savegame.Load("skinner").skin);
        }

        [Fact]
        public void LevelSelect_ArrowsWrap_LockedLevelRefused_OpenOneStarts_TopTimesOnline()
        {
            GameDriver g = WithProfile("chooser");
            g.GoTo(State.Levels);
            string zone = g.Get(() => Game1.zone);
            // (880, 130) steps to the next zone. Ten steps in all bring back the starting zone, so
            // the zones form a cycle of ten.
            g.Click(880, 130);
            Assert.NotEqual(zone, g.Get(() => Game1.zone));
            for (int i = 0; i < 9; i++)
                g.Click(880, 130);
            Assert.Equal(zone, g.Get(() => Game1.zone));
            object menu = g.Get(() => Field<object>(g.Game1Instance, "lvlMenu"));
            int level = g.Get(() => Field<int>(menu, "lvlNum"));
            // Six clicks on the left arrow at (390, 260) bring back the same level, so the level
            // arrows wrap.
            for (int i = 0; i < 6; i++)
                g.Click(390, 260);
            Assert.Equal(level, g.Get(() => Field<int>(menu, "lvlNum")));
            // The right arrow at (620, 260) is clicked until level 2, which a fresh profile has
            // not opened. Play at (500, 380) then shows a message and stays on level select.
            while (g.Get(() => Field<int>(menu, "lvlNum")) != 2)
                g.Click(620, 260);
            g.Click(500, 380);
            Assert.True(g.Get(() => Game1.scrMgr.MsgBox.Visible));
            Assert.Equal(State.Levels, g.State);
            g.Click(430, 460);
            // Back to level 1, which is open, and Play starts it.
            g.Click(390, 260);
            g.Click(500, 380);
            Assert.Equal(State.InGame, g.State);
            g.GoTo(State.MainMenu);

            using (var servers = new FakeServers())
            {
                // Every request gets this one-entry top list. Until waits for the level screen to
                // fetch it and parse it into Savegame.top5.
                servers.Answer = uri => "<top5><score name=\"ann\">12.5</score></top5>";
                g.Do(() => Game1.HasInternet = true);
                g.GoTo(State.Levels);
                g.Until(() => Savegame.top5.ContainsKey("ann") && Savegame.top5["ann"] == 12.5f);
            }
            // With the server down, the error is logged, the wait ends and the list stays.
            g.GoTo(State.MainMenu);
            // Only log text written after this point is searched, so an older Internet error
            // cannot end the wait.
            int logged = g.Log.Length;
            g.GoTo(State.Levels);
            g.Until(() => g.Log.Substring(logged).Contains("Internet error"));
            Assert.False(g.Get(() => Game1.cursor.Waiting));
            Assert.True(g.Get(() => Savegame.top5.ContainsKey("ann")));
            g.Do(() => Game1.HasInternet = false);
        }

        [Fact]
        public void PlayLevel_WalkCollectJumpBallPauseBloomFace()
        {
            GameDriver g = WithProfile("player");
            StartLevel(g);
            float z = g.Get(() => Game1.plPos.Z);
            // The counts are static and keep their values from earlier levels, so they are zeroed
            // before walking.
            g.Do(() => Game1.cherryCnt = Game1.bananaCnt = Game1.orangeCnt = 0);
            g.KeyDown(Keys.W);
            g.Until(() => Game1.orangeCnt == 1);
            g.KeyUp(Keys.W);
            Assert.Equal(2, g.Get(() => Game1.cherryCnt + Game1.bananaCnt));
            Assert.True(g.Get(() => Game1.plPos.Z) > z + 250);

            float ground = g.Get(() => Game1.plPos.Y);
            // Space is held for three frames, and the player must rise more than 20 above its
            // ground height.
            g.Hold(Keys.Space, 3);
            g.Until(() => Game1.plPos.Y > ground + 20, 60);

            // T turns the player into the ball.
            g.Press(Keys.T);
            g.Until(() => g.Game1Instance.IsBall, 120);

            g.Press(Keys.P);
            Assert.True(g.Get(() => Game1.GamePaused));
            g.Press(Keys.P);
            Assert.False(g.Get(() => Game1.GamePaused));

            // B is pressed twice, so bloom ends as it started. N and V are left with their presets
            // and face mode changed.
            bool bloom = g.Get(() => Game1.bloooom);
            g.Press(Keys.B);
            Assert.NotEqual(bloom, g.Get(() => Game1.bloooom));
            g.Press(Keys.B);
            int preset = g.Get(() => Field<int>(g.Game1Instance, "bloomSettingsIndex"));
            g.Press(Keys.N);
            Assert.NotEqual(preset, g.Get(() => Field<int>(g.Game1Instance, "bloomSettingsIndex")));
            bool face = g.Get(() => Field<bool>(g.Game1Instance, "SwiborgMode"));
            g.Press(Keys.V);
            Assert.NotEqual(face, g.Get(() => Field<bool>(g.Game1Instance, "SwiborgMode")));

            // Escape in the middle of a level returns to the main menu; after a finish it returns
            // to level select instead.
            g.Press(Keys.Escape);
            Assert.Equal(State.MainMenu, g.State);
        }

        [Fact]
        public void Finish_SavesScoreMoneyTimeUnlocksNextAndSubmits()
        {
            GameDriver g = WithProfile("finisher");
            using (var servers = new FakeServers())
            {
                // Every request is answered "OK"; the test only checks that the submit request was
                // made.
                servers.Answer = uri => "OK";
                StartLevel(g);
                g.Do(() => Game1.HasInternet = true);
                g.KeyDown(Keys.W);
                g.Until(() => Game1.isFinished);
                g.KeyUp(Keys.W);
                // Money in memory is still 0 when the level finishes. The results are written
                // later as the finish timer runs, so the test waits until finishTimeout passes 205
                // before reading the save file.
                Assert.Equal(0, g.Get(() => Game1.PlayerSave.money));
                g.Until(() => Game1.finishTimeout > 205);
                BinarySavedata save = Savegame.Load("finisher");
                // Finishing Tropical 1 gives score 3, money 6 and a time, and opens level 2 in
                // zone slot 0.
                Assert.Equal(3, Savegame.GetScore(save, "Tropical"));
                Assert.Equal(6, save.money);
                Assert.True(Savegame.GetTime(save, "Tropical", 1) > 0);
                Assert.Equal(2, save.lvls[0]);
                // The submit query carries the zone in lower case, the level and the same money 6
                // that was saved.
                g.Until(() => servers.Requests.Exists(u => u.AbsolutePath == "/submit_data.php" && u.Query.Contains("zone=tropical&level=1&money=6")));
                g.Do(() => Game1.HasInternet = false);
                g.Press(Keys.Escape);
                g.Frames(10);
                Assert.Equal(State.Levels, g.State);
            }
        }

        [Fact]
        public void Credits_ScrollAndEscapeGoesBack()
        {
            GameDriver g = GameDriver.Get();
            g.GoTo(State.Credits);
            object credits = g.Get(() => Field<object>(g.Game1Instance, "credits"));
            // displace grows as the credits scroll. Sixty frames must add at least 29, about half
            // a unit per frame.
            float start = g.Get(() => Field<float>(credits, "displace"));
            g.Frames(60);
            Assert.True(g.Get(() => Field<float>(credits, "displace")) >= start + 29);
            g.Press(Keys.Escape);
            Assert.Equal(State.MainMenu, g.State);
        }

        [Fact]
        public void MessageBox_BlocksTheMenuUntilOk()
        {
            GameDriver g = WithProfile("boxed");
            g.GoTo(State.MainMenu);
            // While the box is showing, the Levels button at (512, 300) does nothing. After OK,
            // the same click opens level select.
            g.Do(() => Game1.scrMgr.MsgBox.Show("Error!", "Invalid data!", MsgBox.Error));
            g.Click(512, 300);
            Assert.Equal(State.MainMenu, g.State);
            g.Click(430, 460);
            Assert.False(g.Get(() => Game1.scrMgr.MsgBox.Visible));
            g.Click(512, 300);
            Assert.Equal(State.Levels, g.State);

            g.GoTo(State.Options);
            bool music = g.Get(() => Game1.mus);
            g.Do(() => Game1.scrMgr.MsgBox.Show("Error!", "Invalid data!", MsgBox.Error));
            // The same holds on the options screen: the music toggle is ignored while the box is
            // showing.
            g.Click(100, 120);
            Assert.Equal(music, g.Get(() => Game1.mus));
            // OK closes the box this test opened.
            g.Click(430, 460);
        }

        [Fact]
        public void Console_TildeOpensIt_TitleCommandRenamesTheWindow()
        {
            GameDriver g = GameDriver.Get();
            g.GoTo(State.Options);
            // The tilde key opens the console, and Enter runs the typed title command.
            g.Press(Keys.OemTilde);
            Assert.True(g.Get(() => ConsoleMenu.active));
            g.Type("title abc");
            g.Press(Keys.Enter);
            Assert.Equal("abc", g.Get(() => g.Game1Instance.Window.Title));
            g.Press(Keys.OemTilde);
            Assert.False(g.Get(() => ConsoleMenu.active));
        }

        /// <summary>
        /// Runs an action that makes the game exit, then waits for the exit. An
        /// InvalidOperationException thrown by the action is ignored, so the wait still runs.
        /// </summary>
        static void ExitsBy(Action<GameDriver> act)
        {
            GameDriver g = GameDriver.Get();
            try
            {
                act(g);
            }
            catch (InvalidOperationException)
            {
            }
            g.WaitForExit();
        }

        [Fact]
        public void Exit_EscapeOnTitleOrMainMenu_ExitButton_EvralinStartsOpenraw()
        {
            // Four ways out: Escape on the title screen, Escape on the main menu, the exit button
            // at (512, 590), and the button at (100, 600), which must also make openraw.log
            // appear.
            ExitsBy(g => { g.GoTo(State.PressEnter); g.Press(Keys.Escape); });
            ExitsBy(g => { g.GoTo(State.MainMenu); g.Press(Keys.Escape); });
            ExitsBy(g => { g.GoTo(State.MainMenu); g.Click(512, 590); });
            File.Delete("openraw.log");
            ExitsBy(g => { g.GoTo(State.MainMenu); g.Click(100, 600); });
            // Polls up to 50 times, 100 ms apart (five seconds in all), for the file to appear.
            for (int i = 0; i < 50 && !File.Exists("openraw.log"); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists("openraw.log"));
        }
    }
}
