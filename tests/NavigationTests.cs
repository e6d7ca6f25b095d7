/*
 * These tests check scrolling and zoom. InkAt and PixelAt convert points through the window's
 * StaticRenderer with the note's graphics, always on the window's thread, and the tests use them
 * to compare where ink lies before and after the view moves. One test covers a drag with the
 * navigation tool, one covers a selection dragged to the note's bottom edge, and one covers a
 * minimap click and the zoom buttons. Each test scrolls back to its starting position so that
 * later tests in the shared window see the same view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Ink;
using Xunit;

namespace SharedNotes.Tests
{
	[Collection("window")]
	public class NavigationTests
	{
		readonly App app;

		public NavigationTests(App app)
		{
			this.app = app;
		}

		Point InkAt(Point pixel)
		{
			app.Run(delegate {
				using (Graphics g = app.Window.note2.CreateGraphics()) {
					// The pixel is passed by reference, so the converted value is written back
					// into the captured local that the method returns.
					app.Window.StaticRenderer.PixelToInkSpace(g, ref pixel);
				}
			});
			return pixel;
		}

		Point PixelAt(Point ink)
		{
			app.Run(delegate {
				using (Graphics g = app.Window.note2.CreateGraphics()) {
					app.Window.StaticRenderer.InkSpaceToPixel(g, ref ink);
				}
			});
			return ink;
		}

		[Fact]
		public void NavigationDragsScrollOwnAndPeersInkTogether()
		{
			Point start = app.Window.note2.ScrollPosition;
			ToolBar toolbar = (ToolBar) app.Get("toolbarNav");
			// The first button of toolbarNav is taken as the navigation tool, which makes later
			// drags scroll the note instead of drawing on it.
			app.Call("toolbarNav_ButtonClick", toolbar, new ToolBarButtonClickEventArgs(toolbar.Buttons[0]));
			Point before = InkAt(new Point(100, 100));
			app.Drag(new Point(300, 300), new Point(350, 320), new Point(400, 340));
			Assert.NotEqual(start, app.Window.note2.ScrollPosition);
			// The drag moved the pointer by (100,40), so the ink that was under pixel (100,100)
			// should now lie under (200,140), within 30 units.
			Point after = InkAt(new Point(200, 140));
			Assert.True(Math.Abs(after.X - before.X) <= 30 && Math.Abs(after.Y - before.Y) <= 30, "the view did not follow the drag");

			app.Tool("Pen");
			Assert.Equal("DRAW_MODE", app.Get("inkMode").ToString());
			app.Drag(new Point(220, 60), new Point(250, 60));
			Point drawn = app.Window.note2.Ink.Strokes[app.Window.note2.Ink.Strokes.Count - 1].GetPoints()[0];
			// A stroke drawn after scrolling must map back to the pixel where it was drawn, so new
			// ink takes the same scroll as the renderer.
			Assert.Equal(new Point(220, 60), PixelAt(drawn));
			app.Call("moveScrollPositionTo", start);
		}

		[Fact]
		public void ASelectionDraggedToTheEdgeScrollsTheNote()
		{
			Point start = app.Window.note2.ScrollPosition;
			app.Drag(new Point(150, 400), new Point(200, 410));
			Stroke stroke = app.Window.note2.Ink.Strokes[app.Window.note2.Ink.Strokes.Count - 1];
			app.Tool("Select");
			app.Drag(new Point(140, 390), new Point(210, 420));
			Point[] path = new Point[20];
			for (int i = 0; i < path.Length; i++) {
				// Integer steps run from y 405 down to the note's height minus 10: for i = 19 the
				// added term is Height - 415, so the pointer ends 10 pixels above the bottom edge.
				path[i] = new Point(175, 405 + i * (app.Window.note2.Height - 415) / (path.Length - 1));
			}
			app.Drag(path);
			Assert.True(app.Window.note2.ScrollPosition.Y < start.Y, "the note did not scroll down");
			// the stroke lies under the pointer in the peers' renderer too
			Point first = PixelAt(stroke.GetPoints()[0]);
			// The stroke was drawn from (150,400) and the drag began at y 405, so its first point
			// should end 5 pixels above the last pointer position, at x 150.
			Point expected = new Point(150, path[path.Length - 1].Y - 5);
			Assert.True(Math.Abs(first.X - expected.X) <= 2 && Math.Abs(first.Y - expected.Y) <= 2, "the peers' ink did not scroll: " + first);
			app.Tool("Pen");
			app.Call("moveScrollPositionTo", start);
		}

		[Fact]
		public void AMinimapClickMovesTheViewAndZoomShowsTheFactor()
		{
			Point start = app.Window.note2.ScrollPosition;
			object map = app.Get("miniMap");
			// MinimapToInk gives the ink point for the click at (150,120), and after the click the
			// view's centre should lie within 30 units of it.
			Point target = (Point) app.Run(delegate { return App.CallOn(map, "MinimapToInk", new Point(150, 120)); });
			app.Run(delegate {
				MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 150, 120, 0);
				App.CallOn(map, "Minimap_MouseDown", null, click);
				App.CallOn(map, "Minimap_MouseUp", null, click);
			});
			Point center = InkAt(new Point(app.Window.note2.Width / 2, app.Window.note2.Height / 2));
			Assert.True(Math.Abs(center.X - target.X) <= 30 && Math.Abs(center.Y - target.Y) <= 30, "the view did not move there");
			app.Call("moveScrollPositionTo", start);

			// Zooming out and then back in should bring the status panel back to the same "Zoom
			// Factor" text.
			string shown = "Zoom Factor: " + ((MapNavigation) map).Zoomfactor;
			app.Call("b_zoomout_Click", null, EventArgs.Empty);
			Assert.NotEqual(shown, app.Window.StatusBarPanel2.Text);
			app.Call("b_zoomin_Click", null, EventArgs.Empty);
			Assert.Equal(shown, app.Window.StatusBarPanel2.Text);
		}
	}
}
