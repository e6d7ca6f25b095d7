// Stand-in for Agilix.Ink (the note control library's ink types), which no package registry
// serves: the stylus modes, the overlay that raises the stylus events, and the selection.
using System;
using System.Collections;
using Microsoft.Ink;
using Microsoft.StylusInput;
using Microsoft.StylusInput.PluginData;

namespace Agilix.Ink
{
	public class StylusMode
	{
	}

	public class PenMode : StylusMode
	{
	}

	public class HighlighterMode : StylusMode
	{
	}

	public class EraserMode : StylusMode
	{
	}

	public class SelectMode : StylusMode
	{
	}

	public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);

	public class SelectionEventArgs : EventArgs
	{
	}

	public delegate void StrokeSelectionEventHandler(object sender, StrokeSelectionEventArgs e);

	public class StrokeSelectionEventArgs : EventArgs
	{
	}

	/// <summary>The stylus events of a note and the attributes it draws new ink with.</summary>
	public class Overlay
	{
		private DrawingAttributes defaultDrawingAttributes = new DrawingAttributes();

		public event StylusDownEventHandler StylusDown;
		public event PacketsEventHandler Packets;
		public event StylusUpEventHandler StylusUp;

		public DrawingAttributes DefaultDrawingAttributes {
			get { return defaultDrawingAttributes; }
		}
		internal void OnStylusDown(int[] data) {
			if (StylusDown != null) {
				StylusDown(this, new StylusDownData(data));
			}
		}
		internal void OnPackets(int[] data) {
			if (Packets != null) {
				Packets(this, new PacketsData(data));
			}
		}
		internal void OnStylusUp(int[] data) {
			if (StylusUp != null) {
				StylusUp(this, new StylusUpData(data));
			}
		}
	}

	public class StrokeSelection
	{
		internal ArrayList strokes = new ArrayList();

		public bool IsEmpty {
			get { return strokes.Count == 0; }
		}
		public Strokes GetStrokes() {
			return new Strokes(strokes);
		}
	}
}
