/*
 * A Windows Forms window drives a Direct3D pixel editor for a strip of animation frames, with a
 * palette, a scrollable zoomed canvas and a floating animation preview. Mouse handlers map screen
 * positions to canvas pixels through a shared view state (zoomX/Y, scaleX/Y, scrollX/Y,
 * stripHeight). While a button is held they gather points in strokePoints, and MouseUp paints them
 * into the frame bitmap and its two textures, recording old colours in the frame's undo history.
 * RenderFrame, called from outside, redraws everything, including a preview of pending points. Any
 * change to the view state is followed by rebuilding the textures that bake it in, and busy blocks
 * input during fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Microsoft.DirectX.Direct3D;

using Gif;
using Localization;

namespace App
{
	public class MainForm : Form
	{
		public const String Version = "0.900";

		// One degree, a quarter turn and a mouse wheel step, in radians
		private const double OneDegree = Math.PI / 180;
		private const double QuarterTurn = Math.PI / 2;
		/// <summary>
		/// Pi/32 is about 0.098 radians, roughly 5.6 degrees, so 64 wheel notches add up to a full
		/// turn of a floating selection.
		/// </summary>
		private const double WheelStep = Math.PI / 32;

		// Floating window with the animation preview
		private OverlayForm overlay;

		// DirectX direct reference
		private static Device device;

		// DirectX parameters containing instructions on how our device should be created
		private PresentParameters presentParams;

		// The edited sprite strip
		public static SpriteStrip document;

		/// <summary>
		/// Animation player over the document. It is created once in InitializeEditor, handed to
		/// every OverlayForm that ShowOverlay creates, and paused or resumed by SuspendUi and
		/// ResumeUi through SetPlaying.
		/// </summary>
		private AnimatedSprite animation;
		/// <summary>
		/// Colour palette drawn at the window's top-left corner each frame. Its selected colour is
		/// what strokes, fills and colour replacement paint with, and clicks reach it through
		/// HandleMouseDown at offset 0, 75.
		/// </summary>
		private PaletteEditor palette;
		/// <summary>
		/// Table for the ellipse plotter, passed to LinePlotter.CircleLine. Its step is a quarter
		/// turn over twice the longer canvas side: for 64 by 64 that is (pi/2)/128, about 0.0123
		/// radians. TryResizeCanvas rebuilds it when the size changes.
		/// </summary>
		private SineTable sineTable;
		/// <summary>
		/// Settings read throughout: the undo limit for each new frame history, whether consecutive
		/// stroke points are joined by lines, and the pixel size, repeat count and frame delay used
		/// by export.
		/// </summary>
		public LicenseSettings imageSettings;
		/// <summary>
		/// Floating selection. While IsCaptured is true, undo, fills, copy and paste work on its
		/// preview bitmap and its own history instead of the frame, and freehand and shape drawing
		/// are refused.
		/// </summary>
		private SelectionCapture capture;

		// Shape drawing in progress
		private bool drawingArc;
		/// <summary>
		/// MouseDown sets the flag matching the tool, and each MouseMove replaces strokePoints with
		/// a freshly plotted outline. MouseUp commits the outline and clears the three shape flags;
		/// drawingSelection is cleared in MouseUp's selection branch instead.
		/// </summary>
		private bool drawingOutline;
		private bool drawingCircle;
		private bool drawingSelection;

		/// <summary>
		/// Client area size set by the layout code. Outside the maximized state it is 70 + zoom *
		/// canvas + 25 wide and 150 + zoom * canvas + strip + 25 high: zoom 3 on 64 by 64 with a
		/// 64-pixel strip gives 287 by 431.
		/// </summary>
		private int clientWidth;
		private int clientHeight;

		// Current rotation angle in radians
		private double rotation;

		/// <summary>
		/// Bitmap font used to label frames in the strip drawn by document.DrawFrames.
		/// </summary>
		private BitmapFont font;
		/// <summary>
		/// Current tool. Number keys, toolbar buttons and the modifier keys change it through
		/// SelectMode, and the mouse handlers branch on GetMode.
		/// </summary>
		private ModeMenu modeMenu;

		// Texture of the pixel grid
		private Texture gridTexture;

		// Is the image changed since the last save
		private bool modified;

		// Modifier keys
		private bool shiftDown;
		/// <summary>
		/// Held state, and the state seen by the previous UpdateModifiers call. Comparing the two
		/// finds the moment a key goes down, so the tool switch and the savedMode capture happen
		/// once per press.
		/// </summary>
		private bool controlDown;
		private bool tabDown;
		private bool shiftWasDown;
		private bool controlWasDown;
		private bool tabWasDown;

		// A long operation is running
		private bool busy;

		/// <summary>
		/// Bulge of the arc being dragged. MouseDown in arc mode resets it to 0, and each wheel
		/// notch steps it by one, after which the arc is replotted with LinePlotter.ArcLine.
		/// </summary>
		private int arcDepth;
		/// <summary>
		/// Tool in use before Shift, Control or Tab switched to arc, rectangle or ellipse; any of
		/// those keys going up selects it again.
		/// </summary>
		private ModeMenu.MenuMode savedMode;

		// Panning with the middle mouse button
		private bool panning;
		/// <summary>
		/// Pan anchor set by a middle-button MouseDown: the cursor position in visible canvas
		/// columns and rows, and the scroll offset at that moment. MouseMove measures the cursor's
		/// move from this anchor.
		/// </summary>
		private int panStartX;
		private int panStartY;
		private int panOriginX;
		private int panOriginY;

		/// <summary>
		/// Swatch and brush reach in force when a selection drag starts. The drag forces reach 1
		/// and a custom colour, and MouseUp puts both back.
		/// </summary>
		private int savedSwatch;
		private int savedBrushReach;
		/// <summary>
		/// True once Smudge has opened an undo group during the current drag, so MouseUp knows to
		/// close it.
		/// </summary>
		private bool smudgeGroupOpen;
		/// <summary>
		/// Colour of the current drag, chosen on every MouseMove: the transparent key colour for a
		/// right-button drag outside selection dragging, otherwise the palette colour. Rotation by
		/// keys or wheel reuses it to replot shapes.
		/// </summary>
		private int strokeColor;

		/// <summary>
		/// Canvas pixel shown at the top-left of the visible area. With scaleX above 1 only
		/// canvasWidth / scaleX columns show, so scrollX ranges from 0 to canvasWidth minus that
		/// count; the same holds vertically.
		/// </summary>
		private int scrollX;
		private int scrollY;

		// A flood fill is running
		private bool filling;

		private IContainer components;
		/// <summary>
		/// Menu, status and tool strip items built in InitializeComponent. The editing code also
		/// writes the status labels to show position, colour, reference, modifiers and selection
		/// state.
		/// </summary>
		private MenuStrip menuStrip;
		private ToolStripMenuItem fileMenu;
		private ToolStripMenuItem newMenu;
		private ToolStripMenuItem openMenuItem;
		private ToolStripMenuItem saveMenuItem;
		private ToolStripMenuItem exportMenuItem;
		private ToolStripMenuItem editMenu;
		private ToolStripMenuItem addFrameMenuItem;
		private ToolStripMenuItem new32MenuItem;
		private ToolStripMenuItem new64MenuItem;
		private ToolStripMenuItem newCustomMenuItem;
		private ToolStripMenuItem viewMenu;
		private ToolStripMenuItem toggleGridMenuItem;
		private ToolStripMenuItem zoomInMenuItem;
		private ToolStripMenuItem zoomOutMenuItem;
		private StatusStrip statusStrip;
		public ToolStripStatusLabel statusLabel;
		private ToolStripMenuItem new128MenuItem;
		private ToolStripStatusLabel positionLabel;
		private ToolStripMenuItem toolsMenu;
		private ToolStripMenuItem undoStepMenuItem;
		private ToolStripMenuItem undoGroupMenuItem;
		private ToolStripStatusLabel colorLabel;
		private ToolStripMenuItem nextFrameMenuItem;
		private ToolStripMenuItem previousFrameMenuItem;
		private ToolStripMenuItem referenceMenu;
		private ToolStripMenuItem loadReferenceMenuItem;
		private ToolStripMenuItem referenceFrameMenu;
		private ToolStripMenuItem clearReferenceMenuItem;
		private ToolStripMenuItem referenceFrameOneMenuItem;
		private ToolStripMenuItem copyMenuItem;
		private ToolStripMenuItem pasteMenuItem;
		private ToolStripStatusLabel referenceLabel;
		private ToolStripStatusLabel modifierLabel;
		private ToolStripStatusLabel selectionLabel;
		private ToolStripMenuItem removeFrameMenuItem;
		private ToolStrip toolStrip;
		public ToolStripButton pointerToolButton;
		public ToolStripButton arcToolButton;
		public ToolStripSeparator toolSeparatorOne;
		public ToolStripButton colorPickToolButton;
		public ToolStripButton fillToolButton;
		public ToolStripButton outlineFillToolButton;
		public ToolStripSeparator toolSeparatorTwo;
		public ToolStripButton rectangleToolButton;
		public ToolStripButton ellipseToolButton;
		public ToolStripButton selectToolButton;
		private ToolStripMenuItem resampleReferenceMenuItem;
		private ToolStripMenuItem selectionMenu;
		private ToolStripMenuItem selectAllMenuItem;
		private ToolStripMenuItem commitSelectionMenuItem;
		private ToolStripMenuItem mirrorSelectionMenuItem;
		private ToolStripMenuItem mirrorSelectionAgainMenuItem;
		private ToolStripMenuItem rotateQuarterMenuItem;
		private ToolStripMenuItem deleteSelectionMenuItem;
		private ToolStripMenuItem copySelectionMenuItem;
		private ToolStripMenuItem pasteIntoSelectionMenuItem;
		private ToolStripMenuItem rotateRightMenuItem;
		private ToolStripMenuItem rotateLeftMenuItem;
		private ToolStripMenuItem rotateBackMenuItem;
		private ToolStripMenuItem colorMenu;
		private ToolStripMenuItem pickColorMenuItem;
		private ToolStripMenuItem helpMenu;
		private ToolStripMenuItem brighterMenuItem;
		private ToolStripMenuItem darkerMenuItem;
		private ToolStripMenuItem lessOpaqueMenuItem;
		private ToolStripMenuItem moreOpaqueMenuItem;
		private ToolStripMenuItem toggleStripMenuItem;
		private ToolStripMenuItem invertSelectionMenuItem;
		private ToolStripMenuItem saveAsMenuItem;
		private ToolStripMenuItem toggleBackgroundMenuItem;
		public ToolStripButton replaceColorToolButton;
		public ToolStripButton smudgeToolButton;
		private ToolStripDropDownButton brushSizeButton;
		private ToolStripMenuItem brushSizeOneMenuItem;
		private ToolStripMenuItem brushSizeTwoMenuItem;
		private ToolStripMenuItem brushSizeThreeMenuItem;
		private ToolStripMenuItem pasteAsSelectionMenuItem;
		private ToolStripProgressBar progressBar;
		private ToolStripMenuItem helpMenuItem;
		private ToolStripMenuItem registerMenuItem;
		private ToolStripMenuItem toggleToolsMenuItem;
		private ToolStripMenuItem animationMenu;
		private ToolStripMenuItem animationZoomInMenuItem;
		private ToolStripMenuItem animationZoomOutMenuItem;
		private ToolStripMenuItem shorterFrameTimeMenuItem;
		private ToolStripMenuItem longerFrameTimeMenuItem;

		/// <summary>
		/// FormClosing clears this once closing is confirmed, after which RenderFrame draws
		/// nothing.
		/// </summary>
		public bool running = true;
		private DebugLogger logger = new DebugLogger();
		/// <summary>
		/// Scroll bars drawn beside the canvas. Each mouse handler offers the event to HandleMouse
		/// first, with 0 for click, 1 for down, 2 for up and 3 for move, and it may change scrollX
		/// and scrollY through its ref arguments.
		/// </summary>
		private TrackBar2 trackBar = new TrackBar2();
		/// <summary>
		/// Reference image drawn under the canvas. Its texture depends on zoom, scale and scroll,
		/// so it is recreated after changes to them.
		/// </summary>
		private TextureSprite reference = new TextureSprite();
		/// <summary>
		/// Built once when the form is created, from the user name, machine name, day of year and
		/// year joined by separators from the string table; RegisterClick passes it to
		/// SettingsForm.
		/// </summary>
		public string registrationInfo = string.Concat(new object[] { Environment.UserName, StringTable.DecodedString39(), Environment.MachineName, StringTable.DecodedString40(), DateTime.Now.DayOfYear, StringTable.DecodedString40(), DateTime.Now.Year });
		private bool showGrid = true;
		private bool showStrip = true;
		/// <summary>
		/// Height of the frame strip above the canvas: equal to canvasHeight while the strip is
		/// shown and 0 while it is hidden. Every vertical offset from the strip down to the canvas
		/// adds it.
		/// </summary>
		private int stripHeight = canvasHeight;
		/// <summary>
		/// DecodedString41 serves as the no-file-yet value. SaveClick and SaveDocument compare
		/// against it to decide whether to ask for a file name, and TryResizeCanvas restores it.
		/// </summary>
		private string fileName = StringTable.DecodedString41();
		/// <summary>
		/// Whether the animation window is shown and playing; see SuspendUi.
		/// </summary>
		private bool uiActive = true;
		/// <summary>
		/// Drag corners in canvas pixels, (-1, -1) until the first MouseDown on the canvas. While a
		/// selection is moved, startPoint advances to each new position so that every move is
		/// relative to the last.
		/// </summary>
		private Point startPoint = new Point(-1, -1);
		private Point endPoint = new Point(-1, -1);
		/// <summary>
		/// Extra magnification on top of zoom once the canvas no longer fits. A canvas pixel takes
		/// zoom * scale screen pixels, and the layout code keeps zoomX * scaleX equal to zoomY *
		/// scaleY so cells stay square.
		/// </summary>
		private double scaleX = 1d;
		private double scaleY = 1d;
		/// <summary>
		/// 1 paints one pixel, 2 a 2 by 2 block growing right and down, and 3 the full 3 by 3
		/// block; see GetBrushPoints.
		/// </summary>
		public int brushReach = 1;

		/// <summary>
		/// Static so other classes can read the canvas size and zoom. Zoom is screen pixels per
		/// canvas pixel before scale is applied.
		/// </summary>
		public static int canvasWidth = 64;
		public static int canvasHeight = 64;
		public static double zoomX = 3d;
		public static double zoomY = 3d;
		/// <summary>
		/// Points of the stroke or shape being drawn: X and Y in canvas pixels, Z the ARGB colour.
		/// RenderFrame previews them every frame, and MouseUp either paints them through
		/// CommitStroke or discards them.
		/// </summary>
		private static LinkedList<Point3D> strokePoints = new LinkedList<Point3D>();
		/// <summary>
		/// One displayed cell (zoom * scale square) filled with a single colour, stamped once per
		/// previewed brush point.
		/// </summary>
		private static Texture brushTexture = null;

		/// <summary>
		/// Constructs the MainForm instance
		/// </summary>
		public MainForm()
		{
			// InitializeComponent runs first so the form is set up before InitializeEditor binds
			// the Direct3D device to it and sizes its client area.
			InitializeComponent();
			InitializeEditor();
			// The wheel handler is attached here; the other mouse events are attached in
			// InitializeComponent.
			this.MouseWheel += new MouseEventHandler(MainForm_MouseWheel);
			positionLabel.Text = StringTable.DecodedString42();
		}

		public void ShowOverlay()
		{
			// RenderFrame calls this every frame, so if the user closes the preview window, a new
			// one is created, sized, placed at this form's right edge and shown on the next frame.
			if (overlay == null || overlay.IsDisposed)
			{
				overlay = new OverlayForm(animation, this);
				overlay.ResizeToContent();
				overlay.PositionLeft(this.Right, Screen.FromControl(this).Bounds.Width);
				overlay.Render(document);
				overlay.Show();
			}
		}

		/// <summary>
		/// Creation order matters. The device comes first because the document, animation, palette,
		/// font and textures are built on it. ZoomIn runs last because it builds the grid, brush,
		/// scroll bar, reference and selection textures that RenderFrame draws.
		/// </summary>
		public void InitializeEditor()
		{
			imageSettings = new LicenseSettings();
			modeMenu = new ModeMenu(this);
			presentParams = new PresentParameters();
			// A windowed device with the copy swap effect. The render states below turn off
			// lighting, depth, stencil, fog and culling, since everything is drawn as flat 2D
			// sprites.
			presentParams.SwapEffect = SwapEffect.Copy;
			presentParams.Windowed = true;
			device = new Device(0, DeviceType.Hardware, this,
								CreateFlags.HardwareVertexProcessing, presentParams);
			device.RenderState.Lighting = false;
			device.RenderState.ZBufferEnable = false;
			device.RenderState.ZBufferWriteEnable = false;
			device.RenderState.StencilEnable = false;
			device.RenderState.FogEnable = false;
			device.RenderState.CullMode = Cull.None;
			device.RenderState.EnableAdaptiveTessellation = false;
			device.RenderState.SeparateAlphaBlendEnabled = false;
			// A maximized window keeps its size; otherwise the client area is fitted to the canvas
			// at the current zoom.
			if (WindowState != FormWindowState.Maximized) {
				clientWidth = 70 + (int)(zoomX * canvasWidth) + 25;
				clientHeight = 150 + (int)(zoomY * canvasHeight) + stripHeight + 25;
				this.SetClientSizeCore(clientWidth, clientHeight);
			}
			this.SetClientSizeCore(clientWidth, clientHeight);
			document = new SpriteStrip(device, StringTable.DecodedString41(), imageSettings,
									   canvasWidth, canvasHeight, 0f, 0f);
			document.BuildBorderTextures(document.TransparentKeyColor());
			animation = new AnimatedSprite(device, document, true);
			ShowOverlay();
			palette = new PaletteEditor(device, 0, 75, 35, 320, this);
			// Same step formula as TryResizeCanvas: for the default 64 by 64 canvas this is
			// (pi/2)/128, about 0.0123 radians.
			sineTable = new SineTable(QuarterTurn / (2 * (canvasWidth > canvasHeight ? canvasWidth : canvasHeight)));
			font = new BitmapFont(device);
			capture = new SelectionCapture(imageSettings);
			// Zoom goes from its initial 3 to 4 here. With 64 by 64 and a 64-pixel strip, the
			// client becomes 351 by 495, leaving 291 by 281 pixels for a 256 by 256 canvas, so no
			// scale is needed.
			ZoomIn(-1, -1);
		}

		/// <summary>
		/// Converts a canvas point to screen coordinates the same way DrawScaled places the canvas,
		/// with the origin at 60, 75 + strip + 25. At zoom 4, scale 1, no scroll and a 64-pixel
		/// strip, point (10, 10) lands at (100, 204). The cell size is rounded up.
		/// </summary>
		public void DrawBrushPreview(Sprite sprite, Point3D point)
		{
			int width = (int)Math.Ceiling(zoomX * scaleX);
			int height = (int)Math.Ceiling(zoomY * scaleY);
			int x = (int)(35d + (point.X - scrollX) * zoomX * scaleX + 25d);
			int y = (int)(75d + (point.Y - scrollY) * zoomY * scaleY + stripHeight + 25d);
			sprite.Draw2D(brushTexture, new Rectangle(0, 0, width, height), new SizeF(width, height),
						  new PointF(x, y), Color.White);
		}

		/// <summary>
		/// Draws one whole frame of the window and passes the given time to the animation window.
		/// Layer order is reference, palette, frame strip, canvas with the selection above or below
		/// it, stroke preview, grid dots, then scroll bars.
		/// </summary>
		public void RenderFrame(long time)
		{
			if (!running) return;
			int lastColor;
			Point3D previous;
			int result;
			try {
				// The back buffer is cleared to the document's transparent key colour, which
				// therefore shows wherever no layer covers it.
				device.Clear(ClearFlags.Target, document.TransparentKeyColor(), 1f, 0);
				device.BeginScene();
				using (Sprite sprite = new Sprite(device)) {
					sprite.Begin(SpriteFlags.AlphaBlend);
					reference.Draw(sprite, canvasWidth, canvasHeight, zoomX, zoomY, stripHeight);
					palette.Draw(sprite, 0, 0);
					if (showStrip) {
						document.DrawFrames(sprite, 60, 75, font, ClientSize.Width - 100);
					}
					// When the selection is inverted, its preview is drawn before the canvas so
					// the canvas is blended over it; otherwise it is drawn after, on top.
					if (capture.IsInverted()) {
						capture.DrawPreview(sprite, 60, 75 + stripHeight + 25, zoomX, zoomY,
											scaleX, scaleY, scrollX, scrollY);
					}
					document.DrawScaled(sprite, 60, 75 + stripHeight + 25, zoomX, zoomY);
					if (!capture.IsInverted()) {
						capture.DrawPreview(sprite, 60, 75 + stripHeight + 25, zoomX, zoomY,
											scaleX, scaleY, scrollX, scrollY);
					}
					// Recreates the animation window if it was closed, then advances its animation
					// to the given time.
					ShowOverlay();
					overlay.Tick(time);

					// Stroke that is being drawn
					lastColor = 0;
					// The brush texture is rebuilt only when the colour changes from one point to
					// the next, so a one-colour stroke costs one rebuild per frame.
					if (strokePoints.First != null) {
						BuildBrushTexture(strokePoints.First.Value.Z);
						lastColor = strokePoints.First.Value.Z;
					}
					previous.X = -1;
					previous.Y = -1;
					previous.Z = 0;
					foreach (Point3D point in strokePoints) {
						if (lastColor != point.Z) {
							BuildBrushTexture(point.Z);
							lastColor = point.Z;
						}
						// With line joining on, each point is linked to the previous one by a
						// straight line so fast mouse moves leave no gaps. Selection, rectangle
						// and ellipse outlines are previewed point by point. The first point has
						// no predecessor, which X -1 marks.
						if (imageSettings.IsLineJoining() && previous.X != -1 && !drawingSelection &&
							!drawingOutline && !drawingCircle) {
							LinkedList<Point3D> line = LinePlotter.StraightLine(new Point(previous.X, previous.Y),
																				 new Point(point.X, point.Y), point.Z);
							foreach (Point3D linePoint in line) {
								foreach (Point3D brushPoint in GetBrushPoints(linePoint)) {
									DrawBrushPreview(sprite, brushPoint);
								}
							}
						} else {
							foreach (Point3D brushPoint in GetBrushPoints(point)) {
								DrawBrushPreview(sprite, brushPoint);
							}
						}
						previous = point;
					}
					// Grid dots appear only when each canvas pixel takes more than one screen
					// pixel in both directions.
					if (zoomX > 1d && zoomY > 1d) {
						DrawGrid(sprite);
					}
					trackBar.DrawTextures(sprite, 35, 75 + stripHeight, (int)(canvasWidth * zoomX),
										  (int)(canvasHeight * zoomY));
					sprite.End();
				}
				device.EndScene();
				device.Present();
			} catch (DeviceLostException) {
				// On a lost device the loop polls every 200 ms until the device is no longer lost,
				// then resets it with the original parameters; the frame in progress is dropped.
				while (true) {
					device.CheckCooperativeLevel(out result);
					if (result != (int)ResultCode.DeviceLost) {
						break;
					}
					Thread.Sleep(200);
				}
				device.Reset(presentParams);
			}
		}

		/// <summary>
		/// Marks the top-left corner of each displayed cell with one dot in the document's current
		/// colour. At zoom 4 and scale 1 on a 64-pixel-wide canvas, the texture is 256 wide with a
		/// dot every 4 pixels, 64 per row; with scale 2 the step is 8, giving 32.
		/// </summary>
		private void BuildGridTexture()
		{
			// The previous texture is released, and a collection forced, before the new one is
			// allocated.
			if (gridTexture != null) {
				gridTexture.Dispose();
				gridTexture = null;
				GC.Collect();
			}
			int width = (int)(canvasWidth * zoomX);
			int height = (int)(canvasHeight * zoomY);
			int color = document.GetCurrentColor().ToArgb();
			Texture texture = new Texture(device, width, height, 1, Usage.None, Format.A8R8G8B8,
										  Pool.Managed);
			IntPtr data = ImageOps.LockTextureData(texture, ImageLockMode.ReadWrite);
			for (double x = 0d; x < width; x += zoomX * scaleX)
				for (double y = 0d; y < height; y += zoomY * scaleY)
					ImageOps.WritePixelAt((int)x, (int)y, width, height, data, color);
			ImageOps.UnlockTexture(texture);
			gridTexture = texture;
		}

		/// <summary>
		/// Drawn at the canvas origin with the texture's own size, so the dots line up with the
		/// cells. The R key and the View menu toggle showGrid.
		/// </summary>
		private void DrawGrid(Sprite sprite)
		{
			if (showGrid) {
				sprite.Draw2D(gridTexture, new Rectangle(0, 0, (int)(canvasWidth * zoomX),
														 (int)(canvasHeight * zoomY)),
							  new Size((int)(canvasWidth * zoomX), (int)(canvasHeight * zoomY)),
							  new Point(60, 75 + stripHeight + 25), Color.White);
			}
		}

		private void HandleError(Exception e)
		{
			// On an unexpected error, the document is saved into the application data folder and
			// the program exits, whether or not the save succeeds; the message tells which.
			fileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			fileName += StringTable.DecodedString43();
			try
			{
				bool saved = SaveDocument();
				MessageBox.Show(saved ? StringTable.DecodedString44() : StringTable.DecodedString45());
				Application.Exit();
			}
			catch (Exception)
			{
				MessageBox.Show(StringTable.DecodedString45());
				Application.Exit();
			}
		}

		/// <summary>
		/// Starts a new, empty image of the given size
		/// </summary>
		public bool TryResizeCanvas(int width, int height)
		{
			// Asks before making a canvas over 262144 pixels: 600 by 500 (300000) needs a Yes,
			// while 512 by 512 is exactly 262144 and goes ahead. Declining leaves everything
			// unchanged and returns false, and OpenClick then stops loading.
			if (width * height > 262144 &&
				MessageBox.Show(StringTable.DecodedString46(), StringTable.DecodedString47(),
								MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
				return false;
			// From here the editor is reset in order: canvas statics, strip height, sine table, a
			// single blank frame with a fresh undo history, zoom, selection, scroll bars and
			// scroll, then FitToWindow and the grid.
			canvasWidth = width;
			canvasHeight = height;
			// A hidden strip stays hidden at height 0; a shown one follows the new canvas height.
			if (showStrip) {
				stripHeight = canvasHeight;
			}
			sineTable.BuildTable(QuarterTurn / (2 * (canvasWidth > canvasHeight ? canvasWidth : canvasHeight)));
			Bitmap bitmap = new Bitmap(canvasWidth, canvasHeight);
			LinkedList<Bitmap> frames = new LinkedList<Bitmap>();
			frames.AddLast(bitmap);
			// The document is reduced to one row holding one blank frame. Loaders that call this
			// method then replace that row with their own frames.
			document.BitmapRows.Clear();
			document.BitmapRows.Add(frames);
			document.FrameWidth = canvasWidth;
			document.FrameHeight = canvasHeight;
			document.RebuildTextures(document.TransparentKeyColor());
			// RebuildTextures makes new texture lists, so the start pointers are set afterwards,
			// to the first nodes of the new lists.
			document.StartFrame = document.BitmapRows[0].First;
			document.StartTexture = document.TextureRows[0].First;
			ShowOverlay();
			overlay.Render(document);
			LinkedList<UndoHistory> histories = new LinkedList<UndoHistory>();
			// Each frame's undo history is limited by the undo limit from the settings.
			histories.AddLast(new UndoHistory(imageSettings.GetUndoLimit()));
			document.FrameData.Clear();
			document.FrameData.Add(histories);
			// Zoom restarts at 5, and FitToWindow then shrinks it if the window cannot hold it.
			zoomX = zoomY = 5d;
			if (WindowState != FormWindowState.Maximized) {
				clientWidth = 70 + (int)(zoomX * canvasWidth) + 25;
				clientHeight = 150 + (int)(zoomY * canvasHeight) + stripHeight + 25;
				this.SetClientSizeCore(clientWidth, clientHeight);
			}
			overlay.ResizeToContent();
			overlay.PositionLeft(this.Right, Screen.FromControl(this).Bounds.Width);
			document.BuildBorderTextures(document.TransparentKeyColor());
			capture.Reset();
			selectionLabel.Text = StringTable.DecodedString41();
			selectionLabel.BackColor = Control.DefaultBackColor;
			trackBar.ResetState();
			scrollX = scrollY = 0;
			FitToWindow();
			BuildGridTexture();
			// A new canvas has no changes and no name, so the next save asks for a file name.
			modified = false;
			fileName = StringTable.DecodedString41();
			this.Text = StringTable.DecodedString48();
			return true;
		}

		#region Actions

		private void New32Click(object sender, EventArgs e)
		{
			if (busy) return;
			// Each New handler does nothing while busy and stops if the user cancels the
			// unsaved-changes prompt, which may also save first.
			if (!ConfirmDiscardChanges()) return;
			TryResizeCanvas(32, 32);
		}

		private void New64Click(object sender, EventArgs e)
		{
			if (busy) return;
			if (!ConfirmDiscardChanges()) return;
			TryResizeCanvas(64, 64);
		}

		private void ToggleGridClick(object sender, EventArgs e)
		{
			if (busy) return;
			showGrid = !showGrid;
		}

		/// <summary>
		/// Fits the zoom to the window size
		/// </summary>
		private void FitToWindow()
		{
			// In a normal window the client area is first resized to the canvas at the current
			// zoom; when maximized, the existing size is taken as given.
			if (WindowState != FormWindowState.Maximized) {
				clientWidth = 70 + (int)(zoomX * canvasWidth) + 25;
				clientHeight = 150 + (int)(zoomY * canvasHeight) + stripHeight + 25;
				this.SetClientSizeCore(clientWidth, clientHeight);
			} else {
				clientWidth = ClientSize.Width;
				clientHeight = ClientSize.Height;
			}
			// The strip is hidden when it would leave no room for the canvas: it must be lower
			// than the client height minus the 100 pixels of fixed margins.
			if (showStrip && stripHeight >= clientHeight - 75 - 25) {
				showStrip = !showStrip;
				stripHeight = 0;
			}
			// Room for the canvas after the 60-pixel left offset and, vertically, after the
			// 75-pixel top, the strip and a 25-pixel gap.
			int availableWidth = clientWidth - 35 - 25;
			int availableHeight = clientHeight - 75 - stripHeight - 25;
			int scaledWidth = (int)(canvasWidth * zoomX * scaleX);
			int scaledHeight = (int)(canvasHeight * zoomY * scaleY);
			// fit is the zoom that would exactly fill the room; current is the zoom times scale
			// now in use. When current is larger, zoom drops to fit and scale becomes 1 + current
			// / fit. With room 200 for 64 pixels (fit 3.125) and zoom 5, zoom becomes 3.125 and
			// scale 2.6, so about 24 columns show.
			double fitX = (double)availableWidth / (double)canvasWidth;
			double currentX = (double)scaledWidth / (double)canvasWidth;
			double fitY = (double)availableHeight / (double)canvasHeight;
			double currentY = (double)scaledHeight / (double)canvasHeight;
			scaleX = scaleY = 1d;
			if (currentX > fitX) {
				zoomX = fitX;
				scaleX = 1d + currentX / fitX;
			}
			if (currentY > fitY) {
				zoomY = fitY;
				scaleY = 1d + currentY / fitY;
			}
			// Every texture below bakes in zoom, scale or scroll, so each one is rebuilt after the
			// layout changes.
			BuildBrushTexture(palette.GetSelectedColor().ToArgb());
			document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
			capture.BuildTexture(zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
								 scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor());
			overlay.PositionLeft(this.Right, Screen.FromControl(this).Bounds.Width);
			BuildGridTexture();
			trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
			reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
			this.Update();
		}

		/// <summary>
		/// Zooms in, keeping the given canvas point in place (-1 for the middle)
		/// </summary>
		private void ZoomIn(int x, int y)
		{
			// Zoom rises by one whole step in both directions. If the result no longer fits, zoom
			// is capped to the room and the difference moves into scale, and scroll shifts so the
			// anchor point keeps its place.
			zoomX++;
			zoomY++;
			if (WindowState != FormWindowState.Maximized) {
				clientWidth = 70 + (int)(zoomX * canvasWidth) + 25;
				clientHeight = 150 + (int)(zoomY * canvasHeight) + stripHeight + 25;
				this.SetClientSizeCore(clientWidth, clientHeight);
			} else {
				clientWidth = ClientSize.Width;
				clientHeight = ClientSize.Height;
			}
			int availableWidth = clientWidth - 35 - 25;
			// The zoom functions hold back 50 more pixels of height than FitToWindow.
			int availableHeight = clientHeight - 75 - stripHeight - 25 - 50;
			int scaledWidth = (int)(canvasWidth * zoomX * scaleX);
			int scaledHeight = (int)(canvasHeight * zoomY * scaleY);
			double ratioX = (double)scaledWidth / (double)availableWidth;
			double ratioY = (double)scaledHeight / (double)availableHeight;
			// Horizontal
			if (ratioX > 1d) {
				// zoomX is capped to the room (never below 1), then scaleX is set so a cell is as
				// wide as it is high. With zoomY 6, scaleY 1 and zoomX capped at 4, scaleX becomes
				// 1.5, and both sides are 6 screen pixels.
				zoomX = (double)availableWidth / (double)canvasWidth;
				if (zoomX < 1d) {
					zoomX = 1d;
				}
				int oldVisible = (int)(canvasWidth / scaleX);
				scaleX = zoomY * scaleY / zoomX;
				int newVisible = (int)(canvasWidth / scaleX);
				// Fewer columns now show, and the lost ones are taken from both sides in
				// proportion to where the anchor sits. With 64 visible shrinking to 32, a centred
				// zoom adds 16 to scrollX. An anchor at column 48 adds 32 * 48/64 = 24, so column
				// 48 stays three quarters of the way across.
				int difference = oldVisible - newVisible;
				if (x == -1) {
					scrollX += difference / 2;
				} else {
					double share = (double)(x - scrollX) / (double)oldVisible;
					scrollX += (int)(difference * share);
				}
				if (scrollX < 0) {
					scrollX = 0;
				}
				if (scaleX < 1d) {
					scaleX = 1d;
				}
			}
			// Vertical
			if (ratioY > 1d) {
				// Vertical counterpart of the block above, matching scaleY to the horizontal cell
				// size.
				zoomY = (double)availableHeight / (double)canvasHeight;
				if (zoomY < 1d) {
					zoomY = 1d;
				}
				int oldVisible = (int)(canvasHeight / scaleY);
				scaleY = zoomX * scaleX / zoomY;
				int newVisible = (int)(canvasHeight / scaleY);
				int difference = oldVisible - newVisible;
				if (y == -1) {
					scrollY += difference / 2;
				} else {
					double share = (double)(y - scrollY) / (double)oldVisible;
					scrollY += (int)(difference * share);
				}
				if (scrollY < 0) {
					scrollY = 0;
				}
				if (scaleY < 1d) {
					scaleY = 1d;
				}
			}
			// If one cell would be larger than the whole room, the step is undone by zooming out
			// instead.
			if (scaleX * zoomX > availableWidth || scaleY * zoomY > availableHeight) {
				ZoomOut();
				return;
			}
			BuildBrushTexture(palette.GetSelectedColor().ToArgb());
			document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
			overlay.PositionLeft(this.Right, Screen.FromControl(this).Bounds.Width);
			BuildGridTexture();
			trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
			reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
			this.Update();
			// If the selection texture cannot be built at this size, ZoomOut is repeated until it
			// reports success.
			if (!capture.BuildTexture(zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
									  scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor())) {
				while (!ZoomOut()) {
				}
			}
		}

		/// <summary>
		/// Zooms out; false when the selection texture could not be built
		/// </summary>
		private bool ZoomOut()
		{
			// Steps the zoom down. Then, for each axis where the whole canvas now fits and scale
			// was above 1, it gives the old zoom back and reduces scale instead, recentring and
			// clamping scroll. The return value comes from rebuilding the selection texture, and
			// ZoomIn uses it to keep stepping down.
			logger.Log(StringTable.DecodedString49());
			if (WindowState != FormWindowState.Maximized) {
				clientWidth = 70 + (int)(zoomX * canvasWidth) + 25;
				clientHeight = 150 + (int)(zoomY * canvasHeight) + stripHeight + 25;
				this.SetClientSizeCore(clientWidth, clientHeight);
			} else {
				clientWidth = ClientSize.Width;
				clientHeight = ClientSize.Height;
			}
			logger.Log(string.Concat(new object[] { StringTable.DecodedString50(), clientWidth,
													StringTable.DecodedString51(), clientHeight }));
			// Values before the step, restored on an axis that turns out to fit.
			double previousZoomX = zoomX;
			double previousZoomY = zoomY;
			int availableWidth = clientWidth - 35 - 25;
			int availableHeight = clientHeight - 75 - stripHeight - 25 - 50;
			logger.Log(string.Concat(new object[] { StringTable.DecodedString52(), availableWidth,
													StringTable.DecodedString51(), availableHeight }));
			// At zoom 1 or below, zoom shrinks by a fifth (1 to 0.8, then 0.64); above 1 it drops
			// by a whole step.
			if (zoomX <= 1d || zoomY <= 1d) {
				logger.Log(StringTable.DecodedString53());
				zoomX -= zoomX / 5d;
				zoomY -= zoomY / 5d;
			} else {
				logger.Log(StringTable.DecodedString54());
				zoomX--;
				zoomY--;
				logger.Log(string.Concat(new object[] { StringTable.DecodedString55(), zoomX,
														StringTable.DecodedString51(), zoomY }));
				if (zoomX < canvasWidth * zoomX / availableWidth) {
					logger.Log(StringTable.DecodedString56());
					zoomX = canvasWidth * zoomX / availableWidth;
				}
				if (zoomY < canvasHeight * zoomY / availableHeight) {
					logger.Log(StringTable.DecodedString57());
					zoomY = canvasHeight * zoomY / availableHeight;
				}
			}
			int scaledWidth = (int)(canvasWidth * zoomX);
			int scaledHeight = (int)(canvasHeight * zoomY);
			// Number of room-sized spans the canvas needs, where 1 means it fits. For example, 64
			// pixels at zoom 4 take 256 screen pixels, one span of a 281-pixel room.
			int pagesX = (int)Math.Ceiling((double)scaledWidth / (double)availableWidth);
			int pagesY = (int)Math.Ceiling((double)scaledHeight / (double)availableHeight);
			logger.Log(string.Concat(new object[] { StringTable.DecodedString58(), scaledWidth,
													StringTable.DecodedString51(), scaledHeight }));
			if (pagesY == 1) {
				logger.Log(StringTable.DecodedString59());
				// Scale is traded for zoom here: zoomY returns to its earlier value, and scaleY is
				// set to match the horizontal cell size. Visible rows grow, so scrollY moves back
				// by half the gain (32 rows growing to 64 subtracts 16). It is then clamped so the
				// view stays inside the canvas.
				if (scaleY > 1d) {
					logger.Log(StringTable.DecodedString60());
					zoomY = previousZoomY;
					int oldVisible = (int)(canvasHeight / scaleY);
					scaleY = zoomX * scaleX / zoomY;
					int newVisible = (int)(canvasHeight / scaleY);
					scrollY += (oldVisible - newVisible) / 2;
					if (scrollY < 0) {
						scrollY = 0;
					}
					// Scale never goes below 1; if it would, zoom takes the other axis's cell size
					// instead.
					if (scaleY < 1d) {
						scaleY = 1d;
						zoomY = zoomX * scaleX / scaleY;
					}
					logger.Log(StringTable.DecodedString61() + scaleY);
					int visibleWidth = (int)(canvasWidth / scaleX);
					int visibleHeight = (int)(canvasHeight / scaleY);
					if (scrollX + visibleWidth > canvasWidth) {
						scrollX = canvasWidth - visibleWidth;
					}
					if (scrollY + visibleHeight > canvasHeight) {
						scrollY = canvasHeight - visibleHeight;
					}
				}
			}
			if (pagesX == 1) {
				logger.Log(StringTable.DecodedString62());
				if (scaleX > 1d) {
					logger.Log(StringTable.DecodedString63());
					zoomX = previousZoomX;
					int oldVisible = (int)(canvasWidth / scaleX);
					scaleX = zoomY * scaleY / zoomX;
					int newVisible = (int)(canvasWidth / scaleX);
					scrollX += (oldVisible - newVisible) / 2;
					if (scrollX < 0) {
						scrollX = 0;
					}
					if (scaleX < 1d) {
						scaleX = 1d;
						zoomX = zoomY * scaleY / scaleX;
					}
					logger.Log(StringTable.DecodedString64() + scaleX);
					int visibleWidth = (int)(canvasWidth / scaleX);
					int visibleHeight = (int)(canvasHeight / scaleY);
					if (scrollX + visibleWidth > canvasWidth) {
						scrollX = canvasWidth - visibleWidth;
					}
					if (scrollY + visibleHeight > canvasHeight) {
						scrollY = canvasHeight - visibleHeight;
					}
				}
			}
			// When a cell is one screen pixel or less, the axis falls back to zoom 1 and scale 1.
			if (scaleX * zoomX <= 1d) {
				logger.Log(StringTable.DecodedString65());
				zoomX = scaleX = 1d;
			}
			if (scaleY * zoomY <= 1d) {
				logger.Log(StringTable.DecodedString66());
				zoomY = scaleY = 1d;
			}
			BuildBrushTexture(palette.GetSelectedColor().ToArgb());
			document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
			overlay.PositionLeft(this.Right, Screen.FromControl(this).Bounds.Width);
			BuildGridTexture();
			trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
			reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
			this.Update();
			if (!capture.BuildTexture(zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
									  scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor())) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Undoes the last changed pixel
		/// </summary>
		private void UndoStep()
		{
			// The bitmap and both textures are locked because PaintPixel writes the same pixel to
			// all three. Popping one entry restores its old ARGB exactly, without blending. This
			// works on the first frame of row 0 and also marks the document as modified.
			int x, y, color;
			if (!capture.IsCaptured()) {
				Bitmap bitmap = document.BitmapRows[0].First.Value;
				Texture altTexture = document.AltTextureRows[0].First.Value;
				Texture texture = document.TextureRows[0].First.Value;
				UndoHistory history = document.FrameData[0].First.Value;
				BitmapData data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.ReadWrite);
				IntPtr altData = ImageOps.LockTextureData(altTexture, ImageLockMode.ReadWrite);
				IntPtr textureData = ImageOps.LockTextureData(texture, ImageLockMode.ReadWrite);
				if (history.Pop(out x, out y, out color)) {
					PaintPixel(x, y, color, data, bitmap, textureData, altData, false);
				}
				ImageOps.UnlockBitmap(bitmap, data);
				ImageOps.UnlockTexture(altTexture);
				ImageOps.UnlockTexture(texture);
				ShowOverlay();
				overlay.Render(document);
				return;
			}
			// With a selection floating, undo applies to its preview and its own history instead,
			// and the selection texture is rebuilt to show the change.
			Bitmap preview = capture.preview;
			UndoHistory selectionHistory = capture.history;
			BitmapData previewData = ImageOps.LockBitsSafe(preview, ImageLockMode.ReadWrite);
			if (selectionHistory.Pop(out x, out y, out color)) {
				ImageOps.WritePixelToData(x, y, preview.Width, preview.Height, previewData, color);
			}
			ImageOps.UnlockBitmap(preview, previewData);
			capture.BuildTexture(zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
								 scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor());
			ShowOverlay();
			overlay.Render(document);
		}

		/// <summary>
		/// Undoes the last group of changed pixels
		/// </summary>
		private void UndoGroup()
		{
			LinkedList<UndoHistory.Delta> deltas;
			LinkedList<int> colors;
			// TakeGroup returns positions and old colours as two lists that are walked in step, so
			// they must have the same length. Each position is written back without blending, into
			// the frame and both textures or, when a selection floats, into its preview.
			if (!capture.IsCaptured()) {
				UndoHistory history = document.FrameData[0].First.Value;
				history.TakeGroup(out deltas, out colors);
				Bitmap bitmap = document.BitmapRows[0].First.Value;
				LinkedListNode<UndoHistory.Delta> delta = deltas.First;
				LinkedListNode<int> color = colors.First;
				Texture altTexture = document.AltTextureRows[0].First.Value;
				Texture texture = document.TextureRows[0].First.Value;
				BitmapData data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.ReadWrite);
				IntPtr altData = ImageOps.LockTextureData(altTexture, ImageLockMode.ReadWrite);
				IntPtr textureData = ImageOps.LockTextureData(texture, ImageLockMode.ReadWrite);
				while (delta != null) {
					PaintPixel(delta.Value.X, delta.Value.Y, color.Value, data, bitmap, textureData, altData, false);
					delta = delta.Next;
					color = color.Next;
				}
				ImageOps.UnlockBitmap(bitmap, data);
				ImageOps.UnlockTexture(altTexture);
				ImageOps.UnlockTexture(texture);
				ShowOverlay();
				overlay.Render(document);
				return;
			}
			UndoHistory selectionHistory = capture.history;
			selectionHistory.TakeGroup(out deltas, out colors);
			Bitmap preview = capture.preview;
			LinkedListNode<UndoHistory.Delta> previewDelta = deltas.First;
			LinkedListNode<int> previewColor = colors.First;
			BitmapData previewData = ImageOps.LockBitsSafe(preview, ImageLockMode.ReadWrite);
			while (previewDelta != null) {
				ImageOps.WritePixelToData(previewDelta.Value.X, previewDelta.Value.Y, preview.Width,
										  preview.Height, previewData, previewColor.Value);
				previewDelta = previewDelta.Next;
				previewColor = previewColor.Next;
			}
			ImageOps.UnlockBitmap(preview, previewData);
			capture.BuildTexture(zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
								 scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor());
			ShowOverlay();
			overlay.Render(document);
		}

		/// <summary>
		/// Shows the held modifier keys and switches the tool they stand for
		/// </summary>
		private void UpdateModifiers()
		{
			// The label is rebuilt from scratch on each call, from the three held flags.
			modifierLabel.Text = StringTable.DecodedString41();
			if (shiftDown) {
				modifierLabel.Text += StringTable.DecodedString67();
			}
			if (controlDown) {
				modifierLabel.Text += StringTable.DecodedString68();
			}
			if (tabDown) {
				modifierLabel.Text += StringTable.DecodedString69();
			}
			// On the press edge the current tool is saved and replaced: Shift picks arc, Control
			// rectangle, Tab ellipse. The was-down flags are updated last, so the next call treats
			// this press as old.
			if (shiftDown && !shiftWasDown) {
				savedMode = modeMenu.GetMode();
				modeMenu.SelectMode(ModeMenu.MenuMode.Arc);
			}
			if (controlDown && !controlWasDown) {
				savedMode = modeMenu.GetMode();
				modeMenu.SelectMode(ModeMenu.MenuMode.Rectangle);
			}
			if (tabDown && !tabWasDown) {
				savedMode = modeMenu.GetMode();
				modeMenu.SelectMode(ModeMenu.MenuMode.Ellipse);
			}
			shiftWasDown = shiftDown;
			controlWasDown = controlDown;
			tabWasDown = tabDown;
		}

		/// <summary>
		/// Lists the red, green, blue and alpha values and the palette's HSV values for the colour,
		/// each HSV number formatted with a format string from the string table.
		/// </summary>
		private void ShowColorInfo(Color color)
		{
			double hue, saturation, value;
			palette.RgbToHsv(color.R, color.G, color.B, out hue, out saturation, out value);
			colorLabel.Text = string.Concat(new object[] {
				StringTable.DecodedString15(), color.R,
				StringTable.DecodedString17(), color.G,
				StringTable.DecodedString19(), color.B,
				StringTable.DecodedString34(), color.A,
				StringTable.DecodedString70(), hue.ToString(StringTable.DecodedString5()),
				StringTable.DecodedString71(), saturation.ToString(StringTable.DecodedString5()),
				StringTable.DecodedString72(), value.ToString(StringTable.DecodedString5()),
				StringTable.DecodedString73() });
			colorLabel.Text += StringTable.DecodedString74();
		}

		/// <summary>
		/// Flips the strip and its height, then zooms out and back in so the layout and every
		/// texture are recomputed for the new height. ZoomIn(0, 0) anchors at canvas pixel 0, 0.
		/// </summary>
		private void ToggleStrip()
		{
			showStrip = !showStrip;
			if (stripHeight == 0) {
				stripHeight = canvasHeight;
			} else {
				stripHeight = 0;
			}
			ZoomOut();
			ZoomIn(0, 0);
		}

		private void MirrorSelection()
		{
			// With Control held the selection is flipped, otherwise it is mirrored; without a
			// selection nothing happens.
			if (capture.IsCaptured()) {
				if (controlDown) {
					capture.FlipPreview(zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
													scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor());
					return;
				}
				capture.MirrorPreview(zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
									   scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor());
			}
		}

		/// <summary>
		/// Lighter raises the selected colour's value; the result becomes the palette's custom
		/// colour and is shown in the status bar.
		/// </summary>
		private void Brighten()
		{
			int color = Lighter(palette.GetSelectedColor());
			palette.SetCustomColor(color);
			ShowColorInfo(Color.FromArgb(color));
		}

		/// <summary>
		/// Lowers the HSV value by 2 on the 0 to 100 scale, stopping at 0 (50 becomes 48), and
		/// converts back. The original alpha is put back into the top byte, so for alpha 255 the
		/// result is a negative int, as Color.ToArgb gives.
		/// </summary>
		private int Darker(Color color)
		{
			double hue, saturation, value;
			palette.RgbToHsv(color.R, color.G, color.B, out hue, out saturation, out value);
			value -= 2d;
			if (value < 0d) {
				value = 0d;
			}
			int argb = palette.HsvToArgb(hue, saturation, value);
			argb &= 0xFFFFFF;
			argb |= color.A << 24;
			return argb;
		}

		/// <summary>
		/// Mirror image of Darker: the value rises by 2 and stops at 100.
		/// </summary>
		private int Lighter(Color color)
		{
			double hue, saturation, value;
			palette.RgbToHsv(color.R, color.G, color.B, out hue, out saturation, out value);
			value += 2d;
			if (value > 100d) {
				value = 100d;
			}
			int argb = palette.HsvToArgb(hue, saturation, value);
			argb &= 0xFFFFFF;
			argb |= color.A << 24;
			return argb;
		}

		private void Darken()
		{
			int color = Darker(palette.GetSelectedColor());
			palette.SetCustomColor(color);
			ShowColorInfo(Color.FromArgb(color));
		}

		/// <summary>
		/// Alpha steps by 7 and is clamped: here 250 becomes 255, and in DecreaseAlpha 3 becomes 0.
		/// </summary>
		private void IncreaseAlpha()
		{
			Color color = palette.GetSelectedColor();
			int alpha = color.A;
			alpha += 7;
			if (alpha > 255) {
				alpha = 255;
			}
			color = Color.FromArgb(alpha, color.R, color.G, color.B);
			palette.SetCustomColor(color.ToArgb());
			ShowColorInfo(color);
		}

		private void DecreaseAlpha()
		{
			Color color = palette.GetSelectedColor();
			int alpha = color.A;
			alpha -= 7;
			if (alpha < 0) {
				alpha = 0;
			}
			color = Color.FromArgb(alpha, color.R, color.G, color.B);
			palette.SetCustomColor(color.ToArgb());
			ShowColorInfo(color);
		}

		/// <summary>
		/// A floating selection copies itself. Otherwise the first frame of the current row is
		/// copied into a new bitmap, whose top-left pixel is set to the key colour before
		/// ExtractSubImageKeyed crops it; the frame itself is untouched.
		/// </summary>
		private void CopySelection()
		{
			if (capture.IsCaptured()) {
				capture.CopyToClipboard(document.TransparentKeyColor());
				return;
			}
			Bitmap copy = new Bitmap(document.BitmapRows[document.RowIndex].First.Value);
			copy.SetPixel(0, 0, document.TransparentKeyColor());
			copy = (Bitmap)document.ExtractSubImageKeyed(copy, new Rectangle(0, 0, copy.Width, copy.Height));
			Clipboard.SetImage(copy);
		}

		/// <summary>
		/// A floating selection takes the pasted image itself. Otherwise the clipboard image is
		/// cropped to the canvas size, and its opaque pixels are copied onto the first frame of the
		/// current row, up to the smaller of the two sizes, with the row's undo history passed
		/// along.
		/// </summary>
		private void PasteClipboard()
		{
			if (Clipboard.ContainsImage()) {
				if (capture.IsCaptured()) {
					capture.PasteFromClipboard(document.TransparentKeyColor().ToArgb(), device, zoomX, zoomY,
											   document.TransparentKeyColor(), scaleX, scaleY, scrollX, scrollY,
											   canvasWidth, canvasHeight, document.GetCurrentColor());
					return;
				}
				Image image = Clipboard.GetImage();
				if (image == null) return;
				Bitmap pasted = (Bitmap)document.ExtractSubImageKeyed(image, new Rectangle(0, 0, canvasWidth, canvasHeight));
				Bitmap frame = document.BitmapRows[document.RowIndex].First.Value;
				int width = pasted.Width < frame.Width ? pasted.Width : frame.Width;
				int height = pasted.Height < frame.Height ? pasted.Height : frame.Height;
				BitmapData source = ImageOps.LockBitsSafe(pasted, ImageLockMode.ReadOnly);
				BitmapData target = ImageOps.LockBitsSafe(frame, ImageLockMode.ReadWrite);
				ImageOps.CopyOpaquePixels(source, target, pasted.Width, pasted.Height, frame.Width, frame.Height,
										  0, 0, 0, 0, width, height, document.FrameData[document.RowIndex].First.Value);
				ImageOps.UnlockBitmap(pasted, source);
				ImageOps.UnlockBitmap(frame, target);
				document.RebuildTextures(document.TransparentKeyColor());
				ShowOverlay();
				overlay.Render(document);
				document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
			}
		}

		private void AddFrame()
		{
			document.AddFrame(imageSettings);
			ShowOverlay();
			overlay.Render(document);
		}

		/// <summary>
		/// Acts only when nothing is floating. It switches to the select tool and lifts the whole
		/// first frame of the current row, corners 0, 0 to width-1, height-1, into the selection.
		/// The red selection label marks the floating state until commit or delete resets it.
		/// </summary>
		private void CaptureWholeCanvas()
		{
			if (!capture.IsCaptured()) {
				modeMenu.SelectMode(ModeMenu.MenuMode.Select);
				capture.CaptureBetween(0, 0, canvasWidth - 1, canvasHeight - 1,
									   document.BitmapRows[document.RowIndex].First.Value,
									   document.TransparentKeyColor().ToArgb(), device, zoomX, zoomY,
									   document.TransparentKeyColor(), document.FrameData[document.RowIndex].First.Value,
									   scaleX, scaleY, scrollX, scrollY, canvasWidth, canvasHeight,
									   document.GetCurrentColor(), false);
				selectionLabel.Text = StringTable.DecodedString75();
				selectionLabel.BackColor = Color.Red;
				document.RebuildTextures(document.TransparentKeyColor());
				ShowOverlay();
				overlay.Render(document);
				document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
			}
		}

		/// <summary>
		/// Hides the animation window; returns whether it was shown
		/// </summary>
		public bool SuspendUi()
		{
			// Returns the previous state, so a caller resumes only if the window was active
			// before. Nested dialogs therefore leave it hidden until the outermost one finishes.
			bool wasActive = uiActive;
			uiActive = false;
			animation.SetPlaying(uiActive);
			overlay.Hide();
			return wasActive;
		}

		public void ResumeUi()
		{
			uiActive = true;
			animation.SetPlaying(uiActive);
			ShowOverlay();
			overlay.Show();
		}

		private void ToggleUi()
		{
			if (uiActive) {
				SuspendUi();
				return;
			}
			ResumeUi();
		}

		/// <summary>
		/// rotation is a running total. The ellipse is replotted from startPoint and endPoint at
		/// the new angle and replaces strokePoints, so both the preview and the later commit use
		/// it.
		/// </summary>
		private void RotateCircleForward(double step)
		{
			rotation += step;
			strokePoints.Clear();
			LinkedList<Point3D> points = LinePlotter.CircleLine(startPoint, endPoint, strokeColor, sineTable, rotation);
			while (points.Count > 0) {
				LinkedListNode<Point3D> node = points.First;
				points.RemoveFirst();
				AddStrokePoint(node.Value);
			}
		}

		/// <summary>
		/// Same as RotateCircleForward for the rectangle outline, which LinePlotter.RotatedOutline
		/// plots without the sine table.
		/// </summary>
		private void RotateOutlineForward(double step)
		{
			rotation += step;
			strokePoints.Clear();
			LinkedList<Point3D> points = LinePlotter.RotatedOutline(startPoint, endPoint, strokeColor, rotation);
			while (points.Count > 0) {
				LinkedListNode<Point3D> node = points.First;
				points.RemoveFirst();
				AddStrokePoint(node.Value);
			}
		}

		/// <summary>
		/// The angle is absolute: callers add their step to rotation first and pass the total, and
		/// CommitSelection sets rotation back to 0.
		/// </summary>
		private void RotateSelection(double angle)
		{
			capture.Rotate(angle, zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
							  scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor());
		}

		private void RotateCircleBackward(double step)
		{
			rotation -= step;
			strokePoints.Clear();
			LinkedList<Point3D> points = LinePlotter.CircleLine(startPoint, endPoint, strokeColor, sineTable, rotation);
			while (points.Count > 0) {
				LinkedListNode<Point3D> node = points.First;
				points.RemoveFirst();
				AddStrokePoint(node.Value);
			}
		}

		private void RotateOutlineBackward(double step)
		{
			rotation -= step;
			strokePoints.Clear();
			LinkedList<Point3D> points = LinePlotter.RotatedOutline(startPoint, endPoint, strokeColor, rotation);
			while (points.Count > 0) {
				LinkedListNode<Point3D> node = points.First;
				points.RemoveFirst();
				AddStrokePoint(node.Value);
			}
		}

		/// <summary>
		/// Pastes the selection into the image and ends it
		/// </summary>
		private void CommitSelection()
		{
			// Writes the floating selection into the first frame of the current row with that
			// row's undo history. It then resets rotation, rebuilds the frame textures, drops the
			// selection and clears its label.
			capture.CommitTo(document.BitmapRows[document.RowIndex].First.Value,
							 document.FrameData[document.RowIndex].First.Value);
			rotation = 0d;
			document.RebuildTextures(document.TransparentKeyColor());
			document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
			capture.Reset();
			selectionLabel.Text = StringTable.DecodedString41();
			selectionLabel.BackColor = Control.DefaultBackColor;
			ShowOverlay();
			overlay.Render(document);
		}

		private void MainForm_KeyDown(object sender, KeyEventArgs e)
		{
			// Keys are tested one after another, not as alternatives, so one key can trigger more
			// than one action; any exception goes to HandleError.
			try {
				// Tested before the busy check, so Escape still sets ImageOps.Enabled while a long
				// operation runs.
				if (e.KeyCode == Keys.Escape) {
					ImageOps.Enabled = true;
				}
				if (busy) return;
				if (e.KeyCode == Keys.D1) {
					modeMenu.SelectMode(ModeMenu.MenuMode.Pointer);
				}
				if (e.KeyCode == Keys.D2) {
					modeMenu.SelectMode(ModeMenu.MenuMode.Arc);
				}
				if (e.KeyCode == Keys.D3) {
					modeMenu.SelectMode(ModeMenu.MenuMode.Rectangle);
				}
				if (e.KeyCode == Keys.D4) {
					modeMenu.SelectMode(ModeMenu.MenuMode.Ellipse);
				}
				if (e.KeyCode == Keys.D5) {
					modeMenu.SelectMode(ModeMenu.MenuMode.ColorPick);
				}
				if (e.KeyCode == Keys.D6) {
					modeMenu.SelectMode(ModeMenu.MenuMode.Fill);
				}
				if (e.KeyCode == Keys.D7) {
					modeMenu.SelectMode(ModeMenu.MenuMode.OutlineFill);
				}
				// Key 8 selects Select, skipping Unassigned, and keys 9 and 0 shift up one place in the
				// same way.
				if (e.KeyCode == Keys.D8) {
					modeMenu.SelectMode(ModeMenu.MenuMode.Select);
				}
				if (e.KeyCode == Keys.D9) {
					modeMenu.SelectMode(ModeMenu.MenuMode.ReplaceColor);
				}
				if (e.KeyCode == Keys.D0) {
					modeMenu.SelectMode(ModeMenu.MenuMode.Smudge);
				}
				if (e.KeyCode == Keys.M) {
					MirrorSelection();
				}
				if (e.KeyCode == Keys.OemPeriod) {
					Brighten();
				}
				if (e.KeyCode == Keys.Oemcomma) {
					Darken();
				}
				if (e.KeyCode == Keys.P) {
					IncreaseAlpha();
				}
				if (e.KeyCode == Keys.O) {
					DecreaseAlpha();
				}
				// C alone opens the colour dialog for the selected swatch with the animation
				// window suspended; Control+C copies.
				if (e.KeyCode == Keys.C) {
					if (controlDown) {
						CopySelection();
					} else {
						bool wasActive = SuspendUi();
						palette.ShowColorDialog(palette.SelectedSwatch);
						if (wasActive) {
							ResumeUi();
						}
						palette.RebuildTextures();
					}
				}
				if (e.KeyCode == Keys.V && controlDown) {
					PasteClipboard();
				}
				if (e.KeyCode == Keys.N) {
					AddFrame();
				}
				// Control+A lifts the whole frame into a selection; A alone hides or shows the
				// animation window.
				if (e.KeyCode == Keys.A) {
					if (controlDown) {
						CaptureWholeCanvas();
					} else {
						ToggleUi();
					}
				}
				// Right arrow, in priority order: Control moves to the next frame; an ellipse or
				// rectangle drag turns one degree; a floating selection turns one degree, or a
				// quarter turn with Shift; otherwise the view scrolls one column while columns
				// remain. With 64 columns at scale 2, 32 show and scrollX stops at 32.
				if (e.KeyCode == Keys.Right) {
					if (controlDown) {
						document.RotateForward();
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
					} else if (drawingCircle) {
						RotateCircleForward(OneDegree);
					} else if (drawingOutline) {
						RotateOutlineForward(OneDegree);
					} else if (capture.IsCaptured()) {
						if (shiftDown) {
							rotation += QuarterTurn;
						} else {
							rotation += OneDegree;
						}
						RotateSelection(rotation);
					} else {
						int visible = (int)(canvasWidth / scaleX);
						if (scrollX + visible < canvasWidth) {
							scrollX++;
							trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
							document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
							reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
						}
					}
				}
				// Left arrow uses the same order; scrolling back happens only while the canvas is
				// scaled and scrollX is above 0.
				if (e.KeyCode == Keys.Left) {
					if (controlDown) {
						document.RotateBackward();
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
					} else if (drawingCircle) {
						RotateCircleBackward(OneDegree);
					} else if (drawingOutline) {
						RotateOutlineBackward(OneDegree);
					} else if (capture.IsCaptured()) {
						if (shiftDown) {
							rotation -= QuarterTurn;
						} else {
							rotation -= OneDegree;
						}
						RotateSelection(rotation);
					} else if (scaleX > 1d) {
						if (scrollX > 0) {
							scrollX--;
							trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
							reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
						}
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
					}
				}
				// Up and Down with Control change the animation frame time; without Control they
				// scroll one row while the canvas is scaled and rows remain.
				if (e.KeyCode == Keys.Up) {
					if (controlDown) {
						overlay.ShortenFrameTime();
					} else if (scaleY > 1d && scrollY > 0) {
						scrollY--;
						trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
						reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
					}
				}
				if (e.KeyCode == Keys.Down) {
					if (controlDown) {
						overlay.LengthenFrameTime();
					} else if (scaleY > 1d) {
						int visible = (int)(canvasHeight / scaleY);
						if (scrollY + visible < canvasHeight) {
							scrollY++;
							trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
							reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
							document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
						}
					}
				}
				// The !controlDown guard ignores auto-repeat: Windows keeps sending KeyDown while
				// a key is held, and UpdateModifiers must see only the first one.
				if (e.KeyCode == Keys.ControlKey && !controlDown) {
					controlDown = true;
					UpdateModifiers();
				}
				if (e.KeyCode == Keys.ShiftKey && !shiftDown) {
					shiftDown = true;
					UpdateModifiers();
				}
				// Escape writes a floating selection into the image.
				if (e.KeyCode == Keys.Escape && capture.IsCaptured()) {
					CommitSelection();
				}
				if (e.KeyCode == Keys.Tab && !tabDown) {
					tabDown = true;
					UpdateModifiers();
				}
				if (e.KeyCode == Keys.R) {
					showGrid = !showGrid;
				}
				if (e.KeyCode == Keys.T) {
					ToggleBackground();
				}
				// Keypad plus and minus zoom the canvas, or the animation window with Control.
				if (e.KeyCode == Keys.Add) {
					if (controlDown) {
						overlay.ZoomIn();
					} else {
						ZoomIn(-1, -1);
					}
				}
				if (e.KeyCode == Keys.Subtract) {
					if (controlDown) {
						overlay.ZoomOut();
					} else {
						ZoomOut();
					}
				}
				if (e.KeyCode == Keys.Z && controlDown) {
					UndoStep();
				}
				if (e.KeyCode == Keys.U && controlDown) {
					UndoGroup();
				}
				// Delete discards a floating selection without writing it to the image.
				if (e.KeyCode == Keys.Delete && capture.IsCaptured()) {
					capture.Reset();
					selectionLabel.Text = StringTable.DecodedString41();
					selectionLabel.BackColor = Control.DefaultBackColor;
				}
				// Control+S saves; S alone shows or hides the frame strip.
				if (e.KeyCode == Keys.S) {
					if (controlDown) {
						SaveDocument();
					} else {
						ToggleStrip();
					}
				}
				if (e.KeyCode == Keys.B) {
					capture.ToggleInverted();
				}
			} catch (Exception ex) {
				HandleError(ex);
			}
		}

		private void MainForm_KeyUp(object sender, KeyEventArgs e)
		{
			try {
				// Releasing any of the three modifier keys returns to savedMode, then refreshes
				// the label and the edge flags.
				if (e.KeyCode == Keys.ControlKey) {
					controlDown = false;
					modeMenu.SelectMode(savedMode);
					UpdateModifiers();
				}
				if (e.KeyCode == Keys.ShiftKey) {
					shiftDown = false;
					modeMenu.SelectMode(savedMode);
					UpdateModifiers();
				}
				if (e.KeyCode == Keys.Tab) {
					tabDown = false;
					modeMenu.SelectMode(savedMode);
					UpdateModifiers();
				}
			} catch (Exception ex) {
				HandleError(ex);
			}
		}

		public static bool IsPointInRect(int x, int y, Rectangle rect)
		{
			// Half-open test: the right and bottom edges are outside, so a 10-wide rectangle at X
			// 5 holds 5 to 14.
			return x >= rect.X && x < rect.X + rect.Width && y >= rect.Y && y < rect.Y + rect.Height;
		}

		public static bool IsInsideCanvas(int x, int y)
		{
			// Canvas bounds check used before pixel access.
			return x >= 0 && x < canvasWidth && y >= 0 && y < canvasHeight;
		}

		#region Mouse

		private void MainForm_MouseClick(object sender, MouseEventArgs e)
		{
			// Windows Forms raises MouseClick before MouseUp, so a point added here is painted by
			// CommitStroke in the following MouseUp. Handlers are tried in order: end of pan,
			// scroll bars, palette, selection block, frame strip, then the canvas tools.
			lock (this) {
				try {
					// Screen to canvas: subtract the 60-pixel left offset and the 100 + strip
					// pixels above the canvas, divide by scale and zoom, then add scroll. At zoom
					// 4, scale 1 and no scroll, screen X 160 is canvas column 25.
					int x = e.X - 35 - 25;
					int y = e.Y - 75 - stripHeight - 25;
					if (busy) return;
					// Converting visual coordinates to canvas ones
					x = (int)(x / scaleX / zoomX);
					x += scrollX;
					y = (int)(y / scaleY / zoomY);
					y += scrollY;
					// A middle-button drag ends here, and the click that closes a pan does nothing
					// else.
					if (panning) {
						panning = false;
						return;
					}
					if (trackBar.HandleMouse(e.X, e.Y, 0, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY,
											 ref scrollX, ref scrollY, document, device, stripHeight)) {
						trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
						return;
					}
					if (palette.HandleMouseDown(e.X, e.Y, e.Button, 0, 75, controlDown)) {
						Color selected = palette.GetSelectedColor();
						ShowColorInfo(selected);
						return;
					}
					// While a selection floats, only the two fill tools act on a click; the others
					// just show a notice.
					if (capture.IsCaptured() && modeMenu.GetMode() != ModeMenu.MenuMode.Fill &&
						modeMenu.GetMode() != ModeMenu.MenuMode.OutlineFill) {
						positionLabel.Text = StringTable.DecodedString76();
						return;
					}
					if (!capture.IsCaptured() && showStrip &&
						document.TrySeekFrame(e.X, e.Y, 35, 75, zoomX, zoomY, 25, scaleX, scaleY, scrollX, scrollY)) {
						return;
					}
					if (!IsInsideCanvas(x, y)) return;
					int color;
					// The right button paints the transparent key colour, which erases.
					if (e.Button == MouseButtons.Right) {
						color = document.TransparentKeyColor().ToArgb();
					} else {
						color = palette.GetSelectedColor().ToArgb();
					}
					// Flood fill
					if (modeMenu.GetMode() == ModeMenu.MenuMode.Fill) {
						// Flood fill; busy blocks every other handler until it returns. Inside a
						// floating selection the click is moved into the preview's own
						// coordinates, and the fill uses the preview and the selection's history,
						// bounded by the selection size. A click outside the selection does
						// nothing.
						Bitmap frame = document.BitmapRows[document.RowIndex].First.Value;
						busy = true;
						UndoHistory history = document.FrameData[document.RowIndex].First.Value;
						Color target = frame.GetPixel(x, y);
						Rectangle bounds = new Rectangle(0, 0, canvasWidth, canvasHeight);
						Bitmap fillBitmap = frame;
						int fillX = x;
						int fillY = y;
						if (capture.IsCaptured()) {
							bounds = new Rectangle(0, 0, capture.selection.Width, capture.selection.Height);
							if (!IsPointInRect(fillX, fillY, capture.selection)) {
								busy = false;
								return;
							}
							fillBitmap = capture.preview;
							fillX -= capture.selection.X;
							fillY -= capture.selection.Y;
							target = fillBitmap.GetPixel(fillX, fillY);
							history = capture.history;
						}
						// filling is set around the fill so that SizeChanged ignores any resize
						// until the fill finishes.
						filling = true;
						ImageOps.ScanlineFloodFill(history, fillBitmap, fillX, fillY, target.ToArgb(), color, zoomX, zoomY,
												   scaleX, scaleY, scrollX, scrollY, progressBar, bounds);
						filling = false;
						busy = false;
						document.RebuildTextures(document.TransparentKeyColor());
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
						capture.BuildTexture(zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
											 scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor());
						ShowOverlay();
						overlay.Render(document);
						return;
					}
					// Fill by connectivity
					if (modeMenu.GetMode() == ModeMenu.MenuMode.OutlineFill) {
						// Same as the flood fill above, except that the right button paints the
						// palette colour with eight-way connectivity instead of erasing; the left
						// button fills four-way.
						Bitmap frame = document.BitmapRows[document.RowIndex].First.Value;
						busy = true;
						UndoHistory history = document.FrameData[document.RowIndex].First.Value;
						Color target = frame.GetPixel(x, y);
						Rectangle bounds = new Rectangle(0, 0, canvasWidth, canvasHeight);
						Bitmap fillBitmap = frame;
						int fillX = x;
						int fillY = y;
						if (capture.IsCaptured()) {
							bounds = new Rectangle(0, 0, capture.selection.Width, capture.selection.Height);
							if (!IsPointInRect(fillX, fillY, capture.selection)) {
								busy = false;
								return;
							}
							fillBitmap = capture.preview;
							fillX -= capture.selection.X;
							fillY -= capture.selection.Y;
							target = fillBitmap.GetPixel(fillX, fillY);
							history = capture.history;
						}
						filling = true;
						ImageOps.FillConnectivity connectivity = ImageOps.FillConnectivity.FourWay;
						if (e.Button == MouseButtons.Right) {
							color = palette.GetSelectedColor().ToArgb();
							connectivity = ImageOps.FillConnectivity.EightWay;
						}
						ImageOps.FloodFillByMode(connectivity, history, fillBitmap, fillX, fillY, target.ToArgb(), color,
												 zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, progressBar, bounds);
						filling = false;
						busy = false;
						document.RebuildTextures(document.TransparentKeyColor());
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
						capture.BuildTexture(zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
											 scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor());
						ShowOverlay();
						overlay.Render(document);
						return;
					}
					// Smudge and colour pick act in MouseDown and MouseMove, so a click adds
					// nothing.
					if (modeMenu.GetMode() == ModeMenu.MenuMode.Smudge ||
						modeMenu.GetMode() == ModeMenu.MenuMode.ColorPick) {
						return;
					}
					// Replacing a colour works on the first frame of row 0, with that frame's
					// history.
					if (modeMenu.GetMode() == ModeMenu.MenuMode.ReplaceColor) {
						UndoHistory history = document.FrameData[0].First.Value;
						ReplaceColorEverywhere(x, y, e, history);
						ShowOverlay();
						overlay.Render(document);
						return;
					}
					// Any button but the middle one adds a single point, except while a shape or
					// selection drag flag is set or a modifier key is held.
					if (e.Button != MouseButtons.Middle) {
						if (drawingArc || drawingOutline || drawingCircle || drawingSelection ||
							shiftDown || controlDown || tabDown) {
							return;
						}
						Point3D point;
						point.X = x;
						point.Y = y;
						point.Z = color;
						AddStrokePoint(point);
					}
				} catch (Exception ex) {
					HandleError(ex);
				}
			}
		}

		private void MainForm_MouseWheel(object sender, MouseEventArgs e)
		{
			// Wheel use in order of priority: arc depth during an arc drag, zoom around the cursor
			// with Control, rotation with Shift, otherwise vertical scrolling by one row per
			// notch.
			try {
				if (busy) return;
				if (modeMenu.GetMode() == ModeMenu.MenuMode.Arc && drawingArc) {
					if (e.Delta > 0) {
						arcDepth++;
					} else if (e.Delta < 0) {
						arcDepth--;
					}
					strokePoints.Clear();
					LinkedList<Point3D> points = LinePlotter.ArcLine(startPoint, endPoint, arcDepth, strokeColor);
					while (points.Count > 0) {
						LinkedListNode<Point3D> node = points.First;
						points.RemoveFirst();
						// Arc points outside the canvas are dropped, so an arc bulging past an
						// edge is clipped.
						if (IsInsideCanvas(node.Value.X, node.Value.Y)) {
							AddStrokePoint(node.Value);
						}
					}
				} else if (controlDown) {
					int x = e.X - 35 - 25;
					int y = e.Y - 75 - stripHeight - 25;
					x = (int)(x / scaleX / zoomX);
					x += scrollX;
					y = (int)(y / scaleY / zoomY);
					y += scrollY;
					if (e.Delta > 0) {
						// The cursor position is converted to canvas pixels so that ZoomIn keeps
						// that pixel in place.
						ZoomIn(x, y);
					} else if (e.Delta < 0) {
						ZoomOut();
					}
				} else if (shiftDown) {
					if (capture.IsCaptured()) {
						if (e.Delta > 0) {
							rotation += WheelStep;
							RotateSelection(rotation);
						} else {
							rotation -= WheelStep;
							RotateSelection(rotation);
						}
					} else if (drawingCircle) {
						// Here rotation gets the wheel step and the rotate call adds another
						// degree, so a notch turns the ellipse by about 5.6 + 1 = 6.6 degrees. The
						// outline branch passes minus one degree, giving about 4.6.
						if (e.Delta > 0) {
							rotation += WheelStep;
							RotateCircleForward(OneDegree);
						} else {
							rotation -= WheelStep;
							RotateCircleBackward(OneDegree);
						}
					} else if (drawingOutline) {
						if (e.Delta > 0) {
							rotation += WheelStep;
							RotateOutlineForward(-OneDegree);
						} else {
							rotation -= WheelStep;
							RotateOutlineBackward(-OneDegree);
						}
					}
				} else {
					if (e.Delta > 0) {
						scrollY--;
					} else {
						scrollY++;
					}
					// scrollY stays between 0 and canvasHeight minus the visible rows; at scale 1
					// every row shows, so it stays at 0.
					int visible = (int)(canvasHeight / scaleY);
					if (scrollY + visible > canvasHeight) {
						scrollY = canvasHeight - visible;
					}
					if (scrollY < 0) {
						scrollY = 0;
					}
					trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
					document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
					reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
				}
			} catch (Exception ex) {
				HandleError(ex);
			}
		}

		private void MainForm_MouseDown(object sender, MouseEventArgs e)
		{
			// Starts the action for the current tool: it reads a colour, records the start of a
			// shape or selection drag, or smudges at once. Clicks off the canvas are ignored once
			// the scroll bars have had their turn.
			try {
				int x = e.X - 35 - 25;
				int y = e.Y - 75 - stripHeight - 25;
				if (busy) return;
				x = (int)(x / scaleX / zoomX);
				x += scrollX;
				y = (int)(y / scaleY / zoomY);
				y += scrollY;
				if (trackBar.HandleMouse(e.X, e.Y, 1, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY,
										 ref scrollX, ref scrollY, document, device, stripHeight)) {
					trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
					return;
				}
				if (IsInsideCanvas(x, y)) {
					// Control with the middle button switches to the colour picker and also starts a
					// pan.
					if (controlDown && e.Button == MouseButtons.Middle) {
						// With Control, the middle button switches to colour pick, so the same
						// press also picks a colour below.
						modeMenu.SelectMode(ModeMenu.MenuMode.ColorPick);
					}
					if (e.Button == MouseButtons.Middle) {
						panning = true;
						panStartX = x - scrollX;
						panStartY = y - scrollY;
						panOriginX = scrollX;
						panOriginY = scrollY;
					}
					// The colour pick reads the first frame of the current row at the pressed
					// pixel.
					if (modeMenu.GetMode() == ModeMenu.MenuMode.ColorPick) {
						Bitmap frame = document.BitmapRows[document.RowIndex].First.Value;
						Color picked = frame.GetPixel(x, y);
						palette.SetCustomColor(picked.ToArgb());
						ShowColorInfo(picked);
					} else if (modeMenu.GetMode() == ModeMenu.MenuMode.Arc) {
						positionLabel.Text = string.Concat(new object[] { StringTable.DecodedString77(), x,
							StringTable.DecodedString51(), y, StringTable.DecodedString78() });
						startPoint = new Point(x, y);
						drawingArc = true;
						arcDepth = 0;
					} else if (modeMenu.GetMode() == ModeMenu.MenuMode.Rectangle) {
						positionLabel.Text = string.Concat(new object[] { StringTable.DecodedString79(), x,
							StringTable.DecodedString51(), y, StringTable.DecodedString78() });
						startPoint = new Point(x, y);
						drawingOutline = true;
					} else if (modeMenu.GetMode() == ModeMenu.MenuMode.Ellipse) {
						positionLabel.Text = string.Concat(new object[] { StringTable.DecodedString80(), x,
							StringTable.DecodedString51(), y, StringTable.DecodedString78() });
						startPoint = new Point(x, y);
						drawingCircle = true;
					} else if (modeMenu.GetMode() == ModeMenu.MenuMode.Select) {
						// Pressing inside a floating selection starts moving it. Pressing
						// elsewhere first commits the old selection, then starts a new rectangle
						// drag with brush reach 1 and the palette's custom colour set to the
						// document's current colour; MouseUp restores the swatch and reach.
						if (capture.IsCaptured() && capture.ContainsPoint(new Point(x, y))) {
							positionLabel.Text = string.Concat(new object[] { StringTable.DecodedString81(), x,
								StringTable.DecodedString51(), y, StringTable.DecodedString78() });
							startPoint = new Point(x, y);
						} else {
							if (capture.IsCaptured()) {
								CommitSelection();
							}
							positionLabel.Text = string.Concat(new object[] { StringTable.DecodedString82(), x,
								StringTable.DecodedString51(), y, StringTable.DecodedString78() });
							savedBrushReach = brushReach;
							brushReach = 1;
							savedSwatch = palette.SelectedSwatch;
							palette.SetCustomColor(document.GetCurrentColor().ToArgb());
							startPoint = new Point(x, y);
							drawingSelection = true;
						}
					} else if (modeMenu.GetMode() == ModeMenu.MenuMode.Smudge) {
						// Smudging starts here with startGroup true, so the first changed pixel
						// opens an undo group; later MouseMove calls pass false.
						UndoHistory history = document.FrameData[0].First.Value;
						Smudge(x, y, e, history, true);
					}
				}
			} catch (Exception ex) {
				HandleError(ex);
			}
		}

		/// <summary>
		/// Replaces every pixel of the clicked color with the selected color
		/// </summary>
		private void ReplaceColorEverywhere(int x, int y, MouseEventArgs e, UndoHistory history)
		{
			// Works on the first frame of row 0, and only the left button changes anything. Every
			// pixel whose ARGB equals the clicked one gets the palette colour, with its old colour
			// pushed first. BeginGroup follows the first push and EndGroup runs only if a group
			// was opened, the same order Smudge and ApplyStrokePoint use.
			Bitmap bitmap = document.BitmapRows[0].First.Value;
			Texture altTexture = document.AltTextureRows[0].First.Value;
			Texture texture = document.TextureRows[0].First.Value;
			BitmapData data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.ReadWrite);
			IntPtr altData = ImageOps.LockTextureData(altTexture, ImageLockMode.ReadWrite);
			IntPtr textureData = ImageOps.LockTextureData(texture, ImageLockMode.ReadWrite);
			bool grouped = false;
			if (e.Button == MouseButtons.Left) {
				int target = ImageOps.ReadPixelFromData(x, y, bitmap.Width, bitmap.Height, data);
				int replacement = palette.GetSelectedColor().ToArgb();
				for (int px = 0; px < canvasWidth; px++) {
					for (int py = 0; py < canvasHeight; py++) {
						if (target == ImageOps.ReadPixelFromData(px, py, bitmap.Width, bitmap.Height, data)) {
							history.Push(px, py, target);
							PaintPixel(px, py, replacement, data, bitmap, textureData, altData, false);
							if (!grouped) {
								history.BeginGroup();
								grouped = true;
							}
						}
					}
				}
			}
			ImageOps.UnlockTexture(altTexture);
			ImageOps.UnlockBitmap(bitmap, data);
			ImageOps.UnlockTexture(texture);
			if (grouped) {
				history.EndGroup();
			}
		}

		/// <summary>
		/// Darkens (left button) or lightens (right button) the pixels under the brush
		/// </summary>
		private void Smudge(int x, int y, MouseEventArgs e, UndoHistory history, bool startGroup)
		{
			// Reads each brush pixel from the bitmap and skips ARGB 0 and the key colour, so empty
			// areas stay empty. Other pixels are pushed to history, then darkened (left button) or
			// lightened (right button) by 2 value units and written without blending.
			Bitmap bitmap = document.BitmapRows[0].First.Value;
			Texture altTexture = document.AltTextureRows[0].First.Value;
			Texture texture = document.TextureRows[0].First.Value;
			BitmapData data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.ReadWrite);
			IntPtr altData = ImageOps.LockTextureData(altTexture, ImageLockMode.ReadWrite);
			IntPtr textureData = ImageOps.LockTextureData(texture, ImageLockMode.ReadWrite);
			int keyColor = document.TransparentKeyColor().ToArgb();
			Point3D center;
			center.X = x;
			center.Y = y;
			center.Z = 0;
			if (e.Button == MouseButtons.Left) {
				foreach (Point3D point in GetBrushPoints(center)) {
					int color = ImageOps.ReadPixelFromData(point.X, point.Y, bitmap.Width, bitmap.Height, data);
					if (color != 0 && color != keyColor) {
						history.Push(point.X, point.Y, color);
						// startGroup is a local copy, so the group opens at most once per call;
						// smudgeGroupOpen carries the open state to MouseUp.
						if (startGroup) {
							history.BeginGroup();
							startGroup = false;
							smudgeGroupOpen = true;
						}
						color = Darker(Color.FromArgb(color));
						PaintPixel(point.X, point.Y, color, data, bitmap, textureData, altData, false);
					}
				}
			} else if (e.Button == MouseButtons.Right) {
				foreach (Point3D point in GetBrushPoints(center)) {
					int color = ImageOps.ReadPixelFromData(point.X, point.Y, bitmap.Width, bitmap.Height, data);
					if (color != 0 && color != keyColor) {
						history.Push(point.X, point.Y, color);
						if (startGroup) {
							history.BeginGroup();
							startGroup = false;
							smudgeGroupOpen = true;
						}
						color = Lighter(Color.FromArgb(color));
						PaintPixel(point.X, point.Y, color, data, bitmap, textureData, altData, false);
					}
				}
			}
			ImageOps.UnlockTexture(altTexture);
			ImageOps.UnlockBitmap(bitmap, data);
			ImageOps.UnlockTexture(texture);
		}

		/// <summary>
		/// Replaces the brush with a new texture the size of one displayed cell, zoom * scale
		/// truncated (4 by 4 at zoom 4, scale 1), filled with the given ARGB.
		/// </summary>
		private void BuildBrushTexture(int color)
		{
			if (brushTexture != null) {
				brushTexture.Dispose();
			}
			brushTexture = new Texture(device, (int)(zoomX * scaleX), (int)(zoomY * scaleY), 0, Usage.None,
									   Format.A8R8G8B8, Pool.Managed);
			IntPtr data = ImageOps.LockTextureData(brushTexture, ImageLockMode.ReadWrite);
			ImageOps.FillRegionWithObserver(new Rectangle(0, 0, (int)(zoomX * scaleX), (int)(zoomY * scaleY)), data,
											(int)(zoomX * scaleX), (int)(zoomY * scaleY), color, null);
			ImageOps.UnlockTexture(brushTexture);
		}

		private void MainForm_MouseMove(object sender, MouseEventArgs e)
		{
			// Continues the drag that MouseDown started. Panning takes precedence, then the scroll
			// bars, and off-canvas positions are ignored. With no button pressed it only reports
			// the position.
			try {
				int x = e.X - 35 - 25;
				int y = e.Y - 75 - stripHeight - 25;
				if (busy) return;
				x = (int)(x / scaleX / zoomX);
				x += scrollX;
				y = (int)(y / scaleY / zoomY);
				y += scrollY;
				if (panning) {
					if (x - scrollX != panStartX || y - scrollY != panStartY) {
						// The scroll moves twice as far as the cursor: moving 5 visible columns
						// right of the anchor sets scrollX to the starting scroll plus 10, which
						// is then clamped to the canvas.
						scrollX = panOriginX + (x - scrollX - panStartX) * 2;
						scrollY = panOriginY + (y - scrollY - panStartY) * 2;
						if (scrollX < 0) {
							scrollX = 0;
						}
						if (scrollY < 0) {
							scrollY = 0;
						}
						int visibleWidth = (int)(canvasWidth / scaleX);
						int visibleHeight = (int)(canvasHeight / scaleY);
						if (scrollX + visibleWidth > canvasWidth) {
							scrollX = canvasWidth - visibleWidth;
						}
						if (scrollY + visibleHeight > canvasHeight) {
							scrollY = canvasHeight - visibleHeight;
						}
						trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
						reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
					}
					return;
				}
				if (trackBar.HandleMouse(e.X, e.Y, 3, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY,
										 ref scrollX, ref scrollY, document, device, stripHeight)) {
					trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
					reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
					return;
				}
				if (!IsInsideCanvas(x, y)) return;
				// A right drag erases with the key colour, except while dragging a selection
				// rectangle, whose outline keeps the palette colour.
				if (e.Button == MouseButtons.Right && !drawingSelection) {
					strokeColor = document.TransparentKeyColor().ToArgb();
				} else {
					strokeColor = palette.GetSelectedColor().ToArgb();
				}
				if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) {
					if (modeMenu.GetMode() == ModeMenu.MenuMode.Select) {
						// Moving a floating selection: it shifts by the change since the last
						// event, and the new point becomes the next reference.
						if (capture.IsCaptured() && capture.ContainsPoint(new Point(startPoint.X, startPoint.Y))) {
							endPoint = new Point(x, y);
							capture.MoveSelection(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
							startPoint = endPoint;
						}
						// Dragging a new selection previews its rectangle as an unrotated outline.
						if (drawingSelection && !capture.IsCaptured()) {
							endPoint = new Point(x, y);
							positionLabel.Text = string.Concat(new object[] { StringTable.DecodedString82(), startPoint.X,
								StringTable.DecodedString51(), startPoint.Y, StringTable.DecodedString83(), endPoint.X,
								StringTable.DecodedString51(), endPoint.Y, StringTable.DecodedString84() });
							strokePoints.Clear();
							LinkedList<Point3D> points = LinePlotter.RotatedOutline(startPoint, endPoint, strokeColor, 0d);
							while (points.Count > 0) {
								LinkedListNode<Point3D> node = points.First;
								points.RemoveFirst();
								AddStrokePoint(node.Value);
							}
						}
					} else {
						// With a selection floating, the drawing tools do nothing here.
						if (capture.IsCaptured()) {
							if (modeMenu.GetMode() != ModeMenu.MenuMode.Fill &&
								modeMenu.GetMode() != ModeMenu.MenuMode.OutlineFill) {
								positionLabel.Text = StringTable.DecodedString76();
							}
							return;
						}
						// Each shape drag discards the previous outline and plots a fresh one from
						// startPoint to the cursor, so the preview follows the mouse; arc points
						// off the canvas are dropped.
						if (modeMenu.GetMode() == ModeMenu.MenuMode.Arc && drawingArc) {
							endPoint = new Point(x, y);
							positionLabel.Text = string.Concat(new object[] { StringTable.DecodedString85(), startPoint.X,
								StringTable.DecodedString51(), startPoint.Y, StringTable.DecodedString83(), endPoint.X,
								StringTable.DecodedString51(), endPoint.Y, StringTable.DecodedString84() });
							strokePoints.Clear();
							LinkedList<Point3D> points = LinePlotter.ArcLine(startPoint, endPoint, arcDepth, strokeColor);
							while (points.Count > 0) {
								LinkedListNode<Point3D> node = points.First;
								points.RemoveFirst();
								if (IsInsideCanvas(node.Value.X, node.Value.Y)) {
									AddStrokePoint(node.Value);
								}
							}
						} else if (modeMenu.GetMode() == ModeMenu.MenuMode.Rectangle && drawingOutline) {
							endPoint = new Point(x, y);
							positionLabel.Text = string.Concat(new object[] { StringTable.DecodedString79(), startPoint.X,
								StringTable.DecodedString51(), startPoint.Y, StringTable.DecodedString83(), endPoint.X,
								StringTable.DecodedString51(), endPoint.Y, StringTable.DecodedString84() });
							strokePoints.Clear();
							LinkedList<Point3D> points = LinePlotter.RotatedOutline(startPoint, endPoint, strokeColor, rotation);
							while (points.Count > 0) {
								LinkedListNode<Point3D> node = points.First;
								points.RemoveFirst();
								AddStrokePoint(node.Value);
							}
						} else if (modeMenu.GetMode() == ModeMenu.MenuMode.Ellipse && drawingCircle) {
							endPoint = new Point(x, y);
							positionLabel.Text = string.Concat(new object[] { StringTable.DecodedString80(), startPoint.X,
								StringTable.DecodedString51(), startPoint.Y, StringTable.DecodedString83(), endPoint.X,
								StringTable.DecodedString51(), endPoint.Y, StringTable.DecodedString84() });
							strokePoints.Clear();
							LinkedList<Point3D> points = LinePlotter.CircleLine(startPoint, endPoint, strokeColor, sineTable, rotation);
							while (points.Count > 0) {
								LinkedListNode<Point3D> node = points.First;
								points.RemoveFirst();
								AddStrokePoint(node.Value);
							}
						} else if (modeMenu.GetMode() == ModeMenu.MenuMode.Pointer) {
							if (IsInsideCanvas(x, y)) {
								Point3D point;
								point.X = x;
								point.Y = y;
								point.Z = strokeColor;
								AddStrokePoint(point);
							}
						} else if (modeMenu.GetMode() == ModeMenu.MenuMode.Smudge) {
							UndoHistory history = document.FrameData[0].First.Value;
							Smudge(x, y, e, history, false);
						}
					}
				} else {
					positionLabel.Text = string.Concat(new object[] { StringTable.DecodedString86(), x,
						StringTable.DecodedString51(), y, StringTable.DecodedString84() });
				}
			} catch (Exception ex) {
				HandleError(ex);
			}
		}

		#endregion Mouse

		private void ZoomInClick(object sender, EventArgs e)
		{
			if (busy) return;
			ZoomIn(-1, -1);
		}

		private void ZoomOutClick(object sender, EventArgs e)
		{
			if (busy) return;
			ZoomOut();
		}

		/// <summary>
		/// Returns the canvas points covered by the brush at the given point
		/// </summary>
		public List<Point3D> GetBrushPoints(Point3D center)
		{
			// The centre is added unchecked, while each neighbour is bounds-checked; reach 3 gives
			// the full 3 by 3 square of 9 points. At corner (0, 0), reach 3 gives only 4: the
			// centre, (1, 0), (0, 1) and (1, 1). Every point carries the centre's Z colour.
			List<Point3D> points = new List<Point3D>();
			if (brushReach >= 1) {
				points.Add(center);
			}
			if (brushReach >= 2) {
				Point3D near;
				near.X = center.X + 1;
				near.Y = center.Y;
				near.Z = center.Z;
				if (IsInsideCanvas(near.X, near.Y)) {
					points.Add(near);
				}
				near.X = center.X;
				near.Y = center.Y + 1;
				if (IsInsideCanvas(near.X, near.Y)) {
					points.Add(near);
				}
				near.X = center.X + 1;
				near.Y = center.Y + 1;
				if (IsInsideCanvas(near.X, near.Y)) {
					points.Add(near);
				}
			}
			if (brushReach == 3) {
				Point3D far;
				far.X = center.X - 1;
				far.Y = center.Y;
				far.Z = center.Z;
				if (IsInsideCanvas(far.X, far.Y)) {
					points.Add(far);
				}
				far.X = center.X;
				far.Y = center.Y - 1;
				if (IsInsideCanvas(far.X, far.Y)) {
					points.Add(far);
				}
				far.X = center.X - 1;
				far.Y = center.Y - 1;
				if (IsInsideCanvas(far.X, far.Y)) {
					points.Add(far);
				}
				far.X = center.X + 1;
				far.Y = center.Y - 1;
				if (IsInsideCanvas(far.X, far.Y)) {
					points.Add(far);
				}
				far.X = center.X - 1;
				far.Y = center.Y + 1;
				if (IsInsideCanvas(far.X, far.Y)) {
					points.Add(far);
				}
			}
			return points;
		}

		private void AddStrokePoint(Point3D point)
		{
			strokePoints.AddLast(point);
		}

		/// <summary>
		/// Writes one pixel into the bitmap and both textures
		/// </summary>
		private void PaintPixel(int x, int y, int color, BitmapData data, Bitmap bitmap, IntPtr pixelTexture,
								IntPtr zoomTexture, bool blend)
		{
			// Keeps three copies in step: the bitmap, a texture with one texel per pixel, and the
			// zoomed texture, where the pixel's displayed cell is filled only if it lies fully
			// inside. With blend on, BlendPixelAt mixes the new colour with the current one. Every
			// call marks the document modified, undo included.
			int width = (int)(bitmap.Width * zoomX);
			int height = (int)(bitmap.Height * zoomY);
			int result;
			if (blend) {
				result = ImageOps.BlendPixelAt(x, y, bitmap.Width, bitmap.Height, data.Scan0, color);
			} else {
				result = color;
			}
			ImageOps.WritePixelToData(x, y, bitmap.Width, bitmap.Height, data, result);
			ImageOps.WritePixelAt(x, y, bitmap.Width, bitmap.Height, pixelTexture, result);
			Rectangle cell = LayoutHelper.ComputeRectangle(x, y, scrollX, scrollY, zoomX, zoomY, scaleX, scaleY);
			if (cell.X >= 0 && cell.Y >= 0 && cell.X + cell.Width <= width && cell.Y + cell.Height <= height) {
				ImageOps.FillRegionWithObserver(cell, zoomTexture, width, height, result, null);
			}
			modified = true;
		}

		private void ApplyStrokePoint(Point3D point, BitmapData data, Bitmap bitmap, IntPtr pixelTexture,
									  IntPtr zoomTexture, ref bool grouped)
		{
			// Uses the history of row 0's first frame. A pixel already holding the target colour
			// is skipped, so overlapping brush stamps and joined lines add no duplicate undo
			// entries. Otherwise the bitmap's old colour is pushed, the group is opened after the
			// first push, and the colour is blended in.
			UndoHistory history = document.FrameData[0].First.Value;
			int current = ImageOps.ReadPixelAt(point.X, point.Y, bitmap.Width, bitmap.Height, pixelTexture);
			if (current == point.Z) {
				return;
			}
			history.Push(point.X, point.Y, ImageOps.ReadPixelFromData(point.X, point.Y, bitmap.Width, bitmap.Height, data));
			if (!grouped) {
				history.BeginGroup();
				grouped = true;
			}
			PaintPixel(point.X, point.Y, point.Z, data, bitmap, pixelTexture, zoomTexture, true);
		}

		/// <summary>
		/// Paints the collected stroke into the image
		/// </summary>
		private void CommitStroke()
		{
			// Paints every collected point into the first frame of row 0 with the brush, joining
			// consecutive points when line joining is on, except for selection and shape outlines.
			// Afterwards the animation window is redrawn, the undo group is closed if one was
			// opened, and the points are cleared.
			bool grouped = false;
			Bitmap bitmap = document.BitmapRows[0].First.Value;
			Texture altTexture = document.AltTextureRows[0].First.Value;
			Texture texture = document.TextureRows[0].First.Value;
			UndoHistory history = document.FrameData[0].First.Value;
			BitmapData data = ImageOps.LockBitsSafe(bitmap, ImageLockMode.ReadWrite);
			IntPtr altData = ImageOps.LockTextureData(altTexture, ImageLockMode.ReadWrite);
			IntPtr textureData = ImageOps.LockTextureData(texture, ImageLockMode.ReadWrite);
			bool erased = false;
			// X -1 marks that no point came before, so the first point is not joined to anything.
			Point previous = new Point(-1, 0);
			foreach (Point3D point in strokePoints) {
				Point current = new Point(point.X, point.Y);
				if (imageSettings.IsLineJoining() && previous.X != -1 && !drawingSelection && !drawingOutline && !drawingCircle) {
					LinkedList<Point3D> line = LinePlotter.StraightLine(previous, current, point.Z);
					foreach (Point3D linePoint in line) {
						foreach (Point3D brushPoint in GetBrushPoints(linePoint)) {
							ApplyStrokePoint(brushPoint, data, bitmap, textureData, altData, ref grouped);
						}
					}
				} else {
					foreach (Point3D brushPoint in GetBrushPoints(point)) {
						ApplyStrokePoint(brushPoint, data, bitmap, textureData, altData, ref grouped);
					}
				}
				previous = current;
				// If any point used the key colour, the first frame is refreshed after painting
				// with the last argument true.
				if (point.Z == document.TransparentKeyColor().ToArgb()) {
					erased = true;
				}
			}
			ImageOps.UnlockTexture(altTexture);
			ImageOps.UnlockTexture(texture);
			ImageOps.UnlockBitmap(bitmap, data);
			ShowOverlay();
			overlay.Render(document);
			if (grouped) {
				history.EndGroup();
			}
			strokePoints.Clear();
			if (erased) {
				document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, true);
			}
		}

		private void MainForm_MouseUp(object sender, MouseEventArgs e)
		{
			// Finishes the action. The scroll bars get the event first, and a drag they handled
			// discards any points. A selection drag lifts its rectangle, smudging closes its
			// group, click-only tools discard points, and every other tool commits the stroke and
			// resets rotation.
			try {
				int x = e.X - 35 - 25;
				int y = e.Y - 75 - stripHeight - 25;
				if (busy) return;
				x = (int)(x / scaleX / zoomX);
				x += scrollX;
				y = (int)(y / scaleY / zoomY);
				y += scrollY;
				if (trackBar.HandleMouse(e.X, e.Y, 2, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY,
										 ref scrollX, ref scrollY, document, device, stripHeight)) {
					trackBar.BuildTextures(device, canvasWidth, canvasHeight, zoomX, zoomY, scrollX, scrollY, scaleX, scaleY);
					reference.CreateTexture(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
					strokePoints.Clear();
					return;
				}
				if (drawingSelection) {
					// The end corner is updated only when the button is released over the canvas;
					// otherwise the last corner set by MouseMove is used. The final argument is
					// true for any button but the left one.
					if (!capture.IsCaptured()) {
						if (IsInsideCanvas(x, y)) {
							endPoint = new Point(x, y);
						}
						capture.CaptureBetween(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y,
											   document.BitmapRows[document.RowIndex].First.Value,
											   document.TransparentKeyColor().ToArgb(), device, zoomX, zoomY,
											   document.TransparentKeyColor(), document.FrameData[document.RowIndex].First.Value,
											   scaleX, scaleY, scrollX, scrollY, canvasWidth, canvasHeight,
											   document.GetCurrentColor(), e.Button != MouseButtons.Left);
						selectionLabel.Text = StringTable.DecodedString75();
						selectionLabel.BackColor = Color.Red;
						document.RebuildTextures(document.TransparentKeyColor());
						ShowOverlay();
						overlay.Render(document);
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
						strokePoints.Clear();
					}
					// Whether or not a selection was made, the swatch and brush reach saved at
					// MouseDown are put back.
					drawingSelection = false;
					palette.SelectedSwatch = savedSwatch;
					brushReach = savedBrushReach;
				} else if (modeMenu.GetMode() == ModeMenu.MenuMode.Smudge) {
					if (smudgeGroupOpen) {
						UndoHistory history = document.FrameData[0].First.Value;
						history.EndGroup();
						smudgeGroupOpen = false;
						ShowOverlay();
						overlay.Render(document);
					}
				} else if (modeMenu.GetMode() == ModeMenu.MenuMode.ReplaceColor ||
						   modeMenu.GetMode() == ModeMenu.MenuMode.OutlineFill ||
						   modeMenu.GetMode() == ModeMenu.MenuMode.Fill ||
						   modeMenu.GetMode() == ModeMenu.MenuMode.ColorPick) {
					strokePoints.Clear();
				} else {
					CommitStroke();
					rotation = 0d;
				}
				// All shape drags end here, whatever the tool.
				drawingArc = false;
				drawingOutline = false;
				drawingCircle = false;
			} catch (Exception ex) {
				HandleError(ex);
			}
		}

		private void New128x64Click(object sender, EventArgs e)
		{
			if (busy) return;
			if (!ConfirmDiscardChanges()) return;
			TryResizeCanvas(128, 64);
		}

		private void NewCustomClick(object sender, EventArgs e)
		{
			if (busy) return;
			// The size dialog is shown with the animation window suspended, which is resumed only
			// if it was active.
			bool wasActive = SuspendUi();
			KeyEntryForm form = new KeyEntryForm(this);
			form.ShowDialog();
			if (wasActive) {
				ResumeUi();
			}
		}

		private void UndoStepClick(object sender, EventArgs e)
		{
			if (busy) return;
			UndoStep();
		}

		private void UndoGroupClick(object sender, EventArgs e)
		{
			if (busy) return;
			UndoGroup();
		}

		/// <summary>
		/// Saves under the current name, or asks for one
		/// </summary>
		private bool SaveDocument()
		{
			// A named document is written directly. An unnamed one goes through Save As and counts
			// as saved only if a name was chosen. Exceptions are shown and become false, which
			// ConfirmDiscardChanges passes on, so closing or replacing the document stops.
			try {
				if (fileName != StringTable.DecodedString41()) {
					WriteFile();
					return true;
				}
				SaveAsClick(null, null);
				if (fileName == StringTable.DecodedString41()) {
					return false;
				}
				return true;
			} catch (Exception ex) {
				MessageBox.Show(StringTable.DecodedString87() + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Asks to save unsaved changes; false when the user cancels
		/// </summary>
		public bool ConfirmDiscardChanges()
		{
			// Asks only when the document is modified. Yes saves and returns the save result, No
			// returns true, and Cancel or any other answer returns false. The animation window is
			// suspended around the message box.
			if (modified) {
				bool wasActive = SuspendUi();
				DialogResult answer = MessageBox.Show(StringTable.DecodedString88(), StringTable.DecodedString89(),
													  MessageBoxButtons.YesNoCancel);
				if (wasActive) {
					ResumeUi();
				}
				if (answer == DialogResult.Yes) {
					return SaveDocument();
				}
				if (answer == DialogResult.Cancel) {
					return false;
				}
				if (answer == DialogResult.No) {
					return true;
				}
				return false;
			}
			return true;
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			try {
				// A cancelled prompt or a failed save keeps the form open; otherwise running is
				// cleared so RenderFrame stops drawing.
				if (!ConfirmDiscardChanges()) {
					e.Cancel = true;
				} else {
					running = false;
				}
			} catch (Exception ex) {
				HandleError(ex);
			}
		}

		private void AddFrameClick(object sender, EventArgs e)
		{
			if (busy) return;
			AddFrame();
		}

		private void NextFrameClick(object sender, EventArgs e)
		{
			if (busy) return;
			// Changes the frame in the document, then refreshes the visible first frame at the
			// current zoom, scale and scroll.
			document.RotateForward();
			document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
		}

		private void PreviousFrameClick(object sender, EventArgs e)
		{
			if (busy) return;
			document.RotateBackward();
			document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
		}

		private void LoadReferenceClick(object sender, EventArgs e)
		{
			if (busy) return;
			bool wasActive = SuspendUi();
			try {
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Filter = StringTable.DecodedString90();
				// Load errors are shown in a message box, and the animation window is resumed
				// afterwards either way.
				if (dialog.ShowDialog() == DialogResult.OK) {
					reference.LoadFromFile(dialog.FileName, device, canvasWidth, canvasHeight, zoomX, zoomY,
										   scaleX, scaleY, scrollX, scrollY);
					referenceLabel.Text = StringTable.DecodedString91();
				}
			} catch (Exception ex) {
				MessageBox.Show(StringTable.DecodedString92() + ex.Message);
			}
			if (wasActive) {
				ResumeUi();
			}
		}

		private void ClearReferenceClick(object sender, EventArgs e)
		{
			if (busy) return;
			reference.Release();
			referenceLabel.Text = StringTable.DecodedString41();
		}

		private void ReferenceFrameClick(object sender, EventArgs e)
		{
			if (busy) return;
			// The frame number is read from the seventh character of the item's text onward, so
			// item texts must keep a six-character prefix. The loop takes number - 1 steps from
			// StartFrame, wrapping at the row's end: with three frames and StartFrame on frame 2,
			// item 3 steps to frame 3, then wraps to frame 1.
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			string number = item.Text.Substring(6);
			LinkedListNode<Bitmap> frame = document.StartFrame;
			int index = int.Parse(number);
			index--;
			for (; index > 0; index--) {
				frame = frame.Next;
				if (frame == null) {
					frame = document.BitmapRows[document.RowIndex].First;
				}
			}
			reference.LoadFromBitmap(frame.Value, device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY,
									 scrollX, scrollY);
			referenceLabel.Text = StringTable.DecodedString93() + item.Text + StringTable.DecodedString74();
		}

		/// <summary>
		/// Fills the reference menu with one entry per frame
		/// </summary>
		private void ReferenceFramesOpened(object sender, EventArgs e)
		{
			// Rebuilds the menu each time it opens. All entries but the first are removed, and the
			// first entry's handler is removed and added again so it is attached exactly once.
			// Entries 2 to n are then added for the current row's frames.
			if (busy) return;
			int index = 1;
			ToolStripItemCollection items = referenceFrameMenu.DropDownItems;
			ToolStripItem first = referenceFrameMenu.DropDown.Items[0];
			while (items.Count > 1) {
				items.RemoveAt(items.Count - 1);
			}
			first.Click -= new EventHandler(ReferenceFrameClick);
			first.Click += new EventHandler(ReferenceFrameClick);
			foreach (Bitmap frame in document.BitmapRows[document.RowIndex]) {
				if (index == 1) {
					index++;
				} else {
					ToolStripMenuItem item = new ToolStripMenuItem(StringTable.DecodedString94() + index);
					item.Click += new EventHandler(ReferenceFrameClick);
					items.Add(item);
					index++;
				}
			}
		}

		/// <summary>
		/// Writes the image in the program's own format
		/// </summary>
		private void WriteFile()
		{
			// Layout: int32 header value, int32 width, int32 height, byte 255, int32 character
			// count and the characters of a string-table name, int64 animation frame time, then
			// the document and the palette. OpenClick reads the fields in this order, so any
			// change here must be matched there.
			FileStream stream = new FileStream(fileName, FileMode.Create);
			BinaryWriter writer = new BinaryWriter(stream);
			try {
				writer.Write(202374880);
				writer.Write(canvasWidth);
				writer.Write(canvasHeight);
				writer.Write((byte)255);
				writer.Write(StringTable.DecodedString95().ToCharArray().Length);
				writer.Write(StringTable.DecodedString95().ToCharArray());
				long frameTime = overlay.GetFrameTime();
				writer.Write(frameTime);
				document.Save(writer);
				palette.Save(writer);
			} finally {
				writer.Close();
			}
			// Cleared only after the write completed; the title shows the part of the name after
			// the last backslash.
			modified = false;
			this.Text = fileName.Substring(fileName.LastIndexOf('\\') + 1);
		}

		private void SaveClick(object sender, EventArgs e)
		{
			if (busy) return;
			// An unnamed document goes through Save As instead.
			if (fileName == StringTable.DecodedString41()) {
				SaveAsClick(sender, e);
				return;
			}
			WriteFile();
		}

		private void SaveAsClick(object sender, EventArgs e)
		{
			if (busy) return;
			bool wasActive = SuspendUi();
			// A failed write keeps the old name, so the document does not count as saved.
			string previousName = fileName;
			try {
				SaveFileDialog dialog = new SaveFileDialog();
				dialog.Filter = StringTable.DecodedString96();
				// FilterIndex is 1-based, so the second filter entry is preselected.
				dialog.FilterIndex = 2;
				if (dialog.ShowDialog() == DialogResult.OK) {
					fileName = dialog.FileName;
					WriteFile();
				}
			} catch (Exception ex) {
				fileName = previousName;
				MessageBox.Show(StringTable.DecodedString97() + ex.Message);
			}
			if (wasActive) {
				ResumeUi();
			}
		}

		/// <summary>
		/// Opens an animated GIF, an image or a file of the program's own format
		/// </summary>
		private void OpenClick(object sender, EventArgs e)
		{
			// Stops if the unsaved-changes prompt is cancelled. The file type is chosen by the
			// file name's ending: the first branch decodes frames with GifDecoder, the next two
			// load a single image, and anything else is read as the program's own format. The
			// finally block closes the stream and resumes the animation window on every path,
			// early returns included.
			if (busy) return;
			if (!ConfirmDiscardChanges()) return;
			bool wasActive = SuspendUi();
			FileStream stream = null;
			try {
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Filter = StringTable.DecodedString98();
				if (dialog.ShowDialog() == DialogResult.OK) {
					if (dialog.FileName.EndsWith(StringTable.DecodedString99())) {
						GifDecoder decoder = new GifDecoder();
						int status = decoder.Read(dialog.FileName);
						if (status == 0) {
							// TryResizeCanvas resets the document to one frame and one undo
							// history. The row is then replaced by the decoded frames, and one
							// more history is added per extra frame, each inserted after the
							// first.
							if (!TryResizeCanvas(decoder.GetFrame(0).Width, decoder.GetFrame(0).Height)) return;
							LinkedList<Bitmap> frames = new LinkedList<Bitmap>();
							frames.AddLast((Bitmap)decoder.GetFrame(0));
							document.BitmapRows.Clear();
							document.BitmapRows.Add(frames);
							for (int i = 1; i < decoder.FrameCount; i++) {
								frames.AddLast((Bitmap)decoder.GetFrame(i));
								UndoHistory history = new UndoHistory(imageSettings.GetUndoLimit());
								document.FrameData[document.RowIndex].AddAfter(document.FrameData[document.RowIndex].First, history);
							}
							document.RebuildTextures(document.TransparentKeyColor());
							document.StartFrame = document.BitmapRows[0].First;
							document.StartTexture = document.TextureRows[0].First;
							document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
							ShowOverlay();
							overlay.Render(document);
						} else {
							MessageBox.Show(StringTable.DecodedString100());
						}
						decoder = null;
						GC.Collect();
					} else if (dialog.FileName.EndsWith(StringTable.DecodedString101())) {
						// The image is copied and the original disposed so the file is not held
						// open, then the copy is cloned to 32-bit ARGB.
						Image image = Image.FromFile(dialog.FileName);
						Bitmap copy = new Bitmap(image);
						image.Dispose();
						Bitmap bitmap = copy.Clone(new Rectangle(0, 0, copy.Width, copy.Height), PixelFormat.Format32bppArgb);
						copy.Dispose();
						if (!TryResizeCanvas(bitmap.Width, bitmap.Height)) return;
						LinkedList<Bitmap> frames = new LinkedList<Bitmap>();
						frames.AddLast(bitmap);
						document.BitmapRows.Clear();
						document.BitmapRows.Add(frames);
						document.RebuildTextures(document.TransparentKeyColor());
						document.StartFrame = document.BitmapRows[0].First;
						document.StartTexture = document.TextureRows[0].First;
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
						ShowOverlay();
						overlay.Render(document);
					} else if (dialog.FileName.EndsWith(StringTable.DecodedString102())) {
						// This branch uses the loaded image as the frame directly, without
						// converting its pixel format.
						Image image = Image.FromFile(dialog.FileName);
						if (!TryResizeCanvas(image.Width, image.Height)) return;
						LinkedList<Bitmap> frames = new LinkedList<Bitmap>();
						frames.AddLast((Bitmap)image);
						document.BitmapRows.Clear();
						document.BitmapRows.Add(frames);
						document.RebuildTextures(document.TransparentKeyColor());
						document.StartFrame = document.BitmapRows[0].First;
						document.StartTexture = document.TextureRows[0].First;
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
						ShowOverlay();
						overlay.Render(document);
					} else {
						stream = new FileStream(dialog.FileName, FileMode.Open);
						BinaryReader reader = new BinaryReader(stream);
						uint magic = reader.ReadUInt32();
						// The first four bytes must match the value WriteFile writes; otherwise
						// the file is rejected.
						if (magic != 202374880u) {
							MessageBox.Show(StringTable.DecodedString103());
							return;
						}
						int width = reader.ReadInt32();
						int height = reader.ReadInt32();
						byte marker = reader.ReadByte();
						reader = new BinaryReader(reader.BaseStream);
						// Marker 255 means the header also holds the name and the frame time. For
						// any other byte the reader steps back one, leaving it for document.Load
						// to read.
						if (marker == 255) {
							int length = reader.ReadInt32();
							reader.ReadChars(length);
							long frameTime = reader.ReadInt64();
							overlay.SetFrameTime(frameTime);
						} else {
							reader.BaseStream.Seek(-1L, SeekOrigin.Current);
						}
						// The canvas is resized only after the header is read, and the document
						// and palette are then loaded into it.
						if (!TryResizeCanvas(width, height)) return;
						document.Load(reader, imageSettings, canvasWidth, canvasHeight);
						palette.Load(reader);
						document.RebuildTextures(document.TransparentKeyColor());
						document.StartFrame = document.BitmapRows[0].First;
						document.StartTexture = document.TextureRows[0].First;
						document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
						ShowOverlay();
						overlay.Render(document);
						reader.Close();
						// Only this branch sets the file name, so images and GIFs stay unnamed and
						// the next save asks for a name.
						fileName = dialog.FileName;
						this.Text = fileName.Substring(fileName.LastIndexOf('\\') + 1);
					}
				}
			} catch (Exception ex) {
				MessageBox.Show(StringTable.DecodedString104() + ex.Message);
			} finally {
				if (stream != null) {
					stream.Close();
				}
				if (wasActive) {
					ResumeUi();
				}
			}
		}

		/// <summary>
		/// Exports the frames as a sprite sheet or an animated GIF
		/// </summary>
		private void ExportClick(object sender, EventArgs e)
		{
			// Each frame of row 0 is enlarged by the pixel size and written as a sprite sheet or
			// an animated GIF, depending on the file name's ending; other endings write nothing.
			// The enlarged copies are disposed after writing.
			if (busy) return;
			bool wasActive = SuspendUi();
			try {
				SaveFileDialog dialog = new SaveFileDialog();
				dialog.Filter = StringTable.DecodedString105();
				DialogResult result = dialog.ShowDialog();
				if (result == DialogResult.OK) {
					if (dialog.FileName.EndsWith(StringTable.DecodedString101()) ||
						dialog.FileName.EndsWith(StringTable.DecodedString99()) ||
						dialog.FileName.EndsWith(StringTable.DecodedString102())) {
						// The value from GetPixelSize is used as the pixel multiplier for every
						// exported frame. Each canvas pixel becomes a square of that size.
						int scale = imageSettings.GetPixelSize();
						LinkedList<Bitmap> scaled = new LinkedList<Bitmap>();
						foreach (Bitmap frame in document.BitmapRows[0]) {
							Bitmap large = new Bitmap(frame.Width * imageSettings.GetPixelSize(),
													  frame.Height * imageSettings.GetPixelSize());
							scaled.AddLast(large);
							ImageOps.PixelateInto(frame, large, imageSettings.GetPixelSize());
						}
						if (dialog.FileName.EndsWith(StringTable.DecodedString101())) {
							// Columns are added while another frame still fits in 2048 pixels: 64
							// pixels at pixel size 4 make 256 per frame, giving 8 columns. Ten
							// frames then need 1 + 10 / 8 = 2 rows, on a 2048 by 512 sheet.
							int maxWidth = 2048;
							int sheetWidth = 0;
							int frameCount = scaled.Count;
							int columns = 0;
							while (sheetWidth <= maxWidth - canvasWidth * scale) {
								sheetWidth += canvasWidth * scale;
								columns++;
							}
							// No columns means one enlarged frame is wider than 2048. The message
							// includes 2048 divided by the canvas width, and the copies are freed
							// before returning.
							if (sheetWidth == 0) {
								MessageBox.Show(StringTable.DecodedString106() + (maxWidth / canvasWidth));
								foreach (Bitmap frame in scaled) {
									frame.Dispose();
								}
								return;
							}
							int rows = 1 + scaled.Count / columns;
							sheetWidth = Math.Min(frameCount, columns) * canvasWidth * scale;
							int sheetHeight = rows * canvasHeight * scale;
							Bitmap sheet = new Bitmap(sheetWidth, sheetHeight);
							int x = 0;
							int y = 0;
							foreach (Bitmap frame in scaled) {
								ImageOps.OverlayAt(frame, sheet, new Point(x, y));
								x += canvasWidth * scale;
								// Frames go left to right and wrap to the next row when x reaches
								// the sheet width.
								if (x == sheetWidth) {
									x = 0;
									y += canvasHeight * scale;
								}
							}
							sheet.Save(dialog.FileName, ImageFormat.Bmp);
							sheet.Dispose();
						} else if (dialog.FileName.EndsWith(StringTable.DecodedString99())) {
							GifEncoder encoder = new GifEncoder();
							encoder.Start(dialog.FileName);
							// Each frame's ARGB 0 pixels are turned into the key colour before it
							// is added, and the key colour is set as the GIF's transparent colour.
							encoder.SetTransparent(document.TransparentKeyColor());
							encoder.SetRepeat(imageSettings.GetRepeat());
							encoder.SetDelay(imageSettings.GetFrameDelay());
							encoder.SetDispose(2);
							encoder.SetQuality(1);
							LinkedListNode<Bitmap> node = scaled.First;
							for (int i = 0; i < scaled.Count; i++) {
								ImageOps.ReplaceColor(node.Value, 0, document.TransparentKeyColor().ToArgb());
								encoder.AddFrame(node.Value);
								node = node.Next;
							}
							encoder.Finish();
							encoder = null;
							GC.Collect();
						} else if (dialog.FileName.EndsWith(StringTable.DecodedString102())) {
							// Same sheet layout as above, saved as PNG instead of BMP.
							int maxWidth = 2048;
							int sheetWidth = 0;
							int frameCount = scaled.Count;
							int columns = 0;
							while (sheetWidth <= maxWidth - canvasWidth * scale) {
								sheetWidth += canvasWidth * scale;
								columns++;
							}
							int rows = 1 + scaled.Count / columns;
							sheetWidth = Math.Min(frameCount, columns) * canvasWidth * scale;
							int sheetHeight = rows * canvasHeight * scale;
							Bitmap sheet = new Bitmap(sheetWidth, sheetHeight);
							int x = 0;
							int y = 0;
							foreach (Bitmap frame in scaled) {
								ImageOps.OverlayAt(frame, sheet, new Point(x, y));
								x += canvasWidth * scale;
								if (x == sheetWidth) {
									x = 0;
									y += canvasHeight * scale;
								}
							}
							sheet.Save(dialog.FileName, ImageFormat.Png);
							sheet.Dispose();
						}
						foreach (Bitmap frame in scaled) {
							frame.Dispose();
						}
						scaled.Clear();
					}
				}
			} catch (Exception ex) {
				MessageBox.Show(StringTable.DecodedString107() + ex.Message);
			} finally {
				if (wasActive) {
					ResumeUi();
				}
			}
		}

		private void RemoveFrameClick(object sender, EventArgs e)
		{
			if (busy) return;
			// The current view parameters are passed so the frame that takes its place is shown
			// at the same zoom and scroll.
			document.RemoveCurrentFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
			ShowOverlay();
			overlay.Render(document);
		}

		private void PointerToolClick(object sender, EventArgs e)
		{
			// Toolbar handlers only change the tool, without the busy check the menu handlers
			// make.
			modeMenu.SelectMode(ModeMenu.MenuMode.Pointer);
		}

		private void ArcToolClick(object sender, EventArgs e)
		{
			modeMenu.SelectMode(ModeMenu.MenuMode.Arc);
		}

		private void RectangleToolClick(object sender, EventArgs e)
		{
			modeMenu.SelectMode(ModeMenu.MenuMode.Rectangle);
		}

		private void EllipseToolClick(object sender, EventArgs e)
		{
			modeMenu.SelectMode(ModeMenu.MenuMode.Ellipse);
		}

		private void ColorPickToolClick(object sender, EventArgs e)
		{
			modeMenu.SelectMode(ModeMenu.MenuMode.ColorPick);
		}

		private void FillToolClick(object sender, EventArgs e)
		{
			modeMenu.SelectMode(ModeMenu.MenuMode.Fill);
		}

		private void OutlineFillToolClick(object sender, EventArgs e)
		{
			modeMenu.SelectMode(ModeMenu.MenuMode.OutlineFill);
		}

		private void SelectToolClick(object sender, EventArgs e)
		{
			modeMenu.SelectMode(ModeMenu.MenuMode.Select);
		}

		private void ReplaceColorToolClick(object sender, EventArgs e)
		{
			modeMenu.SelectMode(ModeMenu.MenuMode.ReplaceColor);
		}

		private void SmudgeToolClick(object sender, EventArgs e)
		{
			modeMenu.SelectMode(ModeMenu.MenuMode.Smudge);
		}

		private void ResampleReferenceClick(object sender, EventArgs e)
		{
			if (busy) return;
			reference.ToggleResample(device, canvasWidth, canvasHeight, zoomX, zoomY, scaleX, scaleY, scrollX, scrollY);
			// The menu check mark is flipped in step with the reference's own toggle; it starts
			// checked.
			resampleReferenceMenuItem.Checked = !resampleReferenceMenuItem.Checked;
		}

		private void MirrorSelectionClick(object sender, EventArgs e)
		{
			if (busy) return;
			MirrorSelection();
		}

		private void RotateQuarterClick(object sender, EventArgs e)
		{
			if (busy) return;
			if (capture.IsCaptured()) {
				// Adds a quarter turn to the running total and rotates the selection to it.
				rotation += QuarterTurn;
				RotateSelection(rotation);
			}
		}

		private void PickColorClick(object sender, EventArgs e)
		{
			if (busy) return;
			bool wasActive = SuspendUi();
			palette.ShowColorDialog(palette.SelectedSwatch);
			palette.RebuildTextures();
			if (wasActive) {
				ResumeUi();
			}
		}

		private void CopyClick(object sender, EventArgs e)
		{
			if (busy) return;
			CopySelection();
		}

		private void PasteClick(object sender, EventArgs e)
		{
			if (busy) return;
			PasteClipboard();
		}

		private void BrighterClick(object sender, EventArgs e)
		{
			if (busy) return;
			Brighten();
		}

		private void DarkerClick(object sender, EventArgs e)
		{
			if (busy) return;
			Darken();
		}

		private void LessOpaqueClick(object sender, EventArgs e)
		{
			if (busy) return;
			DecreaseAlpha();
		}

		private void MoreOpaqueClick(object sender, EventArgs e)
		{
			if (busy) return;
			IncreaseAlpha();
		}

		private void SelectAllClick(object sender, EventArgs e)
		{
			if (busy) return;
			CaptureWholeCanvas();
		}

		private void CopySelectionClick(object sender, EventArgs e)
		{
			if (busy) return;
			if (capture.IsCaptured()) {
				CopySelection();
			}
		}

		private void PasteIntoSelectionClick(object sender, EventArgs e)
		{
			if (busy) return;
			if (capture.IsCaptured()) {
				PasteClipboard();
			}
		}

		private void CommitSelectionClick(object sender, EventArgs e)
		{
			if (busy) return;
			if (capture.IsCaptured()) {
				CommitSelection();
			}
		}

		private void DeleteSelectionClick(object sender, EventArgs e)
		{
			if (busy) return;
			if (capture.IsCaptured()) {
				capture.Reset();
				selectionLabel.Text = StringTable.DecodedString41();
				selectionLabel.BackColor = Control.DefaultBackColor;
			}
		}

		private void RotateLeftClick(object sender, EventArgs e)
		{
			if (busy) return;
			if (capture.IsCaptured()) {
				rotation -= OneDegree;
				RotateSelection(rotation);
			}
		}

		private void RotateRightClick(object sender, EventArgs e)
		{
			if (busy) return;
			if (capture.IsCaptured()) {
				rotation += OneDegree;
				RotateSelection(rotation);
			}
		}

		private void ToggleStripClick(object sender, EventArgs e)
		{
			if (busy) return;
			ToggleStrip();
		}

		private void MainForm_SizeChanged(object sender, EventArgs e)
		{
			try {
				// Ignored during a fill. A maximized window is refitted; other sizes are set by
				// the layout code itself.
				if (filling) return;
				if (WindowState == FormWindowState.Maximized) {
					FitToWindow();
				}
			} catch (Exception ex) {
				HandleError(ex);
			}
		}

		private void InvertSelectionClick(object sender, EventArgs e)
		{
			if (busy) return;
			capture.ToggleInverted();
		}

		private void ToggleBackground()
		{
			if (busy) return;
			// The grid dots and the selection texture use the document's current colour, so both
			// are rebuilt after the colour toggles.
			document.ToggleColor();
			BuildGridTexture();
			if (capture.IsCaptured()) {
				capture.BuildTexture(zoomX, zoomY, device, document.TransparentKeyColor(), scaleX, scaleY,
									 scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor());
			}
		}

		private void ToggleBackgroundClick(object sender, EventArgs e)
		{
			ToggleBackground();
		}

		private void BrushSizeOneClick(object sender, EventArgs e)
		{
			if (busy) return;
			// The three size items act as radio buttons: one is checked, brushReach follows it,
			// and the toolbar icon changes.
			brushSizeOneMenuItem.Checked = true;
			brushSizeTwoMenuItem.Checked = false;
			brushSizeThreeMenuItem.Checked = false;
			brushReach = 1;
			brushSizeButton.Image = Resources2.FourthBitmap();
		}

		private void BrushSizeTwoClick(object sender, EventArgs e)
		{
			brushSizeOneMenuItem.Checked = false;
			brushSizeTwoMenuItem.Checked = true;
			brushSizeThreeMenuItem.Checked = false;
			brushReach = 2;
			brushSizeButton.Image = Resources2.ThirdBitmap();
		}

		private void BrushSizeThreeClick(object sender, EventArgs e)
		{
			brushSizeOneMenuItem.Checked = false;
			brushSizeTwoMenuItem.Checked = false;
			brushSizeThreeMenuItem.Checked = true;
			brushReach = 3;
			brushSizeButton.Image = Resources2.SecondBitmap();
		}

		private void PasteAsSelectionClick(object sender, EventArgs e)
		{
			if (busy) return;
			// Switches to the select tool and lifts the whole clipboard image, cropped to the
			// frame size, into a floating selection.
			modeMenu.SelectMode(ModeMenu.MenuMode.Select);
			Image image = Clipboard.GetImage();
			if (image == null) return;
			Bitmap pasted = (Bitmap)document.ExtractSubImageKeyed(image, new Rectangle(0, 0, image.Width, image.Height));
			Bitmap frame = document.BitmapRows[document.RowIndex].First.Value;
			int width = pasted.Width < frame.Width ? pasted.Width : frame.Width;
			int height = pasted.Height < frame.Height ? pasted.Height : frame.Height;
			capture.CaptureRegion(pasted, 0, 0, width, height, device, zoomX, zoomY, document.TransparentKeyColor(),
								  scaleX, scaleY, scrollX, scrollY, canvasWidth, canvasHeight, document.GetCurrentColor());
			document.RebuildTextures(document.TransparentKeyColor());
			ShowOverlay();
			overlay.Render(document);
			document.RefreshFirstFrame(zoomX, zoomY, scaleX, scaleY, scrollX, scrollY, false);
		}

		private void HelpClick(object sender, EventArgs e)
		{
			TextViewerForm form = new TextViewerForm();
			form.Show();
		}

		private void RegisterClick(object sender, EventArgs e)
		{
			if (busy) return;
			bool wasActive = SuspendUi();
			// The settings dialog receives the settings, a name from the string table and
			// registrationInfo, with the animation window suspended.
			SettingsForm form = new SettingsForm(imageSettings, StringTable.DecodedString95(), registrationInfo);
			form.ShowDialog();
			if (wasActive) {
				ResumeUi();
			}
		}

		private void ToggleToolsClick(object sender, EventArgs e)
		{
			ToggleUi();
		}

		private void AnimationZoomInClick(object sender, EventArgs e)
		{
			overlay.ZoomIn();
		}

		private void AnimationZoomOutClick(object sender, EventArgs e)
		{
			overlay.ZoomOut();
		}

		private void ShorterFrameTimeClick(object sender, EventArgs e)
		{
			overlay.ShortenFrameTime();
		}

		private void LongerFrameTimeClick(object sender, EventArgs e)
		{
			overlay.LengthenFrameTime();
		}

		#endregion Actions

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the menus, status bar and toolbar and wires their events. Two items share
		/// handlers: rotateBackMenuItem calls RotateLeftClick, and mirrorSelectionAgainMenuItem
		/// calls MirrorSelectionClick. KeyPreview is on, so the form sees key presses before the
		/// focused control does.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			menuStrip = new MenuStrip();
			fileMenu = new ToolStripMenuItem();
			newMenu = new ToolStripMenuItem();
			new32MenuItem = new ToolStripMenuItem();
			new64MenuItem = new ToolStripMenuItem();
			new128MenuItem = new ToolStripMenuItem();
			newCustomMenuItem = new ToolStripMenuItem();
			openMenuItem = new ToolStripMenuItem();
			saveMenuItem = new ToolStripMenuItem();
			saveAsMenuItem = new ToolStripMenuItem();
			exportMenuItem = new ToolStripMenuItem();
			editMenu = new ToolStripMenuItem();
			copyMenuItem = new ToolStripMenuItem();
			pasteMenuItem = new ToolStripMenuItem();
			addFrameMenuItem = new ToolStripMenuItem();
			removeFrameMenuItem = new ToolStripMenuItem();
			nextFrameMenuItem = new ToolStripMenuItem();
			previousFrameMenuItem = new ToolStripMenuItem();
			viewMenu = new ToolStripMenuItem();
			toggleStripMenuItem = new ToolStripMenuItem();
			toggleGridMenuItem = new ToolStripMenuItem();
			toggleBackgroundMenuItem = new ToolStripMenuItem();
			zoomInMenuItem = new ToolStripMenuItem();
			zoomOutMenuItem = new ToolStripMenuItem();
			referenceMenu = new ToolStripMenuItem();
			loadReferenceMenuItem = new ToolStripMenuItem();
			referenceFrameMenu = new ToolStripMenuItem();
			referenceFrameOneMenuItem = new ToolStripMenuItem();
			clearReferenceMenuItem = new ToolStripMenuItem();
			resampleReferenceMenuItem = new ToolStripMenuItem();
			toolsMenu = new ToolStripMenuItem();
			undoStepMenuItem = new ToolStripMenuItem();
			undoGroupMenuItem = new ToolStripMenuItem();
			selectionMenu = new ToolStripMenuItem();
			pasteAsSelectionMenuItem = new ToolStripMenuItem();
			selectAllMenuItem = new ToolStripMenuItem();
			copySelectionMenuItem = new ToolStripMenuItem();
			pasteIntoSelectionMenuItem = new ToolStripMenuItem();
			commitSelectionMenuItem = new ToolStripMenuItem();
			deleteSelectionMenuItem = new ToolStripMenuItem();
			mirrorSelectionMenuItem = new ToolStripMenuItem();
			mirrorSelectionAgainMenuItem = new ToolStripMenuItem();
			rotateQuarterMenuItem = new ToolStripMenuItem();
			rotateLeftMenuItem = new ToolStripMenuItem();
			rotateRightMenuItem = new ToolStripMenuItem();
			rotateBackMenuItem = new ToolStripMenuItem();
			invertSelectionMenuItem = new ToolStripMenuItem();
			colorMenu = new ToolStripMenuItem();
			pickColorMenuItem = new ToolStripMenuItem();
			brighterMenuItem = new ToolStripMenuItem();
			darkerMenuItem = new ToolStripMenuItem();
			lessOpaqueMenuItem = new ToolStripMenuItem();
			moreOpaqueMenuItem = new ToolStripMenuItem();
			helpMenu = new ToolStripMenuItem();
			helpMenuItem = new ToolStripMenuItem();
			registerMenuItem = new ToolStripMenuItem();
			statusStrip = new StatusStrip();
			statusLabel = new ToolStripStatusLabel();
			positionLabel = new ToolStripStatusLabel();
			colorLabel = new ToolStripStatusLabel();
			referenceLabel = new ToolStripStatusLabel();
			modifierLabel = new ToolStripStatusLabel();
			selectionLabel = new ToolStripStatusLabel();
			toolStrip = new ToolStrip();
			pointerToolButton = new ToolStripButton();
			arcToolButton = new ToolStripButton();
			rectangleToolButton = new ToolStripButton();
			ellipseToolButton = new ToolStripButton();
			toolSeparatorOne = new ToolStripSeparator();
			colorPickToolButton = new ToolStripButton();
			fillToolButton = new ToolStripButton();
			outlineFillToolButton = new ToolStripButton();
			toolSeparatorTwo = new ToolStripSeparator();
			selectToolButton = new ToolStripButton();
			replaceColorToolButton = new ToolStripButton();
			smudgeToolButton = new ToolStripButton();
			brushSizeButton = new ToolStripDropDownButton();
			brushSizeOneMenuItem = new ToolStripMenuItem();
			brushSizeTwoMenuItem = new ToolStripMenuItem();
			brushSizeThreeMenuItem = new ToolStripMenuItem();
			progressBar = new ToolStripProgressBar();
			animationMenu = new ToolStripMenuItem();
			toggleToolsMenuItem = new ToolStripMenuItem();
			animationZoomInMenuItem = new ToolStripMenuItem();
			animationZoomOutMenuItem = new ToolStripMenuItem();
			shorterFrameTimeMenuItem = new ToolStripMenuItem();
			longerFrameTimeMenuItem = new ToolStripMenuItem();
			menuStrip.SuspendLayout();
			statusStrip.SuspendLayout();
			toolStrip.SuspendLayout();
			this.SuspendLayout();
			//
			// menuStrip
			//
			menuStrip.Items.AddRange(new ToolStripItem[] {
				fileMenu, editMenu, viewMenu, toolsMenu, colorMenu, helpMenu });
			menuStrip.Location = new Point(0, 0);
			menuStrip.Name = StringTable.DecodedString108();
			menuStrip.Size = new Size(752, 28);
			menuStrip.TabIndex = 0;
			menuStrip.Text = StringTable.DecodedString108();
			//
			// fileMenu
			//
			fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
				newMenu, openMenuItem, saveMenuItem, saveAsMenuItem, exportMenuItem });
			fileMenu.Name = StringTable.DecodedString109();
			fileMenu.Size = new Size(60, 24);
			fileMenu.Text = StringTable.DecodedString110();
			//
			// newMenu
			//
			newMenu.DropDownItems.AddRange(new ToolStripItem[] {
				new32MenuItem, new64MenuItem, new128MenuItem, newCustomMenuItem });
			newMenu.Name = StringTable.DecodedString111();
			newMenu.Size = new Size(170, 24);
			newMenu.Text = StringTable.DecodedString112();
			//
			// new32MenuItem
			//
			new32MenuItem.Name = StringTable.DecodedString113();
			new32MenuItem.Size = new Size(159, 24);
			new32MenuItem.Text = StringTable.DecodedString114();
			new32MenuItem.Click += new EventHandler(New32Click);
			//
			// new64MenuItem
			//
			new64MenuItem.Name = StringTable.DecodedString115();
			new64MenuItem.Size = new Size(159, 24);
			new64MenuItem.Text = StringTable.DecodedString116();
			new64MenuItem.Click += new EventHandler(New64Click);
			//
			// new128MenuItem
			//
			new128MenuItem.Name = StringTable.DecodedString117();
			new128MenuItem.Size = new Size(159, 24);
			new128MenuItem.Text = StringTable.DecodedString118();
			new128MenuItem.Click += new EventHandler(New128x64Click);
			//
			// newCustomMenuItem
			//
			newCustomMenuItem.Name = StringTable.DecodedString119();
			newCustomMenuItem.Size = new Size(159, 24);
			newCustomMenuItem.Text = StringTable.DecodedString120();
			newCustomMenuItem.Click += new EventHandler(NewCustomClick);
			//
			// openMenuItem
			//
			openMenuItem.Name = StringTable.DecodedString121();
			openMenuItem.Size = new Size(170, 24);
			openMenuItem.Text = StringTable.DecodedString122();
			openMenuItem.Click += new EventHandler(OpenClick);
			//
			// saveMenuItem
			//
			saveMenuItem.Name = StringTable.DecodedString123();
			saveMenuItem.Size = new Size(170, 24);
			saveMenuItem.Text = StringTable.DecodedString124();
			saveMenuItem.Click += new EventHandler(SaveClick);
			//
			// saveAsMenuItem
			//
			saveAsMenuItem.Name = StringTable.DecodedString125();
			saveAsMenuItem.Size = new Size(170, 24);
			saveAsMenuItem.Text = StringTable.DecodedString126();
			saveAsMenuItem.Click += new EventHandler(SaveAsClick);
			//
			// exportMenuItem
			//
			exportMenuItem.Name = StringTable.DecodedString127();
			exportMenuItem.Size = new Size(170, 24);
			exportMenuItem.Text = StringTable.DecodedString128();
			exportMenuItem.Click += new EventHandler(ExportClick);
			//
			// editMenu
			//
			editMenu.DropDownItems.AddRange(new ToolStripItem[] {
				copyMenuItem, pasteMenuItem, addFrameMenuItem, removeFrameMenuItem,
				nextFrameMenuItem, previousFrameMenuItem });
			editMenu.Name = StringTable.DecodedString129();
			editMenu.Size = new Size(68, 24);
			editMenu.Text = StringTable.DecodedString130();
			//
			// copyMenuItem
			//
			copyMenuItem.Name = StringTable.DecodedString131();
			copyMenuItem.Size = new Size(331, 24);
			copyMenuItem.Text = StringTable.DecodedString132();
			copyMenuItem.Click += new EventHandler(CopyClick);
			//
			// pasteMenuItem
			//
			pasteMenuItem.Name = StringTable.DecodedString133();
			pasteMenuItem.Size = new Size(331, 24);
			pasteMenuItem.Text = StringTable.DecodedString134();
			pasteMenuItem.Click += new EventHandler(PasteClick);
			//
			// addFrameMenuItem
			//
			addFrameMenuItem.Name = StringTable.DecodedString135();
			addFrameMenuItem.Size = new Size(331, 24);
			addFrameMenuItem.Text = StringTable.DecodedString136();
			addFrameMenuItem.Click += new EventHandler(AddFrameClick);
			//
			// removeFrameMenuItem
			//
			removeFrameMenuItem.Name = StringTable.DecodedString137();
			removeFrameMenuItem.Size = new Size(331, 24);
			removeFrameMenuItem.Text = StringTable.DecodedString138();
			removeFrameMenuItem.Click += new EventHandler(RemoveFrameClick);
			//
			// nextFrameMenuItem
			//
			nextFrameMenuItem.Name = StringTable.DecodedString139();
			nextFrameMenuItem.Size = new Size(331, 24);
			nextFrameMenuItem.Text = StringTable.DecodedString140();
			nextFrameMenuItem.Click += new EventHandler(NextFrameClick);
			//
			// previousFrameMenuItem
			//
			previousFrameMenuItem.Name = StringTable.DecodedString141();
			previousFrameMenuItem.Size = new Size(331, 24);
			previousFrameMenuItem.Text = StringTable.DecodedString142();
			previousFrameMenuItem.Click += new EventHandler(PreviousFrameClick);
			//
			// viewMenu
			//
			viewMenu.DropDownItems.AddRange(new ToolStripItem[] {
				toggleStripMenuItem, toggleGridMenuItem, toggleBackgroundMenuItem, toggleToolsMenuItem,
				zoomInMenuItem, zoomOutMenuItem, referenceMenu, animationMenu });
			viewMenu.Name = StringTable.DecodedString143();
			viewMenu.Size = new Size(53, 24);
			viewMenu.Text = StringTable.DecodedString144();
			//
			// toggleStripMenuItem
			//
			toggleStripMenuItem.Name = StringTable.DecodedString145();
			toggleStripMenuItem.Size = new Size(223, 24);
			toggleStripMenuItem.Text = StringTable.DecodedString146();
			toggleStripMenuItem.Click += new EventHandler(ToggleStripClick);
			//
			// toggleGridMenuItem
			//
			toggleGridMenuItem.Name = StringTable.DecodedString147();
			toggleGridMenuItem.Size = new Size(223, 24);
			toggleGridMenuItem.Text = StringTable.DecodedString148();
			toggleGridMenuItem.Click += new EventHandler(ToggleGridClick);
			//
			// toggleBackgroundMenuItem
			//
			toggleBackgroundMenuItem.Name = StringTable.DecodedString149();
			toggleBackgroundMenuItem.Size = new Size(223, 24);
			toggleBackgroundMenuItem.Text = StringTable.DecodedString150();
			toggleBackgroundMenuItem.Click += new EventHandler(ToggleBackgroundClick);
			//
			// zoomInMenuItem
			//
			zoomInMenuItem.Name = StringTable.DecodedString151();
			zoomInMenuItem.Size = new Size(223, 24);
			zoomInMenuItem.Text = StringTable.DecodedString152();
			zoomInMenuItem.Click += new EventHandler(ZoomInClick);
			//
			// zoomOutMenuItem
			//
			zoomOutMenuItem.Name = StringTable.DecodedString153();
			zoomOutMenuItem.Size = new Size(223, 24);
			zoomOutMenuItem.Text = StringTable.DecodedString154();
			zoomOutMenuItem.Click += new EventHandler(ZoomOutClick);
			//
			// referenceMenu
			//
			referenceMenu.DropDownItems.AddRange(new ToolStripItem[] {
				loadReferenceMenuItem, referenceFrameMenu, clearReferenceMenuItem, resampleReferenceMenuItem });
			referenceMenu.Name = StringTable.DecodedString155();
			referenceMenu.Size = new Size(223, 24);
			referenceMenu.Text = StringTable.DecodedString156();
			//
			// loadReferenceMenuItem
			//
			loadReferenceMenuItem.Name = StringTable.DecodedString157();
			loadReferenceMenuItem.Size = new Size(172, 24);
			loadReferenceMenuItem.Text = StringTable.DecodedString158();
			loadReferenceMenuItem.Click += new EventHandler(LoadReferenceClick);
			//
			// referenceFrameMenu
			//
			referenceFrameMenu.DropDownItems.AddRange(new ToolStripItem[] { referenceFrameOneMenuItem });
			referenceFrameMenu.Name = StringTable.DecodedString159();
			referenceFrameMenu.Size = new Size(172, 24);
			referenceFrameMenu.Text = StringTable.DecodedString160();
			referenceFrameMenu.DropDownOpened += new EventHandler(ReferenceFramesOpened);
			//
			// referenceFrameOneMenuItem
			//
			referenceFrameOneMenuItem.Name = StringTable.DecodedString161();
			referenceFrameOneMenuItem.Size = new Size(152, 24);
			referenceFrameOneMenuItem.Text = StringTable.DecodedString162();
			//
			// clearReferenceMenuItem
			//
			clearReferenceMenuItem.Name = StringTable.DecodedString163();
			clearReferenceMenuItem.Size = new Size(172, 24);
			clearReferenceMenuItem.Text = StringTable.DecodedString164();
			clearReferenceMenuItem.Click += new EventHandler(ClearReferenceClick);
			//
			// resampleReferenceMenuItem
			//
			resampleReferenceMenuItem.Checked = true;
			resampleReferenceMenuItem.CheckState = CheckState.Checked;
			resampleReferenceMenuItem.Name = StringTable.DecodedString165();
			resampleReferenceMenuItem.Size = new Size(172, 24);
			resampleReferenceMenuItem.Text = StringTable.DecodedString166();
			resampleReferenceMenuItem.Click += new EventHandler(ResampleReferenceClick);
			//
			// toolsMenu
			//
			toolsMenu.DropDownItems.AddRange(new ToolStripItem[] {
				undoStepMenuItem, undoGroupMenuItem, selectionMenu });
			toolsMenu.Name = StringTable.DecodedString167();
			toolsMenu.Size = new Size(47, 24);
			toolsMenu.Text = StringTable.DecodedString168();
			//
			// undoStepMenuItem
			//
			undoStepMenuItem.Name = StringTable.DecodedString169();
			undoStepMenuItem.Size = new Size(218, 24);
			undoStepMenuItem.Text = StringTable.DecodedString170();
			undoStepMenuItem.Click += new EventHandler(UndoStepClick);
			//
			// undoGroupMenuItem
			//
			undoGroupMenuItem.Name = StringTable.DecodedString171();
			undoGroupMenuItem.Size = new Size(218, 24);
			undoGroupMenuItem.Text = StringTable.DecodedString172();
			undoGroupMenuItem.Click += new EventHandler(UndoGroupClick);
			//
			// selectionMenu
			//
			selectionMenu.DropDownItems.AddRange(new ToolStripItem[] {
				pasteAsSelectionMenuItem, selectAllMenuItem, copySelectionMenuItem, pasteIntoSelectionMenuItem,
				commitSelectionMenuItem, deleteSelectionMenuItem, mirrorSelectionMenuItem,
				mirrorSelectionAgainMenuItem, rotateQuarterMenuItem, rotateLeftMenuItem, rotateRightMenuItem,
				rotateBackMenuItem, invertSelectionMenuItem });
			selectionMenu.Name = StringTable.DecodedString173();
			selectionMenu.Size = new Size(218, 24);
			selectionMenu.Text = StringTable.DecodedString174();
			//
			// pasteAsSelectionMenuItem
			//
			pasteAsSelectionMenuItem.Name = StringTable.DecodedString175();
			pasteAsSelectionMenuItem.Size = new Size(413, 24);
			pasteAsSelectionMenuItem.Text = StringTable.DecodedString176();
			pasteAsSelectionMenuItem.Click += new EventHandler(PasteAsSelectionClick);
			//
			// selectAllMenuItem
			//
			selectAllMenuItem.Name = StringTable.DecodedString177();
			selectAllMenuItem.Size = new Size(413, 24);
			selectAllMenuItem.Text = StringTable.DecodedString178();
			selectAllMenuItem.Click += new EventHandler(SelectAllClick);
			//
			// copySelectionMenuItem
			//
			copySelectionMenuItem.Name = StringTable.DecodedString179();
			copySelectionMenuItem.Size = new Size(413, 24);
			copySelectionMenuItem.Text = StringTable.DecodedString180();
			copySelectionMenuItem.Click += new EventHandler(CopySelectionClick);
			//
			// pasteIntoSelectionMenuItem
			//
			pasteIntoSelectionMenuItem.Name = StringTable.DecodedString181();
			pasteIntoSelectionMenuItem.Size = new Size(413, 24);
			pasteIntoSelectionMenuItem.Text = StringTable.DecodedString182();
			pasteIntoSelectionMenuItem.Click += new EventHandler(PasteIntoSelectionClick);
			//
			// commitSelectionMenuItem
			//
			commitSelectionMenuItem.Name = StringTable.DecodedString183();
			commitSelectionMenuItem.Size = new Size(413, 24);
			commitSelectionMenuItem.Text = StringTable.DecodedString184();
			commitSelectionMenuItem.Click += new EventHandler(CommitSelectionClick);
			//
			// deleteSelectionMenuItem
			//
			deleteSelectionMenuItem.Name = StringTable.DecodedString185();
			deleteSelectionMenuItem.Size = new Size(413, 24);
			deleteSelectionMenuItem.Text = StringTable.DecodedString186();
			deleteSelectionMenuItem.Click += new EventHandler(DeleteSelectionClick);
			//
			// mirrorSelectionMenuItem
			//
			mirrorSelectionMenuItem.Name = StringTable.DecodedString187();
			mirrorSelectionMenuItem.Size = new Size(413, 24);
			mirrorSelectionMenuItem.Text = StringTable.DecodedString188();
			mirrorSelectionMenuItem.Click += new EventHandler(MirrorSelectionClick);
			//
			// mirrorSelectionAgainMenuItem
			//
			mirrorSelectionAgainMenuItem.Name = StringTable.DecodedString189();
			mirrorSelectionAgainMenuItem.Size = new Size(413, 24);
			mirrorSelectionAgainMenuItem.Text = StringTable.DecodedString190();
			mirrorSelectionAgainMenuItem.Click += new EventHandler(MirrorSelectionClick);
			//
			// rotateQuarterMenuItem
			//
			rotateQuarterMenuItem.Name = StringTable.DecodedString191();
			rotateQuarterMenuItem.Size = new Size(413, 24);
			rotateQuarterMenuItem.Text = StringTable.DecodedString192();
			rotateQuarterMenuItem.Click += new EventHandler(RotateQuarterClick);
			//
			// rotateLeftMenuItem
			//
			rotateLeftMenuItem.Name = StringTable.DecodedString193();
			rotateLeftMenuItem.Size = new Size(413, 24);
			rotateLeftMenuItem.Text = StringTable.DecodedString194();
			rotateLeftMenuItem.Click += new EventHandler(RotateLeftClick);
			//
			// rotateRightMenuItem
			//
			rotateRightMenuItem.Name = StringTable.DecodedString195();
			rotateRightMenuItem.Size = new Size(413, 24);
			rotateRightMenuItem.Text = StringTable.DecodedString196();
			rotateRightMenuItem.Click += new EventHandler(RotateRightClick);
			//
			// rotateBackMenuItem
			//
			rotateBackMenuItem.Name = StringTable.DecodedString197();
			rotateBackMenuItem.Size = new Size(413, 24);
			rotateBackMenuItem.Text = StringTable.DecodedString198();
			rotateBackMenuItem.Click += new EventHandler(RotateLeftClick);
			//
			// invertSelectionMenuItem
			//
			invertSelectionMenuItem.Name = StringTable.DecodedString199();
			invertSelectionMenuItem.Size = new Size(413, 24);
			invertSelectionMenuItem.Text = StringTable.DecodedString200();
			invertSelectionMenuItem.Click += new EventHandler(InvertSelectionClick);
			//
			// colorMenu
			//
			colorMenu.DropDownItems.AddRange(new ToolStripItem[] {
				pickColorMenuItem, brighterMenuItem, darkerMenuItem, lessOpaqueMenuItem, moreOpaqueMenuItem });
			colorMenu.Name = StringTable.DecodedString201();
			colorMenu.Size = new Size(63, 24);
			colorMenu.Text = StringTable.DecodedString202();
			//
			// pickColorMenuItem
			//
			pickColorMenuItem.Name = StringTable.DecodedString203();
			pickColorMenuItem.Size = new Size(346, 24);
			pickColorMenuItem.Text = StringTable.DecodedString204();
			pickColorMenuItem.Click += new EventHandler(PickColorClick);
			//
			// brighterMenuItem
			//
			brighterMenuItem.Name = StringTable.DecodedString205();
			brighterMenuItem.Size = new Size(346, 24);
			brighterMenuItem.Text = StringTable.DecodedString206();
			brighterMenuItem.Click += new EventHandler(BrighterClick);
			//
			// darkerMenuItem
			//
			darkerMenuItem.Name = StringTable.DecodedString207();
			darkerMenuItem.Size = new Size(346, 24);
			darkerMenuItem.Text = StringTable.DecodedString208();
			darkerMenuItem.Click += new EventHandler(DarkerClick);
			//
			// lessOpaqueMenuItem
			//
			lessOpaqueMenuItem.Name = StringTable.DecodedString209();
			lessOpaqueMenuItem.Size = new Size(346, 24);
			lessOpaqueMenuItem.Text = StringTable.DecodedString210();
			lessOpaqueMenuItem.Click += new EventHandler(LessOpaqueClick);
			//
			// moreOpaqueMenuItem
			//
			moreOpaqueMenuItem.Name = StringTable.DecodedString211();
			moreOpaqueMenuItem.Size = new Size(346, 24);
			moreOpaqueMenuItem.Text = StringTable.DecodedString212();
			moreOpaqueMenuItem.Click += new EventHandler(MoreOpaqueClick);
			//
			// helpMenu
			//
			helpMenu.DropDownItems.AddRange(new ToolStripItem[] { helpMenuItem, registerMenuItem });
			helpMenu.Name = StringTable.DecodedString213();
			helpMenu.Size = new Size(97, 24);
			helpMenu.Text = StringTable.DecodedString214();
			//
			// helpMenuItem
			//
			helpMenuItem.Name = StringTable.DecodedString215();
			helpMenuItem.Size = new Size(154, 24);
			helpMenuItem.Text = StringTable.DecodedString216();
			helpMenuItem.Click += new EventHandler(HelpClick);
			//
			// registerMenuItem
			//
			registerMenuItem.Name = StringTable.DecodedString217();
			registerMenuItem.Size = new Size(154, 24);
			registerMenuItem.Text = StringTable.DecodedString214();
			registerMenuItem.Click += new EventHandler(RegisterClick);
			//
			// statusStrip
			//
			statusStrip.Items.AddRange(new ToolStripItem[] {
				statusLabel, positionLabel, colorLabel, referenceLabel, modifierLabel, selectionLabel });
			statusStrip.Location = new Point(0, 401);
			statusStrip.Name = StringTable.DecodedString218();
			statusStrip.Size = new Size(752, 22);
			statusStrip.TabIndex = 1;
			statusStrip.Text = StringTable.DecodedString218();
			//
			// status labels
			//
			statusLabel.Name = StringTable.DecodedString219();
			statusLabel.Size = new Size(0, 17);
			positionLabel.Name = StringTable.DecodedString220();
			positionLabel.Size = new Size(0, 17);
			colorLabel.Name = StringTable.DecodedString221();
			colorLabel.Size = new Size(0, 17);
			referenceLabel.Name = StringTable.DecodedString222();
			referenceLabel.Size = new Size(0, 17);
			modifierLabel.Name = StringTable.DecodedString223();
			modifierLabel.Size = new Size(0, 17);
			selectionLabel.Name = StringTable.DecodedString224();
			selectionLabel.Size = new Size(0, 17);
			//
			// toolStrip
			//
			toolStrip.Items.AddRange(new ToolStripItem[] {
				pointerToolButton, arcToolButton, rectangleToolButton, ellipseToolButton, toolSeparatorOne,
				colorPickToolButton, fillToolButton, outlineFillToolButton, toolSeparatorTwo, selectToolButton,
				replaceColorToolButton, smudgeToolButton, brushSizeButton, progressBar });
			toolStrip.Location = new Point(0, 28);
			toolStrip.Name = StringTable.DecodedString225();
			toolStrip.Size = new Size(752, 25);
			toolStrip.TabIndex = 2;
			toolStrip.Text = StringTable.DecodedString225();
			//
			// pointerToolButton
			//
			pointerToolButton.Checked = true;
			pointerToolButton.CheckState = CheckState.Checked;
			pointerToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			pointerToolButton.Image = (Image)resources.GetObject(StringTable.DecodedString226());
			pointerToolButton.ImageTransparentColor = Color.Magenta;
			pointerToolButton.Name = StringTable.DecodedString227();
			pointerToolButton.Size = new Size(23, 22);
			pointerToolButton.Text = StringTable.DecodedString228();
			pointerToolButton.ToolTipText = StringTable.DecodedString229();
			pointerToolButton.Click += new EventHandler(PointerToolClick);
			//
			// arcToolButton
			//
			arcToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			arcToolButton.Image = (Image)resources.GetObject(StringTable.DecodedString230());
			arcToolButton.ImageTransparentColor = Color.Magenta;
			arcToolButton.Name = StringTable.DecodedString231();
			arcToolButton.Size = new Size(23, 22);
			arcToolButton.Text = StringTable.DecodedString232();
			arcToolButton.ToolTipText = StringTable.DecodedString233();
			arcToolButton.Click += new EventHandler(ArcToolClick);
			//
			// rectangleToolButton
			//
			rectangleToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			rectangleToolButton.Image = (Image)resources.GetObject(StringTable.DecodedString234());
			rectangleToolButton.ImageTransparentColor = Color.Magenta;
			rectangleToolButton.Name = StringTable.DecodedString235();
			rectangleToolButton.Size = new Size(23, 22);
			rectangleToolButton.Text = StringTable.DecodedString236();
			rectangleToolButton.ToolTipText = StringTable.DecodedString237();
			rectangleToolButton.Click += new EventHandler(RectangleToolClick);
			//
			// ellipseToolButton
			//
			ellipseToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			ellipseToolButton.Image = (Image)resources.GetObject(StringTable.DecodedString238());
			ellipseToolButton.ImageTransparentColor = Color.Magenta;
			ellipseToolButton.Name = StringTable.DecodedString239();
			ellipseToolButton.Size = new Size(23, 22);
			ellipseToolButton.Text = StringTable.DecodedString240();
			ellipseToolButton.ToolTipText = StringTable.DecodedString241();
			ellipseToolButton.Click += new EventHandler(EllipseToolClick);
			//
			// toolSeparatorOne
			//
			toolSeparatorOne.Name = StringTable.DecodedString242();
			toolSeparatorOne.Size = new Size(6, 25);
			//
			// colorPickToolButton
			//
			colorPickToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			colorPickToolButton.Image = (Image)resources.GetObject(StringTable.DecodedString243());
			colorPickToolButton.ImageTransparentColor = Color.Magenta;
			colorPickToolButton.Name = StringTable.DecodedString244();
			colorPickToolButton.Size = new Size(23, 22);
			colorPickToolButton.Text = StringTable.DecodedString245();
			colorPickToolButton.ToolTipText = StringTable.DecodedString246();
			colorPickToolButton.Click += new EventHandler(ColorPickToolClick);
			//
			// fillToolButton
			//
			fillToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			fillToolButton.Image = (Image)resources.GetObject(StringTable.DecodedString247());
			fillToolButton.ImageTransparentColor = Color.Magenta;
			fillToolButton.Name = StringTable.DecodedString248();
			fillToolButton.Size = new Size(23, 22);
			fillToolButton.Text = StringTable.DecodedString249();
			fillToolButton.ToolTipText = StringTable.DecodedString250();
			fillToolButton.Click += new EventHandler(FillToolClick);
			//
			// outlineFillToolButton
			//
			outlineFillToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			outlineFillToolButton.Image = (Image)resources.GetObject(StringTable.DecodedString251());
			outlineFillToolButton.ImageTransparentColor = Color.Magenta;
			outlineFillToolButton.Name = StringTable.DecodedString252();
			outlineFillToolButton.Size = new Size(23, 22);
			outlineFillToolButton.Text = StringTable.DecodedString253();
			outlineFillToolButton.ToolTipText = StringTable.DecodedString254();
			outlineFillToolButton.Click += new EventHandler(OutlineFillToolClick);
			//
			// toolSeparatorTwo
			//
			toolSeparatorTwo.Name = StringTable.DecodedString255();
			toolSeparatorTwo.Size = new Size(6, 25);
			//
			// selectToolButton
			//
			selectToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			selectToolButton.Image = (Image)resources.GetObject(StringTable.DecodedString256());
			selectToolButton.ImageTransparentColor = Color.Magenta;
			selectToolButton.Name = StringTable.DecodedString257();
			selectToolButton.Size = new Size(23, 22);
			selectToolButton.Text = StringTable.DecodedString258();
			selectToolButton.ToolTipText = StringTable.DecodedString259();
			selectToolButton.Click += new EventHandler(SelectToolClick);
			//
			// replaceColorToolButton
			//
			replaceColorToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			replaceColorToolButton.Image = (Image)resources.GetObject(StringTable.DecodedString260());
			replaceColorToolButton.ImageTransparentColor = Color.Magenta;
			replaceColorToolButton.Name = StringTable.DecodedString261();
			replaceColorToolButton.Size = new Size(23, 22);
			replaceColorToolButton.Text = StringTable.DecodedString261();
			replaceColorToolButton.ToolTipText = StringTable.DecodedString262();
			replaceColorToolButton.Click += new EventHandler(ReplaceColorToolClick);
			//
			// smudgeToolButton
			//
			smudgeToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			smudgeToolButton.Image = (Image)resources.GetObject(StringTable.DecodedString263());
			smudgeToolButton.ImageTransparentColor = Color.Magenta;
			smudgeToolButton.Name = StringTable.DecodedString264();
			smudgeToolButton.Size = new Size(23, 22);
			smudgeToolButton.Text = StringTable.DecodedString264();
			smudgeToolButton.ToolTipText = StringTable.DecodedString265();
			smudgeToolButton.Click += new EventHandler(SmudgeToolClick);
			//
			// brushSizeButton
			//
			brushSizeButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			brushSizeButton.DropDownItems.AddRange(new ToolStripItem[] {
				brushSizeOneMenuItem, brushSizeTwoMenuItem, brushSizeThreeMenuItem });
			brushSizeButton.Image = (Image)resources.GetObject(StringTable.DecodedString266());
			brushSizeButton.ImageTransparentColor = Color.Magenta;
			brushSizeButton.Name = StringTable.DecodedString267();
			brushSizeButton.Size = new Size(29, 22);
			brushSizeButton.Text = StringTable.DecodedString267();
			brushSizeButton.ToolTipText = StringTable.DecodedString268();
			//
			// brushSizeOneMenuItem
			//
			brushSizeOneMenuItem.Checked = true;
			brushSizeOneMenuItem.CheckState = CheckState.Checked;
			brushSizeOneMenuItem.Name = StringTable.DecodedString269();
			brushSizeOneMenuItem.Size = new Size(102, 24);
			brushSizeOneMenuItem.Text = StringTable.DecodedString270();
			brushSizeOneMenuItem.Click += new EventHandler(BrushSizeOneClick);
			//
			// brushSizeTwoMenuItem
			//
			brushSizeTwoMenuItem.Name = StringTable.DecodedString271();
			brushSizeTwoMenuItem.Size = new Size(102, 24);
			brushSizeTwoMenuItem.Text = StringTable.DecodedString272();
			brushSizeTwoMenuItem.Click += new EventHandler(BrushSizeTwoClick);
			//
			// brushSizeThreeMenuItem
			//
			brushSizeThreeMenuItem.Name = StringTable.DecodedString273();
			brushSizeThreeMenuItem.Size = new Size(102, 24);
			brushSizeThreeMenuItem.Text = StringTable.DecodedString274();
			brushSizeThreeMenuItem.Click += new EventHandler(BrushSizeThreeClick);
			//
			// progressBar
			//
			progressBar.Name = StringTable.DecodedString275();
			progressBar.Size = new Size(100, 22);
			//
			// animationMenu
			//
			animationMenu.DropDownItems.AddRange(new ToolStripItem[] {
				animationZoomInMenuItem, animationZoomOutMenuItem, shorterFrameTimeMenuItem, longerFrameTimeMenuItem });
			animationMenu.Name = StringTable.DecodedString276();
			animationMenu.Size = new Size(223, 24);
			animationMenu.Text = StringTable.DecodedString3();
			//
			// toggleToolsMenuItem
			//
			toggleToolsMenuItem.Name = StringTable.DecodedString277();
			toggleToolsMenuItem.Size = new Size(223, 24);
			toggleToolsMenuItem.Text = StringTable.DecodedString278();
			toggleToolsMenuItem.Click += new EventHandler(ToggleToolsClick);
			//
			// animationZoomInMenuItem
			//
			animationZoomInMenuItem.Name = StringTable.DecodedString279();
			animationZoomInMenuItem.Size = new Size(291, 24);
			animationZoomInMenuItem.Text = StringTable.DecodedString280();
			animationZoomInMenuItem.Click += new EventHandler(AnimationZoomInClick);
			//
			// animationZoomOutMenuItem
			//
			animationZoomOutMenuItem.Name = StringTable.DecodedString281();
			animationZoomOutMenuItem.Size = new Size(291, 24);
			animationZoomOutMenuItem.Text = StringTable.DecodedString282();
			animationZoomOutMenuItem.Click += new EventHandler(AnimationZoomOutClick);
			//
			// shorterFrameTimeMenuItem
			//
			shorterFrameTimeMenuItem.Name = StringTable.DecodedString283();
			shorterFrameTimeMenuItem.Size = new Size(291, 24);
			shorterFrameTimeMenuItem.Text = StringTable.DecodedString284();
			shorterFrameTimeMenuItem.Click += new EventHandler(ShorterFrameTimeClick);
			//
			// longerFrameTimeMenuItem
			//
			longerFrameTimeMenuItem.Name = StringTable.DecodedString285();
			longerFrameTimeMenuItem.Size = new Size(291, 24);
			longerFrameTimeMenuItem.Text = StringTable.DecodedString286();
			longerFrameTimeMenuItem.Click += new EventHandler(LongerFrameTimeClick);
			//
			// MainForm
			//
			this.AutoScaleDimensions = new SizeF(8f, 16f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(752, 423);
			this.Controls.Add(toolStrip);
			this.Controls.Add(statusStrip);
			this.Controls.Add(menuStrip);
			this.Icon = (Icon)resources.GetObject(StringTable.DecodedString1());
			this.KeyPreview = true;
			this.MainMenuStrip = menuStrip;
			this.Name = StringTable.DecodedString287();
			this.Text = StringTable.DecodedString48();
			this.FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
			this.SizeChanged += new EventHandler(MainForm_SizeChanged);
			this.KeyDown += new KeyEventHandler(MainForm_KeyDown);
			this.KeyUp += new KeyEventHandler(MainForm_KeyUp);
			this.MouseClick += new MouseEventHandler(MainForm_MouseClick);
			this.MouseDown += new MouseEventHandler(MainForm_MouseDown);
			this.MouseMove += new MouseEventHandler(MainForm_MouseMove);
			this.MouseUp += new MouseEventHandler(MainForm_MouseUp);
			menuStrip.ResumeLayout(false);
			menuStrip.PerformLayout();
			statusStrip.ResumeLayout(false);
			statusStrip.PerformLayout();
			toolStrip.ResumeLayout(false);
			toolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
