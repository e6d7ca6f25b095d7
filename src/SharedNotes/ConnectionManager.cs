using System;
using System.Net;
using System.Collections;
using System.Threading;
using System.Net.Sockets;

namespace SharedNotes {
	/// <summary>
	/// This class Manages connections to clients connected to the current client
	/// </summary>
	public class ConnectionManager {
		
		/// <summary>
		/// Event handler that sends the new name ip hash table to all listing class
		/// </summary>
		public event ConnectionChangeEventHandler ConnectionChanged;

		/// <summary>
		/// Event that contains name of the client that lost connections
		/// </summary>
		public event ConnectionLostEventHandler ConnectionLost;
		Thread connectionListenerThread; //Thread that listens to the port for incoming messages and new connections

		//The lists of connetions to the other machines
		public ArrayList TCPClientConnections;      //Connection to the other users

		public ArrayList clientIPs; //The IP Addresses of the other clients
		public IPAddress localAddr; //IPAddress of the local machine

		public ArrayList clientsToConnect; //IP Addresses of clients that have not been connected to yet
		public Hashtable nameToIP; //Holds a mapping of client names to IPs

		ArrayList connectionsToKill; //List to hold connections to kill

		string name; //The clients name

		SharedNotes sharedNotes; //Hoding the current client

		public static int THREAD_SLEEP_LENGTH = 50; //Timeout to sleep the thread

		/// <summary>
		/// Constructor for the connection manager: grabs the local address from the
		/// network interface and starts the connectionManagerThread
		/// </summary>
		/// <param name="s">The SharedNotes used to handle incoming events</param>
		/// <param name="name">The name of the client on the network</param>
		public ConnectionManager(SharedNotes s, string name) {
			sharedNotes = s;
			this.name = name;
			TCPClientConnections = new ArrayList();
			clientIPs = new ArrayList();	

			//Get the local IP address
			String strHostName = Dns.GetHostName();
			// Only the first resolved address is used, and the listener binds to that address
			// alone, so peers must reach this one.
			IPHostEntry iphostentry = Dns.Resolve(strHostName);
			IPAddress[] addrList = iphostentry.AddressList;
			localAddr = addrList[0];

			connectionsToKill = new ArrayList();
			clientsToConnect = new ArrayList();
			nameToIP = new Hashtable();

			connectionListenerThread = new Thread(new ThreadStart(this.ConnectionThreadStart));
			connectionListenerThread.Name = "Connection Listener";
			connectionListenerThread.IsBackground = true;
			connectionListenerThread.Start();
		}

		/// <summary>
		/// Disposes resources and closes threads
		/// </summary>
		/// <param name="disposing"></param>
		public void Dispose(bool disposing) {
			if(disposing) {
				foreach(Connection conn in TCPClientConnections) {
					// KillThreads stops the threads but leaves the sockets open.
					conn.KillThreads();
				}
				connectionListenerThread.Abort();
			}
		}

		/// <summary>
		/// Get's the IP Address of this client
		/// </summary>
		/// <returns>This clients IP Address</returns>
		public IPAddress getLocalIP() {
			return localAddr;
		}

		/// <summary>
		/// Returns the clientIP's variable for other classes to use
		/// </summary>
		/// <returns>IP Addresses of clients connected to</returns>
		public ArrayList getClientIPs() {
			return clientIPs;
		}

		/// <summary>
		/// This function is called when the user wants to connect to a network
		/// client, sends a copy of its IP Address and clients it is connected to
		/// </summary>
		/// <param name="ipAddress">IP Address of another client</param>
		public void connect(IPAddress ipAddress) {
			// A connection that failed is neither registered nor wired to events, and is dropped
			// here.
			Connection conn = new Connection(ipAddress);
			if(conn.State == ConnectionState.Connected) {
				conn.SendToServer += new SendEventHandler(HandleProcessPacket);
				conn.ConnectionClose += new CloseConnectionEventHandler(newConnection_ConnectionClose);
				conn.MyIPAddr = localAddr;
				lock(TCPClientConnections) {
					TCPClientConnections.Add(conn);
				}
				lock(clientIPs) {
					clientIPs.Add(ipAddress.ToString());
				}
			
				string[] addrs = new string[] {localAddr.ToString()};
				// The id flag asks the peer for its address list; the reply comes back with the
				// flag false.
				conn.Send(new IPAddressPacket(addrs, true, name));
			}
		}
		
