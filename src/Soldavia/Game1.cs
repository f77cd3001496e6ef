/*
 * Runs the whole game: the constructor, Initialize and LoadContent build the components, menus,
 * models, sounds and the first physics world, and a GameStateListener routes every state change to
 * Game1_GSChanged. When play starts, that handler calls ReloadGame, which loads the level and then
 * runs InitClouds and InitPhysics to rebuild clouds, bonuses, crates, the character and its
 * rolling sphere. Each Update after the five-second boot splash copies the option flags into
 * components and, in game, calls UpdateGame for input, the walk/ball morph, camera, physics
 * stepping, fall penalties and result saving. Draw regenerates the face texture when asked, then
 * draws the level, character parts and HUD. Many static fields are shared with menus, HUD parts
 * and other classes, so their values outlive a single level.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Vehicles;
using JigLibX.Physics;
using JigLibX.Utils;
using BloomPostprocess;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using GaldeNia;
using Soldavia;
using Particle3DSample;
using VolumetricCloudsSample.VolumetricClouds;
using WeatherDemo;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
#endregion

namespace Soldavia
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Number of clouds InitClouds places for the ReMix08 sky; it is read only when InitClouds
        /// runs, so a change shows from the next level load on.
        /// </summary>
        public static int CloudFactor = 50;
        /// <summary>
        /// Step added to or taken from tranProg on each update of a morph; at 0.03 a full change
        /// from 0 to 1 takes 34 updates, since 33 steps reach only 0.99.
        /// </summary>
        public const float TranSpeed = 0.03f;

        /// <summary>
        /// Set once the results of a finished run have been scored and saved, so the save block in
        /// UpdateGame runs a single time per run; entering InGame clears it.
        /// </summary>
        public static bool Submitted = false;

        /// <summary>
        /// Indicates if game paused.
        /// </summary>
        public static bool GamePaused = false;
        /// <summary>
        /// Indicates if game started.
        /// </summary>
        public static bool GameStarted = true;

        /// <summary>
        /// Indicates player speed, instead of usual forward vector;
        /// </summary>
        public static float plSpeed = -120f;
        /// <summary>
        /// CheckLogin becomes true only when the login reply starts with SUCCESS; LogChecked
        /// becomes true once a reply or download error has been handled.
        /// </summary>
        public static bool CheckLogin = false;
        public static bool LogChecked = false;
        /// <summary>
        /// Indicates transform speed
        /// </summary>
        public float TranSpd
        {
            get { return tranSpd; }
            set { tranSpd = value; }
        }

        private const bool FACEPALM = false;
        private const bool ITSTRUE = true;
        /// <summary>
        /// While trans is true, UpdateGame moves tranProg instead of applying camera-relative
        /// movement; tranProg is 0 for the walking form and 1 for the ball form.
        /// </summary>
        private bool trans = false;
        private float tranProg = 0f;
        /// <summary>
        /// Because UpdateGame runs tranProg -= tranSpd, the starting value of -TranSpeed raises
        /// tranProg toward the ball form; reaching either end flips the sign so the next morph goes
        /// back the other way.
        /// </summary>
        private float tranSpd = -TranSpeed;
        /// <summary>
        /// Hand swing angle in degrees, kept in [-90, 90] by UpdateFoots: it drops 11.8 per update
        /// while the walking body touches nothing and rises 12.5 while it has contacts.
        /// </summary>
        private float handRot = 90f;
        /// <summary>
        /// Game configuration table
        /// </summary>
        public static List<string> cfg = new List<string>();
        /// <summary>
        /// Indicates if profile logged in.
        /// </summary>
        public static bool Logged = false;
        /// <summary>
        ///  "Do not update inputmgr" if it is true.
        /// </summary>
        public static bool DONT_UPDATE_INPUTMANAGER = false;
        /// <summary>
        /// Character object
        /// </summary>
        private CharacterObject chr;
        /// <summary>
        /// Boot swing phase: UpdateFoots adds 0.2 per update while the walking body moves with
        /// ground contact and resets it to 0 otherwise.
        /// </summary>
        private float btRot = 0f;
        /// <summary>
        /// Facing yaw of the walking figure; UpdateGame copies cameraYaw into it whenever there is
        /// movement input.
        /// </summary>
        private float chrYaw = 0f;
        /// <summary>
        /// Set by Space in ball form and read by UpdateSphereJump; nothing in this class clears it.
        /// </summary>
        private bool doJump = false;
        /// <summary>
        /// Sphere actor object
        /// </summary>
        private SphereActor chrSphere = null;

        /// <summary>
        /// Basic ball model
        /// </summary>
        public static BasicModel chr_ball, chr_hands, chr_boot;
        /// <summary>
        /// Chooses the active body: UpdateGame enables the sphere and disables the character when
        /// true, and the reverse when false.
        /// </summary>
        private bool isBall = false;
        /// <summary>
        /// Blink counter that UpdateInput moves by morgalkaDx each call, bouncing between 0 and
        /// 100; values 92 and 93 ask for a new face, and UpdateFace closes the eyes above 92, so
        /// the closed eyes drawn at 93 stay until the count comes back down to 93 and 92, about 15
        /// updates later.
        /// </summary>
        private int morgalka = 0;
        private int morgalkaDx = 1;
        /// <summary>
        /// Respawn point: the position of the last SPAWN or START bone plus 20 units up, or a fixed
        /// point on Lava levels 4 and 5.
        /// </summary>
        private Vector3 spawnPoint = Vector3.Zero;
        private Vector3 shadowPos = Vector3.Zero;
        /// <summary>
        /// Scale of the blob shadow, recomputed by RaycastCam from the player's height above the
        /// ground below.
        /// </summary>
        public float shadowSize = 1f;
        private bool HasShadow = true;
        private Model shadowMdl = null;
        private Matrix shadowOrient = Matrix.Identity;
        private Vector3 shadowNormal;
        /// <summary>
        /// camDist is the current camera distance and camResDist the distance it eases toward;
        /// RaycastCam sets the target and UpdateGame blends toward it.
        /// </summary>
        private float camDist = 100f;
        private float camResDist = 100f;
        /// <summary>
        /// Static collision mesh of the level, also used by RaycastCam to cast the camera and
        /// shadow rays.
        /// </summary>
        private TriangleMeshObject triMesh;
        /// <summary>
        /// Positions of FIRE bones; while in game, Update emits one fire particle at each of them
        /// every update.
        /// </summary>
        private List<Vector3> fireSpawns = new List<Vector3>();
        /// <summary>
        /// Key flags
        /// </summary>
        private KeyboardState currKey;
        private KeyboardState prevKey;
        public Weather Weather;
        /// <summary>
        /// Box actors built from CRATE bones; InitPhysics takes each earlier crate out of the
        /// physics system and the component list before clearing the list.
        /// </summary>
        private List<BoxActor> crates = new List<BoxActor>();
        private Texture2D bootscreen;
        /// <summary>
        /// "Shadowv1"
        /// </summary>
        private Texture2D shadow_10;
        /// <summary>
        /// "JigLibX Physics Engine" logo
        /// </summary>
        private Texture2D jiglib;
        /// <summary>
        /// Crate model
        /// </summary>
        private Model crateModel;
        /// <summary>
        /// Shared rotation passed to every menu; it grows 0.003 per update and wraps to 0 past two
        /// pi.
        /// </summary>
        private float skyRot = 0f;
        /// <summary>
        /// Latched true once the game has run more than five seconds; TimeSpan.Seconds is only the
        /// 0–59 second part, so without the latch the splash gating would come back every minute.
        /// </summary>
        private bool ShowedBoot = false;
        /// <summary>
        /// Index into BloomSettings.PresetSettings; N cycles it and entering a level resets it by
        /// zone.
        /// </summary>
        private int bloomSettingsIndex = 1;
        /// <summary>
        /// Accessory asset names; entry i is loaded into accModels[i], which is drawn for accNum ==
        /// i + 1.
        /// </summary>
        private List<string> accFnames = new List<string>();
        /// <summary>
        /// Player savegame
        /// </summary>
        public static BinarySavedata PlayerSave;
        /// <summary>
        /// Weather state indicator
        /// </summary>
        public static Texture2D weatherState;
        /// <summary>
        /// Should I use particles in finish?
        /// </summary>
        private bool UseFinishParticles = true;
        /// <summary>
        /// Render Target
        /// </summary>
        public static RenderTarget tempBuff;
        /// <summary>
        /// Source of random cloud positions in InitClouds.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// Milliseconds since the last fall penalty; the penalty image shows while it is under
        /// 2000, and it starts at 2000 so nothing shows before the first fall.
        /// </summary>
        private int penShowTime = 2000;
        /// <summary>
        /// Specifies, is emit bonus particles?
        /// </summary>
        public static Vector3 bEmitPos = Vector3.Zero;
        /// <summary>
        /// Request flag read by UpdateGame, which emits 25 particles at bEmitPos and clears it, so
        /// one request gives one burst.
        /// </summary>
        public static bool bEmitReq = false;
        public static MusicPlayer musPlr;
        public static TextureFont snapItc, snapItc_32;
        #region type
        /// <summary>
        /// Cloud layouts known to InitClouds; InitClouds always picks ReMix08, so only that branch
        /// runs as the code stands.
        /// </summary>
        private enum SkyType
        {
            ReMix08 = 0,
            Sora = 1,
            CloudField = 2,
            CloudSplatter = 3,
        }
        #endregion
        /// <summary>
        /// Rebuilt by every InitClouds call; it is in Components only when clou is on and the zone
        /// is not Space.
        /// </summary>
        public VolumetricCloudsSample.VolumetricClouds.CloudManager cloudMgr;
        private SkyType skyType;
        private Song mainSong, tropicalSong, iceSong, lavaSong, spaceSong, virtualSong, archSong, rainSong, citySong, forestSong,
            castleSong;
        #region lvl
        /// <summary>
        /// Screen size from the command line or the primary screen, used for the back buffer and to
        /// place HUD items.
        /// </summary>
        public static int scrW = 1024, scrH = 768;
        /// <summary>
        /// Selects the bonus model triple in bonusMdls: indices zoneN*3, zoneN*3+1 and zoneN*3+2,
        /// so zoneN 1 gives Icecube, Snowball and Ice_cream.
        /// </summary>
        public static int zoneN = 0;
        /// <summary>
        /// Bonuses placed by InitPhysics from CHERRY, BANANA and ORANGE bones; all three lists are
        /// cleared at every InitPhysics.
        /// </summary>
        public static List<Bonus> cherrys = new List<Bonus>(), bananas = new List<Bonus>(), oranges = new List<Bonus>();
        public static bool IsShowFinishMenu = false;
        public static Vector3 camPos = Vector3.Zero;
        public static List<BasicModel> accModels = new List<BasicModel>();
        /// <summary>
        /// Run time in milliseconds; it grows only while running and unfinished, and each fall adds
        /// 30000.
        /// </summary>
        public static int elapsedTime = 0;
        /// <summary>
        /// One-based accessory number; 0 means none, and values above accModels.Count are skipped
        /// by SetupAccMatrix.
        /// </summary>
        public static int accNum = 3;
        public static bool isFinished = false;
        public static bool fullscreen = false;
        /// <summary>
        /// lvlNum and zone build the level path
        /// "Levels/&lt;zone&gt;/0&lt;lvlNum&gt;/&lt;zone&gt;&lt;lvlNum&gt;", so Tropical level 1
        /// loads "Levels/Tropical/01/Tropical1".
        /// </summary>
        public static int lvlNum = 1;
        public static string zone = "Tropical";
        public static List<Model> bonusMdls = new List<Model>();
        /// <summary>
        /// Walking body position copied near the end of UpdateGame; because the walking body is
        /// parked above the sphere in ball form, it follows the ball too.
        /// </summary>
        public static Vector3 plPos = Vector3.Zero;
        #endregion
        GraphicsDeviceManager graphics;
        public SpriteBatch spriteBatch;
        Model finishRing;
        /// <summary>
        /// Counts updates spent inside the finish radius: results are saved when it reaches 200 and
        /// the finish menu shows from 201.
        /// </summary>
        public static int finishTimeout = 0;

        #region Jukebox
        /// <summary>
        /// Toggled with V during play; while on, UpdateFace draws swiborgTex in place of the
        /// colour, eyes and mouth.
        /// </summary>
        bool SwiborgMode = false;
        Texture2D swiborgTex;
        #endregion

        #region sound & tweaks
        private AudioEngine _audioEngine;
        /// <summary>
        /// Sound bank used by the static PlaySound, so any class can trigger cues.
        /// </summary>
        public static SoundBank _soundEffectsSoundBank;
        private WaveBank _soundEffectsWaveBank;
        private BasicModel level;
        private PhysicsSystem physicSystem = null;
        /// <summary>
        /// prevScroll holds the wheel value read in the constructor; waitTime counts idle
        /// milliseconds during play and plays the waiting cue every 5000.
        /// </summary>
        private int prevScroll, waitTime = 0;
        public static string password = "";

        /// <summary>
        /// When true, the next Draw rebuilds the face texture through UpdateFace, which then clears
        /// it.
        /// </summary>
        public static bool RequestFace = true;

        /// <summary>
        /// chrClr picks the colour texel at x = chrClr*4 + 1 of gzColors; chrEyes and chrMouth pick
        /// 63-pixel-wide columns of the eye and mouth strips.
        /// </summary>
        public static int chrClr = 0;
        public static int chrEyes = 2;
        public static int chrMouth = 7;
        #endregion

        #region ps
        private Particle3DSample.ParticleSystem bnPart;
        private Particle3DSample.ParticleSystem firePt;
        private Particle3DSample.ParticleSystem gzBreath;
        /// <summary>
        /// Counts updates in the Ice zone; from 201 up to 251 each update emits a breath particle,
        /// then it resets, and ball form resets it at once.
        /// </summary>
        private int gzBreathTimeout;
        #endregion

        #region HUD

        /// <summary>
        /// Option flags applied every Update: clou for clouds, mus for sound, bloooom for bloom,
        /// part for the fire ring, shad for the shadow; eff gates PlaySound.
        /// </summary>
        public static bool multi = true, clou = true, mus = true, bloooom = true, part = true,
                            eff = true, shad = true, musReq = true;
        /// <summary>
        /// Result of ConnectionExists, probed once in the constructor.
        /// </summary>
        public static bool HasInternet = true;
        public static bool EnableSound = true;
        /// <summary>
        /// Glyph sheet for DrawNumber: 46×64 cells with digit d at x = d*46, then the dot cell at
        /// 460 and the separator cell at 506.
        /// </summary>
        public static Texture2D numbers;
        public static Cursor cursor;
        public static BasicModel cherryMdl, bananaMdl, orangeMdl;
        /// <summary>
        /// Bonus counts for the current run, reset by InitPhysics and when leaving a finished run.
        /// </summary>
        public static int cherryCnt = 0, bananaCnt = 0, orangeCnt = 0;
        private Soldavia.HUD.OnscreenTimer timer;
        private Soldavia.HUD.Inventory inventory;
        private Soldavia.HUD.FinishMenu finishMn;
        private Soldavia.HUD.AccountBar accBar;
        private Texture2D finishTex;
        private Texture2D penalty;
        #endregion

        #region Chr
        /// <summary>
        /// Boot world matrices built by UpdateFoots; DrawGame draws chr_boot twice, once with each.
        /// </summary>
        private Matrix boot1m = Matrix.Identity, boot2m = Matrix.Identity;
        #endregion

        #region char skin
        /// <summary>
        /// 256×256 target UpdateFace renders the face into before handing its texture to chr_ball.
        /// </summary>
        private RenderTarget2D chr_Tex;
        private Texture2D faceTex;
        private Texture2D eyesTex;
        private Texture2D clrTex;
        private Texture2D mouthTex;
        #endregion

        private Particle3DSample.ParticleSystem finishFire;
        /// <summary>
        /// Finish position from the FINISH or END bone; the player finishes within 40 units of it.
        /// </summary>
        public static Vector3 finish = Vector3.One * 50f;

        /// <summary>
        /// Angle of the fire ring; it grows 0.02 per update and wraps to 0 past two pi.
        /// </summary>
        private float finishRot = 0f;

        private BloomComponent bloom;

        private Model skybox;

        public SphereActor ChrSphere
        {
            get { return chrSphere; }
            set { chrSphere = value; }
        }
        /// <summary>
        /// While true, UpdateGame advances tranProg and leaves the movement vector in its local
        /// axes instead of turning it by the camera.
        /// </summary>
        public bool Transforming
        {
            get { return trans; }
            set { trans = value; }
        }
        public bool IsBall
        {
            get { return isBall; }
            set { isBall = value; }
        }

        /// <summary>
        /// projection is rebuilt by InitPhysics from the back buffer size; view and view_static are
        /// rebuilt every UpdateGame.
        /// </summary>
        public static Matrix projection = Matrix.Identity;
        public static Matrix view = Matrix.Identity;
        /// <summary>
        /// Looks from the camera offset toward the origin, so it holds the camera's rotation
        /// without the player's translation.
        /// </summary>
        public static Matrix view_static = Matrix.Identity;
        /// <summary>
        /// cameraYaw follows mouse X; camH is the camera pitch in radians, clamped to [0, 1.4].
        /// </summary>
        private float cameraYaw = 0f;
        private float camH = 0f;
        /// <summary>
        /// Skin filter that accepts a skin only when it has an owner body.
        /// </summary>
        private class ImmovableSkinPredicate : CollisionSkinPredicate1
        {
            public override bool ConsiderSkin(CollisionSkin skin0)
            {
                if (skin0.Owner != null)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// One state per screen; each menu is built with its state and gameListener.StateOfGame
        /// holds the current one.
        /// </summary>
        public enum GameState
        {
            PressEnter = 0,
            MainMenu = 1,
            InGame = 2,
            Credits = 3,
            Levels = 4,
            Options = 5,
            Login = 6,
            Profile = 7,
        }
        /// <summary>
        /// Setting StateOfGame on this listener is how screens change; its PropertyChanged is wired
        /// to Game1_GSChanged in LoadContent.
        /// </summary>
        public static GameStateListener gameListener;
        private StartMenu stMenu;
        public static MainMenu mnMenu;
        private Credits credits;
        private LevelsMenu lvlMenu;

        private ConsoleMenu console;
        private Soldavia.Menus.OptionsMenu options;
        public static LoginMenu logMenu;

        private Soldavia.Menus.ProfileMenu profMenu;
        /// <summary>
        /// Screen manager whose MenuList holds every menu; Update and Draw call it directly.
        /// </summary>
        public static ScreenManager scrMgr;

        /// <summary>
        /// Handles screen changes: leaving InGame restarts the menu music, and entering InGame
        /// rebuilds the level and resets every per-run flag before starting zone music and a voice
        /// cue.
        /// </summary>
        protected virtual void Game1_GSChanged(object sender, PropertyChangedEventArgs e)
        {
            // Uses PreviousStateOfGame, so this runs for any change away from InGame, including a
            // jump straight to Levels after a finish.
            if (gameListener.PreviousStateOfGame == Game1.GameState.InGame && EnableSound)
            {
                MediaPlayer.Play(mainSong);
            }
            // Resets the volume that LoadContent set to 0.2 and the City branch below raises to
            // 1.6.
            MediaPlayer.Volume = 1f;
            switch (gameListener.StateOfGame)
            {
                case Game1.GameState.Login:
                    if (EnableSound)
                        MediaPlayer.Play(mainSong);
                    break;
                case Game1.GameState.Levels:
                    lvlMenu.GetTop();
                    break;
                case Game1.GameState.InGame:
                    // Must run before ReloadGame: InitPhysics builds the new Bonus objects from
                    // cherryMdl, bananaMdl and orangeMdl, which ReloadBonuses swaps for the zone's
                    // models.
                    ReloadBonuses();
                    // Default bloom preset, with 2 for Ice and Rain; ReloadGame applies the index
                    // to the bloom component.
                    bloomSettingsIndex = 1;
                    waitTime = 0;
                    switch (zone)
                    {
                        case "Ice":
                            bloomSettingsIndex = 2;
                            break;
                        case "Rain":
                            bloomSettingsIndex = 2;
                            break;
                    }
                    // Space has no clouds, so the manager is hidden and removed; a failed removal
                    // is only logged.
                    if (zone == "Space")
                    {
                        try
                        {
                            cloudMgr.Visible = false;
                            cloudMgr.Enabled = false;
                            Components.Remove(cloudMgr);
                        }
                        catch (Exception ex)
                        {
                            Program.log.Log("Warning: CloudMgr already removed (" + ex.Message + ")");
                        }
                        Debug.WriteLine("SPACE DETECTED!!11");
                    }
                    else
                    {
                        // ReloadGame below calls InitClouds, which removes this manager and builds
                        // a new one, so the manager added here is short-lived.
                        try
                        {
                            cloudMgr.Visible = clou;
                            cloudMgr.Enabled = clou;
                            Debug.WriteLine("SPACE NOT DETECTED!!11");
                            if (clou)
                                Components.Add(cloudMgr);
                        }
                        catch (Exception ex)
                        {
                            Program.log.Log("Warning: CloudMgr already added (" + ex.Message + ")");
                        }
                    }
                    // Loads the level, clouds and physics; the flags after it put the run in the
                    // waiting state, where GameStarted stays true until Enter is pressed.
                    ReloadGame();
                    finishTimeout = 0;
                    Submitted = false;
                    GameStarted = true;
                    GamePaused = false;
                    isFinished = false;
                    isBall = false;
                    trans = false;
                    tranProg = 0f;
                    tranSpd = -TranSpeed;
                    MediaPlayer.Volume = 1f;

                    if (EnableSound)
                    {
                        // Levels 4 and up play the zone's theme; lower levels play the
                        // "<zone>-Easy" song, so Ice level 2 asks MusicPlayer for "Ice-Easy".
                        if (lvlNum >= 4)
                        {
                            switch (zone)
                            {
                                case "Tropical":
                                    MediaPlayer.Play(tropicalSong);
                                    break;
                                case "Ice":
                                    MediaPlayer.Play(iceSong);
                                    break;
                                case "Lava":
                                    MediaPlayer.Play(lavaSong);
                                    break;
                                case "Space":
                                    MediaPlayer.Play(spaceSong);
                                    break;
                                case "Virtual":
                                    MediaPlayer.Play(virtualSong);
                                    break;
                                case "Architect":
                                    MediaPlayer.Play(archSong);
                                    break;
                                case "Rain":
                                    MediaPlayer.Play(rainSong);
                                    break;
                                case "City":
                                    // City is the one zone whose theme is played at 1.6 volume,
                                    // set before Play.
                                    MediaPlayer.Volume = 1.6f;
                                    MediaPlayer.Play(citySong);
                                    break;
                                case "Forest":
                                    MediaPlayer.Play(forestSong);
                                    break;
                                case "Castle":
                                    MediaPlayer.Play(castleSong);
                                    break;
                            }
                        }
                        else
                        {
                            MediaPlayer.Play(musPlr.GetSong(zone + "-Easy"));
                        }
                    }

                    // Half the time the generic start cue plays, otherwise a cue named after the
                    // lower-cased zone, such as "tropical"; an unknown cue name is logged by
                    // PlaySound.
                    Random rnd = new Random();
                    if (rnd.Next(2) == 1)
                    {
                        if (EnableSound)
                            PlaySound("start");
                    }
                    else
                    {
                        if (EnableSound)
                            PlaySound(zone.ToLower());
                    }
                    break;
                case Game1.GameState.Credits: break;
                case Game1.GameState.Options: break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a fresh physics world for the loaded level: it clears the bonus, fire and crate
        /// lists and counters, scans the level's bones for spawn, finish, bonus, fire and crate
        /// markers, creates the static level mesh, replaces the character and sphere at the spawn
        /// point and rebuilds the projection. The level model must already be loaded, so ReloadGame
        /// and LoadContent call it last.
        /// </summary>
        public void InitPhysics()
        {
            physicSystem = new PhysicsSystem();
            physicSystem.CollisionSystem = new CollisionSystemBrute();
            physicSystem.EnableFreezing = false;
            physicSystem.SolverType = PhysicsSystem.Solver.Combined;
            physicSystem.CollisionSystem.UseSweepTests = true;
            physicSystem.NumCollisionIterations = 6;
            physicSystem.NumContactIterations = 6;
            physicSystem.NumPenetrationRelaxtionTimesteps = 12;
            // Gravity is 150 units per second squared downward, and 100 in Space.
            physicSystem.Gravity = Vector3.Down * 150;
            if (zone == "Space")
                physicSystem.Gravity = Vector3.Down * 100;
            cherrys.Clear();
            bananas.Clear();
            fireSpawns.Clear();
            oranges.Clear();
            // Each earlier crate's body is re-enabled, taken out of the physics system and its
            // actor removed from Components before the list is emptied.
            foreach (BoxActor box in crates)
            {
                box.Body.EnableBody();
                box.Body.ApplyGravity = true;
                physicSystem.RemoveBody(box.Body);
                Components.Remove(box);
            }
            crates.Clear();
            orangeCnt = 0;
            cherryCnt = 0;
            bananaCnt = 0;
            elapsedTime = 0;
            // Bone names are matched by case-insensitive prefix, and only the bone's own Transform
            // is decomposed and only its translation kept; with several SPAWN bones the last one
            // wins, and a Spawn bone at (10, 5, 0) gives a spawn point of (10, 25, 0).
            foreach (ModelBone bone in level.GetModel().Bones)
            {
                if (bone.Name != null)
                {
                    if (bone.Name.ToUpper().StartsWith("SPAWN") || bone.Name.ToUpper().StartsWith("START"))
                    {
                        Quaternion rot = Quaternion.Identity;
                        Vector3 scale = Vector3.Zero, position = Vector3.Zero;
                        bone.Transform.Decompose(out scale, out rot, out position);
                        spawnPoint = position + Vector3.Up * 20f;
                    }
                }

                if (bone.Name != null)
                {
                    if (bone.Name.ToUpper().StartsWith("FINISH") || bone.Name.ToUpper().StartsWith("END"))
                    {
                        Quaternion rot = Quaternion.Identity;
                        Vector3 scale = Vector3.Zero, position = Vector3.Zero;
                        bone.Transform.Decompose(out scale, out rot, out position);
                        finish = position;
                    }
                }
                if (bone.Name != null)
                {
                    if (bone.Name.ToUpper().StartsWith("CHERRY"))
                    {
                        Quaternion rot = Quaternion.Identity;
                        Vector3 scale = Vector3.Zero, position = Vector3.Zero;
                        bone.Transform.Decompose(out scale, out rot, out position);
                        Bonus bon = new Bonus(this, cherryMdl, 0, position);
                        // In Castle the first and second bonus kinds are both named "Candle".
                        if (zone == "Castle") bon.Name = "Candle";
                        cherrys.Add(bon);
                    }
                }
                if (bone.Name != null)
                {
                    if (bone.Name.ToUpper().StartsWith("BANANA"))
                    {
                        Quaternion rot = Quaternion.Identity;
                        Vector3 scale = Vector3.Zero, position = Vector3.Zero;
                        bone.Transform.Decompose(out scale, out rot, out position);
                        Bonus bon = new Bonus(this, bananaMdl, 1, position);
                        if (zone == "Castle") bon.Name = "Candle";
                        bananas.Add(bon);
                    }
                }
                if (bone.Name != null)
                {
                    if (bone.Name.ToUpper().StartsWith("ORANGE"))
                    {
                        Quaternion rot = Quaternion.Identity;
                        Vector3 scale = Vector3.Zero, position = Vector3.Zero;
                        bone.Transform.Decompose(out scale, out rot, out position);
                        Bonus bon = new Bonus(this, orangeMdl, 2, position);
                        oranges.Add(bon);
                    }
                }
                if (bone.Name != null)
                {
                    if (bone.Name.ToUpper().StartsWith("FIRE"))
                    {
                        Quaternion rot = Quaternion.Identity;
                        Vector3 scale = Vector3.Zero, position = Vector3.Zero;
                        bone.Transform.Decompose(out scale, out rot, out position);
                        fireSpawns.Add(position);
                    }
                }
                if (bone.Name != null)
                {
                    if (bone.Name.ToUpper().StartsWith("CRATE"))
                    {
                        Quaternion rot = Quaternion.Identity;
                        Vector3 scale = Vector3.Zero, position = Vector3.Zero;
                        bone.Transform.Decompose(out scale, out rot, out position);
                        // Each crate is a box of 25 units per side.
                        crates.Add(new BoxActor(this, position, Vector3.One * 25f));
                    }
                }
            }
            triMesh = new TriangleMeshObject(this, level.GetModel(), Matrix.Identity, Vector3.Zero);
            // Lava levels 4 and 5 ignore the spawn bone and use fixed spawn points.
            if (zone == "Lava" && lvlNum == 4)
            {
                spawnPoint = new Vector3(51f, 25f, 7f);
            }
            if (zone == "Lava" && lvlNum == 5)
            {
                spawnPoint = new Vector3(0f, 78f, 8f);
            }
            // The old character and sphere are removed from Components before new ones are made at
            // the spawn point; the sphere radius is 12.4.
            Components.Remove(chr);
            Components.Remove(chrSphere);
            chr = new CharacterObject(this, spawnPoint);
            Components.Add(chr);
            chrSphere = new SphereActor(this, spawnPoint, 12.4f);
            Components.Add(chrSphere);
            triMesh.Body.EnableBody();
            triMesh.Enabled = true;
            // Immovable, so the level mesh acts as fixed ground for every body.
            triMesh.Body.Immovable = true;

            // 45 degree field of view with aspect from the back buffer, so 1024×768 gives 1.333,
            // and a depth range from 1 to 100000.
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45f), graphics.PreferredBackBufferWidth / (float)graphics.PreferredBackBufferHeight, 1f, 100000);
        }

        /// <summary>
        /// Emits 25 motionless bonus particles at bEmitPos.
        /// </summary>
        private void EmitBonusParticles()
        {
            for (int i = 0; i < 25; i++)
            {
                bnPart.AddParticle(bEmitPos, Vector3.Zero);
            }
        }

        /// <summary>
        /// One motionless fire particle at every FIRE marker per call; Update calls it every
        /// in-game update.
        /// </summary>
        private void EmitFireParticles()
        {
            foreach (Vector3 pos in fireSpawns)
            {
                firePt.AddParticle(pos, Vector3.Zero);
            }
        }

        /// <summary>
        /// Draws a model unlit with the shared view and projection, so it must run after UpdateGame
        /// has set view; every mesh effect is cast to BasicEffect, so other effect types throw.
        /// Used for the skybox, shadow and finish ring.
        /// </summary>
        private void DrawModelNoLight(Model m_model, Matrix world)
        {
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.VertexColorEnabled = false;
                    effect.LightingEnabled = false;

                    effect.Projection = projection;
                    effect.View = view;
                    effect.World = transforms[mesh.ParentBone.Index] * world;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Same as DrawModelNoLight but with default lighting and texturing on; used for crates.
        /// </summary>
        private void DrawModel(Model m_model, Matrix world)
        {
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {

                    effect.VertexColorEnabled = false;
                    effect.EnableDefaultLighting();
                    effect.Projection = projection;
                    effect.View = view;
                    effect.TextureEnabled = true;
                    effect.World = transforms[mesh.ParentBone.Index] * world;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Draws a number from the glyph sheet: commas in the ToString text become dots so a comma
        /// decimal separator uses the dot glyph, each digit d uses the cell at x = d*46, and glyphs
        /// step 24 pixels whatever the scale. At scale 0.7, 12.5 draws four 32×44 glyphs at x,
        /// x+24, x+48 and x+72. A character that is neither a digit nor a dot makes Convert throw;
        /// the error is logged and the glyphs already drawn stay.
        /// </summary>
        public static void DrawNumber(SpriteBatch sb, double number, Vector2 position, float scale, Color color)
        {
            try
            {
                string strNumber = number.ToString();
                strNumber = strNumber.Replace(',', '.');
                Rectangle srcRect;
                for (int i = 0; i <= (strNumber.Length - 1); i++)
                {
                    if (strNumber.Substring(i, 1) != ".")
                    {
                        int num = Convert.ToInt16(strNumber.Substring(i, 1));
                        srcRect = new Rectangle(num * 46, 0, 46, 64);
                        sb.Draw(numbers, new Rectangle((int)position.X + (i * 24), (int)position.Y - 5, (int)(46 * scale), (int)(64 * scale)), srcRect, color);
                    }
                    else
                    {
                        srcRect = new Rectangle(460, 0, 46, 64);
                        sb.Draw(numbers, new Rectangle((int)position.X + (i * 24), (int)position.Y - 5, (int)(46 * scale), (int)(64 * scale)), srcRect, color);
                    }
                }
            }
            catch (Exception ex)
            {
                Program.log.Log("Error: " + ex.Message);
            }
        }
        /// <summary>
        /// Draws two numbers joined by the separator cell at x = 506; j adds the scaled glyph width
        /// for each character of the first number and places the separator and the second number.
        /// At scale 0.7 with first number 12, j is 64, the separator sits at x+64 and the second
        /// number starts at x+96.
        /// </summary>
        public static void DrawNumber(SpriteBatch sb, double number, double number2, Vector2 position, float scale, Color color)
        {
            try
            {
                string strNumber = number.ToString();
                strNumber = strNumber.Replace(',', '.');
                string strNumber2 = number2.ToString();
                strNumber2 = strNumber2.Replace(',', '.');
                int j = 0;
                Rectangle srcRect;
                for (int i = 0; i <= (strNumber.Length - 1); i++)
                {
                    if (strNumber.Substring(i, 1) != ".")
                    {
                        int num = Convert.ToInt16(strNumber.Substring(i, 1));
                        srcRect = new Rectangle(num * 46, 0, 46, 64);
                        sb.Draw(numbers, new Rectangle((int)position.X + (i * 24), (int)position.Y - 5, (int)(46 * scale), (int)(64 * scale)), srcRect, color);
                    }
                    else
                    {
                        srcRect = new Rectangle(460, 0, 46, 64);
                        sb.Draw(numbers, new Rectangle((int)position.X + (i * 24), (int)position.Y - 5, (int)(46 * scale), (int)(64 * scale)), srcRect, color);
                    }
                    j += (int)(46 * scale);
                }
                srcRect = new Rectangle(506, 0, 46, 64);
                sb.Draw(numbers, new Rectangle((int)position.X + j, (int)position.Y - 5, (int)(46 * scale), (int)(64 * scale)), srcRect, color);
                j += (int)(46 * scale);
                for (int i = 0; i <= (strNumber2.Length - 1); i++)
                {
                    if (strNumber2.Substring(i, 1) != ".")
                    {
                        int num = Convert.ToInt16(strNumber2.Substring(i, 1));
                        srcRect = new Rectangle(num * 46, 0, 46, 64);
                        sb.Draw(numbers, new Rectangle((int)position.X + (i * 24) + j, (int)position.Y - 5, (int)(46 * scale), (int)(64 * scale)), srcRect, color);
                    }
                    else
                    {
                        srcRect = new Rectangle(460, 0, 46, 64);
                        sb.Draw(numbers, new Rectangle((int)position.X + (i * 24) + j, (int)position.Y - 5, (int)(46 * scale), (int)(64 * scale)), srcRect, color);
                    }
                }
            }
            catch (Exception ex)
            {
                Program.log.Log("Error: " + ex.Message);
            }
        }
        /// <summary>
        /// N steps to the next bloom preset, wrapping to 0 after the last, and shows bloom; B flips
        /// bloooom, which Update copies into bloom.Visible on the next frame.
        /// </summary>
        private void UpdateBloom()
        {
            if(InputManager.IsKeyTriggered(Keys.N))
            {
                bloomSettingsIndex = (bloomSettingsIndex + 1) % BloomSettings.PresetSettings.Length;
                bloom.Settings = BloomSettings.PresetSettings[bloomSettingsIndex];
                bloom.Visible = true;
            }
            if(InputManager.IsKeyTriggered(Keys.B))
            {
                bloooom = !bloooom;
            }
        }

        /// <summary>
        /// Returns an enum's members by reading its public static fields through reflection, in the
        /// order reflection returns them; for a non-enum type it returns null.
        /// </summary>
        public static T[] GetEnumValues<T>()
        {
            if (!typeof(T).IsEnum)
                return null;

            FieldInfo[] fi = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static);
            T[] values = new T[fi.Length];
            for (int i = 0; i < fi.Length; i++)
                values[i] = (T)fi[i].GetValue(null);

            return values;
        }

        /// <summary>
        /// Picks the multisample type by scanning the enum from its last value to its first and
        /// keeping the first one the hardware supports for the current display format; if none is
        /// supported the settings stay as they were.
        /// </summary>
        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            MultiSampleType[] mst = GetEnumValues<MultiSampleType>();

            GraphicsAdapter adapter = e.GraphicsDeviceInformation.Adapter;

            for (int i = mst.Length - 1; i >= 0; i--)
                if (adapter.CheckDeviceMultiSampleType(DeviceType.Hardware, adapter.CurrentDisplayMode.Format, false, mst[i]))
                {
                    e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 0;
                    e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = mst[i];
                    return;
                }
        }

        /// <summary>
        /// Reads keyboard and mouse for one update and returns the raw move vector in local axes;
        /// UpdateGame turns it by the camera. Calling it also advances the blink counter, so
        /// blinking stops while the window is inactive or the run is finished.
        /// </summary>
        private Vector3 UpdateInput(GameTime gameTime)
        {

            prevKey = currKey;
            currKey = Keyboard.GetState();
            morgalka += morgalkaDx;
            if (morgalka >= 100) morgalkaDx = -1;
            if (morgalka <= 0) morgalkaDx = 1;
            MouseState state = Mouse.GetState();
            // The mouse is moved back to (400, 300) each call, so the offset from that point is
            // the motion: the mouse at x = 410 gives deltaX = -10 and turns cameraYaw by -0.1
            // radians.
            int deltaX = -(state.X - 400);
            int deltaY = -(Mouse.GetState().Y - 300);
            cameraYaw += deltaX * 0.01f;
            Mouse.SetPosition(400, 300);
            // Pitch follows mouse Y scaled by frame time and eased by 10%: deltaY = -20 over 16 ms
            // gives a target 0.48 below camH, a step of 0.048, and the result is clamped to [0,
            // 1.4].
            float destinationH = camH + (deltaY * gameTime.ElapsedGameTime.Milliseconds * 0.0015f);
            camH = MathHelper.Lerp(camH, destinationH, 0.1f);
            camH = MathHelper.Clamp(camH, 0f, 1.4f);
            Vector3 moveVector = new Vector3();
            if (InputManager.IsKeyPressed(Keys.D) || InputManager.IsKeyPressed(Keys.Right))
                moveVector += Vector3.Right;
            if (InputManager.IsKeyPressed(Keys.A) || InputManager.IsKeyPressed(Keys.Left))
                moveVector += Vector3.Left;
            if (InputManager.IsKeyPressed(Keys.S) || InputManager.IsKeyPressed(Keys.Down))
                moveVector += Vector3.Backward;
            if (InputManager.IsKeyPressed(Keys.W) || InputManager.IsKeyPressed(Keys.Up))
                moveVector += Vector3.Forward;
            // Moving lowers plSpeed by 1 per update down to -460, and idling eases it 30% back
            // toward -120; after 100 moving updates from -120 it is -220.
            if (moveVector != Vector3.Zero)
                plSpeed--;
            if (moveVector == Vector3.Zero)
                plSpeed = MathHelper.Lerp(plSpeed, -120f, 0.3f);
            if (plSpeed < -460f)
                plSpeed = -460f;
            // Held Space jumps the walking body through its character controller, or in ball form
            // marks doJump and runs UpdateSphereJump, which jumps only while the sphere touches
            // something.
            if (InputManager.IsKeyPressed(Keys.Space) || InputManager.IsKeyPressed(Keys.NumPad0))
            {
                if (!isBall)
                    chr.CharacterBody.DoJump();
                if (isBall)
                {
                    doJump = true;
                    UpdateSphereJump();
                }
            }
            // T or a right click starts a morph unless one is running, and asks for a new face
            // because the ball form uses different eyes.
            if (InputManager.IsKeyTriggered(Keys.T) && !Transforming)
            {
                RequestFace = true;
                Transforming = true;
            }
            if (InputManager.IsRightMouseButtonClicked() && !Transforming)
            {
                RequestFace = true;
                Transforming = true;
            }
            // The inactive body's velocity is zeroed every update so it carries no motion into the
            // next morph.
            if (isBall)
                chr.Body.Velocity = Vector3.Zero;
            else
            {
                chrSphere.Body.AngularVelocity = Vector3.Zero;
                chrSphere.Body.Velocity = Vector3.Zero;
            }
            // Escape during play returns to the main menu through the state listener.
            if (InputManager.IsKeyTriggered(Keys.Escape))
            {
                gameListener.StateOfGame = GameState.MainMenu;
            }

            // V and the idle timer work only while running; before the start only Enter does
            // anything, and it begins the run.
            if (!GamePaused && !GameStarted)
            {
                if (InputManager.IsKeyTriggered(Keys.V))
                {
                    RequestFace = true;
                    SwiborgMode = !SwiborgMode;
                }

                if (moveVector == Vector3.Zero)
                    waitTime += gameTime.ElapsedGameTime.Milliseconds;
                if (moveVector != Vector3.Zero)
                    waitTime = 0;
            }
            else
            {
                if (InputManager.IsKeyTriggered(Keys.Enter) && GameStarted) GameStarted = false;
            }

            // P pauses or resumes only after the run has started.
            if (InputManager.IsKeyTriggered(Keys.P) && !GameStarted) GamePaused = !GamePaused;

            if (morgalka > 91 && morgalka < 94)
                RequestFace = true;
            return moveVector;
        }

        /// <summary>
        /// Plays a sound-bank cue when effects are on; an unknown cue or a missing sound bank is
        /// logged instead of thrown.
        /// </summary>
        public static void PlaySound(string cueName)
        {
            try
            {
                if (eff)
                    _soundEffectsSoundBank.PlayCue(cueName);
            }
            catch (Exception e)
            {
                Program.log.Log("Error in PlaySound: " + e.Message);
            }
        }

        /// <summary>
        /// Renders the character's face into chr_Tex and gives the result to chr_ball. A 1024×1024
        /// depth-stencil buffer is swapped in for the pass and the old one restored and the
        /// temporary disposed afterward. The background is one colour texel stretched to 256×256,
        /// then a 63×37 eye cell at (97, 93), whose row is chosen by the blink, and a mouth cell at
        /// (97, 133).
        /// </summary>
        private void UpdateFace()
        {
            DepthStencilBuffer myDSB = new DepthStencilBuffer(graphics.GraphicsDevice, 1024, 1024, DepthFormat.Depth24Stencil8, MultiSampleType.None, 0);
            DepthStencilBuffer oldDSB = graphics.GraphicsDevice.DepthStencilBuffer;
            graphics.GraphicsDevice.DepthStencilBuffer = myDSB;

            graphics.GraphicsDevice.SetRenderTarget(0, chr_Tex);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            if (!SwiborgMode)
            {
                int blink = 0;
                // Row 1 of the eye strip, at y = 37, is used above 92 on the blink counter.
                if (morgalka > 92) blink = 1;
                spriteBatch.Draw(clrTex, new Rectangle(0, 0, 256, 256),
                    new Rectangle((chrClr * 4) + 1, 1, 1, 1),
                    Color.White);
                if (!isBall)
                {
                    spriteBatch.Draw(eyesTex, new Rectangle(97, 93, 63, 37),
                        new Rectangle(chrEyes * 63, 37 * blink, 63, 37),
                        Color.White);
                }
                else
                {
                    // Ball form always uses the eye cell at x = 315, the sixth 63-pixel column,
                    // whatever chrEyes holds.
                    spriteBatch.Draw(eyesTex, new Rectangle(97, 93, 63, 37),
                        new Rectangle(315, 0, 63, 37),
                        Color.White);
                }
                spriteBatch.Draw(mouthTex, new Rectangle(97, 133, 63, 37),
                    new Rectangle(chrMouth * 63, 0, 63, 37),
                    Color.White);
            }
            else
            {
                spriteBatch.Draw(swiborgTex, new Rectangle(0, 0, 256, 256),
                    new Rectangle(0, 0, swiborgTex.Width, swiborgTex.Height),
                    Color.White);
            }

            spriteBatch.End();

            graphics.GraphicsDevice.DepthStencilBuffer = oldDSB;
            myDSB.Dispose();

            // The texture is read only after the target is unbound, and RequestFace is cleared so
            // Draw stops redrawing until asked again.
            graphics.GraphicsDevice.SetRenderTarget(0, null);
            faceTex = chr_Tex.GetTexture();
            chr_ball.Texture = faceTex;

            RequestFace = false;
        }

        /// <summary>
        /// Replaces the cloud manager: the old one is hidden and removed, a new one is filled for
        /// the chosen sky type and added unless the zone is Space. On the first call from the
        /// constructor cloudMgr is still null, so the removal throws and is only logged.
        /// </summary>
        private void InitClouds()
        {
            try
            {
                cloudMgr.Visible = false;
                cloudMgr.Enabled = false;
                Components.Remove(cloudMgr);
            }
            catch (Exception ex)
            {
                Program.log.Log("Warning: CloudMgr already removed (" + ex.Message + ")");
            }
            cloudMgr = new CloudManager(this);
            skyType = SkyType.ReMix08;

            switch (skyType)
            {
                // 100 small clouds at random x and z in ±250 and y in [-125, 250], tinted by
                // height: Silver below 0, DarkGray below 200, WhiteSmoke above.
                case SkyType.CloudSplatter:
                    #region CloudSplatter

                    cloudMgr.spriteType = CloudManager.SpriteType.MixedBBAndPS;
                    Vector3 boxDimensions = new Vector3(10, 1, 5);
                    Cloud[] cloudList = new Cloud[100];
                    float cloudbounds = 250f;
                    for (int i = 0; i < cloudList.Length; i++)
                    {
                        //randomly place the clouds.
                        float x = MathHelper.Lerp(-cloudbounds, cloudbounds, (float)rand.NextDouble());
                        float y = MathHelper.Lerp(-cloudbounds / 2, cloudbounds, (float)rand.NextDouble());
                        float z = MathHelper.Lerp(-cloudbounds, cloudbounds, (float)rand.NextDouble());

                        cloudList[i] = new Cloud(this, 25, new BoundingBox(-boxDimensions, boxDimensions * 5f), 0, 1, 2, 3, 4, 5, 6, 7, 8, 9);
                        cloudList[i].particleScale = 20f;
                        cloudList[i].myPosition = new Vector3(x, y, z);
                        cloudMgr.AddClouds(cloudList[i]);


                        //we're going to tint each cloud to give kind of a cool effect.
                        cloudList[i].CloudColor = Color.WhiteSmoke;

                        //but not all of them...
                        if (cloudList[i].myPosition.Y < 200f)
                        {
                            cloudList[i].CloudColor = Color.DarkGray;
                        }

                        if (cloudList[i].myPosition.Y < 0f)
                        {
                            cloudList[i].CloudColor = Color.Silver;
                        }
                    }
                    #endregion

                    break;
                // Four 2000-particle clouds in the same 1000×40×1000 box, each drawing a different
                // set of sprites, stacked 30 units apart at z = -250 and tinted differently.
                case SkyType.CloudField:
                    #region CloudField
                    {
                        cloudMgr.spriteType = CloudManager.SpriteType.MixedBBAndPS;

                        Vector3 boundary = new Vector3(500f, 20f, 500f);
                        Cloud[] clouds = new Cloud[4];

                        clouds[0] = new Cloud(this, 2000, new BoundingBox(-boundary, boundary), 0, 1, 2, 3, 4);
                        clouds[1] = new Cloud(this, 2000, new BoundingBox(-boundary, boundary), 3, 4, 5, 6, 7, 8);
                        clouds[2] = new Cloud(this, 2000, new BoundingBox(-boundary, boundary), 7, 8, 9, 10, 11);
                        clouds[3] = new Cloud(this, 2000, new BoundingBox(-boundary, boundary), 0, 1, 2, 3, 4, 12, 13, 14, 15);
                        for (int j = 0; j < clouds.Length; j++)
                        {
                            clouds[j].particleScale = 30f;
                            clouds[j].myPosition = new Vector3(0, j * clouds[j].particleScale, -250f);
                            cloudMgr.AddCloud(clouds[j]);
                        }

                        //tweak each cloud to look different.
                        clouds[0].boxColor = Color.Red;
                        clouds[0].CloudColor = Color.Gray;

                        clouds[1].boxColor = Color.Blue;
                        clouds[1].CloudColor = Color.DimGray;

                        clouds[2].boxColor = Color.Orange;
                        clouds[2].CloudColor = Color.DarkGray;

                        clouds[3].boxColor = Color.Goldenrod;
                        clouds[3].CloudColor = Color.Gainsboro;
                        break;
                    }
                    #endregion
                // 25 clouds at random points in a ±1000 cube with particle scale 150,
                // colour-banded by height: Ivory from 200 up, DarkGray from 0 to 200, Silver
                // between -500 and 0, DimGray below -500; y = 0 and y = -500 both stay DarkGray.
                // One large sky cloud using all 16 sprites is added last.
                case SkyType.Sora:
                    #region Sora
                    cloudMgr.spriteType = CloudManager.SpriteType.BillboardOnly;

                    Vector3 cloudBounds = new Vector3(1000f, 1000f, 1000f);
                    int[] sprites = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
                    Cloud skyCloud = new Cloud(this, 50, new BoundingBox(new Vector3(-4000, -4000, -4000), new Vector3(2000f, 2000f, 2000f)), sprites);
                    Vector3 boxDimensionsSora = new Vector3(50, 5, 25);
                    Cloud[] cloudListSora = new Cloud[25];
                    for (int i = 0; i < cloudListSora.Length; i++)
                    {
                        //randomly place the clouds.
                        float x = MathHelper.Lerp(-cloudBounds.X, cloudBounds.X, (float)rand.NextDouble());
                        float y = MathHelper.Lerp(-cloudBounds.Y, cloudBounds.Y, (float)rand.NextDouble());
                        float z = MathHelper.Lerp(-cloudBounds.Z, cloudBounds.Z, (float)rand.NextDouble());

                        cloudListSora[i] = new Cloud(this, 25, new BoundingBox(-boxDimensionsSora, boxDimensionsSora * 5f), 0, 1, 2, 3, 4, 5, 6, 7, 8, 9);
                        cloudListSora[i].particleScale = 150f;
                        cloudListSora[i].myPosition = new Vector3(x, y, z);
                        cloudMgr.AddClouds(cloudListSora[i]);


                        //we're going to tint each cloud to give kind of a cool effect.
                        cloudListSora[i].CloudColor = Color.Ivory;

                        //and now a darker color closer to the horizon.
                        if (cloudListSora[i].myPosition.Y < 200.0f)
                        {
                            cloudListSora[i].CloudColor = Color.DarkGray;
                        }

                        if (cloudListSora[i].myPosition.Y < 0.0f && cloudListSora[i].myPosition.Y > -500.0f)
                        {
                            cloudListSora[i].CloudColor = Color.Silver;
                        }
                        if (cloudListSora[i].myPosition.Y < -500.0f)
                        {
                            cloudListSora[i].CloudColor = Color.DimGray;
                        }
                    }

                    cloudMgr.AddCloud(skyCloud);

                    #endregion

                    break;
                // CloudFactor clouds at random x and z in ±1024 and y between 100 and 356, all
                // Silver with particle scale 80; a random value of 0.5 gives y = 228.
                case SkyType.ReMix08:
                    #region ReMix08

                    cloudMgr.spriteType = CloudManager.SpriteType.BillboardOnly;
                    Vector3 boxDimensionsRM = new Vector3(20, 10, 20);
                    Cloud[] cloudListRM = new Cloud[CloudFactor];
                    float cloudboundsRM = 1024f;
                    for (int i = 0; i < cloudListRM.Length; i++)
                    {
                        //randomly place the clouds.
                        float x = MathHelper.Lerp(-cloudboundsRM, cloudboundsRM, (float)rand.NextDouble());
                        float y;
                        y = MathHelper.Lerp(0, cloudboundsRM / 4, (float)rand.NextDouble());
                        y += 100;
                        float z = MathHelper.Lerp(-cloudboundsRM, cloudboundsRM, (float)rand.NextDouble());

                        cloudListRM[i] = new Cloud(this, 25, new BoundingBox(-boxDimensionsRM, boxDimensionsRM * 5f), 0, 1, 2, 3, 4, 5, 6, 7, 8, 9);
                        cloudListRM[i].particleScale = 80f;
                        cloudListRM[i].myPosition = new Vector3(x, y, z);
                        cloudMgr.AddClouds(cloudListRM[i]);


                        //we're going to tint each cloud to give kind of a cool effect.
                        cloudListRM[i].CloudColor = Color.Silver;
                    }
                    #endregion

                    break;
            }
            // Space never gets the manager, and with clou off it stays out of Components.
            if (zone != "Space")
            {
                try
                {
                    cloudMgr.Visible = clou;
                    cloudMgr.Enabled = clou;
                    Debug.WriteLine("SPACE NOT DETECTED!!11");
                    if (clou)
                        Components.Add(cloudMgr);
                }
                catch (Exception ex)
                {
                    Program.log.Log("Warning: CloudMgr already added (" + ex.Message + ")");
                }
            }
        }

        /// <summary>
        /// Runs one in-game update: effects and timers, finish detection, swapping which body is
        /// live, placing the visible ball and the camera, reading input, the morph, movement
        /// forces, fall penalties, a capped physics step, camera collision and the one-time saving
        /// of results. The camera is placed before UpdateInput changes yaw and pitch, so it lags
        /// input by one update.
        /// </summary>
        private void UpdateGame(GameTime gameTime)
        {
            if (clou)
            {
                if (skyType == SkyType.ReMix08 || skyType == SkyType.Sora)
                    cloudMgr.Rotate(Vector3.Up, 0.0001f);
                // The cloud manager gets the local clock hour as its time of day.
                cloudMgr.tod = DateTime.Now.Hour;
            }
            if (zone == "Ice") gzBreathTimeout++;
            // Ice breath is emitted behind the figure along chrYaw at about 10 units per second, 3
            // units below the player position.
            if (gzBreathTimeout > 200)
                gzBreath.AddParticle(plPos + Vector3.Down * 3f + Vector3.Transform(Vector3.Backward * 12f, Matrix.CreateRotationY(chrYaw)),
                    Vector3.Transform(Vector3.Backward * 10f, Matrix.CreateRotationY(chrYaw)));
            if (gzBreathTimeout > 250) gzBreathTimeout = 0;
            if (isBall) gzBreathTimeout = 0;
            if (penShowTime <= 2000) penShowTime += gameTime.ElapsedGameTime.Milliseconds;
            // Finish detection and the run timer work only while running; the flag follows the
            // distance each update, so leaving the 40-unit radius clears it again.
            if (!GamePaused && !GameStarted)
            {
                if (!isFinished)
                    elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                if (isFinished) finishTimeout++;
                if (Vector3.Distance(finish, plPos) < 40f)
                {
                    isFinished = true;
                }
                else
                {
                    isFinished = false;
                }
            }
            if (!isBall && accNum > 0) SetupAccMatrix(accNum, plPos, chrYaw);
            // Only one body is live: walking drags the disabled sphere to the character, and ball
            // form parks the disabled character 7 units above the sphere.
            if (!isBall)
            {
                chrSphere.Enabled = false;
                chrSphere.Body.Position = chr.Body.Position;
                chrSphere.Body.DisableBody();
                chr.Body.EnableBody();
                chr.Enabled = true;
            }
            else
            {
                chr.Body.DisableBody();
                chrSphere.Body.EnableBody();
                chrSphere.Enabled = true;
                chr.Body.Position = chrSphere.Body.Position + Vector3.Up * 7f;
                chr.Enabled = false;

                // The ouch cue plays when the sphere's velocity changes by more than 100 in one
                // step.
                if (Vector3.Distance(chrSphere.Body.OldVelocity, chrSphere.Body.Velocity) > 100f)
                    PlaySound("ouch");
            }
            if (!isBall)
            {
                // In walking form the ball model sits 2 units above the character at 0.8 scale,
                // turned by chrYaw; in ball form it takes the sphere's full world matrix so it
                // visibly rolls.
                chr_ball.WorldMatrix = Matrix.CreateScale(0.8f) * Matrix.CreateRotationY(chrYaw) * Matrix.CreateTranslation(chr.Body.Position + Vector3.Up * 2f);
            }
            else
                chr_ball.WorldMatrix = chrSphere.GetWorldMatrix();
            finishRot += 0.02f;
            if (finishRot > MathHelper.TwoPi) finishRot = 0;
            // Subtracting 5000 keeps the leftover so the cue repeats every five idle seconds.
            if (waitTime >= 5000)
            {
                PlaySound("waiting");
                waitTime -= 5000;
            }
            if (!isBall)
            {
                // The camera sits camDist along Forward, tilted by camH and turned by cameraYaw
                // around the character, and looks at it.
                camPos = chr.Body.Position + Vector3.Transform(Vector3.Forward * camDist, Matrix.CreateRotationX(camH) * Matrix.CreateRotationY(cameraYaw));
                view = Matrix.CreateLookAt(camPos, chr.Body.Position, Vector3.Up);
                view_static = Matrix.CreateLookAt(camPos - chr.Body.Position, Vector3.Zero, Vector3.Up);
            }
            else
            {
                // In ball form the camera backs off with speed: plSpeed -460 adds (340)/5 = 68
                // units to camDist.
                camPos = chrSphere.Body.Position + Vector3.Transform(Vector3.Forward * (camDist - (plSpeed + 120f) / 5), Matrix.CreateRotationX(camH) * Matrix.CreateRotationY(cameraYaw));
                view = Matrix.CreateLookAt(camPos, chrSphere.Body.Position + Vector3.Up * 2f, Vector3.Up);
                view_static = Matrix.CreateLookAt(camPos - chrSphere.Body.Position, Vector3.Zero, Vector3.Up);
            }
            Vector3 mv = Vector3.Zero;
            if (IsActive && !isFinished)
                mv = UpdateInput(gameTime);
            // After finishing, Escape goes to the level list, clears the run counters and redraws
            // the face at once, because it is about to switch back to the walking eyes.
            if (IsActive && isFinished && InputManager.IsKeyTriggered(Keys.Escape))
            {
                gameListener.StateOfGame = GameState.Levels;
                isFinished = false;
                isBall = false;
                RequestFace = true;
                UpdateFace();
                elapsedTime = 0;
                finishTimeout = 0;
                cherryCnt = 0;
                bananaCnt = 0;
                orangeCnt = 0;
            }
            // Walking speed scale; its sign is applied to the normalised move vector below.
            float CamSpeed = -205f;
            Matrix cameraM = Matrix.CreateRotationY(cameraYaw);
            Vector3 mvNoUn = mv;
            // During a morph the movement is not turned by the camera; each update moves tranProg
            // by tranSpd, and reaching 0 or 1 sets the form, ends the morph and flips tranSpd for
            // the next one.
            if (!Transforming)
                mv = Vector3.Transform(mv, cameraM);
            else
            {
                tranProg -= tranSpd;
                if (tranProg <= 0f)
                {
                    isBall = false;
                    Transforming = false;
                    tranSpd = -TranSpeed;
                }
                if (tranProg >= 1f)
                {
                    isBall = true;
                    Transforming = false;
                    tranSpd = TranSpeed;
                }
            }
            if (mv != Vector3.Zero)
                chrYaw = cameraYaw;
            // Diagonal input moves no faster than straight input: W and D give (1, 0, -1), which
            // becomes (0.707, 0, -0.707); a zero vector stays zero.
            JigLibX.Math.JiggleMath.NormalizeSafe(ref mv);
            if (!isBall) mv *= CamSpeed;
            if (isBall) mv *= plSpeed;
            // Movement is zeroed while waiting or paused, but UpdateFoots still runs so the limbs
            // keep their standing pose.
            if (GamePaused || GameStarted)
            {
                mv = Vector3.Zero;
            }
            UpdateFoots(mv, mvNoUn);
            if (!GamePaused && !GameStarted)
            {
                if (!isBall)
                {
                    // The walking body is driven by desired velocity; the ball gets a force of
                    // twice its speed-scaled vector, 240 at the resting plSpeed of -120.
                    chr.CharacterBody.DesiredVelocity = mv;
                    Vector3 vel = chr.CharacterBody.Velocity;
                    vel.Y -= Math.Abs(vel.Y * 0.1f);
                }
                else
                {
                    Vector3 bVel = chrSphere.Body.Velocity;
                    bVel += mv * 0.05f;
                    chrSphere.BodyController.Force = mv * 2f;
                }
                // Falling below -250, or below -1650 on level 2 and in Ice, respawns both bodies
                // at the spawn point, adds 30 seconds and shows the penalty image.
                if (lvlNum != 2 && zone != "Ice")
                {
                    if (plPos.Y < -250f)
                    {
                        PlaySound("fail");
                        chr.Body.Position = spawnPoint;
                        chrSphere.Body.Position = spawnPoint;
                        chrSphere.Body.Velocity = Vector3.Zero;
                        elapsedTime += 30000;
                        penShowTime = 0;
                    }
                }
                else
                {
                    if (plPos.Y < -1650f)
                    {
                        PlaySound("fail");
                        chr.Body.Position = spawnPoint;
                        chrSphere.Body.Position = spawnPoint;
                        chrSphere.Body.Velocity = Vector3.Zero;
                        elapsedTime += 30000;
                        penShowTime = 0;
                    }
                }
                // The window title shows the current accessory number every update.
                Window.Title = accNum.ToString();
                // Lava level 4 uses a much higher fall line of -27.
                if (zone == "Lava" && lvlNum == 4 && plPos.Y < -27f)
                {
                    PlaySound("fail");
                    chr.Body.Position = spawnPoint;
                    chrSphere.Body.Position = spawnPoint;
                    chrSphere.Body.Velocity = Vector3.Zero;
                    elapsedTime += 30000;
                    penShowTime = 0;
                }
                // Ticks are 100 ns, so 1e7 of them make a second; the physics step is capped at
                // 1/60 s, so a 50 ms frame integrates only 16.7 ms, and physics stops entirely
                // once finished.
                float elapsed = gameTime.ElapsedGameTime.Ticks / 1e7f;
                if (isBall)
                    chrSphere.BodyController.UpdateController(elapsed);
                if (!isFinished)
                {
                    if (elapsed < 1f / 60f)
                        physicSystem.Integrate(elapsed);
                    else
                        physicSystem.Integrate(1f / 60f);
                }
            }
            // RaycastCam picks the target distance; the camera eases out by 5% and in by 10% per
            // update, so from 200 toward 120 it moves to 192.
            RaycastCam();
            if (camResDist > camDist)
                camDist = MathHelper.Lerp(camDist, camResDist, 0.05f);
            if (camResDist < camDist)
                camDist = MathHelper.Lerp(camDist, camResDist, 0.1f);
            UpdateBloom();
            if (UseFinishParticles)
                UpdateFireRing();
            plPos = chr.Body.Position;
            foreach (Bonus b in cherrys)
                b.Update(gameTime);
            foreach (Bonus b in bananas)
                b.Update(gameTime);
            foreach (Bonus b in oranges)
                b.Update(gameTime);
            // Runs once when finishTimeout reaches 200: score grows by the bonus count and money
            // by cherries + 2×bananas + 3×oranges, so 5, 2 and 1 give 8 and 12. The time is stored
            // when it beats the saved time or none is saved, and the best time is submitted before
            // the save is written to the file named by cfg[0].
            if (finishTimeout >= 200 && !Submitted)
            {
                Savegame.IncreaseScore(PlayerSave, zone, orangeCnt + bananaCnt + cherryCnt);
                Savegame.IncreaseMoney(PlayerSave, (cherryCnt + (bananaCnt * 2) + (orangeCnt * 3)));
                float avg = 0;
                if (Savegame.GetTime(PlayerSave, zone, lvlNum) > (elapsedTime / 1000f) || Savegame.GetTime(PlayerSave, zone, lvlNum) == 0f)
                {
                    Debug.WriteLine("NEW RECORD! OLD : " + Savegame.GetTime(PlayerSave, zone, lvlNum).ToString() + ", NEW : " + ((elapsedTime / 1000f)).ToString());
                    Savegame.AddTime(PlayerSave, zone, lvlNum, elapsedTime / 1000f);
                    avg = elapsedTime / 1000f;
                }
                else
                {
                    Debug.WriteLine("No record :( OLD : " + Savegame.GetTime(PlayerSave, zone, lvlNum).ToString() + ", NEW : " + ((elapsedTime / 1000f)).ToString());
                    avg = Savegame.GetTime(PlayerSave, zone, lvlNum);
                }
                Savegame.SubmitData(PlayerSave, zone, lvlNum, Savegame.GetScore(PlayerSave, zone), PlayerSave.money, avg);
                Submitted = true;
                Savegame.Save(PlayerSave, cfg[0]);
            }
            if (bEmitReq)
            {
                EmitBonusParticles();
                bEmitReq = false;
            }
        }

        /// <summary>
        /// Draws one in-game frame: sky, level, shadow, character, crates, finish marker and
        /// bonuses with the shared view, then the game components through base.Draw, then the HUD
        /// numbers and messages. Outside this method Draw never calls base.Draw, so component
        /// drawing happens only during play.
        /// </summary>
        private void DrawGame(GameTime gameTime)
        {
            GraphicsDevice.RenderState.CullMode = CullMode.None;
            // The skybox is drawn with culling off around a point 700 units below the player, then
            // the depth buffer is cleared so the sky never hides the scene.
            DrawModelNoLight(skybox, Matrix.CreateTranslation(chr.Body.Position + Vector3.Down * 700f));
            GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1f, 0);
            SetRenderStates();
            // Every zone but Virtual is drawn with its light map; Virtual uses plain drawing.
            if (zone != "Virtual")
                level.DrawLightMap(view, projection);
            else
                level.DrawBasic(view, projection, false);

            if (HasShadow)
                DrawModelNoLight(shadowMdl, Matrix.CreateScale(shadowSize) * shadowOrient * Matrix.CreateTranslation(shadowPos + Vector3.Up * 0.7f));
            chr_ball.Draw(view, projection);
            foreach (BoxActor box in crates)
                DrawModel(crateModel, box.GetWorldMatrix());
            if (!UseFinishParticles)
                DrawModelNoLight(finishRing, Matrix.CreateRotationX(MathHelper.ToRadians(0f)) * Matrix.CreateTranslation(finish + Vector3.Down * 1.5f));
            foreach (Bonus b in cherrys)
                b.DrawBonus();
            foreach (Bonus b in bananas)
                b.DrawBonus();
            foreach (Bonus b in oranges)
                b.DrawBonus();
            // Hands and boots show while walking or morphing, where UpdateFoots shrinks them; the
            // accessory shows only while walking.
            if (!isBall || Transforming)
            {
                chr_hands.Draw(view, projection);
                chr_boot.WorldMatrix = boot1m;
                chr_boot.Draw(view, projection);
                chr_boot.WorldMatrix = boot2m;
                chr_boot.Draw(view, projection);
                if (accNum > 0 && !isBall)
                    accModels[accNum - 1].Draw(view, projection);
            }
            // Particle systems get the current camera before base.Draw renders them.
            if (UseFinishParticles)
                finishFire.SetCamera(view, projection);
            bnPart.SetCamera(view, projection);
            firePt.SetCamera(view, projection);
            gzBreath.SetCamera(view, projection);
            base.Draw(gameTime);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            {
                int bcnt = bananaCnt + cherryCnt + orangeCnt;
                DrawNumber(spriteBatch, bcnt, new Vector2(90, 10), 0.7f, Color.White);
                // The run time is shown in seconds rounded to one decimal, such as 12.3.
                DrawNumber(spriteBatch, Math.Round(elapsedTime / 1000.0, 1), new Vector2(scrW - 250, scrH - 82), 0.7f, Color.White);
                if (penShowTime < 2000) spriteBatch.Draw(penalty, new Vector2(scrW - 256, scrH - 256), Color.White);
                if (isFinished) spriteBatch.Draw(finishTex, new Vector2((scrW - finishTex.Width) / 2, (scrH - finishTex.Height) / 2), Color.White);
                if (GameStarted) snapItc.DrawString(spriteBatch, "Press ENTER to start", new Vector2(20, 90), Color.White);
                if (GamePaused) snapItc.DrawString(spriteBatch, "Game paused", new Vector2(20, 90), Color.Red);
                spriteBatch.End();

                if (isFinished)
                {
                    cursor.Visible = true;
                    cursor.Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// Loads the level and skybox for the current zone and level number, turns weather on only
        /// for Ice (polar snow) and Rain (tropical rain), applies the bloom preset, then runs
        /// InitClouds and InitPhysics; InitPhysics must come after the level load because it reads
        /// the level's bones and mesh.
        /// </summary>
        private void ReloadGame()
        {
            level = new BasicModel();
            level.LoadModel(Content, "Levels/" + zone + "/0" + lvlNum.ToString() + "/" + zone + lvlNum.ToString());
            level.MeasureModel();
            skybox = Content.Load<Model>("Skyboxes/" + zone + "/" + zone);
            if (zone == "Ice" || zone == "Rain")
            {
                Weather.Active = true;
                switch (zone)
                {
                    case "Ice":
                        Weather.BuildWeather(Climate.Polar);
                        break;
                    case "Rain":
                        Weather.BuildWeather(Climate.Tropical);
                        break;
                }
                Weather.Snowing = zone == "Ice";
            }
            else
            {
                Weather.Active = false;
            }
            switch (zone)
            {
                case "Tropical":
                    bloomSettingsIndex = 1;
                    break;
                case "Ice":
                    bloomSettingsIndex = 2;
                    break;
            }
            bloom.Settings = BloomSettings.PresetSettings[bloomSettingsIndex];
            InitClouds();
            InitPhysics();
        }

        /// <summary>
        /// Casts two rays against the level mesh: one from 20 units ahead of the player toward the
        /// camera side along cameraYaw, to keep the camera clear of walls, and one 500 units
        /// straight down from 10 below the player, to place and size the shadow.
        /// </summary>
        private void RaycastCam()
        {
            Vector3 rayOrigin = plPos + Vector3.Forward * 20f;
            Vector3 rayOrigin2 = plPos + Vector3.Down * 10f;
            float s;
            Vector3 ipoint, n;
            bool hasCollided = false;
            Segment seg = new Segment(rayOrigin, Vector3.Transform(Vector3.Forward * 200f + Vector3.Up * camH, Matrix.CreateRotationY(cameraYaw)));
            hasCollided = triMesh.Skin.SegmentIntersect(out s, out ipoint, out n, seg);
            float s2;
            Vector3 ipoint2, n2;
            Segment segShadow = new Segment(rayOrigin2, Vector3.Down * 500f);
            HasShadow = triMesh.Skin.SegmentIntersect(out s2, out ipoint2, out n2, segShadow);
            if (hasCollided)
            {
                // Only hits between 80 and 200 units shorten the camera, to 40 units short of the
                // hit; hits outside that band keep the previous target, and no hit resets it to
                // 200.
                if ((Vector3.Distance(plPos, ipoint) < 200f) && (Vector3.Distance(plPos, ipoint) > 80f))
                {
                    camResDist = Vector3.Distance(plPos, ipoint) - 40f;
                }
            }
            else
            {
                camResDist = 200f;
            }
            if (HasShadow)
            {
                shadowPos = ipoint2;
                shadowNormal = n2;
            }
            shadowOrient = Matrix.Identity;
            // Shadow scale is 35 divided by the height gap, capped at 1.3: a 70-unit gap gives
            // 0.5, and a 20-unit gap gives 1.75, which is capped to 1.3.
            shadowSize = 5f / (Math.Abs(plPos.Y - shadowPos.Y) / 7f);
            if (shadowSize > 1.3f)
                shadowSize = 1.3f;
            // The shadow basis has its up along the ground normal, with right and forward rebuilt
            // by cross products and normalised so the disc lies flat on slopes.
            shadowOrient.Up = n2;
            shadowOrient.Right = Vector3.Cross(shadowOrient.Forward, shadowOrient.Up);
            shadowOrient.Right = Vector3.Normalize(shadowOrient.Right);
            shadowOrient.Forward = Vector3.Cross(shadowOrient.Up, shadowOrient.Right);
            shadowOrient.Forward = Vector3.Normalize(shadowOrient.Forward);
        }

        /// <summary>
        /// Reads cfg.dat line by line into cfg; if the file cannot be read, the defaults Player,
        /// 800 and 600 are used. Entry 0 is the player name and savegame file name, entries 1 and 2
        /// the screen size, so callers expect at least three entries.
        /// </summary>
        private void LoadConfig()
        {
            cfg.Clear();
            string temp;
            try
            {
                StreamReader sr = new StreamReader("cfg.dat");
                while ((temp = sr.ReadLine()) != null)
                {
                    cfg.Add(temp);
                }
                sr.Close();
            }
            catch (Exception)
            {
                cfg.Add("Player");
                cfg.Add("800");
                cfg.Add("600");
            }
        }

        /// <summary>
        /// Loads the player's save from a local file, or downloads one and writes it locally first;
        /// it then reads the file again and keeps the earlier object if that load returns null.
        /// </summary>
        public static void LoadSavegame(string player)
        {
            if (File.Exists(player))
            {
                PlayerSave = Savegame.Load(player);
            }
            else
            {
                BinarySavedata newSave = Savegame.DownloadSavegame(player);
                Savegame.Save(newSave, player);
                PlayerSave = newSave;
            }
            PlayerSave = Savegame.Load(player) ?? PlayerSave;
        }

        /// <summary>
        /// Rewrites cfg.dat with exactly the first three entries; any further lines are dropped.
        /// </summary>
        public static void SaveConfig()
        {
            File.Delete("cfg.dat");
            TextWriter tw = new StreamWriter("cfg.dat");
            tw.WriteLine(cfg[0]);
            tw.WriteLine(cfg[1]);
            tw.WriteLine(cfg[2]);
            tw.Close();
        }

        /// <summary>
        /// Builds a rotation whose forward row is vDirection, with right = up × direction and up =
        /// direction × right, then converts it with the trace formula. Direction (0, 0, 1) gives
        /// right (1, 0, 0) and up (0, 1, 0), an identity matrix, W = sqrt(4)/2 = 1 and the identity
        /// quaternion. The direction should be unit length and not parallel to up, and the formula
        /// needs 1 + trace above 0.
        /// </summary>
        public Quaternion GenerateRotationFromDirectionVector(Vector3 vDirection)
        {
            Vector3 vInitialUp = new Vector3(0, 1, 0);
            Vector3 vRight = Vector3.Cross(vInitialUp, vDirection);
            vInitialUp = Vector3.Cross(vDirection, vRight);
            Matrix mRotationMat = new Matrix(
                vRight.X, vRight.Y, vRight.Z, 0,
                vInitialUp.X, vInitialUp.Y, vInitialUp.Z, 0,
                vDirection.X, vDirection.Y, vDirection.Z, 0,
                0, 0, 0, 1
                );
            Quaternion qQuat = new Quaternion();
            qQuat.W = (float)Math.Sqrt(1.0f + mRotationMat.M11 + mRotationMat.M22 + mRotationMat.M33) / 2;
            double w4 = qQuat.W * 4;
            qQuat.X = (float)((mRotationMat.M32 - mRotationMat.M23) / w4);
            qQuat.Y = (float)((mRotationMat.M13 - mRotationMat.M31) / w4);
            qQuat.Z = (float)((mRotationMat.M21 - mRotationMat.M12) / w4);
            return qQuat;
        }

        /// <summary>
        /// Tests connectivity by opening a TCP connection to a fixed public web host on port 80;
        /// any failure is logged and returns false. It blocks the constructor until the connection
        /// succeeds or fails.
        /// </summary>
        private bool ConnectionExists()
        {
            try
            {
                using (TcpClient client = new TcpClient("www.google.com", 80))
                {
                    client.Close();
                    return true;
                }
            }
            catch(Exception e)
            {
                Program.log.Log("Error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts an asynchronous login check: the name is escaped into the query, the password is
        /// sent as its MD5 hex digest, and the reply is written to gz_verify in the temp folder for
        /// client_DownloadFileCompleted to read. If the request cannot be started, the flags are
        /// reset so the login menu can try again.
        /// </summary>
        public static void CheckAccount(string username, string password)
        {
            try
            {
                WebClient wc = new WebClient();
                wc.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                wc.DownloadFileAsync(new Uri("http://login.example/login_check.php?name=" + Uri.EscapeDataString(username ?? "") + "&verify=" + HashString(password)), Path.GetTempPath() + @"\gz_verify");
            }
            catch (Exception e)
            {
                Program.log.Log("Error: " + e.Message);
                LogChecked = false;
                CheckLogin = false;
                LoginMenu.requestSent = false;
            }
        }

        /// <summary>
        /// Reads the first line of the downloaded reply; a line starting with SUCCESS sets
        /// CheckLogin, and anything else, including a download error, shows an error box. Either
        /// way the cursor stops waiting, requestSent is cleared and LogChecked is set.
        /// </summary>
        private static void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            string line = null;
            if (e.Error == null)
            {
                TextReader tr = new StreamReader(Path.GetTempPath() + @"\gz_verify");
                line = tr.ReadLine();
                tr.Close();
            }
            else Program.log.Log("Error: " + e.Error.Message);
            if (line != null && line.StartsWith("SUCCESS"))
            {
                Debug.WriteLine("SUCCESS!!!!11");
                CheckLogin = true;
            }
            else
            {
                Debug.WriteLine("D'OH!!!11");
                scrMgr.MsgBox.Show("Error!", "Invalid data!", 1);
                CheckLogin = false;
            }
            cursor.Waiting = false;
            LoginMenu.requestSent = false;
            LogChecked = true;
        }

        /// <summary>
        /// Returns the MD5 digest of the ASCII bytes of the value as 32 lowercase hex characters;
        /// ASCII encoding turns non-ASCII characters into '?' before hashing.
        /// </summary>
        public static string HashString(string Value)
        {
            var x = new MD5CryptoServiceProvider();
            var data = Encoding.ASCII.GetBytes(Value);
            data = x.ComputeHash(data);
            string ret = "";
            for (int i = 0; i < data.Length; i++)
                ret += data[i].ToString("x2").ToLower();
            return ret;
        }

        /// <summary>
        /// Places accessory accNum (1-based) on the walking figure: each case scales, tilts and
        /// turns by chrYaw plus a fixed quarter or half turn, then moves to an offset from plPos
        /// that is itself turned with the yaw so it stays on the head. Numbers outside
        /// 1..accModels.Count are skipped. Case 1, for example, sits 9 units up and 2 units back
        /// along yaw + pi.
        /// </summary>
        public static void SetupAccMatrix(int accNum, Vector3 plPos, float chrYaw)
        {
            if (accNum > 0 && accNum <= accModels.Count)
            {
                switch (accNum)
                {
                    case 1:
                        accModels[0].WorldMatrix = Matrix.CreateScale(0.7f) * Matrix.CreateRotationX(0.3f) * Matrix.CreateRotationY(chrYaw + MathHelper.Pi) * Matrix.CreateTranslation(plPos + Vector3.Up * 9f + Vector3.Transform(Vector3.Backward * 2f, Matrix.CreateRotationY(chrYaw + MathHelper.Pi)));
                        break;
                    case 2:
                        accModels[1].WorldMatrix = Matrix.CreateScale(0.5f) * Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2) * Matrix.CreateTranslation(plPos + Vector3.Up * 11f + Vector3.Transform(Vector3.Backward + Vector3.Right * 3f, Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2)));
                        break;
                    case 3:
                        accModels[2].WorldMatrix = Matrix.CreateScale(0.5f) * Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2) * Matrix.CreateTranslation(plPos + Vector3.Up * 11f + Vector3.Transform(Vector3.Backward + Vector3.Right * 3f, Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2)));
                        break;
                    case 4:
                        accModels[3].WorldMatrix = Matrix.CreateScale(0.5f) * Matrix.CreateRotationY(chrYaw - MathHelper.PiOver2) * Matrix.CreateTranslation(plPos + Vector3.Up * 5f + Vector3.Transform(Vector3.Backward * 0f + Vector3.Right * 0.7f, Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2)));
                        break;
                    case 5:
                        accModels[4].WorldMatrix = Matrix.CreateScale(0.55f) * Matrix.CreateRotationZ(0.3f) * Matrix.CreateRotationY(chrYaw - MathHelper.PiOver2) * Matrix.CreateTranslation(plPos + Vector3.Up * 5f + Vector3.Transform(Vector3.Backward * 0f + Vector3.Right * 0.7f, Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2)));
                        break;
                    case 6:
                        accModels[5].WorldMatrix = Matrix.CreateScale(0.5f) * Matrix.CreateRotationY(chrYaw - MathHelper.PiOver2) * Matrix.CreateTranslation(plPos + Vector3.Up * 18f + Vector3.Transform(Vector3.Right * -0.4f, Matrix.CreateRotationY(chrYaw - MathHelper.PiOver2)));
                        break;
                    case 7:
                        accModels[6].WorldMatrix = Matrix.CreateScale(0.5f) * Matrix.CreateRotationX(1.7f) * Matrix.CreateRotationZ(-0.5f) * Matrix.CreateRotationY(chrYaw + MathHelper.Pi) * Matrix.CreateTranslation(plPos + Vector3.Up * 14.8f + Vector3.Transform(Vector3.Backward * -6.6f + Vector3.Right * -0.5f, Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2)));
                        break;
                    case 8:
                        accModels[7].WorldMatrix = Matrix.CreateScale(0.5f) * Matrix.CreateRotationX(1.7f) * Matrix.CreateRotationZ(-0.5f) * Matrix.CreateRotationY(chrYaw + MathHelper.Pi) * Matrix.CreateTranslation(plPos + Vector3.Up * 14.8f + Vector3.Transform(Vector3.Backward * -6.6f + Vector3.Right * -0.5f, Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2)));
                        break;
                    case 9:
                        accModels[8].WorldMatrix = Matrix.CreateScale(0.35f) * Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2) * Matrix.CreateTranslation(plPos + Vector3.Up * 11f + Vector3.Transform(Vector3.Right * 0f, Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2)));
                        break;
                    case 10:
                        accModels[9].WorldMatrix = Matrix.CreateScale(0.7f) * Matrix.CreateRotationX(0.3f) * Matrix.CreateRotationY(chrYaw + MathHelper.Pi) * Matrix.CreateTranslation(plPos + Vector3.Up * 9.5f + Vector3.Transform(Vector3.Backward * 2.4f, Matrix.CreateRotationY(chrYaw + MathHelper.Pi)));
                        break;
                    case 11:
                        accModels[10].WorldMatrix = Matrix.CreateScale(1.2f) * Matrix.CreateRotationX(-0.3f) * Matrix.CreateRotationY(chrYaw) * Matrix.CreateTranslation(plPos + Vector3.Up * 8.5f + Vector3.Transform(Vector3.Backward * 1.4f, Matrix.CreateRotationY(chrYaw + MathHelper.Pi)));
                        break;
                    case 12:
                        accModels[11].WorldMatrix = Matrix.CreateScale(1f) * Matrix.CreateRotationX(0.3f) * Matrix.CreateRotationY(chrYaw + MathHelper.Pi) * Matrix.CreateTranslation(plPos + Vector3.Up * 9f + Vector3.Transform(Vector3.Backward * 2f, Matrix.CreateRotationY(chrYaw + MathHelper.Pi)));
                        break;
                    case 13:
                        accModels[12].WorldMatrix = Matrix.CreateScale(1f) * Matrix.CreateRotationY(chrYaw - MathHelper.PiOver2) * Matrix.CreateTranslation(plPos + Vector3.Up * -1f + Vector3.Transform(Vector3.Backward * 2f, Matrix.CreateRotationY(chrYaw + MathHelper.Pi)));
                        break;
                    case 14:
                        accModels[13].WorldMatrix = Matrix.CreateScale(1f) * Matrix.CreateRotationZ(-0.3f) * Matrix.CreateRotationY(chrYaw + MathHelper.PiOver2) * Matrix.CreateTranslation(plPos + Vector3.Up * 4f + Vector3.Transform(Vector3.Backward * 1.3f, Matrix.CreateRotationY(chrYaw + MathHelper.Pi)));
                        break;
                    case 15:
                        accModels[14].WorldMatrix = Matrix.CreateScale(0.6f) * Matrix.CreateRotationY(chrYaw - MathHelper.PiOver2) * Matrix.CreateTranslation(plPos + Vector3.Up * 22f + Vector3.Transform(Vector3.Right * 11.7f + Vector3.Backward * 3.8f, Matrix.CreateRotationY(chrYaw + MathHelper.Pi)));
                        break;
                    default:
                        // Numbers above 15 get a generic placement 9 units up and 1.3 back;
                        // LoadContent loads 15 accessories, so this is reached only if more are
                        // added.
                        accModels[accNum - 1].WorldMatrix = Matrix.CreateScale(0.7f) * Matrix.CreateRotationX(0.3f) * Matrix.CreateRotationY(chrYaw + MathHelper.Pi) * Matrix.CreateTranslation(plPos + Vector3.Up * 9f + Vector3.Transform(Vector3.Backward * 1.3f, Matrix.CreateRotationY(chrYaw + MathHelper.Pi)));
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the render state the 3D scene needs after the skybox: back-face culling, depth
        /// testing, standard source-alpha blending, an alpha test that drops fully transparent
        /// pixels, and wrapped linear sampling on stage 0 with MaxMipLevel 0.
        /// </summary>
        private void SetRenderStates()
        {
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;

            GraphicsDevice.RenderState.AlphaTestEnable = true;
            GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
            GraphicsDevice.RenderState.ReferenceAlpha = 0;

            GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Linear;
            GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Linear;
            GraphicsDevice.SamplerStates[0].MipFilter = TextureFilter.Linear;
            GraphicsDevice.SamplerStates[0].MipMapLevelOfDetailBias = 0;
            GraphicsDevice.SamplerStates[0].MaxMipLevel = 0;
        }

        /// <summary>
        /// Poses hands and boots for the walking figure. During a morph both are scaled by 1 -
        /// tranProg, so at tranProg 0.6 they are 0.4 of full size.
        /// </summary>
        private void UpdateFoots(Vector3 moveVector, Vector3 unMv)
        {
            float aFoots = 1f - tranProg;
            if (aFoots < 0f) aFoots = 0f;
            if (chr.CharacterBody.CollisionSkin.Collisions.Count <= 0) handRot -= 11.8f; else handRot += 12.5f;
            if (handRot > 90f) handRot = 90f;
            if (handRot < -90f) handRot = -90f;
            // Maps the hand angle to a height: -90 degrees gives -7 and 90 degrees gives 6, so
            // hands rise while grounded and drop in the air.
            float handy = ((handRot + 90f) * (13f / 180f)) - 7f;
            Vector3 handsPos = new Vector3(chr.Body.Position.X, chr.Body.Position.Z, -chr.Body.Position.Y);
            Vector3 chrRotationCenter = Vector3.Transform(Vector3.Left * -13.5f + Vector3.Down * handy, Matrix.CreateRotationY(chrYaw));
            chr_hands.WorldMatrix = Matrix.Identity;
            if (Transforming)
                chr_hands.WorldMatrix *= Matrix.CreateScale(aFoots);
            chr_hands.WorldMatrix *= Matrix.CreateRotationZ(MathHelper.ToRadians(-90f)) * Matrix.CreateRotationX(MathHelper.ToRadians(handRot)) * Matrix.CreateRotationY(chrYaw) * Matrix.CreateTranslation(chr.Body.Position + chrRotationCenter);

            // The step phase advances only while moving with ground contact, so boots snap back to
            // rest when the figure stops or jumps.
            if (chr.CharacterBody.CollisionSkin.Collisions.Count > 0 && moveVector != Vector3.Zero)
                btRot += 0.2f;
            else btRot = 0f;
            if (moveVector != Vector3.Zero && chr.Body.CollisionSkin.Collisions.Count > 0)
            {
                // Step offsets follow the sign of each axis of the unrotated input, and the two
                // boots use sin(btRot) and sin(btRot + 1.57), a quarter cycle apart, so they
                // alternate.
                Vector3 v = new Vector3(0f, 0.5f, 0f);
                Vector3 w = unMv;
                w = Vector3.Normalize(w);
                if (w.Z < -0.1f)
                    v.Z = 3f;
                if (w.Z > 0.1f)
                    v.Z = -3f;
                if (w.X < -0.1f)
                    v.X = 1f;
                if (w.X > 0.1f)
                    v.X = -1f;
                boot1m = Matrix.Identity;
                boot2m = Matrix.Identity;
                if (Transforming)
                {
                    boot1m *= Matrix.CreateScale(aFoots);
                    boot2m *= Matrix.CreateScale(aFoots);
                }
                // Moving boots sit 18 units below the body and swing 0.2 radians with the step;
                // resting boots below use 14 units and no swing.
                boot1m *= Matrix.CreateRotationX(MathHelper.ToRadians(90f)) * Matrix.CreateRotationZ((float)(Math.Sin(btRot) * -0.2f)) * Matrix.CreateRotationY(chrYaw + MathHelper.ToRadians(90f)) * Matrix.CreateTranslation(Vector3.Down * 18f + chr.Body.Position + Vector3.Transform(Vector3.Left * 7.5f + Vector3.Forward * -4f + v * (float)Math.Sin(btRot) * 2f + Vector3.Up * 4f, Matrix.CreateRotationY(chrYaw)));
                boot2m *= Matrix.CreateRotationX(MathHelper.ToRadians(90f)) * Matrix.CreateRotationZ((float)(Math.Sin(btRot) * -0.2f)) * Matrix.CreateRotationY(chrYaw + MathHelper.ToRadians(90f)) * Matrix.CreateTranslation(Vector3.Down * 18f + chr.Body.Position + Vector3.Transform(Vector3.Right * 5 + Vector3.Forward * -4f + v * (float)Math.Sin(btRot + 1.57f) * 2f + Vector3.Up * 4f, Matrix.CreateRotationY(chrYaw)));
            }
            else
            {
                boot1m = Matrix.Identity;
                boot2m = Matrix.Identity;
                if (Transforming)
                {
                    boot1m *= Matrix.CreateScale(aFoots);
                    boot2m *= Matrix.CreateScale(aFoots);
                }
                boot1m *= Matrix.CreateRotationX(MathHelper.ToRadians(90f)) * Matrix.CreateRotationY(chrYaw + MathHelper.ToRadians(90f)) * Matrix.CreateTranslation(Vector3.Down * 14f + chr.Body.Position + Vector3.Transform(Vector3.Left * 7.5f + Vector3.Forward * -4f, Matrix.CreateRotationY(chrYaw)));
                boot2m *= Matrix.CreateRotationX(MathHelper.ToRadians(90f)) * Matrix.CreateRotationY(chrYaw + MathHelper.ToRadians(90f)) * Matrix.CreateTranslation(Vector3.Down * 14f + chr.Body.Position + Vector3.Transform(Vector3.Right * 5 + Vector3.Forward * -4f, Matrix.CreateRotationY(chrYaw)));
            }
        }
        /// <summary>
        /// Jumps the sphere when doJump is set and it has at least one contact: the first contact
        /// plays the jump cue and sets vertical velocity to 120, then the loop ends, so one call
        /// jumps at most once. Held Space calls it each update, so it jumps again whenever contact
        /// returns.
        /// </summary>
        private void UpdateSphereJump()
        {
            if (doJump)
            {
                foreach (CollisionInfo info in chrSphere.Body.CollisionSkin.Collisions)
                {
                    Vector3 normal = info.DirToBody0;
                    try
                    {
                        if (info.SkinInfo.Skin1.Owner != null && chrSphere.Body == info.SkinInfo.Skin1.Owner)
                        {
                            Vector3.Negate(ref normal, out normal);
                        }
                        PlaySound("jump");
                        Vector3 bVel = chrSphere.Body.Velocity;
                        bVel.Y = 120f;
                        chrSphere.Body.Velocity = bVel;
                        break;
                    }
                    catch (Exception e)
                    {
                        Program.log.Log("Error while updating physics: " + e.Message);
                    }
                }
            }
        }

        public SpriteBatch SpriteBatch { get { return spriteBatch; } }

        #region First level
        /// <summary>
        /// Builds the components that do not need the graphics device. Clouds come first, before
        /// the graphics manager exists. The config is read, then its size entries are overwritten
        /// with the primary screen size. The network check runs, and command-line arguments, if
        /// any, set width, height, sound and fullscreen in that order; a parse failure keeps
        /// whatever was set before it. Fullscreen is then forced on regardless.
        /// </summary>
        public Game1()
        {
            InitClouds();
            Program.log.Log("Initialized clouds");
            graphics = new GraphicsDeviceManager(this);
            console = new ConsoleMenu(this);
            Components.Add(console);
            scrMgr = new ScreenManager(this);
            Components.Add(scrMgr);
            Program.log.Log("Initialized graphics manager");
            Program.log.Log("Initialized screen manager");
            int argc = Environment.GetCommandLineArgs().Length;
            string[] argv = Environment.GetCommandLineArgs();
            LoadConfig();
            cfg[1] = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width.ToString();
            cfg[2] = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height.ToString();
            HasInternet = ConnectionExists();
            if (argc > 1)
            {
                try
                {
                    scrW = Convert.ToInt16(argv[1]);
                    scrH = Convert.ToInt16(argv[2]);
                    EnableSound = Convert.ToBoolean(argv[3]);
                    fullscreen = Convert.ToBoolean(argv[4]);
                }
                catch (Exception e)
                {
                    Program.log.Log(e.Message + " : " + e.StackTrace);
                }
            }
            else
            {
                scrW = Convert.ToInt32(cfg[1]);
                scrH = Convert.ToInt32(cfg[2]);
            }
            fullscreen = true;
            Content.RootDirectory = "Content";
            bloom = new BloomComponent(this);
            // Bloom draws at order 5000 and the timer, inventory and account bar at 5334 to 5336,
            // so the HUD parts draw after bloom.
            Components.Add(bloom);
            bloom.DrawOrder = 5000;
            finishFire = new FinishFireParticleSystem(this, Content);
            Components.Add(finishFire);
            bnPart = new BonusParticleSystem(this, Content);
            Components.Add(bnPart);
            firePt = new FireParticleSystem(this, Content);
            Components.Add(firePt);
            gzBreath = new SmokePlumeParticleSystem(this, Content);
            Components.Add(gzBreath);
            timer = new Soldavia.HUD.OnscreenTimer(this, new Vector2(scrW - 256, scrH - 128));
            Components.Add(timer);
            timer.DrawOrder = 5334;
            inventory = new Soldavia.HUD.Inventory(this, Vector2.Zero);
            inventory.DrawOrder = 5335;
            Components.Add(inventory);
            accBar = new Soldavia.HUD.AccountBar(this, new Vector2(scrW - 484, 0f));
            Components.Add(accBar);
            accBar.DrawOrder = 5336;
            prevScroll = Mouse.GetState().ScrollWheelValue;
            finishMn = new Soldavia.HUD.FinishMenu(this, new Vector2((scrW - 660) / 2, (scrH - 500) / 2));
            Components.Add(finishMn);
            finishMn.Visible = false;
            musPlr = new MusicPlayer(this);
        }

        /// <summary>
        /// Applies the multisample handler, back buffer size and fullscreen flag, then creates
        /// every menu with its GameState and registers it with the screen manager; weather starts
        /// active as tropical rain until a level picks its own.
        /// </summary>
        protected override void Initialize()
        {
            graphics.PreferMultiSampling = true;
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
            graphics.PreferredBackBufferWidth = scrW;
            graphics.PreferredBackBufferHeight = scrH;
            graphics.IsFullScreen = fullscreen;
            graphics.ApplyChanges();
            stMenu = new StartMenu(this, scrW, scrH, GameState.PressEnter);
            stMenu.DrawOrder = 1;
            mnMenu = new MainMenu(this, scrW, scrH, GameState.MainMenu);
            scrMgr.MenuList.Add(stMenu);
            scrMgr.MenuList.Add(mnMenu);
            credits = new Credits(this, scrW, scrH, GameState.Credits);
            scrMgr.MenuList.Add(credits);
            lvlMenu = new LevelsMenu(this, scrW, scrH, GameState.Levels);
            scrMgr.MenuList.Add(lvlMenu);
            options = new Soldavia.Menus.OptionsMenu(this, scrW, scrH, GameState.Options);
            scrMgr.MenuList.Add(options);
            logMenu = new LoginMenu(this, scrW, scrH, GameState.Login);
            scrMgr.MenuList.Add(logMenu);
            logMenu.Visible = false;
            profMenu = new Soldavia.Menus.ProfileMenu(this, scrW, scrH, GameState.Profile);
            scrMgr.MenuList.Add(profMenu);
            cursor = new Cursor(this);
            Components.Add(cursor);
            Weather = new WeatherDemo.Weather(this);
            Weather.Active = true;
            Weather.Snowing = false;
            Weather.BuildWeather(Climate.Tropical);

            base.Initialize();

        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Loads the current level before anything else, because InitPhysics at the end of
            // LoadContent reads its bones.
            level = new BasicModel();
            level.LoadModel(Content, "Levels/" + zone + "/0" + lvlNum.ToString() + "/" + zone + lvlNum.ToString());
            level.MeasureModel();
            accFnames.Add("hat_winter"); //winter hat // 0
            accFnames.Add("punk_v2"); //punk hat // 1
            accFnames.Add("punk_v2_red"); //punk hat, red // 2
            accFnames.Add("hedgehog"); //hedgehog // 3
            accFnames.Add("propellorhat_v2"); //propellor hat // 4
            accFnames.Add("angel"); //angel // 5
            accFnames.Add("cat_ears_white"); //white cat ears // 6
            accFnames.Add("cat_ears_black"); //black cat ears // 7
            accFnames.Add("sherlock"); //sherlock hat and pipe // 8
            accFnames.Add("cylinder"); //cylinder // 9
            accFnames.Add("cap"); //cap // 10
            accFnames.Add("vietnam"); //vietnam hat // 11
            accFnames.Add("adventure"); //adventure hat // 12
            accFnames.Add("construction"); //construction blue helmet // 13
            accFnames.Add("3d"); //red and blue glasses // 14
            // Bonus models load in triples per zone, in this order, from "Bonuses/<Name>/<name>";
            // ReloadBonuses picks triple zoneN, so the order must match the zone numbering.
            List<string> bnNames = new List<string>();
            bnNames.Add("Cherry"); bnNames.Add("Banana"); bnNames.Add("Orange");
            bnNames.Add("Icecube"); bnNames.Add("Snowball"); bnNames.Add("Ice_cream");
            bnNames.Add("Primus"); bnNames.Add("Gas"); bnNames.Add("Teapot");
            bnNames.Add("Battery"); bnNames.Add("Asteroid"); bnNames.Add("Rocket");
            bnNames.Add("Cube"); bnNames.Add("Arrows"); bnNames.Add("3D");
            bnNames.Add("Pencil"); bnNames.Add("Ruler"); bnNames.Add("Blueprint");
            bnNames.Add("Lamp"); bnNames.Add("Cone"); bnNames.Add("Umbrella");
            bnNames.Add("Bailer"); bnNames.Add("Solar"); bnNames.Add("Cellphone");
            bnNames.Add("Pinecone"); bnNames.Add("Acorn"); bnNames.Add("Strawberry");
            bnNames.Add("Candle"); bnNames.Add("Chicken"); bnNames.Add("Axe");
            foreach (string s in bnNames)
                bonusMdls.Add(Content.Load<Model>("Bonuses/" + s + "/" + s.ToLower()));

            crateModel = Content.Load<Model>("box");
            bootscreen = Content.Load<Texture2D>("bootscreen1");
            shadow_10 = Content.Load<Texture2D>("shadow_10");
            jiglib = Content.Load<Texture2D>("jiglib");
            snapItc = new TextureFont(Content, "snapitc");
            snapItc_32 = new TextureFont(Content, "snapitc_32");

            // Accessory models load in accFnames order, so accModels[i] matches name i.
            foreach (string s in accFnames)
            {
                accModels.Add(new BasicModel());
                accModels[accModels.Count - 1].LoadModel(Content, "Characters/Accesories/" + s);
            }

            mainSong = Content.Load<Song>("Audio/mainSong");
            tropicalSong = Content.Load<Song>("Levels/Tropical/theme");
            iceSong = Content.Load<Song>("Levels/Ice/theme");
            lavaSong = Content.Load<Song>("Levels/Lava/theme");
            spaceSong = Content.Load<Song>("Levels/Space/theme");
            virtualSong = Content.Load<Song>("Levels/Virtual/theme");
            archSong = Content.Load<Song>("Levels/Architect/theme");
            rainSong = Content.Load<Song>("Levels/Rain/theme");
            citySong = Content.Load<Song>("Levels/City/theme");
            forestSong = Content.Load<Song>("Levels/Forest/theme");
            castleSong = Content.Load<Song>("Levels/Castle/theme");
            
            musPlr.AddSong("Architect-Easy", "Levels/Architect/Architect");
            musPlr.AddSong("Castle-Easy", "Levels/Castle/Castle");
            musPlr.AddSong("City-Easy", "Levels/City/City");
            musPlr.AddSong("Forest-Easy", "Levels/Forest/Forest");
            musPlr.AddSong("Ice-Easy", "Levels/Ice/Ice");
            musPlr.AddSong("Rain-Easy", "Levels/Rain/Rain");
            musPlr.AddSong("Space-Easy", "Levels/Space/Space");
            musPlr.AddSong("Tropical-Easy", "Levels/Tropical/Tropical");
            musPlr.AddSong("Virtual-Easy", "Levels/Virtual/Virtual");
            musPlr.AddSong("Lava-Easy", "Levels/Lava/Lava");

            Thread.Sleep(500);
            shadowMdl = Content.Load<Model>("shadowMdl");
            // The state listener is created and its handler attached before the first state is
            // set, so every later change reaches Game1_GSChanged.
            gameListener = new GameStateListener();
            gameListener.PropertyChanged += Game1_GSChanged;
            gameListener.StateOfGame = GameState.PressEnter;
            swiborgTex = Content.Load<Texture2D>("SWIBORG");
            chr_ball = new BasicModel();
            chr_ball.LoadModel(Content, "Characters/basic_ball2");
            chr_ball.MeasureModel();
            chr_hands = new BasicModel();
            chr_hands.LoadModel(Content, "Characters/basic_hands");
            chr_hands.MeasureModel();
            chr_boot = new BasicModel();
            chr_boot.LoadModel(Content, "Characters/basic_boot");
            chr_boot.MeasureModel();
            cherryMdl = new BasicModel();
            cherryMdl.LoadModel(Content, "Bonuses/Cherry/cherry");
            cherryMdl.MeasureModel();
            bananaMdl = new BasicModel();
            bananaMdl.LoadModel(Content, "Bonuses/Banana/banana");
            bananaMdl.MeasureModel();
            orangeMdl = new BasicModel();
            orangeMdl.LoadModel(Content, "Bonuses/Orange/orange");
            orangeMdl.MeasureModel();
            finishRing = Content.Load<Model>("finish_cyli4");
            finishTex = Content.Load<Texture2D>("HUD/finish");
            penalty = Content.Load<Texture2D>("HUD/penalty");
            clrTex = Content.Load<Texture2D>("Characters/gzColors");
            eyesTex = Content.Load<Texture2D>("Characters/eyes1");
            mouthTex = Content.Load<Texture2D>("Characters/mouths1");
            numbers = Content.Load<Texture2D>("HUD/numbers3");
            // A plain face texture is used until UpdateFace first renders the customised one.
            Texture2D face = Content.Load<Texture2D>("simpleface2");
            chr_ball.Texture = face;

            #region Render Target Init
            // If the 256×256 face target cannot be created, a message box shows the error and the
            // game exits.
            try
            {
                chr_Tex = new RenderTarget2D(graphics.GraphicsDevice, 256, 256, 1, SurfaceFormat.Color);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + e.Message + "; " + e.StackTrace, "Error! Throw off your videocard!");
                Exit();
            }
            bloom.Settings = BloomSettings.PresetSettings[bloomSettingsIndex];
            Mouse.SetPosition(400, 300);
            // XACT audio needs its engine, sound bank and wave bank files; the engine is updated
            // once after loading the banks.
            _audioEngine = new AudioEngine("Content\\Audio\\SoundEffects.xgs");
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = 0.2f;
            _soundEffectsSoundBank = new SoundBank(_audioEngine, "Content\\Audio\\EffectsBank.xsb");
            _soundEffectsWaveBank = new WaveBank(_audioEngine, "Content\\Audio\\Effects.xwb");
            _audioEngine.Update();
            tempBuff = new RenderTarget2D(GraphicsDevice, scrW, scrH, 0, SurfaceFormat.Color);
            // Builds the first physics world for the level loaded above.
            InitPhysics();
            #endregion
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent() { }
        #endregion
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {

            // Nothing runs until the boot splash has shown for five seconds; after that ShowedBoot
            // keeps this block running for good.
            if (gameTime.TotalGameTime.Seconds > 5 || ShowedBoot)
            {

                skyRot += 0.003f;
                if (skyRot > MathHelper.TwoPi) skyRot = 0f;
                mnMenu.Rotation = stMenu.Rotation = options.Rotation = lvlMenu.Rotation = logMenu.Rotation = credits.Rotation = profMenu.Rotation = skyRot;
                // The option flags are copied into the shadow, sound, cloud, weather, bloom and
                // particle switches every update, so menu changes take effect at once.
                HasShadow = shad;
                EnableSound = mus;
                cloudMgr.Enabled = cloudMgr.Visible = clou;
                if (zone == "Space")
                {
                    cloudMgr.Enabled = cloudMgr.Visible = false;
                }
                Weather.Active = zone == "Rain" || zone == "Ice";

                bloom.Visible = bloooom;
                UseFinishParticles = part;

                // Weather is updated only in the zones that draw it.
                if (zone == "Rain" || zone == "Ice")
                    Weather.Update();
                if (zone != "Virtual")
                    cloudMgr.Enabled = cloudMgr.Visible = clou;
                else cloudMgr.Visible = false;
                // In game, the finish menu appears once finishTimeout passes 200, one update after
                // the results were saved at 200.
                if (gameListener.StateOfGame == GameState.InGame)
                {
                    EmitFireParticles();
                    UpdateGame(gameTime);
                    if (isFinished && finishTimeout > 200)
                    {
                        finishMn.Visible = true;
                        finishMn.Update(gameTime);
                    }
                    else
                        finishMn.Visible = false;
                }
                else
                {
                    finishMn.Visible = false;
                }
                // Screens and console are updated directly, and InputManager is updated after the
                // game logic; DONT_UPDATE_INPUTMANAGER is cleared here, so a set flag lasts at
                // most until this point.
                scrMgr.Update(gameTime);
                console.Update(gameTime);
                InputManager.Update();
                if (DONT_UPDATE_INPUTMANAGER)
                    DONT_UPDATE_INPUTMANAGER = false;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Adds six fire particles on a 35-unit circle around the finish at angles i + finishRot
        /// radians; with finishRot 0 these are 0 to 5 radians, leaving a gap of about 1.28 radians
        /// that turns as finishRot grows.
        /// </summary>
        private void UpdateFireRing()
        {
            for (int i = 0; i < 6; i++)
            {
                finishFire.AddParticle(finish + Vector3.Transform(Vector3.Forward * 35, Matrix.CreateRotationY(i + finishRot)), Vector3.Zero);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // The face is rendered first because UpdateFace switches render targets and the frame
            // is cleared after it.
            if (RequestFace)
                UpdateFace();
            GraphicsDevice.Clear(Color.Black);
            if(gameTime.TotalGameTime.Seconds > 5)
                ShowedBoot = true;
            if (gameTime.TotalGameTime.Seconds > 5 || ShowedBoot)
            {
                if (gameListener.StateOfGame == GameState.InGame)
                {
                    DrawGame(gameTime);
                }

                if (gameListener.StateOfGame == GameState.InGame)
                {
                    if (zone == "Rain" || zone == "Ice")
                        Weather.Draw((float)gameTime.TotalGameTime.TotalMilliseconds);
                }
                scrMgr.Draw(gameTime);
                if (finishMn.Visible)
                    finishMn.Draw(gameTime);
                if (Logged)
                    accBar.Draw(gameTime);
                console.Draw(gameTime);
                cursor.Draw(gameTime);                
            }
            // The splash brightness is the elapsed milliseconds over 5000 times 2, so it is half
            // bright at 1.25 s and full at 2.5 s; the physics logo sits at the bottom left.
            if (!ShowedBoot)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
                float c = (gameTime.TotalGameTime.Milliseconds + (gameTime.TotalGameTime.Seconds * 1000f)) / 5000f;
                c *= 2;
                Color color = new Color(c, c, c, 255);
                spriteBatch.Draw(bootscreen, new Vector2((scrW - 800) / 2, (scrH - 600) / 2), color);
                spriteBatch.Draw(jiglib, new Vector2(0, scrH - jiglib.Height), Color.White);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Points the three bonus model slots at triple zoneN of bonusMdls; zoneN must be 0 to 9
        /// for the 30 models loaded, and the new models are used by the next InitPhysics.
        /// </summary>
        public static void ReloadBonuses()
        {
            cherryMdl = new BasicModel();
            cherryMdl.SetModel(bonusMdls[zoneN * 3]);
            cherryMdl.MeasureModel();

            bananaMdl = new BasicModel();
            bananaMdl.SetModel(bonusMdls[zoneN * 3 + 1]);
            bananaMdl.MeasureModel();

            orangeMdl = new BasicModel();
            orangeMdl.SetModel(bonusMdls[zoneN * 3 + 2]);
            orangeMdl.MeasureModel();
        }
    }
}
