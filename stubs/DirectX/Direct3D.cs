// Stand-in for Managed DirectX (Microsoft.DirectX and Microsoft.DirectX.Direct3D), which is a
// renderer and is not rebuilt here. It holds only the members the program calls and draws with
// System.Drawing: a texture keeps 32-bit ARGB pixels, rows packed, at a fixed address; a sprite
// draws parts of textures onto the device's back buffer; Present waits for the next 1/60 s
// boundary, as a present at the default interval waits for the vertical blank, then puts the back
// buffer on the control the device was made for. Render states are kept and otherwise have no
// effect.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.DirectX
{
    public class GraphicsStream
    {
        public GraphicsStream(IntPtr data)
        {
            InternalDataPointer = data;
        }

        public IntPtr InternalDataPointer { get; private set; }
    }
}

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1 }

    public enum CreateFlags { SoftwareVertexProcessing = 32, HardwareVertexProcessing = 64 }

    public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }

    public enum Cull { None = 1 }

    public enum ClearFlags { Target = 1 }

    public enum SpriteFlags { None = 0, AlphaBlend = 16 }

    public enum Usage { None = 0 }

    public enum Pool { Managed = 1 }

    public enum Format { A8R8G8B8 = 21 }

    public enum LockFlags { None = 0, ReadOnly = 16 }

    public enum ResultCode { Success = 0, DeviceLost = -2005530520 }

    public class DeviceLostException : Exception
    {
    }

    public class PresentParameters
    {
        public SwapEffect SwapEffect;

        public bool Windowed;
    }

    public class RenderStates
    {
        public bool Lighting;
        public bool ZBufferEnable;
        public bool ZBufferWriteEnable;
        public bool StencilEnable;
        public bool FogEnable;
        public Cull CullMode;
        public bool EnableAdaptiveTessellation;
        public bool SeparateAlphaBlendEnabled;
    }

    public class Device : IDisposable
    {
        private readonly Control target;
        private Bitmap backBuffer;
        internal Graphics BackGraphics;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            target = renderWindow;
            RenderState = new RenderStates();
        }

        public RenderStates RenderState { get; private set; }

        /// <summary>
        /// Fills a back buffer the size of the control's client area, made anew when that size
        /// changes.
        /// </summary>
        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            Size size = target.ClientSize;
            size = new Size(Math.Max(1, size.Width), Math.Max(1, size.Height));
            if (backBuffer == null || backBuffer.Size != size)
            {
                DisposeBuffer();
                backBuffer = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
                BackGraphics = Graphics.FromImage(backBuffer);
                BackGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                BackGraphics.PixelOffsetMode = PixelOffsetMode.Half;
            }
            BackGraphics.Clear(color);
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void Present()
        {
            long interval = Stopwatch.Frequency / 60;
            long boundary = (Stopwatch.GetTimestamp() / interval + 1) * interval;
            long wait;
            while ((wait = boundary - Stopwatch.GetTimestamp()) > 0)
            {
                Thread.Sleep((int)(wait * 1000 / Stopwatch.Frequency));
            }
            if (backBuffer == null || target.IsDisposed || !target.IsHandleCreated)
            {
                return;
            }
            using (Graphics graphics = target.CreateGraphics())
            {
                graphics.DrawImageUnscaled(backBuffer, 0, 0);
            }
        }

        public void CheckCooperativeLevel(out int result)
        {
            result = (int)ResultCode.Success;
        }

        public void Reset(params PresentParameters[] presentationParameters)
        {
            DisposeBuffer();
        }

        private void DisposeBuffer()
        {
            if (backBuffer != null)
            {
                BackGraphics.Dispose();
                backBuffer.Dispose();
                backBuffer = null;
                BackGraphics = null;
            }
        }

        public void Dispose()
        {
            DisposeBuffer();
        }
    }

    public class Texture : IDisposable
    {
        private int[] pixels;
        private GCHandle pin;
        private Bitmap view;
        private bool stale;

        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
        {
            Width = Math.Max(1, width);
            Height = Math.Max(1, height);
            pixels = new int[Width * Height];
            pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            view = new Bitmap(Width, Height, Width * 4, PixelFormat.Format32bppArgb, pin.AddrOfPinnedObject());
        }

        /// <summary>
        /// Copies the bitmap's pixels.
        /// </summary>
        public Texture(Device device, Bitmap image, Usage usage, Pool pool)
            : this(device, image.Width, image.Height, 1, usage, Format.A8R8G8B8, pool)
        {
            BitmapData data = image.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < Height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * Width, Width);
            }
            image.UnlockBits(data);
            stale = true;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// The bitmap over the pixels, made anew after each lock: libgdiplus keeps its own copy of
        /// a bitmap's pixels for drawing, so writes through a lock would not show otherwise.
        /// </summary>
        internal Bitmap View
        {
            get
            {
                if (stale && view != null)
                {
                    view.Dispose();
                    view = new Bitmap(Width, Height, Width * 4, PixelFormat.Format32bppArgb, pin.AddrOfPinnedObject());
                    stale = false;
                }
                return view;
            }
        }

        public GraphicsStream LockRectangle(int level, LockFlags flags)
        {
            stale = true;
            return new GraphicsStream(pin.AddrOfPinnedObject());
        }

        public void UnlockRectangle(int level)
        {
        }

        public void Dispose()
        {
            if (view != null)
            {
                view.Dispose();
                view = null;
                pin.Free();
            }
            GC.SuppressFinalize(this);
        }

        ~Texture()
        {
            if (pin.IsAllocated)
            {
                pin.Free();
            }
        }
    }

    public class Sprite : IDisposable
    {
        private readonly Device device;

        public Sprite(Device device)
        {
            this.device = device;
        }

        public void Begin(SpriteFlags flags)
        {
        }

        public void End()
        {
        }

        /// <summary>
        /// Draws the source rectangle of the texture scaled to the given size at the given
        /// position, blended over what is already there. The colour is the modulation colour,
        /// always white here.
        /// </summary>
        public void Draw2D(Texture srcTexture, Rectangle srcRectangle, SizeF destinationSize, PointF position, Color color)
        {
            if (srcTexture == null || srcTexture.View == null || device.BackGraphics == null)
            {
                return;
            }
            device.BackGraphics.DrawImage(srcTexture.View, new RectangleF(position, destinationSize), srcRectangle, GraphicsUnit.Pixel);
        }

        public void Dispose()
        {
        }
    }
}