		/// <summary>
		/// Routes the packet to the appropriate handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void HandleProcessPacket(object sender, SendEventArgs args) {
			
			SharedNotesPacket packet = args.Data;
			// Packets of any other type, seek packets among them, are ignored here.
			if(packet.packet_type == SharedNotesPacket.INK_DATA_PACKET || 
				packet.packet_type == SharedNotesPacket.ERASER_DATA_PACKET ||
				packet.packet_type == SharedNotesPacket.MOVE_DATA_PACKET ||
				packet.packet_type == SharedNotesPacket.COLOR_DATA_PACKET){
				sharedNotes.HandleProcessPacket(sender, args);
			} else if(packet.packet_type == SharedNotesPacket.IPADDRESS_PACKET) {
				HandleProcessAddressPacket(sender, (IPAddressPacket)packet);
			}
		}

		/// <summary>
		/// Process arrays of IPAddress packets displayed here for client managment logic
		/// sends alias and id of client when intially connected for naming purposes
		/// </summary>
		/// <param name="sender">The connection</param>
		private void HandleProcessAddressPacket(object sender, IPAddressPacket rPacket) {
			Connection conn = (Connection)sender;
			//handels when a new client connect to the machine
			if(rPacket.getIsId()) {
				// The own address goes first, because the receiver takes element 0 as the sender's
				// address.
				string[] sendIPs = new string[clientIPs.Count + 1];
				sendIPs[0] = localAddr.ToString();
				for(int i=1;i<=clientIPs.Count;i++) {
					sendIPs[i] = (string)clientIPs[i-1];
				}
				//sends client id back to the user who requested
				conn.Send(new IPAddressPacket(sendIPs, false, name));
				
				foreach(Microsoft.Ink.Stroke s in sharedNotes.note2.Ink.Strokes) {
					// Strokes with transparency 255 are fully transparent and are not sent.
					if(s.DrawingAttributes.Transparency != 255) {
						int[] pPacketData = s.GetPacketData();
						// Values per point: 30 ints for 10 points gives 3.
						int pSize = pPacketData.Length / s.PacketCount;
						InkDataPacket packet = new InkDataPacket(localAddr.ToString(), 
							(int)s.DrawingAttributes.Width, 
							s.DrawingAttributes.Color, pSize);
						packet.addPacket(pPacketData);
						packet.IsEnd = true;
						if(s.DrawingAttributes.RasterOperation == Microsoft.Ink.RasterOperation.MaskPen) {
							packet.Mode = SharedNotesInkMode.HighlighterMode;
						}
						conn.Send(packet);
					}
				}

				// Public ink is sent under the owner name "public" rather than this machine's
				// address.
				if(sharedNotes.ClientsInk.Contains("public")) {
					Microsoft.Ink.Ink other = (Microsoft.Ink.Ink)sharedNotes.ClientsInk["public"];
					foreach(Microsoft.Ink.Stroke s in other.Strokes) {
						if(s.DrawingAttributes.Transparency != 255) {
							int[] pPacketData = s.GetPacketData();
							int pSize = pPacketData.Length / s.PacketCount;
							InkDataPacket packet = new InkDataPacket("public", 
								(int)s.DrawingAttributes.Width, 
								s.DrawingAttributes.Color, pSize);
							packet.addPacket(pPacketData);
							packet.IsEnd = true;
							if(s.DrawingAttributes.RasterOperation == Microsoft.Ink.RasterOperation.MaskPen) {
								packet.Mode = SharedNotesInkMode.HighlighterMode;
							}
							conn.Send(packet);
						}
					}
				}
				// Locks are taken as clientIPs then nameToIP, the same order as in the close
				// handler.
				lock(clientIPs) {
					lock(nameToIP) {
						clientIPs.Add(rPacket.getIPAddress()[0]);
						nameToIP[rPacket.getName()] = rPacket.getIPAddress()[0];
						ConnectionChanged(this, nameToIP);
					}
				}
				// Accepted connections get their peer address only here.
				conn.ConnectedIP = IPAddress.Parse(rPacket.getIPAddress()[0]);
				conn.MyIPAddr = localAddr;
				

			} else {//Process new ip addresses if they are not in the list
				string[] ipAddrs = rPacket.getIPAddress();
				lock(nameToIP) {
					// Entries are keyed by name, so a later packet with the same name replaces the
					// address.
					nameToIP[rPacket.getName()] = rPacket.getIPAddress()[0];
					ConnectionChanged(this, nameToIP);
				}
				lock(clientIPs) {
					foreach(string addr in ipAddrs) {
						if(!clientIPs.Contains(addr)) {
							// connect takes clientIPs again on this thread, which Monitor allows;
							// it adds the address on success, so a repeat in the list is skipped.
							connect(IPAddress.Parse(addr));
						}
					}
				}
			}
		}

