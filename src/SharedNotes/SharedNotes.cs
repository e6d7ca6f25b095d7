/*
 * Runs a pen-input note window whose ink is shared with peers over a network connection. Local
 * stylus events fill four reusable outgoing packets (ink points, eraser points, changed selection,
 * and cut strokes built on demand). A background thread flushes these packets after each pause,
 * while stylus-up, cut, delete and paste send at once. Incoming packets are marshalled to the
 * window thread and applied to clientsInk, which holds one Ink per sender IP plus a "public" Ink
 * that keeps the strokes of peers whose connection was lost. note2_Paint draws these through
 * staticRenderer, which moveScrollPositionTo shifts together with note2's scroll so peer ink lines
 * up with local ink. Saving temporarily swaps in a merged Ink of local and peer strokes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Ink;
using Microsoft.StylusInput.PluginData;
using Microsoft.StylusInput;
using Agilix.Ink;
using Agilix.Ink.Note;
using System.IO;
using System.Threading;
using System.Net;
using MyNote;


namespace SharedNotes

{
	public partial class SharedNotes : System.Windows.Forms.Form
	{
		/// <summary>
		/// Milliseconds the sending thread sleeps between passes, so buffered ink points, eraser
		/// paths and selection changes wait at least this long before they are sent.
		/// </summary>
		public static int SEND_THREAD_SLEEP_LENGTH = 100;

		#region FIELDS
		private System.Windows.Forms.ImageList imageList;
		private System.Drawing.Image myIcon;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem miJoinSession;
		private Agilix.Ink.Note.NoteToolbar noteToolbar1;
		private System.Windows.Forms.MenuItem miSave;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.MenuItem miOpen;
		private System.Windows.Forms.OpenFileDialog openFileDialog1; 
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.ListView listUsers;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.CheckedListBox listUsersPrivacy;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel2;
		private System.Windows.Forms.StatusBarPanel statusBarPanel3;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem7;
		private frmUserNameInput usernameInput;
		/// <summary>
		/// These packets are created once in the constructor and reused. Stylus and selection
		/// handlers fill them, and the sending thread locks each one while it sends and clears it.
		/// </summary>
		InkDataPacket inkDataPacket;
		DeleteStrokePacket deleteDataPacket;
		MoveStrokePacket moveDataPacket;
		ColorPacket colorPacket;
	
		private Microsoft.Ink.Ink ink;
		private Microsoft.Ink.Renderer renderer;
		/// <summary>
		/// IP strings whose ink note2_Paint skips. Entries are added and removed by
		/// listUsersPrivacy_ItemCheck, which maps user names to IPs through clientsNameToIP.
		/// </summary>
		private ArrayList filteredIPs;
		/// <summary>
		/// Maps user name to IP. The whole table is replaced by each ConnectionChanged event.
		/// </summary>
		private Hashtable clientsNameToIP;
		/// <summary>
		/// Number of ints per stylus packet in outgoing ink and eraser packets; 2 means x followed
		/// by y.
		/// </summary>
		private int packetPropertyCount;
		/// <summary>
		/// Draws the peers' ink. Its view offset is moved in step with note2's scroll position so
		/// that peer strokes and local strokes share one coordinate frame.
		/// </summary>
		private Microsoft.Ink.Renderer staticRenderer;
		/// <summary>
		/// Maps each peer's IP string to an Ink holding that peer's finished strokes, plus a
		/// "public" key for ink inherited from lost peers.
		/// </summary>
		private Hashtable clientsInk;
		private System.Drawing.Rectangle boundingBox;
		/// <summary>
		/// Maps a peer's IP to an ArrayList of raw ints for a stroke still being drawn. The list
		/// becomes one stroke when a packet with IsEnd arrives from that IP.
		/// </summary>
		private Hashtable pendingInk;
		private Graphics myGraphics;
		private Thread sendingThread;

		private FlashScreen flashScreen;
		private ConnectionManager connectionManager;
		private string name;
		private string documentName;
		private MapNavigation miniMap;
		/// <summary>
		/// DRAW_MODE sends stylus input to peers. NAV_MODE drags the view with the mouse.
		/// SELECT_NAV_MODE is entered once a selection exists; dragging the pen then scrolls the
		/// view near the edges.
		/// </summary>
		private enum InkMode {DRAW_MODE, NAV_MODE, SELECT_NAV_MODE};
		/// <summary>
		/// Last mouse point, in pixels, that navigateStart measures the drag from.
		/// </summary>
		private Point ptStart;
		private System.ComponentModel.Container components;
		private InkMode inkMode;
		
		public MyNote.SharedNotesNote note2;
		private System.Windows.Forms.Panel pnlNavigation;
		private System.Windows.Forms.ToolBarButton Navigation;
		private System.Windows.Forms.ToolBar toolbarNav;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MenuItem miEdit;
		private System.Windows.Forms.MenuItem miCopy;
		private System.Windows.Forms.MenuItem miCut;
		private System.Windows.Forms.MenuItem miPaste;
		private System.Windows.Forms.MenuItem miHelp;
		private System.Windows.Forms.MenuItem miSaveAs;
		private System.Windows.Forms.Button b_zoomin;
		private System.Windows.Forms.Button b_zoomout;
		private Panel pnlMinimap;
		private System.Windows.Forms.MenuItem miHelp2;
		/// <summary>
		/// Ink color saved on entering navigation and restored when the stylus mode changes.
		/// </summary>
		private Color oldColor;
		/// <summary>
		/// Pen point of the last scroll step in selectionScroll. Scrolling continues only while the
		/// pen keeps moving further toward the same edge.
		/// </summary>
		private Point oldPoint;
		private Point newPos;
		/// <summary>
		/// Counts scroll steps in selectionScroll; the window repaints on the sixth step and the
		/// counter restarts.
		/// </summary>
		private int refresh;
		/// <summary>
		/// Selection bounds from the previous SelectionChanged, i.e. where the selected strokes sat
		/// before they were moved. Peers look up their old copies of the strokes inside this
		/// rectangle.
		/// </summary>
		private Rectangle oldBoundingBox;

		private Image navButton;
		private ClientConnect clientConnect;
        
		#endregion

		#region CONSTRUCTORS
		/// <summary>
		/// The order of steps matters. InitializeComponent must create note2 before its width and
		/// color seed inkDataPacket. The name dialog must close before ConnectionManager is built
		/// with that name. The sending thread starts only after all four packets exist, because it
		/// locks each of them.
		/// </summary>
		public SharedNotes(string[] args)
		{

			InitializeComponent();
			renderer = new Microsoft.Ink.Renderer();
			staticRenderer = new Microsoft.Ink.Renderer();
			clientsInk = new Hashtable(); 
			pendingInk = new Hashtable();
			clientsNameToIP = new Hashtable();
			filteredIPs = new ArrayList();
			navButton = new Bitmap(GetType(), "Resources.navigate");

			inkMode = InkMode.DRAW_MODE;
			packetPropertyCount = 2;

			usernameInput=new frmUserNameInput();
			// ShowDialog blocks, and the typed name is used however the dialog was closed.
			usernameInput.ShowDialog();
			name=usernameInput.txtName.Text;
			lblName.Text = name;
			connectionManager = new ConnectionManager(this, name);
			connectionManager.ConnectionChanged += new ConnectionChangeEventHandler(connectionManager_ConnectionChanged);
			connectionManager.ConnectionLost +=new ConnectionLostEventHandler(connectionManager_ConnectionLost);
			string localIP = connectionManager.getLocalIP().ToString();
			// The local IP tags every outgoing packet, so peers file this ink under this sender.
			inkDataPacket = new InkDataPacket(localIP, note2.InkWidth, note2.InkColor, packetPropertyCount);
			deleteDataPacket = new DeleteStrokePacket(localIP, packetPropertyCount, InkOverlayEraserMode.StrokeErase, 150);
			moveDataPacket = new MoveStrokePacket(localIP, Rectangle.Empty);
		    
			colorPacket=new ColorPacket(localIP, Rectangle.Empty);
			sendingThread=new Thread(new ThreadStart(SendingThreadStart));  
			// A background thread, so its endless loop does not keep the process running after the
			// window closes.
			sendingThread.IsBackground = true;
			sendingThread.Start();
			clientConnect = new ClientConnect();
			documentName = "Document1";
			
			miniMap = new MapNavigation(pnlMinimap, this); 
			oldPoint = new Point(0,0);
			// Aligns the peers' renderer with the note's starting scroll offset.
			staticRenderer.Move(note2.ScrollPosition.X, note2.ScrollPosition.Y);
			note2.sharedNotes_StylusDown += new StylusEventHandler(note2_sharedNotes_StylusDown);
			note2.sharedNotes_Packets += new StylusEventHandler(note2_sharedNotes_Packets);
			note2.sharedNotes_StylusUp += new StylusEventHandler(note2_sharedNotes_StylusUp);
			noteToolbar1.StylusState.ModeChanged += new EventHandler(StylusState_ModeChanged);
			// A file named on the command line is opened before the InkAdded and InkDeleted
			// handlers are attached, so they attach to whatever Ink note2 holds after loading.
			if (args.Length > 0) {
				openFile(args[0]);
			}
			note2.Ink.InkAdded += new StrokesEventHandler(Ink_InkAdded);
			note2.Ink.InkDeleted += new StrokesEventHandler(Ink_InkDeleted);

			this.SetStyle(ControlStyles.UserPaint |
				ControlStyles.DoubleBuffer |
				ControlStyles.AllPaintingInWmPaint, true);
		}


		#endregion

		#region DISPOSE
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The connection manager is disposed before the designer components.
				if (connectionManager!=null) {
					connectionManager.Dispose(disposing);
				}
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>

		#region WINDOWS FORM DESIGNER GENERATED CODE
	private void InitializeComponent()
	{
    System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SharedNotes));
    this.mainMenu1 = new System.Windows.Forms.MainMenu();
    this.miFile = new System.Windows.Forms.MenuItem();
    this.miOpen = new System.Windows.Forms.MenuItem();
    this.menuItem7 = new System.Windows.Forms.MenuItem();
    this.miSave = new System.Windows.Forms.MenuItem();
    this.miSaveAs = new System.Windows.Forms.MenuItem();
    this.menuItem5 = new System.Windows.Forms.MenuItem();
    this.miExit = new System.Windows.Forms.MenuItem();
    this.miEdit = new System.Windows.Forms.MenuItem();
    this.miCopy = new System.Windows.Forms.MenuItem();
    this.miCut = new System.Windows.Forms.MenuItem();
    this.miPaste = new System.Windows.Forms.MenuItem();
    this.menuItem2 = new System.Windows.Forms.MenuItem();
    this.miJoinSession = new System.Windows.Forms.MenuItem();
    this.miHelp = new System.Windows.Forms.MenuItem();
    this.miHelp2 = new System.Windows.Forms.MenuItem();
    this.noteToolbar1 = new Agilix.Ink.Note.NoteToolbar();
    this.note2 = new MyNote.SharedNotesNote();
    this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
    this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
    this.panel2 = new System.Windows.Forms.Panel();
    this.statusBar1 = new System.Windows.Forms.StatusBar();
    this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
    this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
    this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
    this.pnlNavigation = new System.Windows.Forms.Panel();
    this.pnlMinimap = new System.Windows.Forms.Panel();
    this.b_zoomin = new System.Windows.Forms.Button();
    this.label1 = new System.Windows.Forms.Label();
    this.tabControl1 = new System.Windows.Forms.TabControl();
    this.tabPage1 = new System.Windows.Forms.TabPage();
    this.lblName = new System.Windows.Forms.Label();
    this.listUsers = new System.Windows.Forms.ListView();
    this.tabPage2 = new System.Windows.Forms.TabPage();
    this.listUsersPrivacy = new System.Windows.Forms.CheckedListBox();
    this.b_zoomout = new System.Windows.Forms.Button();
    this.toolbarNav = new System.Windows.Forms.ToolBar();
    this.Navigation = new System.Windows.Forms.ToolBarButton();
    this.panel2.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
    ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
    ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).BeginInit();
    this.pnlNavigation.SuspendLayout();
    this.tabControl1.SuspendLayout();
    this.tabPage1.SuspendLayout();
    this.tabPage2.SuspendLayout();
    this.SuspendLayout();
    // 
    // mainMenu1
    // 
    this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                            this.miFile,
                                                                            this.miEdit,
                                                                            this.menuItem2,
                                                                            this.miHelp});
    // 
    // miFile
    // 
    this.miFile.Index = 0;
    this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                         this.miOpen,
                                                                         this.menuItem7,
                                                                         this.miSave,
                                                                         this.miSaveAs,
                                                                         this.menuItem5,
                                                                         this.miExit});
    this.miFile.Text = "&File";
    // 
    // miOpen
    // 
    this.miOpen.Index = 0;
    this.miOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
    this.miOpen.Text = "&Open";
    this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
    // 
    // menuItem7
    // 
    this.menuItem7.Index = 1;
    this.menuItem7.Text = "-";
    // 
    // miSave
    // 
    this.miSave.Index = 2;
    this.miSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
    this.miSave.Text = "&Save";
    this.miSave.Click += new System.EventHandler(this.miSave_Click);
    // 
    // miSaveAs
    // 
    this.miSaveAs.Index = 3;
    this.miSaveAs.Text = "Save &As";
    this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
    // 
    // menuItem5
    // 
    this.menuItem5.Index = 4;
    this.menuItem5.Text = "-";
    // 
    // miExit
    // 
    this.miExit.Index = 5;
    this.miExit.Text = "E&xit";
    this.miExit.Click += new System.EventHandler(this.miExit_Click);
    // 
    // miEdit
    // 
    this.miEdit.Index = 1;
    this.miEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                         this.miCopy,
                                                                         this.miCut,
                                                                         this.miPaste});
    this.miEdit.Text = "&Edit";
    // 
    // miCopy
    // 
    this.miCopy.Index = 0;
    this.miCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
    this.miCopy.Text = "&Copy";
    this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
    // 
    // miCut
    // 
    this.miCut.Index = 1;
    this.miCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
    this.miCut.Text = "C&ut";
    this.miCut.Click += new System.EventHandler(this.miCut_Click);
    // 
    // miPaste
    // 
    this.miPaste.Index = 2;
    this.miPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
    this.miPaste.Text = "&Paste";
    this.miPaste.Click += new System.EventHandler(this.miPaste_Click);
    // 
    // menuItem2
    // 
    this.menuItem2.Index = 2;
    this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                            this.miJoinSession});
    this.menuItem2.Text = "&Connect";
    // 
    // miJoinSession
    // 
    this.miJoinSession.Index = 0;
    this.miJoinSession.Shortcut = System.Windows.Forms.Shortcut.CtrlJ;
    this.miJoinSession.Text = "&Join Session";
    this.miJoinSession.Click += new System.EventHandler(this.miJoinSession_Click);
    // 
    // miHelp
    // 
    this.miHelp.Index = 3;
    this.miHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                         this.miHelp2});
    this.miHelp.Text = "&Help";
    // 
    // miHelp2
    // 
    this.miHelp2.Index = 0;
    this.miHelp2.Text = "&Help";
    this.miHelp2.Click += new System.EventHandler(this.miHelp2_Click);
    // 
    // noteToolbar1
    // 
    this.noteToolbar1.Dock = System.Windows.Forms.DockStyle.Top;
    this.noteToolbar1.Location = new System.Drawing.Point(0, 0);
    this.noteToolbar1.Name = "noteToolbar1";
    this.noteToolbar1.ShowEdit = false;
    this.noteToolbar1.Size = new System.Drawing.Size(752, 55);
    this.noteToolbar1.TabIndex = 5;
    this.noteToolbar1.Load += new System.EventHandler(this.noteToolbar1_Load);
    // 
    // note2
    // 
    this.note2.AllowDrop = true;
    this.note2.BackColor = System.Drawing.Color.White;
    this.note2.Dock = System.Windows.Forms.DockStyle.Fill;
    this.note2.HighlightColor = System.Drawing.Color.Gold;
    this.note2.InkColor = System.Drawing.Color.Black;
    this.note2.Location = new System.Drawing.Point(0, 0);
    this.note2.Name = "note2";
    this.note2.Size = new System.Drawing.Size(752, 593);
    this.note2.TabIndex = 9;
    this.note2.Text = "note2";
    this.note2.Transparency = false;
    this.note2.Paint += new System.Windows.Forms.PaintEventHandler(this.note2_Paint);
    this.note2.Enter += new System.EventHandler(this.note2_Enter);
    this.note2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.note2_MouseDown);
    this.note2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.note2_MouseMove);
    this.note2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.note2_KeyDown);
    this.note2.SelectionChanging += new Agilix.Ink.SelectionEventHandler(this.note2_SelectionChanging);
    this.note2.SelectionChanged += new Agilix.Ink.SelectionEventHandler(this.note2_SelectionChanged);
    this.note2.Invalidated += new System.Windows.Forms.InvalidateEventHandler(this.note2_Invalidated);
    // 
    // panel2
    // 
    this.panel2.BackColor = System.Drawing.SystemColors.Control;
    this.panel2.Controls.Add(this.statusBar1);
    this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
    this.panel2.Location = new System.Drawing.Point(0, 573);
    this.panel2.Name = "panel2";
    this.panel2.Size = new System.Drawing.Size(752, 20);
    this.panel2.TabIndex = 6;
    // 
    // statusBar1
    // 
    this.statusBar1.Dock = System.Windows.Forms.DockStyle.Fill;
    this.statusBar1.Location = new System.Drawing.Point(0, 0);
    this.statusBar1.Name = "statusBar1";
    this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
                                                                                 this.statusBarPanel1,
                                                                                 this.statusBarPanel2,
                                                                                 this.statusBarPanel3});
    this.statusBar1.ShowPanels = true;
    this.statusBar1.Size = new System.Drawing.Size(752, 20);
    this.statusBar1.TabIndex = 0;
    this.statusBar1.Text = "statusBar1";
    // 
    // statusBarPanel1
    // 
    this.statusBarPanel1.Text = "Ready";
    // 
    // pnlNavigation
    // 
    this.pnlNavigation.BackColor = System.Drawing.SystemColors.Control;
    this.pnlNavigation.Controls.Add(this.pnlMinimap);
    this.pnlNavigation.Controls.Add(this.b_zoomin);
    this.pnlNavigation.Controls.Add(this.label1);
    this.pnlNavigation.Controls.Add(this.tabControl1);
    this.pnlNavigation.Controls.Add(this.b_zoomout);
    this.pnlNavigation.Dock = System.Windows.Forms.DockStyle.Right;
    this.pnlNavigation.ForeColor = System.Drawing.Color.Black;
    this.pnlNavigation.Location = new System.Drawing.Point(552, 55);
    this.pnlNavigation.Name = "pnlNavigation";
    this.pnlNavigation.Size = new System.Drawing.Size(200, 518);
    this.pnlNavigation.TabIndex = 7;
    // 
    // pnlMinimap
    // 
    this.pnlMinimap.BackColor = System.Drawing.Color.White;
    this.pnlMinimap.Cursor = System.Windows.Forms.Cursors.Cross;
    this.pnlMinimap.Location = new System.Drawing.Point(8, 320);
    this.pnlMinimap.Name = "pnlMinimap";
    this.pnlMinimap.Size = new System.Drawing.Size(184, 160);
    this.pnlMinimap.TabIndex = 6;
    // 
    // b_zoomin
    // 
    this.b_zoomin.Location = new System.Drawing.Point(24, 488);
    this.b_zoomin.Name = "b_zoomin";
    this.b_zoomin.Size = new System.Drawing.Size(64, 24);
    this.b_zoomin.TabIndex = 5;
    this.b_zoomin.Text = "Zoom In";
    this.b_zoomin.Click += new System.EventHandler(this.b_zoomin_Click);
    // 
    // label1
    // 
    this.label1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
    this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
    this.label1.Location = new System.Drawing.Point(8, 304);
    this.label1.Name = "label1";
    this.label1.Size = new System.Drawing.Size(186, 16);
    this.label1.TabIndex = 4;
    this.label1.Text = "Navigation";
    // 
    // tabControl1
    // 
    this.tabControl1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
    this.tabControl1.Controls.Add(this.tabPage1);
    this.tabControl1.Controls.Add(this.tabPage2);
    this.tabControl1.Location = new System.Drawing.Point(8, 8);
    this.tabControl1.Multiline = true;
    this.tabControl1.Name = "tabControl1";
    this.tabControl1.SelectedIndex = 0;
    this.tabControl1.Size = new System.Drawing.Size(186, 288);
    this.tabControl1.TabIndex = 3;
    // 
    // tabPage1
    // 
    this.tabPage1.BackColor = System.Drawing.Color.White;
    this.tabPage1.Controls.Add(this.lblName);
    this.tabPage1.Controls.Add(this.listUsers);
    this.tabPage1.Location = new System.Drawing.Point(4, 22);
    this.tabPage1.Name = "tabPage1";
    this.tabPage1.Size = new System.Drawing.Size(178, 262);
    this.tabPage1.TabIndex = 0;
    this.tabPage1.Text = "Users";
    // 
    // lblName
    // 
    this.lblName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
    this.lblName.Dock = System.Windows.Forms.DockStyle.Top;
    this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
    this.lblName.Image = ((System.Drawing.Image)(resources.GetObject("lblName.Image")));
    this.lblName.Location = new System.Drawing.Point(0, 0);
    this.lblName.Name = "lblName";
    this.lblName.Size = new System.Drawing.Size(178, 48);
    this.lblName.TabIndex = 1;
    this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // 
    // listUsers
    // 
    this.listUsers.BorderStyle = System.Windows.Forms.BorderStyle.None;
    this.listUsers.FullRowSelect = true;
    this.listUsers.ImeMode = System.Windows.Forms.ImeMode.NoControl;
    this.listUsers.Location = new System.Drawing.Point(16, 56);
    this.listUsers.Name = "listUsers";
    this.listUsers.Size = new System.Drawing.Size(160, 200);
    this.listUsers.TabIndex = 0;
    this.listUsers.View = System.Windows.Forms.View.List;
    // 
    // tabPage2
    // 
    this.tabPage2.Controls.Add(this.listUsersPrivacy);
    this.tabPage2.Location = new System.Drawing.Point(4, 22);
    this.tabPage2.Name = "tabPage2";
    this.tabPage2.Size = new System.Drawing.Size(178, 262);
    this.tabPage2.TabIndex = 1;
    this.tabPage2.Text = "Filter";
    this.tabPage2.Visible = false;
    // 
    // listUsersPrivacy
    // 
    this.listUsersPrivacy.Location = new System.Drawing.Point(8, 8);
    this.listUsersPrivacy.Name = "listUsersPrivacy";
    this.listUsersPrivacy.Size = new System.Drawing.Size(168, 244);
    this.listUsersPrivacy.TabIndex = 0;
    this.listUsersPrivacy.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listUsersPrivacy_ItemCheck);
    // 
    // b_zoomout
    // 
    this.b_zoomout.Location = new System.Drawing.Point(104, 488);
    this.b_zoomout.Name = "b_zoomout";
    this.b_zoomout.Size = new System.Drawing.Size(64, 24);
    this.b_zoomout.TabIndex = 5;
    this.b_zoomout.Text = "Zoom Out";
    this.b_zoomout.Click += new System.EventHandler(this.b_zoomout_Click);
    // 
    // toolbarNav
    // 
    this.toolbarNav.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
    this.toolbarNav.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                 this.Navigation});
    this.toolbarNav.Divider = false;
    this.toolbarNav.Dock = System.Windows.Forms.DockStyle.None;
    this.toolbarNav.DropDownArrows = true;
    this.toolbarNav.Location = new System.Drawing.Point(187, 0);
    this.toolbarNav.Name = "toolbarNav";
    this.toolbarNav.ShowToolTips = true;
    this.toolbarNav.Size = new System.Drawing.Size(24, 26);
    this.toolbarNav.TabIndex = 11;
    this.toolbarNav.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolbarNav_ButtonClick);
    // 
    // Navigation
    // 
    this.Navigation.ImageIndex = 1;
    this.Navigation.ToolTipText = "Navigation";
    // 
    // SharedNotes
    // 
    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    this.ClientSize = new System.Drawing.Size(752, 593);
    this.Controls.Add(this.toolbarNav);
    this.Controls.Add(this.pnlNavigation);
    this.Controls.Add(this.panel2);
    this.Controls.Add(this.noteToolbar1);
    this.Controls.Add(this.note2);
    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    this.Menu = this.mainMenu1;
    this.Name = "SharedNotes";
    this.Text = "SharedNotes";
    this.Load += new System.EventHandler(this.SharedNotes_Load);
    this.Paint += new System.Windows.Forms.PaintEventHandler(this.SharedNotes_Paint);
    this.Resize += new System.EventHandler(this.SharedNotes_Resize);
    this.Closing += new System.ComponentModel.CancelEventHandler(this.SharedNotes_Closing);
    this.panel2.ResumeLayout(false);
    ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
    ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
    ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).EndInit();
    this.pnlNavigation.ResumeLayout(false);
    this.tabControl1.ResumeLayout(false);
    this.tabPage1.ResumeLayout(false);
    this.tabPage2.ResumeLayout(false);
    this.ResumeLayout(false);

  }
		#endregion

		#region MAIN
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			Application.Run(new SharedNotes(args));
		}
		#endregion

		#region PACKET Handling
		/// <summary>
		/// Dispatches on the runtime type of sea.Data; a packet of any other type is ignored.
		/// </summary>
		public void HandleProcessPacket(object sender, SendEventArgs sea)
		{
			// Packets arrive on the connections' threads; the window's own thread draws them.
			if (InvokeRequired) {
				BeginInvoke(new SendEventHandler(HandleProcessPacket), new object[] {sender, sea});
				return;
			}
			if (sea.Data is InkDataPacket) {
				ProcessInkPacket((InkDataPacket) sea.Data);
			} else if (sea.Data is CutPacket) {
				ProcessCutPacket((CutPacket)sea.Data);
			} else if (sea.Data is DeleteStrokePacket) {
				ProcessDeletePacket((DeleteStrokePacket) sea.Data);
			} else if (sea.Data is MoveStrokePacket) {
				ProcessMovePacket((MoveStrokePacket) sea.Data);
			} else if (sea.Data is ColorPacket) {
				ProcessColorPacket((ColorPacket) sea.Data);
			}
		}
		
		/// <summary>
		/// Removes from the sender's Ink every live stroke that crosses the cut selection's
		/// bounding box and has as many points as one of the cut strokes. Strokes are matched by
		/// point count because only copies of the strokes travel. For example, cutting a 40-point
		/// stroke removes any 40-point stroke of that peer that touches the box.
		/// </summary>
		private void ProcessCutPacket(CutPacket cutPacket) {
			string ip = cutPacket.IpAddress;
			bool hasNewStroke = false;
			lock (clientsInk) {
				if ( clientsInk.ContainsKey(ip)) {
					Microsoft.Ink.Ink clientInk = (Microsoft.Ink.Ink) clientsInk[ip];
					
					ArrayList strokes = cutPacket.Strokes;
					Rectangle boundingBox = cutPacket.SelectionBoundingBox;

					foreach (ReconstructedStroke r in strokes) {
						foreach (Stroke s in clientInk.Strokes){
							if (!s.Deleted && s.GetRectangleIntersections(boundingBox).Length>0 && r.Points.Length == s.GetPoints().Length) {
								clientInk.DeleteStroke(s);
								clientInk.Strokes.Remove(s);
								hasNewStroke=true;
							}
						}
					}
				}
			}

			// The window repaints only when at least one stroke was removed.
			if (hasNewStroke) {
				this.Refresh();
			}
		}

		/// <summary>
		/// Replaces the sender's copies of a moved or recolored selection. First it deletes each
		/// live stroke that crosses the old bounding box and matches a sent stroke by point count
		/// (at most one deletion per stroke through the break). Then it creates new strokes from
		/// the sent points, color, width and mode.
		/// </summary>
		private void ProcessColorPacket(ColorPacket colorPacket) {
			string ip = colorPacket.IpAddress;
			bool hasNewStroke = false;
			lock (clientsInk) {
				if ( clientsInk.ContainsKey(ip)) {
					Microsoft.Ink.Ink clientInk = (Microsoft.Ink.Ink) clientsInk[ip];
					ArrayList strokes = colorPacket.Strokes;
					Rectangle boundingBox = colorPacket.SelectionBoundingBox;
					foreach (Stroke stroke in clientInk.Strokes){
						if(!stroke.Deleted && stroke.GetRectangleIntersections(boundingBox).Length>0) {
							foreach (ReconstructedStroke r in strokes) {
								if (r.Points.Length == stroke.GetPoints().Length) {
									Console.WriteLine("delete in move");
									clientInk.DeleteStroke(stroke);
									clientInk.Strokes.Remove(stroke);
									hasNewStroke=true;
									break;
								}
							}
						}
					}

					// The enumerator's items are cast to ReconstructedStroke, and each one becomes
					// a new stroke in the sender's Ink.
					IEnumerator en = colorPacket.Enumerator;
					while (en.MoveNext()) {
						ReconstructedStroke r = (ReconstructedStroke) en.Current;
						Stroke s = clientInk.CreateStroke(r.Points);
						s.DrawingAttributes.Color = r.Color;
						s.DrawingAttributes.Width = r.Width;
						// As in ProcessInkPacket, a highlighter stroke is drawn with MaskPen and a
						// width 200 above the sent width.
						if (r.Mode == SharedNotesInkMode.HighlighterMode){
							s.DrawingAttributes.RasterOperation = Microsoft.Ink.RasterOperation.MaskPen;
							s.DrawingAttributes.Width = s.DrawingAttributes.Width + 200;
						}
					}
					clientsInk[colorPacket.IpAddress]=clientInk;
				}
			}

			if (hasNewStroke) {
				this.Refresh();
			}
		}

		/// <summary>
		/// Applies a peer's eraser path twice, first to that peer's own Ink and then to "public",
		/// so erasing also reaches ink left by lost peers. StrokeErase mode removes whole strokes
		/// hit by any point. Any other mode cuts out the parts under an EraserSize square.
		/// </summary>
		private void ProcessDeletePacket(DeleteStrokePacket deletePacket) {
			string ip = deletePacket.IpAddress;
			
			if ( clientsInk.ContainsKey(ip)) {
				Microsoft.Ink.Ink clientInk = (Microsoft.Ink.Ink) this.clientsInk[ip];

				bool hasNewStroke = false;

				lock (clientInk) {
					ArrayList points = deletePacket.Data;
			

					// With PacketPropertyCount 2, the ints [10,20,30,40] become the points (10,20)
					// and (30,40).
					Point[] deletePoints = getPoints((int[]) points.ToArray(typeof(int)), deletePacket.PacketPropertyCount);

					if (deletePacket.EraserMode == InkOverlayEraserMode.StrokeErase) {
						hasNewStroke = ProcessStrokeDeletion(deletePoints, clientInk);
					} else {
						hasNewStroke = ProcessPointEraseDeletion(deletePoints, clientInk, deletePacket.EraserSize);
					}
			
					if (hasNewStroke) {
						this.Refresh();
					}
				}
			}

			// Hashtable.Contains is the same test as ContainsKey. The ClientsInk property returns
			// this same table.
			if (clientsInk.Contains("public")) {  
				Microsoft.Ink.Ink ink = (Microsoft.Ink.Ink) ClientsInk["public"];

				bool hasNewStroke = false;

				lock (ink) {
					ArrayList points = deletePacket.Data;


					Point[] deletePoints = getPoints((int[]) points.ToArray(typeof(int)), deletePacket.PacketPropertyCount);
					 
					if (deletePacket.EraserMode == InkOverlayEraserMode.StrokeErase) {
						hasNewStroke = ProcessStrokeDeletion(deletePoints, ink);
					} else {
						hasNewStroke = ProcessPointEraseDeletion(deletePoints, ink, deletePacket.EraserSize);
					}

					if (hasNewStroke) {
						this.Refresh();
					}
				}
			}
		}

		/// <summary>
		/// Hit-tests every eraser point with a radius of 150 ink units, the same 150 the
		/// constructor gives deleteDataPacket. Every stroke found is deleted, and the method
		/// returns true if any stroke was.
		/// </summary>
		private bool ProcessStrokeDeletion(Point[] points, Microsoft.Ink.Ink clientsInkCollection) {
			bool hasNewStroke = false;

			for (int i=0; i<points.Length; i++) {
				Strokes hitResult = clientsInkCollection.HitTest(points[i], 150);
				foreach (Stroke stroke in hitResult) {
					hasNewStroke = true;
					clientsInkCollection.DeleteStroke(stroke);
				}
			}
			return hasNewStroke;
		}
		
		/// <summary>
		/// Each point becomes the center of an eraserSize square. For example, point (1000,1000)
		/// with size 150 is offset by -75 to give the rectangle (925,925) of 150x150. Intersections
		/// are walked from last to first so that splitting off a later piece leaves the indices of
		/// earlier pieces valid. An index of -1 means the stroke starts or ends inside the
		/// rectangle. Equal begin and end indices of -1 mean the whole stroke is inside, so it is
		/// deleted. Other equal indices are skipped.
		/// </summary>
		private bool ProcessPointEraseDeletion(Point[] points, Microsoft.Ink.Ink clientsInkCollection, int eraserSize) {	
			bool hasNewStroke = false;
			try {
				for (int i=0; i<points.Length; i++) {
					Point p = points[i];					
					p.Offset(-eraserSize / 2, -eraserSize / 2);
					Rectangle eraserRect = new Rectangle(p, new Size(eraserSize, eraserSize));

					foreach (Stroke stroke in clientsInkCollection.Strokes) {
						StrokeIntersection[] sectResult = stroke.GetRectangleIntersections(eraserRect);

						for (int j=sectResult.Length-1; j>=0; j--) {
							float beginPoint, endPoint;
							beginPoint = sectResult[j].BeginIndex;
							endPoint = sectResult[j].EndIndex;

							if (beginPoint == endPoint)  {
								if (beginPoint != -1) {
									continue;
								}
								clientsInkCollection.DeleteStroke(stroke); 
								hasNewStroke = true;
								break;
							} else if (beginPoint > 0 && endPoint > 0) {
								// erasing in middle of stroke...
								stroke.Split(endPoint);
								// Splitting at the end index turns the part after the eraser into
								// its own stroke. Splitting the rest at the begin index then
								// returns the erased middle, which is deleted.
								clientsInkCollection.DeleteStroke(stroke.Split(beginPoint));		
								hasNewStroke = true;
							} else if ((beginPoint == 0 || beginPoint == -1) && endPoint > 0) {
								// The eraser covers the stroke's start: after the split at the end
								// index, the original stroke holds only the erased head and is
								// deleted, while the tail survives.
								stroke.Split(endPoint);
								clientsInkCollection.DeleteStroke(stroke);	
								hasNewStroke = true;
							} else if ((beginPoint > 0 && endPoint == stroke.GetPoints().Length-1) || (endPoint == -1)) {
								// The eraser covers the stroke's end: splitting at the begin index
								// returns the erased tail, which is deleted.
								clientsInkCollection.DeleteStroke(stroke.Split(beginPoint));		
								hasNewStroke = true;
							}
						} // for each hit			
					} // foreach stroke
				} // for each point
			} catch (Exception) {
				// An exception stops the remaining points and repaints the window. The return
				// value reports only the deletions made before the exception.
				this.Refresh();
			}
			return hasNewStroke;
		}

		private void ProcessMovePacket(MoveStrokePacket movePacket) {
		}

		/// <summary>
		/// Shows a peer's ink live. Each batch is drawn at once as 3-pixel red dots straight onto
		/// note2 and appended to that peer's pending list. When a packet marked IsEnd arrives, the
		/// whole list becomes one stroke in the peer's Ink, and Refresh repaints over the dots with
		/// the real stroke.
		/// </summary>
		private void ProcessInkPacket(InkDataPacket packet) {
			IEnumerator enumerator = packet.Data.GetEnumerator();
			
			myGraphics=note2.CreateGraphics();
			ArrayList pendingPoints;
			if (!pendingInk.ContainsKey(packet.IpAddress)) {
				pendingPoints=new ArrayList();
				pendingInk.Add(packet.IpAddress, pendingPoints);
			} else {
				pendingPoints= (ArrayList) pendingInk[packet.IpAddress];
			}
			int propertyCount = packet.PacketPropertyCount;
			while (enumerator.MoveNext()) {
				int[] data = (int[]) enumerator.Current;
				pendingPoints.AddRange(data);
				lock(this) {
					// The bound stops before an incomplete trailing packet. For example, 7 ints
					// with a property count of 2 draw 3 dots and leave out the 7th int. Only the
					// first two ints of each packet are used, as x and y.
					for(int i=0; i<data.Length-(propertyCount-1); i+=propertyCount) {
						Point p=new Point(data[i], data[i+1]);
						// staticRenderer converts ink space to pixels, so the dots use the same
						// offset as the peers' finished ink.
						staticRenderer.InkSpaceToPixel(myGraphics, ref p);
						myGraphics.FillEllipse(Brushes.Red, p.X, p.Y, 3, 3);    
					}
				}
			}
			myGraphics.Dispose();
			pendingInk[packet.IpAddress]=pendingPoints;

			if (packet.IsEnd) {
				lock (clientsInk) {
					ArrayList points = (ArrayList) pendingInk[packet.IpAddress];

				
					// The sender's own property count is used to step through the accumulated
					// ints.
					Point[] mPoints=getPoints((int[]) points.ToArray(typeof(int)), packet.PacketPropertyCount);

					Microsoft.Ink.Ink clientsInkCollection;
					if (clientsInk.ContainsKey(packet.IpAddress)) {
						clientsInkCollection = (Microsoft.Ink.Ink) clientsInk[packet.IpAddress];
					} else {
						clientsInkCollection = new Microsoft.Ink.Ink();
						clientsInk.Add(packet.IpAddress, clientsInkCollection);
					}
					lock(clientsInkCollection) {	
						Microsoft.Ink.Stroke s = clientsInkCollection.CreateStroke(mPoints);
						s.DrawingAttributes.Width = packet.Width;
						s.DrawingAttributes.Color = packet.Color;
						if (packet.Mode == SharedNotesInkMode.HighlighterMode){
							s.DrawingAttributes.RasterOperation = Microsoft.Ink.RasterOperation.MaskPen;
							s.DrawingAttributes.Width = s.DrawingAttributes.Width + 200;
						}
					}
					clientsInk[packet.IpAddress]=clientsInkCollection;
 
					// Dropping the pending entry makes the next packet from this IP start a new
					// stroke.
					pendingInk.Remove(packet.IpAddress);
				}
				this.Refresh();
			}
		}

		/// <summary>
		/// An endless loop on the background thread. Each pass flushes buffered ink points as a
		/// partial stroke and sends the buffered eraser path. It also applies that eraser path
		/// locally to "public", since lost peers' ink is not part of note2. Last, it sends the
		/// selection change if one is marked unsent.
		/// </summary>
		public void SendingThreadStart() {
            
			while (true) {
				Thread.Sleep(SEND_THREAD_SLEEP_LENGTH);
				
				lock (inkDataPacket) {				
					if (!inkDataPacket.isEmpty) {
						connectionManager.send(inkDataPacket);
						inkDataPacket.clearPacket();
					}
				}
				
				lock (deleteDataPacket) {
					if (deleteDataPacket.Data.Count > 0){
						connectionManager.send(deleteDataPacket);
						Microsoft.Ink.Ink clientsInkCollection = (Microsoft.Ink.Ink) clientsInk["public"];
						if (clientsInkCollection != null) {
							// Invoke blocks while the window thread does the erasing, and this
							// thread still holds the lock on deleteDataPacket. The points erased
							// are therefore the ones just sent, and they are cleared only
							// afterwards.
							Invoke((MethodInvoker) delegate {
							lock(clientsInkCollection) {
								ArrayList points = deleteDataPacket.Data;
			

								Point[] deletePoints = getPoints((int[]) points.ToArray(typeof(int)), deleteDataPacket.PacketPropertyCount);

								bool hasNewStroke = false;
								if (deleteDataPacket.EraserMode == InkOverlayEraserMode.StrokeErase) {
									hasNewStroke = ProcessStrokeDeletion(deletePoints, clientsInkCollection);
								} else {
									hasNewStroke = ProcessPointEraseDeletion(deletePoints, clientsInkCollection, deleteDataPacket.EraserSize);
								}
			
								if (hasNewStroke) {
									this.Refresh();
								}
							}
							});
						}
						deleteDataPacket.clearPacket();
					}
				}

				lock (colorPacket) {
					// note2_SelectionChanged sets IsSent to false; setting it back to true here
					// sends each change once.
					if (!colorPacket.IsSent) {
						connectionManager.send(colorPacket);
						colorPacket.IsSent = true;
					}
				}
			}
		}
        
		#endregion ============  END PACKET HANDLING

		#region =================== EVENT H A N D L E R S ======================

		private void note2_Enter(object sender, System.EventArgs e)
		{
			noteToolbar1.CommandTarget=note2;
		}

		#region NOTE EVENT HANDLERS

		/// <summary>
		/// Starts a stroke or eraser path; nothing is recorded while navigating. For pen and
		/// highlighter, width, color and mode are taken at pen-down for the whole stroke. IsEnd is
		/// cleared, so points flushed by the sending thread before pen-up go out as partial
		/// strokes.
		/// </summary>
		private void note2_sharedNotes_StylusDown(object sender, StylusDataBase e)
		{
			if ( inkMode == InkMode.NAV_MODE || inkMode == InkMode.SELECT_NAV_MODE) {
				return;
			}
			StylusMode mode = noteToolbar1.StylusState.StylusMode;

			if (mode is EraserMode) {
				deleteDataPacket.addPacket(e.GetData());
			} else if (mode is PenMode || mode is HighlighterMode) {
				lock(inkDataPacket) {
					inkDataPacket.IsEnd = false;
					inkDataPacket.Width = note2.InkWidth;
					inkDataPacket.Color = mode is HighlighterMode ? note2.HighlightColor : note2.InkColor;
					inkDataPacket.Mode = mode is HighlighterMode ? SharedNotesInkMode.HighlighterMode : SharedNotesInkMode.PenMode;
					inkDataPacket.addPacket(e.GetData());
				}
			}
		}

		/// <summary>
		/// In SELECT_NAV_MODE with a non-empty selection, pen motion only drives selectionScroll,
		/// using its first two ints as the point, and nothing is sent. With an empty selection the
		/// input falls through and is sent as in draw mode.
		/// </summary>
		private void note2_sharedNotes_Packets(object sender, StylusDataBase e)
		{
			if(inkMode == InkMode.NAV_MODE) {
				return;
			}
			
			if(inkMode == InkMode.SELECT_NAV_MODE) {
				if(!note2.Selection.IsEmpty) {
					selectionScroll(new Point(e.GetData()[0], e.GetData()[1]));
					return;
				}
			}

			StylusMode mode = noteToolbar1.StylusState.StylusMode;
			if (mode is EraserMode) {
				deleteDataPacket.addPacket(e.GetData());
			}else if (mode is PenMode || mode is HighlighterMode) {
				inkDataPacket.addPacket(e.GetData());
			} 
		}

		/// <summary>
		/// The final packet sets IsEnd and is sent at once so that the peer can close the stroke.
		/// Clearing it under the same lock keeps the sending thread from sending those points
		/// again.
		/// </summary>
		private void note2_sharedNotes_StylusUp(object sender, StylusDataBase e)
		{
			if ( inkMode == InkMode.NAV_MODE || inkMode == InkMode.SELECT_NAV_MODE) {
				return;
			}
			StylusMode mode = noteToolbar1.StylusState.StylusMode;
			
			if (mode is EraserMode) {
				deleteDataPacket.addPacket(e.GetData());
			} else if (mode is PenMode || mode is HighlighterMode) {
				lock(inkDataPacket) {
					inkDataPacket.addPacket(e.GetData());
					inkDataPacket.IsEnd=true;
					connectionManager.send(inkDataPacket);

					inkDataPacket.clearPacket();
				}
			}
		}
		/// <summary>
		/// Splits the status bar into three equal panels; for example, a width of 752 gives 250
		/// each.
		/// </summary>
		private void SharedNotes_Paint(object sender, PaintEventArgs e)
		{
			int width = this.Width;
			statusBarPanel1.Width = width/3;
			statusBarPanel2.Width = statusBarPanel1.Width;
			statusBarPanel3.Width = statusBarPanel1.Width;
		}

		/// <summary>
		/// Draws each Ink in clientsInk, "public" included, unless its key is in filteredIPs. A
		/// failure is shown in a message box instead of ending the paint.
		/// </summary>
		private void note2_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			
			lock (clientsInk) {
				try {
					IDictionaryEnumerator en = clientsInk.GetEnumerator();
					while (en.MoveNext()){
						DictionaryEntry entry = (DictionaryEntry) en.Current;
						if (!filteredIPs.Contains((string) entry.Key)) {
							Microsoft.Ink.Ink clientsInkCollection = (Microsoft.Ink.Ink) entry.Value;
							staticRenderer.Draw(e.Graphics, clientsInkCollection.Strokes);
						} 
					}
				} catch (Exception exception) {
					MessageBox.Show(exception.Message);
				}
			}	
		}
#endregion
		#region MENU EVENT HANDLERS
		/// <summary>
		/// The name "Document1" means no file has been chosen yet, so the dialog is shown;
		/// otherwise the file at documentName is overwritten. To save peer ink as well, note2.Ink
		/// is swapped for the merged copy from getAllInk only for Document.Save. The finally block
		/// restores both the ink and the scroll position.
		/// </summary>
		private void miSave_Click(object sender, System.EventArgs e)
		{
			System.IO.Stream saveStream =null;
			saveFileDialog1.Filter = "SharedNotes files (*.sn)|*.sn";
			saveFileDialog1.FileName = documentName;
			saveFileDialog1.RestoreDirectory = true ;

			Microsoft.Ink.Ink inkOld=note2.Ink;
			Microsoft.Ink.Ink getAllInkData=getAllInk();
			Point oldScrollPosition = note2.ScrollPosition;
			
			try {
				if (documentName.Equals("Document1")) {
					if(saveFileDialog1.ShowDialog() == DialogResult.OK ) {
						documentName  = saveFileDialog1.FileName;
						if((saveStream = saveFileDialog1.OpenFile()) != null) {
						
						}
					} 
				} else {
					saveStream = new System.IO.FileStream(documentName, FileMode.Create);
				}

				if (saveStream != null) {
					note2.Ink=getAllInkData;
					note2.Document.Save(saveStream);
					note2.Modified = false;
				}
				
			} catch(Exception ex) {
				MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
			}finally {
				note2.Ink=inkOld;
				if (saveStream != null) {
					try {
						saveStream.Close();
					} catch(IOException) {
						// after a failed save, shown above, closing fails to write the rest as well
					}
				}

				moveScrollPositionTo(oldScrollPosition);
			}
		}

		/// <summary>
		/// A loaded document brings its own Ink, so InkAdded and InkDeleted are attached to it
		/// again to keep the mini map up to date.
		/// </summary>
		private void miOpen_Click(object sender, System.EventArgs e)
		{
			System.IO.Stream fileStream =null;

			openFileDialog1.InitialDirectory ="c:\\" ;
			openFileDialog1.Filter =  "SharedNotes files (*.sn)|*.sn";
			openFileDialog1.RestoreDirectory = true ;
			

			if(openFileDialog1.ShowDialog() == DialogResult.OK ) {
				if((fileStream = openFileDialog1.OpenFile()) != null) {
					try {
						Agilix.Ink.Note.Document doc = new Agilix.Ink.Note.Document();
						doc.Load(fileStream);
						documentName=openFileDialog1.FileName;
						note2.Document = doc;
						note2.Ink.InkAdded += new StrokesEventHandler(Ink_InkAdded);
						note2.Ink.InkDeleted += new StrokesEventHandler(Ink_InkDeleted);
						note2.Modified = false;
					} catch(Exception ex) {
						MessageBox.Show(this, "Unable to open file: \n" + ex.Message, "Error opening file", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}finally {
						fileStream.Close();
					}
				}
			}

			// After any open attempt, the view is moved through moveScrollPositionTo, so the
			// peers' renderer moves with it.
			moveScrollPositionTo(new Point(-500000, -500000));

		}

		public Agilix.Ink.Note.Note Note2 
		{
			get {
				return note2;
			}
		}

		public Microsoft.Ink.Renderer StaticRenderer
		{
			get {
				return staticRenderer;
			}
		}

		public System.Windows.Forms.Panel PnlNavigation
		{
			get {
				return pnlNavigation;
			}
		}

		public Agilix.Ink.Note.NoteToolbar NoteToolbar1
		{
			get {
				return noteToolbar1;
			}
		}

		public System.Windows.Forms.StatusBarPanel StatusBarPanel2 {
			get {
				return statusBarPanel2;
			}
			set {
				statusBarPanel2=value;
			}
		}
		#endregion

		/// <summary>
		/// Builds a new Ink from a clone of the local ink plus a copy of every peer stroke,
		/// "public" included, so a saved file holds the whole session. Peer strokes are rebuilt
		/// from their points, and only the points and drawing attributes carry over.
		/// </summary>
		public Microsoft.Ink.Ink getAllInk() {
			Microsoft.Ink.Ink allInk=note2.Ink.Clone();
			lock(clientsInk) {
				IDictionaryEnumerator clientInkEnumerator=clientsInk.GetEnumerator();
				while(clientInkEnumerator.MoveNext()) {
					DictionaryEntry entry=(DictionaryEntry) clientInkEnumerator.Current;
					Microsoft.Ink.Ink clientInk=(Microsoft.Ink.Ink) entry.Value;
					foreach(Stroke clientStroke in clientInk.Strokes) {
						Stroke newStroke=allInk.CreateStroke(clientStroke.GetPoints());
						newStroke.DrawingAttributes=clientStroke.DrawingAttributes;
					}
				}
			}

			return allInk;
		}
		public System.Windows.Forms.StatusBar StatusBar1 
		{
			get {
				return statusBar1;
			}
		}

		/// <summary>
		/// Loads a file named on the command line. Any failure is swallowed and leaves the note as
		/// it was.
		/// </summary>
		private void openFile(string pathFileName) 
		{
			System.IO.FileStream fileStream =null;
			try {
				fileStream = new System.IO.FileStream(pathFileName, FileMode.Open);
				Agilix.Ink.Note.Document doc = new Agilix.Ink.Note.Document();
				doc.Load(fileStream);
				note2.Document = doc;
				note2.Modified = false;
			} catch(Exception) {
					
			} finally {
				if (fileStream != null) {
					fileStream.Close();
				}
			}
					
		}
		


		#endregion

		private void SharedNotes_Load(object sender, System.EventArgs e)
		{
					
		}

		private void menuItem9_Click(object sender, System.EventArgs e)
		{
		}

		private void noteToolbar1_Load(object sender, System.EventArgs e)
		{
		
		}

		private void navigateInit(){



			note2.Cursor = System.Windows.Forms.Cursors.NoMove2D; 


		}

		/// <summary>
		/// Every mouse-down records the drag start point whatever the mode; only left-button moves
		/// in NAV_MODE use it.
		/// </summary>
		private void note2_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			navigateStart(new Point(e.X,e.Y), true);
		}

		private void note2_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(  e.Button == System.Windows.Forms.MouseButtons.Left  && inkMode== InkMode.NAV_MODE ){
				navigateStart(new Point(e.X,e.Y), false);
			}
		}

		/// <summary>
		/// Choosing any tool leaves navigation: the button is released, transparency is turned off
		/// and the ink color saved on entry is restored.
		/// </summary>
		private void StylusState_ModeChanged(object sender, System.EventArgs e) {
			if ( inkMode == InkMode.NAV_MODE || inkMode == InkMode.SELECT_NAV_MODE) {
				toolbarNav.Buttons[0].Pushed=false;
				inkMode = InkMode.DRAW_MODE;
				note2.Transparency=false;
				note2.InkColor=oldColor;
			}
		}


		/// <summary>
		/// Enters NAV_MODE from draw or select-navigate mode; a click while already navigating
		/// changes nothing. Only StylusState_ModeChanged leaves this mode.
		/// </summary>
		private void toolbarNav_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
			if(e.Button.ToolTipText.Equals("Navigation")){
				if(inkMode == InkMode.DRAW_MODE ||inkMode == InkMode.SELECT_NAV_MODE){
					note2.StylusMode=new NavigationMode();
					inkMode=InkMode.NAV_MODE;
					note2.SelectNone();
					oldColor = note2.InkColor;
					note2.Transparency=true;
					e.Button.Pushed=true;
				}				
			}
		}

		/// <summary>
		/// Every propertyCount ints give one point, x then y.
		/// </summary>
		private Point[] getPoints(int[] data, int propertyCount) {
			Point[] points = new Point[data.Length / propertyCount];
			for (int i = 0; i < points.Length; i++) {
				points[i] = new Point(data[i * propertyCount], data[i * propertyCount + 1]);
			}
			return points;
		}

		/// <summary>
		/// Scrolls the note, and the peers' ink drawn by staticRenderer with it.
		/// </summary>
		public void moveScrollPositionTo(Point p) {
			staticRenderer.Move(p.X - note2.ScrollPosition.X, p.Y - note2.ScrollPosition.Y);
			note2.ScrollPosition = p;
		}

		/// <summary>
		/// Scrolls the note by the mouse's movement since the last point; start only takes the point.
		/// </summary>
		private void navigateStart(Point p, bool start) {
			// Both pixel points are converted to ink space, so the view moves by the drag distance
			// at the current zoom. For example, if 10 pixels map to 260 ink units, a 10-pixel drag
			// to the right adds 260 to ScrollPosition.X.
			if (!start) {
				Point from = ptStart, to = p;
				Graphics g = note2.CreateGraphics();
				staticRenderer.PixelToInkSpace(g, ref from);
				staticRenderer.PixelToInkSpace(g, ref to);
				g.Dispose();
				moveScrollPositionTo(new Point(note2.ScrollPosition.X + to.X - from.X, note2.ScrollPosition.Y + to.Y - from.Y));
			}
			ptStart = p;
		}

		/// <summary>
		/// Converts the corners of the drawing area (below the toolbar, above the status bar, left
		/// of the navigation panel) into ink space to get its width and height. The code takes
		/// -ScrollPosition as the top-left edge. For example, with ScrollPosition.X of -10000 and a
		/// pen moving left at x 11500, the test 11500 &lt; 12000 passes, so ScrollPosition.X
		/// becomes -9800. X and Y are checked separately, so a diagonal drag can step both.
		/// </summary>
		private void selectionScroll(Point newP) {
			Point oldStart = new Point(0, noteToolbar1.Height), oldEnd = new Point(oldStart.X+note2.Width-pnlNavigation.Width , note2.Height-statusBar1.Height);
			Graphics g = note2.CreateGraphics();
			staticRenderer.PixelToInkSpace(g, ref oldStart);
			staticRenderer.PixelToInkSpace(g, ref oldEnd);
			g.Dispose();
			int xLength = oldEnd.X - oldStart.X;
			int yLength = oldEnd.Y - oldStart.Y;
			if (newP.X < -note2.ScrollPosition.X + 2000 && oldPoint.X > newP.X) {
				moveScrollPositionTo(new Point(note2.ScrollPosition.X+200, note2.ScrollPosition.Y));
				oldPoint = newP;
				refresh++;
			} else if (newP.X > -note2.ScrollPosition.X + xLength-2000 && oldPoint.X < newP.X) {
				moveScrollPositionTo(new Point(note2.ScrollPosition.X-200, note2.ScrollPosition.Y));
				oldPoint = newP;
				refresh++;
			}
			if (newP.Y < -note2.ScrollPosition.Y + 2000 && oldPoint.Y > newP.Y) {
				moveScrollPositionTo(new Point(note2.ScrollPosition.X, note2.ScrollPosition.Y+200));
				oldPoint = newP;
				refresh++;
			} else if (newP.Y > -note2.ScrollPosition.Y + yLength - 2000 && oldPoint.Y < newP.Y) {
				moveScrollPositionTo(new Point(note2.ScrollPosition.X, note2.ScrollPosition.Y-200));
				oldPoint = newP;
				refresh++;
			}
			
			if (refresh > 5) {
				this.Refresh();
				refresh=0;
			}
		}

		/// <summary>
		/// Only text that parses as an IP address reaches connect. The title shows the address
		/// after connect returns.
		/// </summary>
		private void miJoinSession_Click(object sender, System.EventArgs e) {
			clientConnect.ShowDialog();

			if(clientConnect.DialogResult==DialogResult.OK){
				
				string ip=clientConnect.txtIPAddress.Text;
				IPAddress add=null;

				try{
					add=IPAddress.Parse(ip);
				} catch{
					MessageBox.Show(this, "Invalid IP");
					return;
				}			
				
				connectionManager.connect(add);
				this.Text = "SharedNotes: Connected to " + add.ToString();
			}
		}

		private void connectionManager_ConnectionChanged(object sender, Hashtable clients) {
			if (InvokeRequired) {
				// The call is moved to the window thread with a clone of the table, so later
				// changes inside the connection manager do not alter the copy the lists are built
				// from.
				BeginInvoke(new ConnectionChangeEventHandler(connectionManager_ConnectionChanged), new object[] {sender, clients.Clone()});
				return;
			}
			try {
				lock (clientsNameToIP) {
					clientsNameToIP = clients;
					// Both user lists are rebuilt from the table's keys, and every privacy box
					// starts unchecked.
					listUsers.Clear();               
					listUsers.SmallImageList = imageList;
					listUsersPrivacy.Items.Clear();

					IDictionaryEnumerator en = clients.GetEnumerator();
                
					while (en.MoveNext()){
						DictionaryEntry de=(DictionaryEntry) en.Current;
						listUsers.Items.Add(((string) de.Key), 0);
						listUsersPrivacy.Items.Add((string) de.Key, false);
					}
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Keeps a lost peer's strokes visible and savable by moving them into "public". They are
		/// appended one by one when "public" exists; otherwise the whole Ink is cloned as the new
		/// "public". An IP with no Ink returns early, and the Hashtable indexer yields null for it.
		/// </summary>
		private void connectionManager_ConnectionLost(object sender, string clientIP) {
			lock (clientsInk) {
				Microsoft.Ink.Ink clientInk=(Microsoft.Ink.Ink) clientsInk[clientIP], ink;
				if(clientInk==null){
					Console.WriteLine("NeighborsInk is null!!");
					return;
				}
				if(clientsInk.ContainsKey("public")){
					ink=(Microsoft.Ink.Ink) clientsInk["public"];
					foreach(Microsoft.Ink.Stroke s in clientInk.Strokes){
						Microsoft.Ink.Stroke t=ink.CreateStroke(s.GetPoints());
						t.DrawingAttributes=s.DrawingAttributes;
					}
				} else {
					clientsInk["public"]=clientInk.Clone();
				}
				clientsInk.Remove(clientIP);
			}
		}

		/// <summary>
		/// Checking a user hides that peer's ink by adding the peer's IP to filteredIPs, and
		/// unchecking removes it. The repaint applies the change.
		/// </summary>
		private void listUsersPrivacy_ItemCheck(object sender, ItemCheckEventArgs e) {
			string userName = (string) listUsersPrivacy.Items[e.Index];
			if(e.NewValue==CheckState.Checked){

				if(clientsNameToIP.ContainsKey(userName)){
					filteredIPs.Add(clientsNameToIP[userName]);

				}
			}else{
				filteredIPs.Remove(clientsNameToIP[userName]);
			}
			this.Refresh();
		}

		private void note2_SelectionChanging(object sender, Agilix.Ink.SelectionEventArgs e)
		{
			// a new selection has not been moved from anywhere
			oldBoundingBox = Rectangle.Empty;
		}

		/// <summary>
		/// Runs after a selection is made or its strokes are moved or restyled, and switches to
		/// SELECT_NAV_MODE. If the last change was already sent, a new one is opened. Its box is
		/// where peers still hold the strokes: oldBoundingBox after a move, or the current bounds
		/// for a fresh selection. If the last change is still unsent, its box is kept, because
		/// peers have not moved their copies yet. The stroke list always holds the current state of
		/// each selected stroke.
		/// </summary>
		private void note2_SelectionChanged(object sender, Agilix.Ink.SelectionEventArgs e)
		{
			if (inkMode == InkMode.NAV_MODE || note2.Selection.IsEmpty) {
				return;
			}

			inkMode = InkMode.SELECT_NAV_MODE;
			
			lock(colorPacket) {
				if (colorPacket.IsSent) {
					if (!this.oldBoundingBox.IsEmpty) {
						colorPacket.SelectionBoundingBox = oldBoundingBox;
					} else {
						colorPacket.SelectionBoundingBox = note2.SelectionBoundingBox;
					}
					colorPacket.IsSent=false;
				}
				colorPacket.clearReconstructedStrokes();
				Strokes selected = ((StrokeSelection) note2.Selection).GetStrokes();
				foreach (Stroke stroke in selected) {
					SharedNotesInkMode mode = SharedNotesInkMode.PenMode;
					// MaskPen marks a highlighter stroke, the same raster operation incoming
					// highlighter strokes receive.
					if (stroke.DrawingAttributes.RasterOperation == Microsoft.Ink.RasterOperation.MaskPen){
						mode=SharedNotesInkMode.HighlighterMode;
					}
					ReconstructedStroke s = new ReconstructedStroke(stroke.GetPoints(), (int) stroke.DrawingAttributes.Width, stroke.DrawingAttributes.Color, mode);
					colorPacket.addReconstructedStroke(s);
				}
			}

			// Remembers the current bounds as the old position for the next change.
			oldBoundingBox = note2.SelectionBoundingBox;
			miniMap.Refresh();
		}

		private void note2_StrokesMoved(object sender, Agilix.Ink.StrokeSelectionEventArgs e)
		{
		}

		/// <summary>
		/// Called both from the menu and from Closing. It offers to save when the note is modified
		/// or any peer ink exists. Cancel sets Cancel when called from Closing; from the menu it
		/// only returns.
		/// </summary>
		private void miExit_Click(object sender, System.EventArgs e) {
			if(note2.Modified == true || clientsInk.Count>0)
			{
				DialogResult dr = MessageBox.Show("Do you want to save this session?", "SharedNotes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
				if(dr == DialogResult.Yes)
				{
					miSave_Click(sender, e);
				}
				else if(dr == DialogResult.Cancel)
				{
					if(e is CancelEventArgs) {
						((CancelEventArgs) e).Cancel=true;
					}
					return;
				}
			}
			// The window closes now: the closing that Application.Exit raises asks no more.
			this.Closing -= new System.ComponentModel.CancelEventHandler(this.SharedNotes_Closing);
			// When called from Closing the window is already closing, so Application.Exit is
			// called only from the menu.
			if (!(e is CancelEventArgs)) {
				Application.Exit(); 
			}
		}
		
		private void miSaveAs_Click(object sender, System.EventArgs e) {
			// Resetting the name to "Document1" makes miSave_Click show the dialog. The old name
			// comes back if the dialog leaves the name unchanged.
			string oldName = documentName;
			documentName  = "Document1";
			miSave_Click(sender,  e);
			if (documentName.Equals("Document1")) {
				documentName = oldName;
			}
		}

		private void SharedNotes_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			miExit_Click(sender, e);
		}

		private void miCopy_Click(object sender, System.EventArgs e) {
			note2.ExecuteCommand(new CopyCommand());
		}

		/// <summary>
		/// The selection's strokes and bounds are packed before CutCommand removes them, because
		/// the selection is gone afterwards. Peers then drop their copies through ProcessCutPacket.
		/// </summary>
		private void miCut_Click(object sender, System.EventArgs e) {
			if (!note2.Selection.IsEmpty){
				CutPacket cutPacket = new CutPacket(connectionManager.getLocalIP().ToString(), note2.SelectionBoundingBox);
				Strokes selected = ((StrokeSelection) note2.Selection).GetStrokes();
				foreach (Stroke stroke in selected) {
					SharedNotesInkMode mode = SharedNotesInkMode.PenMode;
					if (stroke.DrawingAttributes.RasterOperation == Microsoft.Ink.RasterOperation.MaskPen){
						mode=SharedNotesInkMode.HighlighterMode;
					}
					ReconstructedStroke s = new ReconstructedStroke(stroke.GetPoints(), (int) stroke.DrawingAttributes.Width, stroke.DrawingAttributes.Color, mode);
					cutPacket.addReconstructedStroke(s);
				}

				note2.ExecuteCommand(new CutCommand());
				connectionManager.send(cutPacket);
			}
		}

		/// <summary>
		/// Sends each pasted stroke as one complete ink packet using the stroke's own packet
		/// layout. For example, 300 ints over 100 packets gives a packet size of 3, and the
		/// receiver takes ints 0 and 1 of each packet as x and y. A stroke with Transparency 255 is
		/// not sent.
		/// </summary>
		private void miPaste_Click(object sender, System.EventArgs e) {
			note2.SelectNone();
			note2.ExecuteCommand(new PasteCommand());
 
			Strokes selected = ((StrokeSelection) note2.Selection).GetStrokes();
			foreach (Stroke stroke in selected) {
				if (stroke.DrawingAttributes.Transparency != 255) {
					int[] addIntegers = stroke.GetPacketData();
					int packetSize = addIntegers.Length/stroke.PacketCount;
					InkDataPacket packet = new InkDataPacket(connectionManager.getLocalIP().ToString(), (int) stroke.DrawingAttributes.Width, stroke.DrawingAttributes.Color,packetSize);
					packet.addPacket(addIntegers);
					packet.IsEnd=true;
					if (stroke.DrawingAttributes.RasterOperation == Microsoft.Ink.RasterOperation.MaskPen){
						packet.Mode=SharedNotesInkMode.HighlighterMode;
					}
					connectionManager.send(packet);
				}
			}
		}
		private void b_zoomin_Click(object sender, System.EventArgs e)
		{
			miniMap.zoomin();
		}

		private void b_zoomout_Click(object sender, System.EventArgs e)
		{
			miniMap.zoomout();
		}
		


		/// <summary>
		/// Returns the same Hashtable that the methods above lock while they read or change it.
		/// </summary>
		public Hashtable ClientsInk {
			get {
				return clientsInk;
			}
		}

		/// <summary>
		/// The mini map refreshes whenever ink is added or deleted, the window is resized or note2
		/// is invalidated.
		/// </summary>
		private void Ink_InkAdded(object sender, Microsoft.Ink.StrokesEventArgs e) {
			miniMap.Refresh();
		}

		private void SharedNotes_Resize(object sender, System.EventArgs e) {
			miniMap.Refresh();
		}

		private void note2_Invalidated(object sender, System.Windows.Forms.InvalidateEventArgs e) {
			miniMap.Refresh();
		}

		private void Ink_InkDeleted(object sender, Microsoft.Ink.StrokesEventArgs e) {
			miniMap.Refresh();
		}

		/// <summary>
		/// Delete and Backspace with a selection send a CutPacket so peers remove their copies;
		/// this handler does not remove the strokes locally.
		/// </summary>
		private void note2_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back) {
				if (note2.Selection.IsEmpty) {	
					return;
				}

				CutPacket cutPacket = new CutPacket(connectionManager.getLocalIP().ToString(), note2.SelectionBoundingBox);
				Strokes selected = ((StrokeSelection) note2.Selection).GetStrokes();
				foreach (Stroke stroke in selected) {
					SharedNotesInkMode mode = SharedNotesInkMode.PenMode;
					if (stroke.DrawingAttributes.RasterOperation == Microsoft.Ink.RasterOperation.MaskPen){
						mode=SharedNotesInkMode.HighlighterMode;
					}
					ReconstructedStroke s = new ReconstructedStroke(stroke.GetPoints(), (int) stroke.DrawingAttributes.Width, stroke.DrawingAttributes.Color, mode);
					cutPacket.addReconstructedStroke(s);
				}
				connectionManager.send(cutPacket);
			}
		}

		private void miHelp2_Click(object sender, System.EventArgs e)
		{

			// Starts the help file found next to the executable through the shell.
			string pathAddress = Application.StartupPath;
			System.Diagnostics.Process.Start(pathAddress + "\\SharedNotes.hlp");
		}
	}
}
