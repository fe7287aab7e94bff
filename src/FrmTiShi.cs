/*
 * Fills a submit prompt for one order: on load it shows BXA08 from GDLBXA as the total, lists the
 * order's GDLBXB rows in txtDetail, and puts the approval role from HD_sp_BXDAuditRole in txtRole.
 * Callers set OrderID and OrderType before showing, and the two buttons only set the dialog
 * result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;



namespace BXD
{
	/// <summary>
	/// Summary description for FrmTiShi.
	/// </summary>
	public class FrmTiShi : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnSure;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblTotalMoney;
		private System.Windows.Forms.TextBox txtTotalMoney;
		private System.Windows.Forms.Label lblDetail;
		private System.Windows.Forms.TextBox txtDetail;
		private System.Windows.Forms.Label lblRole;
		private System.Windows.Forms.TextBox txtRole;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by the caller before Load; OrderID must parse as a long or the form stays blank.
		/// </summary>
		public string OrderID = "";
		public string OrderType = "";

		public FrmTiShi()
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
			this.btnSure = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblTotalMoney = new System.Windows.Forms.Label();
			this.txtTotalMoney = new System.Windows.Forms.TextBox();
			this.lblDetail = new System.Windows.Forms.Label();
			this.txtDetail = new System.Windows.Forms.TextBox();
			this.lblRole = new System.Windows.Forms.Label();
			this.txtRole = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnSure
			// 
			this.btnSure.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.btnSure.Location = new System.Drawing.Point(64, 168);
			this.btnSure.Name = "btnSure";
			this.btnSure.TabIndex = 0;
			this.btnSure.Text = "确定";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(184, 168);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "取消";
			// 
			// lblTotalMoney
			// 
			this.lblTotalMoney.Location = new System.Drawing.Point(12, 36);
			this.lblTotalMoney.Name = "lblTotalMoney";
			this.lblTotalMoney.Size = new System.Drawing.Size(48, 23);
			this.lblTotalMoney.TabIndex = 2;
			this.lblTotalMoney.Text = "总金额";
			// 
			// txtTotalMoney
			// 
			this.txtTotalMoney.Location = new System.Drawing.Point(72, 32);
			this.txtTotalMoney.Name = "txtTotalMoney";
			this.txtTotalMoney.Size = new System.Drawing.Size(224, 21);
			this.txtTotalMoney.TabIndex = 3;
			this.txtTotalMoney.Text = "";
			// 
			// lblDetail
			// 
			this.lblDetail.Location = new System.Drawing.Point(12, 68);
			this.lblDetail.Name = "lblDetail";
			this.lblDetail.Size = new System.Drawing.Size(56, 23);
			this.lblDetail.TabIndex = 4;
			this.lblDetail.Text = "单据明细";
			// 
			// txtDetail
			// 
			this.txtDetail.Location = new System.Drawing.Point(72, 64);
			this.txtDetail.Multiline = true;
			this.txtDetail.Name = "txtDetail";
			this.txtDetail.Size = new System.Drawing.Size(224, 56);
			this.txtDetail.TabIndex = 5;
			this.txtDetail.Text = "";
			// 
			// lblRole
			// 
			this.lblRole.Location = new System.Drawing.Point(8, 136);
			this.lblRole.Name = "lblRole";
			this.lblRole.Size = new System.Drawing.Size(56, 16);
			this.lblRole.TabIndex = 6;
			this.lblRole.Text = "审批角色";
			// 
			// txtRole
			// 
			this.txtRole.Location = new System.Drawing.Point(72, 128);
			this.txtRole.Name = "txtRole";
			this.txtRole.Size = new System.Drawing.Size(224, 21);
			this.txtRole.TabIndex = 7;
			this.txtRole.Text = "";
			// 
			// FrmTiShi
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(320, 206);
			this.Controls.Add(this.txtRole);
			this.Controls.Add(this.lblRole);
			this.Controls.Add(this.txtDetail);
			this.Controls.Add(this.lblDetail);
			this.Controls.Add(this.txtTotalMoney);
			this.Controls.Add(this.lblTotalMoney);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSure);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmTiShi";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "提交提示";
			this.Load += new System.EventHandler(this.FrmTiShi_Load);
			this.ResumeLayout(false);

		}
		#endregion
		private static FrmTiShi defInstance;

		public static FrmTiShi DefInstance
		{
			get
			{
				if (defInstance == null)
					defInstance = new FrmTiShi();
				else if (defInstance.IsDisposed)
					defInstance = new FrmTiShi();
				return defInstance;
			}
		}

		private void FrmTiShi_Load(object sender, System.EventArgs e)
		{
			long lngOrderID;
			// Only a value that parses as a long is spliced into the SQL text; otherwise every
			// field is left empty.
			if (!long.TryParse(this.OrderID, out lngOrderID))
				return;

			string strSql = "select BXA08 from GDLBXA where BXA01="+lngOrderID;
			DataTable dt = null;

			strSql = Data.GetOneResult(strSql);
			txtTotalMoney.Text = strSql;

			// OrderType "2" lists name and amount per line; any other value lists BXB80, account
			// and amount.
			if (this.OrderType.Trim()=="2")
			{
				strSql= "select BXB06 费用名称,BXB08 as 金额 from GDLBXB where BXB02="+lngOrderID;
			}
			else
			{
				strSql = "Select BXB80 单位,BXB06 as 账户,BXB08 as 金额 from GDLBXB where BXB02="+lngOrderID;
			}
			dt = Data.GetDataTable(strSql);
			// With no detail rows, both the detail box and the role box stay empty.
			if (dt== null || dt.Rows.Count==0)
				return;

			string strDetail = "";
			for (int i=0;i<dt.Rows.Count;i++)
			{
				if (this.OrderType.Trim()=="2")
				{
					if (strDetail=="")
					{
						strDetail = dt.Rows[i]["费用名称"].ToString() +"   "+ dt.Rows[i]["金额"].ToString() +"\n";
					}
					else
					{
						strDetail = strDetail + dt.Rows[i]["费用名称"].ToString() +"   "+ dt.Rows[i]["金额"].ToString() +"\n";
					}
				}
				else
				{
					if (strDetail=="")
					{
						strDetail = dt.Rows[i]["单位"].ToString() + "   "+ dt.Rows[i]["账户"].ToString() + "   "+ dt.Rows[i]["金额"].ToString() +"\n";
					}
					else
					{
						strDetail = strDetail + dt.Rows[i]["单位"].ToString() + "   "+ dt.Rows[i]["账户"].ToString() + "   "+ dt.Rows[i]["金额"].ToString() +"\n";
					}
				}
				// The role lookup sits inside the row loop, so it runs once per detail row and the
				// -1 or -2 message box can appear once per row; the last row's result is what
				// remains in txtRole.
				strSql = "HD_sp_BXDAuditRole @p_ID="+lngOrderID;
				strSql = Data.GetOneResult(strSql);
				if (strSql=="-1")
				{
					MessageBox.Show("单据不存在");
				}
				if (strSql=="-2")
				{
					MessageBox.Show("单据已提交");
				}
				if (strSql=="-3")
				{
					txtRole.Text="没有设置相应的基本流程";
				}
				// Only a result other than -1, -2 and -3 is taken as the role text; -3 leaves its
				// own note in txtRole instead.
				if (strSql=="-1" || strSql=="-2" || strSql=="-3")
				{
				}
				else
				{
					txtRole.Text = strSql;
				}
			}
			this.txtDetail.Text=strDetail;
		}
	
	}
}
