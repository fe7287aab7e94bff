/*
 * A fixed dialog that takes a masked password. OK closes it with DialogResult.Yes, and the caller
 * then reads IsValid, which asks sb_User for a row matching the logged-in user ID and the typed
 * text.
 */
using System;
using System.Windows.Forms;
using YCH.CommonClass;

namespace BXD
{
	/// <summary>
	/// InputBox 审批前的密码验证。
	/// </summary>
	public class InputBox : ZhiBanCommon.Form
	{
		private System.Windows.Forms.Label lblPwd;
		private System.Windows.Forms.TextBox txtPwd;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public InputBox()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblPwd = new System.Windows.Forms.Label();
			this.txtPwd = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblPwd.Location = new System.Drawing.Point(12, 18);
			this.lblPwd.Name = "lblPwd";
			this.lblPwd.Size = new System.Drawing.Size(60, 20);
			this.lblPwd.Text = "密  码";
			this.txtPwd.Location = new System.Drawing.Point(76, 14);
			this.txtPwd.Name = "txtPwd";
			this.txtPwd.PasswordChar = '*';
			this.txtPwd.Size = new System.Drawing.Size(180, 21);
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.btnOK.Location = new System.Drawing.Point(96, 50);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "确定";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(180, 50);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "取消";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(270, 84);
			this.Controls.Add(this.lblPwd);
			this.Controls.Add(this.txtPwd);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "密码验证";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// 输入的密码是否为当前登录用户的密码
		/// </summary>
		public bool IsValid
		{
			get
			{
				return Data.GetOneResult("select 1 from sb_User where sysUserID=@p0 and cPassword=@p1",
					ModCommonVariable.g_CurrentUserID, txtPwd.Text) == "1";
			}
		}
	}
}
