/*
 * Defines the serializable messages exchanged between note sessions. A base packet carries an
 * integer packet_type that tags the concrete kind, and subclasses cover address announcements, ink
 * strokes, erasing, seeking, moving or cutting a selection, and recoloring. Each constructor sets
 * packet_type from the static codes. Ink and erase packets collect raw stylus int arrays through
 * addPacket. Move, cut and color packets collect ReconstructedStroke objects that hold points,
 * width, color and mode. Every field, including the objects inside the ArrayLists, must itself be
 * serializable for a packet to serialize.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.Ink;
using MyNote;

namespace SharedNotes{
	/// <summary>
	/// Summary description for Packets.
	/// </summary>
	[Serializable()]public class SharedNotesPacket{
		public int packet_type;
		/// <summary>
		/// Kind codes run from 0 to 5, one for each packet class except CutPacket, which takes the
		/// move code 3 from MoveStrokePacket's constructor.
		/// </summary>
		public static int SEEK_PACKET = 5;
		public static int INK_DATA_PACKET = 0;		
		public static int ERASER_DATA_PACKET = 2;
		public static int MOVE_DATA_PACKET = 3;
		public static int COLOR_DATA_PACKET = 4;
		public static int IPADDRESS_PACKET = 1;
		public SharedNotesPacket(){
			
		}
	}
	/// <summary>
	/// Announces a sender by an array of address strings, a flag and a name; all three are stored
	/// as given, and getIPAddress returns the same array, not a copy.
	/// </summary>
	[Serializable()]public class IPAddressPacket : SharedNotesPacket{
		private string[] ipAddress;
		private bool isId;
		private string name;
		public IPAddressPacket(string[] ipAddress,bool isId, string name){
			this.packet_type = SharedNotesPacket.IPADDRESS_PACKET;
			this.ipAddress = ipAddress;
			this.isId = isId;
			this.name = name;
		}
		public string[] getIPAddress(){
			return ipAddress;
		}
		public bool getIsId(){
			return isId;
		}
		public string getName(){
			return name;
		}
	}
	/// <summary>
	/// Summary description for InkDataPacket.
	/// </summary>
	[Serializable()]public class InkDataPacket: SharedNotesPacket{
		/// <summary>
		/// Each element is one int array passed to addPacket, so Data is a list of per-packet
		/// arrays, unlike DeleteStrokePacket, which flattens them.
		/// </summary>
		private ArrayList packetPoints;
		private Color color;
		private int width;
		private string ipAddress;
		private bool isEnd;
		/// <summary>
		/// Stored as given; nothing in this class checks it against the lengths of the added
		/// arrays.
		/// </summary>
		private int propertyCount;
		private SharedNotesInkMode mode;
		public ArrayList Data{
			get{
				return packetPoints;
			}
		}
		public Color PacketColor
		{
			get{
				return color;}
		}
		/// <summary>
		/// Starts with an empty list, IsEnd false and PenMode; callers change the mode and end flag
		/// afterwards through the properties.
		/// </summary>
		public InkDataPacket(string ipAddress,int width,Color color,int packetPropertyCount){
			this.packet_type =SharedNotesPacket.INK_DATA_PACKET;
			this.ipAddress = ipAddress;
			this.packetPoints = new ArrayList();
			this.width = width;
			this.color = color;
			isEnd = false;
			this.propertyCount = packetPropertyCount;
			this.mode = SharedNotesInkMode.PenMode;
		}
		/// <summary>
		/// True right after construction or after clearPacket, and false once any array, even an
		/// empty one, has been added.
		/// </summary>
		public bool isEmpty{
			get{
				return packetPoints.Count==0;
			}
		}

		public SharedNotesInkMode Mode
		{
			get{
				return mode;
			}
			set{
				mode = value;
			}
		}
		/// <summary>
		/// The array is stored by reference, so later changes the caller makes to it show up in the
		/// packet.
		/// </summary>
		public void addPacket(int [] packet){
			packetPoints.Add(packet);
		}
		public void clearPacket(){
			packetPoints.Clear();
		}
		public bool IsEnd
		{
			get
			{
				return isEnd;
			}
			set
			{
				isEnd = value;
			}
		}
		public int PacketPropertyCount
		{
			get{
				return propertyCount;
			}
			set{
				propertyCount = value;
			}
		}
		public string IpAddress
		{
			get{
				return ipAddress;
			}
			set{
				ipAddress = value;
			}
		}
		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}
		public Color Color 
		{
			get
			{return color;
			}
			set {color = value;}
		}
	}
	[Serializable()] public class DeleteStrokePacket: SharedNotesPacket{
		private ArrayList packetPoints;
		private string ipAddress;
		private int packetPropertyCount;
		private InkOverlayEraserMode eraserMode;

		private int size;
		public DeleteStrokePacket(string ipAddress,int packetPropertyCount,InkOverlayEraserMode eraserMode,int size){
			packetPoints = new ArrayList();
			this.ipAddress = ipAddress;
			this.packetPropertyCount = packetPropertyCount;
			this.packet_type = SharedNotesPacket.ERASER_DATA_PACKET;
			this.eraserMode = eraserMode;
			this.size = size;
		}
		public int EraserSize
		{
			get{
				return size;
			}
			set{
				size = value;
			}
		}
		public int PacketPropertyCount
		{
			get{
				return packetPropertyCount;
			}
			set{
				packetPropertyCount = value;
			}
		}
		public string IpAddress
		{
			get{
				return ipAddress;
			}
			set{
				ipAddress = value;
			}
		}

		public ArrayList Data
		{
			get
			{
				return packetPoints;
			}
			set
			{packetPoints = value;}
		}
		public void addPacket(int []packet){
			// AddRange appends each int on its own, so two 4-value arrays give a flat list of 8
			// ints, and the list itself does not keep the packet boundaries.
			packetPoints.AddRange(packet);
		}

		public void clearPacket(){
			packetPoints.Clear();
		}
		public InkOverlayEraserMode EraserMode{
			get{
				return eraserMode;
			}
			set{
				eraserMode = value;
			}
		}
	}
	/// <summary>
	/// Holds only the sender string and the seek code; this class gives no public accessor for the
	/// stored sender.
	/// </summary>
	[Serializable()] public class SeekPacket: SharedNotesPacket{
		private string ipAddress;
		public SeekPacket(string sender){
			this.ipAddress = sender;
			this.packet_type = SEEK_PACKET ;
		}
				
	}
	[Serializable()]public class MoveStrokePacket: SharedNotesPacket{
		private string ipAddress;
		private Rectangle selectionBoundingBox;
		private SharedNotesInkMode mode;
		private ArrayList reconstructedStrokes;
		private bool sent;
		/// <summary>
		/// IsSent starts true, and Mode is left at the enum default, PenMode, until it is set.
		/// </summary>
		public MoveStrokePacket(string ipAddress,Rectangle boundingBox){
			this.selectionBoundingBox = boundingBox;
			this.ipAddress = ipAddress;
			this.packet_type = SharedNotesPacket.MOVE_DATA_PACKET;
			this.reconstructedStrokes = new ArrayList();
			sent = true;
		}
		
		public bool IsSent
		{
			get
			{
				return sent;
			}
			set
			{
				sent = value;
			}
		}
		public void addReconstructedStroke(ReconstructedStroke rs){
			reconstructedStrokes.Add(rs);
		}
		public ArrayList Strokes{
			get{
				return reconstructedStrokes;
			}
		}
		/// <summary>
		/// Each read returns a new enumerator over the live list; adding or clearing strokes during
		/// iteration makes that enumerator invalid.
		/// </summary>
		public IEnumerator Enumerator{
			get{
				return reconstructedStrokes.GetEnumerator();
			}
		}
		public void clearReconstructedStrokes(){
			this.reconstructedStrokes.Clear();
		}
		public SharedNotesInkMode Mode{
			get{
				return mode;
			}
			set{
				mode = value;
			}
		}
		public string IpAddress{
			get{
				return ipAddress;
			}
			
		}
		public Rectangle SelectionBoundingBox{
			get{
				return selectionBoundingBox;
			}
			set{
				selectionBoundingBox = value;
			}
		}
		
	}
	/// <summary>
	/// A stroke snapshot carried inside move, cut and color packets; its values cannot be changed
	/// after construction, but the points array is held by reference.
	/// </summary>
	[Serializable()]public class ReconstructedStroke
	{
		private Point [] packetPoints;
		private int width;
		private Color color;
		private SharedNotesInkMode mode;
		public ReconstructedStroke(Point [] points, int width, Color color, SharedNotesInkMode mode){
			this.packetPoints = points;
			this.width = width;
			this.color = color;
			this.mode = mode;
		}
		public Point [] Points{
			get{
				return packetPoints;
			}
		}
		public int Width
		{
			get
			{
				return width;
			}
		}
		public Color Color{
			get{
				return color;
			}
		}

		public SharedNotesInkMode Mode
		{
			get{
				return mode;
			}
		}
	}
	/// <summary>
	/// Adds no members, and its packet_type stays MOVE_DATA_PACKET (3), so only its runtime type
	/// sets it apart from a move.
	/// </summary>
	[Serializable()]public class CutPacket:MoveStrokePacket{
		public CutPacket(string ipAddress,Rectangle boundingBox):base(ipAddress,boundingBox){
			
		}
	}
	/// <summary>
	/// Works like MoveStrokePacket but has no Mode; clearStrokes and clearReconstructedStrokes both
	/// empty the same list.
	/// </summary>
	[Serializable()]public class ColorPacket: SharedNotesPacket{
		private string ipAddress;
		private Rectangle selectionBoundingBox;
		private bool sent;
		private ArrayList reconstructedStrokes;
		public ColorPacket(string ipAddress,Rectangle boundingBox){
			this.selectionBoundingBox = boundingBox;
			this.ipAddress = ipAddress;
			this.packet_type =SharedNotesPacket.COLOR_DATA_PACKET;
			reconstructedStrokes = new ArrayList();
			sent = true;
		}
		
		public bool IsSent
		{
			get
			{
				return sent;
			}
			set
			{
				sent = value;
			}
		}
		public void addReconstructedStroke(ReconstructedStroke rs){
			reconstructedStrokes.Add(rs);
		}
		public void clearStrokes(){
			reconstructedStrokes.Clear();
		}
		public ArrayList Strokes{
			get
			{
				return reconstructedStrokes;
			}
		}
		public IEnumerator Enumerator{
			get{
				return reconstructedStrokes.GetEnumerator();
			}
		}
		public void clearReconstructedStrokes(){
			this.reconstructedStrokes.Clear();
		}
		
		public string IpAddress{
			get{
				return ipAddress;
			}
			
		}
		public Rectangle SelectionBoundingBox{
			get{
				return selectionBoundingBox;
			}
			set{
				selectionBoundingBox = value;
			}
		}

		
	}

}
