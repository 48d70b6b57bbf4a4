/*
 * Two Direct3D helpers: OverlayForm is a top-most window that plays an AnimatedSprite through its
 * own device, and TextureSprite owns one bitmap plus the texture made from it. The form's timing
 * runs on an external Tick call. ticksPerSecond is the measured rate, frameTime the wanted
 * milliseconds per frame, and ticksPerFrame the derived tick count between NextFrame calls. Paint
 * clears, draws the animation with a sprite batch and presents, and after a lost device it waits
 * and resets. TextureSprite renders a scaled texture through ImageOps or uploads the bitmap as is,
 * depending on its resample flag and the requested size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace App
{
	public class OverlayForm : Form
	{
		private AnimatedSprite animation;

		private Form parentForm;

		private BitmapFont font = default(BitmapFont);

		private PresentParameters presentParams = null;
		private Device device = null;
		private int tickCount = 0;
		private IContainer components = null;
		/// <summary>
		/// Milliseconds per animation frame; SetFrameTime only accepts positive values.
		/// </summary>
		private long frameTime = 50L;

		/// <summary>
		/// Tick rate assumed until the first Tick cycle reports a measured FPS.
		/// </summary>
		private long ticksPerSecond = 50L;

		/// <summary>
		/// Ticks between frame advances, ticksPerSecond * frameTime / 1000; 0 makes every tick
		/// advance.
		/// </summary>
		private long ticksPerFrame = 2L;
		
		#region	Constructors, Functions
		public OverlayForm(AnimatedSprite doc, MainForm parent)
		{
			this.InitializeComponent();
			InitDevice();
			animation = doc;
			parentForm = parent;
			// With the default 50 ticks per second, 500 ms gives ticksPerFrame = 50 * 500 / 1000 =
			// 25.
			SetFrameTime(500L);
			// The device must exist before this point, since BitmapFont builds its atlas texture
			// on it in its constructor.
			font = new BitmapFont(device);
		}

		public void InitDevice()
		{
			presentParams = new PresentParameters();
			// The same parameters are reused by Reset after a lost device.
			presentParams.SwapEffect = SwapEffect.Copy;
			presentParams.Windowed = true;

			// Create our device
			device = new Device(0,
				DeviceType.Hardware,
				this,
				CreateFlags.SoftwareVertexProcessing,
				new PresentParameters[] { presentParams });
			// Plain 2D sprite drawing, with lighting, depth, stencil, fog and culling all switched
			// off.
			device.RenderState.Lighting = false;
			device.RenderState.ZBufferEnable = false;
			device.RenderState.ZBufferWriteEnable = false;
			device.RenderState.StencilEnable = false;
			device.RenderState.FogEnable = false;
			device.RenderState.CullMode = Cull.None;
			device.RenderState.EnableAdaptiveTessellation = false;
			device.RenderState.SeparateAlphaBlendEnabled = false;
		}
		#endregion



		#region Methods
		public void ResizeToContent()
		{
			// Sizes the client area to the scaled animation plus 16 extra pixels of height; the
			// outer size adds the border and title bar difference.
			this.Size = new Size(animation.ScaledWidth + this.Width - this.ClientRectangle.Width, animation.ScaledHeight + this.Height - this.ClientRectangle.Height + 16);
		}

		public void PositionLeft(int left, int right)
		{
			// Moves the form only when left is less than right; otherwise its position is kept.
			if (left < right)
			{
				this.Left = left;
			}
		}

		public void Render(SpriteStrip s)
		{
			animation.Load(device, s);
			// Invalidate followed by Update paints at once instead of waiting for the message
			// queue.
			this.Invalidate();
			this.Update();
		}

		public void SetFrameTime(long animationLength)
		{
			if (animationLength > 0L)
			{
				frameTime = animationLength;
				// Integer division, e.g. 60 ticks per second and 250 ms give 15 ticks per frame;
				// intervals shorter than one tick give 0.
				ticksPerFrame = ticksPerSecond * animationLength / 1000L;
				this.Invalidate();
				this.Update();
			}
		}

		public long GetFrameTime()
		{
			return frameTime;
		}

		public void Tick(long FPS)
		{
			tickCount++;
			// A zero ticksPerFrame advances on every tick and avoids a modulo by zero.
			if (ticksPerFrame == 0L || tickCount % ticksPerFrame == 0L)
			{
				animation.NextFrame();
				this.Invalidate();
			}
			// Once per FPS ticks the counter restarts and ticksPerFrame is recomputed from the
			// reported rate, e.g. FPS 60 and frameTime 500 give 30.
			if (FPS == 0L || tickCount % FPS == 0L)
			{
				tickCount = 0;
				this.ticksPerSecond = FPS;
				this.ticksPerFrame = FPS * frameTime / 1000L;
			}
		}

		public void ShortenFrameTime()
		{
			// Steps by one tick's length, e.g. 1000 / 50 = 20 ms, so 500 becomes 480; results of 0
			// or less are ignored.
			long newAnimationLength = frameTime - 1000L / ticksPerSecond;
			if (newAnimationLength > 0L)
			{
				SetFrameTime(newAnimationLength);
			}
		}

		public void LengthenFrameTime()
		{
			// Same step upward, and the frame time is kept below one second.
			long newAnimationLength = frameTime + 1000L / ticksPerSecond;
			if (newAnimationLength < 1000L)
			{
				SetFrameTime(newAnimationLength);
			}
		}

		public void ZoomIn()
		{
			animation.ZoomIn(device);
			ResizeToContent();
		}

		public void ZoomOut()
		{
			animation.ZoomOut(device);
			ResizeToContent();
		}
		#endregion



		#region Drawing
		private void OverlayForm_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				device.Clear(ClearFlags.Target, Color.Magenta, 1f, 0);
				device.BeginScene();

				using (Sprite sprite = new Sprite(device))
				{
					// Draw the sprite
					sprite.Begin(SpriteFlags.AlphaBlend);

					// Frame time as the whole tick count actually yields it, e.g. 510 ms at 50
					// ticks per second gives 25 ticks, shown as 500.
					long shownFrameTime;
					if (ticksPerSecond != 0L)
					{
						shownFrameTime = 1000L * ticksPerFrame / ticksPerSecond;
					}
					else
					{
						shownFrameTime = 1000L * ticksPerFrame;
					}
					animation.Draw(sprite, 0, 0, font, shownFrameTime);

					sprite.End();
				}
				device.EndScene();
				device.Present();
			}
			catch (DeviceLostException)
			{
				int result;
				while (true)
				{
					// Polls every 200 ms until the device is no longer lost, then resets it with
					// the original parameters; this frame is not redrawn here.
					device.CheckCooperativeLevel(out result);
					// can we reset yet?
					if (result == (int)ResultCode.DeviceLost)
					{
						// Not yet, sleep a bit
						Thread.Sleep(200);
					}
					else
					{
						break;
					}
				}
				device.Reset(new PresentParameters[] { presentParams });
			}
		}
		#endregion



		#region Events
		private void OverlayForm_Activated(object sender, EventArgs e)
		{
			// Hands focus back to the parent window whenever the overlay is activated.
			if (parentForm != null)
			{
				parentForm.Focus();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion



		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OverlayForm));
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(290, 279);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject(Localization.StringTable.DecodedString1())));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = Localization.StringTable.DecodedString2();
			this.Text = Localization.StringTable.DecodedString3();
			this.TopMost = true;
			this.Activated += new System.EventHandler(this.OverlayForm_Activated);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.OverlayForm_Paint);
			this.ResumeLayout(false);
		}
		#endregion
	}
	
	/// <summary>
	/// Loads and displays an image.
	/// </summary>
	/// <remarks>
	/// Contains an image.
	/// </remarks>
	internal class TextureSprite
	{
		#region Variables
		private Bitmap bitmap;
		private Texture texture;

		// if this is true, the texture will be resized as the image is
		// set. use the methods that don't resample if you don't want
		// a resampled image
		private bool resample = true;
		#endregion

		#region	Constructors, Constructorfunctions
		public TextureSprite()
		{
		}

		public TextureSprite(Bitmap bmp, Device device, int width, int height, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY)
		{
			// Keeps the caller's bitmap itself, not a copy, so Release disposes that same object.
			this.bitmap = bmp;
			// Create the image
			this.CreateTexture(device, width, height, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
		}

		public TextureSprite(string file, Device device, int width, int height, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY)
		{
			// creates a new Bitmap
			Image srcImg = (Bitmap)Image.FromFile(file);
			// Copying into a new Bitmap lets the file-backed image be disposed, which releases the
			// file; the clone then fixes the format at 32-bit ARGB.
			Bitmap copy = new Bitmap(srcImg);
			srcImg.Dispose();
			// converts to a 32-bit ARGB Bitmap
			this.bitmap = copy.Clone(new Rectangle(0, 0, copy.Width, copy.Height), PixelFormat.Format32bppArgb);
			copy.Dispose();
			// Create the image
			this.CreateTexture(device, width, height, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
		}
		#endregion

		#region Methods
		public void LoadFromBitmap(Bitmap bmp, Device device, int width, int height, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY)
		{
			// Release everything, in case we were loaded already
			Release();
			// Copies bmp, so the caller keeps ownership of its own bitmap.
			this.bitmap = new Bitmap(bmp);
			// Create the image
			this.CreateTexture(device, width, height, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
		}

		public void LoadFromFile(string file, Device device, int width, int height, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY)
		{
			// Release everything, in case we were loaded already
			Release();

			// creates a new Bitmap
			Image srcImg = (Bitmap)Image.FromFile(file);
			Bitmap copy = new Bitmap(srcImg);
			srcImg.Dispose();
			// converts to a 32-bit ARGB Bitmap
			this.bitmap = copy.Clone(new Rectangle(0, 0, copy.Width, copy.Height), PixelFormat.Format32bppArgb);
			copy.Dispose();

			// Create the image
			this.CreateTexture(device, width, height, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
		}

		public void Release()
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
			}
			bitmap = null;
			if (texture != null)
			{
				texture.Dispose();
			}
			texture = null;
		}

		public void ToggleResample(Device device, int width, int height, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY)
		{
			// flips the old setting
			resample = !resample;
			// Rebuilds the texture at once so the new setting applies on the next Draw.
			this.CreateTexture(device, width, height, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
		}

		/// <summary>
		/// With resample on, the drawn size is width and height scaled by the two factors;
		/// otherwise the bitmap's own size is used. The drawing position is fixed at (60, 100 +
		/// stripHeight).
		/// </summary>
		public void Draw(Sprite sprite, int width, int height, double zoomX, double zoomY, int stripHeight)
		{
			if (texture != null)
			{
				int newWidth;
				int newHeight;
				int sourceWidth;
				int sourceHeight;

				// if we want the image resized and the image size
				// is equal to the object size, then resize
				if (resample && bitmap.Width == width && bitmap.Height == height)
				{
					// The scaled texture already spans width * zoomX by height * zoomY pixels,
					// e.g. 32 at zoom 2 gives 64, so all of it is the source.
					sourceWidth = (int)(width * zoomX);
					sourceHeight = (int)(height * zoomY);
				}
				else
				{
					sourceWidth = bitmap.Width;
					sourceHeight = bitmap.Height;
				}

				if (resample)
				{
					newWidth = (int)(width * zoomX);
					newHeight = (int)(height * zoomY);
				}
				else
				{
					newWidth = sourceWidth;
					newHeight = sourceHeight;
				}
				sprite.Draw2D(
					texture,
					new Rectangle(0, 0, sourceWidth, sourceHeight),
					new SizeF(newWidth, newHeight),
					new PointF(60f, 100 + stripHeight),
					Color.White);
			}
		}

		/// <summary>
		/// The scaled path is taken only when resample is on and the bitmap matches width and
		/// height exactly; any other size uploads the bitmap unchanged. A null bitmap leaves
		/// texture null, and Draw then draws nothing.
		/// </summary>
		public void CreateTexture(Device device, int width, int height, double zoomX, double zoomY, double scaleX, double scaleY, int scrollX, int scrollY)
		{
			// in case we are reloaded without release
			if (texture != null)
			{
				texture.Dispose();
				texture = null;
			}

			if (bitmap != null)
			{
				// we want to produce a resampled image, and the image
				// width and height are equal to the object size
				if (resample && bitmap.Width == width && bitmap.Height == height)
				{
					// Read-only lock; the bitmap is unlocked right after the texture is rendered
					// from its data.
					BitmapData srcData = ImageOps.LockBitsSafe(bitmap, ImageLockMode.ReadOnly);
					texture = ImageOps.RenderScaledTexture(device, srcData, bitmap.Width, bitmap.Height, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
					ImageOps.UnlockBitmap(bitmap, srcData);
					return;
				}
				else
				{
					// no resample, or image size not equal to object size
					texture = new Texture(device, bitmap, Usage.None, Pool.Managed);
				}
			}
		}
		#endregion
	}
}
