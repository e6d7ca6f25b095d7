// Stand-in for Agilix.Ink.Note (the ink note control, its toolbar and document), which no
// package registry serves. The Note collects strokes from the mouse and raises its Overlay's
// stylus events; the NoteToolbar picks the tool; the Document loads and saves the ink.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Microsoft.Ink;

namespace Agilix.Ink.Note
{
	public class Note : Control
	{
		/// <summary>The eraser's reach, in ink units: as far as a peer's stroke erase reaches.</summary>
		internal const float EraserRadius = 150;

		/// <summary>The strokes Copy and Cut took, shared by the notes of the process.</summary>
		internal static Strokes Clipboard;

		private Overlay overlay = new Overlay();
		private Document document = new Document();
		private Renderer renderer = new Renderer();
		private Point scrollPosition;
		private StylusMode stylusMode = new PenMode();
		private StrokeSelection selection = new StrokeSelection();
		private Color highlightColor = Color.Yellow;
		private bool modified;
		private ArrayList points;
		private Point dragLast;
		private bool movingSelection;

		public event SelectionEventHandler SelectionChanging;
		public event SelectionEventHandler SelectionChanged;
		public event StrokeSelectionEventHandler StrokesMoved;

		public Note() {
			SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
			// The view starts in the middle of the page, where SharedNotes' Open returns it.
			ScrollPosition = new Point(-500000, -500000);
		}

		public Overlay Overlay {
			get { return overlay; }
		}
		public Document Document {
			get { return document; }
			set {
				document = value;
				selection = new StrokeSelection();
				Invalidate();
			}
		}
		public Microsoft.Ink.Ink Ink {
			get { return document.Ink; }
			set {
				document.Ink = value;
				Invalidate();
			}
		}
		/// <summary>True once the ink changes.</summary>
		public bool Modified {
			get { return modified; }
			set { modified = value; }
		}
		/// <summary>Added to ink space to give the view, in ink units.</summary>
		public Point ScrollPosition {
			get { return scrollPosition; }
			set {
				renderer.Move(value.X - scrollPosition.X, value.Y - scrollPosition.Y);
				scrollPosition = value;
				Invalidate();
			}
		}
		public StylusMode StylusMode {
			get { return stylusMode; }
			set {
				stylusMode = value;
				selection = new StrokeSelection();
				Invalidate();
			}
		}
		public Color HighlightColor {
			get { return highlightColor; }
			set { highlightColor = value; }
		}
		public StrokeSelection Selection {
			get { return selection; }
		}
		/// <summary>In ink space; empty when nothing is selected.</summary>
		public Rectangle SelectionBoundingBox {
			get {
				Rectangle box = Rectangle.Empty;
				foreach (Stroke stroke in selection.GetStrokes()) {
					box = box.IsEmpty ? stroke.GetBoundingBox() : Rectangle.Union(box, stroke.GetBoundingBox());
				}
				return box;
			}
		}
		public void SelectNone() {
			selection = new StrokeSelection();
			Invalidate();
		}
		public void ExecuteCommand(Command command) {
			command.Execute(this);
			Invalidate();
		}

