/*
 * Renders text with Direct3D sprites from a one-row glyph atlas. The constructor draws every
 * character from space to 'ÿ' into a bitmap with GDI+ and uploads it as a texture. DrawChar and
 * DrawText then copy glyph cells from that texture.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace App
{
	public class BitmapFont
	{
		private const int CharWidth = 13;
		private const int CharHeight = 16;
		private Bitmap atlasBitmap;
		private Texture atlasTexture;
		private char firstChar = ' ';
		private char lastChar = 'ÿ';
		
		public void BuildAtlas(Device device)
		{
			// One 13x16 cell per character, so 224 characters from 32 to 255 give a 2912x16
			// bitmap.
			atlasBitmap = new Bitmap((this.lastChar - this.firstChar + 1) * CharWidth, CharHeight);
			Graphics g = Graphics.FromImage(this.atlasBitmap);
			int x = 0;
			Font font = new Font(Localization.StringTable.DecodedString4(), 9, FontStyle.Regular);
			SolidBrush brush = new SolidBrush(Color.Black);
			for (char ch = firstChar; ch <= lastChar; ch++)
			{
				g.DrawString(
					new String(ch, 1),
					font,
					brush,
					x,
					0);
				x += CharWidth;
			}
			brush.Dispose();
			font.Dispose();
			g.Dispose();
			atlasTexture = new Texture(device, this.atlasBitmap, Usage.None, Pool.Managed);
		}

		public BitmapFont(Device device)
		{
			this.BuildAtlas(device);
		}

		public void DrawChar(Sprite sp, char ch, int x, int y)
		{
			// Cell offset from the first atlas character, space (32); for example 'A' (65) starts
			// at 33 * 13 = 429.
			int adjustment = (ch - 32) * CharWidth;
			sp.Draw2D(this.atlasTexture,
			             new Rectangle(adjustment, 0, CharWidth, CharHeight),
			             new SizeF(CharWidth, CharHeight),
			             new PointF(x, y),
			             Color.White);
		}

		public void DrawText(Sprite sp, string text, int x, int y)
		{
			foreach (char ch in text)
			{
				this.DrawChar(sp, ch, x, y);
				// Advances 11 pixels, two less than the 13-pixel cell width.
				x += 11;
			}
		}
	}
}
