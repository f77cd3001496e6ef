/*
 * Checks single rules of the game's code one at a time: Savegame slots, skin strings, offline
 * unlocking, file round trips and top-list parsing, hashing, the state listener, the logger and
 * the music player. Level locking, bonus pickup, falling and finish times are checked through the
 * running game. Pure rules are tested on fresh BinarySavedata objects; the others run on the game
 * thread through GameDriver. Log makes sure Program.log exists for code that logs without the game
 * running, and StartTropical1 starts the first level offline.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using State = Soldavia.Game1.GameState;

namespace Soldavia.Tests
{
    /// <summary>
    /// The rules the player's jobs rest on, each through the game's own code.
    /// </summary>
    public class RuleTests
    {
        static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Program.log as the driver sets it, for code that logs without the game running.</summary>
        static Logger Log()
        {
            FieldInfo log = typeof(Game1).Assembly.GetType("Soldavia.Program").GetField("log");
            // The logger is created only when none exists, so a running game's logger is kept.
            if (log.GetValue(null) == null)
                log.SetValue(null, new Logger("log.txt", false));
            return (Logger)log.GetValue(null);
        }

        /// <summary>Tropical 1 started as LevelsMenu.PlayClicked does, and Enter pressed.</summary>
        static GameDriver StartTropical1()
        {
            GameDriver g = GameDriver.Get();
            g.Do(() =>
            {
                Game1.HasInternet = false;
                Game1.lvlNum = 1;
                Game1.zoneN = 0;
                Game1.zone = "Tropical";
                Mouse.SetPosition(400, 300);
                // Switching to InGame starts the level, as the level screen's Play button does.
                Game1.gameListener.StateOfGame = State.InGame;
            });
            g.Frames(3);
            g.Press(Keys.Enter);
            return g;
        }

        [Fact]
        public void Savegame_TimesScoresAndMoneyGoToTheZonesSlot()
        {
            var data = new BinarySavedata();
            // Ice level 3 is stored at times[4, 2]: row 4 for Ice, column level − 1.
            Savegame.AddTime(data, "Ice", 3, 50f);
            Assert.Equal(50f, data.times[4, 2]);
            // A second AddTime overwrites the stored time even though it is slower. Keeping the
            // faster time is left to the finish step, tested last.
            Savegame.AddTime(data, "Ice", 3, 60f);
            Assert.Equal(60f, Savegame.GetTime(data, "Ice", 3));
            Assert.Equal(0f, Savegame.GetTime(data, "Lava", 3));
            // Scores add up: 4 + 3 = 7 in scores[8]. Tropical's levels live in lvls[0], so the
            // arrays do not share one zone order.
            Savegame.IncreaseScore(data, "Tropical", 4);
            Savegame.IncreaseScore(data, "Tropical", 3);
            Assert.Equal(7, data.scores[8]);
            Assert.Equal(7, Savegame.GetScore(data, "Tropical"));
            Assert.Equal(0, Savegame.GetScore(data, "Architect"));
            Savegame.IncreaseMoney(data, 5);
            Savegame.IncreaseMoney(data, 6);
            Assert.Equal(11, data.money);
        }

        [Fact]
        public void Savegame_SkinRoundTrip_BadSkinLoggedAndReset()
        {
            var data = new BinarySavedata();
            // The four numbers are stored as one string joined by ';'.
            Savegame.SaveSkin(data, 15, 1, 7, 2);
            int acc, eyes, mouth, colour;
            Savegame.LoadSkin(data, out acc, out eyes, out mouth, out colour);
            Assert.Equal(new[] { 15, 1, 7, 2 }, new[] { acc, eyes, mouth, colour });
            // Two parts instead of four cannot be read: all four values come back 0 and one
            // warning line is logged.
            data.skin = "15;1";
            // Only warning lines are counted, before and after, so older lines in the shared log
            // file do not matter.
            Func<int> warnings = () => Array.FindAll(File.ReadAllLines(Log().LogFilename), l => l.EndsWith("] Warning: can't read skin")).Length;
            int before = warnings();
            Savegame.LoadSkin(data, out acc, out eyes, out mouth, out colour);
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { acc, eyes, mouth, colour });
            Assert.Equal(before + 1, warnings());
        }

        [Fact]
        public void Savegame_SubmitDataOfflineOpensTheNextLevelOnlyFromTheTopOne()
        {
            Game1.HasInternet = false;
            var data = new BinarySavedata();
            // Castle 4 is its slot's top opened level 4, so that slot becomes 5. Ice 3 is below
            // its slot's 5, so it stays. Tropical's empty slot 0 ends at 1.
            data.lvls[9] = 4;
            data.lvls[1] = 5;
            Savegame.SubmitData(data, "Castle", 4, 0, 0, 1f);
            Savegame.SubmitData(data, "Ice", 3, 0, 0, 1f);
            Savegame.SubmitData(data, "Tropical", 1, 0, 0, 1f);
            Assert.Equal(new[] { 1, 5, 0, 0, 0, 0, 0, 0, 0, 5 }, data.lvls);
        }

        [Fact]
        public void Savegame_SaveThenLoadRoundTrips_MissingOrCorruptFileGivesNull()
        {
            var data = new BinarySavedata { money = 9, skin = "1;2;3;4" };
            data.times[8, 0] = 12.5f;
            data.scores[3] = 6;
            data.lvls[0] = 2;
            File.Delete("rule_save");
            Savegame.Save(data, "rule_save");
            BinarySavedata back = Savegame.Load("rule_save");
            Assert.Equal(9, back.money);
            Assert.Equal("1;2;3;4", back.skin);
            Assert.Equal(12.5f, back.times[8, 0]);
            Assert.Equal(6, back.scores[3]);
            Assert.Equal(2, back.lvls[0]);
            File.Delete("rule_none");
            // A missing file and a text file that is not a save both load as null rather than
            // throwing.
            Assert.Null(Savegame.Load("rule_none"));
            File.WriteAllText("rule_bad", "not a save");
            Assert.Null(Savegame.Load("rule_bad"));

            // A new profile whose save can't be written is told to the player and played from memory.
            GameDriver g = GameDriver.Get();
            // A directory under the profile's name takes the save file's path, so writing the save
            // fails.
            Directory.CreateDirectory("rule_dir");
            // PlayerSave is cleared first, so NotNull shows that LoadSavegame made a new one.
            g.Do(() => { Game1.HasInternet = false; Game1.PlayerSave = null; Game1.LoadSavegame("rule_dir"); });
            Assert.NotNull(g.Get(() => Game1.PlayerSave));
            Assert.True(g.Get(() => Game1.scrMgr.MsgBox.Visible));
            Assert.Contains("Error while saving", g.Log);
            g.Click(430, 460);
        }

        [Fact]
        public void Savegame_ParseTopReadsNamesAndTimes_DropsDuplicates()
        {
            var doc = new XmlDocument();
            // Times parse with either '.' or ',' as the decimal point (9,25 gives 9.25). A
            // repeated name keeps its first time (12.5, not 3).
            doc.LoadXml("<top5><score name=\"ann\">12.5</score><score name=\"bob\">9,25</score><score name=\"ann\">3</score></top5>");
            Dictionary<string, float> top = Savegame.ParseTop(doc);
            Assert.Equal(2, top.Count);
            Assert.Equal(12.5f, top["ann"]);
            Assert.Equal(9.25f, top["bob"]);
        }

        [Fact]
        public void HashString_IsLowerCaseHexMd5()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Game1.HashString("abc"));
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Game1.HashString(""));
        }

        [Fact]
        public void GameStateListener_KeepsPreviousState_RaisesGameStateOnEverySet()
        {
            var listener = new GameStateListener();
            var names = new List<string>();
            listener.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            // Setting Levels after MainMenu makes MainMenu the previous state. Setting Levels
            // again makes Levels the previous one, since the old value is copied even when nothing
            // changes. PropertyChanged fires with "GameState" on all three sets.
            listener.StateOfGame = State.MainMenu;
            listener.StateOfGame = State.Levels;
            Assert.Equal(State.MainMenu, listener.PreviousStateOfGame);
            listener.StateOfGame = State.Levels;
            Assert.Equal(State.Levels, listener.PreviousStateOfGame);
            Assert.Equal(new[] { "GameState", "GameState", "GameState" }, names);
        }

        [Fact]
        public void Logger_HeaderThenOneDatedLineALog_AppendsOrStartsNew()
        {
            const string header = "------------------------- Log started -------------------------";
            // Without the true argument the file is appended to: the old line stays and a header
            // and the message follow, each after a bracketed two-part stamp. With true, the file
            // starts over with only the header.
            File.WriteAllText("rule_log.txt", "old line\n");
            new Logger("rule_log.txt", false).Log("hello");
            string[] lines = File.ReadAllLines("rule_log.txt");
            Assert.Equal(3, lines.Length);
            Assert.Equal("old line", lines[0]);
            Assert.Matches(@"^\[\S+ [^\]]+\] " + header + "$", lines[1]);
            Assert.Matches(@"^\[\S+ [^\]]+\] hello$", lines[2]);
            new Logger("rule_log.txt", true);
            lines = File.ReadAllLines("rule_log.txt");
            Assert.Single(lines);
            Assert.EndsWith("] " + header, lines[0]);
        }

        [Fact]
        public void MusicPlayer_MissingSongOnlyLogged_UnknownTagGetsTheFirstSong()
        {
            GameDriver g = GameDriver.Get();
            var debug = new StringWriter();
            // Debug and Trace output reach the added listener, which is how the missing-song
            // message is caught. The finally block removes the listener even when an assert fails.
            var listener = new TextWriterTraceListener(debug);
            Trace.Listeners.Add(listener);
            try
            {
                g.Do(() =>
                {
                    var player = new MusicPlayer(g.Game1Instance);
                    player.AddSong("Tropical-Easy", "Levels/Tropical/Tropical");
                    player.AddSong("Nowhere-Easy", "Levels/Nowhere/Nowhere");
                    player.AddSong("Ice-Easy", "Levels/Ice/Ice");
                    // ContentManager returns the cached instance when the same asset is loaded
                    // again, so Same compares identity. A song that cannot load, or an unknown
                    // tag, gets the first song added.
                    Song first = g.Game1Instance.Content.Load<Song>("Levels/Tropical/Tropical");
                    Assert.Same(first, player.GetSong("Nowhere-Easy"));
                    Assert.Same(first, player.GetSong("Unknown"));
                    Assert.Same(g.Game1Instance.Content.Load<Song>("Levels/Ice/Ice"), player.GetSong("Ice-Easy"));
                    Assert.NotSame(first, player.GetSong("Ice-Easy"));
                });
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("Can't load song 'Nowhere-Easy'", debug.ToString());
        }

        [Fact]
        public void LevelLock_LevelsUpToTheSavedOneOpen_EmptyZoneRaisedToOne()
        {
            GameDriver g = GameDriver.Get();
            object menu = g.Get(() => Field(g.Game1Instance, "lvlMenu"));
            // zoneNum is the level screen's current zone, whose slot is set to 3 on a blank save.
            int zone = g.Get(() => (int)Field(menu, "zoneNum"));
            g.Do(() =>
            {
                Game1.HasInternet = false;
                Game1.PlayerSave = new BinarySavedata();
                Game1.PlayerSave.lvls[zone] = 3;
            });
            g.GoTo(State.Levels);
            // The left arrow is clicked until level 1. Levels 1 and 2 must be open while stepping
            // right to 3.
            while (g.Get(() => (int)Field(menu, "lvlNum")) != 1)
                g.Click(390, 260);
            for (int level = 1; level < 3; level++)
            {
                Assert.False(g.Get(() => (bool)Field(menu, "IsLocked")));
                g.Click(620, 260);
            }
            // Level 3, the saved one, starts.
            g.Click(500, 380);
            Assert.Equal(State.InGame, g.State);
            Assert.Equal(3, g.Get(() => Game1.lvlNum));
            g.GoTo(State.Levels);
            // Level 4 is past the saved 3, so it is refused with the "haven't unlocked" message.
            g.Click(620, 260);
            Assert.Equal(4, g.Get(() => (int)Field(menu, "lvlNum")));
            g.Click(500, 380);
            Assert.Equal(State.Levels, g.State);
            Assert.True(g.Get(() => Game1.scrMgr.MsgBox.Visible));
            Assert.Contains("haven't unlocked", g.Get(() => (List<string>)Field(Game1.scrMgr.MsgBox, "Text")));
            g.Click(430, 460);
            // Stepping to the next zone, whose slot is 0, raises that slot to 1 and leaves the
            // current zone's 3 alone. % 10 wraps from the last zone back to the first.
            g.Click(880, 130);
            Assert.Equal(1, g.Get(() => Game1.PlayerSave.lvls[(zone + 1) % 10]));
            Assert.Equal(3, g.Get(() => Game1.PlayerSave.lvls[zone]));
            g.GoTo(State.MainMenu);
        }

        [Fact]
        public void Bonus_CollectedOnceWithin22Units_CountedByType()
        {
            GameDriver g = GameDriver.Get();
            g.Do(() =>
            {
                Game1 game = g.Game1Instance;
                Game1.cherryCnt = Game1.bananaCnt = Game1.orangeCnt = 0;
                // Distances from the player: the cherry at 21.5 and the orange at 10 are within 22
                // and taken; the banana at 23 is not. Each bonus is updated twice but counted
                // once, and a taken one is hidden.
                Game1.plPos = new Vector3(100, 50, 100);
                var cherry = new Bonus(game, Game1.cherryMdl, 0, Game1.plPos + new Vector3(21.5f, 0, 0));
                var banana = new Bonus(game, Game1.bananaMdl, 1, Game1.plPos + new Vector3(0, 23, 0));
                var orange = new Bonus(game, Game1.orangeMdl, 2, Game1.plPos + new Vector3(0, 0, -10));
                foreach (Bonus b in new[] { cherry, banana, orange, cherry, banana, orange })
                    b.Update(g.Time);
                Assert.Equal(new[] { 1, 0, 1 }, new[] { Game1.cherryCnt, Game1.bananaCnt, Game1.orangeCnt });
                Assert.Equal(new[] { false, true, false }, new[] { cherry.IsVisible, banana.IsVisible, orange.IsVisible });
                // The counters and bEmitReq are reset afterwards.
                Game1.cherryCnt = Game1.bananaCnt = Game1.orangeCnt = 0;
                Game1.bEmitReq = false;
            });
        }

        [Fact]
        public void Fall_BelowTheLimitRespawnsWith30sMoreAndTheFailCue()
        {
            GameDriver g = StartTropical1();
            object chr = g.Get(() => Field(g.Game1Instance, "chr"));
            var body = (Body)chr.GetType().GetProperty("Body").GetValue(chr);
            var spawn = g.Get(() => (Vector3)Field(g.Game1Instance, "spawnPoint"));
            var cues = new StringWriter();
            // Console output is redirected to catch the cue lines printed while effects are on;
            // finally restores the original writer.
            TextWriter console = Console.Out;
            int before = 0;
            try
            {
                before = g.Get(() =>
                {
                    Game1.eff = true;
                    Console.SetOut(cues);
                    // Moving the body to y = -260 below the spawn point puts it under the fall
                    // limit. elapsedTime is read in the same call, so the 30 s (30000) added by
                    // the respawn is measured from this point.
                    body.MoveTo(new Vector3(spawn.X, -260f, spawn.Z), Matrix.Identity);
                    return Game1.elapsedTime;
                });
                g.Until(() => Game1.elapsedTime >= before + 30000, 30);
            }
            finally
            {
                Console.SetOut(console);
            }
            int added = g.Get(() => Game1.elapsedTime) - before;
            // At most 1000 of normal running time may be added on top of the 30000.
            Assert.InRange(added, 30000, 31000);
            Assert.True(Vector3.Distance(g.Get(() => body.Position), spawn) < 20f);
            // Exactly one fail cue, so the respawn happened once.
            Assert.Single(Regex.Matches(cues.ToString(), "PlayCue: fail"));
            g.GoTo(State.MainMenu);
        }

        [Fact]
        public void Finish_KeepsTheSavedTimeUnlessTheNewOneIsFaster()
        {
            GameDriver g = StartTropical1();
            File.Delete("rule_finisher");
            // Each run pauses the game and gives a fresh save the saved time. It then sets
            // elapsedTime to 42000 (42 s) and finishTimeout to 200, waits for Submitted and reads
            // the stored time back from the file.
            Func<float, float> finish = saved =>
            {
                g.Do(() =>
                {
                    Game1.GamePaused = true;
                    Game1.cfg[0] = "rule_finisher";
                    Game1.PlayerSave = new BinarySavedata();
                    Savegame.AddTime(Game1.PlayerSave, "Tropical", 1, saved);
                    Game1.elapsedTime = 42000;
                    Game1.finishTimeout = 200;
                    Game1.Submitted = false;
                });
                g.Until(() => Game1.Submitted, 10);
                return Savegame.GetTime(Savegame.Load("rule_finisher"), "Tropical", 1);
            };
            // A saved 30 beats 42 and stays; a saved 50 is slower and is replaced by 42.
            Assert.Equal(30f, finish(30f));
            Assert.Equal(42f, finish(50f));
            // Unpauses the game and zeroes finishTimeout before leaving the level.
            g.Do(() => { Game1.GamePaused = false; Game1.finishTimeout = 0; });
            g.GoTo(State.MainMenu);
        }
    }
}
