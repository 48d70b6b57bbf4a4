/*
 * Holds a rectangular piece copied or cut from a bitmap, lets the user rotate, mirror, flip, move
 * and paste into it, and writes it back. Pixels flow through three stages: capture holds the
 * colour-keyed, unrotated pixels, preview holds the transformed version, and previewTexture is the
 * preview scaled for Direct3D and drawn by DrawPreview. CaptureRegion or CaptureBetween must run
 * first, since they create capture and preview and set the captured flag that most methods check.
 * CommitTo blends or layers preview into a target at the selection, then clears the flag.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace App
{
    public class SelectionCapture
    {
        /// <summary>
        /// The selection history's size comes from the license settings.
        /// </summary>
        public SelectionCapture(LicenseSettings settings)
        {
            this.captured = false;
            this.history = new UndoHistory(settings.GetUndoLimit());
        }

        /// <summary>
        /// This clears the captured flag, rotation and history, but keeps the bitmaps and texture for
        /// reuse.
        /// </summary>
        public void Reset()
        {
            this.captured = false;
            this.angle = 0.0;
            this.history.Reset();
        }

        public bool IsCaptured()
        {
            return this.captured;
        }

        /// <summary>
        /// Returns a new bitmap the size of area that the caller owns. Pixels exactly equal to
        /// keyColor are not drawn, so they keep the new bitmap's initial transparent black. For
        /// example, a 4x4 area of source is copied to (0,0)-(3,3).
        /// </summary>
        public Image ApplyColorKey(Image source, Rectangle area, Color keyColor)
        {
            Image image = new Bitmap(area.Width, area.Height);
            using (Graphics graphics = Graphics.FromImage(image))
            using (ImageAttributes imageAttributes = new ImageAttributes())
            {
                Color transparentColor = keyColor;
                Color transparentColor2 = keyColor;
                imageAttributes.SetColorKey(transparentColor, transparentColor2);
                graphics.DrawImage(source, new Rectangle(0, 0, area.Width, area.Height), area.X, area.Y, area.Width, area.Height, GraphicsUnit.Pixel, imageAttributes);
            }
            return image;
        }

        /// <summary>
        /// Works like ApplyColorKey, but the key is the source's top-left pixel, so every pixel
        /// matching that corner drops out. The source must really be a Bitmap or the cast throws.
        /// </summary>
        public Image CropImage(Image source, Rectangle area)
        {
            Image image = new Bitmap(area.Width, area.Height);
            using (Graphics graphics = Graphics.FromImage(image))
            using (ImageAttributes imageAttributes = new ImageAttributes())
            {
                Color transparentColor = ((Bitmap)source).GetPixel(0, 0);
                Color transparentColor2 = ((Bitmap)source).GetPixel(0, 0);
                imageAttributes.SetColorKey(transparentColor, transparentColor2);
                graphics.DrawImage(source, new Rectangle(0, 0, area.Width, area.Height), area.X, area.Y, area.Width, area.Height, GraphicsUnit.Pixel, imageAttributes);
            }
            return image;
        }

        /// <summary>
        /// Copies the selection out of source without changing source. With zero width or height it
        /// returns after overwriting selection but leaves the old capture and flags. The current
        /// angle is kept, so the new preview is rotated by it.
        /// </summary>
        public void CaptureRegion(Bitmap source, int x, int y, int width, int height, Microsoft.DirectX.Direct3D.Device device, double zoomX, double zoomY, Color keyColor, double scaleX, double scaleY, int viewX, int viewY, int viewWidth, int viewHeight, Color borderColor)
        {
            this.selection = new Rectangle
            {
                X = x,
                Y = y,
                Width = width,
                Height = height
            };
            if (this.selection.Width == 0 || this.selection.Height == 0)
            {
                return;
            }
            // The class owns capture, so the old bitmap is disposed before it is replaced.
            if (this.capture != null)
            {
                this.capture.Dispose();
            }
            this.capture = new Bitmap(this.selection.Width, this.selection.Height);
            BitmapData dest_data = ImageOps.LockBitsSafe(this.capture, ImageLockMode.WriteOnly);
            BitmapData source_data = ImageOps.LockBitsSafe(source, ImageLockMode.ReadOnly);
            ImageOps.CopyOpaquePixels(source_data, dest_data, source.Width, source.Height, this.capture.Width, this.capture.Height, this.selection.X, this.selection.Y, 0, 0, this.selection.Width, this.selection.Height, null);
            ImageOps.UnlockBitmap(source, source_data);
            ImageOps.UnlockBitmap(this.capture, dest_data);
            // ApplyColorKey returns a new bitmap, so the raw copy is disposed once the keyed one
            // replaces it.
            Bitmap raw = this.capture;
            this.capture = (Bitmap)this.ApplyColorKey(raw, new Rectangle(0, 0, this.selection.Width, this.selection.Height), keyColor);
            raw.Dispose();
            // captured must be true before BuildTexture runs, because BuildTexture skips all work
            // otherwise.
            this.captured = true;
            this.RebuildPreview(keyColor);
            this.BuildTexture(zoomX, zoomY, device, keyColor, scaleX, scaleY, viewX, viewY, viewWidth, viewHeight, borderColor);
            this.inverted = false;
        }

        /// <summary>
        /// The corners may come in either order. With x1 &lt;= x2 the width includes both ends;
        /// with x1 &gt; x2 it does not. For example, x1=2, x2=5 gives X 2 and width 4, while x1=5,
        /// x2=2 gives X 2 and width 3. Equal corners give width 1.
        /// </summary>
        public void CaptureBetween(int x1, int y1, int x2, int y2, Bitmap source, int fillColor, Microsoft.DirectX.Direct3D.Device device, double zoomX, double zoomY, Color keyColor, UndoHistory history, double scaleX, double scaleY, int viewX, int viewY, int viewWidth, int viewHeight, Color borderColor, bool keepSource)
        {
            this.selection = new Rectangle
            {
                X = ((x1 > x2) ? x2 : x1),
                Width = ((x1 <= x2) ? (x2 - x1 + 1) : (x1 - x2)),
                Y = ((y1 > y2) ? y2 : y1),
                Height = ((y1 <= y2) ? (y2 - y1 + 1) : (y1 - y2))
            };
            if (this.selection.Width == 0 || this.selection.Height == 0)
            {
                return;
            }
            if (this.capture != null)
            {
                this.capture.Dispose();
            }
            this.capture = new Bitmap(this.selection.Width, this.selection.Height);
            BitmapData dest_data = ImageOps.LockBitsSafe(this.capture, ImageLockMode.WriteOnly);
            BitmapData source_data = ImageOps.LockBitsSafe(source, ImageLockMode.ReadOnly);
            ImageOps.CopyOpaquePixels(source_data, dest_data, source.Width, source.Height, this.capture.Width, this.capture.Height, this.selection.X, this.selection.Y, 0, 0, this.selection.Width, this.selection.Height, null);
            // Unless keepSource is set, the selected area of source is painted with fillColor
            // while source is still locked, recording into the history argument rather than the
            // field.
            if (!keepSource)
            {
                ImageOps.PaintRegion(this.selection, source_data, source.Width, source.Height, fillColor, history);
            }
            ImageOps.UnlockBitmap(source, source_data);
            ImageOps.UnlockBitmap(this.capture, dest_data);
            Bitmap raw = this.capture;
            this.capture = (Bitmap)this.ApplyColorKey(raw, new Rectangle(0, 0, this.selection.Width, this.selection.Height), keyColor);
            raw.Dispose();
            this.captured = true;
            this.RebuildPreview(keyColor);
            this.BuildTexture(zoomX, zoomY, device, keyColor, scaleX, scaleY, viewX, viewY, viewWidth, viewHeight, borderColor);
            this.inverted = false;
        }

        /// <summary>
        /// The angle becomes the rotation fed to RotateImage when the preview is rebuilt
        /// from capture. This does nothing if nothing is captured.
        /// </summary>
        public void Rotate(double angle, double zoomX, double zoomY, Microsoft.DirectX.Direct3D.Device device, Color keyColor, double scaleX, double scaleY, int viewX, int viewY, int viewWidth, int viewHeight, Color borderColor)
        {
            if (!this.captured)
            {
                return;
            }
            // The angle is stored before the rebuild because RebuildPreview reads the field. Since
            // every rotation starts again from capture, angles do not accumulate and earlier
            // mirrors or flips of the preview are discarded.
            this.angle = angle;
            this.RebuildPreview(keyColor);
            this.BuildTexture(zoomX, zoomY, device, keyColor, scaleX, scaleY, viewX, viewY, viewWidth, viewHeight, borderColor);
        }

        /// <summary>
        /// There is no captured check, so capture must exist. If preview is missing or its size
        /// differs from capture, the mirror is built from the unrotated capture. Otherwise the
        /// current preview is mirrored, keeping its rotation and earlier flips.
        /// </summary>
        public void MirrorPreview(double zoomX, double zoomY, Microsoft.DirectX.Direct3D.Device device, Color keyColor, double scaleX, double scaleY, int viewX, int viewY, int viewWidth, int viewHeight, Color borderColor)
        {
            if (this.preview == null || this.preview.Width != this.capture.Width || this.capture.Height != this.preview.Height)
            {
                this.ReplacePreview(new Bitmap(this.capture.Width, this.capture.Height), keyColor);
                ImageOps.CopyHorizontalMirror(this.capture, this.preview);
            }
            else
            {
                Bitmap old = this.preview;
                this.preview = ImageOps.MirrorHorizontal(old);
                old.Dispose();
            }
            this.BuildTexture(zoomX, zoomY, device, keyColor, scaleX, scaleY, viewX, viewY, viewWidth, viewHeight, borderColor);
        }

        /// <summary>
        /// Works the same way as MirrorPreview but flips top to bottom.
        /// </summary>
        public void FlipPreview(double zoomX, double zoomY, Microsoft.DirectX.Direct3D.Device device, Color keyColor, double scaleX, double scaleY, int viewX, int viewY, int viewWidth, int viewHeight, Color borderColor)
        {
            if (this.preview == null || this.preview.Width != this.capture.Width || this.capture.Height != this.preview.Height)
            {
                this.ReplacePreview(new Bitmap(this.capture.Width, this.capture.Height), keyColor);
                ImageOps.CopyVerticalFlip(this.capture, this.preview);
            }
            else
            {
                Bitmap old = this.preview;
                this.preview = ImageOps.FlipVertical(old);
                old.Dispose();
            }
            this.BuildTexture(zoomX, zoomY, device, keyColor, scaleX, scaleY, viewX, viewY, viewWidth, viewHeight, borderColor);
        }

        /// <summary>
        /// When the size matches, the old preview is cleared to 0 and passed to ReplacePreview as
        /// its own source. ReplacePreview then disposes it once, not twice, because old equals
        /// source. Either way preview ends up as a fresh keyed bitmap that RotateImage fills from
        /// capture.
        /// </summary>
        private void RebuildPreview(Color keyColor)
        {
            if (this.preview == null || this.preview.Width != this.capture.Width || this.capture.Height != this.preview.Height)
            {
                this.ReplacePreview(new Bitmap(this.capture.Width, this.capture.Height), keyColor);
            }
            else
            {
                ImageOps.FillBitmap(this.preview, 0);
                this.ReplacePreview(this.preview, keyColor);
            }
            ImageOps.RotateImage(this.capture, this.preview, this.angle);
        }

        /// <summary>
        /// The keyed copy of source becomes the preview; source and the old preview are disposed.
        /// </summary>
        private void ReplacePreview(Bitmap source, Color keyColor)
        {
            Bitmap old = this.preview;
            this.preview = (Bitmap)this.ApplyColorKey(source, new Rectangle(0, 0, source.Width, source.Height), keyColor);
            source.Dispose();
            if (old != null && old != source)
            {
                old.Dispose();
            }
        }

        public void ToggleInverted()
        {
            // The flag is read only by CommitTo, and both capture methods reset it to false.
            this.inverted = !this.inverted;
        }
        
        public bool IsInverted()
        {
            return this.inverted;
        }

        /// <summary>
        /// The selection is clipped to the target in place, so its changed position and size
        /// persist. Example: X=-3, Width=10 gives offsetX 3, Width 7, X 0. Then X=95, Width=10 on a
        /// 100-wide target cuts Width to 5.
        /// </summary>
        public void CommitTo(Bitmap target, UndoHistory history)
        {
            if (!this.captured)
            {
                return;
            }
            BitmapData source_data = ImageOps.LockBitsSafe(this.preview, ImageLockMode.ReadWrite);
            BitmapData target_data = ImageOps.LockBitsSafe(target, ImageLockMode.ReadWrite);
            int offsetX = 0;
            int offsetY = 0;
            if (this.selection.X < 0)
            {
                offsetX = -this.selection.X;
                this.selection.Width += this.selection.X;
                this.selection.X = 0;
            }
            if (this.selection.Y < 0)
            {
                offsetY = -this.selection.Y;
                this.selection.Height += this.selection.Y;
                this.selection.Y = 0;
            }
            if (this.selection.X + this.selection.Width > target.Width)
            {
                this.selection.Width -= this.selection.Width + this.selection.X - target.Width;
            }
            if (this.selection.Y + this.selection.Height > target.Height)
            {
                this.selection.Height -= this.selection.Height + this.selection.Y - target.Height;
            }
            // The target area is saved to a temporary bitmap, the preview is drawn onto the
            // target, and the saved pixels are drawn back over it last. This puts the existing
            // picture in front of the selection instead of behind it.
            if (this.inverted)
            {
                Bitmap bitmap = new Bitmap(target.Width, target.Height);
                BitmapData dest_data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.ReadWrite);
                ImageOps.CopyOpaquePixels(target_data, dest_data, target.Width, target.Height, this.preview.Width, this.preview.Height, this.selection.X, this.selection.Y, offsetX, offsetY, this.selection.Width, this.selection.Height, history);
                ImageOps.CopyOpaquePixels(source_data, target_data, this.preview.Width, this.preview.Height, target.Width, target.Height, offsetX, offsetY, this.selection.X, this.selection.Y, this.selection.Width, this.selection.Height, history);
                ImageOps.CopyOpaquePixels(dest_data, target_data, this.preview.Width, this.preview.Height, target.Width, target.Height, offsetX, offsetY, this.selection.X, this.selection.Y, this.selection.Width, this.selection.Height, history);
                ImageOps.UnlockBitmap(bitmap, dest_data);
                ImageOps.UnlockBitmap(target, target_data);
                ImageOps.UnlockBitmap(this.preview, source_data);
                bitmap.Dispose();
            }
            else
            {
                // Otherwise the preview is blended onto the target's clipped area, and history
                // records the change.
                ImageOps.BlendRegion(source_data, target_data, this.preview.Width, this.preview.Height, target.Width, target.Height, offsetX, offsetY, this.selection.X, this.selection.Y, this.selection.Width, this.selection.Height, history);
                ImageOps.UnlockBitmap(target, target_data);
                ImageOps.UnlockBitmap(this.preview, source_data);
            }
            // Clearing captured makes the draw, texture and rotate methods do nothing until the
            // next capture. The bitmaps are kept.
            this.captured = false;
        }

        /// <summary>
        /// Returns true without building anything when nothing is captured. It returns false only
        /// when CreateTransformedTexture gave null; by then the old texture is disposed and the
        /// field is null, so DrawPreview draws nothing. Size example: a 10-pixel preview at zoom 2
        /// and scale 1.5 gives ceil(30) + 2 = 32.
        /// </summary>
        public bool BuildTexture(double zoomX, double zoomY, Microsoft.DirectX.Direct3D.Device device, Color keyColor, double scaleX, double scaleY, int viewX, int viewY, int viewWidth, int viewHeight, Color borderColor)
        {
            if (!this.captured)
            {
                return true;
            }
            if (this.previewTexture != null)
            {
                this.previewTexture.Dispose();
                this.previewTexture = null;
            }
            int width = (int)Math.Ceiling((double)this.preview.Width * zoomX * scaleX) + 2;
            int height = (int)Math.Ceiling((double)this.preview.Height * zoomY * scaleY) + 2;
            BitmapData source_data = ImageOps.LockBitsSafe(this.preview, ImageLockMode.ReadOnly);
            this.previewTexture = ImageOps.CreateTransformedTexture(device, source_data, this.preview.Width, this.preview.Height, zoomX, zoomY, scaleX, scaleY);
            ImageOps.UnlockBitmap(this.preview, source_data);
            if (this.previewTexture != null)
            {
                IntPtr locked_rect = ImageOps.LockTextureData(this.previewTexture, ImageLockMode.ReadWrite);
                // borderColor is written over the rectangle (0,0,width,height) of the locked
                // texture, including the 2 extra pixels added to each size.
                ImageOps.FillRectangleRaw(locked_rect, width, height, new Rectangle(0, 0, width, height), borderColor.ToArgb());
                ImageOps.UnlockTexture(this.previewTexture);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The screen offset is (selection - scroll) * zoom * scale. For example, selection.X 20,
        /// scrollX 5, zoom 2 and scale 1 give 30, drawn at left + 29 so the extra border pixels sit
        /// around the image. The size must be computed the same way as in BuildTexture.
        /// </summary>
        public void DrawPreview(Microsoft.DirectX.Direct3D.Sprite sprite, int left, int top, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY)
        {
            if (!this.captured)
            {
                return;
            }
            int x = (int)((double)(this.selection.X - scrollX) * zoomX * scaleX);
            int y = (int)((double)(this.selection.Y - scrollY) * zoomY * scaleY);
            int width = (int)Math.Ceiling((double)this.preview.Width * zoomX * scaleX) + 2;
            int height = (int)Math.Ceiling((double)this.preview.Height * zoomY * scaleY) + 2;
            if (this.previewTexture != null)
            {
                sprite.Draw2D(this.previewTexture, new Rectangle(0, 0, width, height), new SizeF((float)width, (float)height), new PointF((float)(left + x - 1), (float)(top + y - 1)), Color.White);
            }
        }

        /// <summary>
        /// Copies preview, so rotation and mirroring are included. The top-left pixel is set to
        /// keyColor so that CropImage, which keys on that corner, makes every keyColor pixel
        /// transparent, including the corner itself.
        /// </summary>
        public void CopyToClipboard(Color keyColor)
        {
            Bitmap bitmap = new Bitmap(this.preview);
            bitmap.SetPixel(0, 0, keyColor);
            Image dataObject = this.CropImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            bitmap.Dispose();
            // The clipboard keeps dataObject and hands it out when another program asks for it.
            Clipboard.SetImage(dataObject);
        }

        /// <summary>
        /// Does nothing when the clipboard holds no image. The pasted image is keyed by its own
        /// top-left pixel and copied into the preview's top-left, clipped to the smaller of the
        /// image and the selection. For example, a 300x200 image into a 100x150 selection copies
        /// 100x150.
        /// </summary>
        public void PasteFromClipboard(int fillColor, Microsoft.DirectX.Direct3D.Device device, double zoomX, double zoomY, Color keyColor, double scaleX, double scaleY, int viewX, int viewY, int viewWidth, int viewHeight, Color borderColor)
        {
            Image image = Clipboard.GetImage();
            if (image == null) return;
            Bitmap bitmap = (Bitmap)this.CropImage(image, new Rectangle(0, 0, image.Width, image.Height));
            int width = (bitmap.Width < this.selection.Width) ? bitmap.Width : this.selection.Width;
            int height = (bitmap.Height < this.selection.Height) ? bitmap.Height : this.selection.Height;
            BitmapData source_data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.ReadOnly);
            BitmapData preview_data = ImageOps.LockBitsSafe(this.preview, ImageLockMode.ReadWrite);
            ImageOps.CopyOpaquePixels(source_data, preview_data, bitmap.Width, bitmap.Height, this.preview.Width, this.preview.Height, 0, 0, 0, 0, width, height, null);
            ImageOps.UnlockBitmap(bitmap, source_data);
            ImageOps.UnlockBitmap(this.preview, preview_data);
            this.BuildTexture(zoomX, zoomY, device, keyColor, scaleX, scaleY, viewX, viewY, viewWidth, viewHeight, borderColor);
        }

        public bool ContainsPoint(Point point)
        {
            // Bounds are half-open: with X 10 and Width 5, x values 10 to 14 are inside. False
            // whenever nothing is captured.
            return this.IsCaptured() && point.X >= this.selection.X && point.X < this.selection.X + this.selection.Width && point.Y >= this.selection.Y && point.Y < this.selection.Y + this.selection.Height;
        }
        
        /// <summary>
        /// Only shifts the selection by the drag delta, for example (4,4) to (10,7) adds (6,3).
        /// Bitmaps and texture are untouched; DrawPreview and CommitTo read the new position.
        /// </summary>
        public void MoveSelection(int fromX, int fromY, int toX, int toY)
        {
            int dx = toX - fromX;
            int dy = toY - fromY;
            this.selection.X += dx;
            this.selection.Y += dy;
        }

        /// <summary>
        /// Image coordinates of the piece. Moves may take it negative or past the target's edges,
        /// which CommitTo clips.
        /// </summary>
        public Rectangle selection;
        
        /// <summary>
        /// The keyed, unrotated copy that every rebuild and the mirror or flip fallback start from.
        /// </summary>
        public Bitmap capture;
        
        /// <summary>
        /// The transformed pixels that get drawn, copied to the clipboard and committed.
        /// </summary>
        public Bitmap preview;
        
        private Texture previewTexture;
        
        private bool inverted;
        
        private bool captured;
        
        /// <summary>
        /// Created with the license's undo limit and cleared by Reset. CaptureBetween and CommitTo
        /// record into the history passed to them instead.
        /// </summary>
        public UndoHistory history;
        
        public double angle;
    }
}
