/*
 * Runs a Windows Forms editor for a picture held as an ordered command stack. A track bar picks
 * the current position, and the command just below it is shown with editable control points.
 * UpdateScreens rebuilds both screens by clearing them, drawing the commands before that position,
 * then drawing the current command through UpdateCurrentCommand, which later point edits call
 * again on their own. Mouse events on either drawing tab pass through ProcessMouseDown,
 * ProcessMouseMove and ProcessMouseUp. These share the inDraw, inMove and inSelect flags with the
 * hit rectangles that DrawHitPoints rebuilds at each paint. Opening, saving and closing share one
 * open stream and one modified flag, and ask before unsaved changes are dropped.
 */
using System;
using AGI;
using AGI.Resource;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Diagnostics;

namespace VisualAGI {
	/// <summary>
	/// Picture Resource Editor main entry point and control
	/// </summary>
	 
	public partial class PicEdit : Form {
		private System.Windows.Forms.MenuItem menuItemFile;
		private System.Windows.Forms.MenuItem menuItemFileQuit;
		private System.Windows.Forms.StatusBar statusBar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TrackBar trackBarCommand;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.StatusBarPanel statusBarPanelSP;
		private System.Windows.Forms.StatusBarPanel statusBarPanelCmd;
		private System.Windows.Forms.StatusBarPanel statusBarPanelInfo;
		private System.Windows.Forms.TabControl tabControlDraw;
		private System.Windows.Forms.MenuItem menuItemFileOpen;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private AGI.TabPageDblBuf tabPageVisualDraw;
		private AGI.TabPageDblBuf tabPagePriorityDraw;
		private System.Windows.Forms.TabControl tabControlZoom;
		private AGI.TabPageDblBuf tabPageVisualZoom;
		private AGI.TabPageDblBuf tabPagePriorityZoom;
		private AGI.TabPageDblBuf tabPageBGZoom;
		private System.Windows.Forms.ToolBar toolBar;
		private System.Windows.Forms.ToolBarButton toolBarButtonOpen;
		private System.Windows.Forms.ToolBarButton toolBarButtonSave;
		private System.Windows.Forms.ToolBarButton toolBarButtonSep1;
		private System.Windows.Forms.ToolBarButton toolBarButtonLine;
		private System.Windows.Forms.ToolBarButton toolBarButtonFill;
		private System.Windows.Forms.ImageList imageListToolBar;
		private System.Windows.Forms.MenuItem menuItemColorOff;
		private System.Windows.Forms.MenuItem menuItemColorBlack;
		private System.Windows.Forms.MenuItem menuItemColorBlue;
		private System.Windows.Forms.MenuItem menuItemColorGreen;
		private System.Windows.Forms.MenuItem menuItemColorCyan;
		private System.Windows.Forms.MenuItem menuItemColorRed;
		private System.Windows.Forms.MenuItem menuItemColorMagenta;
		private System.Windows.Forms.MenuItem menuItemColorBrown;
		private System.Windows.Forms.MenuItem menuItemColorLightGrey;
		private System.Windows.Forms.MenuItem menuItemColorDarkGrey;
		private System.Windows.Forms.MenuItem menuItemColorLightBlue;
		private System.Windows.Forms.MenuItem menuItemColorLightGreen;
		private System.Windows.Forms.MenuItem menuItemColorLightCyan;
		private System.Windows.Forms.MenuItem menuItemColorLightRed;
		private System.Windows.Forms.MenuItem menuItemColorLightMagenta;
		private System.Windows.Forms.MenuItem menuItemColorYellow;
		private System.Windows.Forms.MenuItem menuItemColorWhite;
		private System.Windows.Forms.ContextMenu contextMenuVColorDrop;
		private System.Windows.Forms.ContextMenu contextMenuPColorDrop;
		private System.Windows.Forms.MenuItem menuItemPriOff;
		private System.Windows.Forms.StatusBarPanel statusBarPanelMouse;
		private System.Windows.Forms.MenuItem menuItemFileNew;
		private System.Windows.Forms.MenuItem menuItemFileSep2;
		private System.Windows.Forms.MenuItem menuItemFileSave;
		private System.Windows.Forms.MenuItem menuItemFileSep1;
		private System.Windows.Forms.MenuItem menuItemFileSaveAs;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.ToolBarButton toolBarButtonNew;
		private System.Windows.Forms.MenuItem menuItemToolsOptimize;
		/// <summary>
		/// The picture being edited. Clear and OpenAGIPicture replace it, and every screen, save
		/// and stack operation goes through its Screen and CommandStack.
		/// </summary>
		private AGI.Resource.Picture agiPicture;
		/// <summary>
		/// Stream of the resource file behind the picture. It stays open after opening or Save As
		/// so that a plain Save can overwrite it. While it is null, SaveFile asks for a file name.
		/// </summary>
		private FileStream currentOpenFile;
		/// <summary>
		/// Command at stack index trackBarCommand.Value-1, or null when the track bar is at 0. Its
		/// PointList holds the points shown, hit-tested and dragged.
		/// </summary>
		private Picture.Command currentCommand;
		/// <summary>
		/// Command marked by Cut and moved by Paste. Nothing is removed until Paste runs.
		/// </summary>
		private Picture.Command commandToMove;
		/// <summary>
		/// Client-space rectangles for the points of currentCommand, rebuilt by DrawHitPoints on
		/// each paint. Entry i belongs to PointList index i, and TestHitPoint returns that index.
		/// </summary>
		private System.Collections.ArrayList currentControlPoints;
		/// <summary>
		/// Indices into currentCommand.PointList that a drag moves and that the Edit items act on.
		/// They lose meaning once currentCommand changes, so every stack move clears them.
		/// </summary>
		private System.Collections.ArrayList selectedControlPoints;
		/// <summary>
		/// True while a new Line or Fill is taking points: a left press adds one and a right
		/// release ends the command.
		/// </summary>
		private bool inDraw;
		/// <summary>
		/// True from a left press on a point, or from adding one, until the left button is
		/// released. While it is set, mouse moves reposition the selected points.
		/// </summary>
		private bool inMove;
		/// <summary>
		/// True while a rubber-band rectangle is dragged with the Select tool. DrawHitPoints then
		/// recomputes the selection on every paint.
		/// </summary>
		private bool inSelect;
		private System.Windows.Forms.ToolBarButton toolBarButtonVisualDraw;
		private System.Windows.Forms.ToolBarButton toolBarButtonPriorityDraw;
		private System.Windows.Forms.MenuItem menuItemBarrierUncond;
		private System.Windows.Forms.MenuItem menuItemBarrierCond;
		private System.Windows.Forms.MenuItem menuItemBarrierAlarm;
		private System.Windows.Forms.MenuItem menuItemBarrierWater;
		private System.Windows.Forms.MenuItem menuItemPri4;
		private System.Windows.Forms.MenuItem menuItemPri5;
		private System.Windows.Forms.MenuItem menuItemPri7;
		private System.Windows.Forms.MenuItem menuItemPri8;
		private System.Windows.Forms.MenuItem menuItemPri9;
		private System.Windows.Forms.MenuItem menuItemPri10;
		private System.Windows.Forms.MenuItem menuItemPri11;
		private System.Windows.Forms.MenuItem menuItemPri12;
		private System.Windows.Forms.MenuItem menuItemPri13;
		private System.Windows.Forms.MenuItem menuItemPri14;
		private System.Windows.Forms.MenuItem menuItemPri15;
		private System.Windows.Forms.MenuItem menuItemPri6;
		private System.Windows.Forms.MenuItem menuItemTools;
		private System.Windows.Forms.MenuItem menuItemToolsSnap;
		private System.Windows.Forms.MenuItem menuItemToolsSep1;
		private System.Windows.Forms.MenuItem menuItemToolsBackground;
		/// <summary>
		/// Client-space corners of the rubber band: [0] is the press point and [1] follows the
		/// mouse.
		/// </summary>
		private Point[] selectMousePoints = new Point[2];
		private System.Windows.Forms.ToolBarButton toolBarButtonPointer;
		/// <summary>
		/// Image list index shown for drop menu item 0 (Off). Items 1 to 16 use the swatches added
		/// after it in the constructor, so menu item k maps to image imageListColorPos + k.
		/// </summary>
		private int imageListColorPos;
		private System.Windows.Forms.MenuItem menuItemEdit;
		private System.Windows.Forms.MenuItem menuItemEditAddPoint;
		private System.Windows.Forms.MenuItem menuItemEditDeletePoint;
		private System.Windows.Forms.MenuItem menuItemEditCommandSep;
		private System.Windows.Forms.MenuItem menuItemEditOptimize;
		private System.Windows.Forms.MenuItem menuItemEditDelete;
		private System.Windows.Forms.MenuItem menuItemEditSep;
		private System.Windows.Forms.MenuItem menuItemEditCut;
		private System.Windows.Forms.MenuItem menuItemEditPaste;
		private System.Windows.Forms.MenuItem menuItemEditCommand;
		private System.Windows.Forms.ToolBarButton toolBarButtonSep2;
		private System.Windows.Forms.HScrollBar hScrollBarVisual;
		private System.Windows.Forms.VScrollBar vScrollBarVisual;
		private System.Windows.Forms.HScrollBar hScrollBarPriority;
		private System.Windows.Forms.VScrollBar vScrollBarPriority;
		private System.Windows.Forms.MenuItem menuItemToolsZoom;
		private System.Windows.Forms.MenuItem menuItemToolsZoom1x;
		private System.Windows.Forms.MenuItem menuItemToolsZoom2x;
		private System.Windows.Forms.MenuItem menuItemToolsZoom3x;
		private System.Windows.Forms.MenuItem menuItemToolsZoom4x;
		private System.Windows.Forms.MenuItem menuItemToolsSep2;
		private System.Windows.Forms.ContextMenu contextMenuEdit;
		/// <summary>
		/// AGI point from the last mouse move, after snapping. The three zoom tabs center their
		/// view on it.
		/// </summary>
		private Point lastMousePoint;
		private Image imageBackground;
		private Rectangle drawingRect;
		private Rectangle visibleRect;
		/// <summary>
		/// Screen pixels per AGI pixel vertically. Horizontally an AGI pixel is drawn twice as
		/// wide.
		/// </summary>
		private int zoomFactor;
		private System.Windows.Forms.MenuItem menuItemHelp;
		private System.Windows.Forms.MenuItem menuItemHelpAbout;
		/// <summary>
		/// Hatched fill painted behind the picture so that scroll margins and space past the
		/// picture edges stand out.
		/// </summary>
		private System.Drawing.Drawing2D.HatchBrush hatchBrushBackground;

		/// <summary>
		/// Class constructor
		/// </summary>
		public PicEdit() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Stays null until a background image is opened. Paint code and the Background zoom
			// tab test for null before drawing it.
			imageBackground = null;

			// Runs after InitializeComponent because it sizes the scroll bars the designer
			// created.
			SetZoomFactor(2);

			// One brush is kept for the form's life and shared by all five paint handlers.
			hatchBrushBackground 
				= new System.Drawing.Drawing2D.HatchBrush(
						System.Drawing.Drawing2D.HatchStyle.Percent50, 
						SystemColors.Control, SystemColors.ControlDark);

			// Prepare color bitmaps
			contextMenuEdit = new ContextMenu();
			// The context menu gets copies of the Edit menu's items, so a right-click on a point
			// offers the same commands.
			contextMenuEdit.MergeMenu(menuItemEdit);

			// Recorded before the swatches are added, so it indexes the last designer image. That
			// image stands for Off, and the 16 swatches follow it.
			imageListColorPos = imageListToolBar.Images.Count - 1;

			// Adds a 16x16 swatch for each of the 16 picture colors, indices 0 to 15, at image
			// positions imageListColorPos+1 to imageListColorPos+16.
			for ( int i = 0 ; i < 16 ; i++ ) {
				Bitmap bmap = new Bitmap(16, 16);
				Graphics.FromImage(bmap).Clear(
					AGI.Drawing.Color.ConvertToSystemColor(
						new AGI.Drawing.Color(i)));
				imageListToolBar.Images.Add(bmap);
			}

			// Tag holds the checked drop menu index as an int. ChangeColor casts it, so it must be
			// 0 here rather than the designer's empty string.
			toolBarButtonVisualDraw.Tag = 0;
			toolBarButtonPriorityDraw.Tag = 0;

			// Color items are owner-drawn so each shows its swatch, and a click adds or replaces a
			// color command.
			foreach ( MenuItem menuColor in contextMenuVColorDrop.MenuItems ) {
				menuColor.OwnerDraw = true;
				menuColor.Click += new EventHandler(ClickVColorDrop);
				menuColor.DrawItem += new DrawItemEventHandler(DrawVColorDrop);
				menuColor.MeasureItem 
					+= new MeasureItemEventHandler(MeasureVColorDrop);
			}

			// The priority menu has the same 17-item layout, with Off at index 0, so it uses the
			// same swatch mapping.
			foreach ( MenuItem menuColor in contextMenuPColorDrop.MenuItems ) {
				menuColor.OwnerDraw = true;
				menuColor.Click += new EventHandler(ClickPColorDrop);
				menuColor.DrawItem += new DrawItemEventHandler(DrawPColorDrop);
				menuColor.MeasureItem 
					+= new MeasureItemEventHandler(MeasurePColorDrop);
			}

			// agiPicture is still null here, so the unsaved-changes prompt is skipped and an empty
			// picture is set up.
			this.Clear();
		}

