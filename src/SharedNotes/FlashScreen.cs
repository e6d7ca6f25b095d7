using System.Windows.Forms;

namespace SharedNotes
{
	/// <summary>
	/// The start-up screen; SharedNotes only declares one.
	/// </summary>
	public class FlashScreen : Form
	{
	}
}
