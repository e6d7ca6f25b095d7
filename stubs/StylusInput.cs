// Stand-in for Microsoft.StylusInput and Microsoft.StylusInput.PluginData (the Tablet PC
// real-time stylus library), which no package registry serves: the stylus data that the
// Agilix.Ink overlay stand-in raises, as ink-space x, y ints.
using Microsoft.StylusInput.PluginData;

namespace Microsoft.StylusInput
{
	public delegate void StylusDownEventHandler(object sender, StylusDownData e);
	public delegate void StylusUpEventHandler(object sender, StylusUpData e);
	public delegate void PacketsEventHandler(object sender, PacketsData e);
}

namespace Microsoft.StylusInput.PluginData
{
	public abstract class StylusDataBase
	{
		private int[] data;

		protected StylusDataBase(int[] data) {
			this.data = data;
		}
		/// <summary>The packets, x then y for each.</summary>
		public int[] GetData() {
			return data;
		}
	}

	public class StylusDownData : StylusDataBase
	{
		public StylusDownData(int[] data) : base(data) {
		}
	}

	public class StylusUpData : StylusDataBase
	{
		public StylusUpData(int[] data) : base(data) {
		}
	}

	public class PacketsData : StylusDataBase
	{
		public PacketsData(int[] data) : base(data) {
		}
	}
}
