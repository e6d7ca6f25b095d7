/*
 * A fixed-size dialog, centred on its owner, that asks for a peer's IP address. txtIPAddress is
 * public so the typed text can be read once the dialog closes, and each button closes the dialog
 * with its own DialogResult.
 */
using System.Windows.Forms;

namespace SharedNotes
{
	/// <summary>
	/// Asks the address of a peer to join.
	/// </summary>
	public class ClientConnect : Form
	{
		public TextBox txtIPAddress;
		private Button btnOK;
		private Button btnCancel;

		public ClientConnect()
		{
			Label lblPrompt = new Label();
			lblPrompt.Text = "IP address:";
			lblPrompt.SetBounds(12, 15, 70, 20);
			txtIPAddress = new TextBox();
			txtIPAddress.SetBounds(85, 12, 180, 20);
			btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(109, 45, 75, 25);
			btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(190, 45, 75, 25);
			Controls.AddRange(new Control[] {lblPrompt, txtIPAddress, btnOK, btnCancel});
			// Enter presses OK and Esc presses Cancel while the dialog is shown modally.
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(280, 80);
			Text = "Join Session";
		}
	}
}
