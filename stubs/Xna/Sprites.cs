// Stand-in for Microsoft XNA Framework 3.1: SpriteBatch and SpriteFont (draw nothing).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    [Flags] public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 256 }

    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }
        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { }
    }

    public class SpriteFont
    {
        internal SpriteFont() { }

        // A plain estimate: 10 pixels a character, 20 a line.
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int width = 0;
            foreach (string line in lines)
                width = Math.Max(width, line.Length);
            return new Vector2(width * 10, lines.Length * 20);
        }
    }
}
