/*
 * Builds a fixed-size, centered account dialog with a user name box and a masked password box.
 * Clicking OK copies both texts into the static AccountInfo fields, and the dialog then closes
 * with the OK button's DialogResult. Cancel closes the dialog without storing anything. The caller
 * reads the result and the stored fields after the dialog returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AccountInfoLibrary
{
    /// <summary>
    /// Asks for the account's user name and password and stores them in AccountInfo. For an active
    /// staff member the OK button answers Yes, which PromptForInfo(owner) takes as success.
    /// </summary>
    public class LoginWindow : Form
    {
        private readonly TextBox _userNameTextBox;
        private readonly TextBox _passwordTextBox;

        public LoginWindow(bool isActiveStaff, bool isHeadlessHardware)
        {
            Text = "Account";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(330, 110);

            _userNameTextBox = new TextBox { Name = "_userNameTextBox", Location = new Point(100, 12), Size = new Size(218, 20) };
            _passwordTextBox = new TextBox { Name = "_passwordTextBox", Location = new Point(100, 42), Size = new Size(218, 20), UseSystemPasswordChar = true };
            // The caller tells staff from other accounts only by this result, so any check on the
            // returned value must accept DialogResult.OK as well as DialogResult.Yes.
            var okButton = new Button { Name = "_okButton", Text = "OK", Location = new Point(162, 76), DialogResult = isActiveStaff ? DialogResult.Yes : DialogResult.OK };
            var cancelButton = new Button { Name = "_cancelButton", Text = "Cancel", Location = new Point(243, 76), DialogResult = DialogResult.Cancel };
            // The handler runs while the button's Click is raised, before the modal dialog closes,
            // so the values are already stored when ShowDialog returns.
            okButton.Click += (sender, e) =>
            {
                AccountInfo.UserName = _userNameTextBox.Text;
                AccountInfo.Password_RawText = _passwordTextBox.Text;
            };

            Controls.Add(new Label { Text = "User name:", Location = new Point(12, 15), AutoSize = true });
            Controls.Add(_userNameTextBox);
            Controls.Add(new Label { Text = "Password:", Location = new Point(12, 45), AutoSize = true });
            Controls.Add(_passwordTextBox);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            // Pressing Enter clicks OK, which runs the handler above and stores the fields.
            // Pressing Esc clicks Cancel, which leaves AccountInfo as it was.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}