		/// <summary>
		/// The connection thread contstantly listen to the port
		/// </summary>
		public void ConnectionThreadStart() {
			//create a listener object and pass the local address and port of the server
			Int32 port = 8221;
			TcpListener listener;
			// Port 8221 matches the port Connection connects to.
			listener = new TcpListener(localAddr, port);
		
			//start the listener
			listener.Start();

			//indefinitly wait for connections and sleep in between
			while(true) {
				Thread.Sleep(THREAD_SLEEP_LENGTH);
				if(listener.Pending()) {
					// Pending is checked first so the accept never blocks and each pass still
					// reaches the kill list.
					TcpClient client = listener.AcceptTcpClient();
					//create new connection
					Connection conn = new Connection(client);

					conn.SendToServer += new SendEventHandler(HandleProcessPacket);
					conn.ConnectionClose += new CloseConnectionEventHandler(newConnection_ConnectionClose);
					
					lock(TCPClientConnections) {
						TCPClientConnections.Add(conn);
					}
				}

				// TCPClientConnections first, as send takes it before a failed send's close takes connectionsToKill
				lock(TCPClientConnections) {
				lock(connectionsToKill) {
					foreach(Connection pConn in connectionsToKill) {
						pConn.KillThreads();
						// Already held above; the lock is reentrant on the same thread.
						lock(TCPClientConnections) {
							TCPClientConnections.Remove(pConn);
						}
					}
					connectionsToKill.Clear();
				}
				}
			}
		}


		/// <summary>
		/// Sends the given packet to all clients
		/// </summary>
		/// <param name="packet">A packet of inheriting SharedNotesPacket to send</param>
		public void send(SharedNotesPacket packet) {
			// A connection whose send fails only queues itself for removal, so this loop's list is
			// not changed while it runs.
			lock(TCPClientConnections) {
				foreach(Connection conn in TCPClientConnections) {
					conn.Send(packet);
				}
			}
		}
	
		/// <summary>
		/// process all incoming connection close requests
		/// </summary>
		/// <param name="sender">The Connection requesting to close</param>
		/// <param name="args">None</param>
		private void newConnection_ConnectionClose(object sender, CloseConnectionEventArgs args) {
			Connection closedConn = args.CloseConnection;
			//Close the connection to stop communication
			closedConn.NetConnection.Close();
			//Get the IPAddress of the connection to remove it from the list of connetions
			IPAddress connectedIP = closedConn.ConnectedIP;
			
			// Stays empty when the address is not in clientIPs.
			string foundIP = "";
			//Set the mapping of address to client
			lock(clientIPs) {
				lock(nameToIP) {
					foreach(string ip in clientIPs) {
						if(ip.Equals(connectedIP.ToString())) {
							foundIP = ip;
							// The break after Remove is needed; continuing a foreach over a
							// changed ArrayList throws InvalidOperationException.
							clientIPs.Remove(ip);
							//remove the client name mapping
							foreach(DictionaryEntry de in nameToIP) {
								if(de.Value.Equals(ip)) {
									// The same holds for the Hashtable, hence the break.
									nameToIP.Remove(de.Key);
									break;
								}
							}
							break;
						}
					}
				}
			}
			//Send the hash table that has been updated to the parent class
			ConnectionLost(this, foundIP);
			ConnectionChanged(this, nameToIP);

			//Kill the connection accepted threads on next loop
			lock(connectionsToKill) {
				// Removal from TCPClientConnections waits for the listener loop, since this
				// handler can run inside send's loop over that list.
				connectionsToKill.Add(closedConn);
			}

	
		}
	}
}