		/// <summary>
		/// Clears the editor of its current picture resource.
		/// </summary>
		private void Clear() {
			// If picture has changed, ask before clearing
			if ( agiPicture != null && agiPicture.IsModified ) {
				DialogResult result = MessageBox.Show(
					this, "You have modified this picture. Save changes?", 
					"Save request", 
					MessageBoxButtons.YesNoCancel, 
					MessageBoxIcon.Warning);
					// Cancel leaves the current picture and file untouched. Yes saves before the
					// editor is reset, and a save that is cancelled or fails leaves them too.
					if ( result == DialogResult.Cancel ) return;
					else if ( result == DialogResult.Yes ) SaveFile(false);
					if ( result == DialogResult.Yes && agiPicture.IsModified ) return;
			}

			// Reached only when nothing is modified, or after a successful save, or after the user
			// answered No.
			agiPicture = new Picture();
			// Closes the stream of the dropped picture so the next Save of a new picture asks for
			// a name.
			if ( currentOpenFile != null ) currentOpenFile.Close();
			currentOpenFile = null;
			currentCommand = null;
			commandToMove = null;
			inDraw = inMove = inSelect = false;
			currentControlPoints = new System.Collections.ArrayList();
			selectedControlPoints = new System.Collections.ArrayList();
			// Position 0 means no current command. If the old Value was higher, SetRange lowers it
			// and ValueChanged redraws at once.
			trackBarCommand.SetRange(0, 0);
			trackBarCommand.Value = 0;
			// Called explicitly because the track bar may already have been at 0, in which case no
			// ValueChanged event runs.
			UpdateScreens(false);
			tabControlDraw.SelectedTab.Invalidate();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Only managed components are released here. The designer container owns the tool tip
			// and the image list.
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources 
				= new System.Resources.ResourceManager(typeof(PicEdit));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemFile = new System.Windows.Forms.MenuItem();
			this.menuItemFileNew = new System.Windows.Forms.MenuItem();
			this.menuItemFileOpen = new System.Windows.Forms.MenuItem();
			this.menuItemFileSep1 = new System.Windows.Forms.MenuItem();
			this.menuItemFileSave = new System.Windows.Forms.MenuItem();
			this.menuItemFileSaveAs = new System.Windows.Forms.MenuItem();
			this.menuItemFileSep2 = new System.Windows.Forms.MenuItem();
			this.menuItemFileQuit = new System.Windows.Forms.MenuItem();
			this.menuItemEdit = new System.Windows.Forms.MenuItem();
			this.menuItemEditAddPoint = new System.Windows.Forms.MenuItem();
			this.menuItemEditDeletePoint = new System.Windows.Forms.MenuItem();
			this.menuItemEditSep = new System.Windows.Forms.MenuItem();
			this.menuItemEditCommand = new System.Windows.Forms.MenuItem();
			this.menuItemEditCut = new System.Windows.Forms.MenuItem();
			this.menuItemEditPaste = new System.Windows.Forms.MenuItem();
			this.menuItemEditDelete = new System.Windows.Forms.MenuItem();
			this.menuItemEditCommandSep = new System.Windows.Forms.MenuItem();
			this.menuItemEditOptimize = new System.Windows.Forms.MenuItem();
			this.menuItemTools = new System.Windows.Forms.MenuItem();
			this.menuItemToolsOptimize = new System.Windows.Forms.MenuItem();
			this.menuItemToolsSep1 = new System.Windows.Forms.MenuItem();
			this.menuItemToolsSnap = new System.Windows.Forms.MenuItem();
			this.menuItemToolsBackground = new System.Windows.Forms.MenuItem();
			this.menuItemToolsSep2 = new System.Windows.Forms.MenuItem();
			this.menuItemToolsZoom = new System.Windows.Forms.MenuItem();
			this.menuItemToolsZoom1x = new System.Windows.Forms.MenuItem();
			this.menuItemToolsZoom2x = new System.Windows.Forms.MenuItem();
			this.menuItemToolsZoom3x = new System.Windows.Forms.MenuItem();
			this.menuItemToolsZoom4x = new System.Windows.Forms.MenuItem();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.statusBarPanelInfo = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanelSP = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanelCmd = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanelMouse = new System.Windows.Forms.StatusBarPanel();
			this.trackBarCommand = new System.Windows.Forms.TrackBar();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tabControlDraw = new System.Windows.Forms.TabControl();
			this.tabPageVisualDraw = new AGI.TabPageDblBuf();
			this.vScrollBarVisual = new System.Windows.Forms.VScrollBar();
			this.hScrollBarVisual = new System.Windows.Forms.HScrollBar();
			this.tabPagePriorityDraw = new AGI.TabPageDblBuf();
			this.vScrollBarPriority = new System.Windows.Forms.VScrollBar();
			this.hScrollBarPriority = new System.Windows.Forms.HScrollBar();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.tabControlZoom = new System.Windows.Forms.TabControl();
			this.tabPageVisualZoom = new AGI.TabPageDblBuf();
			this.tabPagePriorityZoom = new AGI.TabPageDblBuf();
			this.tabPageBGZoom = new AGI.TabPageDblBuf();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.toolBarButtonNew = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonOpen = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSave = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonPointer = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonLine = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonFill = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep2 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonVisualDraw = new System.Windows.Forms.ToolBarButton();
			this.contextMenuVColorDrop = new System.Windows.Forms.ContextMenu();
			this.menuItemColorOff = new System.Windows.Forms.MenuItem();
			this.menuItemColorBlack = new System.Windows.Forms.MenuItem();
			this.menuItemColorBlue = new System.Windows.Forms.MenuItem();
			this.menuItemColorGreen = new System.Windows.Forms.MenuItem();
			this.menuItemColorCyan = new System.Windows.Forms.MenuItem();
			this.menuItemColorRed = new System.Windows.Forms.MenuItem();
			this.menuItemColorMagenta = new System.Windows.Forms.MenuItem();
			this.menuItemColorBrown = new System.Windows.Forms.MenuItem();
			this.menuItemColorLightGrey = new System.Windows.Forms.MenuItem();
			this.menuItemColorDarkGrey = new System.Windows.Forms.MenuItem();
			this.menuItemColorLightBlue = new System.Windows.Forms.MenuItem();
			this.menuItemColorLightGreen = new System.Windows.Forms.MenuItem();
			this.menuItemColorLightCyan = new System.Windows.Forms.MenuItem();
			this.menuItemColorLightRed = new System.Windows.Forms.MenuItem();
			this.menuItemColorLightMagenta = new System.Windows.Forms.MenuItem();
			this.menuItemColorYellow = new System.Windows.Forms.MenuItem();
			this.menuItemColorWhite = new System.Windows.Forms.MenuItem();
			this.toolBarButtonPriorityDraw = new System.Windows.Forms.ToolBarButton();
			this.contextMenuPColorDrop = new System.Windows.Forms.ContextMenu();
			this.menuItemPriOff = new System.Windows.Forms.MenuItem();
			this.menuItemBarrierUncond = new System.Windows.Forms.MenuItem();
			this.menuItemBarrierCond = new System.Windows.Forms.MenuItem();
			this.menuItemBarrierAlarm = new System.Windows.Forms.MenuItem();
			this.menuItemBarrierWater = new System.Windows.Forms.MenuItem();
			this.menuItemPri4 = new System.Windows.Forms.MenuItem();
			this.menuItemPri5 = new System.Windows.Forms.MenuItem();
			this.menuItemPri6 = new System.Windows.Forms.MenuItem();
			this.menuItemPri7 = new System.Windows.Forms.MenuItem();
			this.menuItemPri8 = new System.Windows.Forms.MenuItem();
			this.menuItemPri9 = new System.Windows.Forms.MenuItem();
			this.menuItemPri10 = new System.Windows.Forms.MenuItem();
			this.menuItemPri11 = new System.Windows.Forms.MenuItem();
			this.menuItemPri12 = new System.Windows.Forms.MenuItem();
			this.menuItemPri13 = new System.Windows.Forms.MenuItem();
			this.menuItemPri14 = new System.Windows.Forms.MenuItem();
			this.menuItemPri15 = new System.Windows.Forms.MenuItem();
			this.imageListToolBar = new System.Windows.Forms.ImageList(this.components);
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.menuItemHelp = new System.Windows.Forms.MenuItem();
			this.menuItemHelpAbout = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelInfo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelSP)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelCmd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelMouse)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarCommand)).BeginInit();
			this.tabControlDraw.SuspendLayout();
			this.tabPageVisualDraw.SuspendLayout();
			this.tabPagePriorityDraw.SuspendLayout();
			this.tabControlZoom.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItemFile,
																					 this.menuItemEdit,
																					 this.menuItemTools,
																					 this.menuItemHelp});
			// 
			// menuItemFile
			// 
			this.menuItemFile.Index = 0;
			this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemFileNew,
																						 this.menuItemFileOpen,
																						 this.menuItemFileSep1,
																						 this.menuItemFileSave,
																						 this.menuItemFileSaveAs,
																						 this.menuItemFileSep2,
																						 this.menuItemFileQuit});
			this.menuItemFile.Text = "File";
			// 
			// menuItemFileNew
			// 
			this.menuItemFileNew.Index = 0;
			this.menuItemFileNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.menuItemFileNew.Text = "&New";
			this.menuItemFileNew.Click += new System.EventHandler(this.menuItemFileNew_Click);
			// 
			// menuItemFileOpen
			// 
			this.menuItemFileOpen.Index = 1;
			this.menuItemFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuItemFileOpen.Text = "Open...";
			this.menuItemFileOpen.Click += new System.EventHandler(this.menuItemFileOpen_Click);
			// 
			// menuItemFileSep1
			// 
			this.menuItemFileSep1.Index = 2;
			this.menuItemFileSep1.Text = "-";
			// 
			// menuItemFileSave
			// 
			this.menuItemFileSave.Index = 3;
			this.menuItemFileSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuItemFileSave.Text = "Save";
			this.menuItemFileSave.Click += new System.EventHandler(this.menuItemFileSave_Click);
			// 
			// menuItemFileSaveAs
			// 
			this.menuItemFileSaveAs.Index = 4;
			this.menuItemFileSaveAs.Text = "Save as...";
			this.menuItemFileSaveAs.Click += new System.EventHandler(this.menuItemFileSaveAs_Click);
			// 
			// menuItemFileSep2
			// 
			this.menuItemFileSep2.Index = 5;
			this.menuItemFileSep2.Text = "-";
			// 
			// menuItemFileQuit
			// 
			this.menuItemFileQuit.Index = 6;
			this.menuItemFileQuit.Text = "Quit";
			this.menuItemFileQuit.Click += new System.EventHandler(this.menuItemFileQuit_Click);
			// 
			// menuItemEdit
			// 
			this.menuItemEdit.Index = 1;
			this.menuItemEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItemEditAddPoint,
																						  this.menuItemEditDeletePoint,
																						  this.menuItemEditSep,
																						  this.menuItemEditCommand});
			this.menuItemEdit.Text = "Edit";
			this.menuItemEdit.Popup += new System.EventHandler(this.menuItemEdit_Popup);
			// 
			// menuItemEditAddPoint
			// 
			this.menuItemEditAddPoint.Index = 0;
			this.menuItemEditAddPoint.Shortcut = System.Windows.Forms.Shortcut.Ins;
			this.menuItemEditAddPoint.Text = "Add point";
			this.menuItemEditAddPoint.Click += new System.EventHandler(this.menuItemEditAddPoint_Click);
			// 
			// menuItemEditDeletePoint
			// 
			this.menuItemEditDeletePoint.Index = 1;
			this.menuItemEditDeletePoint.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.menuItemEditDeletePoint.Text = "Delete point(s)";
			this.menuItemEditDeletePoint.Click += new System.EventHandler(this.menuItemEditDeletePoint_Click);
			// 
			// menuItemEditSep
			// 
			this.menuItemEditSep.Index = 2;
			this.menuItemEditSep.Text = "-";
			// 
			// menuItemEditCommand
			// 
			this.menuItemEditCommand.Index = 3;
			this.menuItemEditCommand.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemEditCut,
																					  this.menuItemEditPaste,
																					  this.menuItemEditDelete,
																					  this.menuItemEditCommandSep,
																					  this.menuItemEditOptimize});
			this.menuItemEditCommand.Text = "Command";
			// 
			// menuItemEditCut
			// 
			this.menuItemEditCut.Index = 0;
			this.menuItemEditCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.menuItemEditCut.Text = "Cut";
			this.menuItemEditCut.Click += new System.EventHandler(this.menuItemEditCut_Click);
			// 
			// menuItemEditPaste
			// 
			this.menuItemEditPaste.Index = 1;
			this.menuItemEditPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.menuItemEditPaste.Text = "Paste";
			this.menuItemEditPaste.Click += new System.EventHandler(this.menuItemEditPaste_Click);
			// 
			// menuItemEditDelete
			// 
			this.menuItemEditDelete.Index = 2;
			this.menuItemEditDelete.Shortcut = System.Windows.Forms.Shortcut.CtrlDel;
			this.menuItemEditDelete.Text = "Delete";
			this.menuItemEditDelete.Click += new System.EventHandler(this.menuItemEditDelete_Click);
			// 
			// menuItemEditCommandSep
			// 
			this.menuItemEditCommandSep.Index = 3;
			this.menuItemEditCommandSep.Text = "-";
			// 
			// menuItemEditOptimize
			// 
			this.menuItemEditOptimize.Index = 4;
			this.menuItemEditOptimize.Text = "Optimize";
			this.menuItemEditOptimize.Click += new System.EventHandler(this.menuItemEditOptimize_Click);
			// 
			// menuItemTools
			// 
			this.menuItemTools.Index = 2;
			this.menuItemTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItemToolsOptimize,
																						  this.menuItemToolsSep1,
																						  this.menuItemToolsSnap,
																						  this.menuItemToolsBackground,
																						  this.menuItemToolsSep2,
																						  this.menuItemToolsZoom});
			this.menuItemTools.Text = "Tools";
			// 
			// menuItemToolsOptimize
			// 
			this.menuItemToolsOptimize.Index = 0;
			this.menuItemToolsOptimize.Text = "Optimize all";
			this.menuItemToolsOptimize.Click += new System.EventHandler(this.menuItemToolsOptimize_Click);
			// 
			// menuItemToolsSep1
			// 
			this.menuItemToolsSep1.Index = 1;
			this.menuItemToolsSep1.Text = "-";
			// 
			// menuItemToolsSnap
			// 
			this.menuItemToolsSnap.Checked = true;
			this.menuItemToolsSnap.Index = 2;
			this.menuItemToolsSnap.Text = "Snap to points";
			this.menuItemToolsSnap.Click += new System.EventHandler(this.menuItemToolsSnap_Click);
			// 
			// menuItemToolsBackground
			// 
			this.menuItemToolsBackground.Enabled = false;
			this.menuItemToolsBackground.Index = 3;
			this.menuItemToolsBackground.Text = "Show background";
			this.menuItemToolsBackground.Click += new System.EventHandler(this.menuItemToolsBackground_Click);
			// 
			// menuItemToolsSep2
			// 
			this.menuItemToolsSep2.Index = 4;
			this.menuItemToolsSep2.Text = "-";
			// 
			// menuItemToolsZoom
			// 
			this.menuItemToolsZoom.Index = 5;
			this.menuItemToolsZoom.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItemToolsZoom1x,
																					   this.menuItemToolsZoom2x,
																					   this.menuItemToolsZoom3x,
																					   this.menuItemToolsZoom4x});
			this.menuItemToolsZoom.Text = "Set zoom level";
			// 
			// menuItemToolsZoom1x
			// 
			this.menuItemToolsZoom1x.Index = 0;
			this.menuItemToolsZoom1x.Text = "1x";
			this.menuItemToolsZoom1x.Click += new System.EventHandler(this.menuItemToolsZoom1x_Click);
			// 
			// menuItemToolsZoom2x
			// 
			this.menuItemToolsZoom2x.Index = 1;
			this.menuItemToolsZoom2x.Text = "2x";
			this.menuItemToolsZoom2x.Click += new System.EventHandler(this.menuItemToolsZoom2x_Click);
			// 
			// menuItemToolsZoom3x
			// 
			this.menuItemToolsZoom3x.Index = 2;
			this.menuItemToolsZoom3x.Text = "3x";
			this.menuItemToolsZoom3x.Click += new System.EventHandler(this.menuItemToolsZoom3x_Click);
			// 
			// menuItemToolsZoom4x
			// 
			this.menuItemToolsZoom4x.Index = 3;
			this.menuItemToolsZoom4x.Text = "4x";
			this.menuItemToolsZoom4x.Click += new System.EventHandler(this.menuItemToolsZoom4x_Click);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 467);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.statusBarPanelInfo,
																						 this.statusBarPanelSP,
																						 this.statusBarPanelCmd,
																						 this.statusBarPanelMouse});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(896, 22);
			this.statusBar.TabIndex = 1;
			this.statusBar.Text = "Ready";
			// 
			// statusBarPanelInfo
			// 
			this.statusBarPanelInfo.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanelInfo.MinWidth = 40;
			this.statusBarPanelInfo.Text = "Ready";
			this.statusBarPanelInfo.Width = 220;
			// 
			// statusBarPanelSP
			// 
			this.statusBarPanelSP.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanelSP.MinWidth = 50;
			this.statusBarPanelSP.Text = "0/0";
			this.statusBarPanelSP.ToolTipText = "Current stack position";
			this.statusBarPanelSP.Width = 220;
			// 
			// statusBarPanelCmd
			// 
			this.statusBarPanelCmd.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanelCmd.MinWidth = 100;
			this.statusBarPanelCmd.Text = "None";
			this.statusBarPanelCmd.ToolTipText = "Current command";
			this.statusBarPanelCmd.Width = 220;
			// 
			// statusBarPanelMouse
			// 
			this.statusBarPanelMouse.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanelMouse.MinWidth = 50;
			this.statusBarPanelMouse.Text = "0x0";
			this.statusBarPanelMouse.Width = 220;
			// 
			// trackBarCommand
			// 
			this.trackBarCommand.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.trackBarCommand.Cursor = System.Windows.Forms.Cursors.Hand;
			this.trackBarCommand.Location = new System.Drawing.Point(0, 424);
			this.trackBarCommand.Maximum = 0;
			this.trackBarCommand.Name = "trackBarCommand";
			this.trackBarCommand.Size = new System.Drawing.Size(672, 45);
			this.trackBarCommand.TabIndex = 5;
			this.trackBarCommand.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
			this.toolTip.SetToolTip(this.trackBarCommand, "Navigates through the stack");
			this.trackBarCommand.ValueChanged += new System.EventHandler(this.trackBarCommand_ValueChanged);
			// 
			// tabControlDraw
			// 
			this.tabControlDraw.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabControlDraw.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControlDraw.Controls.Add(this.tabPageVisualDraw);
			this.tabControlDraw.Controls.Add(this.tabPagePriorityDraw);
			this.tabControlDraw.Cursor = System.Windows.Forms.Cursors.Hand;
			this.tabControlDraw.HotTrack = true;
			this.tabControlDraw.Location = new System.Drawing.Point(0, 48);
			this.tabControlDraw.Name = "tabControlDraw";
			this.tabControlDraw.SelectedIndex = 0;
			this.tabControlDraw.ShowToolTips = true;
			this.tabControlDraw.Size = new System.Drawing.Size(670, 376);
			this.tabControlDraw.TabIndex = 12;
			this.tabControlDraw.SelectedIndexChanged += new System.EventHandler(this.tabControlDraw_SelectedIndexChanged);
			// 
			// tabPageVisualDraw
			// 
			this.tabPageVisualDraw.BackColor = System.Drawing.SystemColors.Control;
			this.tabPageVisualDraw.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tabPageVisualDraw.Controls.Add(this.vScrollBarVisual);
			this.tabPageVisualDraw.Controls.Add(this.hScrollBarVisual);
			this.tabPageVisualDraw.Cursor = System.Windows.Forms.Cursors.Cross;
			this.tabPageVisualDraw.Location = new System.Drawing.Point(4, 4);
			this.tabPageVisualDraw.Name = "tabPageVisualDraw";
			this.tabPageVisualDraw.Size = new System.Drawing.Size(662, 350);
			this.tabPageVisualDraw.TabIndex = 0;
			this.tabPageVisualDraw.Text = "Visual";
			this.tabPageVisualDraw.ToolTipText = "Select this tab to view the Visual screen";
			this.tabPageVisualDraw.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tabPageVisualDraw_MouseUp);
			this.tabPageVisualDraw.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPageVisualDraw_Paint);
			this.tabPageVisualDraw.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tabPageVisualDraw_MouseMove);
			this.tabPageVisualDraw.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tabPageVisualDraw_MouseDown);
			// 
			// vScrollBarVisual
			// 
			this.vScrollBarVisual.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.vScrollBarVisual.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.vScrollBarVisual.Location = new System.Drawing.Point(642, 0);
			this.vScrollBarVisual.Minimum = -4;
			this.vScrollBarVisual.Name = "vScrollBarVisual";
			this.vScrollBarVisual.Size = new System.Drawing.Size(17, 330);
			this.vScrollBarVisual.TabIndex = 1;
			this.vScrollBarVisual.ValueChanged += new System.EventHandler(this.vScrollBarVisual_ValueChanged);
			// 
			// hScrollBarVisual
			// 
			this.hScrollBarVisual.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.hScrollBarVisual.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.hScrollBarVisual.Location = new System.Drawing.Point(0, 330);
			this.hScrollBarVisual.Minimum = -2;
			this.hScrollBarVisual.Name = "hScrollBarVisual";
			this.hScrollBarVisual.Size = new System.Drawing.Size(642, 17);
			this.hScrollBarVisual.TabIndex = 0;
			this.hScrollBarVisual.ValueChanged += new System.EventHandler(this.hScrollBarVisual_ValueChanged);
			// 
			// tabPagePriorityDraw
			// 
			this.tabPagePriorityDraw.BackColor = System.Drawing.SystemColors.Control;
			this.tabPagePriorityDraw.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tabPagePriorityDraw.Controls.Add(this.vScrollBarPriority);
			this.tabPagePriorityDraw.Controls.Add(this.hScrollBarPriority);
			this.tabPagePriorityDraw.Cursor = System.Windows.Forms.Cursors.Cross;
			this.tabPagePriorityDraw.Location = new System.Drawing.Point(4, 4);
			this.tabPagePriorityDraw.Name = "tabPagePriorityDraw";
			this.tabPagePriorityDraw.Size = new System.Drawing.Size(662, 350);
			this.tabPagePriorityDraw.TabIndex = 1;
			this.tabPagePriorityDraw.Text = "Priority";
			this.tabPagePriorityDraw.ToolTipText = "Select this tab to view Priority screen";
			this.tabPagePriorityDraw.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tabPagePriorityDraw_MouseUp);
			this.tabPagePriorityDraw.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPagePriorityDraw_Paint);
			this.tabPagePriorityDraw.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tabPagePriorityDraw_MouseMove);
			this.tabPagePriorityDraw.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tabPagePriorityDraw_MouseDown);
			// 
			// vScrollBarPriority
			// 
			this.vScrollBarPriority.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.vScrollBarPriority.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.vScrollBarPriority.Location = new System.Drawing.Point(642, 0);
			this.vScrollBarPriority.Minimum = -4;
			this.vScrollBarPriority.Name = "vScrollBarPriority";
			this.vScrollBarPriority.Size = new System.Drawing.Size(17, 330);
			this.vScrollBarPriority.TabIndex = 1;
			this.vScrollBarPriority.ValueChanged += new System.EventHandler(this.vScrollBarPriority_ValueChanged);
			// 
			// hScrollBarPriority
			// 
			this.hScrollBarPriority.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.hScrollBarPriority.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.hScrollBarPriority.Location = new System.Drawing.Point(0, 330);
			this.hScrollBarPriority.Minimum = -2;
			this.hScrollBarPriority.Name = "hScrollBarPriority";
			this.hScrollBarPriority.Size = new System.Drawing.Size(642, 17);
			this.hScrollBarPriority.TabIndex = 0;
			this.hScrollBarPriority.ValueChanged += new System.EventHandler(this.hScrollBarPriority_ValueChanged);
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = @"AGI Picture Resource|*.*|Background Image|*.bmp;*.jpg;*.jpeg;*.gif;*.exif;*.png;*.tiff";
			this.openFileDialog.Title = "Open file";
			// 
			// tabControlZoom
			// 
			this.tabControlZoom.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabControlZoom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.tabControlZoom.Controls.Add(this.tabPageVisualZoom);
			this.tabControlZoom.Controls.Add(this.tabPagePriorityZoom);
			this.tabControlZoom.Controls.Add(this.tabPageBGZoom);
			this.tabControlZoom.Cursor = System.Windows.Forms.Cursors.Hand;
			this.tabControlZoom.HotTrack = true;
			this.tabControlZoom.Location = new System.Drawing.Point(672, 48);
			this.tabControlZoom.Name = "tabControlZoom";
			this.tabControlZoom.SelectedIndex = 0;
			this.tabControlZoom.ShowToolTips = true;
			this.tabControlZoom.Size = new System.Drawing.Size(220, 238);
			this.tabControlZoom.TabIndex = 15;
			// 
			// tabPageVisualZoom
			// 
			this.tabPageVisualZoom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tabPageVisualZoom.Cursor = System.Windows.Forms.Cursors.No;
			this.tabPageVisualZoom.Location = new System.Drawing.Point(4, 4);
			this.tabPageVisualZoom.Name = "tabPageVisualZoom";
			this.tabPageVisualZoom.Size = new System.Drawing.Size(212, 212);
			this.tabPageVisualZoom.TabIndex = 0;
			this.tabPageVisualZoom.Text = "Visual";
			this.tabPageVisualZoom.ToolTipText = "Zoomed view of Visual screen";
			this.tabPageVisualZoom.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPageVisualZoom_Paint);
			// 
			// tabPagePriorityZoom
			// 
			this.tabPagePriorityZoom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tabPagePriorityZoom.Cursor = System.Windows.Forms.Cursors.No;
			this.tabPagePriorityZoom.Location = new System.Drawing.Point(4, 4);
			this.tabPagePriorityZoom.Name = "tabPagePriorityZoom";
			this.tabPagePriorityZoom.Size = new System.Drawing.Size(212, 212);
			this.tabPagePriorityZoom.TabIndex = 1;
			this.tabPagePriorityZoom.Text = "Priority";
			this.tabPagePriorityZoom.ToolTipText = "Zoomed view of Priority screen";
			this.tabPagePriorityZoom.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPagePriorityZoom_Paint);
			// 
			// tabPageBGZoom
			// 
			this.tabPageBGZoom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tabPageBGZoom.Cursor = System.Windows.Forms.Cursors.No;
			this.tabPageBGZoom.Location = new System.Drawing.Point(4, 4);
			this.tabPageBGZoom.Name = "tabPageBGZoom";
			this.tabPageBGZoom.Size = new System.Drawing.Size(212, 212);
			this.tabPageBGZoom.TabIndex = 2;
			this.tabPageBGZoom.Text = "Background";
			this.tabPageBGZoom.ToolTipText = "Zoomed view of Background";
			this.tabPageBGZoom.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPageBGZoom_Paint);
			// 
			// toolBar
			// 
			this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					   this.toolBarButtonNew,
																					   this.toolBarButtonOpen,
																					   this.toolBarButtonSave,
																					   this.toolBarButtonSep1,
																					   this.toolBarButtonPointer,
																					   this.toolBarButtonLine,
																					   this.toolBarButtonFill,
																					   this.toolBarButtonSep2,
																					   this.toolBarButtonVisualDraw,
																					   this.toolBarButtonPriorityDraw});
			this.toolBar.ButtonSize = new System.Drawing.Size(80, 36);
			this.toolBar.DropDownArrows = true;
			this.toolBar.ImageList = this.imageListToolBar;
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.ShowToolTips = true;
			this.toolBar.Size = new System.Drawing.Size(896, 42);
			this.toolBar.TabIndex = 16;
			this.toolBar.Wrappable = false;
			this.toolBar.ButtonDropDown += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonDropDown);
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// toolBarButtonNew
			// 
			this.toolBarButtonNew.ImageIndex = 0;
			this.toolBarButtonNew.Text = "New";
			this.toolBarButtonNew.ToolTipText = "Creates a new AGI Picture resource";
			// 
			// toolBarButtonOpen
			// 
			this.toolBarButtonOpen.ImageIndex = 1;
			this.toolBarButtonOpen.Text = "Open";
			this.toolBarButtonOpen.ToolTipText = "Open an AGI Picture resource";
			// 
			// toolBarButtonSave
			// 
			this.toolBarButtonSave.ImageIndex = 2;
			this.toolBarButtonSave.Text = "Save";
			this.toolBarButtonSave.ToolTipText = "Save this AGI Picture resource";
			// 
			// toolBarButtonSep1
			// 
			this.toolBarButtonSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButtonPointer
			// 
			this.toolBarButtonPointer.ImageIndex = 3;
			this.toolBarButtonPointer.Pushed = true;
			this.toolBarButtonPointer.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonPointer.Text = "Select";
			this.toolBarButtonPointer.ToolTipText = "Enable selection and manipulation of points";
			// 
			// toolBarButtonLine
			// 
			this.toolBarButtonLine.ImageIndex = 4;
			this.toolBarButtonLine.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonLine.Text = "Line";
			this.toolBarButtonLine.ToolTipText = "Select Line tool";
			// 
			// toolBarButtonFill
			// 
			this.toolBarButtonFill.ImageIndex = 5;
			this.toolBarButtonFill.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonFill.Text = "Fill";
			this.toolBarButtonFill.ToolTipText = "Select Fill tool";
			// 
			// toolBarButtonSep2
			// 
			this.toolBarButtonSep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButtonVisualDraw
			// 
			this.toolBarButtonVisualDraw.DropDownMenu = this.contextMenuVColorDrop;
			this.toolBarButtonVisualDraw.ImageIndex = 6;
			this.toolBarButtonVisualDraw.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.toolBarButtonVisualDraw.Tag = "";
			this.toolBarButtonVisualDraw.Text = "Visual Draw";
			this.toolBarButtonVisualDraw.ToolTipText = "Select Visual Color";
			// 
			// contextMenuVColorDrop
			// 
			this.contextMenuVColorDrop.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								   this.menuItemColorOff,
																								   this.menuItemColorBlack,
																								   this.menuItemColorBlue,
																								   this.menuItemColorGreen,
																								   this.menuItemColorCyan,
																								   this.menuItemColorRed,
																								   this.menuItemColorMagenta,
																								   this.menuItemColorBrown,
																								   this.menuItemColorLightGrey,
																								   this.menuItemColorDarkGrey,
																								   this.menuItemColorLightBlue,
																								   this.menuItemColorLightGreen,
																								   this.menuItemColorLightCyan,
																								   this.menuItemColorLightRed,
																								   this.menuItemColorLightMagenta,
																								   this.menuItemColorYellow,
																								   this.menuItemColorWhite});
			// 
			// menuItemColorOff
			// 
			this.menuItemColorOff.Checked = true;
			this.menuItemColorOff.Index = 0;
			this.menuItemColorOff.Text = "Off";
			// 
			// menuItemColorBlack
			// 
			this.menuItemColorBlack.Index = 1;
			this.menuItemColorBlack.Text = "Black";
			// 
			// menuItemColorBlue
			// 
			this.menuItemColorBlue.Index = 2;
			this.menuItemColorBlue.Text = "Blue";
			// 
			// menuItemColorGreen
			// 
			this.menuItemColorGreen.Index = 3;
			this.menuItemColorGreen.Text = "Green";
			// 
			// menuItemColorCyan
			// 
			this.menuItemColorCyan.Index = 4;
			this.menuItemColorCyan.Text = "Cyan";
			// 
			// menuItemColorRed
			// 
			this.menuItemColorRed.Index = 5;
			this.menuItemColorRed.Text = "Red";
			// 
			// menuItemColorMagenta
			// 
			this.menuItemColorMagenta.Index = 6;
			this.menuItemColorMagenta.Text = "Magenta";
			// 
			// menuItemColorBrown
			// 
			this.menuItemColorBrown.Index = 7;
			this.menuItemColorBrown.Text = "Brown";
			// 
			// menuItemColorLightGrey
			// 
			this.menuItemColorLightGrey.Index = 8;
			this.menuItemColorLightGrey.Text = "LightGrey";
			// 
			// menuItemColorDarkGrey
			// 
			this.menuItemColorDarkGrey.Index = 9;
			this.menuItemColorDarkGrey.Text = "DarkGrey";
			// 
			// menuItemColorLightBlue
			// 
			this.menuItemColorLightBlue.Index = 10;
			this.menuItemColorLightBlue.Text = "LightBlue";
			// 
			// menuItemColorLightGreen
			// 
			this.menuItemColorLightGreen.Index = 11;
			this.menuItemColorLightGreen.Text = "LightGreen";
			// 
			// menuItemColorLightCyan
			// 
			this.menuItemColorLightCyan.Index = 12;
			this.menuItemColorLightCyan.Text = "LightCyan";
			// 
			// menuItemColorLightRed
			// 
			this.menuItemColorLightRed.Index = 13;
			this.menuItemColorLightRed.Text = "LightRed";
			// 
			// menuItemColorLightMagenta
			// 
			this.menuItemColorLightMagenta.Index = 14;
			this.menuItemColorLightMagenta.Text = "LightMagenta";
			// 
			// menuItemColorYellow
			// 
			this.menuItemColorYellow.Index = 15;
			this.menuItemColorYellow.Text = "Yellow";
			// 
			// menuItemColorWhite
			// 
			this.menuItemColorWhite.Index = 16;
			this.menuItemColorWhite.Text = "White";
			// 
			// toolBarButtonPriorityDraw
			// 
			this.toolBarButtonPriorityDraw.DropDownMenu = this.contextMenuPColorDrop;
			this.toolBarButtonPriorityDraw.ImageIndex = 6;
			this.toolBarButtonPriorityDraw.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.toolBarButtonPriorityDraw.Tag = "";
			this.toolBarButtonPriorityDraw.Text = "Priority Draw";
			this.toolBarButtonPriorityDraw.ToolTipText = "Select Priority";
			// 
			// contextMenuPColorDrop
			// 
			this.contextMenuPColorDrop.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								   this.menuItemPriOff,
																								   this.menuItemBarrierUncond,
																								   this.menuItemBarrierCond,
																								   this.menuItemBarrierAlarm,
																								   this.menuItemBarrierWater,
																								   this.menuItemPri4,
																								   this.menuItemPri5,
																								   this.menuItemPri6,
																								   this.menuItemPri7,
																								   this.menuItemPri8,
																								   this.menuItemPri9,
																								   this.menuItemPri10,
																								   this.menuItemPri11,
																								   this.menuItemPri12,
																								   this.menuItemPri13,
																								   this.menuItemPri14,
																								   this.menuItemPri15});
			// 
			// menuItemPriOff
			// 
			this.menuItemPriOff.Checked = true;
			this.menuItemPriOff.Index = 0;
			this.menuItemPriOff.Text = "Off";
			// 
			// menuItemBarrierUncond
			// 
			this.menuItemBarrierUncond.Index = 1;
			this.menuItemBarrierUncond.Text = "Barrier: Unconditional";
			// 
			// menuItemBarrierCond
			// 
			this.menuItemBarrierCond.Index = 2;
			this.menuItemBarrierCond.Text = "Barrier: Conditional";
			// 
			// menuItemBarrierAlarm
			// 
			this.menuItemBarrierAlarm.Index = 3;
			this.menuItemBarrierAlarm.Text = "Barrier: Alarm";
			// 
			// menuItemBarrierWater
			// 
			this.menuItemBarrierWater.Index = 4;
			this.menuItemBarrierWater.Text = "Barrier: Water";
			// 
			// menuItemPri4
			// 
			this.menuItemPri4.Index = 5;
			this.menuItemPri4.Text = "Priority: 4";
			// 
			// menuItemPri5
			// 
			this.menuItemPri5.Index = 6;
			this.menuItemPri5.Text = "Priority: 5";
			// 
			// menuItemPri6
			// 
			this.menuItemPri6.Index = 7;
			this.menuItemPri6.Text = "Priority: 6";
			// 
			// menuItemPri7
			// 
			this.menuItemPri7.Index = 8;
			this.menuItemPri7.Text = "Priority: 7";
			// 
			// menuItemPri8
			// 
			this.menuItemPri8.Index = 9;
			this.menuItemPri8.Text = "Priority: 8";
			// 
			// menuItemPri9
			// 
			this.menuItemPri9.Index = 10;
			this.menuItemPri9.Text = "Priority: 9";
			// 
			// menuItemPri10
			// 
			this.menuItemPri10.Index = 11;
			this.menuItemPri10.Text = "Priority: 10";
			// 
			// menuItemPri11
			// 
			this.menuItemPri11.Index = 12;
			this.menuItemPri11.Text = "Priority: 11";
			// 
			// menuItemPri12
			// 
			this.menuItemPri12.Index = 13;
			this.menuItemPri12.Text = "Priority: 12";
			// 
			// menuItemPri13
			// 
			this.menuItemPri13.Index = 14;
			this.menuItemPri13.Text = "Priority: 13";
			// 
			// menuItemPri14
			// 
			this.menuItemPri14.Index = 15;
			this.menuItemPri14.Text = "Priority: 14";
			// 
			// menuItemPri15
			// 
			this.menuItemPri15.Index = 16;
			this.menuItemPri15.Text = "Priority: 15";
			// 
			// imageListToolBar
			// 
			this.imageListToolBar.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListToolBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListToolBar.ImageStream")));
			this.imageListToolBar.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.Filter = @"AGI Picture Resource|*.*|BMP Image (*.bmp)|*.bmp|GIF Image (*.gif)|*.gif|PNG Image (*.png)|*.png|TIFF Image (*.tiff)|*.tiff";
			this.saveFileDialog.Title = "Save file";
			// 
			// menuItemHelp
			// 
			this.menuItemHelp.Index = 3;
			this.menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemHelpAbout});
			this.menuItemHelp.Text = "Help";
			// 
			// menuItemHelpAbout
			// 
			this.menuItemHelpAbout.Index = 0;
			this.menuItemHelpAbout.Text = "About";
			this.menuItemHelpAbout.Click += new System.EventHandler(this.menuItemHelpAbout_Click);
			// 
			// PicEdit
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(896, 489);
			this.Controls.Add(this.toolBar);
			this.Controls.Add(this.tabControlZoom);
			this.Controls.Add(this.tabControlDraw);
			this.Controls.Add(this.trackBarCommand);
			this.Controls.Add(this.statusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.MinimumSize = new System.Drawing.Size(580, 380);
			this.Name = "PicEdit";
			this.Text = "Visual AGI Picture Editor";
			this.Resize += new System.EventHandler(this.PicEdit_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PicEdit_Closing);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelInfo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelSP)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelCmd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelMouse)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarCommand)).EndInit();
			this.tabControlDraw.ResumeLayout(false);
			this.tabPageVisualDraw.ResumeLayout(false);
			this.tabPagePriorityDraw.ResumeLayout(false);
			this.tabControlZoom.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			// The form runs on the STA thread required by the dialogs and menus it shows.
			Application.Run(new PicEdit());
		}

		/// <summary>
		/// Update the form's title bar.
		/// </summary>
		private void UpdateTitleBar() {
			this.Text = "Visual AGI Picture Editor";
			// A new picture with no file shows only the plain title, even when it is modified.
			if ( currentOpenFile != null ) {
				this.Text += " - " + currentOpenFile.Name;
				if ( agiPicture.IsModified ) this.Text += "*";
			}
		}

		/// <summary>
		/// Update the current stack position and draw the current command, if any.
		/// </summary>
		private void UpdateCurrentCommand() {
			// With no current command there is nothing to redraw over the stack already drawn.
			if ( currentCommand == null ) return;
			// UpdateScreens draws the commands below the current one and then calls this. Point
			// edits call it again, each time after RevertDraw, so the current command is redrawn
			// over that same base and the stack is not redrawn.
			agiPicture.Screen.RevertDraw();
			agiPicture.Screen.BeginDraw(true);

			currentCommand.Draw(agiPicture.Screen);
			agiPicture.Screen.EndDraw();
		}

		/// <summary>
		/// Update the screens to reflect the commands in the command 
		/// stack and the current stack position.
		/// </summary>
		/// <param name="includeCurrent">Include the current command in 
		/// updated screens?</param>
		private void UpdateScreens(bool includeCurrent) {
			// Each call clears and redraws the screens from the stack, so it runs on every
			// position change rather than on each small point edit.
			UpdateTitleBar();
			// Shows the position as Value/Maximum. For example, "3/7" means three of seven
			// commands are drawn.
			statusBarPanelSP.Text = trackBarCommand.Value.ToString() + "/" 
				+ trackBarCommand.Maximum;
			// Keeps about ten ticks. For example, 57 commands give a tick every 5 positions, and
			// Page Up/Down steps by that same amount.
			if ( trackBarCommand.Maximum < 10 ) trackBarCommand.TickFrequency = 1;
			else trackBarCommand.TickFrequency = trackBarCommand.Maximum / 10;
			trackBarCommand.LargeChange = trackBarCommand.TickFrequency;

			agiPicture.Screen.Clear();

			// Position 0 draws nothing, so both color buttons go back to Off (menu item 0).
			if ( trackBarCommand.Value == 0 ) {
				currentCommand = null;
				statusBarPanelCmd.Text = "None";
				ChangeColor(toolBarButtonVisualDraw, 0);
				ChangeColor(toolBarButtonPriorityDraw, 0);
			} else {
				// Value counts commands drawn, so the current command sits at Value-1. For
				// example, Value 3 selects index 2.
				currentCommand = (Picture.Command)
					agiPicture.CommandStack[trackBarCommand.Value-1];
				statusBarPanelCmd.Text 
					= currentCommand.GetType().Name;

				// Scans down from the current command to the nearest visual color setting. A color
				// index c checks menu item c+1, because item 0 is Off; for example, index 4 checks
				// item 5.
				bool colorIsSet = false;
				for ( int pos = trackBarCommand.Value-1 ; pos >= 0 ; pos-- ) {
					Picture.Command command 
						= (Picture.Command)agiPicture.CommandStack[pos];
					
					if ( command.GetType().Name == "VisualColor" ) {
						ChangeColor(
							toolBarButtonVisualDraw, 
							((Picture.Command.VisualColor)command).Color.ColorIndex+1);
						colorIsSet = true;
						break;
					} else if ( command.GetType().Name == "DisableVisual" ) {
						ChangeColor(toolBarButtonVisualDraw, 0);
						colorIsSet = true;
						break;
					}
				}
				
				// No earlier visual setting means drawing is off. Otherwise the flag is reset for
				// the priority scan below.
				if ( !colorIsSet ) ChangeColor(toolBarButtonVisualDraw, 0);
				else colorIsSet = false;

				// The same downward scan, for the nearest PriorityColor or DisablePriority.
				for ( int pos = trackBarCommand.Value-1 ; pos >= 0 ; pos-- ) {
					Picture.Command command 
						= (Picture.Command)agiPicture.CommandStack[pos];
					
					if ( command.GetType().Name == "PriorityColor" ) {
						ChangeColor(
							toolBarButtonPriorityDraw, 
							((Picture.Command.PriorityColor)command).Color.ColorIndex
							+ 1);
						colorIsSet = true;
						break;
					} else if ( command.GetType().Name == "DisablePriority" ) {
						ChangeColor(toolBarButtonPriorityDraw, 0);
						colorIsSet = true;
						break;
					}
				}
				
				if ( !colorIsSet ) ChangeColor(toolBarButtonPriorityDraw, 0);

				// With includeCurrent, the current command is drawn as part of the stack.
				// Otherwise it is drawn on its own through UpdateCurrentCommand. For example,
				// Value 3 draws indices 0 and 1, then index 2. Every caller in this class passes
				// false.
				if ( includeCurrent ) agiPicture.Screen.DrawCommands(
					agiPicture.CommandStack.GetRange(0, 
					trackBarCommand.Value));
				else {
					agiPicture.Screen.DrawCommands(
						agiPicture.CommandStack.GetRange(0, 
						trackBarCommand.Value-1));
					UpdateCurrentCommand();
				}
			}
			// The zoom tabs show the same bitmaps, so they are repainted too.
			UpdateZoom();
		}

		private void UpdateZoom() {
			// Only the visible zoom tab is invalidated. A tab repaints when it is selected.
			tabControlZoom.SelectedTab.Invalidate();
		}

		/// <summary>
		/// Create a point that represents the AGI coordinates for the 
		/// Mouse given the specified point as its client coordinates
		/// </summary>
		/// <param name="clientPoint">Mouse position expresses as client coordinates</param>
		/// <returns>Mouse point expressed as AGI coordinates</returns>
		private Point CreateAGIMousePoint(Point clientPoint) {
			// Integer division maps a 2*zoom by zoom block of client pixels to one AGI pixel.
			// Adding the scroll values then gives the picture point. For example, at zoom 2 with
			// scroll (-2,-4), client (100,50) becomes (25,25) and then (23,21).
			Point agiPoint = new Point(
				clientPoint.X / (2 * zoomFactor), 
				clientPoint.Y / zoomFactor);
			// The Visual bars serve both tabs because the ValueChanged handlers keep the Priority
			// bars equal to them.
			agiPoint.Offset(hScrollBarVisual.Value, vScrollBarVisual.Value);

			// Clamping keeps clicks in the scroll margins or past the edges on the picture's
			// border, so commands get no out-of-range points.
			if ( agiPoint.X < 0 ) agiPoint.X = 0;
			if ( agiPoint.Y < 0 ) agiPoint.Y = 0;
			if ( agiPoint.X > AGI.Drawing.AGIPicture.ClientRect.Right ) 
				agiPoint.X = AGI.Drawing.AGIPicture.ClientRect.Right;
					if ( agiPoint.Y > AGI.Drawing.AGIPicture.ClientRect.Bottom ) 
						agiPoint.Y = AGI.Drawing.AGIPicture.ClientRect.Bottom;
			return agiPoint;
		}

		/// <summary>
		/// Create a point that represents the client coordinates to be 
		/// plotted given the specified point as its AGI coordinates
		/// </summary>
		/// <param name="agiPoint">Mouse position expresses as AGI coordinates</param>
		/// <returns>Mouse point expressed as client coordinates</returns>
		private Point CreateClientMousePoint(Point agiPoint) {
			// The inverse of CreateAGIMousePoint, giving the top-left client pixel of the block
			// drawn for an AGI point. For example, (23,21) at zoom 2 with scroll (-2,-4) gives
			// (92,42), then (100,50) after the offset.
			Point clientPoint = new Point(
				agiPoint.X * 2 * zoomFactor, 
				agiPoint.Y * zoomFactor);
			clientPoint.Offset(-hScrollBarVisual.Value * 2 * zoomFactor, 
				-vScrollBarVisual.Value * zoomFactor);
			return clientPoint;
		}

		/// <summary>
		/// Processes a MouseUpEvent.
		/// </summary>
		/// <param name="tabPage">Tab page where mouse event occured.</param>
		/// <param name="mouseEvent">Mouse event data.</param>
		private void ProcessMouseUp(TabPage tabPage, MouseEventArgs mouseEvent) {
			// A mouse release first ends any drag, then either takes a point for a command being
			// drawn or opens the point menu, and finally ends a rubber band.
			Point mousePoint = new Point(mouseEvent.X, mouseEvent.Y);
			Point agiMousePoint = CreateAGIMousePoint(mousePoint);
			// Hit tests use the rectangles from the last paint, so they match what the user sees.
			int indexNearPoint = TestHitPoint(mousePoint);

			// Releasing the left button ends a point drag and draws the command at its final
			// shape.
			if ( inMove && mouseEvent.Button == MouseButtons.Left ) {
				inMove = false;
				UpdateCurrentCommand();
				tabPage.Invalidate();
			}

			// With the Snap menu item checked, a release on an existing point of the command
			// reuses that exact point, so points can be joined. A release equal to the last point
			// adds nothing, because the press or the drag usually put it there already.
			if ( inDraw ) {
				switch ( mouseEvent.Button ) {
					case MouseButtons.Left:
						if ( menuItemToolsSnap.Checked && indexNearPoint >= 0 ) {
							agiMousePoint = 
								(Point)currentCommand.PointList[indexNearPoint];
						}

						// Only register the point if it's different than the 
						// previous one
						if ( agiMousePoint != (Point)currentCommand.PointList[
							currentCommand.PointList.Count-1] ) {
							currentCommand.AddPoint(agiMousePoint);
							agiPicture.IsModified = true;
						}
						break;
					// Right mouse button would be to end the line
					case MouseButtons.Right:
						// A right release finishes the command with the points it has. The command
						// stays current in the stack.
						inDraw = false;
						selectedControlPoints.Clear();
						break;
				}
				UpdateCurrentCommand();
				tabPage.Invalidate();
			} else if ( indexNearPoint >= 0 
				&& mouseEvent.Button == MouseButtons.Right) {
				if ( !selectedControlPoints.Contains(indexNearPoint) ) {
					selectedControlPoints.Clear();
					selectedControlPoints.Add(indexNearPoint);
				}
				UpdateMenuEdit();
				contextMenuEdit.Show(tabPage, mousePoint);
			} 
			
			// Ends the rubber band. The selection that DrawHitPoints computed for the final
			// rectangle is kept, and the repaint removes the rectangle.
			if ( inSelect && mouseEvent.Button == MouseButtons.Left ) {
				inSelect = false;
				tabPage.Invalidate();
			}
		}

		/// <summary>
		/// Processes a MouseDownEvent.
		/// </summary>
		/// <param name="mouseEvent">Mouse event data.</param>
		private void ProcessMouseDown(MouseEventArgs mouseEvent) {
			// Only the left button acts here. Right-button work is done on release, in
			// ProcessMouseUp.
			Point mousePoint = new Point(mouseEvent.X, mouseEvent.Y);
			Point agiMousePoint = CreateAGIMousePoint(mousePoint);
			int indexNearPoint = this.TestHitPoint(mousePoint);

			switch ( mouseEvent.Button ) {
				case MouseButtons.Left:
					// Not drawing yet. The press either starts a new Line or Fill command, starts
					// dragging an existing point, or starts a rubber band, in that order of
					// preference.
					if ( !inDraw ) {
						// Check if user wants to begin a Line/Fill
						if ( menuItemToolsSnap.Checked && indexNearPoint >= 0 ) {
							agiMousePoint = 
								(Point)currentCommand.PointList[indexNearPoint];
						}

						// The new command is inserted right after the current position.
						// InsertCommand raises ValueChanged, which clears inDraw and the selection
						// and makes the new command current. That is why the flags and selection
						// are set afterwards. Selecting point 0 lets the press drag the start
						// point before release.
						if ( toolBarButtonLine.Pushed ) {
							selectedControlPoints.Clear();
							currentCommand 
								= new Picture.Command.AbsoluteLine(agiMousePoint);
							this.InsertCommand(currentCommand);
							inDraw = inMove = true;
							selectedControlPoints.Clear();
							selectedControlPoints.Add(0);
							this.UpdateScreens(false);
						}

						// Same sequence as for a line. The toolbar handler keeps Line and Fill
						// from being pushed together.
						if ( toolBarButtonFill.Pushed ) {
							selectedControlPoints.Clear();
							currentCommand 
								= new Picture.Command.Fill(agiMousePoint);
							this.InsertCommand(currentCommand);
							inDraw = inMove = true;
							selectedControlPoints.Clear();
							selectedControlPoints.Add(0);
							this.UpdateScreens(false);
						}

						// Check if we're close to a hitpoint to begin a move
						if ( !inDraw && indexNearPoint >= 0 ) {
							selectedControlPoints.Clear();
							selectedControlPoints.Add(indexNearPoint);
							inMove = true;
						} else if ( toolBarButtonPointer.Pushed ) {
							selectedControlPoints.Clear();
							inSelect = true;
							selectMousePoints[0] = selectMousePoints[1] = mousePoint;
						}
					} else {
						// Check if we're close to a hitpoint in inDraw
						if ( menuItemToolsSnap.Checked && indexNearPoint >= 0 ) {
							agiMousePoint = 
								(Point)currentCommand.PointList[indexNearPoint];
						}

						// Only register the point if it's different than the 
						// previous one
						if ( agiMousePoint != (Point)currentCommand.PointList[
							currentCommand.PointList.Count-1] ) {
							currentCommand.AddPoint(agiMousePoint);
							inMove = true;
							selectedControlPoints.Clear();
							selectedControlPoints.Add(currentCommand.PointList.Count-1);
							agiPicture.IsModified = true;
						}
						
						UpdateCurrentCommand();
					}
					break;
			}
		}

		/// <summary>
		/// Processes a MouseMoveEvent.
		/// </summary>
		/// <param name="tabPage">Tab page where mouse event occured.</param>
		/// <param name="mouseEvent">Mouse event data.</param>
		private void ProcessMouseMove(TabPage tabPage, MouseEventArgs mouseEvent) {
			Point mousePoint = new Point(mouseEvent.X, mouseEvent.Y);
			Point agiMousePoint = CreateAGIMousePoint(mousePoint);
			int indexNearPoint = this.TestHitPoint(mousePoint);

			// Snapping also applies while hovering, so the status bar, the zoom center and a
			// dragged point all land on the snapped point.
			if ( menuItemToolsSnap.Checked && indexNearPoint >= 0 ) {
				agiMousePoint = 
					(Point)currentCommand.PointList[indexNearPoint];
			}

			// Each selected point is set to the mouse point itself, not shifted by the drag
			// distance. With several points selected, they all end up on one spot.
			if ( mouseEvent.Button == MouseButtons.Left && inMove ) {
				foreach ( int movePoint in selectedControlPoints ) {
					// Avoid illegal proportions in stretches and picture relative draws
					Point currentPoint = 
						(Point)currentCommand.PointList[movePoint];
					// Points are boxed structs in an ArrayList, so changing an unboxed copy alters
					// nothing. Every change is written back with RemoveAt and Insert.
					switch ( currentCommand.GetType().Name ) {
						// In XCorner, a segment starting at an even index is horizontal (its
						// points share Y) and one starting at an odd index is vertical (they share
						// X). For example, moving index 1 of (10,10),(20,10),(20,30) to (25,12)
						// gives (10,12),(25,12),(25,30).
						case "XCorner":
							if ( movePoint > 0 ) {
								Point prevControlPoint = 
									(Point)(currentCommand.PointList[movePoint-1]);
								if ( movePoint % 2 == 0 ) 
									prevControlPoint.X = agiMousePoint.X;
								else 
									prevControlPoint.Y = agiMousePoint.Y;
								currentCommand.PointList.RemoveAt(movePoint-1);
								currentCommand.PointList.Insert(movePoint-1, prevControlPoint);
							}

							if ( movePoint < currentCommand.PointList.Count-1 ) {
								Point nextControlPoint = 
									(Point)(currentCommand.PointList[movePoint+1]);
								if ( movePoint % 2 == 1 ) 
									nextControlPoint.X = agiMousePoint.X;
								else 
									nextControlPoint.Y = agiMousePoint.Y;
								currentCommand.PointList.RemoveAt(movePoint+1);
								currentCommand.PointList.Insert(movePoint+1, nextControlPoint);
							}
							break;
						// YCorner has the opposite parity: a segment starting at an even index is
						// vertical (its points share X) and one starting at an odd index is
						// horizontal (they share Y). The neighbours are adjusted to match.
						case "YCorner":
							if ( movePoint > 0 ) {
								Point prevControlPoint = 
									(Point)(currentCommand.PointList[movePoint-1]);
								if ( movePoint % 2 == 1 ) 
									prevControlPoint.X = agiMousePoint.X;
								else 
									prevControlPoint.Y = agiMousePoint.Y;
								currentCommand.PointList.RemoveAt(movePoint-1);
								currentCommand.PointList.Insert(movePoint-1, prevControlPoint);
							}

							if ( movePoint < currentCommand.PointList.Count-1 ) {
								Point nextControlPoint = 
									(Point)(currentCommand.PointList[movePoint+1]);
								if ( movePoint % 2 == 0 ) 
									nextControlPoint.X = agiMousePoint.X;
								else 
									nextControlPoint.Y = agiMousePoint.Y;
								currentCommand.PointList.RemoveAt(movePoint+1);
								currentCommand.PointList.Insert(movePoint+1, nextControlPoint);
							}
							break;
						case "RelativeLine":
							if ( movePoint > 0 ) {
								Point prevControlPoint = 
									(Point)(currentCommand.PointList[movePoint-1]);

								// Verify that the current relative coordinate is not 
								// more than seven (7) units away from the previous relative coordinate.
								// Begin clipping from the current coordinate, not the 
								// previous one.
								if ( agiMousePoint.X - prevControlPoint.X > 7 ) 
									agiMousePoint.X = prevControlPoint.X + 7;
								if ( agiMousePoint.X - prevControlPoint.X < -7 ) 
									agiMousePoint.X = prevControlPoint.X - 7;
								if ( agiMousePoint.Y - prevControlPoint.Y > 7 ) 
									agiMousePoint.Y = prevControlPoint.Y + 7;
								if ( agiMousePoint.Y - prevControlPoint.Y < -7 ) 
									agiMousePoint.Y = prevControlPoint.Y - 7;
							}

							// The next point's limit is applied after the previous one, so it wins
							// where the two conflict. For example, with next X at 20, a mouse X of
							// 30 becomes 27.
							if ( movePoint < currentCommand.PointList.Count-1 ) {
								Point nextControlPoint 
									= (Point)(currentCommand.PointList[movePoint+1]);
								if ( agiMousePoint.X - nextControlPoint.X > 7 ) 
									agiMousePoint.X = nextControlPoint.X + 7;
								if ( agiMousePoint.X - nextControlPoint.X < -7 ) 
									agiMousePoint.X = nextControlPoint.X - 7;
								if ( agiMousePoint.Y - nextControlPoint.Y > 7 ) 
									agiMousePoint.Y = nextControlPoint.Y + 7;
								if ( agiMousePoint.Y - nextControlPoint.Y < -7 ) 
									agiMousePoint.Y = nextControlPoint.Y - 7;
							}
							break;
					}

					// Remove the moved point and insert the new one
					currentCommand.PointList.RemoveAt(movePoint);
					// The moved point itself is not clamped for XCorner or YCorner, only its
					// neighbours are adjusted. For RelativeLine the point itself is clamped.
					currentCommand.PointList.Insert(movePoint, agiMousePoint);
					agiPicture.IsModified = true;
				}
				// Redraws only the current command over the unchanged stack below it.
				UpdateCurrentCommand();
				tabPage.Invalidate();
			} 
			
			// Update mouse coordinates
			statusBarPanelMouse.Text = string.Format("{0}", agiMousePoint.ToString());

			// Change cursor image based on current test point and operation
			if ( toolBarButtonLine.Pushed || toolBarButtonFill.Pushed ) 
				tabPage.Cursor = Cursors.Cross;
			else if ( inMove || this.TestHitPoint(mousePoint) != -1 )
				tabPage.Cursor = Cursors.SizeAll;
			else
				tabPage.Cursor = Cursors.Arrow;

			// Stored after snapping and clamping, so the zoom tabs center on the point a click
			// would use.
			lastMousePoint = agiMousePoint;

			// Provide a fake last point during Line draw
			if ( inDraw && !inMove && toolBarButtonLine.Pushed) {
				// Shows the segment to the mouse by adding a temporary point, drawing, and taking
				// the point back. The command keeps only its clicked points. This runs only
				// between clicks, since inMove is set while a button is held.
				currentCommand.AddPoint(agiMousePoint);
				this.UpdateCurrentCommand();
				currentCommand.UndoPoint();
				tabPage.Invalidate();
			}

			// Update selection grabber
			if ( this.inSelect ) {
				// Moves the free corner of the rubber band. The repaint lets DrawHitPoints
				// recompute which points it holds.
				this.selectMousePoints[1] = mousePoint;
				tabPage.Invalidate();
			}
			// The zoom views follow the mouse on every move.
			UpdateZoom();
		}

		/// <summary>
		/// Draws a red box around every control point in the current 
		/// command.
		/// </summary>
		/// <param name="graphics">Graphics object to which the events will 
		/// be raised to.</param>
		private void DrawHitPoints(Graphics graphics) {
			// The starting rectangle has zero size, so Contains is false and no points are
			// selected unless a rubber band is active.
			Rectangle selectRect = new Rectangle(-1, -1, 0, 0);
			if ( inSelect ) {
				// While the rubber band is active, the selection is rebuilt from scratch on each
				// paint. Shrinking the rectangle drops points again.
				selectedControlPoints.Clear();
				selectRect = new Rectangle(
					Math.Min(selectMousePoints[0].X, selectMousePoints[1].X),
					Math.Min(selectMousePoints[0].Y, selectMousePoints[1].Y),
					Math.Abs(selectMousePoints[0].X-selectMousePoints[1].X),
					Math.Abs(selectMousePoints[0].Y-selectMousePoints[1].Y));
				graphics.DrawRectangle(Pens.Black, selectRect);
			}

			// Draw control points rectangles and assign coordinates.
			// If any control points fall in the selection rectangle,
			// then selected those points.
			currentControlPoints.Clear();
			if ( currentCommand == null ) {
				selectedControlPoints.Clear();
				return;
			}
			// Markers are 3 AGI-pixel heights square and grow with zoom. At zoom 2 they are 6 by 6
			// pixels.
			Size hitPointSize = new Size(3 * zoomFactor, 3 * zoomFactor);
			for ( int i = 0 ; i < currentCommand.PointList.Count ; i++ ) {
				Point agiPoint = (Point)currentCommand.PointList[i];
				Point clientPoint = this.CreateClientMousePoint(agiPoint);
				// Moves from the block's top-left to its center. A block is 2*zoom wide and zoom
				// tall, so at zoom 2 the offset is (2,1).
				clientPoint.X += zoomFactor;
				clientPoint.Y += zoomFactor / 2;
				if ( selectRect.Contains(clientPoint) ) 
					selectedControlPoints.Add(i);
				clientPoint.Offset(-hitPointSize.Width / 2, -hitPointSize.Height / 2);
				Rectangle hitPointRect = new Rectangle(clientPoint, hitPointSize);
				// Selected points get a box, the others an X.
				if ( selectedControlPoints.Contains(i) ) 
					graphics.DrawRectangle(Pens.Red, hitPointRect);
				else {
					graphics.DrawLine(Pens.Red, hitPointRect.Left, 
						hitPointRect.Top, hitPointRect.Right, hitPointRect.Bottom);
					graphics.DrawLine(Pens.Red, hitPointRect.Left, 
						hitPointRect.Bottom, hitPointRect.Right, hitPointRect.Top);
				}
				// Added in PointList order, so the rectangle's position in the list is the point's
				// index.
				currentControlPoints.Add(hitPointRect);
			}
		}

		/// <summary>
		/// Determines if the specified point is close to a control point in 
		/// the current command
		/// </summary>
		/// <param name="hitPoint">Point to test proximity of</param>
		/// <returns>Index of point close to specified point. -1 if no 
		/// control point is close to specified point</returns>
		private int TestHitPoint(Point hitPoint) {
			// Returns the first rectangle that contains the point. Where points overlap, such as a
			// copy made by Add point, the lower index wins.
			int i = -1;
			foreach ( Rectangle hitTest in currentControlPoints ) {
				i++;
				if ( hitTest.Contains(hitPoint) ) return i;
			}
			return -1;
		}

		/// <summary>
		/// Changes the color for the specified button by changing selected 
		/// drop button menu item and updating the picture of the button using 
		/// the specified color.
		/// </summary>
		/// <param name="button">Button to alter.</param>
		/// <param name="colorIndex">New color.</param>
		private void ChangeColor(ToolBarButton button, int colorIndex) {
			// The menu item indexed by the old Tag is unchecked before Tag changes, so only one
			// item stays checked. For example, colorIndex 3 checks item 3 and shows image
			// imageListColorPos+3, the swatch for color 2.
			button.DropDownMenu.MenuItems[(int)button.Tag].Checked = false;
			button.Tag = colorIndex;
			button.ImageIndex = (int)button.Tag + imageListColorPos;
			button.DropDownMenu.MenuItems[(int)button.Tag].Checked = true;
		}

		//
		// Event handlers
		//

		/// <summary>
		/// Event that's raised to allow drawing of a color menu item from the 
		/// visual drop down menu.
		/// </summary>
		private void DrawVColorDrop(object sender, DrawItemEventArgs e) {
			// The item background is drawn in highlight colors while hovered and menu colors
			// otherwise.
			Brush textColor;
			if ( (e.State & DrawItemState.Selected) == DrawItemState.Selected ) {
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
				textColor = SystemBrushes.HighlightText;
			} else {
				e.Graphics.FillRectangle(SystemBrushes.Menu, e.Bounds);
				textColor = SystemBrushes.WindowText;
			}
			// Item index e.Index uses image imageListColorPos+e.Index, the same mapping as
			// ChangeColor. Item 0 therefore shows the last designer image.
			e.Graphics.DrawImage(imageListToolBar.Images[e.Index+this.imageListColorPos], e.Bounds.Left+2, e.Bounds.Top+2);
			e.Graphics.DrawString(contextMenuVColorDrop.MenuItems[e.Index].Text, e.Font, textColor, e.Bounds.Left+20, e.Bounds.Top+2, StringFormat.GenericDefault);
			// The 17-pixel frame at offset 1 surrounds the 16-pixel swatch at offset 2. The Off
			// item has no frame.
			if ( e.Index > 0 ) e.Graphics.DrawRectangle(Pens.Black, e.Bounds.Left+1, e.Bounds.Top+1, 17, 17);
		}

		/// <summary>
		/// Event issued when size must be calculated for given color menu 
		/// item from the visual drop down menu.
		/// </summary>
		private void MeasureVColorDrop(object sender, MeasureItemEventArgs e) {
			MenuItem menuItem = contextMenuVColorDrop.MenuItems[e.Index];
			SizeF stringSize = e.Graphics.MeasureString(menuItem.Text, 
				SystemInformation.MenuFont);
			// Items are at least 20 pixels tall so the 16-pixel swatch and its frame fit. The
			// extra 20 pixels of width leave room for the swatch column.
			e.ItemHeight = (stringSize.Height < 20) ? 20 : (int)stringSize.Height + 4;
			e.ItemWidth = (int)stringSize.Width+20;
		}

		/// <summary>
		/// Event that's raised to allow drawing of a color menu item from the 
		/// priority drop down menu.
		/// </summary>
		private void DrawPColorDrop(object sender, DrawItemEventArgs e) {
			// Same drawing as the visual menu, using the priority menu's item texts.
			Brush textColor;
			if ( (e.State & DrawItemState.Selected) == DrawItemState.Selected ) {
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
				textColor = SystemBrushes.HighlightText;
			} else {
				e.Graphics.FillRectangle(SystemBrushes.Menu, e.Bounds);
				textColor = SystemBrushes.WindowText;
			}
			e.Graphics.DrawImage(imageListToolBar.Images[e.Index+this.imageListColorPos], e.Bounds.Left+2, e.Bounds.Top+2);
			e.Graphics.DrawString(contextMenuPColorDrop.MenuItems[e.Index].Text, e.Font, textColor, e.Bounds.Left+20, e.Bounds.Top+2, StringFormat.GenericDefault);
			if ( e.Index > 0 ) e.Graphics.DrawRectangle(Pens.Black, e.Bounds.Left+1, e.Bounds.Top+1, 17, 17);
		}

		/// <summary>
		/// Event issued when size must be calculated for given color menu 
		/// item from the priority drop down menu.
		/// </summary>
		private void MeasurePColorDrop(object sender, MeasureItemEventArgs e) {
			// Same sizing as the visual menu.
			MenuItem menuItem = contextMenuPColorDrop.MenuItems[e.Index];
			SizeF stringSize = e.Graphics.MeasureString(menuItem.Text, 
				SystemInformation.MenuFont);
			e.ItemHeight = (stringSize.Height < 20) ? 20 : (int)stringSize.Height + 4;
			e.ItemWidth = (int)stringSize.Width+20;
		}

		/// <summary>
		/// Inserts a command at the current position. If the current position 
		/// is not at the end of commands, all of the following commands are shifted 
		/// up one position.
		/// </summary>
		/// <param name="command">Command to be inserted.</param>
		private void InsertCommand(Picture.Command command) {
			// Inserts at index Value, just after the current command. Maximum is raised before
			// Value++ so the new value is in range. The ValueChanged that follows makes the
			// inserted command current. For example, at Value 3 the command goes to index 3 and
			// Value becomes 4.
			agiPicture.AddCommand(command, this.trackBarCommand.Value);
			trackBarCommand.Maximum = agiPicture.CommandStack.Count;
			trackBarCommand.Value++;
		}

		/// <summary>
		/// Event handler that fires when the track bar's value has been 
		/// altered.
		/// </summary>
		private void trackBarCommand_ValueChanged(object sender, EventArgs e) {
			// Any position change ends a draw and drops the selection, because point indices refer
			// to the old command.
			selectedControlPoints.Clear();
			if ( inDraw ) inDraw = false;
			this.UpdateScreens(false);
			tabControlDraw.SelectedTab.Invalidate();
		}

		private void tabPageVisualDraw_MouseDown(object sender, 
			MouseEventArgs e) {
			// ProcessMouseDown takes no tab page, so the page repaints here.
			ProcessMouseDown(e);
			tabPageVisualDraw.Invalidate();
		}

		private void tabPageVisualDraw_MouseMove(object sender, 
			MouseEventArgs e) {
			// ProcessMouseMove invalidates the page itself, only when something changed.
			ProcessMouseMove(tabPageVisualDraw, e);
		}

		private void tabPageVisualDraw_MouseUp(object sender, MouseEventArgs e) {
			// Repaints after the release so the hit markers match the new state.
			ProcessMouseUp(tabPageVisualDraw, e);
			tabPageVisualDraw.Invalidate();
		}

		/// <summary>
		/// Event handler that fires on tabPageVisualDraw's Paint 
		/// event.
		/// </summary>
		private void tabPageVisualDraw_Paint(object sender, PaintEventArgs e) {
			// Half pixel offset with nearest-neighbour scaling draws each AGI pixel as a sharp
			// block aligned with CreateClientMousePoint.
			e.Graphics.PixelOffsetMode = 
				System.Drawing.Drawing2D.PixelOffsetMode.Half;
			e.Graphics.InterpolationMode 
				= System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			e.Graphics.FillRectangle(hatchBrushBackground, 
				tabPageVisualDraw.ClientRectangle);

			ImageAttributes imAttr = new ImageAttributes();
			// Translating after scaling works in AGI pixels. A scroll value of -2 therefore moves
			// the picture 2 AGI pixels, or 4*zoom screen pixels, to the right.
			e.Graphics.ScaleTransform(zoomFactor * 2, zoomFactor);
			e.Graphics.TranslateTransform(-hScrollBarVisual.Value, 
				-vScrollBarVisual.Value);
			// With a background shown, the visual bitmap's White pixels are drawn transparent, so
			// the image shows through every white area.
			if ( imageBackground != null && menuItemToolsBackground.Checked ) {
				e.Graphics.DrawImageUnscaled(imageBackground, 0, 0);
				imAttr.SetColorKey(AGI.Drawing.Color.ConvertToSystemColor(
					AGI.Drawing.Color.White), 
					AGI.Drawing.Color.ConvertToSystemColor(
					AGI.Drawing.Color.White));
			}
			// This DrawImage overload is used because it is the one that takes the ImageAttributes
			// carrying the color key.
			e.Graphics.DrawImage(agiPicture.Screen.VisualBitmap, 
				new System.Drawing.Rectangle(0, 0, 
				agiPicture.Screen.VisualBitmap.Width, 
				agiPicture.Screen.VisualBitmap.Height), 0, 0, 
				agiPicture.Screen.VisualBitmap.Width, 
				agiPicture.Screen.VisualBitmap.Height, GraphicsUnit.Pixel, 
				imAttr);
			// The transform is reset so that hit markers and the corner square are drawn in client
			// pixels.
			e.Graphics.ResetTransform();
			DrawHitPoints(e.Graphics);
			// Fills the square where the two scroll bars meet, which the picture would otherwise
			// show through.
			if ( vScrollBarVisual.Visible || hScrollBarVisual.Visible ) {
				e.Graphics.FillRectangle(SystemBrushes.Control, 
					tabPageVisualDraw.ClientRectangle.Width 
					- vScrollBarVisual.Width, 
					tabPageVisualDraw.ClientRectangle.Height 
					- hScrollBarVisual.Height, vScrollBarVisual.Width, 
					hScrollBarVisual.Height);
			}
		}

		/// <summary>
		/// Event handler that fires on tabPagePriorityDraw's Paint 
		/// event.
		/// </summary>
		private void tabPagePriorityDraw_Paint(object sender, PaintEventArgs e) {
			// Same as the visual paint. Here AGI Red is the color made transparent over the
			// background.
			e.Graphics.PixelOffsetMode = 
				System.Drawing.Drawing2D.PixelOffsetMode.Half;
			e.Graphics.InterpolationMode 
				= System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			e.Graphics.FillRectangle(hatchBrushBackground, 
				tabPagePriorityDraw.ClientRectangle);

			ImageAttributes imAttr = new ImageAttributes();
			e.Graphics.ScaleTransform(zoomFactor * 2, zoomFactor);
			e.Graphics.TranslateTransform(-hScrollBarPriority.Value, 
				-vScrollBarPriority.Value);
			if ( imageBackground != null && menuItemToolsBackground.Checked ) {
				e.Graphics.DrawImageUnscaled(imageBackground, 0, 0);
				imAttr.SetColorKey(AGI.Drawing.Color.ConvertToSystemColor(
					AGI.Drawing.Color.Red), 
					AGI.Drawing.Color.ConvertToSystemColor(
					AGI.Drawing.Color.Red));
			}
			e.Graphics.DrawImage(agiPicture.Screen.PriorityBitmap, 
				new System.Drawing.Rectangle(0, 0, 
				agiPicture.Screen.PriorityBitmap.Width, 
				agiPicture.Screen.PriorityBitmap.Height), 0, 0, 
				agiPicture.Screen.PriorityBitmap.Width, 
				agiPicture.Screen.PriorityBitmap.Height, GraphicsUnit.Pixel, 
				imAttr);
			e.Graphics.ResetTransform();
			DrawHitPoints(e.Graphics);
			if ( vScrollBarPriority.Visible || hScrollBarPriority.Visible ) {
				e.Graphics.FillRectangle(SystemBrushes.Control, 
					tabPagePriorityDraw.ClientRectangle.Width 
					- vScrollBarPriority.Width, 
					tabPagePriorityDraw.ClientRectangle.Height 
					- hScrollBarPriority.Height, vScrollBarPriority.Width, 
					hScrollBarPriority.Height);
			}
		}

		private void tabPagePriorityDraw_MouseMove(object sender, 
			MouseEventArgs e) {
			// Both drawing tabs share one mouse path. Only the page that repaints differs.
			ProcessMouseMove(tabPagePriorityDraw, e);
		}

		private void tabPagePriorityDraw_MouseDown(object sender, 
			MouseEventArgs e) {
			ProcessMouseDown(e);
			tabPagePriorityDraw.Invalidate();
		}

		private void tabPagePriorityDraw_MouseUp(object sender, MouseEventArgs e) {
			ProcessMouseUp(tabPagePriorityDraw, e);
			tabPagePriorityDraw.Invalidate();
		}

		private void menuItemFileOpen_Click(object sender, System.EventArgs e) {
			this.OpenFile();
		}

		private void toolBar_ButtonClick(object sender, 
			ToolBarButtonClickEventArgs e) {
			// Any toolbar click ends a draw in progress first, leaving the command with its
			// clicked points.
			if ( inDraw ) {
				inDraw = false;
				selectedControlPoints.Clear();
				UpdateCurrentCommand();
				tabControlDraw.SelectedTab.Invalidate();
			}
			// Buttons are told apart by their Text, so renaming a button in the designer needs a
			// matching change here.
			switch ( e.Button.Text ) {
				case "New":
					this.Clear();
					tabControlDraw.SelectedTab.Invalidate();
					break;
				case "Open":
					OpenFile();
					break;
				case "Save":
					SaveFile(false);
					break;
				case "Select":
					// Select stays pushed even when clicked again, so one tool is always active.
					toolBarButtonPointer.Pushed = true;
					toolBarButtonLine.Pushed = false;
					toolBarButtonFill.Pushed = false;
					break;
				case "Line":
					// Toggle buttons have already flipped Pushed before this runs. Releasing Line
					// falls back to Select, and pushing it releases Select and Fill.
					if ( toolBarButtonLine.Pushed == false ) 
						toolBarButtonPointer.Pushed = true;
					else
						toolBarButtonPointer.Pushed = false;
					toolBarButtonFill.Pushed = false;
					break;
				case "Fill":
					if ( toolBarButtonFill.Pushed == false ) 
						toolBarButtonPointer.Pushed = true;
					else
						toolBarButtonPointer.Pushed = false;
					toolBarButtonLine.Pushed = false;
					break;
				case "Visual Draw":
					// A click on the main part of a color button opens its drop menu under it,
					// like the arrow does.
					toolBarButtonVisualDraw.DropDownMenu.GetContextMenu().Show(
						toolBar, new Point(toolBarButtonVisualDraw.Rectangle.Left, 
						toolBarButtonVisualDraw.Rectangle.Bottom));
					break;
				case "Priority Draw":
					toolBarButtonPriorityDraw.DropDownMenu.GetContextMenu().Show(
						toolBar, new Point(toolBarButtonPriorityDraw.Rectangle.Left, 
						toolBarButtonPriorityDraw.Rectangle.Bottom));
					break;
			}
		}

		/// <summary>
		/// Opens an AGI Picture resource after querying the user for 
		/// a file name.
		/// </summary>
		private void OpenFile() {
			DialogResult dialogResult = openFileDialog.ShowDialog(this);
			if ( dialogResult != DialogResult.OK ) return;

			// FilterIndex is 1-based. 1 is a picture resource and 2 is a background image for
			// tracing.
			switch ( openFileDialog.FilterIndex ) {
				case 1:
					// Open AGI Picture resource
					OpenAGIPicture(openFileDialog.FileName);
					break;
				case 2:
					// Open background picture
					try {
						// Load background image and resize it to 
						// AGI Picture width and height
						Image background 
							= Image.FromFile(openFileDialog.FileName);
						// The tracing image is resized to the picture size so it lines up pixel
						// for pixel under the unscaled draw. The copy is kept, and the source
						// released with its file.
						imageBackground = new Bitmap(background, 
							Picture.Size);
						background.Dispose();
					} catch ( Exception exception ) {
						MessageBox.Show(string.Format("Could not read {0} because: {1}", 
							openFileDialog.FileName, exception.Message));
						return;
					}
					// A newly loaded background is shown at once, and the Show background item
					// becomes usable.
					menuItemToolsBackground.Checked = true;
					menuItemToolsBackground.Enabled = true;
					break;
			}

			// Redraws even when OpenAGIPicture left the track bar value unchanged and no
			// ValueChanged ran.
			this.UpdateScreens(false);
			tabControlDraw.SelectedTab.Invalidate();
		}

		/// <summary>
		/// Decodes and opens an AGI Picture resource.
		/// </summary>
		/// <param name="fileName">Name of the AGI Picture resource 
		/// to open.</param>
		private void OpenAGIPicture(string fileName) {
			FileStream newAGIStream;
			byte[] agiData;

			try {
				// Open AGI Picture resource
				// Read entire file for processing
				newAGIStream = new FileStream(fileName, FileMode.Open, 
					FileAccess.ReadWrite, FileShare.Read);
				// The stream is opened for reading and writing and kept after decoding, so a later
				// Save can write over the same file. FileShare.Read lets others read it but not
				// write to it meanwhile.
				agiData = new byte[newAGIStream.Length];
				newAGIStream.Read(agiData, 0, agiData.Length);
			} catch ( Exception exception ) {
				// A read-only or access-denied file throws an access exception, not an IOException.
				MessageBox.Show(string.Format("Could not read {0} because:\n\n{1}", 
					fileName, exception.Message));
				return;
			}

			// Decode picture
			Picture newAGIPicture = null;
			// Trace.Indent is undone on both the success path and the failure path, so the trace
			// indentation stays balanced.
			try {
				Trace.WriteLine(string.Format("Decoding file {0}.", fileName));
				Trace.Indent();
				newAGIPicture = new Picture(agiData);
				Trace.Unindent();
				Trace.WriteLine("Decode successful.");
			} catch ( Exception exception ) {
				Trace.Unindent();
				Trace.WriteLine(string.Format("Decode failed! Error: {0}", 
					exception.ToString()));
				MessageBox.Show(string.Format("Could not decode {0} because:\n\n{1}", 
					fileName, exception.Message));
				// The new stream is closed on every path that does not adopt it.
				newAGIStream.Close();
				return;
			}

			// If picture has changed, ask before clearing
			if ( this.agiPicture != null && agiPicture.IsModified ) {
				DialogResult result = MessageBox.Show(
					this, "You have modified this picture. Save changes?", 
					"Save request", 
					MessageBoxButtons.YesNoCancel, 
					MessageBoxIcon.Warning);
				if ( result == DialogResult.Cancel ) {
					newAGIStream.Close();
					return;
				}
				else if ( result == DialogResult.Yes ) SaveFile(false);
				// A save that is cancelled or fails keeps the current picture, as Cancel does.
				if ( result == DialogResult.Yes && agiPicture.IsModified ) {
					newAGIStream.Close();
					return;
				}
			}

			// If everything went fine, update
			if ( currentOpenFile != null ) currentOpenFile.Close();
			this.agiPicture = newAGIPicture;
			this.currentOpenFile = newAGIStream;
			// A freshly decoded picture starts unmodified.
			agiPicture.IsModified = false;
			trackBarCommand.Maximum = agiPicture.CommandStack.Count;
			// Opening jumps to the end of the stack, so the whole picture is drawn.
			trackBarCommand.Value = trackBarCommand.Maximum;
		}

		/// <summary>
		/// Saves current AGI Picture resource to an open file as specified 
		/// by the saveAs parameter, or queries the user for a file name.
		/// </summary>
		/// <param name="saveAs">Save the file to a new location?</param>
		private void SaveFile(bool saveAs) {
			// Query user
			if ( saveAs || currentOpenFile == null ) {
				// A new picture, or Save As, needs a target. Cancelling leaves IsModified set, and
				// the callers that prompt treat that as not saved.
				DialogResult dialogResult = saveFileDialog.ShowDialog(this);
				if ( dialogResult != DialogResult.OK ) return;
				
				try {
					switch ( saveFileDialog.FilterIndex ) {
						case 1: // Save as AGI Picture resource
							// Choosing a new resource file replaces the stream that later plain Saves
							// write to. The old one is dropped first, so a file that fails to open
							// leaves no closed stream behind.
							if ( currentOpenFile != null ) currentOpenFile.Close();
							currentOpenFile = null;
							currentOpenFile = new FileStream(saveFileDialog.FileName, 
								FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
							SaveAGIPicture();
							break;
						case 2: // Save as BMP Image
							// The image formats export the bitmap of the selected tab at its
							// native size. They leave currentOpenFile and IsModified as they were,
							// so the picture still counts as unsaved.
							if ( tabControlDraw.SelectedTab == tabPageVisualDraw ) {
								agiPicture.Screen.VisualBitmap.Save(
									saveFileDialog.FileName, ImageFormat.Bmp);
							} else {
								agiPicture.Screen.PriorityBitmap.Save(
									saveFileDialog.FileName, ImageFormat.Bmp);
							}
							break;
						case 3: // Save as GIF Image
							if ( tabControlDraw.SelectedTab == tabPageVisualDraw ) {
								agiPicture.Screen.VisualBitmap.Save(
									saveFileDialog.FileName, ImageFormat.Gif);
							} else {
								agiPicture.Screen.PriorityBitmap.Save(
									saveFileDialog.FileName, ImageFormat.Gif);
							}
							break;
						case 4: // Save as PNG Image
							if ( tabControlDraw.SelectedTab == tabPageVisualDraw ) {
								agiPicture.Screen.VisualBitmap.Save(
									saveFileDialog.FileName, ImageFormat.Png);
							} else {
								agiPicture.Screen.PriorityBitmap.Save(
									saveFileDialog.FileName, ImageFormat.Png);
							}
							break;
						case 5: // Save as TIFF Image
							if ( tabControlDraw.SelectedTab == tabPageVisualDraw ) {
								agiPicture.Screen.VisualBitmap.Save(
									saveFileDialog.FileName, ImageFormat.Tiff);
							} else {
								agiPicture.Screen.PriorityBitmap.Save(
									saveFileDialog.FileName, ImageFormat.Tiff);
							}
							break;
					}
				} catch ( Exception exception ) {
					// A file that cannot be written, such as a read-only one, is reported and the
					// picture stays unsaved.
					MessageBox.Show(string.Format("Could not write {0} because:\n\n{1}", 
						saveFileDialog.FileName, exception.Message));
					return;
				}
			} else {
				// Writeover currently open file
				SaveAGIPicture();
			}
		}

		/// <summary>
		/// Encodes and saves current AGI Picture resource to an open file.
		/// </summary>
		private void SaveAGIPicture() {
			try {
				// Encoding comes first, so a failing encoder leaves the file untouched.
				byte[] encodedData = agiPicture.Encode();
				// Truncate once the encoding is done, so a shorter encoding leaves no stale bytes
				// from the previous contents and a failed one leaves the file as it was.
				currentOpenFile.SetLength(0);
				if ( encodedData != null ) currentOpenFile.Write(encodedData, 0, 
					encodedData.Length);
				// The stream stays open for later saves, so its buffer is written out now.
				currentOpenFile.Flush();
			} catch ( Exception exception ) {
				MessageBox.Show(string.Format("Could not write {0} because:\n\n{1}", 
					saveFileDialog.FileName, exception.Message));
				return;
			}
			// The modified flag clears only after the write and flush succeed. Clear,
			// OpenAGIPicture and PicEdit_Closing read this flag to see whether saving worked.
			agiPicture.IsModified = false;
			UpdateTitleBar();
		}

		private void toolBar_ButtonDropDown(object sender, 
			ToolBarButtonClickEventArgs e) {

		}

		/// <summary>
		/// Picking the already checked color does nothing, so repeated picks add no commands.
		/// </summary>
		private void ClickVColorDrop(object sender, System.EventArgs e) {
			MenuItem selectedColor = (MenuItem)sender;
			// The previous item is found from the button image. ImageIndex minus imageListColorPos
			// equals the checked menu index kept in Tag.
			if ( selectedColor.Checked ) return;
			// Uncheck previous color item
			selectedColor.Parent.MenuItems[toolBarButtonVisualDraw.ImageIndex-
				imageListColorPos].Checked = false;
			// Assign new color item
			selectedColor.Checked = true;
			toolBarButtonVisualDraw.Tag = selectedColor.Index;
			toolBarButtonVisualDraw.ImageIndex = 
				selectedColor.Index + this.imageListColorPos;
			if ( inDraw ) inDraw = false;
			// Off replaces a current VisualColor with DisableVisual. The prefix decrement moves
			// Value first, which raises ValueChanged and redraws. RemoveCommand then takes out the
			// command at that index, and InsertCommand below puts the replacement in the same
			// slot. For example, at Value 5 index 4 is replaced and Value returns to 5.
			if ( selectedColor.Index == 0 ) {
				// Disable Visual
				if ( currentCommand != null && 
					currentCommand.GetType().Name == "VisualColor" )
					agiPicture.RemoveCommand(--this.trackBarCommand.Value);
				currentCommand = new Picture.Command.DisableVisual();
			} else {
				// A current DisableVisual is removed the same way. The redraw from the decrement
				// makes currentCommand the command before it, so the next test looks at that
				// command.
				if ( currentCommand != null && 
					currentCommand.GetType().Name == "DisableVisual" )
					agiPicture.RemoveCommand(--this.trackBarCommand.Value);
				// A current VisualColor is recolored in place instead of stacking a second color
				// command. Menu item k sets color k-1, for example item 5 sets color 4.
				if ( currentCommand != null && 
					currentCommand.GetType().Name == "VisualColor" ) {
					((Picture.Command.VisualColor)currentCommand).Color 
						= new AGI.Drawing.Color(selectedColor.Index-1);
					agiPicture.IsModified = true;
					UpdateScreens(false);
					tabControlDraw.SelectedTab.Invalidate();
					return;
				} else {
					currentCommand = new Picture.Command.VisualColor(
						selectedColor.Index-1);		
				}
			}
			// Inserted right after the current position. It becomes current through ValueChanged.
			InsertCommand(currentCommand);
		}

		/// <summary>
		/// Same handling as the visual menu, for PriorityColor and DisablePriority.
		/// </summary>
		private void ClickPColorDrop(object sender, System.EventArgs e) {
			MenuItem selectedColor = (MenuItem)sender;
			if ( selectedColor.Checked ) return;
			// Uncheck previous color item
			selectedColor.Parent.MenuItems[toolBarButtonPriorityDraw.ImageIndex-
				imageListColorPos].Checked = false;
			// Assign new color item
			selectedColor.Checked = true;
			toolBarButtonPriorityDraw.Tag = selectedColor.Index;
			toolBarButtonPriorityDraw.ImageIndex = 
				selectedColor.Index + this.imageListColorPos;
			if ( inDraw ) inDraw = false;
			if ( selectedColor.Index == 0 ) {
				// Disable Priority
				if ( currentCommand != null && 
					currentCommand.GetType().Name == "PriorityColor" )
					agiPicture.RemoveCommand(--this.trackBarCommand.Value);
				currentCommand = new Picture.Command.DisablePriority();
			} else {
				if ( currentCommand != null && 
					currentCommand.GetType().Name == "DisablePriority" )
					agiPicture.RemoveCommand(--this.trackBarCommand.Value);
				if ( currentCommand != null && 
					currentCommand.GetType().Name == "PriorityColor" ) {
					((Picture.Command.PriorityColor)currentCommand).Color 
						= new AGI.Drawing.Color(selectedColor.Index-1);
					agiPicture.IsModified = true;
					UpdateScreens(false);
					tabControlDraw.SelectedTab.Invalidate();
					return;
				} else {
					currentCommand = new Picture.Command.PriorityColor(
						selectedColor.Index-1);		
				}
			}
			this.InsertCommand(currentCommand);
		}

		#region Event Handlers

		private void menuItemFileNew_Click(object sender, System.EventArgs e) {
			// Clear asks about unsaved changes itself, and the user can cancel there.
			this.Clear();
		}

		private void menuItemFileQuit_Click(object sender, System.EventArgs e) {
			// Closing raises PicEdit_Closing, which asks about unsaved changes and can cancel.
			this.Close();
		}

		private void menuItemFileSave_Click(object sender, System.EventArgs e) {
			this.SaveFile(false);
		}

		private void menuItemFileSaveAs_Click(object sender, System.EventArgs e) {
			this.SaveFile(true);
		}

		private void menuItemToolsOptimize_Click(object sender, System.EventArgs e) {
			// Encoded sizes before and after are compared in the final message box.
			int oldSize = agiPicture.Encode().Length;
			// Use for loop because collection may change while iterated
			for ( int i = 0 ; i < agiPicture.CommandStack.Count ; i++ ) {
				Picture.Command command 
					 = (Picture.Command)agiPicture.CommandStack[i];
				Picture.Command[] optimizedCommands = command.Optimize();
				if ( optimizedCommands != null ) {
					agiPicture.RemoveCommand(command);
					foreach ( Picture.Command optCommand in optimizedCommands ) 
						agiPicture.AddCommand(optCommand, i++);
					// Step back onto the last replacement, so the loop goes on with the next command.
					i--;
				}
			}
			int newSize = agiPicture.Encode().Length;
			// The stack may have changed size, so the view jumps to the end and draws everything.
			trackBarCommand.Maximum = agiPicture.CommandStack.Count;
			trackBarCommand.Value = trackBarCommand.Maximum;
			UpdateScreens(false);
			tabControlDraw.SelectedTab.Invalidate();
			MessageBox.Show(string.Format("Optimization complete.\n\nTotal bytes before: {0}\nTotal bytes after:  {1}", oldSize, newSize));
		}

		private void menuItemToolsBackground_Click(object sender, System.EventArgs e) {
			// Only the drawing tab repaints at once. The zoom tabs pick up the change on their
			// next repaint.
			menuItemToolsBackground.Checked = !menuItemToolsBackground.Checked;
			tabControlDraw.SelectedTab.Invalidate();
		}

		private void menuItemToolsSnap_Click(object sender, System.EventArgs e) {
			// Snap is read on each mouse event, so the toggle takes effect immediately.
			menuItemToolsSnap.Checked = !menuItemToolsSnap.Checked;
		}

		private void menuItemEdit_Popup(object sender, System.EventArgs e) {
			UpdateMenuEdit();
		}

		/// <summary>
		/// Updates the Edit menu's status.
		/// </summary>
		private void UpdateMenuEdit() {
			// Determine state of Edit menu
			this.menuItemEditAddPoint.Enabled 
				= selectedControlPoints.Count == 1;
			this.menuItemEditDeletePoint.Enabled 
				= selectedControlPoints.Count > 0;
			this.menuItemEditOptimize.Enabled = currentCommand != null;
			this.menuItemEditDelete.Enabled = currentCommand != null;
			this.menuItemEditCut.Enabled = currentCommand != null;
			this.menuItemEditPaste.Enabled = commandToMove != null;
		}

		private void menuItemEditAddPoint_Click(object sender, System.EventArgs e) {
			// The menu's state is set only as it opens, so the shortcut can come with no point.
			if ( selectedControlPoints.Count == 0 ) return;
			// Copies the last selected point into its own index, so the copy sits just before it
			// at the same spot. For example, A B C with C selected becomes A B C C, and the
			// selection then refers to the copy at index 2, ready to be dragged.
			int addPointIndex 
				= (int)this.selectedControlPoints[selectedControlPoints.Count-1];
			Point originalPoint 
				= (Point)currentCommand.PointList[addPointIndex];
			currentCommand.PointList.Insert(addPointIndex, originalPoint);
			agiPicture.IsModified = true;
			UpdateCurrentCommand();
			tabControlDraw.SelectedTab.Invalidate();
		}

		private void menuItemEditDeletePoint_Click(object sender, 
			System.EventArgs e) {
			// The menu's state is set only as it opens, so the shortcut can come with no command.
			if ( currentCommand == null ) return;
			// Selecting every point deletes the whole command, since a command with no points is
			// not kept. Removing from the end of the list takes higher indices first, because
			// DrawHitPoints builds the list in ascending order, so the lower indices stay valid.
			if ( selectedControlPoints.Count < currentCommand.PointList.Count ) {
				// Delete selected points
				for ( int i = selectedControlPoints.Count-1 ; i >= 0 ; i-- ) {
					currentCommand.PointList.RemoveAt(
						(int)selectedControlPoints[i]);
				}
				selectedControlPoints.Clear();
				agiPicture.IsModified = true;
				UpdateCurrentCommand();
				tabControlDraw.SelectedTab.Invalidate();
			} else {
				// Delete current command
				agiPicture.RemoveCommand(currentCommand);
				currentCommand = null;
				selectedControlPoints.Clear();
				// In both branches the command before the deleted one becomes current. If the last
				// command was deleted, lowering Maximum pulls Value down and the code redraws.
				// Otherwise Value-- moves back one. For example, deleting index 2 of five at Value
				// 3 leaves Value 2.
				trackBarCommand.Maximum = agiPicture.CommandStack.Count;
				if ( trackBarCommand.Value == trackBarCommand.Maximum ) {
					UpdateScreens(false);
					tabControlDraw.SelectedTab.Invalidate();
				} else if ( trackBarCommand.Value > 0 ) {
					trackBarCommand.Value--;
				}
			}
		}

		private void menuItemEditOptimize_Click(object sender, System.EventArgs e) {
			Picture.Command[] optimizedCommands = currentCommand.Optimize();
			if ( optimizedCommands != null ) {
				// The replacements take the old command's slot. index ends just past the last one,
				// and setting Value to it makes that last replacement current. For example, one
				// command at index 4 replaced by three ends with Value 7.
				int index = agiPicture.CommandStack.IndexOf(currentCommand);
				agiPicture.RemoveCommand(currentCommand);
				foreach ( Picture.Command cmd in optimizedCommands ) {
					agiPicture.AddCommand(cmd, index++);
				}
				// With exactly one replacement, index equals the old Value and no ValueChanged
				// follows, so the code redraws here.
				if ( trackBarCommand.Value != index ) {
					trackBarCommand.Maximum = agiPicture.CommandStack.Count;
					trackBarCommand.Value = index;
				} else {
					UpdateScreens(false);
					tabControlDraw.SelectedTab.Invalidate();
				}
			}
		}

		private void menuItemEditDelete_Click(object sender, System.EventArgs e) {
			// As for Delete point(s), the shortcut can come with no command.
			if ( currentCommand == null ) return;
			// Same removal and repositioning as the delete-command branch of Delete point(s).
			agiPicture.RemoveCommand(currentCommand);
			currentCommand = null;
			selectedControlPoints.Clear();
			trackBarCommand.Maximum = agiPicture.CommandStack.Count;
			if ( trackBarCommand.Value == trackBarCommand.Maximum ) {
				UpdateScreens(false);
				tabControlDraw.SelectedTab.Invalidate();
			} else if ( trackBarCommand.Value > 0 ) {
				trackBarCommand.Value--;
			}
		}

		private void menuItemEditCut_Click(object sender, System.EventArgs e) {
			// Only the object is remembered. Paste looks up its index at paste time, since the
			// stack may change in between.
			commandToMove = currentCommand;
		}

		private void menuItemEditPaste_Click(object sender, System.EventArgs e) {
			int commandToMovePos 
				= agiPicture.CommandStack.IndexOf(commandToMove);
			// A mark whose command has left the stack, by Delete, Optimize or Open, is dropped.
			if ( commandToMovePos < 0 ) {
				commandToMove = null;
				return;
			}
			// The command is added just after the current position before the original is removed.
			// If the insert lands before the original, the original's index moves up by one. For
			// example, with ABCDE, D cut and Value 1, the result is ADBCE and Value becomes 2, so
			// D is current.
			int insertPos = trackBarCommand.Value;
			agiPicture.AddCommand(commandToMove, insertPos);
			if ( insertPos < commandToMovePos ) commandToMovePos++;
			agiPicture.RemoveCommand(commandToMovePos);
			commandToMove = null;
			// When the original was at or after the insert point, the moved command sits at index
			// Value, and Value++ makes it current. Otherwise the removal shifted it down to
			// Value-1, which is already current, so only a redraw is needed.
			if ( insertPos <= commandToMovePos ) {
				trackBarCommand.Value++;
			} else {
				UpdateScreens(false);
				tabControlDraw.SelectedTab.Invalidate();
			}
		}

		private void PicEdit_Closing(object sender, 
			System.ComponentModel.CancelEventArgs e) {
			if ( agiPicture != null && agiPicture.IsModified ) {
				DialogResult result = MessageBox.Show(
					this, "You have modified this picture. Save changes?", 
					"Save request", 
					MessageBoxButtons.YesNoCancel, 
					MessageBoxIcon.Warning);
				if ( result == DialogResult.Cancel ) {
					// Cancel keeps the form open and the picture unchanged.
					e.Cancel = true;
					return;
				} else if ( result == DialogResult.Yes ) {
					SaveFile(false);
					// A save that is cancelled or fails keeps the window open as well.
					e.Cancel = agiPicture.IsModified;
				}
			}
		}

		private void tabPageVisualZoom_Paint(object sender, PaintEventArgs e) {
			// The view is scaled 8 by 4, the same 2:1 aspect as the drawing tabs. Offsetting by
			// (13,26) AGI pixels puts lastMousePoint about 104 screen pixels from the top-left,
			// near the middle of the page.
			Size viewportCenter = new Size(13, 26);
			e.Graphics.PixelOffsetMode = 
				System.Drawing.Drawing2D.PixelOffsetMode.Half;
			e.Graphics.InterpolationMode 
				= System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			e.Graphics.FillRectangle(hatchBrushBackground, 
				tabPageVisualZoom.ClientRectangle);
			ImageAttributes imAttr = new ImageAttributes();
			e.Graphics.ScaleTransform(8,4);
			e.Graphics.TranslateTransform(-(lastMousePoint.X-viewportCenter.Width),
				-(lastMousePoint.Y-viewportCenter.Height));
			if ( imageBackground != null && menuItemToolsBackground.Checked ) {
				e.Graphics.DrawImageUnscaled(imageBackground, 0, 0);
				imAttr.SetColorKey(AGI.Drawing.Color.ConvertToSystemColor(
					AGI.Drawing.Color.White), 
					AGI.Drawing.Color.ConvertToSystemColor(
					AGI.Drawing.Color.White));
			}
			e.Graphics.DrawImage(agiPicture.Screen.VisualBitmap, 
				new System.Drawing.Rectangle(0, 0, 
				agiPicture.Screen.VisualBitmap.Width, 
				agiPicture.Screen.VisualBitmap.Height), 0, 0, 
				agiPicture.Screen.VisualBitmap.Width, 
				agiPicture.Screen.VisualBitmap.Height, GraphicsUnit.Pixel, 
				imAttr);
			e.Graphics.ResetTransform();
			// Moves the crosshair by half a zoomed pixel (8/2, 4/2) so it crosses the center of
			// the pixel under the mouse. The semi-transparent lines are 2 pixels thick
			// horizontally and 4 vertically, matching the 2:1 pixel aspect.
			e.Graphics.TranslateTransform(4,2);
			e.Graphics.DrawLine(new Pen(Color.FromArgb(128, 0,0,0), 2.0f), 
				-4, (tabPageVisualZoom.ClientRectangle.Height/2), 
				tabPageVisualZoom.ClientRectangle.Width, 
				(tabPageVisualZoom.ClientRectangle.Height/2));
			e.Graphics.DrawLine(new Pen(Color.FromArgb(128, 0,0,0), 4.0f), 
				(tabPageVisualZoom.ClientRectangle.Width/2), -2, 
				(tabPageVisualZoom.ClientRectangle.Width/2), 
				tabPageVisualZoom.ClientRectangle.Height);
		}

		private void tabPagePriorityZoom_Paint(object sender, PaintEventArgs e) {
			// Same view as the visual zoom, showing the priority bitmap with AGI Red keyed out
			// over the background.
			Size viewportCenter = new Size(13, 26);
			e.Graphics.PixelOffsetMode = 
				System.Drawing.Drawing2D.PixelOffsetMode.Half;
			e.Graphics.InterpolationMode 
				= System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			e.Graphics.FillRectangle(hatchBrushBackground, 
				tabPagePriorityZoom.ClientRectangle);
			ImageAttributes imAttr = new ImageAttributes();
			e.Graphics.ScaleTransform(8,4);
			e.Graphics.TranslateTransform(-(lastMousePoint.X-viewportCenter.Width),
				-(lastMousePoint.Y-viewportCenter.Height));
			if ( imageBackground != null && menuItemToolsBackground.Checked ) {
				e.Graphics.DrawImageUnscaled(imageBackground, 0, 0);
				imAttr.SetColorKey(AGI.Drawing.Color.ConvertToSystemColor(
					AGI.Drawing.Color.Red), 
					AGI.Drawing.Color.ConvertToSystemColor(
					AGI.Drawing.Color.Red));
			}
			e.Graphics.DrawImage(agiPicture.Screen.PriorityBitmap, 
				new System.Drawing.Rectangle(0, 0, 
				agiPicture.Screen.PriorityBitmap.Width, 
				agiPicture.Screen.PriorityBitmap.Height), 0, 0, 
				agiPicture.Screen.PriorityBitmap.Width, 
				agiPicture.Screen.PriorityBitmap.Height, GraphicsUnit.Pixel, 
				imAttr);
			e.Graphics.ResetTransform();
			e.Graphics.TranslateTransform(4,2);
			e.Graphics.DrawLine(new Pen(Color.FromArgb(128, 0,0,0), 2.0f), 
				-4, (tabPagePriorityZoom.ClientRectangle.Height/2), 
				tabPagePriorityZoom.ClientRectangle.Width, 
				(tabPagePriorityZoom.ClientRectangle.Height/2));
			e.Graphics.DrawLine(new Pen(Color.FromArgb(128, 0,0,0), 4.0f), 
				(tabPagePriorityZoom.ClientRectangle.Width/2), -2, 
				(tabPagePriorityZoom.ClientRectangle.Width/2), 
				tabPagePriorityZoom.ClientRectangle.Height);

		}

		private void tabPageBGZoom_Paint(object sender, PaintEventArgs e) {
			// With no background loaded the tab is left unpainted. Unlike the other zoom tabs, it
			// ignores the Show background check.
			if ( imageBackground == null ) return;
			Size viewportCenter = new Size(13, 26);
			e.Graphics.PixelOffsetMode = 
				System.Drawing.Drawing2D.PixelOffsetMode.Half;
			e.Graphics.InterpolationMode 
				= System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			e.Graphics.FillRectangle(hatchBrushBackground, 
				tabPageBGZoom.ClientRectangle);
			e.Graphics.ScaleTransform(8,4);
			e.Graphics.TranslateTransform(-(lastMousePoint.X-viewportCenter.Width),
				-(lastMousePoint.Y-viewportCenter.Height));
			e.Graphics.DrawImageUnscaled(imageBackground, 0, 0);
			e.Graphics.ResetTransform();
			e.Graphics.TranslateTransform(4,2);
			e.Graphics.DrawLine(new Pen(Color.FromArgb(128, 0,0,0), 2.0f), 
				-4, (tabPageBGZoom.ClientRectangle.Height/2), 
				tabPageBGZoom.ClientRectangle.Width, 
				(tabPageBGZoom.ClientRectangle.Height/2));
			e.Graphics.DrawLine(new Pen(Color.FromArgb(128, 0,0,0), 4.0f), 
				(tabPageBGZoom.ClientRectangle.Width/2), -2, 
				(tabPageBGZoom.ClientRectangle.Width/2), 
				tabPageBGZoom.ClientRectangle.Height);
		}

		private void PicEdit_Resize(object sender, System.EventArgs e) {
			// Resizing changes how much of the picture fits, so the visible tab's bars are
			// refitted.
			this.UpdateScrollBars();
		}

		/// <summary>
		/// Update the scrollbar based on the current command's bounds and tab page's 
		/// dimensions plus the zoom factor.
		/// </summary>
		private void UpdateScrollBars() {
			// Only the selected tab's bars are fitted, because its page has the current size.
			// Switching tabs refits the other one.
			if ( tabControlDraw.SelectedTab == tabPageVisualDraw )
				UpdateScrollBar(hScrollBarVisual, vScrollBarVisual);
			else
				UpdateScrollBar(hScrollBarPriority, vScrollBarPriority);
		}

		/// <summary>
		/// Sets the zoom factor and fits the scroll bars of both drawing tabs to 
		/// it.
		/// </summary>
		/// <param name="zoom">An AGI pixel is drawn 2*zoom wide and zoom tall.</param>
		private void SetZoomFactor(int zoom) {
			// Both tabs are refitted because their scroll ranges and page sizes depend on the
			// zoom.
			zoomFactor = zoom;
			UpdateScrollBar(hScrollBarVisual, vScrollBarVisual);
			UpdateScrollBar(hScrollBarPriority, vScrollBarPriority);
		}

		/// <summary>
		/// Fits a drawing tab's scroll bars to the picture at the current zoom 
		/// factor and to the size of the tab page. Values are in AGI pixels.
		/// </summary>
		/// <param name="hScrollBar">The tab's horizontal scroll bar.</param>
		/// <param name="vScrollBar">The tab's vertical scroll bar.</param>
		private void UpdateScrollBar(HScrollBar hScrollBar, VScrollBar vScrollBar) {
			// The designer's Minimum is the margin before the picture. The range ends the
			// same margin past it.
			hScrollBar.Maximum = Picture.Size.Width - hScrollBar.Minimum - 1;
			// For example, a picture 100 wide with Minimum -2 gets Maximum 101, so the scroll
			// value runs from -2 to 101 with two spare pixels on each side.
			vScrollBar.Maximum = Picture.Size.Height - vScrollBar.Minimum - 1;
			// The page's client area less the other bar, in AGI pixels
			int visibleWidth = Math.Max(1, (hScrollBar.Parent.ClientSize.Width 
				- vScrollBar.Width) / (2 * zoomFactor));
			// For example, a 658-pixel client width less a 17-pixel bar at zoom 2 gives 641/4 =
			// 160 visible AGI pixels. Math.Max keeps at least 1 on a tiny window.
			int visibleHeight = Math.Max(1, (vScrollBar.Parent.ClientSize.Height 
				- hScrollBar.Height) / zoomFactor);
			// LargeChange equal to the view size makes the thumb show the visible share of the
			// picture.
			hScrollBar.LargeChange = visibleWidth;
			vScrollBar.LargeChange = visibleHeight;
			// A bar whose whole range fits is hidden, and its value goes back to Minimum.
			hScrollBar.Visible = visibleWidth <= hScrollBar.Maximum - hScrollBar.Minimum;
			vScrollBar.Visible = visibleHeight <= vScrollBar.Maximum - vScrollBar.Minimum;
			// The highest value a scroll bar reaches is Maximum + 1 - LargeChange, so Value is
			// clamped to that to keep the view from running past the end.
			hScrollBar.Value = Math.Max(hScrollBar.Minimum, 
				Math.Min(hScrollBar.Value, hScrollBar.Maximum + 1 - visibleWidth));
			vScrollBar.Value = Math.Max(vScrollBar.Minimum, 
				Math.Min(vScrollBar.Value, vScrollBar.Maximum + 1 - visibleHeight));
		}

		private void hScrollBarVisual_ValueChanged(object sender, 
			System.EventArgs e) {
			// Keeps the Priority bar equal so that both tabs show the same area and the coordinate
			// code can use the Visual bars. Setting an equal value raises no event, so the two
			// handlers do not call each other endlessly.
			hScrollBarPriority.Value = hScrollBarVisual.Value;
			if ( tabControlDraw.SelectedTab == tabPageVisualDraw )
				tabPageVisualDraw.Invalidate();
		}

		private void vScrollBarVisual_ValueChanged(object sender, 
			System.EventArgs e) {
			// Same mirroring for the vertical bars.
			vScrollBarPriority.Value = vScrollBarVisual.Value;
			if ( tabControlDraw.SelectedTab == tabPageVisualDraw )
				tabPageVisualDraw.Invalidate();
		}

		private void vScrollBarPriority_ValueChanged(object sender, 
			System.EventArgs e) {
			// Mirrors the Priority bars back onto the Visual ones so coordinate conversion stays
			// right on the Priority tab.
			vScrollBarVisual.Value = vScrollBarPriority.Value;
			if ( tabControlDraw.SelectedTab == tabPagePriorityDraw )
				tabPagePriorityDraw.Invalidate();
		}

		private void hScrollBarPriority_ValueChanged(object sender, 
			System.EventArgs e) {
			hScrollBarVisual.Value = hScrollBarPriority.Value;
			if ( tabControlDraw.SelectedTab == tabPagePriorityDraw )
				tabPagePriorityDraw.Invalidate();
		}

		private void menuItemToolsZoom1x_Click(object sender, System.EventArgs e) {
			// Each zoom item sets its factor, refits the bars and repaints the drawing tab. The
			// hit rectangles are rebuilt at the new scale on that repaint.
			SetZoomFactor(1);
			UpdateScrollBars();
			tabControlDraw.SelectedTab.Invalidate();
		}

		private void menuItemToolsZoom2x_Click(object sender, System.EventArgs e) {
			SetZoomFactor(2);
			UpdateScrollBars();
			tabControlDraw.SelectedTab.Invalidate();
		}

		private void menuItemToolsZoom3x_Click(object sender, System.EventArgs e) {
			SetZoomFactor(3);
			UpdateScrollBars();
			tabControlDraw.SelectedTab.Invalidate();
		}

		private void menuItemToolsZoom4x_Click(object sender, System.EventArgs e) {
			SetZoomFactor(4);
			UpdateScrollBars();
			tabControlDraw.SelectedTab.Invalidate();
		}

		private void tabControlDraw_SelectedIndexChanged(object sender, 
			System.EventArgs e) {
			// The newly shown page may differ in size from when its bars were last fitted.
			UpdateScrollBars();
		}

		#endregion
		
		private void menuItemHelpAbout_Click(object sender, System.EventArgs e)
		{
			// The dialog is modal, with this form as owner.
			AGI.About dlgAbout = new AGI.About();
			dlgAbout.ShowDialog(this);
		}
	}
}
