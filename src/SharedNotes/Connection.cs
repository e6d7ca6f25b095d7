using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace SharedNotes {
	/// <summary>
	/// Represents a connection to another user via network
	/// a thread is created that reads the network stream continously
	/// </summary>
	public class Connection
	{
		ConnectionState myState;
		int ID;
		TcpClient myConnection;
		MemoryStream myReadBuffer;
		Thread processReadInfo;
		Thread readStream;
		Thread seekConn;
		volatile bool killed;	//Set to end the threads; Mono cannot always abort them

		IPAddress connectedToAddress;
		IPAddress ownAddress;

		/// <summary>
		/// The server connection
		/// </summary>
		public TcpClient NetConnection {
			get { return myConnection; }
		}

		int PROCESS_READ_THREAD_SLEEP = 50;	//Time to sleep between processing memory stream
		int READ_THREAD_SLEEP = 50;			//time to sleep between reading network stream
		int SEEK_THREAD_SLEEP = 1000;		//Time to sleep before sending a seek packet
		
		/// <summary>
		/// Event that should be added to when a packet is recieved by this computer
		/// </summary>
		public event SendEventHandler SendToServer;

		/// <summary>
		/// Event that should be added to when the connection closes
		/// </summary>
		public event CloseConnectionEventHandler ConnectionClose;

		/// <summary>
		/// The state of the computers connected
		/// </summary>
		public ConnectionState State {
			get { return myState; }
			set { myState = value; }

		}

		/// <summary>
		/// The unique client ID of this client
		/// currently not used
		/// </summary>
		public int ClientID {
			get { return ID; }
			set { ID = value; }
		}

		/// <summary>
		/// The address of the computer currently connected to
		/// </summary>
		public IPAddress ConnectedIP {
			get { return connectedToAddress; }
			set {
				connectedToAddress = value;
			}
		}


		/// <summary>
		/// My IP Address
		/// </summary>
		public IPAddress MyIPAddr {
			get { return ownAddress; }
			set { ownAddress = value; }
		}


		/// <summary>
		/// Constructor wraps an accepted connection and starts the threads
		/// </summary>
		/// <param name="clientConnection"></param>
		public Connection(TcpClient clientConnection) {
			// An accepted connection starts with no peer address; ConnectedIP is set only when the
			// peer's id packet arrives.
			myState = ConnectionState.Connected;
			connectedToAddress = null;
			myConnection = clientConnection;
			startThreads();
		}

		/// <summary>
		/// Constructor connects to the given address and starts the threads
		/// </summary>
		/// <param name="ipAddress"></param>
		public Connection(IPAddress ipAddress) {
			myConnection = new TcpClient();
			myReadBuffer = new MemoryStream();
			try {
				// Port 8221 must match the port the ConnectionManager listener binds.
				myConnection.Connect(ipAddress, 8221);
				myState = ConnectionState.Connected;
				connectedToAddress = ipAddress;
			}catch(Exception e) {
				myState = ConnectionState.NotConneced;
				// A failed connection still calls startThreads, but the threads see killed and
				// leave their loops at once.
				killed = true;	//A connection that failed runs no threads
				MessageBox.Show("Error connecting to server: " + e.Message);
			}
			startThreads();
		}

		/// <summary>
		/// Starts the threads
		/// </summary>
		private void startThreads() {
			// The buffer is created before any thread starts, since the reader and the processor
			// both lock it.
			myReadBuffer = new MemoryStream();
			readStream = new Thread(new ThreadStart(this.ReadThreadStart));
			readStream.Name = "Client Network Stream Reader";
			readStream.IsBackground = true;
			readStream.Start();

			processReadInfo = new Thread(new ThreadStart(this.ProcessThreadStart));
			processReadInfo.Name = "Client Memory Stream Processer";
			processReadInfo.IsBackground = true;
			processReadInfo.Start();

			seekConn = new Thread(new ThreadStart(this.SeekThreadStart));
			seekConn.Name = "Client Seek Packet";
			seekConn.IsBackground = true;
			seekConn.Start();
		}

		/// <summary>
		/// Thread that continously reads the network stream
		/// </summary>
		public void ReadThreadStart() {
			while(!killed) {
				Thread.Sleep(READ_THREAD_SLEEP);
				// GetNextAvailablePacket moves the position to the start under the same lock, so
				// seeking to the end keeps new bytes after the unprocessed ones.
				lock(myReadBuffer) {
					//seek to the end of the read buffer
					myReadBuffer.Seek(0, SeekOrigin.End);
					try {
						NetworkStream stream = this.myConnection.GetStream();

						//If information has been sent to the client
						if(stream.CanRead && stream.DataAvailable) {
							byte[] bytes = new byte[1024];
							int count = 0;
							
							//Read all available information ina  loop
							do {
								// A read returning 0 writes nothing to the buffer.
								count = stream.Read(bytes, 0, bytes.Length);
								myReadBuffer.Write(bytes, 0, count);
							}while(stream.DataAvailable);
							
						}	
					}catch(Exception) {
						// The close event runs on this thread while the buffer lock is held, and
						// the loop keeps going until KillThreads sets killed.
						CloseConnection(new CloseConnectionEventArgs(this));
					}
				}
			}
		}

		/// <summary>
		/// Thread that reads packets from the memory stream
		/// and passes them on for processing
		/// </summary>
		public void ProcessThreadStart(){
			while(!killed) {
				Thread.Sleep(this.PROCESS_READ_THREAD_SLEEP);
				object nextObj = this.GetNextAvailablePacket();
				if(nextObj != null) {	
					this.ProcessForClient(nextObj);
				}
			}
		}
		
		/// <summary>
		/// Thread that sends seek information after a sleep to discover others alias
		/// </summary>
		public void SeekThreadStart() {
			while(!killed) {
				Thread.Sleep(SEEK_THREAD_SLEEP);
				try {
					// ownAddress stays null until MyIPAddr is set, and the NullReferenceException
					// is swallowed, so no seek packet goes out before then.
					Send(new SeekPacket(ownAddress.ToString()));
				}catch {	}
			}
		}

		/// <summary>
		/// Handles a packet when there is no connection; does nothing
		/// </summary>
		/// <param name="nextObj"></param>
		private void ProcessForNoConnection(object nextObj) {
		}
		
		/// <summary>
		/// Processes packet if it is being sent to another computer so it calls the event method
		/// </summary>
		/// <param name="nextObj"></param>
		private void ProcessForClient(object nextObj) {
			// Handlers of SendToServer run on the processing thread, not the UI thread.
			ServerProcessSend(new SendEventArgs((SharedNotesPacket)nextObj));
		}


		/// <summary>
		/// Takes the next available packet in the read stream
		/// </summary>
		/// <returns>Next available packet in the stream</returns>
		public object GetNextAvailablePacket() {
			lock(myReadBuffer) {
				if(myReadBuffer.CanRead) {
					int packetSize = 0;
					byte[] bytes = new byte[3];
					
					//Used to know how big the packet will be
					//The packet begins with three bytes that describes its size
					myReadBuffer.Seek(0,SeekOrigin.Begin);
					myReadBuffer.Read(bytes, 0, bytes.Length);
					for(int i = 0;i<bytes.Length;i++) {
						int sV = (bytes.Length - i - 1) * 8;
						// Big-endian: header bytes 0x00 0x01 0x2C give 0*65536 + 1*256 + 44 = 300.
						// An empty buffer gives 0 and returns null.
						packetSize += bytes[i] * (int) Math.Pow(2, sV);
					}

					//read the packet with byte size determined
					if(packetSize > 0 && myReadBuffer.Length >= bytes.Length + packetSize) {

						// Only a complete packet is taken; a partial one stays in the buffer until
						// the reader appends the rest.
						byte[] bytePacket = new byte[packetSize];
						myReadBuffer.Read(bytePacket, 0, packetSize);
						// The bytes after the packet are moved to the front so the next header
						// always starts at position 0.
						byte[] remaining = new byte[myReadBuffer.Length - (bytes.Length + packetSize)];
						myReadBuffer.Read(remaining, 0, remaining.Length);
						myReadBuffer.SetLength(0);	//The same buffer, as the reader thread locks it
						myReadBuffer.Write(remaining, 0, remaining.Length);
						

						try {
							MemoryStream pStream = new MemoryStream(bytePacket);
							BinaryFormatter formatter = new BinaryFormatter();
							formatter.Binder = new PacketBinder();
							// The packet bytes are already gone from the buffer, so a packet that
							// fails here is dropped for good.
							object obj = formatter.Deserialize(pStream);
							return obj;
						}catch(SerializationException e) {
							//Not valid Packet
							Console.WriteLine(e);
							return null;
						}
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Sends the object as a packet (method assumes it can pass the
		/// packet and it is either a subclass of SharedNotes packet or string).
		/// Packet structure:
		/// (3 byte int length of the packet), packet as serialized object
		/// </summary>
		/// <param name="sendObject"></param>
		public void Send(object sendObject) {

			try {
				NetworkStream stream = myConnection.GetStream();
				BinaryFormatter formatter = new BinaryFormatter();
				MemoryStream bytePacket = new MemoryStream();
				formatter.Serialize(bytePacket, sendObject);
				byte[] bytes = bytePacket.ToArray();
				byte[] packetLength = new byte[3];
				int size = bytes.Length;
				
				//put the size of the packet in the first three bytes
				for(int i=0;i<packetLength.Length;i++) {
					int sV = (packetLength.Length - i - 1) * 8;
					// Size 1000 gives the bytes 0x00, 0x03, 0xE8; three bytes hold sizes up to
					// 16,777,215.
					packetLength[i] = Convert.ToByte((size & (0xFF<<sV))>>sV);
				}

				MemoryStream sendBytes = new MemoryStream();
				sendBytes.Write(packetLength, 0, packetLength.Length);
				sendBytes.Write(bytes, 0, bytes.Length);

				byte[] toSend = sendBytes.ToArray();
				// Header and body go out in a single Write call.
				stream.Write(toSend, 0, toSend.Length);
			} catch (Exception) {
				CloseConnection(new CloseConnectionEventArgs(this));
			}
		}
		/// <summary>
		/// Kills all online threads so the client can release resources
		/// </summary>
		public void KillThreads() {
			// Each thread stops after its current sleep, the seek thread up to 1000 ms later; the
			// socket is not closed here.
			killed = true;
			processReadInfo = null;
			readStream = null;
			seekConn = null;
		}

		/// <summary>
		/// Event handler that callls itself if a packet has to be sent from the other computers
		/// </summary>
		/// <param name="args">contains the packet being sent</param>
		protected virtual void ServerProcessSend(SendEventArgs args) {
			if(SendToServer != null)

				SendToServer(this,args);
		}


		/// <summary>
		/// Event handler when this connection closes
		/// </summary>
		/// <param name="args"></param>
		protected virtual void CloseConnection(CloseConnectionEventArgs args) {
			if(ConnectionClose != null)
				ConnectionClose(this, args);
		}

		/// <summary>
		/// Lets the formatter make only the packets and the types they are made of,
		/// whatever types a received stream names
		/// </summary>
		class PacketBinder : SerializationBinder {
			/// <summary>
			/// Every type reachable inside a packet must be listed, or packets holding it fail to
			/// deserialize.
			/// </summary>
			static Type[] packetTypes = {typeof(IPAddressPacket), typeof(InkDataPacket), typeof(DeleteStrokePacket),
				typeof(SeekPacket), typeof(MoveStrokePacket), typeof(CutPacket), typeof(ColorPacket),
				typeof(ReconstructedStroke), typeof(SharedNotesInkMode), typeof(Microsoft.Ink.InkOverlayEraserMode),
				typeof(System.Collections.ArrayList), typeof(System.Drawing.Point), typeof(System.Drawing.Rectangle),
				typeof(System.Drawing.Color)};

			public override Type BindToType(string assemblyName, string typeName) {
				foreach(Type type in packetTypes) {
					// Matching uses the full type name only; assemblyName is ignored.
					if(type.FullName == typeName) {
						return type;
					}
				}
				// GetNextAvailablePacket catches this and drops the packet.
				throw new SerializationException("Not a SharedNotes packet: " + typeName);
			}
		}
	}
}
