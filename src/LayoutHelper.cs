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
		/// The position is zoom * scale * (x - scrollX); the size is rounded up so it never falls
		/// short, e.g. 1.5 * 3 = 4.5 gives 5.
		/// </summary>
		public static Rectangle ComputeRectangle(int x, int y, int scrollX, int scrollY, double zoomX, double zoomY, double scaleX, double scaleY)
		{
			int left = (int)(zoomX * scaleX * (x - scrollX));
			int top = (int)(zoomY * scaleY * (y - scrollY));
			int width = (int)Math.Ceiling(zoomX * scaleX);
			int height = (int)Math.Ceiling(zoomY * scaleY);

			return new Rectangle(left, top, width, height);
		}
	}
}
