using System;

namespace SharedNotes
{
	/// <summary>
	/// Summary description for SharedNotesMode.
	/// </summary>
	[Serializable()]public enum SharedNotesInkMode{
		/// <summary>
		/// Serializable because it travels inside InkDataPacket, MoveStrokePacket and
		/// ReconstructedStroke.
		/// </summary>
		PenMode,EraserMode,
		HighlighterMode,SelectionMode
	}
}
