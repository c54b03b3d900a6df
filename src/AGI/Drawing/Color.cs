namespace AGI.Drawing {
	/// <summary>
	/// One of the 16 colours an AGI picture draws with.
	/// </summary>
	public class Color {
		/// <summary>
		/// The standard 16-colour EGA palette, in the order of the colour indexes.
		/// </summary>
		private static readonly System.Drawing.Color[] palette = {
			System.Drawing.Color.FromArgb(0x00, 0x00, 0x00),	// Black
			System.Drawing.Color.FromArgb(0x00, 0x00, 0xAA),	// Blue
			System.Drawing.Color.FromArgb(0x00, 0xAA, 0x00),	// Green
			System.Drawing.Color.FromArgb(0x00, 0xAA, 0xAA),	// Cyan
			System.Drawing.Color.FromArgb(0xAA, 0x00, 0x00),	// Red
			System.Drawing.Color.FromArgb(0xAA, 0x00, 0xAA),	// Magenta
			System.Drawing.Color.FromArgb(0xAA, 0x55, 0x00),	// Brown
			System.Drawing.Color.FromArgb(0xAA, 0xAA, 0xAA),	// LightGrey
			System.Drawing.Color.FromArgb(0x55, 0x55, 0x55),	// DarkGrey
			System.Drawing.Color.FromArgb(0x55, 0x55, 0xFF),	// LightBlue
			System.Drawing.Color.FromArgb(0x55, 0xFF, 0x55),	// LightGreen
			System.Drawing.Color.FromArgb(0x55, 0xFF, 0xFF),	// LightCyan
			System.Drawing.Color.FromArgb(0xFF, 0x55, 0x55),	// LightRed
			System.Drawing.Color.FromArgb(0xFF, 0x55, 0xFF),	// LightMagenta
			System.Drawing.Color.FromArgb(0xFF, 0xFF, 0x55),	// Yellow
			System.Drawing.Color.FromArgb(0xFF, 0xFF, 0xFF)};	// White

		/// <summary>
		/// White, the colour of an empty visual screen.
		/// </summary>
		public static readonly Color White = new Color(15);

		/// <summary>
		/// Red, the colour of an empty priority screen.
		/// </summary>
		public static readonly Color Red = new Color(4);

		private int colorIndex;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="index">Colour index, 0 to 15.</param>
		public Color(int index) {
			colorIndex = index;
		}

		/// <summary>
		/// Index of this colour in the palette.
		/// </summary>
		public int ColorIndex {
			get { return colorIndex; }
		}

		/// <summary>
		/// Gives the colour a screen shows for the specified AGI colour.
		/// </summary>
		/// <param name="color">AGI colour to convert.</param>
		/// <returns>The palette's colour.</returns>
		public static System.Drawing.Color ConvertToSystemColor(Color color) {
			return palette[color.ColorIndex];
		}
	}
}
