using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using AGI.Resource;

namespace AGI.Drawing {
	/// <summary>
	/// The visual and priority screens a picture draws on, with the drawing 
	/// state that its commands set.
	/// </summary>
	public class AGIPicture {
		/// <summary>
		/// The picture's pixel area. Right and Bottom are the last column and 
		/// the last row.
		/// </summary>
		public static readonly Rectangle ClientRect = new Rectangle(0, 0, 
			Picture.Size.Width - 1, Picture.Size.Height - 1);

		// Colour indexes of the screens' pixels, row by row
		private byte[] visual = new byte[Picture.Size.Width * Picture.Size.Height];
		private byte[] priority = new byte[Picture.Size.Width * Picture.Size.Height];
		// Colour indexes, or -1 when that drawing is off
		private int visualColor;
		private int priorityColor;
		// What BeginDraw saved for RevertDraw; null when nothing is saved
		private byte[] savedVisual;
		private byte[] savedPriority;
		private int savedVisualColor;
		private int savedPriorityColor;
		private Bitmap visualBitmap = new Bitmap(Picture.Size.Width, 
			Picture.Size.Height, PixelFormat.Format32bppArgb);
		private Bitmap priorityBitmap = new Bitmap(Picture.Size.Width, 
			Picture.Size.Height, PixelFormat.Format32bppArgb);

		/// <summary>
		/// Class constructor
		/// </summary>
		public AGIPicture() {
			Clear();
		}

		/// <summary>
		/// Image of the visual screen, one pixel per AGI pixel.
		/// </summary>
		public Bitmap VisualBitmap {
			get { return visualBitmap; }
		}

		/// <summary>
		/// Image of the priority screen, one pixel per AGI pixel.
		/// </summary>
		public Bitmap PriorityBitmap {
			get { return priorityBitmap; }
		}

		/// <summary>
		/// Colour index that plots draw on the visual screen, or -1 when visual 
		/// drawing is off.
		/// </summary>
		public int VisualColor {
			get { return visualColor; }
			set { visualColor = value; }
		}

		/// <summary>
		/// Colour index that plots draw on the priority screen, or -1 when 
		/// priority drawing is off.
		/// </summary>
		public int PriorityColor {
			get { return priorityColor; }
			set { priorityColor = value; }
		}

		/// <summary>
		/// Empties both screens, turns both drawings off and drops any saved 
		/// state.
		/// </summary>
		public void Clear() {
			for ( int i = 0 ; i < visual.Length ; i++ ) {
				visual[i] = (byte)Color.White.ColorIndex;
				priority[i] = (byte)Color.Red.ColorIndex;
			}
			visualColor = priorityColor = -1;
			savedVisual = savedPriority = null;
			EndDraw();
		}

		/// <summary>
		/// Draws the specified commands in order onto the current screens.
		/// </summary>
		/// <param name="commands">Commands to draw.</param>
		public void DrawCommands(ArrayList commands) {
			foreach ( Picture.Command command in commands ) command.Draw(this);
			EndDraw();
		}

		/// <summary>
		/// Begins a drawing.
		/// </summary>
		/// <param name="revertable">Save the screens and the drawing state, so 
		/// that RevertDraw can put them back?</param>
		public void BeginDraw(bool revertable) {
			if ( !revertable ) return;
			savedVisual = (byte[])visual.Clone();
			savedPriority = (byte[])priority.Clone();
			savedVisualColor = visualColor;
			savedPriorityColor = priorityColor;
		}

		/// <summary>
		/// Ends a drawing: the bitmaps show the screens.
		/// </summary>
		public void EndDraw() {
			Refresh(visual, visualBitmap);
			Refresh(priority, priorityBitmap);
		}

