/*
 * A fixed-size, topmost Windows Forms dialog signs a staff member in for a named application. It
 * closes with DialogResult.OK only when the account check succeeds and reports an active staff
 * member. The constructor builds the controls and either binds a list of key/value usernames to a
 * drop-down or shows a free-text login box. It also loads two embedded font files into unmanaged
 * memory that lives until Dispose. A click, or Enter in either text box, validates the input,
 * hashes the password and awaits AccountInfo.GetAccountInfo; failures show a message and reset the
 * form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PlayerAccountAuthorizationSDK;

namespace AccountInfoLibrary
{
    public class StaffLoginWindow : Form
    {
        #region DLL Imports for font

        /// <summary>
        /// Registers font data held in memory with GDI for this process; pcFonts receives the
        /// number of fonts added.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv,
            [In] ref uint pcFonts);

        /// <summary>
        /// Holds the two embedded faces; the three fonts below are all built from its first family.
        /// </summary>
        private readonly PrivateFontCollection _fonts = new PrivateFontCollection();

        // the fonts' data, which must stay until the collection is disposed
        private readonly List<IntPtr> _fontMemory = new List<IntPtr>();

        #endregion

        #region Variables

        private Font _mainFontBig;
        private Font _mainFontButtons;

        private Font _mainFontSmall;
        /// <summary>
        /// Only used to suffix the window title.
        /// </summary>
        private readonly string _application;
        /// <summary>
        /// Filled from the login text box at the start of each attempt, so after the dialog returns
        /// OK it holds the login that passed the check.
        /// </summary>
        public string UserName;
        private IContainer _components;
        private Label _authorization;
        private ToolTip _info;
        private Button _loginButton;
        private Label _password;
        private Label _userNameLabel;
        private ComboBox _usernameConstant;
        private TextBox _passwordTextBox;
        private TextBox _usernameTextBox;
        private ImageList _imageListPasswordStates;
        private ImageList _imageListUserStates;
        private PictureBox _logoPictureBox;

        #endregion

        /// <summary>
        /// usernames may be null, in which case the user types the login; otherwise each pair's
        /// Value is shown and its Key becomes the login.
        /// </summary>
        public StaffLoginWindow(string application, List<KeyValuePair<string, string>> usernames)
        {
            _application = application;
            InitializeComponent();

            // For example, application "Reports" gives the title "АВТОРИЗАЦИЯ - Reports".
            Text = string.Concat(Text, " - ", _application);

            #region set filter for text box

            // Both boxes route Enter to the same login handler as the button.
            _usernameTextBox.KeyPress += UserLoginModifyKeyPress;
            _passwordTextBox.KeyPress += UserLoginModifyKeyPress;

            #endregion

            #region set values

            _setValues(usernames);

            #endregion

            #region set fonts

            // Each resource is copied into CoTaskMem because AddMemoryFont and
            // AddFontMemResourceEx take a pointer; the pointer is kept in _fontMemory.
            var fontData = Properties.Resources.FFF_Tusj;
            var fontPointer = Marshal.AllocCoTaskMem(fontData.Length);
            Marshal.Copy(fontData, 0, fontPointer, fontData.Length);
            _fonts.AddMemoryFont(fontPointer, Properties.Resources.FFF_Tusj.Length);
            // Receives the count of fonts GDI registered; the value is not read.
            uint dummy = 0;

            AddFontMemResourceEx(fontPointer, (uint)Properties.Resources.FFF_Tusj.Length, IntPtr.Zero, ref dummy);
            _fontMemory.Add(fontPointer);

            fontData = Properties.Resources.FFF_Tusj_Bold;
            fontPointer = Marshal.AllocCoTaskMem(fontData.Length);
            Marshal.Copy(fontData, 0, fontPointer, fontData.Length);
            _fonts.AddMemoryFont(fontPointer, Properties.Resources.FFF_Tusj_Bold.Length);
            uint dummyBoldItalic = 0;

            AddFontMemResourceEx(fontPointer, (uint)Properties.Resources.FFF_Tusj_Bold.Length, IntPtr.Zero,
                ref dummyBoldItalic);
            _fontMemory.Add(fontPointer);

            // Created here at 32, 24 and 19 points but applied only in the Load handler, where
            // they replace the designer fonts.
            _mainFontBig = new Font(_fonts.Families[0], 32);
            _mainFontSmall = new Font(_fonts.Families[0], 24);
            _mainFontButtons = new Font(_fonts.Families[0], 19);

            #endregion
        }

        /// <summary>
        /// Child components and controls are disposed first, then the private fonts, the collection
        /// and finally the unmanaged font memory, so no Font still points into freed memory.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (_components != null)
                    _components.Dispose();
            base.Dispose(disposing);
            if (disposing)
            {
                _mainFontBig.Dispose();
                _mainFontSmall.Dispose();
                _mainFontButtons.Dispose();
                _fonts.Dispose();
                _fontMemory.ForEach(Marshal.FreeCoTaskMem);
            }
        }

        private void InitializeComponent()
        {
            _components = new Container();
            var resources = new ComponentResourceManager(typeof(StaffLoginWindow));
            _authorization = new Label();
            _info = new ToolTip(_components);
            _usernameTextBox = new TextBox();
            _passwordTextBox = new TextBox();
            _loginButton = new Button();
            _userNameLabel = new Label();
            _password = new Label();
            _usernameConstant = new ComboBox();
            _imageListUserStates = new ImageList(_components);
            _imageListPasswordStates = new ImageList(_components);
            _logoPictureBox = new PictureBox();
            ((ISupportInitialize)_logoPictureBox).BeginInit();
            SuspendLayout();
            // 
            // _authorization
            // 
            _authorization.Anchor = AnchorStyles.Top;
            _authorization.AutoSize = true;
            _authorization.BackColor = Color.Transparent;
            _authorization.Font = new Font("FFF Tusj", 20F, FontStyle.Bold, GraphicsUnit.Point, 204);
            _authorization.Location = new Point(254, 6);
            _authorization.Name = "_authorization";
            _authorization.Size = new Size(160, 31);
            _authorization.TabIndex = 3;
            _authorization.Text = "Авторизация";
            _authorization.UseCompatibleTextRendering = true;
            // 
            // _usernameTextBox
            // 
            _usernameTextBox.Anchor = AnchorStyles.Top;
            _usernameTextBox.Font = new Font("FFF Tusj", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 204);
            _usernameTextBox.Location = new Point(227, 131);
            _usernameTextBox.Name = "_usernameTextBox";
            _usernameTextBox.Size = new Size(264, 31);
            _usernameTextBox.TabIndex = 4;
            _info.SetToolTip(_usernameTextBox, "Введите ваше ФИО.");
            _usernameTextBox.Visible = false;
            // 
            // _passwordTextBox
            // 
            _passwordTextBox.Anchor = AnchorStyles.Top;
            _passwordTextBox.BackColor = Color.White;
            _passwordTextBox.Font = new Font("FFF Tusj", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 204);
            _passwordTextBox.ForeColor = Color.White;
            _passwordTextBox.Location = new Point(291, 176);
            _passwordTextBox.Name = "_passwordTextBox";
            _passwordTextBox.PasswordChar = '*';
            _passwordTextBox.Size = new Size(200, 31);
            _passwordTextBox.TabIndex = 6;
            _info.SetToolTip(_passwordTextBox, "Войдите под учетной записью сотрудника.");
            _passwordTextBox.UseSystemPasswordChar = true;
            // 
            // _loginButton
            // 
            _loginButton.Anchor = AnchorStyles.Top;
            _loginButton.BackColor = Color.FromArgb(243, 235, 202);
            _loginButton.FlatStyle = FlatStyle.Flat;
            _loginButton.Font = new Font("FFF Tusj", 15.75F, FontStyle.Bold, GraphicsUnit.Point, 204);
            _loginButton.Location = new Point(258, 210);
            _loginButton.Name = "_loginButton";
            _loginButton.Size = new Size(231, 88);
            _loginButton.TabIndex = 7;
            _loginButton.Text = "Войти";
            _loginButton.UseVisualStyleBackColor = false;
            _loginButton.Click += new EventHandler(_loginButton_Click);
            // 
            // _userNameLabel
            // 
            _userNameLabel.Anchor = AnchorStyles.Top;
            _userNameLabel.AutoSize = true;
            _userNameLabel.BackColor = Color.Transparent;
            _userNameLabel.Font = new Font("FFF Tusj", 24F, FontStyle.Bold, GraphicsUnit.Point, 204);
            _userNameLabel.Location = new Point(116, 121);
            _userNameLabel.Name = "_userNameLabel";
            _userNameLabel.Size = new Size(121, 37);
            _userNameLabel.TabIndex = 7;
            _userNameLabel.Text = "Логин:";
            _userNameLabel.UseCompatibleTextRendering = true;
            // 
            // _password
            // 
            _password.Anchor = AnchorStyles.Top;
            _password.AutoSize = true;
            _password.BackColor = Color.Transparent;
            _password.Font = new Font("FFF Tusj", 24F, FontStyle.Bold, GraphicsUnit.Point, 204);
            _password.Location = new Point(56, 166);
            _password.Name = "_password";
            _password.Size = new Size(182, 37);
            _password.TabIndex = 9;
            _password.Text = "Пароль:";
            _password.UseCompatibleTextRendering = true;
            // 
            // _usernameConstant
            // 
            _usernameConstant.Anchor = AnchorStyles.Top;
            _usernameConstant.BackColor = Color.White;
            _usernameConstant.DropDownStyle = ComboBoxStyle.DropDownList;
            _usernameConstant.Font = new Font("FFF Tusj", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 204);
            _usernameConstant.ForeColor = Color.DarkBlue;
            _usernameConstant.FormattingEnabled = true;
            _usernameConstant.Location = new Point(227, 131);
            _usernameConstant.Name = "_usernameConstant";
            _usernameConstant.Size = new Size(264, 33);
            _usernameConstant.TabIndex = 5;
            _usernameConstant.SelectedIndexChanged += new EventHandler(_usernameConstant_SelectedIndexChanged);
            // 
            // _imageListUserStates
            // 
            _imageListUserStates.ColorDepth = ColorDepth.Depth32Bit;
            _imageListUserStates.ImageSize = new Size(28, 30);
            _imageListUserStates.TransparentColor = Color.Transparent;
            // 
            // _imageListPasswordStates
            // 
            _imageListPasswordStates.ColorDepth = ColorDepth.Depth32Bit;
            _imageListPasswordStates.ImageSize = new Size(28, 30);
            _imageListPasswordStates.TransparentColor = Color.Transparent;
            // 
            // _logoPictureBox
            // 
            _logoPictureBox.BackgroundImage = Properties.Resources.SolneLorBlueLogo;
            _logoPictureBox.BackgroundImageLayout = ImageLayout.Stretch;
            _logoPictureBox.ImageLocation = null;
            _logoPictureBox.Location = new Point(608, 131);
            _logoPictureBox.Name = "_logoPictureBox";
            _logoPictureBox.Size = new Size(322, 154);
            _logoPictureBox.TabIndex = 1;
            _logoPictureBox.TabStop = false;
            // 
            // StaffLoginWindow
            // 
            AcceptButton = _loginButton;
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(931, 504);
            Controls.Add(_logoPictureBox);
            Controls.Add(_usernameConstant);
            Controls.Add(_passwordTextBox);
            Controls.Add(_password);
            Controls.Add(_userNameLabel);
            Controls.Add(_authorization);
            Controls.Add(_loginButton);
            Controls.Add(_usernameTextBox);
            DoubleBuffered = true;
            ForeColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "StaffLoginWindow";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "АВТОРИЗАЦИЯ";
            TopMost = true;
            Load += new EventHandler(StaffLoginWindow_Load);
            Shown += new EventHandler(StaffLoginWindow_Shown);
            ((ISupportInitialize)_logoPictureBox).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// With a null list the drop-down is hidden and the text box shown; otherwise the text box
        /// stays hidden and only receives the Key of each selection through
        /// _usernameConstant_SelectedIndexChanged.
        /// </summary>
        private void _setValues(List<KeyValuePair<string, string>> usernames)
        {
            if (usernames == null)
            {
                _usernameConstant.Visible = false;
                _usernameTextBox.Visible = true;
                return;
            }

            _usernameConstant.DataSource = usernames;
            _usernameConstant.DisplayMember = "Value";
            _usernameConstant.ValueMember = "Key";
            _usernameConstant.ForeColor = Color.DarkBlue;
        }

        /// <summary>
        /// Clears TopMost and disables the button for the length of the request; every non-success
        /// path ends in _resetLoginState, which restores both.
        /// </summary>
        private async Task _loginButtonClick(CancellationToken c = default)
        {
            TopMost = false;
            _loginButton.Enabled = false;

            UserName = _usernameTextBox.Text;

            // Only the MD5 hash of the password is passed to the account check.
            var password = SolnelorEyeLoginSDK.SolnelorEyeLogin.Md5Encode(_passwordTextBox.Text);

            try
            {
                var apiResult =
                    await AccountInfo.GetAccountInfo(UserName, password, c);

                // A failed result shows its ErrorMessage; a successful one is still refused unless
                // Data.IsActiveStaff is true.
                if (!apiResult.Success)
                {
                    MessageBox.Show(
                        "Ошибка авторизации.\r\n" +
                        apiResult.ErrorMessage, "Авторизация", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _resetLoginState();
                    return;
                }

                if (!apiResult.Data.IsActiveStaff)
                {
                    MessageBox.Show(
                        @"Доступ ограничен.
У учетной записи с таким логином и паролем нет доступа к функционалу компьютерной программы.", "Авторизация",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _resetLoginState();
                    return;
                }

                // The return skips the reset below, which is reached only from the catch.
                _closeWithSuccess();
                return;
            }
            catch (Exception)
            {
                // Any exception from the call, including cancellation, is reported as a connection
                // failure.
                MessageBox.Show(
                    @"Не удается установить соединение с сервером. Обратитесь к Администратору.", "Авторизация",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            _resetLoginState();
        }

        /// <summary>
        /// Re-posts itself to the UI thread via BeginInvoke when called off it; setting
        /// DialogResult before Close is what lets a ShowDialog caller see OK.
        /// </summary>
        private void _closeWithSuccess()
        {
            if (InvokeRequired)
            {
                var action = new UiAction(_closeWithSuccess);
                BeginInvoke(action);
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Uses the same thread marshalling; it clears the password and puts focus back on it so
        /// the user can retry.
        /// </summary>
        private void _resetLoginState()
        {
            if (InvokeRequired)
            {
                var action = new UiAction(_resetLoginState);
                BeginInvoke(action);
                return;
            }

            TopMost = true;
            _loginButton.Enabled = true;
            _passwordTextBox.Text = "";
            _passwordTextBox.Select();
        }

        #region Callbacks

        /// <summary>
        /// An empty login or password stops here with a warning and focus on the empty box;
        /// otherwise the async login runs without blocking the UI thread.
        /// </summary>
        private async void _loginButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_usernameTextBox.Text))
            {
                MessageBox.Show("Введите логин.", "Авторизация", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _usernameTextBox.Select();
                return;
            }

            if (string.IsNullOrEmpty(_passwordTextBox.Text))
            {
                MessageBox.Show("Введите пароль.", "Авторизация", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _passwordTextBox.Select();
                return;
            }

            await _loginButtonClick();
        }

        private void UserLoginModifyKeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 13 is carriage return, i.e. Enter.
            if (e.KeyChar == 13) _loginButton_Click(sender, e);
        }

        private void _usernameConstant_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only KeyValuePair items are copied; the Key, not the shown Value, becomes the login.
            if (_usernameConstant.SelectedItem is KeyValuePair<string, string> item) _usernameTextBox.Text = item.Key;
        }

        /// <summary>
        /// Puts the cursor on the first field the user must fill: the login box in free-text mode,
        /// otherwise the password.
        /// </summary>
        private void StaffLoginWindow_Shown(object sender, EventArgs e)
        {
            if (_usernameTextBox.Visible)
            {
                _usernameTextBox.Focus();
                return;
            }

            _passwordTextBox.Focus();
        }

        private void StaffLoginWindow_Load(object sender, EventArgs e)
        {
            _authorization.Font = _mainFontBig;
            _userNameLabel.Font = _mainFontSmall;
            _password.Font = _mainFontSmall;
            _loginButton.Font = _mainFontButtons;
            _usernameTextBox.Font = _mainFontSmall;
            _passwordTextBox.Font = _mainFontSmall;
        }

        #endregion

        /// <summary>
        /// Parameterless delegate used to hand the reset and close methods to BeginInvoke.
        /// </summary>
        private delegate void UiAction();
    }
}
