/*
 * Wraps one packet to send with a send event; the packet is set at construction and read through
 * Data.
 */
using System;

namespace SharedNotes
{
	/// <summary>
	/// Summary description for SendEventArgs.
	/// </summary>
	public class SendEventArgs: EventArgs {
		

		private SharedNotesPacket objToSend;
		public SharedNotesPacket Data {
			get {
				return objToSend;
			}
		}
		public SendEventArgs(SharedNotesPacket packet){
			objToSend = packet;
		}

	}
}
