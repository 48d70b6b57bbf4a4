/*
 * Keeps the frames of one sprite strip row as bitmaps and builds one Direct3D texture per frame at
 * an integer zoom, then cycles and draws them. Load copies the first row and the frame size, then
 * Rebuild disposes any existing textures and renders every bitmap again at the current scale.
 * NextFrame rotates the bitmap and texture lists in step, so the front of each list is always the
 * current frame, which Draw shows with a frame-time label. ZoomIn and ZoomOut keep the scale
 * between 1 and 5 and rebuild on each change. The playing flag gates both Draw and NextFrame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace App
{
	public class AnimatedSprite
	{
		public AnimatedSprite( Device device, SpriteStrip strip, bool isPlaying )
		{
			playing = isPlaying;
			Load( device, strip );
		}

		public void ZoomIn( Device device )
		{
			if ( scale >= 5 )
			{
				return;
			}
			scale++;
			Rebuild( device );
		}
		public void ZoomOut( Device device )
		{
			if ( scale <= 1 )
			{
				return;
			}
			scale--;
			Rebuild( device );
		}
		
	    public void Load( Device device, SpriteStrip strip )
		{
			// The list constructor copies the row's items, so rotating frames here leaves the
			// strip's own row in its order.
			bitmaps = new LinkedList< Bitmap >( strip.BitmapRows[ 0 ] );
			// A second load keeps the old textures for Rebuild to release.
			if ( textures == null ) textures = new LinkedList< Texture >();
			baseWidth = strip.FrameWidth;
			baseHeight = strip.FrameHeight;
			Rebuild( device );
		}

		public void Rebuild( Device device )
		{
			foreach ( Texture texture in textures )
			{
				texture.Dispose();
			}
			GC.Collect();
			
			textures = new LinkedList< Texture >();
			// With a 32x24 frame at scale 3, the drawn size becomes 96x72.
			ScaledWidth = baseWidth * scale;
			ScaledHeight = baseHeight * scale;
			// NextFrame keeps the bitmaps rotated in step with the textures, so building textures
			// in the current bitmap order keeps the front texture on the current frame after a
			// zoom.
			foreach ( Bitmap bitmap in bitmaps )
			{
				BitmapData data = ImageOps.LockBitsSafe( bitmap, ImageLockMode.ReadOnly );
				textures.AddLast( ImageOps.RenderScaledTexture( device, data, bitmap.Width, bitmap.Height, scale, scale, 1.0, 1.0, 0, 0 ) );
				ImageOps.UnlockBitmap( bitmap, data );
			}
		}

		public void Draw( Sprite sprite, int x, int y, BitmapFont font, long frameTime )
		{
			if ( playing != true )
			{
				return;
			}
			Texture frame = textures.First.Value;
			// The source rectangle covers the whole scaled texture, and white leaves its colours
			// unchanged.
			sprite.Draw2D( frame, new Rectangle( 0, 0, ScaledWidth, ScaledHeight ), new SizeF( ScaledWidth, ScaledHeight ), new PointF( x, y ), System.Drawing.Color.White );
			String label = frameTime.ToString() + Localization.StringTable.DecodedString356();
			// The frame time label sits just below the scaled frame.
			font.DrawText( sprite, label, x, y + ScaledHeight );
		}
		public void NextFrame()
		{
			if ( playing != true )
			{
				return;
			}
			// Moving the front item to the back in both lists keeps each bitmap paired with its
			// texture.
			Bitmap bitmap = bitmaps.First.Value;
			bitmaps.RemoveFirst();
			bitmaps.AddLast( bitmap );

			Texture texture = textures.First.Value;
			textures.RemoveFirst();
			textures.AddLast( texture );			
		}
        public void SetPlaying( bool isPlaying )
        {
            playing = isPlaying;
        }

        private LinkedList< Bitmap > bitmaps;
        private LinkedList< Texture > textures;
        private int baseWidth;
        private int baseHeight;
        public int ScaledWidth;
        public int ScaledHeight;
		private int scale = 1;

		private bool playing;
	}
}
