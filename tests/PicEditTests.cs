using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using AGI.Resource;

namespace VisualAGI.Tests {
	/// <summary>
	/// The editor's jobs, run through the handlers that its menus, toolbar 
	/// and mouse call.
	/// </summary>
	[TestFixture]
	public class PicEditTests {
		private PicEdit editor;
		private string folder;

		[SetUp]
		public void SetUp() {
			editor = new PicEdit();
			folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			// The save dialog starts here, not in a folder it recalls from an earlier run
			((SaveFileDialog)Field("saveFileDialog")).InitialDirectory = folder;
		}

		[TearDown]
		public void TearDown() {
			editor.Dispose();
			Directory.Delete(folder, true);
		}

		private object Field(string name) {
			return typeof(PicEdit).GetField(name, 
				BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);
		}

		private object Call(string name, params object[] args) {
			return typeof(PicEdit).GetMethod(name, 
				BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, args);
		}

		/// <summary>
		/// Calls the click handler of a menu item or toolbar button.
		/// </summary>
		private void Click(string handler) {
			Call(handler, null, EventArgs.Empty);
		}

		private Picture Picture {
			get { return (Picture)Field("agiPicture"); }
		}

		private TrackBar TrackBar {
			get { return (TrackBar)Field("trackBarCommand"); }
		}

		private Picture.Command Command(int index) {
			return (Picture.Command)Picture.CommandStack[index];
		}

		/// <summary>
		/// Opens a resource file as File > Open does.
		/// </summary>
		/// <returns>The file's name.</returns>
		private string Open(byte[] data) {
			string file = Path.Combine(folder, Path.GetRandomFileName());
			File.WriteAllBytes(file, data);
			Call("OpenAGIPicture", file);
			Call("UpdateScreens", false);
			return file;
		}

		/// <summary>
		/// Sends a mouse event to the visual tab at the middle of an AGI pixel.
		/// </summary>
		private void Mouse(string action, MouseButtons button, int x, int y) {
			Point client = (Point)Call("CreateClientMousePoint", new Point(x, y));
			int zoom = (int)Field("zoomFactor");
			Call("tabPageVisualDraw_Mouse" + action, null, new MouseEventArgs(
				button, 1, client.X + zoom, client.Y + zoom / 2, 0));
		}

		/// <summary>
		/// Paints the visual tab, which places the current command's control 
		/// points where the mouse can take them.
		/// </summary>
		private void Paint() {
			using ( Bitmap bitmap = new Bitmap(700, 400) ) {
				using ( Graphics graphics = Graphics.FromImage(bitmap) ) {
					Call("tabPageVisualDraw_Paint", null, new PaintEventArgs(
						graphics, new Rectangle(0, 0, 700, 400)));
				}
			}
		}

		/// <summary>
		/// Drags a point of the current command with the left button.
		/// </summary>
		private void Drag(Point from, Point to) {
			Paint();
			Mouse("Down", MouseButtons.Left, from.X, from.Y);
			Mouse("Move", MouseButtons.Left, to.X, to.Y);
			Mouse("Up", MouseButtons.Left, to.X, to.Y);
		}

		/// <summary>
		/// Runs an action, closing each dialog it opens once it shows, or 
		/// clicking its button that reads answer where it has one.
		/// </summary>
		/// <returns>The dialogs closed.</returns>
		private static ArrayList CloseDialogs(MethodInvoker action, 
			string answer = null) {
			ArrayList closed = new ArrayList();
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate {
				foreach ( Form form in new ArrayList(Application.OpenForms) ) {
					if ( form is PicEdit || !form.Visible ) continue;
					closed.Add(form);
					foreach ( Control control in form.Controls ) {
						if ( control is Button && control.Text == answer ) 
							((Button)control).PerformClick();
					}
					if ( form.Visible ) form.Close();
				}
			};
			timer.Start();
			try {
				action();
			} finally {
				timer.Stop();
			}
			return closed;
		}

		private int VisualColorAt(int x, int y) {
			return AGIPictureTests.ColorAt(Picture.Screen.VisualBitmap, x, y);
		}

		[Test]
		public void StartsWithAnEmptyPictureAndItsTools() {
			editor.Show();
			Application.DoEvents();
			Assert.AreEqual("Visual AGI Picture Editor", editor.Text);
			Assert.AreEqual(7 + 16, 
				((ImageList)Field("imageListToolBar")).Images.Count);
			Assert.AreEqual(0, Picture.CommandStack.Count);
			Assert.AreEqual(15, VisualColorAt(80, 84));
			Assert.AreEqual(4, AGIPictureTests.ColorAt(
				Picture.Screen.PriorityBitmap, 80, 84));
		}