		private Point ToInk(Point pixel) {
			using (Graphics g = CreateGraphics()) {
				renderer.PixelToInkSpace(g, ref pixel);
			}
			return pixel;
		}
		private Point ToPixel(Graphics g, Point ink) {
			renderer.InkSpaceToPixel(g, ref ink);
			return ink;
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			Focus();
			if (e.Button != MouseButtons.Left) {
				return;
			}
			Point p = ToInk(new Point(e.X, e.Y));
			points = new ArrayList();
			points.Add(p);
			dragLast = p;
			overlay.OnStylusDown(new int[] { p.X, p.Y });
			movingSelection = stylusMode is SelectMode && SelectionBoundingBox.Contains(p);
			if (stylusMode is EraserMode) {
				Erase(p);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			if (points == null) {
				return;
			}
			Point p = ToInk(new Point(e.X, e.Y));
			points.Add(p);
			overlay.OnPackets(new int[] { p.X, p.Y });
			Act(p);
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			if (points == null) {
				return;
			}
			Point p = ToInk(new Point(e.X, e.Y));
			points.Add(p);
			overlay.OnStylusUp(new int[] { p.X, p.Y });
			Act(p);
			Point[] drawn = (Point[]) points.ToArray(typeof(Point));
			points = null;
			if (movingSelection) {
				if (StrokesMoved != null) {
					StrokesMoved(this, new StrokeSelectionEventArgs());
				}
				if (SelectionChanged != null) {
					SelectionChanged(this, new SelectionEventArgs());
				}
			} else if (stylusMode is SelectMode) {
				Select(drawn[0], p);
			} else if (!(stylusMode is EraserMode)) {
				Ink.CreateStroke(drawn).DrawingAttributes = NewStrokeAttributes();
				modified = true;
			}
			Invalidate();
		}

		/// <summary>What the eraser and a moved selection do at each point of a drag.</summary>
		private void Act(Point p) {
			if (stylusMode is EraserMode) {
				Erase(p);
			} else if (movingSelection) {
				foreach (Stroke stroke in selection.GetStrokes()) {
					stroke.Move(p.X - dragLast.X, p.Y - dragLast.Y);
				}
				modified = true;
			}
			dragLast = p;
		}

		private DrawingAttributes NewStrokeAttributes() {
			DrawingAttributes attributes = overlay.DefaultDrawingAttributes.Clone();
			if (stylusMode is HighlighterMode) {
				attributes.Color = highlightColor;
				attributes.RasterOperation = RasterOperation.MaskPen;
				// as wide as the peers draw a highlighter stroke of this pen width
				attributes.Width += 200;
			}
			return attributes;
		}

		private void Erase(Point p) {
			foreach (Stroke stroke in Ink.HitTest(p, EraserRadius)) {
				Ink.DeleteStroke(stroke);
				modified = true;
			}
		}

		private void Select(Point from, Point to) {
			if (SelectionChanging != null) {
				SelectionChanging(this, new SelectionEventArgs());
			}
			Rectangle area = Rectangle.FromLTRB(Math.Min(from.X, to.X), Math.Min(from.Y, to.Y),
				Math.Max(from.X, to.X) + 1, Math.Max(from.Y, to.Y) + 1);
			selection = new StrokeSelection();
			foreach (Stroke stroke in Ink.Strokes) {
				if (area.Contains(stroke.GetBoundingBox())) {
					selection.strokes.Add(stroke);
				}
			}
			if (SelectionChanged != null) {
				SelectionChanged(this, new SelectionEventArgs());
			}
		}

		internal void SetSelection(ArrayList strokes) {
			selection = new StrokeSelection();
			selection.strokes = strokes;
		}

		internal void DeleteSelection() {
			foreach (Stroke stroke in selection.GetStrokes()) {
				Ink.DeleteStroke(stroke);
			}
			selection = new StrokeSelection();
			modified = true;
			Invalidate();
		}

		/// <summary>Delete and Backspace delete the selection after the KeyDown handlers ran.</summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
			if ((e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back) && !selection.IsEmpty) {
				DeleteSelection();
			}
		}

