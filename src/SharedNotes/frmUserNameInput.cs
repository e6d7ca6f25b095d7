/*
 * A fixed-size dialog, centred on the screen, with one name box and only an OK button, which Enter
 * also presses. txtName is public so the typed name can be read after the dialog closes.
 */
using System.Windows.Forms;

namespace SharedNotes
{
	/// <summary>
	/// Asks the user's name, shown to the other peers.
	/// </summary>
	public class frmUserNameInput : Form
	{
		public TextBox txtName;
		private Button btnOK;

		public frmUserNameInput()
		{
			Label lblPrompt = new Label();
			lblPrompt.Text = "Your name:";
			lblPrompt.SetBounds(12, 15, 70, 20);
			txtName = new TextBox();
			txtName.SetBounds(85, 12, 180, 20);
			btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(190, 45, 75, 25);
			Controls.AddRange(new Control[] {lblPrompt, txtName, btnOK});
			AcceptButton = btnOK;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new System.Drawing.Size(280, 80);
			Text = "SharedNotes";
		}
	}
}
