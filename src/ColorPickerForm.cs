/*
 * Dialog for editing one palette entry. It shows the color as RGB, alpha and
 * hue/saturation/lightness text, a preview swatch, a clickable hue-saturation map and a strip
 * rendered by the PaletteEditor. Every edit path (typing, clicking the map or strip, dragging the
 * lightness bar) builds a Color and passes it through ShowColor. ShowColor updates SelectedColor,
 * the text boxes and the strip column at swatchIndex. The palette itself is only written when OK
 * reads the strip image back, so the strip bitmap holds the pending edits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace App
{
	public class ColorPickerForm : Form
	{
		public Color SelectedColor;
		
		public bool HasChanged = false;

		/// <summary>
		/// 256x256 map built in the constructor and redrawn in place by the lightness bar; x is
		/// hue, y is saturation.
		/// </summary>
		private Bitmap hueSatBitmap;

		private PaletteEditor palette;
		/// <summary>
		/// Strip column the edits apply to; it starts at the constructor's pos and moves on strip
		/// clicks.
		/// </summary>
		private int swatchIndex;

		private IContainer components;
		private PictureBox hueSatPicture;
		private TextBox redTextBox;
		private TextBox greenTextBox;
		private TextBox blueTextBox;
		private TextBox hueTextBox;
		private TextBox saturationTextBox;
		private TextBox lightnessTextBox;
		private Label redLabel;
		private Label greenLabel;
		private Label blueLabel;
		private Label hueLabel;
		private Label saturationLabel;
		private Label lightnessLabel;
		private PictureBox colorPreview;
		private Button okButton;
		private Button cancelButton;
		private Label alphaLabel;
		private TextBox alphaTextBox;
		private TrackBar lightnessTrackBar;
		private PictureBox paletteStrip;

		/// <summary>
		/// Set chooses whether the HSV boxes are rewritten from the RGB value; when false they keep
		/// the text as typed. H, S and L only serve as out targets for RgbToHsv.
		/// </summary>
		public void ShowColor(Color color, bool Set, double H, double S, double L)
		{
			// A fresh preview bitmap is made on each call, and the previous image is disposed
			// before it is replaced.
			Bitmap colorImg = new Bitmap(colorPreview.Width, colorPreview.Height);
			ImageOps.FillBitmap(colorImg, color.ToArgb());
			
			if (colorPreview.Image!=null)
			{
				colorPreview.Image.Dispose();
			}
			
			colorPreview.Image = colorImg;
			SelectedColor = color;
			redTextBox.Text = color.R.ToString();
			greenTextBox.Text = color.G.ToString();
			blueTextBox.Text = color.B.ToString();
			alphaTextBox.Text = color.A.ToString();
			if (Set)
			{
				palette.RgbToHsv(color.R, color.G, color.B, out H, out S, out L);
				hueTextBox.Text = System.Math.Round(H, 0).ToString(Localization.StringTable.DecodedString5());
				saturationTextBox.Text = System.Math.Round(S, 1).ToString(Localization.StringTable.DecodedString6());
				lightnessTextBox.Text = System.Math.Round(L, 1).ToString(Localization.StringTable.DecodedString6());
			}
			// Clears any red error marking left by a failed parse in a key handler.
			redTextBox.BackColor = Color.White;
			greenTextBox.BackColor = Color.White;
			blueTextBox.BackColor = Color.White;
			hueTextBox.BackColor = Color.White;
			saturationTextBox.BackColor = Color.White;
			lightnessTextBox.BackColor = Color.White;
			alphaTextBox.BackColor = Color.White;
			// Repaints the selected strip column with the new color, which is what OK later reads
			// back into the palette.
			paletteStrip.Image = palette.PaintColumn((Bitmap)paletteStrip.Image, swatchIndex, SelectedColor);
		}

		public ColorPickerForm(int pos, PaletteEditor pal)
		{
			// Reads the starting color before the controls exist; the ShowColor call at the end
			// fills them.
			Color col = pal.GetColor(pos);
			InitializeComponent();
			palette = pal;
			swatchIndex = pos;
			hueSatBitmap = new Bitmap(256, 256);
			BitmapData bData = ImageOps.LockBitsSafe(hueSatBitmap, ImageLockMode.ReadWrite);
			for (int x = 0; x < 256; x++)
			{
				for (int y = 0; y < 256; y++)
				{
					// Hue spans 0..360 across x and is truncated to a whole degree, e.g. x = 128
					// gives 360 * 128 / 255 = 180.7, so 180; saturation spans 0..100 up y.
					double H = (int)((double)360 * (double)x / (double)255);
					double S = (double)y * 100 / (double)255;
					double L = (double)50;
					// Rows are flipped with 255 - y so saturation 0 sits on the bottom row;
					// lightness is fixed at 50, matching the track bar's starting value.
					ImageOps.WritePixelToData(x, 255 - y, hueSatBitmap.Width, hueSatBitmap.Height, bData, pal.HsvToArgb(H, S, L));
				}
			}
			ImageOps.UnlockBitmap(hueSatBitmap, bData);
			hueSatPicture.Image = hueSatBitmap;
			lightnessTrackBar.Maximum = 100;
			lightnessTrackBar.Value = 50;
			Bitmap previewImg = pal.RenderPalette(paletteStrip.Width, paletteStrip.Height, pos);
			paletteStrip.Image = previewImg;
			this.ShowColor(col, true, 0, 0, 0);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// OK reads the whole strip image back into the palette; Cancel only closes the form, so
			// no edits are applied.
			palette.ReadPaletteFromBitmap((Bitmap)paletteStrip.Image);
			this.Close();
		}

		private void hueSatPicture_MouseUp(object sender, MouseEventArgs e)
		{
			int x, y;
			x=e.Location.X;
			y=e.Location.Y;
			// Takes the color from the clicked pixel of the map; a release outside it takes none.
			if (x < 0 || y < 0 || x >= hueSatPicture.Image.Width || y >= hueSatPicture.Image.Height) return;
			this.ShowColor(((Bitmap)hueSatPicture.Image).GetPixel(x, y), true, 0, 0, 0);
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void redTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			ushort r;
			ushort g;
			ushort b;
			ushort a;
			// All four boxes must parse as ushort; an empty, negative, non-numeric or over-65535
			// entry fails, and only this box turns red. Parsed values above 255 are clamped, e.g.
			// 300 becomes 255, and ShowColor then writes the clamped value back into the box.
			if (ushort.TryParse(redTextBox.Text, out r) && ushort.TryParse(greenTextBox.Text, out g) && ushort.TryParse(blueTextBox.Text, out b) && ushort.TryParse(alphaTextBox.Text, out a))
			{
				if (r > 255)
				{
					r = 255;
				}
				if (g > 255)
				{
					g = 255;
				}
				if (b > 255)
				{
					b = 255;
				}
				if (a > 255)
				{
					a = 255;
				}
				Color col = Color.FromArgb(a, r, g, b);
				this.ShowColor(col, true, 0, 0, 0);
				return;
			}
			redTextBox.BackColor = Color.Red;
		}

		private void greenTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			ushort r;
			ushort g;
			ushort b;
			ushort a;
			// Same rules as the red handler; only the green box is marked on failure.
			if (ushort.TryParse(redTextBox.Text, out r) && ushort.TryParse(greenTextBox.Text, out g) && ushort.TryParse(blueTextBox.Text, out b) && ushort.TryParse(alphaTextBox.Text, out a))
			{
				if (r > 255)
				{
					r = 255;
				}
				if (g > 255)
				{
					g = 255;
				}
				if (b > 255)
				{
					b = 255;
				}
				if (a > 255)
				{
					a = 255;
				}
				Color col = Color.FromArgb(a, r, g, b);
				this.ShowColor(col, true, 0, 0, 0);
				return;
			}
			greenTextBox.BackColor = Color.Red;
		}

		private void blueTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			ushort r;
			ushort g;
			ushort b;
			ushort a;
			// Same rules as the red handler; only the blue box is marked on failure.
			if (ushort.TryParse(redTextBox.Text, out r) && ushort.TryParse(greenTextBox.Text, out g) && ushort.TryParse(blueTextBox.Text, out b) && ushort.TryParse(alphaTextBox.Text, out a))
			{
				if (r > 255)
				{
					r = 255;
				}
				if (g > 255)
				{
					g = 255;
				}
				if (b > 255)
				{
					b = 255;
				}
				if (a > 255)
				{
					a = 255;
				}
				Color col = Color.FromArgb(a, r, g, b);
				this.ShowColor(col, true, 0, 0, 0);
				return;
			}
			blueTextBox.BackColor = Color.Red;
		}

		private void lightnessTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			float h;
			float s;
			float l;
			// Only upper limits are clamped: hue to 359, saturation and lightness to 100. A clamp
			// sets outOfRange, which makes ShowColor rewrite the HSV boxes from the resulting RGB
			// color; otherwise the typed text stays as entered.
			if (float.TryParse(hueTextBox.Text, out h) && float.TryParse(saturationTextBox.Text, out s) && float.TryParse(lightnessTextBox.Text, out l))
			{
				bool outOfRange = false;
				if (h > 359)
				{
					h = 359;
					outOfRange = true;
				}
				if (s > 100)
				{
					s = 100;
					outOfRange = true;
				}
				if (l > 100)
				{
					l = 100;
					outOfRange = true;
				}

				Color col = Color.FromArgb(palette.HsvToArgb(h, s, l));
				this.ShowColor(col, outOfRange, h, s, l);
				return;
			}
			lightnessTextBox.BackColor = Color.Red;
		}

		private void hueTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			float h;
			float s;
			float l;
			// Same parse and clamp rules as the lightness handler; the hue box is marked red on
			// failure.
			if (float.TryParse(hueTextBox.Text, out h) && float.TryParse(saturationTextBox.Text, out s) && float.TryParse(lightnessTextBox.Text, out l))
			{
				bool outOfRange = false;
				if (h > 359)
				{
					h = 359;
					outOfRange = true;
				}
				if (s > 100)
				{
					s = 100;
					outOfRange = true;
				}
				if (l > 100)
				{
					l = 100;
					outOfRange = true;
				}

				Color col = Color.FromArgb(palette.HsvToArgb(h, s, l));
				this.ShowColor(col, outOfRange, h, s, l);
				return;
			}
			hueTextBox.BackColor = Color.Red;
		}

		private void saturationTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			float h;
			float s;
			float l;
			// Same parse and clamp rules as the lightness handler; the saturation box is marked
			// red on failure.
			if (float.TryParse(hueTextBox.Text, out h) && float.TryParse(saturationTextBox.Text, out s) && float.TryParse(lightnessTextBox.Text, out l))
			{
				bool outOfRange = false;
				if (h > 359)
				{
					h = 359;
					outOfRange = true;
				}
				if (s > 100)
				{
					s = 100;
					outOfRange = true;
				}
				if (l > 100)
				{
					l = 100;
					outOfRange = true;
				}

				Color col = Color.FromArgb(palette.HsvToArgb(h, s, l));
				this.ShowColor(col, outOfRange, h, s, l);
				return;
			}
			saturationTextBox.BackColor = Color.Red;
		}

		private void lightnessTrackBar_Scroll(object sender, EventArgs e)
		{
			// Redraws the map in place at the bar's lightness, with the same hue and saturation
			// layout as the constructor.
			BitmapData bData = ImageOps.LockBitsSafe(hueSatBitmap, ImageLockMode.ReadWrite);
			for (int x = 0; x < 256; x++)
			{
				for (int y = 0; y < 256; y++)
				{
					double H = (int)((double)360 * (double)x / (double)255);
					double S = (double)y * 100 / (double)255;
					double L = (double)lightnessTrackBar.Value;
					ImageOps.WritePixelToData(x, 255 - y, hueSatBitmap.Width, hueSatBitmap.Height, bData, palette.HsvToArgb(H, S, L));
				}
			}
			ImageOps.UnlockBitmap(hueSatBitmap, bData);
			// Writes the bar value into the lightness box first, so the parse below combines the
			// bar position with the typed hue and saturation.
			lightnessTextBox.Text = System.Math.Round((double)lightnessTrackBar.Value, 1).ToString(Localization.StringTable.DecodedString6());
			float h, s, l;
			if (float.TryParse(hueTextBox.Text, out h) && float.TryParse(saturationTextBox.Text, out s) && float.TryParse(lightnessTextBox.Text, out l))
			{
				bool outOfRange = false;
				if (h > 359)
				{
					h = 359;
					outOfRange = true;
				}
				if (s > 100)
				{
					s = 100;
					outOfRange = true;
				}
				if (l > 100)
				{
					l = 100;
					outOfRange = true;
				}
				Color col = Color.FromArgb(palette.HsvToArgb(h, s, l));
				this.ShowColor(col, outOfRange, h, s, l);
			}
			else
			{
				lightnessTextBox.BackColor = Color.Red;
			}
			hueSatPicture.Image = hueSatBitmap;
		}

		private void paletteStrip_MouseUp(object sender, MouseEventArgs e)
		{
			// Maps the click x to a column by integer division, e.g. with colorCount 16 on the
			// 469-pixel strip, x = 300 gives 300 * 16 / 469 = 10.
			swatchIndex = e.X * palette.colorCount / paletteStrip.Width;
			palette.DrawMarker((Bitmap)paletteStrip.Image, swatchIndex);
			// The new current color is sampled from the strip image, which may already hold edits
			// not yet written to the palette.
			Color col = palette.SampleColor((Bitmap)paletteStrip.Image, swatchIndex);
			this.ShowColor(col, true, 0, 0, 0);
		}

		private void alphaTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			ushort r;
			ushort g;
			ushort b;
			ushort a;
			// Same rules as the red handler; only the alpha box is marked on failure.
			if (ushort.TryParse(redTextBox.Text, out r) && ushort.TryParse(greenTextBox.Text, out g) && ushort.TryParse(blueTextBox.Text, out b) && ushort.TryParse(alphaTextBox.Text, out a))
			{
				if (r > 255)
				{
					r = 255;
				}
				if (g > 255)
				{
					g = 255;
				}
				if (b > 255)
				{
					b = 255;
				}
				if (a > 255)
				{
					a = 255;
				}
				Color col = Color.FromArgb(a, r, g, b);
				this.ShowColor(col, true, 0, 0, 0);
				return;
			}
			alphaTextBox.BackColor = Color.Red;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorPickerForm));
			this.hueSatPicture = new System.Windows.Forms.PictureBox();
			this.redTextBox = new System.Windows.Forms.TextBox();
			this.greenTextBox = new System.Windows.Forms.TextBox();
			this.blueTextBox = new System.Windows.Forms.TextBox();
			this.hueTextBox = new System.Windows.Forms.TextBox();
			this.saturationTextBox = new System.Windows.Forms.TextBox();
			this.lightnessTextBox = new System.Windows.Forms.TextBox();
			this.redLabel = new System.Windows.Forms.Label();
			this.greenLabel = new System.Windows.Forms.Label();
			this.blueLabel = new System.Windows.Forms.Label();
			this.hueLabel = new System.Windows.Forms.Label();
			this.saturationLabel = new System.Windows.Forms.Label();
			this.lightnessLabel = new System.Windows.Forms.Label();
			this.colorPreview = new System.Windows.Forms.PictureBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.lightnessTrackBar = new System.Windows.Forms.TrackBar();
			this.paletteStrip = new System.Windows.Forms.PictureBox();
			this.alphaLabel = new System.Windows.Forms.Label();
			this.alphaTextBox = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.hueSatPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.colorPreview)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lightnessTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.paletteStrip)).BeginInit();
			this.SuspendLayout();
			// hueSatPicture
			this.hueSatPicture.Location = new System.Drawing.Point(227, 63);
			this.hueSatPicture.Name = Localization.StringTable.DecodedString7();
			this.hueSatPicture.Size = new System.Drawing.Size(256, 256);
			this.hueSatPicture.TabIndex = 0;
			this.hueSatPicture.TabStop = false;
			this.hueSatPicture.MouseUp += new System.Windows.Forms.MouseEventHandler(this.hueSatPicture_MouseUp);
			// redTextBox
			this.redTextBox.Location = new System.Drawing.Point(154, 13);
			this.redTextBox.Name = Localization.StringTable.DecodedString8();
			this.redTextBox.Size = new System.Drawing.Size(51, 22);
			this.redTextBox.TabIndex = 1;
			this.redTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.redTextBox_KeyUp);
			// greenTextBox
			this.greenTextBox.Location = new System.Drawing.Point(154, 41);
			this.greenTextBox.Name = Localization.StringTable.DecodedString9();
			this.greenTextBox.Size = new System.Drawing.Size(51, 22);
			this.greenTextBox.TabIndex = 2;
			this.greenTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.greenTextBox_KeyUp);
			// blueTextBox
			this.blueTextBox.Location = new System.Drawing.Point(154, 69);
			this.blueTextBox.Name = Localization.StringTable.DecodedString10();
			this.blueTextBox.Size = new System.Drawing.Size(51, 22);
			this.blueTextBox.TabIndex = 3;
			this.blueTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.blueTextBox_KeyUp);
			// hueTextBox
			this.hueTextBox.Location = new System.Drawing.Point(76, 13);
			this.hueTextBox.Name = Localization.StringTable.DecodedString11();
			this.hueTextBox.Size = new System.Drawing.Size(51, 22);
			this.hueTextBox.TabIndex = 6;
			this.hueTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.hueTextBox_KeyUp);
			// saturationTextBox
			this.saturationTextBox.Location = new System.Drawing.Point(76, 41);
			this.saturationTextBox.Name = Localization.StringTable.DecodedString12();
			this.saturationTextBox.Size = new System.Drawing.Size(51, 22);
			this.saturationTextBox.TabIndex = 5;
			this.saturationTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.saturationTextBox_KeyUp);
			// lightnessTextBox
			this.lightnessTextBox.Location = new System.Drawing.Point(76, 69);
			this.lightnessTextBox.Name = Localization.StringTable.DecodedString13();
			this.lightnessTextBox.Size = new System.Drawing.Size(51, 22);
			this.lightnessTextBox.TabIndex = 4;
			this.lightnessTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lightnessTextBox_KeyUp);
			// redLabel
			this.redLabel.AutoSize = true;
			this.redLabel.Location = new System.Drawing.Point(133, 16);
			this.redLabel.Name = Localization.StringTable.DecodedString14();
			this.redLabel.Size = new System.Drawing.Size(18, 17);
			this.redLabel.TabIndex = 7;
			this.redLabel.Text = Localization.StringTable.DecodedString15();
			// greenLabel
			this.greenLabel.AutoSize = true;
			this.greenLabel.Location = new System.Drawing.Point(133, 44);
			this.greenLabel.Name = Localization.StringTable.DecodedString16();
			this.greenLabel.Size = new System.Drawing.Size(19, 17);
			this.greenLabel.TabIndex = 8;
			this.greenLabel.Text = Localization.StringTable.DecodedString17();
			// blueLabel
			this.blueLabel.AutoSize = true;
			this.blueLabel.Location = new System.Drawing.Point(133, 72);
			this.blueLabel.Name = Localization.StringTable.DecodedString18();
			this.blueLabel.Size = new System.Drawing.Size(17, 17);
			this.blueLabel.TabIndex = 9;
			this.blueLabel.Text = Localization.StringTable.DecodedString19();
			// hueLabel
			this.hueLabel.AutoSize = true;
			this.hueLabel.Location = new System.Drawing.Point(15, 16);
			this.hueLabel.Name = Localization.StringTable.DecodedString20();
			this.hueLabel.Size = new System.Drawing.Size(52, 17);
			this.hueLabel.TabIndex = 10;
			this.hueLabel.Text = Localization.StringTable.DecodedString21();
			// saturationLabel
			this.saturationLabel.AutoSize = true;
			this.saturationLabel.Location = new System.Drawing.Point(15, 44);
			this.saturationLabel.Name = Localization.StringTable.DecodedString22();
			this.saturationLabel.Size = new System.Drawing.Size(53, 17);
			this.saturationLabel.TabIndex = 11;
			this.saturationLabel.Text = Localization.StringTable.DecodedString23();
			// lightnessLabel
			this.lightnessLabel.AutoSize = true;
			this.lightnessLabel.Location = new System.Drawing.Point(16, 72);
			this.lightnessLabel.Name = Localization.StringTable.DecodedString24();
			this.lightnessLabel.Size = new System.Drawing.Size(59, 17);
			this.lightnessLabel.TabIndex = 12;
			this.lightnessLabel.Text = Localization.StringTable.DecodedString25();
			// colorPreview
			this.colorPreview.Location = new System.Drawing.Point(30, 139);
			this.colorPreview.Name = Localization.StringTable.DecodedString26();
			this.colorPreview.Size = new System.Drawing.Size(166, 67);
			this.colorPreview.TabIndex = 13;
			this.colorPreview.TabStop = false;
			// okButton
			this.okButton.Location = new System.Drawing.Point(18, 245);
			this.okButton.Name = Localization.StringTable.DecodedString27();
			this.okButton.Size = new System.Drawing.Size(78, 42);
			this.okButton.TabIndex = 14;
			this.okButton.Text = Localization.StringTable.DecodedString28();
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// cancelButton
			this.cancelButton.Location = new System.Drawing.Point(127, 245);
			this.cancelButton.Name = Localization.StringTable.DecodedString29();
			this.cancelButton.Size = new System.Drawing.Size(78, 42);
			this.cancelButton.TabIndex = 15;
			this.cancelButton.Text = Localization.StringTable.DecodedString30();
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// lightnessTrackBar
			this.lightnessTrackBar.Location = new System.Drawing.Point(227, 5);
			this.lightnessTrackBar.Name = Localization.StringTable.DecodedString31();
			this.lightnessTrackBar.Size = new System.Drawing.Size(256, 56);
			this.lightnessTrackBar.TabIndex = 16;
			this.lightnessTrackBar.Scroll += new System.EventHandler(this.lightnessTrackBar_Scroll);
			// paletteStrip
			this.paletteStrip.Location = new System.Drawing.Point(12, 330);
			this.paletteStrip.Name = Localization.StringTable.DecodedString32();
			this.paletteStrip.Size = new System.Drawing.Size(469, 55);
			this.paletteStrip.TabIndex = 17;
			this.paletteStrip.TabStop = false;
			this.paletteStrip.MouseUp += new System.Windows.Forms.MouseEventHandler(this.paletteStrip_MouseUp);
			// alphaLabel
			this.alphaLabel.AutoSize = true;
			this.alphaLabel.Location = new System.Drawing.Point(133, 103);
			this.alphaLabel.Name = Localization.StringTable.DecodedString33();
			this.alphaLabel.Size = new System.Drawing.Size(17, 17);
			this.alphaLabel.TabIndex = 19;
			this.alphaLabel.Text = Localization.StringTable.DecodedString34();
			// alphaTextBox
			this.alphaTextBox.Location = new System.Drawing.Point(154, 100);
			this.alphaTextBox.Name = Localization.StringTable.DecodedString35();
			this.alphaTextBox.Size = new System.Drawing.Size(51, 22);
			this.alphaTextBox.TabIndex = 18;
			this.alphaTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(alphaTextBox_KeyUp);
			// ColorPickerForm
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(493, 397);
			this.Controls.Add(this.alphaLabel);
			this.Controls.Add(this.alphaTextBox);
			this.Controls.Add(this.paletteStrip);
			this.Controls.Add(this.lightnessTrackBar);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.colorPreview);
			this.Controls.Add(this.lightnessLabel);
			this.Controls.Add(this.saturationLabel);
			this.Controls.Add(this.hueLabel);
			this.Controls.Add(this.blueLabel);
			this.Controls.Add(this.greenLabel);
			this.Controls.Add(this.redLabel);
			this.Controls.Add(this.hueTextBox);
			this.Controls.Add(this.saturationTextBox);
			this.Controls.Add(this.lightnessTextBox);
			this.Controls.Add(this.blueTextBox);
			this.Controls.Add(this.greenTextBox);
			this.Controls.Add(this.redTextBox);
			this.Controls.Add(this.hueSatPicture);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject(Localization.StringTable.DecodedString1())));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = Localization.StringTable.DecodedString36();
			this.Text = Localization.StringTable.DecodedString37();
			((System.ComponentModel.ISupportInitialize)(this.hueSatPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.colorPreview)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lightnessTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.paletteStrip)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
