/*
 * Carries the connection to close with a close-connection event; the connection is fixed at
 * construction and exposed read-only.
 */
using System;

namespace SharedNotes
{
	/// <summary>
	/// Summary description for CloseConnectionEventArgs.
	/// </summary>
	public class CloseConnectionEventArgs:EventArgs{
		private Connection closeConnection;
		public Connection CloseConnection{
			get{
				return closeConnection;
			}
		}
		
		public CloseConnectionEventArgs(Connection closeConnection){
			this.closeConnection = closeConnection;
			
		}
	}
}
