/*
 * These tests check the window's start and plain drawing. The window was started with the name
 * "Tester" and a file, so they check that the name label shows that name and that the file's
 * stroke is in the note. They also check that a pen drag and a highlighter drag each add one
 * stroke, drawn with CopyPen and MaskPen respectively.
 */
using System.Drawing;
using Microsoft.Ink;
using Xunit;

namespace SharedNotes.Tests
{
	[Collection("window")]
	public class StartTests
	{
		readonly App app;

		public StartTests(App app)
		{
			this.app = app;
		}

		[Fact]
		public void StartShowsTheTypedNameAndOpensTheFileGiven()
		{
			Assert.Equal("Tester", app.Run(delegate { return ((System.Windows.Forms.Label) app.Get("lblName")).Text; }));
			Assert.NotNull(App.Find(app.Window.note2.Ink, app.OpenedStroke));
		}

		[Fact]
		public void PenAndHighlighterDragsStayInTheNote()
		{
			int before = app.Window.note2.Ink.Strokes.Count;
			app.Drag(new Point(50, 100), new Point(90, 120), new Point(130, 160));
			app.Tool("Highlighter");
			app.Drag(new Point(50, 200), new Point(150, 200));
			// The pen is chosen again at the end because the window is shared, and later tests
			// expect to draw with it.
			app.Tool("Pen");

			Strokes strokes = app.Window.note2.Ink.Strokes;
			Assert.Equal(before + 2, strokes.Count);
			Assert.Equal(RasterOperation.CopyPen, strokes[before].DrawingAttributes.RasterOperation);
			Assert.Equal(RasterOperation.MaskPen, strokes[before + 1].DrawingAttributes.RasterOperation);
		}
	}
}
