/*
 * Builds a fixed-size About dialog that shows the program title and the assembly's version, with
 * an OK button that closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AGI {
	/// <summary>
	/// The Help > About dialog: the program's title and version.
	/// </summary>
	public class About : Form {
		/// <summary>
		/// Class constructor
		/// </summary>
		public About() {
			Label labelTitle = new Label();
			labelTitle.Location = new Point(12, 12);
			labelTitle.Size = new Size(256, 40);
			// The version is read from the assembly's own metadata, so the text follows the
			// AssemblyVersion attribute with no edit here.
			labelTitle.Text = "Visual AGI Picture Editor\nVersion " 
				+ typeof(About).Assembly.GetName().Version;

			Button buttonOK = new Button();
			// Setting DialogResult makes a click close the dialog when it is shown modally, and
			// AcceptButton lets Enter do the same.
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.Location = new Point(193, 60);
			buttonOK.Text = "OK";

			this.AcceptButton = buttonOK;
			this.ClientSize = new Size(280, 95);
			this.Controls.Add(labelTitle);
			this.Controls.Add(buttonOK);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "About";
		}
	}
}
