/*
 * Declares delegate signatures for send, connection-lost, connection-change, close-connection and
 * stylus events; StylusEventHandler takes the StylusDataBase base type, so one signature serves
 * stylus down, up and packet data.
 */
using System.Collections;
using System.Windows.Forms;
using Agilix.Ink.Note;
using Agilix.Ink;
using Microsoft.StylusInput;
using Microsoft.StylusInput.PluginData;
using Microsoft.Ink;
using MyNote;
namespace SharedNotes
{
	public delegate void SendEventHandler(object sender,SendEventArgs args);
	public delegate void ConnectionLostEventHandler(object sender,string clientIP);
	public delegate void ConnectionChangeEventHandler(object sender, Hashtable clients);
	public delegate void CloseConnectionEventHandler(object sender,CloseConnectionEventArgs args);	
	public delegate void StylusEventHandler(object sender, StylusDataBase e);	

}
