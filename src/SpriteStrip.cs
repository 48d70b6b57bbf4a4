/*
 * Keeps the frames of an animation strip, organised as rows, and draws them with Direct3D. For the
 * selected row (RowIndex), four linked lists are kept in lockstep by position: bitmaps, textures
 * drawn in the strip, alternate textures drawn by DrawScaled, and one UndoHistory per frame. The
 * first node of each list is the current frame. RotateForward and RotateBackward move nodes
 * between the ends of all four lists together, and TrySeekFrame, AddFrame and RemoveCurrentFrame
 * rely on that alignment, while StartFrame only anchors the frame numbering in DrawFrames. Save
 * and Load write and read just the bitmap pixels, with the frame size supplied by the caller.
 */
namespace App {
    public class SpriteStrip {
        /// <summary>
        /// Frame number labels are drawn this many pixels above the strip. TrySeekFrame also
        /// accepts clicks in this band by allowing negative rows down to this value.
        /// </summary>
        private const int LabelOffset = -14;

        /// <summary>
        /// One linked list of frame bitmaps per row; the First node of the selected row is the
        /// current frame.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.LinkedList<System.Drawing.Bitmap>> BitmapRows;

        /// <summary>
        /// Textures created from the bitmaps at the same positions in the same row; DrawFrames
        /// draws these.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture>> TextureRows;

        /// <summary>
        /// A second texture per frame at the same position, drawn by DrawScaled; RefreshFirstFrame
        /// replaces the first one with a zoomed render.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture>> AltTextureRows;

        /// <summary>
        /// Node of the selected row's bitmap list that DrawFrames labels as frame 1. Rotations move
        /// nodes without replacing them, so it keeps pointing at the same frame, and
        /// RemoveCurrentFrame moves it to the next node before removing its frame.
        /// </summary>
        public System.Collections.Generic.LinkedListNode<System.Drawing.Bitmap> StartFrame;

        /// <summary>
        /// Texture node set together with StartFrame.
        /// </summary>
        public System.Collections.Generic.LinkedListNode<Microsoft.DirectX.Direct3D.Texture> StartTexture;

        /// <summary>
        /// One UndoHistory per frame, aligned with BitmapRows, each created with the undo limit
        /// from LicenseSettings.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.LinkedList<UndoHistory>> FrameData;

        /// <summary>
        /// Selects the row that every per-row method works on.
        /// </summary>
        public int RowIndex;

        public int FrameWidth;

        public int FrameHeight;

        /// <summary>
        /// Pixel offset of the strip, added to the drawing position in DrawFrames and subtracted,
        /// truncated to int, from the mouse position in TrySeekFrame.
        /// </summary>
        public float OffsetX;

        public float OffsetY;

        /// <summary>
        /// Starts as white and is switched between white and black by ToggleColor.
        /// </summary>
        private System.Drawing.Color currentColor = System.Drawing.Color.White;

        /// <summary>
        /// Frame-sized texture with a 1-pixel black ring around the fill colour, drawn around
        /// frames other than the current one; created by BuildBorderTextures.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Texture borderTexture;

        /// <summary>
        /// Same shape with a white ring, drawn around the current frame.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Texture selectedBorderTexture;

        /// <summary>
        /// Device used for every texture this class creates after construction.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Device GraphicsDevice;

        /// <summary>
        /// Magenta is the key colour that ExtractSubImage leaves out, so it becomes transparent.
        /// </summary>
        public System.Drawing.Color TransparentKeyColor() {
            return System.Drawing.Color.Magenta;
        }

        public System.Drawing.Color GetCurrentColor() {
            return this.currentColor;
        }

        /// <summary>
        /// Anything not equal to White, including Black, becomes White.
        /// </summary>
        public void ToggleColor() {
            if (this.currentColor == System.Drawing.Color.White) {
                this.currentColor = System.Drawing.Color.Black;
            } else {
                this.currentColor = System.Drawing.Color.White;
            }
        }

