/*
 * These tests check saving and opening a note. One saves to a temporary file with both the
 * window's own stroke and a peer's stroke, opens it again, and checks that both strokes come back
 * with their colour and width and with the note unmodified. The other points the save at a device
 * that cannot be written and checks that the error is shown as a dialog.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.Ink;
using Xunit;

namespace SharedNotes.Tests
{
	[Collection("window")]
	public class FileTests
	{
		readonly App app;

		public FileTests(App app)
		{
			this.app = app;
		}

		[Fact]
		public void SaveThenOpenKeepsOwnAndPeersInk()
		{
			using (Peer peer = Peer.Join(app, "PeerSave", "127.0.0.15")) {
				Point[] theirs = peer.SendStroke(app, new Point(450, 200));
				app.Drag(new Point(450, 150), new Point(480, 160));
				Stroke own = app.Window.note2.Ink.Strokes[app.Window.note2.Ink.Strokes.Count - 1];
				string path = Path.Combine(Path.GetTempPath(), "saved.sn");
				// Deleting any file left over from an earlier run means that the open below can
				// only find what this save wrote.
				File.Delete(path);
				// The document name is set by reflection on the window's thread, so that
				// miSave_Click writes to this path.
				app.Run(delegate { typeof(SharedNotes).GetField("documentName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(app.Window, path); });
				app.Call("miSave_Click", null, EventArgs.Empty);

				app.Call("openFile", path);
				Stroke ownAgain = App.Find(app.Window.note2.Ink, own.GetPoints());
				Assert.Equal(own.DrawingAttributes.Color.ToArgb(), ownAgain.DrawingAttributes.Color.ToArgb());
				Assert.Equal(own.DrawingAttributes.Width, ownAgain.DrawingAttributes.Width);
				Stroke theirsAgain = App.Find(app.Window.note2.Ink, theirs);
				// The peer's stroke comes back with blue and 300, the attributes its sent stroke
				// carried, so peer ink is saved together with the window's own ink.
				Assert.Equal(Color.Blue.ToArgb(), theirsAgain.DrawingAttributes.Color.ToArgb());
				Assert.Equal(300f, theirsAgain.DrawingAttributes.Width);
				Assert.False(app.Window.note2.Modified);
			}
		}

		[Fact]
		public void ASaveThatFailsIsShownAndTheWindowGoesOn()
		{
			bool shown = false;
			app.Run(delegate {
				typeof(SharedNotes).GetField("documentName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(app.Window, "/dev/full");
				// The dialog answer is registered before the save, and it records in the flag that
				// a form was shown.
				App.AnswerDialog<System.Windows.Forms.Form>(delegate { shown = true; });
			});
			// the device takes no byte: the save's error is shown, and nothing is thrown past it
			app.Call("miSave_Click", null, EventArgs.Empty);
			Assert.True(shown);
		}
	}
}
