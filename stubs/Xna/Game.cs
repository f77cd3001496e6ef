// Stand-in for Microsoft XNA Framework 3.1: Game, GameTime, GameWindow, services and GraphicsDeviceManager.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WF = System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        readonly List<IGameComponent> pending = new List<IGameComponent>();
        internal GraphicsDeviceManager graphics;
        bool started, exiting;

        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection(this);
            Window = new GameWindow();
            Content = new ContentManager(Services);
        }

        public GameComponentCollection Components { get; }
        public GameServiceContainer Services { get; }
        public ContentManager Content { get; set; }
        public GameWindow Window { get; }
        public GraphicsDevice GraphicsDevice => graphics?.GraphicsDevice;
        public bool IsActive => Window.form.ContainsFocus;
        public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);

        internal void Added(IGameComponent component)
        {
            if (started) component.Initialize();
            else pending.Add(component);
        }

        internal void Removed(IGameComponent component) => pending.Remove(component);

        /// <summary>
        /// Always runs a fixed time step, since IsFixedTimeStep does not exist here, and it never
        /// calls BeginRun, EndRun, BeginDraw or EndDraw or raises Activated, Deactivated or
        /// Exiting, unlike XNA.
        /// </summary>
        public void Run()
        {
            if (graphics != null && graphics.GraphicsDevice == null) graphics.ApplyChanges();
            WF.Form form = Window.form;
            form.FormClosed += (s, e) => exiting = true;
            form.Show();
            form.Activate();
            form.Focus();
            Initialize();
            Stopwatch clock = Stopwatch.StartNew();
            GameTime time = new GameTime();
            TimeSpan due = TimeSpan.Zero, last = TimeSpan.Zero;
            while (!exiting)
            {
                WF.Application.DoEvents();
                TimeSpan now = clock.Elapsed;
                if (now < due)
                {
                    Thread.Sleep(due - now);
                    continue;
                }
                bool slow = now - due >= TargetElapsedTime;
                if (now - due > TimeSpan.FromTicks(TargetElapsedTime.Ticks * 5)) due = now;
                while (due <= now && !exiting)
                {
                    time = new GameTime(now, now - last, time.TotalGameTime + TargetElapsedTime, TargetElapsedTime, slow);
                    last = now;
                    Update(time);
                    Keyboard.EndUpdate();
                    Mouse.EndUpdate();
                    due += TargetElapsedTime;
                }
                if (exiting) break;
                Draw(time);
                GraphicsDevice?.Present();
            }
            UnloadContent();
            if (!form.IsDisposed) form.Close();
        }

        public void Exit() => exiting = true;

        protected virtual void Initialize()
        {
            while (pending.Count > 0)
            {
                IGameComponent component = pending[0];
                pending.RemoveAt(0);
                component.Initialize();
            }
            started = true;
            // LoadContent runs even when no graphics device exists, whereas XNA calls it only once
            // a graphics device service has a device.
            LoadContent();
        }

        protected virtual void LoadContent() { }

        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (IUpdateable u in Components.OfType<IUpdateable>().OrderBy(u => u.UpdateOrder).ToList())
                if (u.Enabled) u.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (IDrawable d in Components.OfType<IDrawable>().OrderBy(d => d.DrawOrder).ToList())
                if (d.Visible) d.Draw(gameTime);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            foreach (IDisposable d in Components.OfType<IDisposable>().ToList()) d.Dispose();
            GraphicsDevice?.Dispose();
            Window.form.Dispose();
        }
    }

    public class GameTime
    {
        public GameTime() { }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
            IsRunningSlowly = isRunningSlowly;
        }

        public TimeSpan TotalRealTime { get; }
        public TimeSpan ElapsedRealTime { get; }
        public TimeSpan TotalGameTime { get; }
        public TimeSpan ElapsedGameTime { get; }
        public bool IsRunningSlowly { get; }
    }

    public class GameWindow
    {
        internal readonly GameForm form = new GameForm();

        internal GameWindow()
        {
            form.ClientSizeChanged += (s, e) => ClientSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ClientSizeChanged;

        public string Title
        {
            get => form.Text;
            set => form.Text = value;
        }

        public IntPtr Handle => form.Handle;

        public Rectangle ClientBounds
        {
            get
            {
                System.Drawing.Rectangle r = form.RectangleToScreen(form.ClientRectangle);
                return new Rectangle(r.X, r.Y, r.Width, r.Height);
            }
        }

        internal void Apply(int width, int height, bool fullScreen)
        {
            form.FormBorderStyle = fullScreen ? WF.FormBorderStyle.None : WF.FormBorderStyle.FixedSingle;
            form.StartPosition = fullScreen ? WF.FormStartPosition.Manual : WF.FormStartPosition.CenterScreen;
            if (fullScreen) form.Location = WF.Screen.PrimaryScreen.Bounds.Location;
            form.ClientSize = new System.Drawing.Size(width, height);
        }
    }

    internal sealed class GameForm : WF.Form
    {
        public GameForm()
        {
            KeyPreview = true;
            MaximizeBox = false;
            StartPosition = WF.FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(800, 600);
            Keyboard.Hook(this);
            Mouse.Hook(this);
        }

        protected override bool IsInputKey(WF.Keys keyData) => true;
    }

    public class GameServiceContainer : IServiceProvider
    {
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider) => services.Add(type, provider);

        public object GetService(Type type)
        {
            services.TryGetValue(type, out object provider);
            return provider;
        }
    }

    public class GraphicsDeviceInformation
    {
        public GraphicsAdapter Adapter { get; set; }
        public DeviceType DeviceType { get; set; }
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation information) { GraphicsDeviceInformation = information; }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphics = this;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        public GraphicsDevice GraphicsDevice { get; private set; }
        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;
        public bool IsFullScreen { get; set; }
        public bool PreferMultiSampling { get; set; }

        public void ApplyChanges()
        {
            // PreferMultiSampling is never read, so the back buffer is not multisampled unless a
            // PreparingDeviceSettings handler sets it, whereas XNA picks a multisample type when
            // it is true.
            PresentationParameters pp = new PresentationParameters
            {
                BackBufferWidth = PreferredBackBufferWidth,
                BackBufferHeight = PreferredBackBufferHeight,
                BackBufferFormat = SurfaceFormat.Color,
                IsFullScreen = IsFullScreen,
                DeviceWindowHandle = game.Window.Handle,
                EnableAutoDepthStencil = true,
                AutoDepthStencilFormat = DepthFormat.Depth24Stencil8
            };
            GraphicsDeviceInformation info = new GraphicsDeviceInformation { Adapter = GraphicsAdapter.DefaultAdapter, DeviceType = DeviceType.Hardware, PresentationParameters = pp };
            PreparingDeviceSettings?.Invoke(this, new PreparingDeviceSettingsEventArgs(info));
            pp = info.PresentationParameters;
            if (GraphicsDevice == null)
                GraphicsDevice = new GraphicsDevice(info.Adapter, info.DeviceType, pp.DeviceWindowHandle, pp);
            else
            {
                PresentationParameters d = GraphicsDevice.PresentationParameters;
                d.BackBufferWidth = pp.BackBufferWidth;
                d.BackBufferHeight = pp.BackBufferHeight;
                d.BackBufferFormat = pp.BackBufferFormat;
                d.IsFullScreen = pp.IsFullScreen;
                d.MultiSampleType = pp.MultiSampleType;
                d.MultiSampleQuality = pp.MultiSampleQuality;
                d.EnableAutoDepthStencil = pp.EnableAutoDepthStencil;
                d.AutoDepthStencilFormat = pp.AutoDepthStencilFormat;
                GraphicsDevice.Reset();
            }
            game.Window.Apply(pp.BackBufferWidth, pp.BackBufferHeight, pp.IsFullScreen);
        }
    }
}
