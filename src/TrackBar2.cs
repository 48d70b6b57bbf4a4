/*
 * Draws and drives a pair of canvas scroll bars as Direct3D textures. For each axis it keeps a
 * range, position, page and step as uint values in canvas units. BuildTextures recomputes these
 * from the canvas size, scroll and scale, clamps the position and redraws both textures as a black
 * frame with a white thumb outline; DrawTextures draws them. HandleMouse hit-tests with its own
 * fixed layout, updates scroll through ref parameters, rebuilds the textures and refreshes the
 * SpriteStrip. Drag state carries between calls: action 1 on a thumb starts a drag, action 3 moves
 * it and action 2 ends it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.DirectX.Direct3D;

namespace App
{
    internal class TrackBar2
    {
        /// <summary>
        /// Before any build, range and page are uint.MaxValue and position is 0, so a thumb would
        /// cover the whole track. The step 42949672 is one hundredth of uint.MaxValue. The textures
        /// are forgotten, not disposed.
        /// </summary>
        public void ResetState()
        {
            this.verticalRange = uint.MaxValue;
            this.verticalPosition = 0u;
            this.verticalPage = uint.MaxValue;
            this.verticalStep = 42949672u;
            this.horizontalRange = uint.MaxValue;
            this.horizontalPosition = 0u;
            this.horizontalPage = uint.MaxValue;
            this.horizontalStep = 42949672u;
            this.horizontalTexture = null;
            this.verticalTexture = null;
        }
        
        public TrackBar2()
        {
            this.ResetState();
        }

        /// <summary>
        /// The page is the visible span, width / scale. For example, width 800 at scale 2 gives a
        /// page of 400 against a range of 800. After any build the step is 1.
        /// </summary>
        public void BuildTextures(Microsoft.DirectX.Direct3D.Device device, int width, int height, double zoomX, double zoomY, int scrollX, int scrollY, double scaleX, double scaleY)
        {
            this.horizontalPosition = (uint)scrollX;
            this.verticalPosition = (uint)scrollY;
            this.horizontalRange = (uint)width;
            this.horizontalPage = (uint)((double)width / scaleX);
            this.horizontalStep = 1u;
            // This clamps the position so the page ends at the range. For example, range 200, page
            // 100 and position 150 becomes 100. A page larger than the range starts at 0.
            if (this.horizontalPosition + this.horizontalPage > this.horizontalRange)
            {
                this.horizontalPosition = this.horizontalPage > this.horizontalRange ? 0u : this.horizontalRange - this.horizontalPage;
            }
            this.verticalRange = (uint)height;
            this.verticalPage = (uint)((double)height / scaleY);
            this.verticalStep = 1u;
            if (this.verticalPosition + this.verticalPage > this.verticalRange)
            {
                this.verticalPosition = this.verticalPage > this.verticalRange ? 0u : this.verticalRange - this.verticalPage;
            }
            // Old textures are disposed before new ones are made, and a full garbage collection
            // follows each disposal.
            if (this.horizontalTexture != null)
            {
                this.horizontalTexture.Dispose();
                this.horizontalTexture = null;
                GC.Collect();
            }
            if (this.verticalTexture != null)
            {
                this.verticalTexture.Dispose();
                this.verticalTexture = null;
                GC.Collect();
            }
            // The horizontal texture is canvas width * zoom wide and 12 tall. The frame is black
            // on rows 0 and 11 and on the first and last columns.
            int textureWidth = (int)((double)width * zoomX);
            int textureHeight = 12;
            Texture texture = new Texture(device, textureWidth, textureHeight, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
            IntPtr bits = ImageOps.LockTextureData(texture, ImageLockMode.ReadWrite);
            for (int i = 0; i < textureWidth; i++)
            {
                ImageOps.WritePixelAt(i, 0, textureWidth, textureHeight, bits, Color.Black.ToArgb());
                ImageOps.WritePixelAt(i, textureHeight - 1, textureWidth, textureHeight, bits, Color.Black.ToArgb());
            }
            for (int j = 0; j < textureHeight; j++)
            {
                ImageOps.WritePixelAt(0, j, textureWidth, textureHeight, bits, Color.Black.ToArgb());
                ImageOps.WritePixelAt(textureWidth - 1, j, textureWidth, textureHeight, bits, Color.Black.ToArgb());
            }
            // Thumb coordinates scale position and page by textureWidth / range, using 64-bit
            // products so large values do not overflow int. Example: texture 800, range 400,
            // position 100 and page 200 give thumbX 200 and width 400.
            int thumbX = (int)((long)textureWidth * (long)((ulong)this.horizontalPosition) / (long)((ulong)this.horizontalRange));
            int thumbY = 0;
            int thumbWidth = (int)((long)textureWidth * (long)((ulong)this.horizontalPage) / (long)((ulong)this.horizontalRange));
            int thumbHeight = 12;
            // The thumb outline is white on rows 1 and 10 and on its first and last columns over
            // the full height, overwriting the black frame at those columns.
            for (int k = thumbX; k < thumbX + thumbWidth; k++)
            {
                ImageOps.WritePixelAt(k, 1, textureWidth, textureHeight, bits, Color.White.ToArgb());
                ImageOps.WritePixelAt(k, thumbHeight - 2, textureWidth, textureHeight, bits, Color.White.ToArgb());
            }
            for (int l = thumbY; l < thumbY + thumbHeight; l++)
            {
                ImageOps.WritePixelAt(thumbX, l, textureWidth, textureHeight, bits, Color.White.ToArgb());
                ImageOps.WritePixelAt(thumbX + thumbWidth - 1, l, textureWidth, textureHeight, bits, Color.White.ToArgb());
            }
            ImageOps.UnlockTexture(texture);
            this.horizontalTexture = texture;
            // The vertical texture is 12 wide and height * zoom tall, with the same frame and the
            // thumb placed along y.
            textureWidth = 12;
            textureHeight = (int)((double)height * zoomY);
            Texture texture2 = new Texture(device, textureWidth, textureHeight, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
            bits = ImageOps.LockTextureData(texture2, ImageLockMode.ReadWrite);
            for (int m = 0; m < textureWidth; m++)
            {
                ImageOps.WritePixelAt(m, 0, textureWidth, textureHeight, bits, Color.Black.ToArgb());
                ImageOps.WritePixelAt(m, textureHeight - 1, textureWidth, textureHeight, bits, Color.Black.ToArgb());
            }
            for (int n = 0; n < textureHeight; n++)
            {
                ImageOps.WritePixelAt(0, n, textureWidth, textureHeight, bits, Color.Black.ToArgb());
                ImageOps.WritePixelAt(textureWidth - 1, n, textureWidth, textureHeight, bits, Color.Black.ToArgb());
            }
            thumbX = 0;
            thumbY = (int)((long)textureHeight * (long)((ulong)this.verticalPosition) / (long)((ulong)this.verticalRange));
            thumbWidth = 12;
            thumbHeight = (int)((long)textureHeight * (long)((ulong)this.verticalPage) / (long)((ulong)this.verticalRange));
            for (int px = thumbX; px < thumbX + thumbWidth; px++)
            {
                ImageOps.WritePixelAt(px, thumbY, textureWidth, textureHeight, bits, Color.White.ToArgb());
                // A zero-height thumb at the top would put its bottom edge at row -1, so it is
                // drawn on row 0 instead.
                int bottom = thumbY + thumbHeight - 1;
                if (bottom < 0)
                {
                    bottom = 0;
                }
                ImageOps.WritePixelAt(px, bottom, textureWidth, textureHeight, bits, Color.White.ToArgb());
            }
            for (int py = thumbY; py < thumbY + thumbHeight; py++)
            {
                ImageOps.WritePixelAt(thumbX, py, textureWidth, textureHeight, bits, Color.White.ToArgb());
                int right = thumbX + thumbWidth - 1;
                if (right < 0)
                {
                    right = 0;
                }
                ImageOps.WritePixelAt(right, py, textureWidth, textureHeight, bits, Color.White.ToArgb());
            }
            ImageOps.UnlockTexture(texture2);
            this.verticalTexture = texture2;
        }

        /// <summary>
        /// The horizontal bar goes at (x+25, y+6) and the vertical bar at (x+6, y+25). The lengths
        /// crop how much of each texture is drawn.
        /// </summary>
        public void DrawTextures(Microsoft.DirectX.Direct3D.Sprite sprite, int x, int y, int horizontalLength, int verticalLength)
        {
            int offset = 6;
            sprite.Draw2D(this.horizontalTexture, new Rectangle(0, 0, horizontalLength, 12), new Size(horizontalLength, 12), new Point(x + 25, y + offset), Color.White);
            int offset2 = offset;
            sprite.Draw2D(this.verticalTexture, new Rectangle(0, 0, 12, verticalLength), new Size(12, verticalLength), new Point(x + offset2, y + 25), Color.White);
        }
        
        /// <summary>
        /// Returns true when it used the event, meaning it started a drag or changed a scroll. The
        /// hit areas must match where the caller draws. Example: DrawTextures at x 35 and y 75 +
        /// topOffset puts the horizontal track at (60, 81 + topOffset) and the vertical track at
        /// (41, 100 + topOffset), which is exactly what is tested here.
        /// </summary>
        public bool HandleMouse(int mouseX, int mouseY, int action, int width, int height, double zoomX, double zoomY, double scaleX, double scaleY, ref int scrollX, ref int scrollY, SpriteStrip strip, Microsoft.DirectX.Direct3D.Device device, int topOffset)
        {
            int trackLeft = 60;
            int barOffset = 6;
            int hTrackTop = 75 + topOffset + barOffset;
            int hTrackLength = (int)((double)width * zoomX);
            int hTrackHeight = 12;
            // Thumb pixel positions use the same position / range and page / range ratios as
            // BuildTextures, computed in doubles.
            int hThumbLeft = trackLeft + (int)((double)width * zoomX * (double)this.horizontalPosition / (double)this.horizontalRange);
            int hThumbTop = hTrackTop;
            int hThumbLength = (int)((double)width * zoomX * (double)this.horizontalPage / (double)this.horizontalRange);
            int hThumbHeight = hTrackHeight;
            int vBarOffset = 6;
            int vTrackLeft = 35 + vBarOffset;
            int vTrackTop = 75 + topOffset + 25;
            int vTrackWidth = 12;
            int vTrackLength = (int)((double)height * zoomY);
            int vThumbLeft = vTrackLeft;
            int vThumbTop = vTrackTop + (int)((double)height * zoomY * (double)this.verticalPosition / (double)this.verticalRange);
            int vThumbLength = (int)((double)height * zoomY * (double)this.verticalPage / (double)this.verticalRange);
            int vThumbWidth = vTrackWidth;
            bool result;
            // Action 2 ends both drags and returns false, even when a drag was active.
            if (action == 2)
            {
                this.draggingHorizontal = false;
                this.draggingVertical = false;
                this.dragStartX = (this.dragStartY = 0);
                result = false;
            }
            else
            {
                if (action == 3 && this.draggingHorizontal)
                {
                    // Converts mouse travel to canvas units: range * delta / track length,
                    // truncated toward zero. Example: range 800, track 1600 at zoom 2, and a
                    // 100-pixel move add 50. The result is clamped to 0 through range - page.
                    long newScrollX = (long)this.dragStartScrollX + (long)this.horizontalRange * (long)(mouseX - this.dragStartX) / (long)hTrackLength;
                    if (newScrollX < 0L)
                    {
                        newScrollX = 0L;
                    }
                    if (newScrollX > (long)((ulong)(this.horizontalRange - this.horizontalPage)))
                    {
                        newScrollX = (long)((ulong)(this.horizontalRange - this.horizontalPage));
                    }
                    scrollX = (int)newScrollX;
                    this.BuildTextures(device, width, height, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
                    // After the rebuild, the strip redraws at the new scroll.
                    strip.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
                    result = true;
                }
                else
                {
                    if (action == 3 && this.draggingVertical)
                    {
                        long newScrollY = (long)this.dragStartScrollY + (long)this.verticalRange * (long)(mouseY - this.dragStartY) / (long)vTrackLength;
                        if (newScrollY < 0L)
                        {
                            newScrollY = 0L;
                        }
                        if (newScrollY > (long)((ulong)(this.verticalRange - this.verticalPage)))
                        {
                            newScrollY = (long)((ulong)(this.verticalRange - this.verticalPage));
                        }
                        scrollY = (int)newScrollY;
                        this.BuildTextures(device, width, height, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
                        strip.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
                        result = true;
                    }
                    else
                    {
                        // Action 3 without an active drag does nothing.
                        if (action == 3)
                        {
                            result = false;
                        }
                        else
                        {
                            // Tests run in order: horizontal thumb, horizontal track, vertical
                            // thumb, vertical track. Only the first hit acts. A thumb hit with any
                            // action other than 1 returns false without scrolling.
                            if (mouseX >= hThumbLeft && mouseX < hThumbLeft + hThumbLength && mouseY >= hThumbTop && mouseY < hThumbTop + hThumbHeight)
                            {
                                if (action == 1)
                                {
                                    this.dragStartX = mouseX;
                                    this.dragStartScrollX = scrollX;
                                    this.draggingHorizontal = true;
                                    result = true;
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                            else
                            {
                                if (mouseX >= trackLeft && mouseX < trackLeft + hTrackLength && mouseY >= hTrackTop && mouseY < hTrackTop + hTrackHeight)
                                {
                                    // A click on the track before the thumb steps back one step,
                                    // and after it steps forward one, which takes the position
                                    // that BuildTextures clamps at the high end.
                                    if (mouseX < hThumbLeft)
                                    {
                                        scrollX -= (int)this.horizontalStep;
                                        this.BuildTextures(device, width, height, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
                                        strip.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
                                        result = true;
                                    }
                                    else
                                    {
                                        scrollX += (int)this.horizontalStep;
                                        this.BuildTextures(device, width, height, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
                                        scrollX = (int)this.horizontalPosition;
                                        strip.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
                                        result = true;
                                    }
                                }
                                else
                                {
                                    if (mouseX >= vThumbLeft && mouseX < vThumbLeft + vThumbWidth && mouseY >= vThumbTop && mouseY < vThumbTop + vThumbLength)
                                    {
                                        if (action == 1)
                                        {
                                            this.dragStartY = mouseY;
                                            this.dragStartScrollY = scrollY;
                                            this.draggingVertical = true;
                                            result = true;
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                    }
                                    else
                                    {
                                        if (mouseX >= vTrackLeft && mouseX < vTrackLeft + vTrackWidth && mouseY >= vTrackTop && mouseY < vTrackTop + vTrackLength)
                                        {
                                            if (mouseY < vThumbTop)
                                            {
                                                // BuildTextures resets verticalPosition from
                                                // scrollY, so the lasting change is the scrollY
                                                // step. Both steps are 1 after any build.
                                                this.verticalPosition -= this.verticalStep;
                                                scrollY -= (int)this.horizontalStep;
                                                this.BuildTextures(device, width, height, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
                                                strip.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
                                                result = true;
                                            }
                                            else
                                            {
                                                this.verticalPosition += this.verticalStep;
                                                scrollY += (int)this.horizontalStep;
                                                this.BuildTextures(device, width, height, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
                                                // As on the horizontal track, scrollY is read back
                                                // after BuildTextures has clamped the position so
                                                // the page ends at the range.
                                                scrollY = (int)this.verticalPosition;
                                                strip.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
                                                result = true;
                                            }
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This matches the literal 12 used for bar thickness in BuildTextures, DrawTextures and
        /// HandleMouse.
        /// </summary>
        private const int BarThickness = 12;
        
        /// <summary>
        /// Range is the canvas extent, page the visible part, position the first visible unit and
        /// step what one track click moves. All are uint, so differences such as range - page
        /// assume page does not exceed range.
        /// </summary>
        private uint verticalRange;

        private uint verticalPosition;
        
        private uint verticalPage;
        
        private uint verticalStep;
        
        private uint horizontalRange;
        
        private uint horizontalPosition;
        
        private uint horizontalPage;
        
        private uint horizontalStep;
        
        private Texture horizontalTexture;
        
        private Texture verticalTexture;
        
        /// <summary>
        /// Set by action 1 on a thumb and cleared only by action 2. While set, action 3 scrolls
        /// that axis.
        /// </summary>
        private bool draggingHorizontal;
        
        private bool draggingVertical;
        
        /// <summary>
        /// The mouse coordinate and scroll value at drag start. Each move computes the scroll from
        /// these, not from the previous move, so rounding does not accumulate.
        /// </summary>
        private int dragStartX;
        
        private int dragStartY;
        
        private int dragStartScrollX;
        
        private int dragStartScrollY;
    }
}
