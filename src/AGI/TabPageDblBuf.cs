using System.Windows.Forms;

namespace AGI {
	/// <summary>
	/// A tab page that paints through a buffer, so that repainting the whole 
	/// page on every mouse move does not flicker.
	/// </summary>
	public class TabPageDblBuf : TabPage {
		/// <summary>
		/// Class constructor
		/// </summary>
		public TabPageDblBuf() {
			SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint 
				| ControlStyles.AllPaintingInWmPaint, true);
		}

		/// <summary>
		/// Leaves the page and its controls unscaled when the form scales to its 
		/// font. The tab control sizes its pages and the scroll bars are anchored 
		/// to the page, so scaling them as well (as Mono does) moves them off it.
		/// </summary>
		protected override void ScaleCore(float dx, float dy) {
		}
	}
}
