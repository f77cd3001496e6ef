// Stand-in for Microsoft XNA Framework 3.1: game components and their collection.
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public interface IGameComponent
    {
        void Initialize();
    }

    public interface IUpdateable
    {
        bool Enabled { get; }
        int UpdateOrder { get; }
        void Update(GameTime gameTime);
    }

    public interface IDrawable
    {
        bool Visible { get; }
        int DrawOrder { get; }
        void Draw(GameTime gameTime);
    }

    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        public GameComponent(Game game) { Game = game; }

        public Game Game { get; }
        public bool Enabled { get; set; } = true;
        public int UpdateOrder { get; set; }

        public virtual void Initialize() { }

        public virtual void Update(GameTime gameTime) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing here, whereas XNA's GameComponent removes itself from Game.Components and
        /// raises its Disposed event when disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public class DrawableGameComponent : GameComponent, IDrawable
    {
        bool loaded;

        public DrawableGameComponent(Game game) : base(game) { }

        public bool Visible { get; set; } = true;
        public int DrawOrder { get; set; }
        public GraphicsDevice GraphicsDevice => Game.GraphicsDevice;

        public override void Initialize()
        {
            if (loaded) return;
            loaded = true;
            LoadContent();
        }

        protected virtual void LoadContent() { }

        protected virtual void UnloadContent() { }

        public virtual void Draw(GameTime gameTime) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing) UnloadContent();
            base.Dispose(disposing);
        }
    }

    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        readonly Game game;

        internal GameComponentCollection(Game game) { this.game = game; }

        protected override void InsertItem(int index, IGameComponent item)
        {
            if (Contains(item)) throw new ArgumentException("The component is already in the collection.");
            base.InsertItem(index, item);
            // Tells the game directly, whereas XNA's collection raises ComponentAdded and
            // ComponentRemoved events, which this one lacks.
            game.Added(item);
        }

        protected override void RemoveItem(int index)
        {
            IGameComponent item = this[index];
            base.RemoveItem(index);
            game.Removed(item);
        }
    }
}
