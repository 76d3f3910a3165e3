/*
 * Shows a modal role picker with a password box and keeps the dialog open until the typed password
 * matches a fixed string. The caller reads UserName only after ShowDialog returns OK. The role
 * list has two fixed entries, and the constructor preselects the caller's current role.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LabVIEWXYScope
{
    internal sealed class PermissionLoginDialog : Form
    {
        private readonly ComboBox userComboBox;
        private readonly TextBox passwordTextBox;

        public string UserName
        {
            // The list is DropDownList and the constructor sets SelectedIndex, so this returns one
            // of the two listed roles rather than null.
            get { return userComboBox.SelectedItem as string; }
        }

        public PermissionLoginDialog(string currentUser)
        {
            Text = "权限登录";
            ClientSize = new Size(320, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;

            Controls.Add(new Label { Text = "用户角色:", Location = new Point(25, 22), AutoSize = true });
            userComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(105, 18), Width = 170 };
            userComboBox.Items.AddRange(new object[] { "Administrator", "Developer" });
            // Any value other than "Developer", null included, preselects Administrator at index
            // 0.
            userComboBox.SelectedIndex = currentUser == "Developer" ? 1 : 0;
            Controls.Add(userComboBox);

            Controls.Add(new Label { Text = "密码:", Location = new Point(25, 57), AutoSize = true });
            passwordTextBox = new TextBox { Location = new Point(105, 53), Width = 170, UseSystemPasswordChar = true };
            Controls.Add(passwordTextBox);

            Button ok = new Button { Text = "登录", DialogResult = DialogResult.OK, Location = new Point(105, 95), Width = 80 };
            Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(195, 95), Width = 80 };
            ok.Click += ValidatePassword;
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Runs from the OK button's Click, including Enter through AcceptButton. The button has
        /// already set the form's DialogResult to OK before Click fires, so resetting it to None on
        /// a mismatch keeps the dialog open for another try.
        /// </summary>
        private void ValidatePassword(object sender, EventArgs e)
        {
            if (passwordTextBox.Text != "PASSWORD_PLACEHOLDER")
            {
                MessageBox.Show(this, "密码错误。", "登录失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                passwordTextBox.SelectAll();
                passwordTextBox.Focus();
                DialogResult = DialogResult.None;
            }
        }
    }
}
