// Stand-in for Microsoft XNA Framework 3.1: ContentManager, loading each asset from <root>/<asset>.<extension>.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
        public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ContentManager
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; }
        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            if (loaded.TryGetValue(assetName, out object asset))
                return (T)asset;
            Type type = typeof(T);
            // Picks a source file by asset type, whereas XNA reads the compiled <asset>.xnb; any
            // other type throws here.
            string ext = type == typeof(Texture2D) ? ".png" : type == typeof(Model) ? ".x" : type == typeof(Song) ? ".wma"
                : type == typeof(SpriteFont) ? ".spritefont" : type == typeof(Effect) ? ".fx" : null;
            if (ext == null)
                throw new ContentLoadException("Error loading \"" + assetName + "\". Cannot load assets of type " + type.Name + ".");
            // Like XNA, a relative root is taken from the program's folder.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory, assetName.Replace('\\', '/') + ext);
            if (!File.Exists(path))
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found: " + path);
            GraphicsDevice device = (ServiceProvider?.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService)?.GraphicsDevice;
            if (ext == ".png")
            {
                // Only the PNG header's width and height (big-endian at bytes 16 and 20) are read,
                // and no pixels are loaded.
                byte[] b = new byte[24];
                using (FileStream f = File.OpenRead(path)) f.Read(b, 0, 24);
                asset = new Texture2D(device, b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
            }
            else if (ext == ".x") asset = XFileReader.Read(File.ReadAllText(path), device);
            else if (ext == ".wma") asset = new Song(assetName);
            else if (ext == ".spritefont") asset = new SpriteFont();
            else asset = new Effect(device);
            loaded[assetName] = asset;
            return (T)asset;
        }

        public virtual void Unload()
        {
            // Only forgets cached assets, whereas XNA's Unload also disposes those that are
            // IDisposable.
            loaded.Clear();
        }
    }
}