		/// <summary>Paints the ink, then raises Paint.</summary>
		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			renderer.Draw(g, Ink.Strokes);
			if (points != null && !(stylusMode is EraserMode || stylusMode is SelectMode)) {
				Stroke drawing = new Stroke(null, (Point[]) points.ToArray(typeof(Point)));
				drawing.DrawingAttributes = NewStrokeAttributes();
				renderer.Draw(g, drawing);
			}
			Rectangle box = SelectionBoundingBox;
			if (points != null && stylusMode is SelectMode && !movingSelection) {
				Point from = (Point) points[0];
				box = Rectangle.FromLTRB(Math.Min(from.X, dragLast.X), Math.Min(from.Y, dragLast.Y),
					Math.Max(from.X, dragLast.X), Math.Max(from.Y, dragLast.Y));
			}
			if (!box.IsEmpty) {
				Point a = ToPixel(g, box.Location), b = ToPixel(g, new Point(box.Right, box.Bottom));
				using (Pen pen = new Pen(Color.Gray)) {
					pen.DashStyle = DashStyle.Dash;
					g.DrawRectangle(pen, a.X, a.Y, b.X - a.X, b.Y - a.Y);
				}
			}
			base.OnPaint(e);
		}
	}

	public abstract class Command
	{
		internal abstract void Execute(Note note);
	}

	public class CopyCommand : Command
	{
		internal override void Execute(Note note) {
			Microsoft.Ink.Ink copy = new Microsoft.Ink.Ink();
			foreach (Stroke stroke in note.Selection.GetStrokes()) {
				copy.CreateStroke(stroke.GetPoints()).DrawingAttributes = stroke.DrawingAttributes.Clone();
			}
			Note.Clipboard = copy.Strokes;
		}
	}

	public class CutCommand : CopyCommand
	{
		internal override void Execute(Note note) {
			base.Execute(note);
			note.DeleteSelection();
		}
	}

	/// <summary>Adds the copied strokes where they were; they end up selected.</summary>
	public class PasteCommand : Command
	{
		internal override void Execute(Note note) {
			if (Note.Clipboard == null) {
				return;
			}
			ArrayList added = new ArrayList();
			foreach (Stroke stroke in Note.Clipboard) {
				Stroke copy = note.Ink.CreateStroke(stroke.GetPoints());
				copy.DrawingAttributes = stroke.DrawingAttributes.Clone();
				added.Add(copy);
			}
			note.SetSelection(added);
			note.Modified = true;
		}
	}

	public class StylusState
	{
		private StylusMode stylusMode = new PenMode();

		public event EventHandler ModeChanged;

		public StylusMode StylusMode {
			get { return stylusMode; }
			set {
				stylusMode = value;
				if (ModeChanged != null) {
					ModeChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	/// <summary>The pen, highlighter, eraser and select tools of a note.</summary>
	public class NoteToolbar : UserControl
	{
		private StylusState stylusState = new StylusState();
		private Note commandTarget;
		private bool showEdit;

		public NoteToolbar() {
			string[] names = { "Pen", "Highlighter", "Eraser", "Select" };
			Type[] modes = { typeof(PenMode), typeof(HighlighterMode), typeof(EraserMode), typeof(SelectMode) };
			for (int i = 0; i < names.Length; i++) {
				RadioButton tool = new RadioButton();
				tool.Appearance = Appearance.Button;
				tool.Text = names[i];
				tool.Tag = modes[i];
				tool.Checked = i == 0;
				tool.Bounds = new Rectangle(4 + 84 * i, 28, 80, 24);
				tool.Click += new EventHandler(Tool_Click);
				Controls.Add(tool);
			}
		}

		/// <summary>Whether edit tools are wanted beside the ink tools.</summary>
		public bool ShowEdit {
			get { return showEdit; }
			set { showEdit = value; }
		}
		/// <summary>The note that gets the tool; a new one takes the tool picked last.</summary>
		public Note CommandTarget {
			get { return commandTarget; }
			set {
				if (value != commandTarget && value != null) {
					value.StylusMode = stylusState.StylusMode;
				}
				commandTarget = value;
			}
		}
		public StylusState StylusState {
			get { return stylusState; }
		}

		private void Tool_Click(object sender, EventArgs e) {
			StylusMode mode = (StylusMode) Activator.CreateInstance((Type) ((Control) sender).Tag);
			if (commandTarget != null) {
				commandTarget.StylusMode = mode;
			}
			stylusState.StylusMode = mode;
		}
	}

	/// <summary>The ink of a note, saved as plain text: a header line, then one line a stroke with
	/// its colour, width, transparency, raster operation and points.</summary>
	public class Document
	{
		private const string Header = "SharedNotes ink document 1";

		private Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink();

		public Microsoft.Ink.Ink Ink {
			get { return ink; }
			set { ink = value; }
		}

		public void Save(Stream stream) {
			StreamWriter writer = new StreamWriter(stream);
			writer.WriteLine(Header);
			foreach (Stroke stroke in ink.Strokes) {
				DrawingAttributes a = stroke.DrawingAttributes;
				writer.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}",
					a.Color.ToArgb(), a.Width, a.Transparency, a.RasterOperation));
				foreach (Point p in stroke.GetPoints()) {
					writer.Write(" " + p.X + "," + p.Y);
				}
				writer.WriteLine();
			}
			writer.Flush();
		}

		public void Load(Stream stream) {
			StreamReader reader = new StreamReader(stream);
			if (reader.ReadLine() != Header) {
				throw new FormatException("This is not a SharedNotes document.");
			}
			Microsoft.Ink.Ink loaded = new Microsoft.Ink.Ink();
			string line;
			while ((line = reader.ReadLine()) != null) {
				string[] fields = line.Split(' ');
				Point[] points = new Point[fields.Length - 4];
				for (int i = 0; i < points.Length; i++) {
					string[] xy = fields[i + 4].Split(',');
					points[i] = new Point(int.Parse(xy[0]), int.Parse(xy[1]));
				}
				DrawingAttributes a = loaded.CreateStroke(points).DrawingAttributes;
				a.Color = Color.FromArgb(int.Parse(fields[0]));
				a.Width = float.Parse(fields[1], CultureInfo.InvariantCulture);
				a.Transparency = int.Parse(fields[2]);
				a.RasterOperation = (RasterOperation) Enum.Parse(typeof(RasterOperation), fields[3]);
			}
			ink = loaded;
		}
	}
}
