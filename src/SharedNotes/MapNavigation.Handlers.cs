/*
 * Draws a zoomed-out map of the local note's ink and every peer's ink in sn.ClientsInk, with a red
 * frame where the note's window looks, and turns mouse input on it into navigation. MouseDown arms
 * panning, each MouseMove shifts minimapRenderer and repaints, and MouseUp ends panning and, only
 * when nothing moved, scrolls the note to the clicked point. zoomfactor is applied to
 * minimapRenderer just around each use and taken off again, so between calls it keeps only the
 * pan.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Ink;

namespace SharedNotes
{
	/// <summary>
	/// The minimap's painting and mouse: it shows all the ink at Zoomfactor with a frame for the
	/// part the note shows; a click moves the note's view there, a drag pans the map.
	/// </summary>
	public partial class MapNavigation {
		private void Minimap_Paint(object sender, PaintEventArgs e) {
			Graphics g = e.Graphics;
			minimapRenderer.Scale(zoomfactor, zoomfactor);
			minimapRenderer.Draw(g, sn.note2.Ink.Strokes);
			lock (sn.ClientsInk) {
				foreach (Ink ink in sn.ClientsInk.Values) {
					minimapRenderer.Draw(g, ink.Strokes);
				}
			}
			// The note's pixel corners go to ink space through the note's renderer, then to map
			// pixels through minimapRenderer while it is still scaled.
			Point topLeft = new Point(0, 0), bottomRight = new Point(sn.note2.Width, sn.note2.Height);
			sn.StaticRenderer.PixelToInkSpace(g, ref topLeft);
			sn.StaticRenderer.PixelToInkSpace(g, ref bottomRight);
			minimapRenderer.InkSpaceToPixel(g, ref topLeft);
			minimapRenderer.InkSpaceToPixel(g, ref bottomRight);
			minimapRenderer.Scale(1 / zoomfactor, 1 / zoomfactor);
			g.DrawRectangle(Pens.Red, topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
		}

		private Point MinimapToInk(Point p) {
			Graphics g = minimap.CreateGraphics();
			minimapRenderer.Scale(zoomfactor, zoomfactor);
			minimapRenderer.PixelToInkSpace(g, ref p);
			minimapRenderer.Scale(1 / zoomfactor, 1 / zoomfactor);
			g.Dispose();
			return p;
		}

		private void Minimap_MouseDown(object sender, MouseEventArgs e) {
			ptStart = new Point(e.X, e.Y);
			moved = false;
			fPanning = true;
		}

		private void Minimap_MouseMove(object sender, MouseEventArgs e) {
			if (!fPanning || (e.X == ptStart.X && e.Y == ptStart.Y)) {
				return;
			}
			// Both ends are converted with the same view, so moving by their difference keeps the
			// ink under the cursor.
			Point from = MinimapToInk(ptStart), to = MinimapToInk(new Point(e.X, e.Y));
			minimapRenderer.Move(to.X - from.X, to.Y - from.Y);
			ptStart = new Point(e.X, e.Y);
			moved = true;
			minimap.Invalidate();
		}

		private void Minimap_MouseUp(object sender, MouseEventArgs e) {
			fPanning = false;
			if (moved) {
				return;
			}
			Point target = MinimapToInk(new Point(e.X, e.Y));
			Point center = new Point(sn.note2.Width / 2, sn.note2.Height / 2);
			Graphics g = minimap.CreateGraphics();
			sn.StaticRenderer.PixelToInkSpace(g, ref center);
			g.Dispose();
			// Shifts the scroll position by centre minus target: a centre of (800,600) and a
			// target of (1000,700) move it by (-200,-100).
			sn.moveScrollPositionTo(new Point(sn.note2.ScrollPosition.X + center.X - target.X, sn.note2.ScrollPosition.Y + center.Y - target.Y));
		}
	}
}
