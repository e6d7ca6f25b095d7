using Microsoft.StylusInput;
using Agilix.Ink;
namespace SharedNotes
{
	/// <summary>
	/// Summary description for NavigationMode.
	/// </summary>
	public class NavigationMode : StylusMode
	{

		/// <summary>
		/// Sets no state of its own; any behaviour comes from StylusMode.
		/// </summary>
		public NavigationMode()
		{	


		}
	}
}