        /// <summary>
        /// Copies area of source into a new bitmap of area's size. Pixels of TransparentKeyColor
        /// are skipped by the colour key, so they stay transparent in the new 32-bit ARGB bitmap,
        /// and parts of area lying outside source also stay transparent. The caller owns the result
        /// and disposes it.
        /// </summary>
        public System.Drawing.Image ExtractSubImage(System.Drawing.Image source, System.Drawing.Rectangle area) {
            System.Drawing.Image result = new System.Drawing.Bitmap(area.Width, area.Height);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(result);
            System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
            // Both bounds are the same colour, so the key range is magenta alone.
            System.Drawing.Color lowKey = this.TransparentKeyColor();
            System.Drawing.Color highKey = this.TransparentKeyColor();
            attributes.SetColorKey(lowKey, highKey);
            graphics.DrawImage(source, new System.Drawing.Rectangle(0, 0, area.Width, area.Height), area.X, area.Y, area.Width, area.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
            attributes.Dispose();
            graphics.Dispose();
            return result;
        }

        /// <summary>
        /// Same copy as ExtractSubImage, but the key colour is read from source's top-left pixel.
        /// Source must be a System.Drawing.Bitmap, or the cast throws InvalidCastException, and
        /// every pixel matching that corner colour becomes transparent.
        /// </summary>
        public System.Drawing.Image ExtractSubImageKeyed(System.Drawing.Image source, System.Drawing.Rectangle area) {
            System.Drawing.Image result = new System.Drawing.Bitmap(area.Width, area.Height);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(result);
            System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
            System.Drawing.Color lowKey = ((System.Drawing.Bitmap)source).GetPixel(0, 0);
            System.Drawing.Color highKey = ((System.Drawing.Bitmap)source).GetPixel(0, 0);
            attributes.SetColorKey(lowKey, highKey);
            graphics.DrawImage(source, new System.Drawing.Rectangle(0, 0, area.Width, area.Height), area.X, area.Y, area.Width, area.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
            attributes.Dispose();
            graphics.Dispose();
            return result;
        }

        /// <summary>
        /// Builds both border textures at (FrameWidth + 2) x (FrameHeight + 2). The whole bitmap is
        /// painted in the ring colour, then the rectangle inset by one pixel is painted with fill,
        /// leaving a 1-pixel ring. For 16 x 16 frames that is an 18 x 18 bitmap with fill at
        /// (1,1,16,16). GraphicsDevice and the frame size must be set first, and the textures keep
        /// the size they were built with.
        /// </summary>
        public void BuildBorderTextures(System.Drawing.Color fill) {
            // The previous texture is disposed before it is replaced.
            if (this.borderTexture != null) {
                this.borderTexture.Dispose();
                System.GC.Collect();
            }

            System.Drawing.Bitmap border = new System.Drawing.Bitmap(this.FrameWidth + 2, this.FrameHeight + 2);
            System.Drawing.Imaging.BitmapData borderData = ImageOps.LockBitsSafe(border, System.Drawing.Imaging.ImageLockMode.WriteOnly);
            ImageOps.PaintRegion(new System.Drawing.Rectangle(0, 0, border.Width, border.Height), borderData, border.Width, border.Height, System.Drawing.Color.Black.ToArgb(), null);
            ImageOps.PaintRegion(new System.Drawing.Rectangle(1, 1, border.Width - 2, border.Height - 2), borderData, border.Width, border.Height, fill.ToArgb(), null);
            // Unlocking before the texture is created commits the painted pixels to the bitmap the
            // texture is built from.
            ImageOps.UnlockBitmap(border, borderData);
            this.borderTexture = new Microsoft.DirectX.Direct3D.Texture(this.GraphicsDevice, border, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed);
            border.Dispose();
            if (this.selectedBorderTexture != null) {
                this.selectedBorderTexture.Dispose();
                System.GC.Collect();
            }

            System.Drawing.Bitmap selectedBorder = new System.Drawing.Bitmap(this.FrameWidth + 2, this.FrameHeight + 2);
            System.Drawing.Imaging.BitmapData selectedData = ImageOps.LockBitsSafe(selectedBorder, System.Drawing.Imaging.ImageLockMode.WriteOnly);
            ImageOps.PaintRegion(new System.Drawing.Rectangle(0, 0, selectedBorder.Width, selectedBorder.Height), selectedData, selectedBorder.Width, selectedBorder.Height, System.Drawing.Color.White.ToArgb(), null);
            ImageOps.PaintRegion(new System.Drawing.Rectangle(1, 1, selectedBorder.Width - 2, selectedBorder.Height - 2), selectedData, selectedBorder.Width, selectedBorder.Height, fill.ToArgb(), null);
            ImageOps.UnlockBitmap(selectedBorder, selectedData);
            this.selectedBorderTexture = new Microsoft.DirectX.Direct3D.Texture(this.GraphicsDevice, selectedBorder, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed);
            selectedBorder.Dispose();
        }

        /// <summary>
        /// Fills BitmapRows only, with one row per file. Each sheet is sliced left to right into
        /// frameWidth-wide frames taken from its top frameHeight pixels. A sheet 100 px wide with
        /// frameWidth 32 gives slices at x 0, 32, 64 and 96, the last holding 4 columns of image
        /// with transparency beyond. The texture lists, FrameData, StartFrame and GraphicsDevice
        /// are not assigned here.
        /// </summary>
        public SpriteStrip(Microsoft.DirectX.Direct3D.Device device, string[] fileNames, int frameWidth, int frameHeight, float offsetX, float offsetY) {
            this.BitmapRows = new System.Collections.Generic.List<System.Collections.Generic.LinkedList<System.Drawing.Bitmap>>();
            foreach (var fileName in fileNames) {
                System.Collections.Generic.LinkedList<System.Drawing.Bitmap> row = new System.Collections.Generic.LinkedList<System.Drawing.Bitmap>();
                System.Drawing.Image sheet = System.Drawing.Image.FromFile(fileName);
                this.OffsetX = offsetX;
                this.OffsetY = offsetY;
                for (int x = 0; x < sheet.Width; x += frameWidth) {
                    System.Drawing.Image frame = this.ExtractSubImage(sheet, new System.Drawing.Rectangle(x, 0, frameWidth, frameHeight));
                    // Wraps the slice in a new Bitmap copy so the slice itself can be disposed
                    // right after.
                    row.AddLast(new System.Drawing.Bitmap(frame));
                    frame.Dispose();
                }

                sheet.Dispose();

                this.FrameWidth = frameWidth;
                this.FrameHeight = frameHeight;
                this.BitmapRows.Add(row);
            }

            this.RowIndex = 0;
        }

        /// <summary>
        /// Inserts a blank, transparent frame directly after the current one in all four lists of
        /// the selected row, with its own two textures and a fresh UndoHistory, so the current
        /// frame stays first. The row must not be empty, since AddAfter with a null First throws
        /// ArgumentNullException.
        /// </summary>
        public void AddFrame(LicenseSettings settings) {
            System.Collections.Generic.LinkedList<System.Drawing.Bitmap> bitmaps = this.BitmapRows[this.RowIndex];
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> textures = this.TextureRows[this.RowIndex];
            System.Drawing.Bitmap frame = new System.Drawing.Bitmap(this.FrameWidth, this.FrameHeight);
            bitmaps.AddAfter(bitmaps.First, frame);
            textures.AddAfter(textures.First, new Microsoft.DirectX.Direct3D.Texture(this.GraphicsDevice, frame, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed));
            this.AltTextureRows[this.RowIndex].AddAfter(this.AltTextureRows[this.RowIndex].First, new Microsoft.DirectX.Direct3D.Texture(this.GraphicsDevice, frame, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed));
            UndoHistory history = new UndoHistory(settings.GetUndoLimit());
            this.FrameData[this.RowIndex].AddAfter(this.FrameData[this.RowIndex].First, history);
        }

        /// <summary>
        /// Removes the current frame unless it is the only one in the row. The frame is rotated to
        /// the end, its bitmap and both textures are disposed, and the last node of every list is
        /// dropped, so the next frame becomes current. Example: [A, B, C] with A current becomes
        /// [B, C, A] and then [B, C]. The zoom, scale and scroll arguments go to RefreshFirstFrame
        /// to rebuild the new current frame's scaled texture.
        /// </summary>
        public void RemoveCurrentFrame(double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY) {
            System.Collections.Generic.LinkedList<System.Drawing.Bitmap> bitmaps = this.BitmapRows[this.RowIndex];
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> textures = this.TextureRows[this.RowIndex];
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> altTextures = this.AltTextureRows[this.RowIndex];
            System.Collections.Generic.LinkedList<UndoHistory> histories = this.FrameData[this.RowIndex];
            if (bitmaps.Count == 1) {
                return;
            }

            // When the numbering anchor is the frame being removed, it moves to the following
            // frame so DrawFrames still finds it in the list.
            if (this.StartFrame == bitmaps.First) {
                this.StartFrame = bitmaps.First.Next;
                this.StartTexture = textures.First.Next;
            }

            this.RotateForward();
            bitmaps.Last.Value.Dispose();
            textures.Last.Value.Dispose();
            altTextures.Last.Value.Dispose();
            // The last nodes hold the frame being removed, since RotateForward just moved it
            // there.
            bitmaps.RemoveLast();
            textures.RemoveLast();
            altTextures.RemoveLast();
            histories.RemoveLast();
            this.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
        }

        /// <summary>
        /// Hit-tests a click against the strip drawn by DrawFrames. column and row are measured
        /// from the strip's top-left, which is origin plus OffsetX and margin across and origin
        /// plus OffsetY down. row may be negative down to LabelOffset, so the number labels count
        /// as hits. column / FrameWidth is the slot clicked; slot 0 is the current frame, so
        /// rotating forward that many times makes the clicked frame current. Example: FrameWidth 32
        /// and column 70 give 2 rotations. A miss returns false and changes nothing.
        /// </summary>
        public bool TrySeekFrame(int mouseX, int mouseY, int originX, int originY, double zoomX, double zoomY, int margin, double scaleX, double scaleY, int scrollX, int scrollY) {
            int column = mouseX - originX - (int)this.OffsetX - margin;
            int row = mouseY - originY - (int)this.OffsetY;
            if (column >= 0 && row < this.FrameHeight && row >= LabelOffset && column < this.FrameWidth * this.BitmapRows[this.RowIndex].Count) {
                int steps = column / this.FrameWidth;
                while (steps > 0) {
                    this.RotateForward();
                    steps = steps - 1;
                }

                this.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up name in the assembly's resources under a base name made of the assembly name
        /// followed by a string from Localization.StringTable. GetObject returns null for an
        /// unknown name and the cast passes that null through, while a resource of another type
        /// makes the cast throw.
        /// </summary>
        public static System.Drawing.Bitmap LoadResourceBitmap(string name) {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string baseName = assembly.GetName().Name + Localization.StringTable.DecodedString0();
            System.Resources.ResourceManager manager = new System.Resources.ResourceManager(baseName, assembly);
            return (System.Drawing.Bitmap)manager.GetObject(name);
        }

        /// <summary>
        /// Builds a single row from the sheet returned by Resources2.FirstBitmap, sliced left to
        /// right into frameWidth-wide frames. Each frame gets its bitmap, a texture and an
        /// alternate texture both created from that bitmap, and its own UndoHistory, all appended
        /// in the same order so the four lists stay aligned. The numbering anchor starts at the
        /// first frame. Border textures are not created here, so BuildBorderTextures has to run
        /// before DrawFrames.
        /// </summary>
        public SpriteStrip(Microsoft.DirectX.Direct3D.Device device, string name, LicenseSettings settings, int frameWidth, int frameHeight, float offsetX, float offsetY) {
            this.BitmapRows = new System.Collections.Generic.List<System.Collections.Generic.LinkedList<System.Drawing.Bitmap>>();
            this.TextureRows = new System.Collections.Generic.List<System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture>>();
            this.AltTextureRows = new System.Collections.Generic.List<System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture>>();
            this.FrameData = new System.Collections.Generic.List<System.Collections.Generic.LinkedList<UndoHistory>>();
            System.Collections.Generic.LinkedList<System.Drawing.Bitmap> bitmaps = new System.Collections.Generic.LinkedList<System.Drawing.Bitmap>();
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> textures = new System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture>();
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> altTextures = new System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture>();
            System.Collections.Generic.LinkedList<UndoHistory> histories = new System.Collections.Generic.LinkedList<UndoHistory>();
            System.Drawing.Bitmap sheet = Resources2.FirstBitmap();
            System.Drawing.Bitmap altSheet = Resources2.FirstBitmap();
            this.OffsetX = offsetX;
            this.OffsetY = offsetY;
            // Stored before the loop; AddFrame, RebuildTextures, BuildBorderTextures,
            // RefreshFirstFrame and Load create textures with this device.
            this.GraphicsDevice = device;
            for (int x = 0; x < sheet.Width; x += frameWidth) {
                System.Drawing.Image frame = this.ExtractSubImage(sheet, new System.Drawing.Rectangle(x, 0, frameWidth, frameHeight));
                // ExtractSubImage creates a Bitmap, so this cast holds; the list takes ownership
                // of it.
                bitmaps.AddLast((System.Drawing.Bitmap)frame);
                textures.AddLast(new Microsoft.DirectX.Direct3D.Texture(device, bitmaps.Last.Value, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed));
                this.ExtractSubImage(altSheet, new System.Drawing.Rectangle(x, 0, frameWidth, frameHeight)).Dispose();
                altTextures.AddLast(new Microsoft.DirectX.Direct3D.Texture(device, bitmaps.Last.Value, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed));
                UndoHistory history = new UndoHistory(settings.GetUndoLimit());
                histories.AddLast(history);
            }

            this.StartFrame = bitmaps.First;
            this.StartTexture = textures.First;
            this.FrameWidth = frameWidth;
            this.FrameHeight = frameHeight;
            this.BitmapRows.Add(bitmaps);
            this.TextureRows.Add(textures);
            this.AltTextureRows.Add(altTextures);
            this.FrameData.Add(histories);
            this.RowIndex = 0;
        }

        /// <summary>
        /// Re-extracts every frame of the current row so key-coloured pixels become transparent,
        /// then creates new textures. The old textures and bitmaps are disposed.
        /// </summary>
        public void RebuildTextures(System.Drawing.Color color) {
            System.Collections.Generic.LinkedList<System.Drawing.Bitmap> bitmaps = this.BitmapRows[this.RowIndex];
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> textures = this.TextureRows[this.RowIndex];
            foreach (Microsoft.DirectX.Direct3D.Texture old in textures) {
                old.Dispose();
            }
            textures.Clear();
            System.Collections.Generic.LinkedListNode<System.Drawing.Bitmap> node = bitmaps.First;
            while (node != null) {
                System.Drawing.Bitmap frame = (System.Drawing.Bitmap)this.ExtractSubImage(node.Value, new System.Drawing.Rectangle(0, 0, this.FrameWidth, this.FrameHeight));
                node.Value.Dispose();
                // Only the node's value changes, so StartFrame and the node order stay valid;
                // AltTextureRows and FrameData are left as they are.
                node.Value = frame;
                textures.AddLast(new Microsoft.DirectX.Direct3D.Texture(this.GraphicsDevice, frame, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed));
                node = node.Next;
            }
        }

        /// <summary>
        /// Moves the first node of each of the four lists to its end. Reusing the node objects
        /// keeps StartFrame pointing at the same frame and keeps positions aligned. Example: [A, B,
        /// C] becomes [B, C, A]. Every list must be non-empty, because RemoveFirst throws
        /// InvalidOperationException on an empty list.
        /// </summary>
        public void RotateForward() {
            System.Collections.Generic.LinkedList<System.Drawing.Bitmap> bitmaps = this.BitmapRows[this.RowIndex];
            System.Collections.Generic.LinkedListNode<System.Drawing.Bitmap> bitmapNode = bitmaps.First;
            bitmaps.RemoveFirst();
            bitmaps.AddLast(bitmapNode);
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> textures = this.TextureRows[this.RowIndex];
            System.Collections.Generic.LinkedListNode<Microsoft.DirectX.Direct3D.Texture> textureNode = textures.First;
            textures.RemoveFirst();
            textures.AddLast(textureNode);
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> altTextures = this.AltTextureRows[this.RowIndex];
            System.Collections.Generic.LinkedListNode<Microsoft.DirectX.Direct3D.Texture> altTextureNode = altTextures.First;
            altTextures.RemoveFirst();
            altTextures.AddLast(altTextureNode);
            System.Collections.Generic.LinkedList<UndoHistory> histories = this.FrameData[this.RowIndex];
            System.Collections.Generic.LinkedListNode<UndoHistory> historyNode = histories.First;
            histories.RemoveFirst();
            histories.AddLast(historyNode);
        }

        /// <summary>
        /// Inverse of RotateForward: the last node of each list moves to the front, so [A, B, C]
        /// becomes [C, A, B] and C is current.
        /// </summary>
        public void RotateBackward() {
            System.Collections.Generic.LinkedList<System.Drawing.Bitmap> bitmaps = this.BitmapRows[this.RowIndex];
            System.Collections.Generic.LinkedListNode<System.Drawing.Bitmap> bitmapNode = bitmaps.Last;
            bitmaps.RemoveLast();
            bitmaps.AddFirst(bitmapNode);
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> textures = this.TextureRows[this.RowIndex];
            System.Collections.Generic.LinkedListNode<Microsoft.DirectX.Direct3D.Texture> textureNode = textures.Last;
            textures.RemoveLast();
            textures.AddFirst(textureNode);
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> altTextures = this.AltTextureRows[this.RowIndex];
            System.Collections.Generic.LinkedListNode<Microsoft.DirectX.Direct3D.Texture> altTextureNode = altTextures.Last;
            altTextures.RemoveLast();
            altTextures.AddFirst(altTextureNode);
            System.Collections.Generic.LinkedList<UndoHistory> histories = this.FrameData[this.RowIndex];
            System.Collections.Generic.LinkedListNode<UndoHistory> historyNode = histories.Last;
            histories.RemoveLast();
            histories.AddFirst(historyNode);
        }

        /// <summary>
        /// Draws the selected row left to right starting from the current frame. Each slot gets a
        /// number label LabelOffset pixels above, a border one pixel larger on each side
        /// (selectedBorderTexture for slot 0, the current frame) and the frame texture. Drawing
        /// stops at the row's last node without wrapping, or once slot * FrameWidth reaches
        /// maxWidth; the do loop draws the first frame before testing either condition.
        /// </summary>
        public void DrawFrames(Microsoft.DirectX.Direct3D.Sprite sprite, int x, int y, BitmapFont font, int maxWidth) {
            System.Collections.Generic.LinkedListNode<System.Drawing.Bitmap> frame = this.BitmapRows[this.RowIndex].First;
            System.Collections.Generic.LinkedListNode<Microsoft.DirectX.Direct3D.Texture> texture = this.TextureRows[this.RowIndex].First;
            int slot = 0;
            int number = 0;
            // number counts the steps forward from StartFrame to the current frame, wrapping past
            // the end, and the labels show it plus 1. Example: row [A, B, C, D] with StartFrame C
            // gives number 2, so A is labelled 3.
            System.Collections.Generic.LinkedListNode<System.Drawing.Bitmap> cursor = this.StartFrame;
            while (cursor != frame) {
                number++;
                cursor = cursor.Next;
                if (cursor == null) {
                    cursor = this.BitmapRows[this.RowIndex].First;
                }
            }

            do {
                font.DrawText(sprite, (number + 1).ToString(), (int)(x + this.OffsetX) + slot * this.FrameWidth, (int)(y + this.OffsetY + LabelOffset));
                if (slot != 0) {
                    sprite.Draw2D(this.borderTexture, new System.Drawing.Rectangle(0, 0, frame.Value.Width + 2, frame.Value.Height + 2), new System.Drawing.SizeF(frame.Value.Width + 2, frame.Value.Height + 2), new System.Drawing.PointF(x + this.OffsetX + slot * this.FrameWidth - 1f, y + this.OffsetY - 1f), System.Drawing.Color.White);
                } else {
                    sprite.Draw2D(this.selectedBorderTexture, new System.Drawing.Rectangle(0, 0, frame.Value.Width + 2, frame.Value.Height + 2), new System.Drawing.SizeF(frame.Value.Width + 2, frame.Value.Height + 2), new System.Drawing.PointF(x + this.OffsetX + slot * this.FrameWidth - 1f, y + this.OffsetY - 1f), System.Drawing.Color.White);
                }

                sprite.Draw2D(texture.Value, new System.Drawing.Rectangle(0, 0, frame.Value.Width, frame.Value.Height), new System.Drawing.SizeF(frame.Value.Width, frame.Value.Height), new System.Drawing.PointF(x + this.OffsetX + slot * this.FrameWidth, y + this.OffsetY), System.Drawing.Color.White);
                // Texture and bitmap nodes advance together because the two lists are aligned by
                // position.
                texture = texture.Next;
                frame = frame.Next;
                slot++;
                number++;
                // Numbering wraps to 0 after the row's last frame number, so with 4 frames
                // starting at label 3 the labels run 3, 4, 1, 2.
                if (number % this.BitmapRows[this.RowIndex].Count == 0) {
                    number = 0;
                }
            } while (frame != null && slot * this.FrameWidth < maxWidth);
        }

        /// <summary>
        /// Draws only the current frame's alternate texture at (x, y). The source rectangle and the
        /// size are the frame's dimensions times scaleX and scaleY, so a 32 x 32 frame at scale 2
        /// gives 64 x 64. This is the texture that RefreshFirstFrame renders.
        /// </summary>
        public void DrawScaled(Microsoft.DirectX.Direct3D.Sprite sprite, int x, int y, double scaleX, double scaleY) {
            System.Collections.Generic.LinkedListNode<System.Drawing.Bitmap> frame = this.BitmapRows[this.RowIndex].First;
            System.Collections.Generic.LinkedListNode<Microsoft.DirectX.Direct3D.Texture> texture = this.AltTextureRows[this.RowIndex].First;
            sprite.Draw2D(texture.Value, new System.Drawing.Rectangle(0, 0, (int)(frame.Value.Width * scaleX), (int)(frame.Value.Height * scaleY)), new System.Drawing.SizeF((float)(frame.Value.Width * scaleX), (float)(frame.Value.Height * scaleY)), new System.Drawing.PointF((float)x, (float)y), System.Drawing.Color.White);
        }

        /// <summary>
        /// Rebuilds the alternate texture of the first frame as a zoomed and scrolled render of its
        /// bitmap. reextract first reapplies the transparent key to the bitmap.
        /// </summary>
        public void RefreshFirstFrame(double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY, bool reextract) {
            System.Collections.Generic.LinkedList<System.Drawing.Bitmap> bitmaps = this.BitmapRows[this.RowIndex];
            System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture> altTextures = this.AltTextureRows[this.RowIndex];
            System.Drawing.Bitmap frame = bitmaps.First.Value;
            System.Drawing.Bitmap old = frame;
            if (reextract) {
                // The new bitmap replaces the node's value before the old one is disposed, so the
                // list never holds the disposed bitmap.
                bitmaps.First.Value = frame = (System.Drawing.Bitmap)this.ExtractSubImage(frame, new System.Drawing.Rectangle(0, 0, frame.Width, frame.Height));
                old.Dispose();
            }

            // The old alternate texture is disposed and removed, and the new render is added at
            // the front so it stays aligned with the current bitmap.
            altTextures.First.Value.Dispose();
            altTextures.RemoveFirst();
            // The bitmap stays locked for reading while ImageOps.RenderScaledTexture uses its
            // pixel data, and is unlocked only afterwards.
            System.Drawing.Imaging.BitmapData data = ImageOps.LockBitsSafe(frame, System.Drawing.Imaging.ImageLockMode.ReadOnly);
            altTextures.AddFirst(ImageOps.RenderScaledTexture(this.GraphicsDevice, data, frame.Width, frame.Height, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY));
            ImageOps.UnlockBitmap(frame, data);
            System.GC.Collect();
        }

        /// <summary>
        /// Stores the row without a range check; a value outside BitmapRows makes the next row
        /// lookup throw ArgumentOutOfRangeException. Each row keeps its own rotation.
        /// </summary>
        public void SelectRow(int row) {
            this.RowIndex = row;
        }

        /// <summary>
        /// Writes an Int32 row count, then for each row an Int32 frame count followed by each
        /// frame's pixels via ImageOps.WriteBitmapPixels. Frames go out in current list order, so
        /// each row's current frame is written first. Frame size, textures and undo histories are
        /// not written.
        /// </summary>
        public void Save(System.IO.BinaryWriter writer) {
            writer.Write(this.BitmapRows.Count);
            foreach (var row in this.BitmapRows) {
                writer.Write(row.Count);
                foreach (var frame in row) {
                    ImageOps.WriteBitmapPixels(writer, frame);
                }
            }
        }

        /// <summary>
        /// Reads the layout that Save writes. The row count is read first; then every existing
        /// bitmap and texture is disposed, and the four row lists are cleared and rebuilt, with
        /// each frame getting its bitmap, two textures and a fresh UndoHistory. The stream carries
        /// no frame size, so frameWidth and frameHeight must be the sizes the frames were saved
        /// with.
        /// </summary>
        public void Load(System.IO.BinaryReader reader, LicenseSettings settings, int frameWidth, int frameHeight) {
            int rowCount = reader.ReadInt32();
            foreach (var row in this.BitmapRows) {
                foreach (var frame in row) {
                    frame.Dispose();
                }
            }
            // Concat lets one loop dispose both texture lists.
            foreach (var row in System.Linq.Enumerable.Concat(this.TextureRows, this.AltTextureRows)) {
                foreach (var texture in row) {
                    texture.Dispose();
                }
            }
            this.BitmapRows.Clear();
            this.TextureRows.Clear();
            this.AltTextureRows.Clear();
            this.FrameData.Clear();
            this.FrameWidth = frameWidth;
            this.FrameHeight = frameHeight;
            // A row's four lists are added before its frames are read, so indexing by row reaches
            // the lists just created.
            for (int row = 0; row < rowCount; row++) {
                this.BitmapRows.Add(new System.Collections.Generic.LinkedList<System.Drawing.Bitmap>());
                this.TextureRows.Add(new System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture>());
                this.AltTextureRows.Add(new System.Collections.Generic.LinkedList<Microsoft.DirectX.Direct3D.Texture>());
                this.FrameData.Add(new System.Collections.Generic.LinkedList<UndoHistory>());
                int frameCount = reader.ReadInt32();
                for (int index = 0; index < frameCount; index++) {
                    System.Drawing.Bitmap frame = new System.Drawing.Bitmap(frameWidth, frameHeight);
                    ImageOps.ReadBitmapPixels(reader, frame);
                    this.BitmapRows[row].AddLast(frame);
                    this.TextureRows[row].AddLast(new Microsoft.DirectX.Direct3D.Texture(this.GraphicsDevice, frame, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed));
                    this.AltTextureRows[row].AddLast(new Microsoft.DirectX.Direct3D.Texture(this.GraphicsDevice, frame, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed));
                    UndoHistory history = new UndoHistory(settings.GetUndoLimit());
                    this.FrameData[row].AddLast(history);
                }
            }
        }
    }
}
