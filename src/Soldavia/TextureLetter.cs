/*
 * Holds one glyph: a character code, its source rectangle in a texture, and a vertical offset that
 * starts at zero.
 */
using Microsoft.Xna.Framework;
namespace Soldavia
{
    internal struct TextureLetter
    {
        public ushort Code;
        public Rectangle Source;
        public short Top;

        public TextureLetter(ushort code, Rectangle area)
        {
            Code = code;
            Source = area;
            Top = 0;
        }
    }
}
