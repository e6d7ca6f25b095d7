/*
 * These tests check the peer protocol from the network side. Each one plays another peer over a
 * real loopback TCP connection on port 8221, either accepted with Accept or joined with Peer.Join.
 * They cover the name exchange, the passing on of addresses, live ink in both directions, the
 * privacy filter, a peer leaving, the framing of packets, and a refused connection. Checks of the
 * window's lists run on the window's thread through Lists, and painting is checked by rendering
 * the note into a bitmap.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Ink;
using Xunit;

namespace SharedNotes.Tests
{
	[Collection("window")]
	public class PeerTests
	{
		readonly App app;

		public PeerTests(App app)
		{
			this.app = app;
		}

		/// <summary>A copy listening on address, as another peer's would.</summary>
		static Peer Accept(string address, Action join)
		{
			// The listener starts before join runs, so the window's connect finds it.
			// AcceptTcpClient then blocks until the window connects, and the finally block stops
			// the listener whether or not that happens.
			TcpListener listener = new TcpListener(IPAddress.Parse(address), 8221);
			listener.Start();
			try {
				join();
				return new Peer(new Connection(listener.AcceptTcpClient()));
			} finally {
				listener.Stop();
			}
		}

		bool Lists(string name)
		{
			return (bool) app.Run(delegate {
				bool listed = false;
				foreach (ListViewItem user in ((ListView) app.Get("listUsers")).Items) {
					listed |= user.Text == name;
				}
				// A name counts only if it is in both the user list and the privacy list, so a
				// peer listed in only one of them does not count yet.
				return listed && ((CheckedListBox) app.Get("listUsersPrivacy")).Items.Contains(name);
			});
		}

		[Fact]
		public void JoinSessionSwapsNamesAndTitles()
		{
			Peer a = Accept("127.0.0.4", delegate {
				app.Run(delegate {
					App.AnswerDialog<ClientConnect>(delegate(ClientConnect d) { d.txtIPAddress.Text = "127.0.0.4"; });
					app.Call("miJoinSession_Click", null, EventArgs.Empty);
				});
			});
			using (a) {
				// The window's first packet is an identifying one that carries its typed name and
				// local address. The reply is not identifying and gives the peer's name.
				IPAddressPacket id = a.Wait<IPAddressPacket>(delegate(IPAddressPacket p) { return p.getIsId(); });
				Assert.Equal("Tester", id.getName());
				Assert.Equal(app.LocalIP.ToString(), id.getIPAddress()[0]);
				a.Connection.Send(new IPAddressPacket(new string[] { "127.0.0.4" }, false, "PeerA"));

				App.Until(delegate { return Lists("PeerA"); }, "PeerA is not listed");
				Assert.Equal("SharedNotes: Connected to 127.0.0.4", app.Run(delegate { return app.Window.Text; }));
			}
		}

		[Fact]
		public void AJoinedPeerHandsOnTheOthersAddresses()
		{
			Peer b = Accept("127.0.0.5", delegate {
				((ConnectionManager) app.Get("connectionManager")).connect(IPAddress.Parse("127.0.0.5"));
			});
			using (b) {
				b.Wait<IPAddressPacket>(delegate(IPAddressPacket p) { return p.getIsId(); });
				Peer c = Accept("127.0.0.6", delegate {
					// The list holds both b's own address and c's, and the window is expected to
					// connect only to the one it has not yet joined, which this Accept receives.
					b.Connection.Send(new IPAddressPacket(new string[] { "127.0.0.5", "127.0.0.6" }, false, "PeerB"));
				});
				using (c) {
					Assert.Equal("Tester", c.Wait<IPAddressPacket>(delegate(IPAddressPacket p) { return p.getIsId(); }).getName());
				}
			}
		}

		[Fact]
		public void LiveInkCrossesBothWays()
		{
			using (Peer peer = Peer.Join(app, "PeerInk", "127.0.0.7")) {
				// the strokes already drawn come to a peer that joins
				peer.Wait<InkDataPacket>(delegate(InkDataPacket p) { return p.IsEnd && ((int[]) p.Data[0])[0] == app.OpenedStroke[0].X; });

				app.Drag(new Point(400, 100), new Point(420, 110), new Point(440, 130));
				Stroke drawn = app.Window.note2.Ink.Strokes[app.Window.note2.Ink.Strokes.Count - 1];
				int[] points = drawn.GetPacketData();
				peer.Wait<InkDataPacket>(delegate(InkDataPacket p) {
					int[] last = (int[]) p.Data[p.Data.Count - 1];
					return p.IsEnd && last[last.Length - 1] == points[points.Length - 1] && p.Width == 53;
				});

				InkDataPacket chunk = new InkDataPacket("127.0.0.7", 40, Color.Red, 2);
				chunk.Mode = SharedNotesInkMode.HighlighterMode;
				// Each int array holds x,y pairs, so the first chunk carries two points and the
				// second carries one. The window is expected to join them into one stroke only
				// once IsEnd arrives.
				chunk.addPacket(new int[] { 501000, 501000, 501500, 501200 });
				peer.Connection.Send(chunk);
				chunk.clearPacket();
				chunk.addPacket(new int[] { 502000, 501400 });
				chunk.IsEnd = true;
				peer.Connection.Send(chunk);

				App.Until(delegate { return app.Window.ClientsInk.Contains("127.0.0.7"); }, "the stroke did not arrive");
				Strokes strokes = ((Ink) app.Window.ClientsInk["127.0.0.7"]).Strokes;
				Assert.Equal(1, strokes.Count);
				Assert.Equal(new Point[] { new Point(501000, 501000), new Point(501500, 501200), new Point(502000, 501400) }, strokes[0].GetPoints());
				Assert.Equal(240f, strokes[0].DrawingAttributes.Width);
				Assert.Equal(Color.Red.ToArgb(), strokes[0].DrawingAttributes.Color.ToArgb());
				// The highlighter mode sent in the packet must turn into MaskPen, the same raster
				// operation the window uses for its own highlighter.
				Assert.Equal(RasterOperation.MaskPen, strokes[0].DrawingAttributes.RasterOperation);
			}
		}

		bool Painted(Point pixel)
		{
			return (bool) app.Run(delegate {
				using (Bitmap bitmap = new Bitmap(app.Window.note2.Width, app.Window.note2.Height))
				using (Graphics g = Graphics.FromImage(bitmap)) {
					app.Call("note2_Paint", app.Window.note2, new PaintEventArgs(g, app.Window.note2.ClientRectangle));
					// A new Bitmap starts fully transparent, so a nonzero alpha means that
					// note2_Paint drew something at that pixel.
					return bitmap.GetPixel(pixel.X, pixel.Y).A != 0;
				}
			});
		}

		[Fact]
		public void TheFilterHidesAUsersInk()
		{
			using (Peer peer = Peer.Join(app, "PeerFilter", "127.0.0.8")) {
				peer.SendStroke(app, new Point(300, 300));
				App.Until(delegate { return Lists("PeerFilter"); }, "PeerFilter is not listed");
				CheckedListBox filter = (CheckedListBox) app.Get("listUsersPrivacy");
				Point on = new Point(315, 300);
				// in one go on the window's thread, so that no list update from other peers comes between
				bool[] painted = (bool[]) app.Run(delegate {
					bool before = Painted(on);
					filter.SetItemChecked(filter.Items.IndexOf("PeerFilter"), true);
					bool ticked = Painted(on);
					filter.SetItemChecked(filter.Items.IndexOf("PeerFilter"), false);
					return new bool[] { before, ticked, Painted(on) };
				});
				// The ink must show, disappear while the peer is ticked in the filter, and show
				// again once the tick is removed.
				Assert.Equal(new bool[] { true, false, true }, painted);
			}
		}

		[Fact]
		public void ALeavingPeersInkStaysAsPublic()
		{
			Peer peer = Peer.Join(app, "PeerLeave", "127.0.0.9");
			Point[] stroke = peer.SendStroke(app, new Point(200, 400));
			App.Until(delegate { return Lists("PeerLeave"); }, "PeerLeave is not listed");
			peer.Dispose();

			// After the peer leaves, its ClientsInk entry is dropped, and its stroke is expected
			// in the Ink kept under "public".
			App.Until(delegate { return !app.Window.ClientsInk.Contains("127.0.0.9"); }, "the peer was not dropped");
			Assert.NotNull(App.Find((Ink) app.Window.ClientsInk["public"], stroke));
			Assert.False(Lists("PeerLeave"));
		}

		static byte[] Frame(object packet)
		{
			MemoryStream body = new MemoryStream();
			new BinaryFormatter().Serialize(body, packet);
			int size = (int) body.Length;
			MemoryStream frame = new MemoryStream();
			// The frame starts with a 3-byte big-endian length of the serialized body, so a
			// 300-byte body gives the bytes 0, 1 and 44; sizes above 16777215 lose their high
			// bits.
			frame.Write(new byte[] { (byte) (size >> 16), (byte) (size >> 8), (byte) size }, 0, 3);
			body.WriteTo(frame);
			return frame.ToArray();
		}

		[Fact]
		public void PacketsAreFramedAcrossSplitAndJoinedReads()
		{
			TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.10"), 8221);
			listener.Start();
			using (TcpClient sender = new TcpClient()) {
				sender.Connect(IPAddress.Parse("127.0.0.10"), 8221);
				Peer reader = new Peer(new Connection(listener.AcceptTcpClient()));
				listener.Stop();
				NetworkStream stream = sender.GetStream();

				byte[] first = Frame(new IPAddressPacket(new string[] { "1" }, false, "first"));
				// The first frame goes out in three writes with pauses between them: two bytes of
				// the three-byte header, then 40 bytes, then the rest. The reader must therefore
				// assemble both the header and the body across separate reads, which needs a frame
				// longer than 42 bytes.
				stream.Write(first, 0, 2);
				Thread.Sleep(300);
				stream.Write(first, 2, 40);
				Thread.Sleep(300);
				stream.Write(first, 42, first.Length - 42);
				byte[] second = Frame(new IPAddressPacket(new string[] { "2" }, false, "second"));
				byte[] third = Frame(new IPAddressPacket(new string[] { "3" }, false, "third"));
				// a type SharedNotes does not know is not made, and the packets after it still come
				byte[] unknown = Frame(new UnknownPacket());
				MemoryStream joined = new MemoryStream();
				joined.Write(second, 0, second.Length);
				joined.Write(unknown, 0, unknown.Length);
				joined.Write(third, 0, third.Length);
				// Three frames arrive in one write, so the reader must also split a single read
				// into packets.
				stream.Write(joined.ToArray(), 0, (int) joined.Length);

				using (reader) {
					App.Until(delegate { return reader.Received.Count == 3; }, "not all packets came");
					Assert.Equal(new string[] { "first", "second", "third" }, Array.ConvertAll(reader.Received.ToArray(), delegate(object p) { return ((IPAddressPacket) p).getName(); }));
				}
			}
		}

		[Fact]
		public void AJoinThatIsRefusedLeavesNoThreadsRunning()
		{
			// nothing listens on 127.0.0.3; the error shown is answered
			Connection refused = (Connection) app.Run(delegate {
				App.AnswerDialog<Form>(delegate { });
				return new Connection(IPAddress.Parse("127.0.0.3"));
			});
			// The connection is left not connected, and each of its three thread fields must then
			// stop running.
			Assert.Equal(ConnectionState.NotConneced, refused.State);
			foreach (string name in new string[] { "readStream", "processReadInfo", "seekConn" }) {
				Thread thread = (Thread) typeof(Connection).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(refused);
				App.Until(delegate { return !thread.IsAlive; }, name + " still runs");
			}
		}

		[Fact]
		public void APeerWithATakenNameStillJoins()
		{
			using (Peer first = Peer.Join(app, "Twin", "127.0.0.16"))
			using (Peer second = Peer.Join(app, "Twin", "127.0.0.17")) {
				// The second peer uses a name already taken and must still join; sending its
				// stroke shows that its connection is live.
				second.SendStroke(app, new Point(350, 120));
				Assert.True(Lists("Twin"));
			}
		}
	}

	/// <summary>
	/// This serializable packet has no members of its own and is defined only in the tests, and it
	/// serves as the frame the reader must skip.
	/// </summary>
	[Serializable]
	public class UnknownPacket : SharedNotesPacket
	{
	}
}