		[Test]
		public void ZoomScalesTheDrawingAndFitsTheScrollBars() {
			HScrollBar hVisual = (HScrollBar)Field("hScrollBarVisual");
			VScrollBar vVisual = (VScrollBar)Field("vScrollBarVisual");
			HScrollBar hPriority = (HScrollBar)Field("hScrollBarPriority");
			editor.Show();
			Application.DoEvents();
			int pageWidth = hVisual.Parent.ClientSize.Width - vVisual.Width;

			Click("menuItemToolsZoom4x_Click");
			Assert.AreEqual(4, (int)Field("zoomFactor"));
			Assert.IsTrue(hVisual.Visible);
			Assert.AreEqual(pageWidth / 8, hVisual.LargeChange);
			// The range ends the margin past the last column, and the other tab's 
			// bar takes the value
			Assert.AreEqual(159 - hVisual.Minimum, hVisual.Maximum);
			hVisual.Value = hVisual.Maximum - hVisual.LargeChange + 1;
			Assert.AreEqual(hVisual.Value, hPriority.Value);

			// At 1x the whole picture fits: the bars hide and go back in range
			Click("menuItemToolsZoom1x_Click");
			Assert.IsFalse(hVisual.Visible);
			Assert.IsFalse(vVisual.Visible);
			Assert.AreEqual(hVisual.Minimum, hVisual.Value);
			Assert.AreEqual(hVisual.Minimum, hPriority.Value);
		}

		[Test]
		public void HelpAboutShowsTheTitleAndVersion() {
			ArrayList closed = CloseDialogs(delegate { 
				Click("menuItemHelpAbout_Click"); });
			Assert.AreEqual(1, closed.Count);
			Assert.IsInstanceOf(typeof(AGI.About), closed[0]);
			string text = "";
			foreach ( Control control in ((Form)closed[0]).Controls ) 
				text += control.Text;
			StringAssert.Contains("Visual AGI Picture Editor", text);
			StringAssert.Contains("Version 1.0.0.0", text);
		}

		[Test]
		public void OpenShowsEachCommandAndTheColoursInForce() {
			string file = Open(PictureTests.AllKinds);
			StatusBarPanel cmd = (StatusBarPanel)Field("statusBarPanelCmd");
			Assert.AreEqual(9, TrackBar.Maximum);
			Assert.AreEqual("DisablePriority", cmd.Text);
			StringAssert.EndsWith(Path.GetFileName(file), editor.Text);

			TrackBar.Value = 3;
			Assert.AreEqual("AbsoluteLine", cmd.Text);
			Assert.AreEqual("3/9", ((StatusBarPanel)Field("statusBarPanelSP")).Text);
			Assert.AreEqual(2, ((ToolBarButton)Field("toolBarButtonVisualDraw")).Tag);
			Assert.AreEqual(6, ((ToolBarButton)Field("toolBarButtonPriorityDraw")).Tag);
			Assert.AreEqual(1, VisualColorAt(20, 10));
			Assert.AreEqual(15, VisualColorAt(20, 20));
		}

		[Test]
		public void OpenReportsAFileThatIsNotAPicture() {
			Open(PictureTests.AllKinds);
			Picture opened = Picture;
			ArrayList closed = CloseDialogs(delegate { 
				Open(new byte[] { 0x01, 0x02 }); });
			Assert.AreEqual(1, closed.Count);
			Assert.AreSame(opened, Picture);
			// A file it may not write is reported too. A folder is refused with 
			// the access error of a read-only file, even when the tests run as root.
			closed = CloseDialogs(delegate { Call("OpenAGIPicture", folder); });
			Assert.AreEqual(1, closed.Count);
			Assert.AreSame(opened, Picture);
		}