		/// <summary>
		/// Puts back the screens and the drawing state that BeginDraw saved. 
		/// The bitmaps show them after the next EndDraw.
		/// </summary>
		public void RevertDraw() {
			if ( savedVisual == null ) return;
			Array.Copy(savedVisual, visual, visual.Length);
			Array.Copy(savedPriority, priority, priority.Length);
			visualColor = savedVisualColor;
			priorityColor = savedPriorityColor;
		}

		/// <summary>
		/// Draws a line between two points. The longer axis steps one pixel at 
		/// a time and the other coordinate is rounded.
		/// </summary>
		/// <param name="start">First end of the line.</param>
		/// <param name="end">Last end of the line.</param>
		public void DrawLine(Point start, Point end) {
			int dx = end.X - start.X;
			int dy = end.Y - start.Y;
			int steps = Math.Max(Math.Abs(dx), Math.Abs(dy));
			for ( int i = 0 ; i <= steps ; i++ ) {
				Plot(start.X + (int)Math.Round((double)dx * i / Math.Max(steps, 1), 
					MidpointRounding.AwayFromZero), 
					start.Y + (int)Math.Round((double)dy * i / Math.Max(steps, 1), 
					MidpointRounding.AwayFromZero));
			}
		}

		/// <summary>
		/// Flood fills the area around a point: the White pixels of the visual 
		/// screen when visual drawing is on, else the Red pixels of the priority 
		/// screen when priority drawing is on.
		/// </summary>
		/// <param name="point">Point to fill from.</param>
		public void Fill(Point point) {
			bool onVisual = visualColor >= 0;
			byte[] screen = onVisual ? visual : priority;
			int empty = onVisual ? Color.White.ColorIndex : Color.Red.ColorIndex;
			int color = onVisual ? visualColor : priorityColor;
			// Filling with the empty colour would never end
			if ( color < 0 || color == empty ) return;

			Stack pending = new Stack();
			pending.Push(point);
			while ( pending.Count > 0 ) {
				Point pixel = (Point)pending.Pop();
				int pos = PixelIndex(pixel.X, pixel.Y);
				if ( pos < 0 || screen[pos] != empty ) continue;
				Plot(pixel.X, pixel.Y);
				pending.Push(new Point(pixel.X + 1, pixel.Y));
				pending.Push(new Point(pixel.X - 1, pixel.Y));
				pending.Push(new Point(pixel.X, pixel.Y + 1));
				pending.Push(new Point(pixel.X, pixel.Y - 1));
			}
		}

		/// <summary>
		/// Sets a pixel on each screen whose drawing is on.
		/// </summary>
		private void Plot(int x, int y) {
			int pos = PixelIndex(x, y);
			if ( pos < 0 ) return;
			if ( visualColor >= 0 ) visual[pos] = (byte)visualColor;
			if ( priorityColor >= 0 ) priority[pos] = (byte)priorityColor;
		}

		/// <summary>
		/// Position of a pixel in the screens, or -1 outside the picture.
		/// </summary>
		private static int PixelIndex(int x, int y) {
			if ( x < 0 || y < 0 || x > ClientRect.Right || y > ClientRect.Bottom ) 
				return -1;
			return y * Picture.Size.Width + x;
		}

		/// <summary>
		/// Copies a screen's colours into its bitmap in one pass.
		/// </summary>
		private static void Refresh(byte[] screen, Bitmap bitmap) {
			int[] palette = new int[16];
			for ( int i = 0 ; i < palette.Length ; i++ ) 
				palette[i] = Color.ConvertToSystemColor(new Color(i)).ToArgb();
			int[] pixels = new int[screen.Length];
			for ( int i = 0 ; i < pixels.Length ; i++ ) pixels[i] = palette[screen[i]];

			BitmapData data = bitmap.LockBits(
				new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, 
				PixelFormat.Format32bppArgb);
			for ( int y = 0 ; y < bitmap.Height ; y++ ) 
				Marshal.Copy(pixels, y * bitmap.Width, data.Scan0 + y * data.Stride, 
					bitmap.Width);
			bitmap.UnlockBits(data);
		}
	}
}
