using System;
using System.Drawing;

namespace App
{
	public static class LayoutHelper
	{
		public const int SmallGap = 25;
		public const int MediumGap = 35;
		public const int LargeGap = 75;

		/// <summary>
		/// The position is scale * size * (stWidth - source_width); the size is rounded up so it
		/// never falls short, e.g. 1.5 * 3 = 4.5 gives 5.
		/// </summary>
		public static Rectangle ComputeRectangle(int stWidth, int stHeight, int source_width, int source_height, double spriteWidth, double spriteHeight, double width, double height)
		{
			int newWidth = (int)(spriteWidth * width * (stWidth - source_width));
			int newHeight = (int)(spriteHeight * height * (stHeight - source_height));
			int newNewWidth = (int)Math.Ceiling(spriteWidth * width);
			int newNewHeight = (int)Math.Ceiling(spriteHeight * height);

			return new Rectangle(newWidth, newHeight, newNewWidth, newNewHeight);
		}
	}
}
