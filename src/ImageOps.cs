/*
 * Pixel operations on 32-bit images held in System.Drawing bitmaps and Direct3D textures. Most
 * methods lock a bitmap through LockBitsSafe, walk its memory with raw int or uint pointers using
 * x + y * width indexing, and unlock it with UnlockBitmap. Each bitmap must therefore not be
 * locked already, and its rows must hold exactly width four-byte pixels. Painting, blending and
 * fill methods can record each overwritten pixel in an UndoHistory through Push and bracket the
 * changes with BeginGroup and EndGroup. The texture builders enlarge a locked bitmap into an
 * A8R8G8B8 texture by filling one rectangle per source pixel through FillRegionWithObserver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;

namespace App
{
	static class ImageOps
	{
		static public bool Enabled = false;
		#region Set Image Data
		/// <summary>
		/// Returns width * height * 3 bytes in blue, green, red order, dropping alpha. Each pixel
		/// is read as one 32-bit ARGB value, walking the locked memory as one continuous run of
		/// width * height values. A 2x1 image gives 6 bytes: the B, G and R of the first pixel,
		/// then those of the second.
		/// </summary>
		static public unsafe byte[] BitmapToBgrBytes(Bitmap img)
		{
			// The lock uses the bitmap's own pixel format, so the 4-byte step below matches only
			// 32-bit formats.
			BitmapData image_data = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, img.PixelFormat);
			int* ptr = (int*)image_data.Scan0.ToPointer();
			byte[] array = new byte[img.Width * img.Height * 3];
			for (int i = 0; i < img.Width * img.Height; i++)
			{
				array[i * 3] = Color.FromArgb(*ptr).B;
				array[i * 3 + 1] = Color.FromArgb(*ptr).G;
				array[i * 3 + 2] = Color.FromArgb(*ptr).R;
				ptr = (int*)((long)ptr + 4);
			}
			img.UnlockBits(image_data);
			return array;
		}
		#endregion
		#region Rotate Bitmap
		/// <summary>
		/// Turns (x, y) about (origx, origy) by the angle whose cosine and sine are given, and
		/// rounds to the nearest pixel. Example: point (10, 5), origin (5, 5) and a quarter turn
		/// (cos 0, sin 1) give offset (5, 0), rotated (0, 5), result (5, 10).
		/// </summary>
		public static void RotatePoint(out int newx, out int newy, int x, int y, double origx, double origy, double cos, double sin)
		{
			double normalx = x-origx;
			double normaly = y-origy;
			double resx = normalx*cos-normaly*sin;
			double resy = normalx*sin+normaly*cos;
			newx = (int)Math.Round(origx + resx);
			newy = (int)Math.Round(origy + resy);
		}
		/// <summary>
		/// Maps every source pixel forward to its position after turning by theta radians about the
		/// source center, which is the integer halves of width and height. A pixel is copied into
		/// result only when it lands inside result's bounds. Result pixels that no source pixel
		/// lands on keep whatever they held before. Both bitmaps stay locked for the whole loop.
		/// </summary>
		public static unsafe void RotateImage(Bitmap source, Bitmap result, double theta)
		{
			int centerWidth = source.Width/2;
			int centerHeight = source.Height/2;
			BitmapData imageSource = ImageOps.LockBitsSafe(source, ImageLockMode.ReadOnly);
			BitmapData imageResult = ImageOps.LockBitsSafe(result, ImageLockMode.ReadWrite);
			for (int x = 0; x < source.Width; x++) {
				for (int y = 0; y < source.Height; y++) {
					int* p1 = (int*)imageSource.Scan0.ToPointer() + y * source.Width + x;
					int newx, newy;
					// Cosine and sine are taken from the same theta for each pixel, so every pixel
					// turns by the same angle.
					RotatePoint(out newx,out newy, x, y, source.Width / 2, source.Height / 2, Math.Cos(theta), Math.Sin(theta));
					// Pixels that turn outside result are dropped rather than clipped or wrapped.
					if (newx >= 0 && newy >= 0 && newx < result.Width && newy < result.Height)
						{
						int* p2 = (int*)imageResult.Scan0.ToPointer() + newy * result.Width + newx;
						*p2 = *p1;
						}
				}//End of y
			}//End of x
            UnlockBitmap(source, imageSource);
            UnlockBitmap(result, imageResult);
		}
        #endregion
        #region Invert BitMap
        /// <summary>
        /// Returns a new bitmap of the same size, in the default 32-bit ARGB format, holding source
        /// mirrored left to right.
        /// </summary>
        static public Bitmap MirrorHorizontal(Bitmap source)
		{
			Bitmap result = new Bitmap(source.Width, source.Height);
			CopyHorizontalMirror(source, result);
			return result;
		}

        /// <summary>
        /// Writes source mirrored left to right into result. The destination index uses
        /// source.Width and makes no bounds check, so result must have the same width as source and
        /// at least its height.
        /// </summary>
        public static unsafe void CopyHorizontalMirror(Bitmap source, Bitmap result)
        {
            //Copy bitmap in inverted
            BitmapData imageSource = ImageOps.LockBitsSafe(source, ImageLockMode.ReadOnly);
            BitmapData imageResult = ImageOps.LockBitsSafe(result, ImageLockMode.WriteOnly);
            for (int x = 0; x < source.Width; x++)
            {
                for (int y = 0; y < source.Height; y++)
                {
                    int* p1 = (int*)imageSource.Scan0.ToPointer() + y * source.Width + x;
                    // Column x goes to width - x - 1. With width 4, column 0 lands on 3 and column
                    // 3 on 0, so each destination column is written exactly once.
                    int newx = source.Width - x - 1;
                    int newy = y;
                    int* p2 = (int*)imageResult.Scan0.ToPointer() + newy * source.Width + newx;
                    *p2 = *p1;
                }//End of y
            }//End of x
            UnlockBitmap(source, imageSource);
            UnlockBitmap(result, imageResult);
        }
		#endregion
		#region Invert V
		/// <summary>
		/// Returns a new bitmap of the same size, in the default 32-bit ARGB format, holding source
		/// flipped top to bottom.
		/// </summary>
		static public Bitmap FlipVertical(Bitmap source)
		{
			Bitmap result=new Bitmap(source.Width,source.Height);
			CopyVerticalFlip(source, result);
			return result;
		}

        /// <summary>
        /// Writes source flipped top to bottom into result. Both bitmaps are indexed with source's
        /// width and height, so they must match in size.
        /// </summary>
        public static unsafe void CopyVerticalFlip(Bitmap source, Bitmap result)
        {
            //Copy bitmap in inverted
            BitmapData imageSource = ImageOps.LockBitsSafe(source, ImageLockMode.ReadOnly);
            BitmapData imageResult = ImageOps.LockBitsSafe(result, ImageLockMode.WriteOnly);
            for (int x = 0; x < source.Width; x++)
            {
                for (int y = 0; y < source.Height; y++)
                {
                    int* p1 = (int*)imageSource.Scan0.ToPointer() + y * source.Width + x;
                    int newx = x;
                    // Row y goes to height - y - 1. With height 3, row 0 lands on 2 and row 1
                    // stays in place.
                    int newy = source.Height - y - 1;
                    int* p2 = (int*)imageResult.Scan0.ToPointer() + newy * source.Width + newx;
                    *p2 = *p1;
                }//End of y
            }//End of x
            UnlockBitmap(source, imageSource);
            UnlockBitmap(result, imageResult);
        }
        #endregion
        #region Lock Bitmap
        /// <summary>
        /// Locks the whole bitmap in its own format. A bitmap that is already locked gives the
        /// lock's own error, since callers here use the result without checking it.
        /// </summary>
        public static BitmapData LockBitsSafe(Bitmap bitmap, System.Drawing.Imaging.ImageLockMode flags)
        {
            System.Drawing.Imaging.BitmapData retval = null;

            try { retval = bitmap.LockBits(new Rectangle(0, 0,
                bitmap.Width, bitmap.Height),
                flags,
                bitmap.PixelFormat);
            }
            catch (InvalidOperationException)
            {
                throw;
            }
            return retval;
        }
        /// <summary>
        /// Locks mipmap level 0 of the texture and returns a pointer to its memory. A request for
        /// ImageLockMode.ReadOnly becomes LockFlags.ReadOnly; any other mode locks with no flags.
        /// The texture must be released with UnlockTexture.
        /// </summary>
        public unsafe static IntPtr LockTextureData(Texture texture, System.Drawing.Imaging.ImageLockMode flags)
        {
            IntPtr ptr;
            LockFlags lockfl = LockFlags.None;
            if (flags == ImageLockMode.ReadOnly)
            {
                lockfl = LockFlags.ReadOnly;
            }
            ptr = texture.LockRectangle(0, lockfl).InternalDataPointer;
            return ptr;
        }

        /// <summary>
        /// Must follow LockTextureData on the same texture, since both act on level 0.
        /// </summary>
        public static void UnlockTexture(Texture bitmap)
        {
            bitmap.UnlockRectangle(0);
        }
        /// <summary>
        /// Must receive the BitmapData returned by the lock on the same bitmap.
        /// </summary>
        public static void UnlockBitmap(Bitmap bitmap, BitmapData bitmapdata)
        {
            bitmap.UnlockBits(bitmapdata);
        }
        /// <summary>
        /// Fills box in the locked bitmap with color through FillRegionWithObserver, using width as
        /// the row length in pixels. Old values are recorded in command when it is not null.
        /// </summary>
        public static void PaintRegion(Rectangle box, BitmapData image, int width, int height, int color, UndoHistory command)
        {
            FillRegionWithObserver(box, image.Scan0, width, height, color, command);
        }
        /// <summary>
        /// Paints the one-pixel outline of a box.Width by box.Height rectangle whose top-left
        /// corner is at pixels itself; box.X and box.Y do not move it. stride is counted in pixels,
        /// because the pointer is int*. For a 4x3 box, the top row is painted, the pointer skips to
        /// row 2, the bottom row is painted, and the second pass paints the two side pixels of row
        /// 1.
        /// </summary>
        public static unsafe void FillRectangleRaw(IntPtr pixels, int stride, int height, Rectangle box, int color)
        {
            int* ptr = (int*)pixels.ToPointer();
            int width = box.Width;
            int rows = box.Height;
            // The decrement leaves rows as the number of rows below the top row.
            if (rows-- > 0)
            {
                for (int* it = ptr; it < ptr + width; it++)
                {
                    *it = color;
                }
                ptr = ptr + stride;
            }
            // Skips the interior rows so that ptr reaches the last row, which is painted when the
            // box has more than one row.
            while (rows-- > 1)
            {
                ptr = ptr + stride;
            }
            // For a box of height 1, rows is already -1 here, so the top row is not painted twice;
            // for height 2, rows is 0 and the second row is painted.
            if (rows-- >= 0)
            {
                for (int* it = ptr; it < ptr + width; it++)
                {
                    *it = color;
                }
            }
            // The second pass starts on the second row and paints the side columns of the rows
            // between the top and the bottom.
            ptr = (int*)pixels.ToPointer() + stride;
            rows = box.Height;
            // Runs box.Height - 2 times, once for each row strictly between top and bottom, so
            // boxes of height 1 or 2 get no side pass.
            while (rows-- > 2)
            {
                *ptr = color;
                *(ptr + width - 1) = color;
                ptr = ptr + stride;
            }
        }
        /// <summary>
        /// Fills box with color in a buffer whose rows are original_width pixels long, starting at
        /// pixel box.X + box.Y * original_width. When command is not null, each old pixel value is
        /// pushed with its image coordinates before it is overwritten. original_height is passed
        /// through but bounds are not checked, so box must lie inside the buffer.
        /// </summary>
        public static unsafe void FillRegionWithObserver(Rectangle box, IntPtr pixels, int original_width, int original_height, int color, UndoHistory command)
        {
            bool first=true;
            // Example: box at (3, 2) in a buffer 10 pixels wide starts at offset 3 + 2 * 10 = 23.
            int position = box.X + box.Y * original_width;
            int* ptr = (int*)pixels.ToPointer();
            ptr = ptr + position;
            int max_x = box.Width;
            int y = box.Height;
            while (y-- > 0)
            {
                int* ptrend = ptr + max_x;
                for (int* it = ptr; it < ptrend; it++)
                {
                    if (command != null)
                    {
                        // y was decremented already, so the first row gives box.Y + box.Height -
                        // (box.Height - 1) - 1 = box.Y, and each later row gives one more. The
                        // column is the offset within the row plus box.X.
                        command.Push(box.X + (int)(it - ptr), box.Y + box.Height - y - 1, *it);
                    }
                    // The group opens right after the first pixel is pushed. The check after the
                    // loop closes it only when at least one pixel was written, so an empty box
                    // leaves the history untouched.
                    if (first)
                    {
                        if (command != null)
                        {
                            command.BeginGroup();
                        }
                        first = false;
                    }
                    *it = color;
                }
                ptr = ptr + original_width;
            }
            if (!first && command != null)
            {
                command.EndGroup();
            }
        }

        /// <summary>
        /// Reads the pixel at (x, y) from locked bitmap data, treating width as the row length.
        /// </summary>
        public static int ReadPixelFromData(int x, int y, int width, int height, BitmapData data)
        {
            return ReadPixelAt(x, y, width, height, data.Scan0);
        }
        /// <summary>
        /// Returns the pixel value of a given pixel
        /// </summary>
        public static unsafe int ReadPixelAt(int x, int y, int width, int height, IntPtr data)
        {
            // Rows are taken to be exactly width pixels; for example (3, 2) with width 10 reads
            // element 23. No bounds check is made, and height does not enter the index.
            int position = x + y * width;
            int ret;
            int* ptr = (int*)data.ToPointer() + position;
            ret = *ptr;
            return ret;
        }
        /// <summary>
        /// Sets the pixel value of a given pixel
        /// </summary>
        public static void WritePixelToData(int x, int y, int width, int height, BitmapData data, int value)
        {
            // Writes value at x + y * width in the locked data with no bounds check, so x and y
            // must lie inside the bitmap.
            WritePixelAt(x, y, width, height, data.Scan0, value);
        }
        /// <summary>
        /// Draws newColor over bgColor, both packed as ARGB ints, and returns the packed result
        /// with straight (non-premultiplied) channels. Example: opaque white 0xFFFFFFFF under
        /// half-red 0x80FF0000 gives alpha 128 + 127 = 255, red 128 + 127 = 255, and green and blue
        /// 0 + 127 = 127, so 0xFFFF7F7F.
        /// </summary>
        public static int AlphaBlendPixels(int bgColor, int newColor)
        {
            byte a2r, a2g, a2b, a2a;//New Color
            byte a1r, a1g, a1b, a1a;//Background Color
            int color = bgColor;

            a1b = (byte)(color & 0xFF);
            a1g = (byte)((color >> 8) & 0xFF);
            a1r = (byte)((color >> 16) & 0xFF);
            a1a = (byte)((color >> 24) & 0xFF);

            a2b = (byte)(newColor & 0xFF);
            a2g = (byte)((newColor >> 8) & 0xFF);
            a2r = (byte)((newColor >> 16) & 0xFF);
            a2a = (byte)((newColor >> 24) & 0xFF);
            //New color.A+Old color.A*(255-New color.A)/255 | (New color.R*New color.A/255+255*Old color.R*(255-New color.A)/255/255)
            double targetA = a2a + (255.0 - a2a) * (a1a) / 255.0;
            // Each channel mixes the new color, weighted by its alpha, with the old color,
            // weighted by its alpha times the share the new color leaves. Dividing by the combined
            // alpha targetA gives a straight channel value again.
            a1r = (byte)((255) / targetA * ((a2a) * (a2r) / 255.0 + (255 - a2a) * (a1a) * (a1r) / 255.0 / 255.0));
            a1g = (byte)((255) / targetA * ((a2a) * (a2g) / 255.0 + (255 - a2a) * (a1a) * (a1g) / 255.0 / 255.0));
            a1b = (byte)((255) / targetA * ((a2a) * (a2b) / 255.0 + (255 - a2a) * (a1a) * (a1b) / 255.0 / 255.0));
            a1a = (byte)(targetA);

            // Packs the channels back in the same layout they were unpacked from: alpha in the top
            // byte, then red, green and blue.
            return a1a << 24 | a1r << 16 | a1g << 8 | (a1b);
        }
        /// <summary>
        /// Returns, without writing it, the result of drawing origcolor over the pixel at (x, y) of
        /// origimage.
        /// </summary>
        public static int BlendPixelAt(int x, int y, int width, int height, IntPtr origimage, int origcolor)
        {
            int color = ReadPixelAt(x, y, width, height, origimage);
            return AlphaBlendPixels(color, origcolor);
        }
        /// <summary>
        /// Sets the pixel value of a given pixel
        /// </summary>
        public static unsafe void WritePixelAt(int x, int y, int width, int height, IntPtr data, int value)
        {
            int position = x + y * width;
            int* ptr = (int*)data.ToPointer() + position;
            *ptr = value;
        }

        #endregion
        #region Texture Creation
        /// <summary>
        /// Creates a texture to use as sprite from any given bitmap
        /// </summary>
        public static unsafe Texture RenderScaledTexture(Device device, BitmapData image, int width, int height, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY)
        {
            // The texture is sized by zoom alone. The loops start at the scroll offset and read
            // only pixels with x < width and y < height, so the scroll offset shifts which source
            // pixels are drawn.
            int max_Width = (int)(width * zoomX);
            // The texture is zoom times the bitmap size, truncated; scale does not enter the size
            // here.
            int max_Height = (int)(height * zoomY);
            // One mip level in the managed pool, so level 0 can be locked and written directly
            // from the CPU.
            Texture t = new Texture(device, max_Width, max_Height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
            // Every write below goes through this pointer, with max_Width as the row length in
            // pixels.
            IntPtr pixelData = t.LockRectangle(0, LockFlags.None).InternalDataPointer;
            for (int x = scrollX; x < width + scrollX; x++)
            {
                for (int y = scrollY; y < height + scrollY; y++)
                {
                    // Each source pixel becomes one rectangle in texture space, computed by
                    // LayoutHelper from the scroll offset, zoom and scale.
                    System.Drawing.Rectangle rect = LayoutHelper.ComputeRectangle(x, y, scrollX, scrollY, zoomX, zoomY, scaleX, scaleY);
                    if (rect.Width + rect.X > max_Width)
                    {
                        // Shrinks a rectangle that runs past the right edge so that it ends at
                        // the bound.
                        rect.Width -= rect.Width + rect.X - max_Width;
                    }
                    if (rect.Height + rect.Y > max_Height)
                    {
                        rect.Height -= rect.Height + rect.Y - max_Height;
                    }
                    // Only rectangles fully inside the texture are painted. The trims above bring
                    // rectangles that overhang the right or bottom edge back inside, while ones
                    // with a negative X or Y are skipped.
                    if (x < width && y < height && rect.X >= 0 && rect.Y >= 0 && rect.X + rect.Width <= max_Width && rect.Y + rect.Height <= max_Height)
                    {
                        // A null history means texture writes are not recorded for undo.
                        FillRegionWithObserver(rect, pixelData, max_Width, max_Height, ReadPixelFromData(x, y, width, height, image), null);
                    }
                }
            }
            t.UnlockRectangle(0);
            return t;
        }
        /// <summary>
        /// Creates a texture with a one pixel border to work as sheet when editing.
        /// Returns null if it would be larger than 4096 pixels on a side.
        /// </summary>
        public static unsafe Texture CreateTransformedTexture(Device device, BitmapData image, int width, int height, double zoomX, double zoomY, double scaleX, double scaleY)
        {
            // The size is rounded up and widened by 2 to hold a one-pixel border on each side.
            // Example: width 10, zoomX 2 and scaleX 1.5 give ceil(30) + 2 = 32.
            int max_Width = (int)Math.Ceiling(width * zoomX * scaleX) + 2;
            int max_Height = (int)Math.Ceiling(height * zoomY * scaleY) + 2;
            // Textures over 4096 on a side are refused with null, so callers must handle a null
            // texture.
            if (max_Width > 4096 || max_Height > 4096)
            {
                return null;
            }
            Texture t = new Texture(device, max_Width, max_Height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
            IntPtr pixels = t.LockRectangle(0, LockFlags.None).InternalDataPointer;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    System.Drawing.Rectangle rect = LayoutHelper.ComputeRectangle(x, y, 0, 0, zoomX, zoomY, scaleX, scaleY);
                    // Shifting by one leaves a one-pixel margin on the top and left; the extra 2
                    // in the size leaves room on the right and bottom.
                    rect.X += 1;
                    rect.Y += 1;
                    // Using >= also catches a rectangle that ends exactly at the edge, which stays
                    // unchanged because the new width equals the old one.
                    if (rect.X + rect.Width >= max_Width)
                    {
                        rect.Width = max_Width - rect.X;
                    }
                    if (rect.Y + rect.Height >= max_Height)
                    {
                        rect.Height = max_Height - rect.Y;
                    }
                    if (x < width && y < height && rect.X >= 0 && rect.Y >= 0 && rect.X + rect.Width <= max_Width && rect.Y + rect.Height <= max_Height)
                    {
                        FillRegionWithObserver(rect, pixels, max_Width, max_Height, ReadPixelFromData(x, y, width, height, image), null);
                    }
                }
            }
            t.UnlockRectangle(0);
            return t;
        }
        /// <summary>
        /// Creates a texture from the bitmap, placing each pixel relative to the given scroll offset
        /// </summary>
        public static unsafe Texture CreateOffsetTexture(Device device, BitmapData image, int width, int height, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY, int baselineWidth, int baselineHeight)
        {
            // The size is truncated rather than rounded up, and has no border.
            int max_Width = (int)(width * zoomX * scaleX);
            int max_Height = (int)(height * zoomY * scaleY);
            Texture t = new Texture(device, max_Width, max_Height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
            IntPtr pixels = t.LockRectangle(0, LockFlags.None).InternalDataPointer;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    System.Drawing.Rectangle rect = LayoutHelper.ComputeRectangle(x, y, scrollX, scrollY, zoomX, zoomY, scaleX, scaleY);
                    // Only right and bottom overflow are checked here, and rectangles that would
                    // cross those edges are skipped rather than trimmed.
                    if (rect.X + rect.Width <= max_Width && rect.Y + rect.Height <= max_Height)
                    {
                        FillRegionWithObserver(rect, pixels, max_Width, max_Height, ReadPixelFromData(x, y, width, height, image), null);
                    }
                }
            }
            t.UnlockRectangle(0);
            return t;
        }
        #endregion
        /// <summary>
        /// Writes every pixel of bmp as a 4-byte unsigned value, row by row from the top,
        /// little-endian as BinaryWriter always writes. No header is written, so a reader must
        /// already know the width and height. ReadBitmapPixels reads the same layout back into a
        /// bitmap of matching size.
        /// </summary>
        public static void WriteBitmapPixels(System.IO.BinaryWriter file, Bitmap bmp)
        {
            BitmapData data = ImageOps.LockBitsSafe(bmp, ImageLockMode.ReadOnly);
            unsafe
            {
                uint* ptr = (uint*)(data.Scan0.ToPointer());
                int width = bmp.Width;
                int height = bmp.Height;
                while (height-- > 0)
                {
                    for (uint* ite = ptr; ite < ptr + width; ite++)
                    {
                        file.Write((uint)(*ite));
                    }
                    // Advances by width pixels, so the locked rows are taken to be exactly width
                    // pixels long.
                    ptr += bmp.Width;
                }
            }
            ImageOps.UnlockBitmap(bmp, data);
        }
        /// <summary>
        /// Fills bmp from width * height 4-byte values in the order WriteBitmapPixels produces. The
        /// finally block unlocks the bitmap even when the stream ends early and ReadUInt32 throws,
        /// leaving the pixels read so far in place.
        /// </summary>
        public static unsafe void ReadBitmapPixels(System.IO.BinaryReader file, Bitmap bmp)
        {
            BitmapData data = ImageOps.LockBitsSafe(bmp, ImageLockMode.ReadWrite);
            try
            {
                uint* ptr = (uint*)(data.Scan0.ToPointer());
                int width = bmp.Width;
                int height = bmp.Height;
                while (height-- > 0)
                {
                    for (uint* ite = ptr; ite < ptr + width; ite++)
                    {
                        *ite = file.ReadUInt32();
                    }
                    ptr += bmp.Width;
                }
            }
            finally
            {
                ImageOps.UnlockBitmap(bmp, data);
            }
        }
        /// <summary>
        /// Copies a width by height block from the start of image into retval, with its top-left
        /// corner at (x_offset, y_offset). Rows are width pixels long in the source and retWidth
        /// pixels long in the destination. The block must fit inside retval, because the loop
        /// copies with no clipping. Example: offsets (3, 2) with retWidth 100 put the first copied
        /// pixel at element 2 * 100 + 3 = 203.
        /// </summary>
        public static unsafe void CopyBlock(BitmapData image, BitmapData retval, int width, int height, int retWidth, int retHeight, int x_offset, int y_offset)
        {
            uint* begin, newbegin;
            int max_x;
            int retval_x, retval_height;
            uint* x, x2;
            System.IntPtr pixels = image.Scan0;
            begin = (uint*)pixels.ToPointer();
            // The destination starts at row y_offset of retval; x_offset is added to each row
            // below.
            newbegin = (uint*)((int*)retval.Scan0.ToPointer() + y_offset * retWidth);
            max_x = width;
            retval_x = retWidth;
            retval_height = height;
            while (retval_height-- > 0)
            {
                x2 = newbegin + x_offset;
                x = begin;
                while (x < begin + max_x)
                {
                    *x2 = *x;
                    x = (uint*)((long)x + 4);
                    x2 = (uint*)((long)x2 + 4);
                }
                // Both pointers move one row down in their own buffer, each by its own row length.
                begin += max_x;
                newbegin += retval_x;
            }
        }
        /// <summary>
        /// Sets all width * height pixels to newColor as a raw 32-bit value, so in an ARGB bitmap
        /// the top byte is alpha.
        /// </summary>
        public static unsafe void FillBitmap(Bitmap bmp, int newColor)
        {
            BitmapData data = LockBitsSafe(bmp, ImageLockMode.WriteOnly);
            uint* begin;
            begin = (uint*)data.Scan0.ToPointer();
            int finish = (bmp.Width * bmp.Height);
            while (begin < (uint*)data.Scan0.ToPointer() + finish)
            {
                uint* x = begin;
                begin = (uint*)((long)x + 4);
                *x = (uint)newColor;
            }
            UnlockBitmap(bmp, data);
        }
        /// <summary>
        /// Compares full 32-bit values, alpha included, so a color that differs only in alpha is
        /// left alone; 0x00FFFFFF does not match 0xFFFFFFFF.
        /// </summary>
        public static unsafe void ReplaceColor(Bitmap bmp, int filterColor, int newColor)
        {
            BitmapData data = LockBitsSafe(bmp, ImageLockMode.ReadWrite);
            uint* begin;
            begin = (uint*)data.Scan0.ToPointer();
            int finish = (bmp.Width * bmp.Height);
            while (begin < (uint*)data.Scan0.ToPointer() + finish)
            {
                uint* x = begin;
                begin = (uint*)((long)x + 4);
                if (*x == (uint)filterColor)
                {
                    *x = (uint)newColor;
                }
            }
            UnlockBitmap(bmp, data);
        }
        /// <summary>
        /// Draws a copyWidth by copyHeight rectangle of image, starting at (xFromOffset,
        /// yFromOffset), over retval at (xToOffset, yToOffset) using AlphaBlendPixels. Each
        /// destination value is pushed to command before it changes, and all changes share one
        /// group. Both rectangles must lie inside their buffers; width and retWidth are the row
        /// lengths in pixels.
        /// </summary>
        public static unsafe void BlendRegion(BitmapData image, BitmapData retval, int width, int height, int retWidth, int retHeight, int xFromOffset, int yFromOffset, int xToOffset, int yToOffset, int copyWidth, int copyHeight, UndoHistory command)
        {
            bool first_updated = true;
            int widthimage = width;
            int widthretval = retWidth;
            int height_left = copyHeight;
            uint* beginImage, beginretval;
            uint* x, x2;
            // Each start pointer points at the first row of its rectangle; the column offsets are
            // added inside the row loop.
            beginImage = (uint*)((int*)image.Scan0.ToPointer() + (yFromOffset) * widthimage);
            beginretval = (uint*)((int*)retval.Scan0.ToPointer() + (yToOffset) * widthretval);
            while (height_left-- > 0)
            {
                x = beginImage + xFromOffset;
                x2 = beginretval + xToOffset;
                while (x < beginImage + xFromOffset + copyWidth)
                {
                    // A source value of 0, with all channels including alpha at zero, is neither
                    // blended nor recorded.
                    if (*x != 0)
                    {
                        if (command != null)
                        {
                            // x2 - beginretval is the column in retval and already includes
                            // xToOffset. height_left was decremented already, so the first row
                            // gives yToOffset + copyHeight - (copyHeight - 1) - 1 = yToOffset.
                            command.Push((int)(x2 - beginretval), yToOffset + copyHeight - height_left - 1, (int)(*x2));
                        }
                        *x2 = (uint)AlphaBlendPixels((int)(*x2), (int)(*x));
                        // The group opens after the first changed pixel has been pushed. The check
                        // after the loops closes it only if something changed.
                        if (first_updated)
                        {
                            if (command != null)
                                command.BeginGroup();
                            first_updated = false;
                        }
                    }
                    x = (uint*)((long)x + 4);
                    x2 = (uint*)((long)x2 + 4);
                }
                beginImage += widthimage;
                beginretval += widthretval;
            }

            if (!first_updated && command!=null)
            {
                command.EndGroup();
            }
        }
        /// <summary>
        /// Follows the same walk and undo recording as BlendRegion, but each non-zero source value
        /// replaces the destination outright. A pixel with zero alpha but non-zero color bits is
        /// still copied.
        /// </summary>
        public static unsafe void CopyOpaquePixels(BitmapData image, BitmapData retval, int width, int height, int retWidth, int retHeight, int xFromOffset, int yFromOffset, int xToOffset, int yToOffset, int copyWidth, int copyHeight, UndoHistory command)
        {
            bool first_updated = true;
            int widthimage = width;
            int widthretval = retWidth;
            int height_left = copyHeight;
            uint* beginImage, beginretval;
            uint* x, x2;
            beginImage = (uint*)((int*)image.Scan0.ToPointer() + (yFromOffset) * widthimage);
            beginretval = (uint*)((int*)retval.Scan0.ToPointer() + (yToOffset) * widthretval);
            while (height_left-- > 0)
            {
                x = beginImage + xFromOffset;
                x2 = beginretval + xToOffset;
                while (x < beginImage + xFromOffset + copyWidth)
                {
                    if (*x != 0)
                    {
                        if (command != null)
                        {
                            command.Push((int)(x2 - beginretval), yToOffset + copyHeight - height_left - 1, (int)(*x2));
                        }
                        *x2 = *x;
                        if (first_updated)
                        {
                            if (command != null)
                                command.BeginGroup();
                            first_updated = false;
                        }
                    }
                    x = (uint*)((long)x + 4);
                    x2 = (uint*)((long)x2 + 4);
                }
                beginImage += widthimage;
                beginretval += widthretval;
            }

            if (!first_updated && command != null)
            {
                command.EndGroup();
            }
        }
        /// <summary>
        /// Copies all of source into target with its top-left corner at position, replacing target
        /// pixels alpha included. source must fit inside target at that position, since CopyBlock
        /// does no clipping.
        /// </summary>
        public static void OverlayAt(Bitmap source, Bitmap target, Point position)
        {
            BitmapData sourceData = LockBitsSafe(source, ImageLockMode.ReadOnly);
            BitmapData targetData = LockBitsSafe(target, ImageLockMode.ReadWrite);
            CopyBlock(sourceData, targetData, source.Width, source.Height, target.Width, target.Height, position.X, position.Y);
            UnlockBitmap(source, sourceData);
            UnlockBitmap(target, targetData);
        }
        /// <summary>
        /// Copies an image enlarged by the given scale, one block per pixel
        /// </summary>
        public static unsafe void PixelateInto(Bitmap original, Bitmap retval, int scale)
        {
            BitmapData source = LockBitsSafe(original, ImageLockMode.ReadOnly);
            BitmapData dest = LockBitsSafe(retval, ImageLockMode.ReadWrite);
            for (int x = 0; x < original.Width; x++)
            {
                for (int y = 0; y < original.Height; y++)
                {
                    int color = ReadPixelFromData(x, y, original.Width, original.Height, source);
                    // Source pixel (x, y) fills the scale by scale square at (x * scale, y *
                    // scale); with scale 3, pixel (2, 1) fills (6, 3) through (8, 5). retval must
                    // be at least scale times as wide and as tall as original.
                    PaintRegion(new Rectangle(x * scale, y * scale, scale, scale), dest, retval.Width, retval.Height, color, null);
                }
            }
            UnlockBitmap(original, source);
            UnlockBitmap(retval, dest);
        }

            /// <summary>
            /// Replaces the 4-connected area of desiredColor around (x, y), limited to updatable,
            /// with filledColor. It works in horizontal spans through a queue of seed points. Each
            /// filled pixel is pushed to command with desiredColor as its old value. The zoom,
            /// scale, scroll and progress bar arguments do not affect the result.
            /// </summary>
            public static void ScanlineFloodFill(UndoHistory command, Bitmap image, int x, int y, int desiredColor, int filledColor, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY, ToolStripProgressBar bar, System.Drawing.Rectangle updatable)
        {
            // Filling with the seed color would leave every filled pixel still matching, so spans
            // would be found again without end; returning early avoids that.
            if (desiredColor == filledColor)
            {
                return;
            }
            if (!MainForm.IsPointInRect(x, y, updatable))
                return;

            int first = 0;
            BitmapData image_data = LockBitsSafe(image, System.Drawing.Imaging.ImageLockMode.ReadWrite);
            int color = ReadPixelFromData(x, y, image.Width, image.Height, image_data);
            // The seed does not have desiredColor, so there is nothing to fill; the bitmap locked
            // above is unlocked before returning.
            if (color != desiredColor)
            {
                UnlockBitmap(image, image_data);
                return;
            }
            Queue<Point> points = new Queue<Point>();
            points.Enqueue(new Point(x, y));
            while (points.Count > 0)
            {
                Point point = points.Dequeue();
                Point west = point;
                // west and east stop on the first pixel that differs or lies outside updatable, so
                // the span to fill is the open range between them.
                while (MainForm.IsPointInRect(west.X, west.Y, updatable) && (ReadPixelFromData(west.X, west.Y, image.Width, image.Height, image_data) == desiredColor))
                {
                    west.X--;
                }

                Point east = point;
                while (MainForm.IsPointInRect(east.X, east.Y, updatable) && (ReadPixelFromData(east.X, east.Y, image.Width, image.Height, image_data) == desiredColor))
                {
                    east.X++;
                }
                for (int i = west.X + 1; i < east.X; i++)
                {
                    WritePixelToData(i, west.Y, image.Width, image.Height, image_data, filledColor);
                    // first counts filled pixels. The group opens on the second pixel, after the
                    // first has been pushed outside it, and closes after the loop only when more
                    // than one pixel was filled.
                    if (first++ == 1 && command != null) { command.BeginGroup(); }
                    if (command != null)
                        command.Push(i, west.Y, desiredColor);
                    // Neighbors above and below are queued while they still have desiredColor. A
                    // point can be queued more than once, but once its span is painted it no
                    // longer matches, so a later dequeue finds an empty span.
                    if (MainForm.IsPointInRect(i, west.Y - 1, updatable) && (ReadPixelFromData(i, west.Y - 1, image.Width, image.Height, image_data) == desiredColor))
                        points.Enqueue(new Point(i, west.Y - 1));

                    if (MainForm.IsPointInRect(i, west.Y + 1, updatable) && (ReadPixelFromData(i, west.Y + 1, image.Width, image.Height, image_data) == desiredColor))
                        points.Enqueue(new Point(i, west.Y + 1));
                }
            }
            UnlockBitmap(image, image_data);
            if (first > 1 && command != null) { command.EndGroup(); }
        }

        /// <summary>
        /// Fills from (x, y) in the mode's direction, as ScanlineFloodFill does, while marking in
        /// lastbits the span ends that stop on a pixel of another color. When the main fill covered
        /// more than one pixel, its group is taken back and desiredColor is rewritten at each
        /// removed position. The marked pixels are then painted with filledColor and pushed as a
        /// separate group.
        /// </summary>
        public static void FloodFillByMode(FillConnectivity mode, UndoHistory Command, Bitmap bmp, int x, int y, int desiredColor, int filledColor, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY, ToolStripProgressBar bar, Rectangle updatable)
        {
            if (desiredColor == filledColor)
            {
                return;
            }
            if (!MainForm.IsPointInRect(x, y, updatable))
                return;

            int first = 0;
            BitmapData data = LockBitsSafe(bmp, System.Drawing.Imaging.ImageLockMode.ReadWrite);
            int color = ReadPixelFromData(x, y, bmp.Width, bmp.Height, data);

            if (color != desiredColor)
            {
                UnlockBitmap(bmp, data);
                return;
            }
            Queue<Point> points = new Queue<Point>();
            // lastbits is indexed by x, then y, with one entry per pixel of bmp.
            bool[][] lastbits = new bool[bmp.Width][];
            //Last bits to flush off after
            for (int i = 0; i < bmp.Width; i++)
            {
                lastbits[i] = new bool[bmp.Height];
                for (int j = 0; j < bmp.Height; j++)
                {
                    lastbits[i][j] = false;
                }
            }
            points.Enqueue(new Point(x, y));
            while (points.Count > 0)
            {
                Point point = points.Dequeue();
                Point north = point;
                Point south = point;
                Point west = point;
                Point east = point;

                while (MainForm.IsPointInRect(north.X, north.Y, updatable) && (ReadPixelFromData(north.X, north.Y, bmp.Width, bmp.Height, data) == desiredColor))
                {
                    north.Y--;
                }

                while (MainForm.IsPointInRect(south.X, south.Y, updatable) && (ReadPixelFromData(south.X, south.Y, bmp.Width, bmp.Height, data) == desiredColor))
                {
                    south.Y++;
                }

                while (MainForm.IsPointInRect(west.X, west.Y, updatable) && (ReadPixelFromData(west.X, west.Y, bmp.Width, bmp.Height, data) == desiredColor))
                {
                    west.X--;
                }

                while (MainForm.IsPointInRect(east.X, east.Y, updatable) && (ReadPixelFromData(east.X, east.Y, bmp.Width, bmp.Height, data) == desiredColor))
                {
                    east.X++;
                }
                // FourWay fills horizontal spans and looks above and below each filled pixel.
                if (mode == FillConnectivity.FourWay)
                {
                    for (int i = west.X + 1; i < east.X; i++)
                    {
                        // An end is marked only when the scan stopped inside updatable, which
                        // means on a pixel of another color, not at the boundary.
                        if (MainForm.IsPointInRect(west.X, west.Y, updatable))
                            lastbits[west.X + 1][west.Y] = true;
                        if (MainForm.IsPointInRect(east.X, east.Y, updatable))
                            lastbits[east.X - 1][east.Y] = true;
                        WritePixelToData(i, west.Y, bmp.Width, bmp.Height, data, filledColor);
                        if (first++ == 1 && Command != null) { Command.BeginGroup(); }
                        if (Command != null)
                            Command.Push(i, west.Y, desiredColor);
                        if (MainForm.IsPointInRect(i, west.Y - 1, updatable) && (ReadPixelFromData(i, west.Y - 1, bmp.Width, bmp.Height, data) == desiredColor))
                            points.Enqueue(new Point(i, west.Y - 1));

                        if (MainForm.IsPointInRect(i, west.Y + 1, updatable) && (ReadPixelFromData(i, west.Y + 1, bmp.Width, bmp.Height, data) == desiredColor))
                            points.Enqueue(new Point(i, west.Y + 1));

                    }
                }
                else if (mode == FillConnectivity.EightWay)
                {
                    // EightWay fills the vertical span in column north.X from north.Y + 1 to
                    // south.Y - 1, and looks left and right of each filled pixel.
                    for (int i = north.Y + 1; i < south.Y; i++)
                    {
                        // As in the horizontal case, an end is marked only when the vertical scan
                        // stopped on a differently colored pixel inside updatable.
                        if (MainForm.IsPointInRect(north.X, north.Y, updatable))
                            lastbits[north.X][north.Y + 1] = true;
                        if (MainForm.IsPointInRect(south.X, south.Y, updatable))
                            lastbits[south.X][south.Y - 1] = true;
                        WritePixelToData(north.X, i, bmp.Width, bmp.Height, data, filledColor);
                        if (first++ == 1 && Command != null) { Command.BeginGroup(); }
                        if (Command != null)
                            Command.Push(north.X, i, desiredColor);
                        if (MainForm.IsPointInRect(north.X - 1, i, updatable) && (ReadPixelFromData(north.X - 1, i, bmp.Width, bmp.Height, data) == desiredColor))
                            points.Enqueue(new Point(north.X - 1, i));

                        if (MainForm.IsPointInRect(north.X + 1, i, updatable) && (ReadPixelFromData(north.X + 1, i, bmp.Width, bmp.Height, data) == desiredColor))
                            points.Enqueue(new Point(north.X + 1, i));

                    }
                }
            }
            // The group was opened only once more than one pixel had been filled, so it is closed
            // and taken through TakeGroup only then. desiredColor is restored at each position
            // listed in remove.
            if (first > 1 && Command != null)
            {
                Command.EndGroup();
                LinkedList<UndoHistory.Delta> remove;
                LinkedList<int> add;
                Command.TakeGroup(out remove, out add);
                foreach (UndoHistory.Delta line in remove)
                {
                    WritePixelToData(line.X, line.Y, bmp.Width, bmp.Height, data, desiredColor);
                }
            }

            {
                // The marked pixels get their own group. It opens after the first of them is
                // pushed and closes only if at least one was marked.
                bool first_update = false;
                {
                    for (int px = 0; px < bmp.Width; px++)
                    {
                        for (int py = 0; py < bmp.Height; py++)
                        {
                            if (lastbits[px][py])
                            {
                                WritePixelToData(px, py, bmp.Width, bmp.Height, data, filledColor);
                                if (Command != null)
                                {
                                    Command.Push(px, py, desiredColor);
                                    if (!first_update)
                                    {
                                        Command.BeginGroup();
                                        first_update = true;
                                    }
                                }
                            }
                        }
                    }
                    if (Command != null)
                    {
                        if (first_update)
                        {
                            Command.EndGroup();
                        }
                    }
                }
            }
            UnlockBitmap(bmp, data);
        }
        /// <summary>
        /// Selects the branch FloodFillByMode takes: FourWay fills horizontal spans and EightWay
        /// fills vertical ones.
        /// </summary>
        public enum FillConnectivity
        {
            FourWay = 0,
            EightWay = 1
        }

    }
}
