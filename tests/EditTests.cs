/*
 * These tests check that erasing, cutting, pasting, deleting and moving strokes cross between the
 * window and a peer in both directions. For a peer's edit, the test sends a packet on the peer's
 * connection and then checks the ink the window keeps for that peer. For the window's own edit,
 * the test drives the window and then waits for the matching packet to arrive at the peer. Each
 * peer is joined inside a using block so that it leaves when its test ends. PointErase runs the
 * window's point-erase routine on a separate Ink, apart from the note.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Ink;
using Xunit;

namespace SharedNotes.Tests
{
	/// <summary>
	/// Every class in the "window" collection gets the same App through its constructor, and xUnit
	/// runs that collection's tests one at a time, so anything left in the window, such as the
	/// chosen tool, carries over to the next test.
	/// </summary>
	[Collection("window")]
	public class EditTests
	{
		readonly App app;

		public EditTests(App app)
		{
			this.app = app;
		}

		/// <summary>
		/// The window keeps each peer's strokes in ClientsInk under the peer's address, so this is
		/// where that peer's own edits become visible.
		/// </summary>
		Ink Of(Peer peer)
		{
			return (Ink) app.Window.ClientsInk[peer.Address];
		}

		[Fact]
		public void ErasedStrokesGoOnThePeers()
		{
			using (Peer peer = Peer.Join(app, "PeerErase", "127.0.0.11")) {
				Point[] hit = peer.SendStroke(app, new Point(100, 450));
				Point[] kept = peer.SendStroke(app, new Point(400, 450));
				DeleteStrokePacket erase = new DeleteStrokePacket(peer.Address, 2, InkOverlayEraserMode.StrokeErase, 150);
				// The erase point lies 100 units below the hit stroke's second point, away from
				// the kept stroke, which was sent 300 pixels further right.
				erase.addPacket(new int[] { hit[1].X, hit[1].Y + 100 });
				peer.Connection.Send(erase);
				App.Until(delegate { return App.Find(Of(peer), hit) == null; }, "the stroke was not erased");
				Assert.NotNull(App.Find(Of(peer), kept));

				// This draws the window's own horizontal stroke from x 600 to 640 at y 470, which
				// the eraser drag below then crosses at x 620.
				app.Drag(new Point(600, 470), new Point(640, 470));
				int count = app.Window.note2.Ink.Strokes.Count;
				app.Tool("Eraser");
				app.Drag(new Point(620, 460), new Point(620, 470), new Point(620, 480));
				app.Tool("Pen");
				// Exactly one stroke must be gone, so the eraser did not also take a neighbouring
				// stroke.
				Assert.Equal(count - 1, app.Window.note2.Ink.Strokes.Count);
				peer.Wait<DeleteStrokePacket>(delegate(DeleteStrokePacket p) { return p.EraserMode == InkOverlayEraserMode.StrokeErase && p.Data.Count >= 4; });
			}
		}

		[Fact]
		public void APeersCutRemovesOnlyTheMatchingStrokes()
		{
			using (Peer peer = Peer.Join(app, "PeerCut", "127.0.0.12")) {
				Point[] cut = peer.SendStroke(app, new Point(100, 500));
				Point[] kept = peer.SendStroke(app, new Point(400, 500));
				// The rectangle wraps the cut stroke's two points with a 10-unit margin on each
				// side and is 20 high, which assumes the second point lies to the right of the
				// first at about the same height.
				CutPacket packet = new CutPacket(peer.Address, new Rectangle(cut[0].X - 10, cut[0].Y - 10, cut[1].X - cut[0].X + 20, 20));
				packet.addReconstructedStroke(new ReconstructedStroke(cut, 300, Color.Blue, SharedNotesInkMode.PenMode));
				peer.Connection.Send(packet);
				App.Until(delegate { return App.Find(Of(peer), cut) == null; }, "the stroke was not cut");
				Assert.NotNull(App.Find(Of(peer), kept));
			}
		}

		[Fact]
		public void CutPasteAndDeleteReachThePeers()
		{
			using (Peer peer = Peer.Join(app, "PeerEdit", "127.0.0.13")) {
				app.Drag(new Point(300, 250), new Point(330, 260), new Point(360, 250));
				Point[] stroke = app.Window.note2.Ink.Strokes[app.Window.note2.Ink.Strokes.Count - 1].GetPoints();
				app.Tool("Select");
				// The selection box from (290,240) to (370,270) encloses the stroke drawn from x
				// 300 to 360 between y 250 and 260.
				app.Drag(new Point(290, 240), new Point(370, 270));
				app.Call("miCut_Click", null, EventArgs.Empty);
				Assert.Null(App.Find(app.Window.note2.Ink, stroke));
				peer.Wait<CutPacket>(delegate(CutPacket p) { return p.Strokes.Count == 1 && ((ReconstructedStroke) p.Strokes[0]).Points[0] == stroke[0]; });

				app.Call("miPaste_Click", null, EventArgs.Empty);
				Assert.NotNull(App.Find(app.Window.note2.Ink, stroke));
				peer.Wait<InkDataPacket>(delegate(InkDataPacket p) { return ((int[]) p.Data[0])[0] == stroke[0].X; });

				// Clearing the received packets stops the next wait from matching the CutPacket
				// that the earlier cut already produced.
				peer.Received.Clear();
				// Delete removes the stroke only if the paste left it selected, so this step also
				// checks that paste selects what it puts back.
				app.Run(delegate { App.CallOn(app.Window.note2, "OnKeyDown", new KeyEventArgs(Keys.Delete)); });
				Assert.Null(App.Find(app.Window.note2.Ink, stroke));
				peer.Wait<CutPacket>(delegate(CutPacket p) { return ((ReconstructedStroke) p.Strokes[0]).Points[0] == stroke[0]; });
				app.Tool("Pen");
			}
		}

		[Fact]
		public void MovedStrokesMoveOnThePeers()
		{
			using (Peer peer = Peer.Join(app, "PeerMove", "127.0.0.14")) {
				Point[] moved = peer.SendStroke(app, new Point(100, 550));
				// A ColorPacket moves strokes: its box marks where the strokes were, and the
				// stroke it carries holds the new points, here 1000 units lower.
				ColorPacket packet = new ColorPacket(peer.Address, new Rectangle(moved[0].X - 10, moved[0].Y - 10, moved[1].X - moved[0].X + 20, 20));
				Point[] there = { new Point(moved[0].X, moved[0].Y + 1000), new Point(moved[1].X, moved[1].Y + 1000) };
				packet.addReconstructedStroke(new ReconstructedStroke(there, 300, Color.Blue, SharedNotesInkMode.PenMode));
				peer.Connection.Send(packet);
				App.Until(delegate { return App.Find(Of(peer), there) != null; }, "the stroke did not move");
				Assert.Null(App.Find(Of(peer), moved));

				app.Drag(new Point(500, 320), new Point(530, 330), new Point(560, 320));
				Stroke own = app.Window.note2.Ink.Strokes[app.Window.note2.Ink.Strokes.Count - 1];
				Point[] before = own.GetPoints();
				app.Tool("Select");
				app.Drag(new Point(490, 310), new Point(570, 340));
				// a new selection is sent with its own place, whatever was selected before
				peer.Wait<ColorPacket>(delegate(ColorPacket p) { return ((ReconstructedStroke) p.Strokes[0]).Points[0] == before[0] && p.SelectionBoundingBox.Contains(before[0]); });
				// This drag starts inside the selection and goes 100 pixels down, so it moves the
				// selected stroke rather than making a new selection.
				app.Drag(new Point(530, 325), new Point(530, 375), new Point(530, 425));
				app.Tool("Pen");
				Point[] after = own.GetPoints();
				Assert.NotEqual(before[0], after[0]);
				// After the move, the box still holds the old first point while the stroke carries
				// the new one, matching what the peer side replaces.
				peer.Wait<ColorPacket>(delegate(ColorPacket p) {
					return ((ReconstructedStroke) p.Strokes[0]).Points[0] == after[0] && p.SelectionBoundingBox.Contains(before[0]);
				});
			}
		}

		/// <summary>A stroke of ten points along x, 100 apart, erased by a point eraser of that size at x.</summary>
		Strokes PointErase(int x, int size)
		{
			Ink ink = new Ink();
			Point[] points = new Point[10];
			for (int i = 0; i < points.Length; i++) {
				points[i] = new Point(i * 100, 0);
			}
			ink.CreateStroke(points);
			app.Call("ProcessPointEraseDeletion", new Point[] { new Point(x, 0) }, ink, size);
			return ink.Strokes;
		}

		[Fact]
		public void PointEraseCutsOutWhatTheEraserCovers()
		{
			// At x 450 the stroke splits in two: the first part still has (400,0) as its fifth
			// point, and the second part starts at (600,0), so only the point at 500 is gone.
			Strokes middle = PointErase(450, 250);
			Assert.Equal(2, middle.Count);
			Assert.Equal(new Point(400, 0), middle[0].GetPoints()[4]);
			Assert.Equal(new Point(600, 0), middle[1].GetPoints()[0]);

			// At x 50 the points at 0 and 100 go, and a single stroke remains that starts at 200;
			// at x 850 a single stroke of nine packets remains.
			Strokes start = PointErase(50, 250);
			Assert.Equal(1, start.Count);
			Assert.Equal(new Point(200, 0), start[0].GetPoints()[0]);

			Strokes end = PointErase(850, 250);
			Assert.Equal(1, end.Count);
			Assert.Equal(9, end[0].PacketCount);

			Assert.Equal(0, PointErase(450, 2000).Count);
		}
	}
}
