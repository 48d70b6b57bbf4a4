/*
 * Keeps a list of colour pages, each padded to colorCount entries with Magenta as the blank
 * marker, and shows the current page as a two-column grid of Direct3D swatch textures, with
 * previous and next arrows below it and the selected colour above it. RebuildTextures turns the
 * current page into textures, and HandleMouseDown and Load call it after changing the page or its
 * colours. HandleMouseDown maps a click to a slot and then selects, paints, turns the page or
 * opens a picker dialog. A bitmap view lays the same page out as vertical bands below an 8-row
 * marker strip. Save and Load stream every page as ARGB integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;
namespace App
{
    public class PaletteEditor
    {
        /// <summary>
        /// These are the colour pages, and CurrentPalette indexes the one shown. Each page built
        /// here holds exactly colorCount entries, and the band mapping, the hit test and Load's
        /// fixed read count all rely on that.
        /// </summary>
        private List<List<System.Drawing.Color>> palettes;
        /// <summary>
        /// Holds one texture per colour of the current page, in page order; Draw places texture i
        /// at column i % 2, row i / 2.
        /// </summary>
        private List<Microsoft.DirectX.Direct3D.Texture> swatchTextures;
        public int CurrentPalette;
        private int swatchWidth;
        private int swatchHeight;
        private int originX;
        private int originY;
        private int panelWidth;
        private int panelHeight;
        private Microsoft.DirectX.Direct3D.Device device;
        /// <summary>
        /// Index of the chosen slot in the current page, or -1 when the custom colour from
        /// SetCustomColor is chosen.
        /// </summary>
        public int SelectedSwatch;
        private System.Drawing.Color customColor;
        private Microsoft.DirectX.Direct3D.Texture customColorTexture;
        private Microsoft.DirectX.Direct3D.Texture previousArrowTexture;
        private Microsoft.DirectX.Direct3D.Texture nextArrowTexture;
        private MainForm mainForm;
        /// <summary>
        /// Entries per page; it is also the number of bands in the bitmap view and of colour slots
        /// in the grid, with slots colorCount and colorCount + 1 used by the two arrows.
        /// </summary>
        public int colorCount = 32;
        public int MaxPaletteSize = 1024;
        /// <summary>
        /// Appends 17 fixed colours and then Magenta up to colorCount. It appends rather than
        /// clears, so it expects an empty page, which is what the constructor passes it.
        /// </summary>
        public void LoadDefaultColors(int paletteIndex)
        {
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(255, 255, 255));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(0, 0, 0));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(255, 0, 0));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(0, 255, 0));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(0, 0, 255));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(255, 255, 0));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(0, 255, 255));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(255, 0, 255));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(160, 255, 0));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(0, 160, 255));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(255, 0, 160));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(160, 160, 255));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(255, 160, 160));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(160, 255, 160));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(255, 160, 255));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(255, 255, 160));
            palettes[paletteIndex].Add(System.Drawing.Color.FromArgb(160, 255, 255));

            while (palettes[paletteIndex].Count < colorCount)
            {
                palettes[paletteIndex].Add(System.Drawing.Color.Magenta);
            }
        }
        /// <summary>
        /// Appends Magenta, the blank marker IsEmptyColumn looks for, until the page holds
        /// colorCount entries; a page already that long is left unchanged.
        /// </summary>
        public void PadPalette(int paletteIndex)
        {
            while (palettes[paletteIndex].Count < colorCount)
            {
                palettes[paletteIndex].Add(System.Drawing.Color.Magenta);
            }
        }
        /// <summary>
        /// Sets the grid geometry from the panel box, starts with one page of default colours, and
        /// creates blank arrow textures the size of one swatch.
        /// </summary>
        public PaletteEditor(Microsoft.DirectX.Direct3D.Device targetDevice, int left, int top, int width, int height, MainForm owner)
        {
            mainForm = owner;
            originX = left;
            this.originY = top;
            panelWidth = width;
            this.panelHeight = height;
            device = targetDevice;
            palettes = new List<List<System.Drawing.Color>>();
            palettes.Add(new List<System.Drawing.Color>());
            swatchTextures = new List<Microsoft.DirectX.Direct3D.Texture>();
            this.SelectedSwatch = 0;
            // Half the panel width, so two swatches fill a row.
            swatchWidth = width / 2;
            // Integer division comes first: height 330 gives 330 / 32 = 10, times 2 is 20, so the
            // colorCount / 2 rows fill 320 pixels and the rest is dropped.
            swatchHeight = height / colorCount * 2;
            CurrentPalette = 0;
            this.LoadDefaultColors(CurrentPalette);
            // The arrow textures start as blank bitmaps and RebuildTextures draws the arrow pixels
            // into them, so both must exist before the call at the end.
            System.Drawing.Bitmap previousBitmap;
            previousBitmap = new System.Drawing.Bitmap(swatchWidth, swatchHeight);
            previousArrowTexture = new Microsoft.DirectX.Direct3D.Texture(targetDevice, previousBitmap, 0, Microsoft.DirectX.Direct3D.Pool.Managed);
            System.Drawing.Bitmap nextBitmap;
            nextBitmap = new System.Drawing.Bitmap(swatchWidth, swatchHeight);
            nextArrowTexture = new Microsoft.DirectX.Direct3D.Texture(targetDevice, nextBitmap, 0, Microsoft.DirectX.Direct3D.Pool.Managed);
            previousBitmap.Dispose();
            nextBitmap.Dispose();
            this.RebuildTextures();
        }
        /// <summary>
        /// Returns the custom colour when SelectedSwatch is -1, otherwise the current page's entry
        /// at that slot.
        /// </summary>
        public System.Drawing.Color GetSelectedColor()
        {
            if (this.SelectedSwatch == -1)
                return customColor;
            return palettes[CurrentPalette][this.SelectedSwatch];
        }
        /// <summary>
        /// Selects the custom colour and builds its single texture the same way RebuildTextures
        /// builds a swatch. The previous texture is disposed first so that replacing the colour
        /// does not keep two.
        /// </summary>
        public void SetCustomColor(int argb)
        {
            if (customColorTexture != null)
                customColorTexture.Dispose();
            this.SelectedSwatch = -1;
            customColor = System.Drawing.Color.FromArgb(argb);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(swatchWidth, swatchHeight);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
            System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(customColor);
            graphics.FillRectangle(fill, new System.Drawing.Rectangle(0, 0, swatchWidth, swatchHeight));
            // Magenta shifted by 5 per channel gives a border of 250, 5, 250.
            System.Drawing.Color borderColor = System.Drawing.Color.FromArgb(System.Drawing.Color.Magenta.R - 5, System.Drawing.Color.Magenta.G + 5, System.Drawing.Color.Magenta.B - 5);
            System.Drawing.SolidBrush borderBrush = new System.Drawing.SolidBrush(borderColor);
            System.Drawing.Pen border = new System.Drawing.Pen(borderBrush, 1F);
            // The outline rectangle is one pixel smaller than the bitmap because DrawRectangle
            // covers width + 1 pixels; the smaller size keeps the right and bottom edges inside
            // the bitmap.
            graphics.DrawRectangle(border, new System.Drawing.Rectangle(0, 0, swatchWidth - 1, swatchHeight - 1));
            border.Dispose();
            borderBrush.Dispose();
            fill.Dispose();
            graphics.Dispose();
            customColorTexture = new Microsoft.DirectX.Direct3D.Texture(device, bitmap, 0, Microsoft.DirectX.Direct3D.Pool.Managed);
            bitmap.Dispose();
        }
        /// <summary>
        /// Clamps hue to 0 to 359 and saturation and lightness to 0 to 100, then applies the
        /// lightness-based chroma formula. Chroma comes from lightness and saturation, a secondary
        /// component from the hue's 60-degree sector, and an offset is added to all three channels.
        /// Example: 120, 100, 50 gives chroma 1, huePrime 2 and secondary 0; the 2 to 3 branch sets
        /// green to 1, the offset is 0, and the result is opaque 0, 255, 0.
        /// </summary>
        public int HsvToArgb(double hue, double saturation, double lightness)
        {
            if (hue < 0) hue = 0;
            if (saturation < 0) saturation = 0;
            if (lightness < 0) lightness = 0;
            // Hue 360 is pulled down to 359 so huePrime stays below 6, and the final else branch
            // covers the last sector from 5 upward.
            if (hue >= 360) hue = 359;
            if (saturation > 100) saturation = 100;
            if (lightness > 100) lightness = 100;
            saturation = saturation / 100d;
            lightness = lightness / 100d;
            double chroma = (1 - Math.Abs(2 * lightness - 1)) * saturation;
            double huePrime = hue / 60;
            double secondary = chroma * (1 - Math.Abs(huePrime % 2 - 1));
            double red = 0, green = 0, blue = 0;
            if (huePrime >= 0 && huePrime < 1)
            {
                red = chroma;
                green = secondary;
            }
            else if (huePrime >= 1 && huePrime < 2)
            {
                red = secondary;
                green = chroma;
            }
            else if (huePrime >= 2 && huePrime < 3)
            {
                green = chroma;
                blue = secondary;
            }
            else if (huePrime >= 3 && huePrime < 4)
            {
                green = secondary;
                blue = chroma;
            }
            else if (huePrime >= 4 && huePrime < 5)
            {
                red = secondary;
                blue = chroma;
            }
            else
            {
                red = chroma;
                blue = secondary;
            }
            // Each channel is shifted by lightness minus half the chroma, scaled to 0 to 255 and
            // floored; any negative result is raised to 0 below.
            double offset = lightness - chroma / 2;
            red = red + offset;
            green = green + offset;
            blue = blue + offset;
            red = red * 255;
            green = green * 255;
            blue = blue * 255;
            red = Math.Floor(red);
            green = Math.Floor(green);
            blue = Math.Floor(blue);
            if (red < 0)
                red = 0;
            if (green < 0)
                green = 0;
            if (blue < 0)
                blue = 0;
            return System.Drawing.Color.FromArgb(255, (int)red, (int)green, (int)blue).ToArgb();
        }
        /// <summary>
        /// Converts the other way from HsvToArgb using the same lightness-based model. Lightness is
        /// the mean of the largest and smallest channel, and saturation is delta over 1 - |2L - 1|.
        /// Example: 255, 0, 128 gives max red and delta 1, hue (0 - 0.502) % 6 = -0.502, times 60
        /// is -30.1, plus 360 is about 329.9, with lightness 50 and saturation 100.
        /// </summary>
        public void RgbToHsv(double red, double green, double blue, out double hue, out double saturation, out double lightness)
        {
            // Red, green and blue will be on a scale between 0 and 255
            // Returns hue between 0 and 360, saturation and lightness between 0 and 100.
            if (red < 0)
                red = 0;
            if (green < 0)
                green = 0;
            if (blue < 0)
                blue = 0;
            if (red > 255)
                red = 255;
            if (green > 255)
                green = 255;
            if (blue > 255)
                blue = 255;
            red = red / 255;
            green = green / 255;
            blue = blue / 255;
            double max, min;
            max = (red > green) ? red : green;
            max = (max > blue) ? max : blue;
            min = (red < green) ? red : green;
            min = (min < blue) ? min : blue;
            double delta = max - min;
            // Grey input has no hue or saturation. Testing delta first keeps the hue divisions off
            // zero, and lightness of 0 or 100, the saturation divisor's zero, only occurs when
            // delta is 0.
            if (delta == 0)
                hue = 0;
            else if (max == red)
                hue = ((green - blue) / delta) % 6;
            else if (max == green)
                hue = (blue - red) / delta + 2;
            else
                hue = (red - green) / delta + 4;
            hue = hue * 60;
            // C# % keeps the sign of the dividend, so the red branch can give a negative hue;
            // adding 360 brings it back into range.
            if (hue < 0)
                hue = hue + 360;
            lightness = (max + min) / 2;
            if (delta == 0)
                saturation = 0;
            else
                saturation = delta / (1 - Math.Abs(2 * lightness - 1));
            saturation = saturation * 100;
            lightness = lightness * 100;
        }
        /// <summary>
        /// Draws the current page as colorCount vertical bands from row 8 down, leaving rows 0 to 7
        /// for DrawMarker. Pixel x falls in band (x * colorCount) / width: with width 320 each band
        /// is 10 pixels, so x 25 maps to 800 / 320 = 2. The page must hold at least colorCount
        /// entries, because the highest band index is colorCount - 1.
        /// </summary>
        public System.Drawing.Bitmap RenderPalette(int width, int height, int selected)
        {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height);
            BitmapData data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.WriteOnly);
            for (int y = 8; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    System.Drawing.Color color = palettes[CurrentPalette][(x * colorCount) / width];
                    ImageOps.WritePixelToData(x, y, width, height, data, color.ToArgb());
                }
            }
            // DrawMarker takes its own lock on the same bitmap, so this lock is released first.
            ImageOps.UnlockBitmap(bitmap, data);
            this.DrawMarker(bitmap, selected);
            return bitmap;
        }
        /// <summary>
        /// Reads the colour of a band from row 8, the first row below the marker strip, at the left
        /// edge of that band. The edge is rounded up, the first x that RenderPalette maps to the
        /// band: width 469 and column 2 give 30.
        /// </summary>
        public System.Drawing.Color SampleColor(System.Drawing.Bitmap bitmap, int column)
        {
            BitmapData data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.ReadOnly);
            int argb = ImageOps.ReadPixelFromData((column * bitmap.Width + colorCount - 1) / colorCount, 8, bitmap.Width, bitmap.Height, data);
            ImageOps.UnlockBitmap(bitmap, data);
            return System.Drawing.Color.FromArgb(argb);
        }
        /// <summary>
        /// Recolours one band in place below the marker strip, using RenderPalette's x-to-band
        /// mapping, and returns the bitmap it was given. A column outside 0 to colorCount - 1
        /// matches no pixel and leaves the bitmap as it was.
        /// </summary>
        public System.Drawing.Bitmap PaintColumn(System.Drawing.Bitmap bitmap, int column, System.Drawing.Color color)
        {
            BitmapData data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.WriteOnly);
            for (int y = 8; y < bitmap.Height; ++y)
            {
                for (int x = 0; x < bitmap.Width; ++x)
                {
                    int index = (x * colorCount) / bitmap.Width;
                    if (index == column)
                    {
                        ImageOps.WritePixelToData(x, y, bitmap.Width, bitmap.Height, data, color.ToArgb());
                    }
                }
            }
            ImageOps.UnlockBitmap(bitmap, data);
            return bitmap;
        }
        /// <summary>
        /// Copies each band's colour back into the current page by visiting every pixel from row 8
        /// down. Rows are the outer loop and x the inner one, so the last pixel visited, the band's
        /// rightmost pixel in the bottom row, sets the entry. A bitmap of 8 rows or fewer changes
        /// nothing. The page must already have colorCount entries, since entries are replaced, not
        /// added.
        /// </summary>
        public void ReadPaletteFromBitmap(System.Drawing.Bitmap bitmap)
        {
            BitmapData data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.ReadOnly);
            for (int y = 8; y < bitmap.Height; ++y)
            {
                for (int x = 0; x < bitmap.Width; ++x)
                {
                    int index = (x * colorCount) / bitmap.Width;
                    int argb = ImageOps.ReadPixelFromData(x, y, bitmap.Width, bitmap.Height, data);
                    palettes[CurrentPalette][index] = System.Drawing.Color.FromArgb(argb);
                }
            }
            ImageOps.UnlockBitmap(bitmap, data);
        }
        /// <summary>
        /// Clears the 8-row strip to transparent and draws a downward arrow above the band's
        /// centre. The stem runs down all 8 rows at x = (int)((column + 0.5) * width / colorCount),
        /// and the arrow is widened to 5 pixels on row 5 and 3 pixels on row 6. With width 320 and
        /// column 2, x is 25.
        /// </summary>
        public void DrawMarker(System.Drawing.Bitmap bitmap, int column)
        {
            int index = column;
            BitmapData data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.WriteOnly);
            // Clearing first erases the marker of any earlier selection before the new one is
            // drawn.
            ImageOps.PaintRegion(new System.Drawing.Rectangle(0, 0, bitmap.Width, 8), data, bitmap.Width, bitmap.Height, System.Drawing.Color.Transparent.ToArgb(), null);
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), (0), bitmap.Width, this.panelHeight, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), (1), bitmap.Width, this.panelHeight, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), (2), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), (3), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), 4, bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), 5, bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), (3), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), 6, bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), (2), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), 7, bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), (1), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), (5), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)) + 1, (5), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)) - 1, (5), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)) + 2, (5), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)) - 2, (5), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), 6, bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)) + 1, (6), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)) - 1, (6), bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.WritePixelToData(((int)((index + 0.5) * bitmap.Width / colorCount)), 7, bitmap.Width, bitmap.Height, data, System.Drawing.Color.Black.ToArgb());
            ImageOps.UnlockBitmap(bitmap, data);
        }
        /// <summary>
        /// Replaces every swatch texture with a new one built from the current page, so after each
        /// call the texture list matches the page. It then draws the arrow shapes into the two
        /// arrow textures in place.
        /// </summary>
        public void RebuildTextures()
        {
            // Each old texture is disposed before the list is cleared, so its resources are
            // released rather than dropped with the list entry.
            foreach (Microsoft.DirectX.Direct3D.Texture texture in swatchTextures)
            {
                texture.Dispose();
            }
            swatchTextures.Clear();
            foreach (System.Drawing.Color color in palettes[CurrentPalette])
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(swatchWidth, swatchHeight);
                System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
                System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(color);
                graphics.FillRectangle(fill, new System.Drawing.Rectangle(0, 0, swatchWidth, swatchHeight));
                System.Drawing.Color borderColor = System.Drawing.Color.FromArgb(System.Drawing.Color.Magenta.R - 5, System.Drawing.Color.Magenta.G + 5, System.Drawing.Color.Magenta.B - 5);
                System.Drawing.SolidBrush borderBrush = new System.Drawing.SolidBrush(borderColor);
                System.Drawing.Pen border = new System.Drawing.Pen(borderBrush, 1F);
                graphics.DrawRectangle(border, new System.Drawing.Rectangle(0, 0, swatchWidth - 1, swatchHeight - 1));
                border.Dispose();
                borderBrush.Dispose();
                fill.Dispose();
                graphics.Dispose();
                Microsoft.DirectX.Direct3D.Texture swatchTexture = new Microsoft.DirectX.Direct3D.Texture(device, bitmap, 0, Microsoft.DirectX.Direct3D.Pool.Managed);
                bitmap.Dispose();
                swatchTextures.Add(swatchTexture);
            }
            {
                // The left arrow has a shaft on the centre row from x - 4 to x + 2, relative to
                // the swatch centre. Its head narrows from 7 pixels tall at x - 1 to a single tip
                // pixel at x - 4. Redrawing the same pixels on each rebuild leaves the shape
                // unchanged.
                IntPtr bits = ImageOps.LockTextureData(previousArrowTexture, ImageLockMode.ReadWrite);
                ImageOps.WritePixelAt(((2) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((1) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((0) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-1) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-2) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-3) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-4) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-3) + swatchWidth / 2), ((1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-2) + swatchWidth / 2), ((1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-1) + swatchWidth / 2), ((1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-2) + swatchWidth / 2), ((2) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-1) + swatchWidth / 2), ((2) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-1) + swatchWidth / 2), ((3) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-3) + swatchWidth / 2), ((-1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-2) + swatchWidth / 2), ((-1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-1) + swatchWidth / 2), ((-1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-2) + swatchWidth / 2), ((-2) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-1) + swatchWidth / 2), ((-2) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-1) + swatchWidth / 2), ((-3) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.UnlockTexture(previousArrowTexture);
                // The right arrow mirrors the left one around the centre column, with its tip at x
                // + 4.
                bits = ImageOps.LockTextureData(nextArrowTexture, ImageLockMode.ReadWrite);
                ImageOps.WritePixelAt(((-2) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((-1) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((0) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((1) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((2) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((3) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((4) + swatchWidth / 2), swatchHeight / 2, swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((3) + swatchWidth / 2), ((1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((2) + swatchWidth / 2), ((1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((1) + swatchWidth / 2), ((1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((2) + swatchWidth / 2), ((2) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((1) + swatchWidth / 2), ((2) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((1) + swatchWidth / 2), ((3) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((3) + swatchWidth / 2), ((-1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((2) + swatchWidth / 2), ((-1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((1) + swatchWidth / 2), ((-1) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((2) + swatchWidth / 2), ((-2) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((1) + swatchWidth / 2), ((-2) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.WritePixelAt(((1) + swatchWidth / 2), ((-3) + swatchHeight / 2), swatchWidth, swatchHeight, bits, System.Drawing.Color.Black.ToArgb());
                ImageOps.UnlockTexture(nextArrowTexture);
            }
        }
        public System.Drawing.Color GetColor(int index)
        {
            return palettes[CurrentPalette][index];
        }
        /// <summary>
        /// Opens the picker modally for a slot of the current page and disposes it once it closes.
        /// -1, the custom colour's index, is mapped to slot 0 so the dialog always receives a page
        /// index.
        /// </summary>
        public void ShowColorDialog(int index)
        {
            if (index == -1)
                index = 0;
            ColorPickerForm dialog = new ColorPickerForm(index, this);
            dialog.ShowDialog();
            dialog.Dispose();
        }
        /// <summary>
        /// Reports whether a page counts as blank: true if every entry is Magenta, and also if the
        /// page has no entries or paletteIndex is at or past the end of the list.
        /// </summary>
        public bool IsEmptyColumn(int paletteIndex)
        {
            if (paletteIndex < palettes.Count)
            {
                for (int i = 0; i < palettes[paletteIndex].Count; i++)
                {
                    if (palettes[paletteIndex][i] != System.Drawing.Color.Magenta)
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Turns a click into a grid slot and acts on it, returning true when the click was
        /// handled. The accepted area is two swatches wide and one swatch row taller than the
        /// panel, and that extra row holds the arrows. The slot is row * 2 + column: with swatches
        /// 40 by 20, a click at local 50, 45 is row 2, column 1, slot 5.
        /// </summary>
        public bool HandleMouseDown(int mouseX, int mouseY, System.Windows.Forms.MouseButtons button, int extraX, int extraY, bool paint)
        {
            int localX = mouseX - originX;
            int localY = mouseY - this.originY;
            if (localX < 0 || localX >= swatchWidth * 2 || localY < 0 || localY >= this.panelHeight + swatchHeight)
                return false;
            int slot = ((localY / swatchHeight) * 2) + (localX / swatchWidth);
            // A panel height that is not a multiple of swatchHeight lets clicks fall past the
            // arrow slots: height 330 with swatchHeight 20 accepts y up to 349, which is row 17
            // and slots 34 and 35, and this check rejects them.
            if (slot >= this.colorCount + 2)
                return false;
            // Slot colorCount is the previous arrow. On page 0 nothing changes, but the click
            // still counts as handled. Otherwise a blank current page is removed before stepping
            // back, and the index lands on the page before it either way.
            if (slot == colorCount)
            {
                if (CurrentPalette == 0)
                    return true;
                if (this.IsEmptyColumn(CurrentPalette))
                    palettes.RemoveAt(CurrentPalette);
                CurrentPalette--;
                this.RebuildTextures();
                return true;
            }
            else if (slot == colorCount + 1)
            {
                // For the next arrow, a blank page is removed and the index stays, now pointing at
                // the page after it; a non-blank page steps forward. For example, with one filled
                // page, next moves to index 1 and appends a blank page. Pressing next again
                // removes that blank page, and since index 1 is now past the end, a new blank page
                // is appended.
                if (this.IsEmptyColumn(CurrentPalette))
                {
                    palettes.RemoveAt(CurrentPalette);
                }
                else
                {
                    CurrentPalette++;
                }
                if (CurrentPalette >= palettes.Count)
                {
                    palettes.Add(new List<System.Drawing.Color>());
                    this.PadPalette(CurrentPalette);
                }
                this.RebuildTextures();
                return true;
            }
            else if (button == System.Windows.Forms.MouseButtons.Left)
            {
                // In paint mode a left click writes the selected colour, which may be the custom
                // one, into the slot; otherwise it only selects the slot.
                if (paint)
                {
                    palettes[CurrentPalette][slot] = this.GetSelectedColor();
                    this.RebuildTextures();
                }
                else
                    this.SelectedSwatch = slot;
                return true;
            }
            else if (button == System.Windows.Forms.MouseButtons.Right)
            {
                // A right click opens the picker for a colour slot. ResumeUi is called only when
                // SuspendUi returned true. Textures are rebuilt afterwards so that any change the
                // dialog made to the page is shown.
                if (slot < palettes[CurrentPalette].Count)
                {
                    bool wasSuspended = mainForm.SuspendUi();
                    this.ShowColorDialog(slot);
                    if (wasSuspended)
                        mainForm.ResumeUi();
                }
                this.RebuildTextures();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Draws the grid first, then the selected colour one swatch height plus 2 pixels above the
        /// grid. The arrows go last, in the row after the final swatch and 2 pixels lower, with the
        /// next arrow 2 pixels right of the second column. offsetY shifts everything vertically.
        /// </summary>
        public void Draw(Microsoft.DirectX.Direct3D.Sprite sprite, int offsetX, int offsetY)
        {
            for (int i = 0; i < swatchTextures.Count; ++i)
            {
                Microsoft.DirectX.Direct3D.Texture texture = swatchTextures[i];
                sprite.Draw2D(texture, new System.Drawing.Rectangle(0, 0, swatchWidth, swatchHeight), new System.Drawing.SizeF(swatchWidth, swatchHeight), new System.Drawing.PointF((float)(originX + (i % 2) * swatchWidth), (float)(offsetY + this.originY + ((i / 2) * swatchHeight))), System.Drawing.Color.White);
            }
            Microsoft.DirectX.Direct3D.Texture selectedTexture;
            if (this.SelectedSwatch == -1)
                selectedTexture = customColorTexture;
            else
                selectedTexture = swatchTextures[this.SelectedSwatch];
            // The custom texture stays null until SetCustomColor first runs, so before then a -1
            // selection draws nothing above the grid.
            if (selectedTexture != null)
                sprite.Draw2D(selectedTexture, new System.Drawing.Rectangle(0, 0, swatchWidth, swatchHeight), new System.Drawing.SizeF(swatchWidth, swatchHeight), new System.Drawing.PointF((float)(originX), (float)(offsetY + this.originY) - swatchHeight - 2), System.Drawing.Color.White);
            // Count * swatchHeight / 2 is the grid's height at two textures per row: 32 swatches
            // of height 20 put the arrows 320 + 2 pixels below the grid top.
            sprite.Draw2D(previousArrowTexture, new System.Drawing.Rectangle(0, 0, swatchWidth, swatchHeight), new System.Drawing.SizeF(swatchWidth, swatchHeight), new System.Drawing.PointF(originX, offsetY + this.originY + 2 + swatchTextures.Count * swatchHeight / 2), System.Drawing.Color.White);
            sprite.Draw2D(nextArrowTexture, new System.Drawing.Rectangle(0, 0, swatchWidth, swatchHeight), new System.Drawing.SizeF(swatchWidth, swatchHeight), new System.Drawing.PointF(originX + swatchWidth + 2, offsetY + this.originY + 2 + swatchTextures.Count * swatchHeight / 2), System.Drawing.Color.White);
        }
        /// <summary>
        /// Writes the page count and SelectedSwatch as Int32 values, then every entry of every page
        /// in order as an ARGB Int32. Load reads back colorCount values per page and finds no
        /// per-page length in the stream, so pages must keep exactly colorCount entries. Two pages
        /// take 4 + 4 + 2 * 32 * 4 = 264 bytes.
        /// </summary>
        public void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(palettes.Count);
            writer.Write(this.SelectedSwatch);
            foreach (List<System.Drawing.Color> palette in palettes)
            {
                foreach (System.Drawing.Color color in palette)
                    writer.Write(color.ToArgb());
            }
        }
        public void Load(System.IO.BinaryReader reader)
        {
            // The loaded document starts on its first page; a count of zero leaves no page to draw.
            palettes.Clear();
            CurrentPalette = 0;
            int count = reader.ReadInt32();
            // The selection is restored as stored, so a saved -1 again selects the custom colour
            // held in memory, which the stream does not carry.
            this.SelectedSwatch = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                palettes.Add(new List<System.Drawing.Color>());
                for (int j = 0; j < colorCount; j++)
                    palettes[i].Add(System.Drawing.Color.FromArgb(reader.ReadInt32()));
            }
            // The textures follow the newly loaded first page.
            this.RebuildTextures();
        }
    }
}
