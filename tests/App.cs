using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilix.Ink.Note;
using Microsoft.Ink;
using Xunit;

namespace SharedNotes.Tests
{
	[CollectionDefinition("window")]
	public class WindowCollection : ICollectionFixture<App>
	{
	}

	/// <summary>
	/// The one SharedNotes window a process can hold (port 8221), started as a user starts it: with
	/// a .sn file on the command line, the name dialog answered "Tester". Its window thread runs it.
	/// </summary>
	public class App
	{
		const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		public SharedNotes Window;
		public readonly Point[] OpenedStroke = { new Point(500100, 500100), new Point(500900, 500400) };

		public App()
		{
			string path = Path.Combine(Path.GetTempPath(), "given.sn");
			Document given = new Document();
			given.Ink.CreateStroke(OpenedStroke);
			using (FileStream file = File.Create(path)) {
				given.Save(file);
			}
			ManualResetEvent shown = new ManualResetEvent(false);
			Thread ui = new Thread(delegate() {
				AnswerDialog<frmUserNameInput>(delegate(frmUserNameInput d) { d.txtName.Text = "Tester"; });
				Window = new SharedNotes(new string[] { path });
				Window.Shown += delegate { shown.Set(); };
				Application.Run(Window);
			});
			ui.IsBackground = true;
			ui.Start();
			Assert.True(shown.WaitOne(30000), "the window did not open");
			// the note takes the focus, as a user's first click into it gives it
			Call("note2_Enter", Window.note2, EventArgs.Empty);
		}

		/// <summary>Fills in the next modal dialog of type T that opens (Form for a message box), then presses its OK.</summary>
		public static void AnswerDialog<T>(Action<T> fill) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				foreach (Form f in Application.OpenForms) {
					if (f is T && f.Visible && f.Modal) {
						timer.Stop();
						fill((T) f);
						((Button) f.AcceptButton).PerformClick();
						return;
					}
				}
			};
			timer.Start();
		}

		public object Run(Func<object> f)
		{
			return Window.Invoke(f);
		}

		public void Run(MethodInvoker f)
		{
			Window.Invoke(f);
		}

		public object Get(string field)
		{
			return Run(delegate { return typeof(SharedNotes).GetField(field, Members).GetValue(Window); });
		}

		public object Call(string method, params object[] args)
		{
			return Run(delegate { return typeof(SharedNotes).GetMethod(method, Members).Invoke(Window, args); });
		}

		public static object CallOn(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, Members).Invoke(target, args);
		}

		public IPAddress LocalIP
		{
			get { return ((ConnectionManager) Get("connectionManager")).getLocalIP(); }
		}

		/// <summary>A left-button drag over the note, through the pixels given.</summary>
		public void Drag(params Point[] pixels)
		{
			Run(delegate {
				CallOn(Window.note2, "OnMouseDown", Mouse(pixels[0]));
				for (int i = 1; i < pixels.Length; i++) {
					CallOn(Window.note2, "OnMouseMove", Mouse(pixels[i]));
				}
				CallOn(Window.note2, "OnMouseUp", Mouse(pixels[pixels.Length - 1]));
			});
		}

		static MouseEventArgs Mouse(Point p)
		{
			return new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
		}

		/// <summary>Clicks a tool of the ink toolbar.</summary>
		public void Tool(string name)
		{
			Run(delegate {
				foreach (Control tool in Window.NoteToolbar1.Controls) {
					if (tool.Text == name) {
						((RadioButton) tool).PerformClick();
					}
				}
			});
		}

		/// <summary>The stroke of ink with just these points, or null.</summary>
		public static Stroke Find(Ink ink, Point[] points)
		{
			foreach (Stroke s in ink.Strokes) {
				if (string.Join(" ", s.GetPoints()) == string.Join(" ", points)) {
					return s;
				}
			}
			return null;
		}

		public static void Until(Func<bool> condition, string what)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition()) {
				Assert.True(DateTime.Now < end, what);
				Thread.Sleep(50);
			}
		}
	}

	/// <summary>
	/// Another peer, played by the project's own Connection on loopback.
	/// </summary>
	public class Peer : IDisposable
	{
		public readonly Connection Connection;
		public string Address;
		public readonly ArrayList Received = ArrayList.Synchronized(new ArrayList());

		public Peer(Connection connection)
		{
			Connection = connection;
			connection.SendToServer += delegate(object sender, SendEventArgs e) {
				if (!(e.Data is SeekPacket)) {
					Received.Add(e.Data);
				}
			};
		}

		/// <summary>Joins the window as a copy named name at address would.</summary>
		public static Peer Join(App app, string name, string address)
		{
			Peer peer = new Peer(new Connection(app.LocalIP));
			peer.Address = address;
			peer.Connection.Send(new IPAddressPacket(new string[] { address }, true, name));
			App.Until(delegate { return peer.Received.Count > 0; }, "no answer to the join");
			return peer;
		}

		/// <summary>Sends a pen stroke at the note's pixel, and returns it.</summary>
		public Point[] SendStroke(App app, Point pixel)
		{
			Point[] ink = { pixel, new Point(pixel.X + 30, pixel.Y) };
			app.Run(delegate {
				using (Graphics g = app.Window.note2.CreateGraphics()) {
					app.Window.StaticRenderer.PixelToInkSpace(g, ref ink[0]);
					app.Window.StaticRenderer.PixelToInkSpace(g, ref ink[1]);
				}
			});
			InkDataPacket packet = new InkDataPacket(Address, 300, Color.Blue, 2);
			packet.addPacket(new int[] { ink[0].X, ink[0].Y, ink[1].X, ink[1].Y });
			packet.IsEnd = true;
			Connection.Send(packet);
			App.Until(delegate { return app.Window.ClientsInk.Contains(Address) && App.Find((Ink) app.Window.ClientsInk[Address], ink) != null; }, "the stroke did not arrive");
			return ink;
		}

		public T Wait<T>(Func<T, bool> match) where T : SharedNotesPacket
		{
			T found = null;
			App.Until(delegate {
				foreach (object o in Received.ToArray()) {
					if (o is T && match((T) o)) {
						found = (T) o;
						return true;
					}
				}
				return false;
			}, "no " + typeof(T).Name + " came: " + string.Join(",", Array.ConvertAll(Received.ToArray(), delegate(object o) { return o.GetType().Name; })));
			return found;
		}

		public void Dispose()
		{
			Connection.KillThreads();
			Connection.NetConnection.Close();
		}
	}
}
