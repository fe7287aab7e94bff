/*
 * Shows a role picker that builds one check box per sb_Role row inside grpRole, re-checks the
 * preset codes on load, and writes the checked names and codes back into strRoleName and strRoleId
 * as comma-joined lists when confirmed. Callers read those public fields after the form closes,
 * and DefInstance hands out one shared instance that is recreated once it has been disposed.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Web.Services;
using YCH.CommonClass;

namespace BXD
{
	/// <summary>
	/// Summary description for FrmRefRole.
	/// </summary>
	public class FrmRefRole : ZhiBanCommon.Form
	{
		private System.Windows.Forms.Button btnsure;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox grpRole;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Comma-joined role names and codes of the selection; set them before showing to
		/// preselect, and read them after closing.
		/// </summary>
		public string strRoleName = string.Empty;
		public string strRoleId = string.Empty;
		public FrmRefRole()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnsure = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpRole = new System.Windows.Forms.GroupBox();
			this.SuspendLayout();
			// 
			// btnsure
			// 
			this.btnsure.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnsure.Location = new System.Drawing.Point(248, 424);
			this.btnsure.Name = "btnsure";
			this.btnsure.TabIndex = 1;
			this.btnsure.Text = "确定";
			this.btnsure.Click += new System.EventHandler(this.btnsure_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(384, 424);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "取消";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// grpRole
			// 
			this.grpRole.Location = new System.Drawing.Point(8, 8);
			this.grpRole.Name = "grpRole";
			this.grpRole.Size = new System.Drawing.Size(624, 400);
			this.grpRole.TabIndex = 3;
			this.grpRole.TabStop = false;
			// 
			// FrmRefRole
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(642, 464);
			this.Controls.Add(this.grpRole);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnsure);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "FrmRefRole";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "角色选择参照";
			this.Load += new System.EventHandler(this.FrmSetRole_Load);
			this.ResumeLayout(false);

		}
		#endregion
		private static FrmRefRole defInstance;

		/// <summary>
		/// Lazily creates the shared form and replaces it after disposal, so a closed form is never
		/// handed back.
		/// </summary>
		public static FrmRefRole DefInstance
		{
			get
			{
				if (defInstance == null)
					defInstance = new FrmRefRole();
				else if (defInstance.IsDisposed)
					defInstance = new FrmRefRole();
				return defInstance;
			}
		}

		private void FrmSetRole_Load(object sender, System.EventArgs e)
		{
			//初始化角色
			initRole();
			// Preselection needs both fields non-empty, but GetRole matches only on the codes.
			if(strRoleName!="" && strRoleId!="")
			{
				
				GetRole();
			}

		}

		//初始化角色
		private void initRole()
		{
			string strSql;
			// For zh-cn the name column is cRoleName; for any other culture the lowercased culture
			// name itself becomes the column name, with ] doubled so the bracket quoting holds.
			string strUICulture=YCH.CommonClass.ModCommonVariable.g_CurrentCultureName.ToLower();
			if(strUICulture=="zh-cn")
				strUICulture="cRoleName";

			strSql = "select cRoleCode as id,["+strUICulture.Replace("]","]]")+"] as 角色 from sb_Role";
			DataTable dtRole = Data.GetDataTable(strSql);
			for(int i=0;i<dtRole.Rows.Count;i++)
			{
				int top=20;//坐标
				int left=20;
				int hdistance=120;
				int vdistance=40;
			
				CheckBox chk=new CheckBox();
				chk.Name=i.ToString();
				chk.Text=dtRole.Rows[i]["角色"].ToString();
				// Tag keeps the role code that btnsure_Click collects and GetRole compares
				// against.
				chk.Tag=dtRole.Rows[i]["id"].ToString();
				// Five boxes per row: index 7 lands in row 1, column 2, at Top 60 and Left 260.
				chk.Top = top + (i/5)*vdistance;
				chk.Left = left + (i%5)*hdistance;
				chk.Width = 110;
				chk.Height = 30;
				chk.Checked=false;
				this.grpRole.Controls.Add(chk);
			}
		}
		//取消
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		/// <summary>
		/// 确定角色
		/// </summary>
		private void btnsure_Click(object sender, System.EventArgs e)
		{
			// Both lists are rebuilt from scratch, and every control in grpRole is cast to
			// CheckBox, which holds because initRole adds only check boxes there.
			strRoleName=string.Empty;
			strRoleId=string.Empty;
			for(int i=0;i<this.grpRole.Controls.Count;i++)
			{
				if(((CheckBox)this.grpRole.Controls[i]).Checked)
				{
					if(strRoleName==string.Empty)
					{
						strRoleName=((CheckBox)this.grpRole.Controls[i]).Text;
					}
					else
					{
						strRoleName=strRoleName+","+((CheckBox)this.grpRole.Controls[i]).Text;
					}

					if(strRoleId==string.Empty)
					{
						strRoleId=((CheckBox)this.grpRole.Controls[i]).Tag.ToString();
					}
					else
					{
						strRoleId=strRoleId+","+((CheckBox)this.grpRole.Controls[i]).Tag.ToString();
					}
				}
			}
			this.Close();
		}
		//获得角色信息
		private void GetRole()
		{
			for(int i=0;i<this.grpRole.Controls.Count;i++)
			{
				// Codes are split on commas and compared exactly, so "A,B" checks the boxes tagged
				// A and B.
				string[] roleId=strRoleId.Split(',');
				for(int j=0;j<roleId.Length;j++)
				{
					if(((CheckBox)this.grpRole.Controls[i]).Tag.ToString()==roleId[j])
					{
						((CheckBox)this.grpRole.Controls[i]).Checked=true;
					}
				}
			}
		}

		public override void ResetText()
		{
			base.ResetText ();
		}
	}
}
