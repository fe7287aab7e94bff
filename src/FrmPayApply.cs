/*
 * Shows and edits one payment request, stored as a header row in GDLBXA and a detail row in
 * GDlBXB, then submits it to a workflow and sends it to a remote sync service. On load the form
 * fills in the applicant, department and company, and builds a four-entry payment-mode list. When
 * PayID is already set, it reads the stored record back. Saving either inserts both rows under a
 * newly generated serial or updates them by serial, and keeps the header key in PayID. Submitting
 * needs that key and asks for confirmation. It then calls a stored procedure and, on a positive
 * result, sends the flow and bill rows to the service and marks them synced.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using YCH.Windows.Forms;
using System.Data;
using YCH.CommonClass;
using ZhiBanCommon;

namespace BXD
{
	public class FrmPayApply : ZhiBanCommon.Form
	{
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblDate;
		private System.Windows.Forms.Label lblCompName;
		private System.Windows.Forms.ComboBox cmbCompName;
		private System.Windows.Forms.Label lblApply;
		private System.Windows.Forms.TextBox txtApply;
		private System.Windows.Forms.Label lblDept;
		private System.Windows.Forms.TextBox cmbDept;
		private System.Windows.Forms.Label lblMoney;
		private YCH.Windows.Forms.TextBox txtMoney;
		private System.Windows.Forms.Label lblPayFormat;
		private System.Windows.Forms.ComboBox cmbPayFormat;
		private System.Windows.Forms.Label lblMoneyCaptial;
		private System.Windows.Forms.TextBox txtMoneyCaptial;
		private System.Windows.Forms.Label lblCustomer;
		private System.Windows.Forms.TextBox txtCustomer;
		private System.Windows.Forms.Label lblReason;
		private System.Windows.Forms.TextBox txtReason;
		private System.Windows.Forms.Button btnTiJiao;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.DateTimePicker datTime;
		private System.Windows.Forms.Label lblType;
		private System.Windows.Forms.ComboBox cmbType;
		private System.Windows.Forms.Label lblBankCode;
		private System.Windows.Forms.TextBox txtBankCode;
		private System.Windows.Forms.Label lblOrder;
		private System.Windows.Forms.TextBox txtOrder;
		private static FrmPayApply defInstance;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Code and name of the applicant written into new rows. Load sets them from the signed-in
		/// person, and getData replaces them with the ones stored on an existing record.
		/// </summary>
		private string m_strPersonName = "";
		private string m_strPersonCode = "";

	
		/// <summary>
		/// Header key (BXA01) of the record being edited; empty means a new request. Load reads the
		/// record only when this is non-empty, so it has to be set before the form loads. Saving
		/// fills it so that submitting can use it.
		/// </summary>
		public string PayID = "";

		public  FrmPayApply()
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

		/// <summary>
		/// Hands out one shared form, building a new one when none exists or the last one was
		/// disposed, because a disposed form cannot be shown again.
		/// </summary>
		public static FrmPayApply DefInstance
		{
			get 
			{
				if (defInstance == null)
					defInstance = new FrmPayApply();
				else if (defInstance.IsDisposed)
					defInstance = new FrmPayApply();

				return defInstance;
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblDate = new System.Windows.Forms.Label();
			this.datTime = new System.Windows.Forms.DateTimePicker();
			this.lblCompName = new System.Windows.Forms.Label();
			this.cmbCompName = new System.Windows.Forms.ComboBox();
			this.lblApply = new System.Windows.Forms.Label();
			this.txtApply = new System.Windows.Forms.TextBox();
			this.lblDept = new System.Windows.Forms.Label();
			this.cmbDept = new System.Windows.Forms.TextBox();
			this.lblMoney = new System.Windows.Forms.Label();
			this.txtMoney = new YCH.Windows.Forms.TextBox();
			this.lblPayFormat = new System.Windows.Forms.Label();
			this.cmbPayFormat = new System.Windows.Forms.ComboBox();
			this.lblMoneyCaptial = new System.Windows.Forms.Label();
			this.txtMoneyCaptial = new System.Windows.Forms.TextBox();
			this.lblCustomer = new System.Windows.Forms.Label();
			this.txtCustomer = new System.Windows.Forms.TextBox();
			this.lblReason = new System.Windows.Forms.Label();
			this.txtReason = new System.Windows.Forms.TextBox();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnTiJiao = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblType = new System.Windows.Forms.Label();
			this.cmbType = new System.Windows.Forms.ComboBox();
			this.lblBankCode = new System.Windows.Forms.Label();
			this.txtBankCode = new System.Windows.Forms.TextBox();
			this.lblOrder = new System.Windows.Forms.Label();
			this.txtOrder = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.lblTitle.Location = new System.Drawing.Point(216, 8);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(160, 32);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.Text = "付款申请单";
			// 
			// lblDate
			// 
			this.lblDate.Location = new System.Drawing.Point(304, 72);
			this.lblDate.Name = "lblDate";
			this.lblDate.Size = new System.Drawing.Size(56, 16);
			this.lblDate.TabIndex = 29;
			this.lblDate.Text = "申请日期";
			// 
			// datTime
			// 
			this.datTime.CustomFormat = "yyyy-MM-dd";
			this.datTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.datTime.Location = new System.Drawing.Point(368, 72);
			this.datTime.Name = "datTime";
			this.datTime.Size = new System.Drawing.Size(176, 21);
			this.datTime.TabIndex = 38;
			// 
			// lblCompName
			// 
			this.lblCompName.Location = new System.Drawing.Point(48, 40);
			this.lblCompName.Name = "lblCompName";
			this.lblCompName.Size = new System.Drawing.Size(40, 16);
			this.lblCompName.TabIndex = 3;
			this.lblCompName.Text = "公司";
			// 
			// cmbCompName
			// 
			this.cmbCompName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCompName.Location = new System.Drawing.Point(120, 40);
			this.cmbCompName.Name = "cmbCompName";
			this.cmbCompName.Size = new System.Drawing.Size(424, 20);
			this.cmbCompName.TabIndex = 33;
			// 
			// lblApply
			// 
			this.lblApply.Location = new System.Drawing.Point(40, 72);
			this.lblApply.Name = "lblApply";
			this.lblApply.Size = new System.Drawing.Size(48, 23);
			this.lblApply.TabIndex = 5;
			this.lblApply.Text = "申请人";
			// 
			// txtApply
			// 
			this.txtApply.Location = new System.Drawing.Point(120, 72);
			this.txtApply.Name = "txtApply";
			this.txtApply.ReadOnly = true;
			this.txtApply.Size = new System.Drawing.Size(176, 21);
			this.txtApply.TabIndex = 35;
			this.txtApply.Text = "";
			// 
			// lblDept
			// 
			this.lblDept.Location = new System.Drawing.Point(312, 136);
			this.lblDept.Name = "lblDept";
			this.lblDept.Size = new System.Drawing.Size(40, 23);
			this.lblDept.TabIndex = 31;
			this.lblDept.Text = "部门";
			// 
			// cmbDept
			// 
			this.cmbDept.Location = new System.Drawing.Point(368, 136);
			this.cmbDept.Name = "cmbDept";
			this.cmbDept.ReadOnly = true;
			this.cmbDept.Size = new System.Drawing.Size(176, 21);
			this.cmbDept.TabIndex = 40;
			this.cmbDept.Text = "";
			// 
			// lblMoney
			// 
			this.lblMoney.Location = new System.Drawing.Point(16, 104);
			this.lblMoney.Name = "lblMoney";
			this.lblMoney.Size = new System.Drawing.Size(104, 23);
			this.lblMoney.TabIndex = 9;
			this.lblMoney.Text = "申请金额(人民币)";
			// 
			// txtMoney
			// 
			this.txtMoney.DefaultValue = "";
			this.txtMoney.LessThanZero = true;
			this.txtMoney.Location = new System.Drawing.Point(120, 104);
			this.txtMoney.Name = "txtMoney";
			this.txtMoney.NumericType = YCH.Windows.Forms.TextBox.NumericTypes.Money;
			this.txtMoney.OnlyNumber = true;
			this.txtMoney.Size = new System.Drawing.Size(176, 21);
			this.txtMoney.TabIndex = 36;
			this.txtMoney.Text = "";
			this.txtMoney.TextChanged += new System.EventHandler(this.txtMoney_TextChanged);
			// 
			// lblPayFormat
			// 
			this.lblPayFormat.Location = new System.Drawing.Point(32, 168);
			this.lblPayFormat.Name = "lblPayFormat";
			this.lblPayFormat.Size = new System.Drawing.Size(56, 16);
			this.lblPayFormat.TabIndex = 32;
			this.lblPayFormat.Text = "付款方式";
			// 
			// cmbPayFormat
			// 
			this.cmbPayFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbPayFormat.Location = new System.Drawing.Point(120, 168);
			this.cmbPayFormat.Name = "cmbPayFormat";
			this.cmbPayFormat.Size = new System.Drawing.Size(176, 20);
			this.cmbPayFormat.TabIndex = 41;
			// 
			// lblMoneyCaptial
			// 
			this.lblMoneyCaptial.Location = new System.Drawing.Point(24, 136);
			this.lblMoneyCaptial.Name = "lblMoneyCaptial";
			this.lblMoneyCaptial.Size = new System.Drawing.Size(64, 16);
			this.lblMoneyCaptial.TabIndex = 14;
			this.lblMoneyCaptial.Text = "金额大写";
			// 
			// txtMoneyCaptial
			// 
			this.txtMoneyCaptial.Location = new System.Drawing.Point(120, 136);
			this.txtMoneyCaptial.Name = "txtMoneyCaptial";
			this.txtMoneyCaptial.ReadOnly = true;
			this.txtMoneyCaptial.Size = new System.Drawing.Size(176, 21);
			this.txtMoneyCaptial.TabIndex = 37;
			this.txtMoneyCaptial.Text = "";
			// 
			// lblCustomer
			// 
			this.lblCustomer.Location = new System.Drawing.Point(16, 204);
			this.lblCustomer.Name = "lblCustomer";
			this.lblCustomer.Size = new System.Drawing.Size(96, 23);
			this.lblCustomer.TabIndex = 16;
			this.lblCustomer.Text = "收款单位全称";
			// 
			// txtCustomer
			// 
			this.txtCustomer.Location = new System.Drawing.Point(120, 200);
			this.txtCustomer.Name = "txtCustomer";
			this.txtCustomer.Size = new System.Drawing.Size(424, 21);
			this.txtCustomer.TabIndex = 43;
			this.txtCustomer.Text = "";
			// 
			// lblReason
			// 
			this.lblReason.Location = new System.Drawing.Point(24, 272);
			this.lblReason.Name = "lblReason";
			this.lblReason.Size = new System.Drawing.Size(64, 23);
			this.lblReason.TabIndex = 27;
			this.lblReason.Text = "申请事由";
			// 
			// txtReason
			// 
			this.txtReason.Location = new System.Drawing.Point(120, 264);
			this.txtReason.Multiline = true;
			this.txtReason.Name = "txtReason";
			this.txtReason.Size = new System.Drawing.Size(424, 152);
			this.txtReason.TabIndex = 45;
			this.txtReason.Text = "";
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(320, 432);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(54, 23);
			this.btnSave.TabIndex = 46;
			this.btnSave.Text = "保存";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnTiJiao
			// 
			this.btnTiJiao.Enabled = false;
			this.btnTiJiao.Location = new System.Drawing.Point(400, 432);
			this.btnTiJiao.Name = "btnTiJiao";
			this.btnTiJiao.Size = new System.Drawing.Size(64, 23);
			this.btnTiJiao.TabIndex = 47;
			this.btnTiJiao.Text = "提交";
			this.btnTiJiao.Click += new System.EventHandler(this.btnTiJiao_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(488, 432);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(64, 23);
			this.btnCancel.TabIndex = 48;
			this.btnCancel.Text = "取消";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblType
			// 
			this.lblType.Location = new System.Drawing.Point(32, 424);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(40, 16);
			this.lblType.TabIndex = 4;
			this.lblType.Text = "类别";
			this.lblType.Visible = false;
			// 
			// cmbType
			// 
			this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbType.Location = new System.Drawing.Point(80, 424);
			this.cmbType.Name = "cmbType";
			this.cmbType.Size = new System.Drawing.Size(176, 20);
			this.cmbType.TabIndex = 34;
			this.cmbType.Visible = false;
			// 
			// lblBankCode
			// 
			this.lblBankCode.Location = new System.Drawing.Point(16, 236);
			this.lblBankCode.Name = "lblBankCode";
			this.lblBankCode.Size = new System.Drawing.Size(80, 23);
			this.lblBankCode.TabIndex = 25;
			this.lblBankCode.Text = "开户行及账号";
			// 
			// txtBankCode
			// 
			this.txtBankCode.Location = new System.Drawing.Point(120, 232);
			this.txtBankCode.Name = "txtBankCode";
			this.txtBankCode.Size = new System.Drawing.Size(424, 21);
			this.txtBankCode.TabIndex = 44;
			this.txtBankCode.Text = "";
			// 
			// lblOrder
			// 
			this.lblOrder.Location = new System.Drawing.Point(312, 104);
			this.lblOrder.Name = "lblOrder";
			this.lblOrder.Size = new System.Drawing.Size(48, 23);
			this.lblOrder.TabIndex = 30;
			this.lblOrder.Text = "流水号";
			// 
			// txtOrder
			// 
			this.txtOrder.Location = new System.Drawing.Point(368, 104);
			this.txtOrder.Name = "txtOrder";
			this.txtOrder.ReadOnly = true;
			this.txtOrder.Size = new System.Drawing.Size(176, 21);
			this.txtOrder.TabIndex = 39;
			this.txtOrder.Text = "";
			// 
			// FrmPayApply
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(570, 472);
			this.Controls.Add(this.txtOrder);
			this.Controls.Add(this.txtBankCode);
			this.Controls.Add(this.txtReason);
			this.Controls.Add(this.txtCustomer);
			this.Controls.Add(this.txtMoneyCaptial);
			this.Controls.Add(this.txtMoney);
			this.Controls.Add(this.txtApply);
			this.Controls.Add(this.cmbDept);
			this.Controls.Add(this.lblOrder);
			this.Controls.Add(this.lblBankCode);
			this.Controls.Add(this.cmbType);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnTiJiao);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.lblReason);
			this.Controls.Add(this.lblCustomer);
			this.Controls.Add(this.lblMoneyCaptial);
			this.Controls.Add(this.cmbPayFormat);
			this.Controls.Add(this.lblPayFormat);
			this.Controls.Add(this.lblMoney);
			this.Controls.Add(this.lblDept);
			this.Controls.Add(this.lblApply);
			this.Controls.Add(this.cmbCompName);
			this.Controls.Add(this.lblCompName);
			this.Controls.Add(this.datTime);
			this.Controls.Add(this.lblDate);
			this.Controls.Add(this.lblTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "FrmPayApply";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "付款申请单";
			this.Load += new System.EventHandler(this.FrmPayApply_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. a'b
		/// becomes a''b. Null is returned as is and then adds nothing when concatenated.
		/// </summary>
		private static string SqlText(string value)
		{
			if(value == null)
				return value;
			return value.Replace("'", "''");
		}

		private void FrmPayApply_Load(object sender, System.EventArgs e)
		{
			cmbCompName.Items.Clear();
			// Only the configured company is offered, and its name is what gets saved in BXA18 and
			// passed to the sync service.
			cmbCompName.Items.Add(Data.CompanyName);
			cmbCompName.Text  =cmbCompName.Items[0].ToString();

			clsBXD objBXD = new clsBXD();
			m_strPersonCode = ModCommonVariable.g_CurrentPersonID;
			m_strPersonName = objBXD.getPerName(m_strPersonCode);
			string sDeptID = ModCommonVariable.g_CurrentPersonDept;
			string sDeptName = objBXD.getDeptName(sDeptID);
			txtApply.Text = m_strPersonName;
			cmbDept.Text = sDeptName;
			// Each message lookup falls back to built-in text when the key comes back as Not Found
			// or empty; every message below follows the same pattern.
			string sPayBill = GetMessage("msg_PayMode_Bill");
			if(sPayBill=="Not Found" ||sPayBill == "")
				sPayBill = "支票";
            string sPayCash = GetMessage("msg_PayMode_Cash");
            if (sPayCash == "Not Found" || sPayCash == "")
                sPayCash = "现金";
            string sPayMO = GetMessage("msg_PayMode_MO");
            if (sPayMO == "Not Found" || sPayMO == "")
                sPayMO = "汇票";
            string sPayET = GetMessage("msg_PayMode_ET");
            if (sPayET == "Not Found" || sPayET == "")
                sPayET = "电子转账";
			// Builds the payment-mode list from a query of four literal rows. The numeric codes 1
			// to 4 become the combo's values and the localized labels its display text. The labels
			// go through SqlText because they are embedded in literals.
			string sSql="select 1 as 付款编号,'"+SqlText(sPayBill)+"' as 付款方式 union select 2 as 付款编号,'"+SqlText(sPayCash)+"' as 付款方式 union select 3 as 付款编号,'"+SqlText(sPayMO)+"' as 付款方式 union select 4 as 付款编号,'"+SqlText(sPayET)+"' as 付款方式";

			DataTable dtTemp = Data.GetDataTable(sSql);

			cmbPayFormat.DisplayMember = "付款方式";
			cmbPayFormat.ValueMember = "付款编号";
			cmbPayFormat.DataSource = dtTemp;

			// Runs after the payment-mode list is bound, because getData selects the stored mode
			// by value from that list.
			if(PayID!="")
			{
				getData();
			}
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			System.Collections.ArrayList sqlList = new System.Collections.ArrayList();
			string sSql;

			// A new request takes the next serial, then inserts header and detail as one batch.
			if(PayID=="")
			{
				txtOrder.Text = BLOrder();

				// BXA85 starts at 0, which getData reads as a status that leaves the form
				// editable. BXA90 starts at 0, which getData requires in order to find the record
				// again.
				sSql="insert into GDLBXA ([BXA02],[BXA06],[BXA07],[BXA08],[BXA12],[BXA13],[BXA14],[BXA18],[BXA22],[BXA23],[BXA81],[BXA82],[BXA85],[BXA90]) values('"+SqlText(txtOrder.Text.Trim())+"'"+
					",'"+datTime.Value.ToString("yyyy-MM-dd")+"'"+
					",'人民币'"+
					",'"+SqlText(txtMoney.Text.Trim())+"'"+
					",getdate()"+
					",'"+SqlText(m_strPersonCode)+"'"+
					",'"+SqlText(m_strPersonName)+"'"+
					",'"+SqlText(cmbCompName.Text)+"'"+
					",'"+SqlText(cmbPayFormat.SelectedValue.ToString())+"'"+
					 ",3" +
					 ",'"+SqlText(m_strPersonCode)+"',getdate()"+
					",0"+
					",0"+
					")";

				sqlList.Add(sSql);
				
				// The detail row points at its header through @@identity, so it has to run in
				// the same batch right after the header insert.
				sSql = "insert into GDlBXB(BXB02,BXB03,BXB06,BXB07,BXB08,BXB12,BXB80,BXB81,BXB82,BXB86,BXB90) values "+
					"(@@identity,1"+
					",'"+SqlText(txtBankCode.Text.Trim())+"'"+
					",'人民币'"+
					",'"+SqlText(txtMoney.Text.Trim())+"'"+
					",'"+SqlText(txtReason.Text.Trim())+"'"+
					",'"+SqlText(txtCustomer.Text.Trim())+"'"+
					",'"+SqlText(m_strPersonCode)+"',getdate()"+
					",'"+SqlText(m_strPersonName)+"'"+
					",0"+
					")";

				sqlList.Add(sSql);
				if(sqlList.Count>0)
				{
					// A serial that another user took at the same time is refused (BXA02 is unique).
					if(!Data.ExecuteNoneQueryMulti(sqlList))
					{
						string fail = GetMessage("msg_saveFail");
						if(fail=="Not Found" || fail == "")
							fail = "保存失败";
						MessageBox.Show(fail);
						return;
					}

					// Reads back the generated header key by serial, since the batch reports only
					// success or failure.
					PayID = Data.GetOneResult("select [BXA01] from [GDLBXA] where [BXA02]=@p0", Data.ParseToDecimal(txtOrder.Text));
				}
			}
			else
			{
				// For an existing request, only amount, payment mode, bank, reason and payee are
				// rewritten. The detail row is found through the header whose serial matches.
				sSql="update  GDLBXA set [BXA08]='"+SqlText(txtMoney.Text.Trim())+"'"+
					",[BXA22]='"+SqlText(cmbPayFormat.SelectedValue.ToString())+"' where [BXA02]='"+SqlText(txtOrder.Text.Trim())+"'";

				sqlList.Add(sSql);

				sSql=" update GDlBXB set BXB06='"+SqlText(txtBankCode.Text.Trim())+"'"+
					",BXB08='"+SqlText(txtMoney.Text.Trim())+"'"+
					",BXB12='"+SqlText(txtReason.Text.Trim())+"'"+
					",BXB80='"+SqlText(txtCustomer.Text.Trim())+"'"+
					" where [BXB02] in (select [BXA01] from [GDLBXA] where [BXA02]='"+SqlText(txtOrder.Text.Trim())+"')";

				sqlList.Add(sSql);
				if(sqlList.Count>0)
				{
					Data.ExecuteNoneQueryMulti(sqlList);

					// PayID is refreshed from the serial in the same way as after an insert.
					PayID = Data.GetOneResult("select [BXA01] from [GDLBXA] where [BXA02]='"+SqlText(txtOrder.Text.Trim())+"'");
				}
			}

			string msg = GetMessage("msg_saveSucess");
			if(msg=="Not Found" || msg == "")
				msg = "保存成功";

			MessageBox.Show(msg);
			// After a save the only next step is submitting, so saving again is turned off.
			btnTiJiao.Enabled = true;
			btnSave.Enabled = false;
		}

		private void btnTiJiao_Click(object sender, System.EventArgs e)
		{
			if(PayID =="")
			{
				MessageBox.Show("没有单据!");
				return;
			}
			// Confirmation dialog; it is disposed right after its result is read, and any answer
			// but Yes leaves the record unsubmitted.
			FrmTiShi frm = new FrmTiShi();
			frm.OrderID = PayID;
			frm.OrderType = "3";
			System.Windows.Forms.DialogResult dr = frm.ShowDialog();
			frm.Dispose();
			if(dr!=System.Windows.Forms.DialogResult.Yes)
				return;

			string msg = string.Empty;
			string val=string.Empty;
			try
			{

				// The procedure returns a code: 0 for failure, -1 for a missing record, -2 for
				// already submitted, -3 for no workflow defined, and a positive value for success.
				// A non-numeric result throws in Convert.ToDecimal and is shown by the catch
				// below.
				val = Data.GetOneResult("HD_sp_SubmitBXD @p_ID='"+SqlText(PayID)+"'");
				if(Convert.ToDecimal(val) == 0)
				{

					msg = GetMessage("msg_submitFail"); 
					if(msg=="Not Found" || msg == "")
						msg = "提交失败!";

					MessageBox.Show(msg);
					return;
				}
				if(Convert.ToDecimal(val) == -1)
				{
					msg = GetMessage("msg_recordNotExist");
					if(msg=="Not Found" || msg == "")
						msg = "单据不存在!";

					MessageBox.Show(msg);
					return;
				}
				if(Convert.ToDecimal(val) == -2)
				{
					msg = GetMessage("msg_recordAlreadySubmit");
					if(msg=="Not Found" || msg == "")
						msg = "单据已提交!";

					MessageBox.Show(msg);
					return;
				}
				if(Convert.ToDecimal(val) == -3)
				{
					msg = GetMessage("msg_notSetFlow");
					if(msg=="Not Found" || msg == "")
						msg = "没有设置相应的基本流程!";

					MessageBox.Show(msg);
					return;
				}
				if(Convert.ToDecimal(val) >0)
				{
					
					// Sync runs before the success message. Its own errors are shown inside
					// insertSync and do not undo the submission.
					insertSync(PayID);

					msg = GetMessage("msg_submitSucess");
					if(msg=="Not Found" || msg == "")
						msg = "提交成功!";

					MessageBox.Show(msg);

					// A submitted record is locked the same way getData locks one whose status is
					// above zero.
					btnSave.Enabled = false;
					btnTiJiao.Enabled = false;
					txtMoney.ReadOnly = true;
					txtCustomer.ReadOnly = true;
					txtBankCode.ReadOnly = true;
					txtReason.ReadOnly = true;

					return;
				}
			}
			catch(Exception error)
			{
				MessageBox.Show(error.ToString());
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void txtMoney_TextChanged(object sender, System.EventArgs e)
		{
			// Blank input leaves the capital-amount text as it is instead of converting it.
			if(txtMoney.Text.Trim() =="")
				return;
			txtMoneyCaptial.Text = PrintData.ConvertToChineseMoney(Data.ParseToDecimal(txtMoney.Text));
		}

		private void insertSync(string orderID)
		{
			BXD.localhost.Sync sync = null;

			try
			{
				// A bad service address fails here and the catch below shows why.
				sync = new BXD.localhost.Sync(PrintData.ServiceIP);
				sync.Timeout = 600000000;
				sync.Credentials = System.Net.CredentialCache.DefaultCredentials;
				string UserName="";
				string PassWord="";
				string sSql;
				DataSet dstemp;

				// One batch returns four result sets in a fixed order: the flow state and step
				// states for the flow id held in BXA04, then the header and detail rows of this
				// order.
				sSql =@"
begin
	declare @flowid decimal(18,0)
	select @flowid=[BXA04] from GDLBXA where BXA01='"+SqlText(orderID)+@"'
	select * from oo_FlowState where sysFlStID=@flowid
	select * from oo_StepState where sysFlStID=@flowid
	select * from GDLBXA where BXA01='"+SqlText(orderID)+@"'
	select * from GDLBXB where BXB02='"+SqlText(orderID)+@"'
end
";
				
				dstemp = Data.GetDataSet(sSql);
				
				if(dstemp ==null)
					return;

				if(dstemp.Tables.Count == 0)
					return;
					
					
				// Names the tables so the service receives them under their source table names;
				// the index order follows the select statements above.
				dstemp.Tables[0].TableName = "oo_FlowState";
				dstemp.Tables[1].TableName = "oo_StepState";
				dstemp.Tables[2].TableName = "GDLBXA";
				dstemp.Tables[3].TableName = "GDLBXB";

				// The service user name and password are read from two rows of the finance system
				// parameter table.
				sSql = "select [参数值] from [财务管理].dbo.[系统参数] where [ID]=15";
				UserName = Data.GetOneResult(sSql);

				sSql = "select [参数值] from [财务管理].dbo.[系统参数] where [ID]=16";
				PassWord = Data.GetOneResult(sSql);

				string reply = sync.SyncBXDInfo(cmbCompName.Text,UserName,PassWord,"insert",dstemp);
	
				// A reply of 0 means the service refused the data, and nothing is marked as
				// synced.
				if(reply =="0")
				{
					MessageBox.Show("同步没有成功，请重新操作！");
					return;
				}

				// The reply is split two ways. The text before the first comma is the remote bill
				// id, and the first comma field after the first semicolon is the remote flow id,
				// so a reply of A,x;B,y gives A and B. A reply without a semicolon makes parts[1]
				// throw, which the catch reports.
				string[] billFields = reply.Split(new char[]{','});
				string[] parts = reply.Split(new char[]{';'});
				string flowPart = parts[1];
				string[] flowFields = flowPart.Split(new char[]{','});

				// Stores the remote ids and sets the synced flags on the header, detail, flow and
				// step rows in one batch.
				sSql ="begin declare @flowid decimal(18,0)  select @flowid=[BXA04] from GDLBXA where BXA01='"+SqlText(orderID)+"'  "+
					"  update GDLBXA set BXA19='"+SqlText(billFields[0])+"',BXa20=1 where  BXA01='"+SqlText(orderID)+"'";
				sSql = sSql+ " update GDLBXB set [BXB13]=1 where [BXB02]='"+SqlText(orderID)+"' ";
				sSql = sSql + " update oo_FlowState set [ForeignID]='"+SqlText(flowFields[0])+"',bSynced=1 where [sysFlStID]= @flowid  ";
				sSql += " update oo_StepState set bSynced=1 where [sysFlStID]=@flowid    end";
				Data.ExecuteNoneQuery(sSql);

			}
			catch(Exception error)
			{
				MessageBox.Show(error.Message);
			}
			
		}

		private string BLOrder()
		{
			// The next serial is the largest stored BXA02 plus one; an empty result means the
			// table has no rows yet.
			string PO_Order="select max(BXA02)+1 from GDlBXA ";
			PO_Order = Data.GetOneResult(PO_Order);
			
			string PO_Order1="";
						
			int year = System.DateTime.Now.Year;
			string stryear = System.Convert.ToString(year);

			// The first serial is the current year followed by a 14-digit counter of 1.
			if(PO_Order==string.Empty)
				PO_Order1 = stryear	+ "00000000000001";
			else
			{
				// Otherwise the first four characters are replaced by the current year and the
				// counter carries on. A max ending in 00000000000007 gives a serial ending in
				// 00000000000008, whatever year it started in.
				string strSequence = PO_Order.Remove(0,4);
				PO_Order1 = stryear+strSequence;
			}

			return PO_Order1;
		}

		private void getData()
		{
			// Joins header and detail on the header key and skips rows whose BXA90 is set; status
			// comes back as 0 when BXA85 is null.
			string sSql ="select A.[BXA02] as [流水号],A.[BXA06],A.[BXA08] as [申请金额],isnull(A.[BXA85],0) as [状态],A.[BXA13] as [员工编号],A.[BXA14] as [员工姓名],A.[BXA22] as [付款方式],B.[BXB06] as [开户行],B.[BXB12] as [申请事由],B.[BXB80] as [单位] from [GDLBXA] A inner join [GDLBXB] B on A.[BXA01]=B.[BXB02] where A.[BXA01]='"+SqlText(PayID)+"' and isnull(A.[BXA90],0)=0";
			DataTable dt = null;
			try{
				dt = Data.GetDataTable(sSql);
			}catch(Exception e)
			{
				MessageBox.Show(e.ToString());
			}
			// A failed query leaves dt null, so the exception text is followed by the not-found
			// message.
			if (dt == null || dt.Rows.Count <=0)
			{
				MessageBox.Show("无此条记录!");
				return;
			}
			txtMoney.Text    = Data.ParseToString(dt.Rows[0]["申请金额"]);
			// The stored mode is converted to the type of the list's code column, because
			// SelectedValue only matches an item whose value has the same type.
			cmbPayFormat.SelectedValue = Convert.ChangeType(dt.Rows[0]["付款方式"], ((DataTable)cmbPayFormat.DataSource).Columns["付款编号"].DataType);
			txtBankCode.Text = Data.ParseToString(dt.Rows[0]["开户行"]);
			txtReason.Text   = Data.ParseToString(dt.Rows[0]["申请事由"]);
			txtCustomer.Text = Data.ParseToString(dt.Rows[0]["单位"]);
			
			m_strPersonCode = Data.ParseToString(dt.Rows[0]["员工编号"]);
			m_strPersonName = Data.ParseToString(dt.Rows[0]["员工姓名"]);
			txtOrder.Text = Data.ParseToString(dt.Rows[0]["流水号"]);

			// A status above zero locks the form: saving and submitting are turned off and the
			// editable fields become read-only.
			if(Data.ParseToInt32(dt.Rows[0]["状态"]) >0)
			{
				btnSave.Enabled = false;
				btnTiJiao.Enabled = false;
				txtMoney.ReadOnly = true;
				txtCustomer.ReadOnly = true;
				txtBankCode.ReadOnly = true;
				txtReason.ReadOnly = true;
			}
		}

		public override void ResetText()
		{
			base.ResetText ();
		}
	}
}
