/*
 * Extends the ink note so that stylus input on its overlay is raised again as three public events.
 * Outside code can then follow stylus down, stylus up and packet input without handling the
 * overlay itself. The constructor wires the overlay handlers, and each handler passes its sender
 * and data on unchanged. Ink width, color and transparency are read or written through the
 * overlay's default drawing attributes.
 */
using Agilix.Ink;
using Agilix.Ink.Note;
using SharedNotes;
using Microsoft.StylusInput;
using Microsoft.StylusInput.PluginData;
using System;
using System.Windows.Forms;
namespace MyNote
{
	/// <summary>
	/// Summary description for SharedNotesNote.
	/// </summary>
	public class SharedNotesNote : Note
	{
		
		public SharedNotesNote(): base()
		{			
			this.Overlay.StylusDown +=new StylusDownEventHandler (Overlay_StylusDown);
			this.Overlay.StylusUp +=new StylusUpEventHandler (Overlay_StylusUp);			
			this.Overlay.Packets += new PacketsEventHandler(Overlay_Packets);			
		}
		public int InkWidth{
			get{
				// The width is a float, and Convert.ToInt32 rounds it to the nearest integer with
				// ties going to even, so 52.5 reads as 52.
				return Convert.ToInt32(Overlay.DefaultDrawingAttributes.Width);
			}
		}
		public System.Drawing.Color InkColor{
			get{
				return Overlay.DefaultDrawingAttributes.Color;
			}
			set{
				Overlay.DefaultDrawingAttributes.Color = value;
			}
		}
		private void Overlay_StylusDown(object sender, StylusDownData e)
		{
			
			this.sharedNotes_StylusDown(sender, e);
			
		}

		private void Overlay_StylusUp(object sender, StylusUpData e)
		{	
			
			this.sharedNotes_StylusUp(sender, e);
	
		
		}

		private void Overlay_Packets(object sender, PacketsData e)
		{
			
				this.sharedNotes_Packets(sender, e);
			
			
		}
		public bool Transparency{
			get{
				// Only 255 counts as transparent, so any other level, such as 128, reads as false;
				// the setter writes only 255 or 0.
				return (Overlay.DefaultDrawingAttributes.Transparency == 255);
			}
			set{
				if (value){
					Overlay.DefaultDrawingAttributes.Transparency =   255;
				}
				else{
					Overlay.DefaultDrawingAttributes.Transparency =   0;
				}
			}
		}
		public event StylusEventHandler sharedNotes_StylusUp;
		public event StylusEventHandler sharedNotes_StylusDown;
		public event StylusEventHandler sharedNotes_Packets;	}
}