		[Test]
		public void DrawsLinesAndFillsInTheChosenColours() {
			Call("ClickVColorDrop", Field("menuItemColorBlue"), EventArgs.Empty);
			((ToolBarButton)Field("toolBarButtonPointer")).Pushed = false;
			((ToolBarButton)Field("toolBarButtonLine")).Pushed = true;
			Mouse("Down", MouseButtons.Left, 10, 10);
			Mouse("Up", MouseButtons.Left, 10, 10);
			Mouse("Down", MouseButtons.Left, 20, 10);
			Mouse("Up", MouseButtons.Left, 20, 10);
			Mouse("Up", MouseButtons.Right, 20, 10);

			Call("ClickVColorDrop", Field("menuItemColorGreen"), EventArgs.Empty);
			((ToolBarButton)Field("toolBarButtonLine")).Pushed = false;
			((ToolBarButton)Field("toolBarButtonFill")).Pushed = true;
			Mouse("Down", MouseButtons.Left, 50, 50);
			Mouse("Up", MouseButtons.Left, 50, 50);
			Mouse("Up", MouseButtons.Right, 50, 50);

			Assert.AreEqual("10,10 20,10", PictureTests.Points(Command(1)));
			Assert.AreEqual("Fill", Command(3).GetType().Name);
			Assert.AreEqual(1, VisualColorAt(15, 10));
			Assert.AreEqual(2, VisualColorAt(50, 50));
			Assert.IsTrue(Picture.IsModified);
		}

		[Test]
		public void RecolouringAColourCommandRedrawsAndMarksThePicture() {
			Open(new byte[] { 0xF6, 0x00, 0x00, 0x0A, 0x00, 
				0xF0, 0x01, 0xF6, 0x00, 0x02, 0x0A, 0x02, 0xFF });
			TrackBar.Value = 2;
			Call("ClickVColorDrop", Field("menuItemColorRed"), EventArgs.Empty);
			Assert.AreEqual(3, Picture.CommandStack.Count);
			Assert.IsTrue(Picture.IsModified);
			StringAssert.EndsWith("*", editor.Text);
			TrackBar.Value = 3;
			Assert.AreEqual(4, VisualColorAt(5, 2));
		}

		[Test]
		public void MovingAPointKeepsTheCornerAndRelativeRules() {
			Open(new byte[] { 0xF5, 0x0A, 0x14, 0x1E, 0x1E, 0xFF });
			Drag(new Point(30, 20), new Point(40, 25));
			Assert.AreEqual("10,25 40,25 40,30", PictureTests.Points(Command(0)));

			Picture.IsModified = false;
			Open(new byte[] { 0xF7, 0x0A, 0x0A, 0x11, 0xFF });
			Drag(new Point(11, 11), new Point(30, 2));
			Assert.AreEqual("10,10 17,3", PictureTests.Points(Command(0)));
			Assert.AreEqual(new byte[] { 0xF7, 0x0A, 0x0A, 0x7F, 0xFF }, 
				Picture.Encode());
		}

		[Test]
		public void AddPointAndDeletePoints() {
			// With no point or command, as at start, the Ins and Del shortcuts do nothing
			Click("menuItemEditAddPoint_Click");
			Click("menuItemEditDeletePoint_Click");
			Open(new byte[] { 0xF6, 0x0A, 0x0A, 0x1E, 0x0A, 0xFF });
			Paint();
			Mouse("Down", MouseButtons.Left, 30, 10);
			Mouse("Up", MouseButtons.Left, 30, 10);
			Click("menuItemEditAddPoint_Click");
			Assert.AreEqual("10,10 30,10 30,10", PictureTests.Points(Command(0)));
			Drag(new Point(30, 10), new Point(30, 40));
			Assert.AreEqual("10,10 30,40 30,10", PictureTests.Points(Command(0)));

			Click("menuItemEditDeletePoint_Click");
			Assert.AreEqual("10,10 30,10", PictureTests.Points(Command(0)));
			ArrayList selected = (ArrayList)Field("selectedControlPoints");
			selected.AddRange(new int[] { 0, 1 });
			Click("menuItemEditDeletePoint_Click");
			Assert.AreEqual(0, Picture.CommandStack.Count);
		}

		[Test]
		public void CutAndPasteMovesACommand() {
			Open(PictureTests.AllKinds);
			TrackBar.Value = 1;
			Click("menuItemEditCut_Click");
			TrackBar.Value = 3;
			Click("menuItemEditPaste_Click");
			Assert.AreEqual("PriorityColor", Command(0).GetType().Name);
			Assert.AreEqual("VisualColor", Command(2).GetType().Name);
			Assert.AreEqual(9, Picture.CommandStack.Count);
			// The line drawn before the colour is now drawn with none
			Assert.AreEqual(15, VisualColorAt(20, 10));

			// A command cut and then deleted is no longer pasted
			Click("menuItemEditCut_Click");
			Click("menuItemEditDelete_Click");
			Click("menuItemEditPaste_Click");
			Assert.AreEqual(8, Picture.CommandStack.Count);
			Assert.IsFalse(Picture.CommandStack.Contains(null));
		}

