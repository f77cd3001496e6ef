using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Soldavia
{
    /// <summary>
    /// Bitmap font: the texture is a grid of 16 columns by 6 rows holding the characters 32 to 127
    /// in order, each cell one letter wide.
    /// </summary>
    public class TextureFont
    {
        Texture2D texture;
        Dictionary<ushort, TextureLetter> letters = new Dictionary<ushort, TextureLetter>();

        public TextureFont(ContentManager content, string assetName)
        {
            texture = content.Load<Texture2D>(assetName);
            int w = texture.Width / 16, h = texture.Height / 6;
            for (int c = 32; c < 128; c++)
            {
                TextureLetter letter = new TextureLetter((ushort)c,
                    new Rectangle((c - 32) % 16 * w, (c - 32) / 16 * h, w, h));
                letters.Add(letter.Code, letter);
            }
        }

        /// <summary>
        /// Draws inside the caller's Begin/End; characters without a letter are skipped.
        /// </summary>
        public void DrawString(SpriteBatch batch, string text, Vector2 position, Color color)
        {
            TextureLetter letter;
            foreach (char c in text)
            {
                if (letters.TryGetValue(c, out letter))
                {
                    batch.Draw(texture, new Vector2(position.X, position.Y + letter.Top), letter.Source, color);
                    position.X += letter.Source.Width;
                }
            }
        }

        /// <summary>
        /// The width DrawString advances for the text.
        /// </summary>
        public float MeasureString(string text)
        {
            float width = 0;
            TextureLetter letter;
            foreach (char c in text)
            {
                if (letters.TryGetValue(c, out letter))
                    width += letter.Source.Width;
            }
            return width;
        }
    }
}
