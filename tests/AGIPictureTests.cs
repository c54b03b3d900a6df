using System.Drawing;
using NUnit.Framework;
using AGI.Drawing;

namespace VisualAGI.Tests {
	/// <summary>
	/// The rules the screens draw by: lines, fills and reverting a drawing.
	/// </summary>
	[TestFixture]
	public class AGIPictureTests {
		private AGIPicture screen;

		[SetUp]
		public void SetUp() {
			screen = new AGIPicture();
		}

		/// <summary>
		/// Colour index a bitmap shows at a pixel.
		/// </summary>
		internal static int ColorAt(Bitmap bitmap, int x, int y) {
			int argb = bitmap.GetPixel(x, y).ToArgb();
			for ( int i = 0 ; i < 16 ; i++ ) {
				if ( AGI.Drawing.Color.ConvertToSystemColor(
					new AGI.Drawing.Color(i)).ToArgb() == argb ) return i;
			}
			return -1;
		}

		[Test]
		public void LineStepsAlongTheLongerAxisAndRoundsTheOther() {
			screen.VisualColor = 1;
			screen.DrawLine(new Point(0, 0), new Point(4, 2));
			screen.DrawLine(new Point(10, 10), new Point(10, 10));
			screen.EndDraw();
			string drawn = "";
			for ( int y = 0 ; y < 3 ; y++ ) {
				for ( int x = 0 ; x < 5 ; x++ ) 
					drawn += ColorAt(screen.VisualBitmap, x, y) == 1 ? "#" : ".";
				drawn += "|";
			}
			Assert.AreEqual("#....|.##..|...##|", drawn);
			Assert.AreEqual(1, ColorAt(screen.VisualBitmap, 10, 10));
			Assert.AreEqual(15, ColorAt(screen.VisualBitmap, 11, 10));
			// Priority drawing is off, so that screen stays empty
			Assert.AreEqual(4, ColorAt(screen.PriorityBitmap, 2, 1));
		}

		[Test]
		public void FillStopsAtALine() {
			screen.VisualColor = 0;
			screen.DrawLine(new Point(10, 0), new Point(10, 167));
			screen.VisualColor = 2;
			screen.Fill(new Point(0, 0));
			screen.EndDraw();
			Assert.AreEqual(2, ColorAt(screen.VisualBitmap, 9, 167));
			Assert.AreEqual(0, ColorAt(screen.VisualBitmap, 10, 50));
			Assert.AreEqual(15, ColorAt(screen.VisualBitmap, 11, 0));
			Assert.AreEqual(15, ColorAt(screen.VisualBitmap, 159, 167));
		}

		[Test]
		public void FillFollowsTheVisualScreenElseThePriorityScreen() {
			// Priority only: the Red area of the priority screen is filled
			screen.PriorityColor = 4;
			screen.Fill(new Point(5, 5));
			screen.PriorityColor = 9;
			screen.DrawLine(new Point(20, 0), new Point(20, 167));
			screen.Fill(new Point(5, 5));
			screen.EndDraw();
			Assert.AreEqual(9, ColorAt(screen.PriorityBitmap, 0, 0));
			Assert.AreEqual(4, ColorAt(screen.PriorityBitmap, 21, 0));
			Assert.AreEqual(15, ColorAt(screen.VisualBitmap, 0, 0));

			// Visual on: the White area of the visual screen decides, and both 
			// screens are plotted
			screen.Clear();
			screen.VisualColor = 15;
			screen.Fill(new Point(5, 5));
			screen.VisualColor = 14;
			screen.PriorityColor = 9;
			screen.Fill(new Point(5, 5));
			screen.EndDraw();
			Assert.AreEqual(14, ColorAt(screen.VisualBitmap, 159, 0));
			Assert.AreEqual(9, ColorAt(screen.PriorityBitmap, 159, 0));
		}

		[Test]
		public void RevertDrawPutsBackWhatBeginDrawSaved() {
			// Nothing is saved after Clear
			screen.VisualColor = 1;
			screen.RevertDraw();
			Assert.AreEqual(1, screen.VisualColor);

			screen.BeginDraw(true);
			screen.VisualColor = 2;
			screen.DrawLine(new Point(3, 3), new Point(3, 3));
			screen.EndDraw();
			Assert.AreEqual(2, ColorAt(screen.VisualBitmap, 3, 3));
			screen.RevertDraw();
			screen.EndDraw();
			Assert.AreEqual(15, ColorAt(screen.VisualBitmap, 3, 3));
			Assert.AreEqual(1, screen.VisualColor);
		}
	}
}