		[Test]
		public void DeleteRemovesTheCurrentCommand() {
			// With no current command, the shortcut leaves the picture unmodified
			Click("menuItemEditDelete_Click");
			Assert.IsFalse(Picture.IsModified);
			Open(PictureTests.AllKinds);
			TrackBar.Value = 3;
			Click("menuItemEditDelete_Click");
			Assert.AreEqual(8, Picture.CommandStack.Count);
			Assert.AreEqual("XCorner", Command(2).GetType().Name);
			Assert.AreEqual(2, TrackBar.Value);
		}

		[Test]
		public void OptimizeShortensTheCurrentCommand() {
			Open(new byte[] { 0xF6, 0x0A, 0x0A, 0x1E, 0x0A, 0x1E, 0x14, 0xFF });
			Click("menuItemEditOptimize_Click");
			Assert.AreEqual(new byte[] { 0xF5, 0x0A, 0x0A, 0x1E, 0x14, 0xFF }, 
				Picture.Encode());
			Assert.AreEqual("XCorner", 
				((StatusBarPanel)Field("statusBarPanelCmd")).Text);
		}

		[Test]
		public void OptimizeAllShortensEveryCommand() {
			Open(new byte[] { 0xF6, 0x0A, 0x0A, 0x1E, 0x0A, 
				0xF6, 0x0A, 0x0A, 0x0A, 0x1E, 0xF0, 0x01, 0xFF });
			ArrayList closed = CloseDialogs(delegate { 
				Click("menuItemToolsOptimize_Click"); });
			Assert.AreEqual(1, closed.Count);
			Assert.AreEqual(new byte[] { 0xF5, 0x0A, 0x0A, 0x1E, 
				0xF4, 0x0A, 0x0A, 0x1E, 0xF0, 0x01, 0xFF }, Picture.Encode());
			Assert.AreEqual(3, TrackBar.Value);
		}

		[Test]
		public void CancellingTheSaveAfterYesKeepsTheChanges() {
			Picture changed = Picture;
			changed.IsModified = true;
			System.ComponentModel.CancelEventArgs closing 
				= new System.ComponentModel.CancelEventArgs();
			// Each asks to save, and the save dialog is cancelled
			ArrayList closed = CloseDialogs(delegate { 
				Call("PicEdit_Closing", null, closing); }, "Yes");
			Assert.AreEqual(2, closed.Count);
			Assert.IsTrue(closing.Cancel);
			CloseDialogs(delegate { Click("menuItemFileNew_Click"); }, "Yes");
			Assert.AreSame(changed, Picture);
			CloseDialogs(delegate { Open(PictureTests.AllKinds); }, "Yes");
			Assert.AreSame(changed, Picture);
			Assert.IsTrue(Picture.IsModified);
		}

		[Test]
		public void SaveWritesOverTheOpenFile() {
			string file = Open(PictureTests.AllKinds);
			TrackBar.Value = 3;
			Click("menuItemEditDelete_Click");
			Click("menuItemFileSave_Click");
			Assert.IsFalse(Picture.IsModified);
			// The editor keeps the file open; what it saved is there already
			byte[] saved = new byte[64];
			using ( FileStream stream = new FileStream(file, FileMode.Open, 
				FileAccess.Read, FileShare.ReadWrite) ) {
				Array.Resize(ref saved, stream.Read(saved, 0, saved.Length));
			}
			Assert.AreEqual(Picture.Encode(), saved);
			Assert.AreEqual(8, new Picture(saved).CommandStack.Count);

			// Save as into a folder that is not there is reported, and leaves the 
			// picture unsaved with no file, so Save asks for a name again
			Click("menuItemEditDelete_Click");
			((SaveFileDialog)Field("saveFileDialog")).FileName 
				= Path.Combine(folder, "gone/box.pic");
			ArrayList closed = CloseDialogs(delegate { 
				Click("menuItemFileSaveAs_Click"); }, "Save");
			Assert.AreEqual(2, closed.Count);
			closed = CloseDialogs(delegate { 
				Click("menuItemFileSave_Click"); }, "Save");
			Assert.AreEqual(2, closed.Count);
			Assert.IsTrue(Picture.IsModified);
		}
	}
}
