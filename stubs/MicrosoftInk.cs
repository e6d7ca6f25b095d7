// Stand-in for Microsoft.Ink (the Tablet PC ink library), which no package registry serves.
// Only the members SharedNotes calls, doing their work for real. Ink space is HIMETRIC
// (0.01 mm): ink = pixel x 2540 / the Graphics' DPI.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Microsoft.Ink
{
	public enum RasterOperation { CopyPen, MaskPen }

	public enum InkOverlayEraserMode { StrokeErase, PointErase }

	public delegate void StrokesEventHandler(object sender, StrokesEventArgs e);

	public class StrokesEventArgs : EventArgs
	{
	}

	public class DrawingAttributes
	{
		private Color color = Color.Black;
		private float width = 53;
		private int transparency;
		private RasterOperation rasterOperation = RasterOperation.CopyPen;

		public Color Color {
			get { return color; }
			set { color = value; }
		}
		/// <summary>In ink units.</summary>
		public float Width {
			get { return width; }
			set { width = value; }
		}
		/// <summary>0 shows the ink, 255 hides it.</summary>
		public int Transparency {
			get { return transparency; }
			set { transparency = value; }
		}
		/// <summary>MaskPen is the highlighter.</summary>
		public RasterOperation RasterOperation {
			get { return rasterOperation; }
			set { rasterOperation = value; }
		}
		public DrawingAttributes Clone() {
			return (DrawingAttributes) MemberwiseClone();
		}
	}

	public struct StrokeIntersection
	{
		private float beginIndex, endIndex;

		internal StrokeIntersection(float beginIndex, float endIndex) {
			this.beginIndex = beginIndex;
			this.endIndex = endIndex;
		}
		/// <summary>The first point index of the run, -1 where the run reaches the stroke's start.</summary>
		public float BeginIndex {
			get { return beginIndex; }
		}
		/// <summary>The last point index of the run, -1 where the run reaches the stroke's end.</summary>
		public float EndIndex {
			get { return endIndex; }
		}
	}

	public class Stroke
	{
		private Ink ink;
		private Point[] points;
		private DrawingAttributes drawingAttributes = new DrawingAttributes();
		internal bool deleted;

		internal Stroke(Ink ink, Point[] points) {
			this.ink = ink;
			this.points = (Point[]) points.Clone();
		}
		public DrawingAttributes DrawingAttributes {
			get { return drawingAttributes; }
			set { drawingAttributes = value; }
		}
		public bool Deleted {
			get { return deleted; }
		}
		public int PacketCount {
			get { return points.Length; }
		}
		public Point[] GetPoints() {
			return (Point[]) points.Clone();
		}
		/// <summary>x, y for each packet.</summary>
		public int[] GetPacketData() {
			int[] data = new int[points.Length * 2];
			for (int i = 0; i < points.Length; i++) {
				data[2 * i] = points[i].X;
				data[2 * i + 1] = points[i].Y;
			}
			return data;
		}
		internal Rectangle GetBoundingBox() {
			int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
			foreach (Point p in points) {
				left = Math.Min(left, p.X);
				top = Math.Min(top, p.Y);
				right = Math.Max(right, p.X);
				bottom = Math.Max(bottom, p.Y);
			}
			return points.Length == 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
		}
		/// <summary>One intersection for each run of points inside the rectangle.</summary>
		public StrokeIntersection[] GetRectangleIntersections(Rectangle rectangle) {
			ArrayList runs = new ArrayList();
			int last = points.Length - 1;
			for (int i = 0; i <= last; i++) {
				if (!rectangle.Contains(points[i])) {
					continue;
				}
				int begin = i;
				while (i < last && rectangle.Contains(points[i + 1])) {
					i++;
				}
				runs.Add(new StrokeIntersection(begin == 0 ? -1 : begin, i == last ? -1 : i));
			}
			return (StrokeIntersection[]) runs.ToArray(typeof(StrokeIntersection));
		}
		/// <summary>Keeps the points up to index; the rest become a new stroke of the same ink.</summary>
		public Stroke Split(float index) {
			int keep = (int) index + 1;
			Point[] rest = new Point[points.Length - keep];
			Array.Copy(points, keep, rest, 0, rest.Length);
			Array.Resize(ref points, keep);
			Stroke split = ink.CreateStroke(rest);
			split.DrawingAttributes = drawingAttributes.Clone();
			return split;
		}
		internal void Move(int dx, int dy) {
			for (int i = 0; i < points.Length; i++) {
				points[i].Offset(dx, dy);
			}
		}
		internal bool HitTest(Point p, float radius) {
			for (int i = 0; i < points.Length; i++) {
				Point a = points[i], b = points[Math.Min(i + 1, points.Length - 1)];
				double dx = b.X - a.X, dy = b.Y - a.Y, length = dx * dx + dy * dy;
				double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / length));
				double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
				if (x * x + y * y <= radius * radius) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>A snapshot of strokes: removing one from it leaves the ink alone.</summary>
	public class Strokes : IEnumerable
	{
		private ArrayList strokes;

		internal Strokes(ArrayList strokes) {
			this.strokes = new ArrayList(strokes);
		}
		public int Count {
			get { return strokes.Count; }
		}
		public Stroke this[int index] {
			get { return (Stroke) strokes[index]; }
		}
		public void Remove(Stroke stroke) {
			strokes.Remove(stroke);
		}
		public IEnumerator GetEnumerator() {
			return strokes.GetEnumerator();
		}
	}

	public class Ink
	{
		private ArrayList strokes = new ArrayList();

		public event StrokesEventHandler InkAdded;
		public event StrokesEventHandler InkDeleted;

		/// <summary>A new collection each call, so deleting while enumerating it is safe.</summary>
		public Strokes Strokes {
			get {
				lock (strokes) {
					return new Strokes(strokes);
				}
			}
		}
		public Stroke CreateStroke(Point[] points) {
			Stroke stroke = new Stroke(this, points);
			lock (strokes) {
				strokes.Add(stroke);
			}
			if (InkAdded != null) {
				InkAdded(this, new StrokesEventArgs());
			}
			return stroke;
		}
		public void DeleteStroke(Stroke stroke) {
			stroke.deleted = true;
			lock (strokes) {
				strokes.Remove(stroke);
			}
			if (InkDeleted != null) {
				InkDeleted(this, new StrokesEventArgs());
			}
		}
		/// <summary>The strokes that pass within radius of the point.</summary>
		public Strokes HitTest(Point point, float radius) {
			ArrayList hit = new ArrayList();
			foreach (Stroke stroke in Strokes) {
				if (stroke.HitTest(point, radius)) {
					hit.Add(stroke);
				}
			}
			return new Strokes(hit);
		}
		public Ink Clone() {
			Ink clone = new Ink();
			foreach (Stroke stroke in Strokes) {
				clone.CreateStroke(stroke.GetPoints()).DrawingAttributes = stroke.DrawingAttributes.Clone();
			}
			return clone;
		}
	}

	/// <summary>Maps ink space to pixels through a view transform: Move translates in ink space,
	/// Scale scales the view.</summary>
	public class Renderer
	{
		private Matrix view = new Matrix();

		public void Move(float offsetX, float offsetY) {
			view.Translate(offsetX, offsetY);
		}
		public void Scale(float scaleX, float scaleY) {
			view.Scale(scaleX, scaleY, MatrixOrder.Append);
		}
		public void InkSpaceToPixel(Graphics g, ref Point point) {
			PointF[] p = { point };
			view.TransformPoints(p);
			point = Point.Round(new PointF(p[0].X * g.DpiX / 2540, p[0].Y * g.DpiY / 2540));
		}
		public void PixelToInkSpace(Graphics g, ref Point point) {
			PointF[] p = { new PointF(point.X * 2540 / g.DpiX, point.Y * 2540 / g.DpiY) };
			Matrix inverse = view.Clone();
			inverse.Invert();
			inverse.TransformPoints(p);
			point = Point.Round(p[0]);
		}
		public void Draw(Graphics g, Strokes strokes) {
			foreach (Stroke stroke in strokes) {
				Draw(g, stroke);
			}
		}
		internal void Draw(Graphics g, Stroke stroke) {
			DrawingAttributes a = stroke.DrawingAttributes;
			Point[] points = stroke.GetPoints();
			for (int i = 0; i < points.Length; i++) {
				InkSpaceToPixel(g, ref points[i]);
			}
			int alpha = 255 - a.Transparency;
			if (a.RasterOperation == RasterOperation.MaskPen) {
				alpha /= 2;
			}
			float width = Math.Max(1, a.Width * view.Elements[0] * g.DpiX / 2540);
			using (Pen pen = new Pen(Color.FromArgb(alpha, a.Color), width)) {
				pen.StartCap = pen.EndCap = LineCap.Round;
				pen.LineJoin = LineJoin.Round;
				if (points.Length > 1) {
					g.DrawLines(pen, points);
				} else if (points.Length == 1) {
					g.DrawLine(pen, points[0], new Point(points[0].X + 1, points[0].Y));
				}
			}
		}
	}
}
