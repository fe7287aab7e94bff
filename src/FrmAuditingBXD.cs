/*
 * Shows one expense claim for approval, records the approver's decision, then sends the result to
 * a remote Sync web service. The caller puts the claim number into txtNum before showing the form.
 * On Load, GetData fills the read-only header controls and the line grid, and disables both
 * decision buttons unless the audit status for the current roles is "1". 批准 and 不批准 each need a
 * confirmed InputBox, then run a batch of stored-procedure calls built as text. Only when that
 * batch succeeds do they push the claim to the service and flag it as synced. DefInstance hands
 * out one reusable form and rebuilds it after it is disposed.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using C1.Win.C1FlexGrid;
using YCH.CommonClass ;
using BXD.localhost ;
namespace BXD
{
	/// <summary>
	/// Summary description for FrmAuditingBXD.
	/// </summary>
	public class FrmAuditingBXD : ZhiBanCommon.Form
	{
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        internal ZhiBanCommon.MyC1FlexGrid C1FlexGrid1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.ComboBox cmbComp;
        private System.Windows.Forms.ComboBox cmbCurrency;
        private System.Windows.Forms.TextBox txtMemo;
        private System.Windows.Forms.TextBox txtOpinion;
        private System.Windows.Forms.TextBox txtMoneySum;
        private System.Windows.Forms.TextBox txtPassMoney;
        /// <summary>
        /// Public so other code can enable or disable the decision buttons; GetData also turns both
        /// off when the status check fails.
        /// </summary>
        public System.Windows.Forms.Button btnPass;
        public System.Windows.Forms.Button btnNotPass;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txtTypeMemo;
        /// <summary>
        /// Public so the caller can set the claim number before the form loads; GetData and both
        /// decision handlers parse it as a decimal.
        /// </summary>
        public System.Windows.Forms.TextBox txtNum;
        private System.Windows.Forms.TextBox txtPerson;
        private System.Windows.Forms.DateTimePicker dtpTime;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by btnPass_Click from InputBox.IsValid before the dialog is disposed, and stays
		/// readable after the click; btnNotPass_Click uses a local instead.
		/// </summary>
		public bool BlValid = false ;
		public FrmAuditingBXD()
		{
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dtpTime = new System.Windows.Forms.DateTimePicker();
            this.label11 = new System.Windows.Forms.Label();
            this.txtPerson = new System.Windows.Forms.TextBox();
            this.txtNum = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.txtOpinion = new System.Windows.Forms.TextBox();
            this.txtPassMoney = new System.Windows.Forms.TextBox();
            this.txtMemo = new System.Windows.Forms.TextBox();
            this.txtMoneySum = new System.Windows.Forms.TextBox();
            this.txtTypeMemo = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbCurrency = new System.Windows.Forms.ComboBox();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.cmbComp = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.C1FlexGrid1 = new ZhiBanCommon.MyC1FlexGrid();
            this.btnPass = new System.Windows.Forms.Button();
            this.btnNotPass = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.C1FlexGrid1)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.dtpTime);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.txtPerson);
            this.groupBox1.Controls.Add(this.txtNum);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.txtOpinion);
            this.groupBox1.Controls.Add(this.txtPassMoney);
            this.groupBox1.Controls.Add(this.txtMemo);
            this.groupBox1.Controls.Add(this.txtMoneySum);
            this.groupBox1.Controls.Add(this.txtTypeMemo);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cmbCurrency);
            this.groupBox1.Controls.Add(this.cmbType);
            this.groupBox1.Controls.Add(this.cmbComp);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(832, 176);
            this.groupBox1.TabIndex = 29;
            this.groupBox1.TabStop = false;
            // 
            // dtpTime
            // 
            this.dtpTime.Enabled = false;
            this.dtpTime.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpTime.Location = new System.Drawing.Point(64, 144);
            this.dtpTime.Name = "dtpTime";
            this.dtpTime.Size = new System.Drawing.Size(104, 21);
            this.dtpTime.TabIndex = 49;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(8, 152);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(54, 17);
            this.label11.TabIndex = 48;
            this.label11.Text = "报销日期";
            // 
            // txtPerson
            // 
            this.txtPerson.Enabled = false;
            this.txtPerson.Location = new System.Drawing.Point(248, 48);
            this.txtPerson.Name = "txtPerson";
            this.txtPerson.TabIndex = 47;
            this.txtPerson.Text = " ";
            // 
            // txtNum
            // 
            this.txtNum.Enabled = false;
            this.txtNum.Location = new System.Drawing.Point(64, 48);
            this.txtNum.Name = "txtNum";
            this.txtNum.TabIndex = 46;
            this.txtNum.Text = " ";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(200, 56);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(42, 17);
            this.label10.TabIndex = 45;
            this.label10.Text = "报销人";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(16, 56);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(42, 17);
            this.label9.TabIndex = 44;
            this.label9.Text = "流水号";
            // 
            // txtOpinion
            // 
            this.txtOpinion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOpinion.Location = new System.Drawing.Point(376, 48);
            this.txtOpinion.Multiline = true;
            this.txtOpinion.Name = "txtOpinion";
            this.txtOpinion.Size = new System.Drawing.Size(440, 88);
            this.txtOpinion.TabIndex = 43;
            this.txtOpinion.Text = " ";
            // 
            // txtPassMoney
            // 
            this.txtPassMoney.Enabled = false;
            this.txtPassMoney.Location = new System.Drawing.Point(440, 16);
            this.txtPassMoney.Name = "txtPassMoney";
            this.txtPassMoney.TabIndex = 42;
            this.txtPassMoney.Text = " ";
            // 
            // txtMemo
            // 
            this.txtMemo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtMemo.Enabled = false;
            this.txtMemo.Location = new System.Drawing.Point(248, 144);
            this.txtMemo.Name = "txtMemo";
            this.txtMemo.Size = new System.Drawing.Size(568, 21);
            this.txtMemo.TabIndex = 41;
            this.txtMemo.Text = " ";
            // 
            // txtMoneySum
            // 
            this.txtMoneySum.Enabled = false;
            this.txtMoneySum.Location = new System.Drawing.Point(248, 112);
            this.txtMoneySum.Name = "txtMoneySum";
            this.txtMoneySum.TabIndex = 40;
            this.txtMoneySum.Text = " ";
            // 
            // txtTypeMemo
            // 
            this.txtTypeMemo.Enabled = false;
            this.txtTypeMemo.Location = new System.Drawing.Point(248, 80);
            this.txtTypeMemo.Name = "txtTypeMemo";
            this.txtTypeMemo.TabIndex = 39;
            this.txtTypeMemo.Text = " ";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(560, 24);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(54, 17);
            this.label8.TabIndex = 38;
            this.label8.Text = "审批意见";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(376, 24);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(54, 17);
            this.label7.TabIndex = 37;
            this.label7.Text = "批准金额";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(216, 152);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(29, 17);
            this.label6.TabIndex = 36;
            this.label6.Text = "备注";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(192, 120);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(54, 17);
            this.label5.TabIndex = 35;
            this.label5.Text = "金额合计";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(32, 120);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(29, 17);
            this.label4.TabIndex = 34;
            this.label4.Text = "币种";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(192, 88);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(54, 17);
            this.label3.TabIndex = 33;
            this.label3.Text = "适用范围";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(32, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 17);
            this.label2.TabIndex = 32;
            this.label2.Text = "类别";
            // 
            // cmbCurrency
            // 
            this.cmbCurrency.Enabled = false;
            this.cmbCurrency.Location = new System.Drawing.Point(64, 112);
            this.cmbCurrency.Name = "cmbCurrency";
            this.cmbCurrency.Size = new System.Drawing.Size(104, 20);
            this.cmbCurrency.TabIndex = 31;
            this.cmbCurrency.Text = "comboBox3";
            // 
            // cmbType
            // 
            this.cmbType.Enabled = false;
            this.cmbType.Location = new System.Drawing.Point(64, 80);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(104, 20);
            this.cmbType.TabIndex = 30;
            this.cmbType.Text = "comboBox2";
            // 
            // cmbComp
            // 
            this.cmbComp.Enabled = false;
            this.cmbComp.Location = new System.Drawing.Point(64, 16);
            this.cmbComp.Name = "cmbComp";
            this.cmbComp.Size = new System.Drawing.Size(288, 20);
            this.cmbComp.TabIndex = 29;
            this.cmbComp.Text = "comboBox1";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(32, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 17);
            this.label1.TabIndex = 23;
            this.label1.Text = "公司";
            // 
            // C1FlexGrid1
            // 
            this.C1FlexGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.C1FlexGrid1.ColumnInfo = "10,1,0,0,0,0,Columns:";
            this.C1FlexGrid1.Location = new System.Drawing.Point(8, 192);
            this.C1FlexGrid1.Name = "C1FlexGrid1";
            this.C1FlexGrid1.Rows.DefaultSize = 18;
            this.C1FlexGrid1.Size = new System.Drawing.Size(832, 336);
            this.C1FlexGrid1.TabIndex = 28;
            this.C1FlexGrid1.AfterRowColChange += new C1.Win.C1FlexGrid.RangeEventHandler(this.C1FlexGrid1_AfterRowColChange);
            // 
            // btnPass
            // 
            this.btnPass.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.btnPass.Location = new System.Drawing.Point(336, 536);
            this.btnPass.Name = "btnPass";
            this.btnPass.TabIndex = 44;
            this.btnPass.Text = "批准";
            this.btnPass.Click += new System.EventHandler(this.btnPass_Click);
            // 
            // btnNotPass
            // 
            this.btnNotPass.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.btnNotPass.Location = new System.Drawing.Point(464, 536);
            this.btnNotPass.Name = "btnNotPass";
            this.btnNotPass.TabIndex = 45;
            this.btnNotPass.Text = "不批准";
            this.btnNotPass.Click += new System.EventHandler(this.btnNotPass_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.btnCancel.Location = new System.Drawing.Point(592, 536);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 46;
            this.btnCancel.Text = "取消";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FrmAuditingBXD
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(848, 566);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.C1FlexGrid1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNotPass);
            this.Controls.Add(this.btnPass);
            this.Name = "FrmAuditingBXD";
            this.Text = "报销审批详细信息";
            this.Load += new System.EventHandler(this.FrmAuditingBXD_Load);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.C1FlexGrid1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion
		/// <summary>
		/// Backing field for DefInstance; null until first use.
		/// </summary>
		private static  FrmAuditingBXD defInstance;
		public static  FrmAuditingBXD DefInstance 
		{
			get 
			{
				// A disposed form cannot be shown again, so a fresh instance replaces it, and a
				// caller always gets a usable form.
				if (defInstance == null) 
					defInstance = new FrmAuditingBXD() ; 
				else  
				{
					if (defInstance.IsDisposed) 
						defInstance = new FrmAuditingBXD() ;
				}
				return defInstance;
			}
		} 

		/// <summary>
		/// Doubles single quotes so a value can sit inside the '...' literals of the command
		/// strings; O'Neil becomes O''Neil, and null stays null.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? value : value.Replace("'", "''");
		}

		/// <summary>
		/// Loading the data here means txtNum must already hold the number; if it is blank, the
		/// controls keep their designer text such as "comboBox1".
		/// </summary>
		private void FrmAuditingBXD_Load(object sender, System.EventArgs e)
		{
			//MemberFunction.获得单据的审批状态
			GetData();
		}

		private void GetData()
		{
            // The trailing space separates the procedure name from the parameter appended next,
            // giving e.g. "HD_sp_Flow_GetAuditDetail @p_Num = 123".
            string sqlGet = "HD_sp_Flow_GetAuditDetail ";
            if (txtNum.Text.Trim() == "")
                return;
            // Passing the number through ParseToDecimal means a decimal's text, not the raw box
            // text, is concatenated into the command.
            sqlGet += "@p_Num = " + Data.ParseToDecimal(txtNum.Text).ToString();
            DataSet dstemp = Data.GetDataSet(sqlGet);
            if (dstemp == null)
                return;
            // Table 0 is the header and table 1 the lines; with either missing, or no header row,
            // the form is left unfilled.
            if (dstemp.Tables.Count < 2)
                return;
            if (dstemp.Tables[0].Rows.Count == 0)
                return;

            cmbComp.Text= dstemp.Tables[0].Rows[0]["公司"].ToString();
            txtPerson.Text = dstemp.Tables[0].Rows[0]["报销人"].ToString();
            cmbType.Text = dstemp.Tables[0].Rows[0]["类别"].ToString();
            txtTypeMemo.Text = dstemp.Tables[0].Rows[0]["适用范围"].ToString();
            cmbCurrency.Text = dstemp.Tables[0].Rows[0]["币种"].ToString();
            // The value goes through a string, so an empty or non-date value makes
            // Convert.ToDateTime throw a FormatException.
            dtpTime.Value = Convert.ToDateTime(dstemp.Tables[0].Rows[0]["报销日期"].ToString());
            txtMemo.Text = dstemp.Tables[0].Rows[0]["备注"].ToString();
            // Both header totals are summed from the lines table, not read from the header row.
            txtPassMoney.Text = Data.ParseToDecimal(dstemp.Tables[1].Compute("sum(批准金额)", "")).ToString();
            txtMoneySum.Text = Data.ParseToDecimal(dstemp.Tables[1].Compute("sum(金额)", "")).ToString();
            C1FlexGrid1.DataSource = dstemp.Tables[1];
            ResetColumnNames(ref C1FlexGrid1);
            // Grid-wide editing is switched on so the per-column flags below decide which cells
            // are editable.
            C1FlexGrid1.AllowEditing = true;
			for(int i=0;i<C1FlexGrid1.Cols.Count;i++)
			{
                // Only the approved amount and opinion columns stay editable; every other column
                // is locked and greyed.
                if (C1FlexGrid1.Cols[i].Name == "批准金额" || C1FlexGrid1.Cols[i].Name == "审批意见")
                {
                    C1FlexGrid1.Cols[i].AllowEditing = true;
                }
                else
                {
                    C1FlexGrid1.Cols[i].AllowEditing = false;
                    C1FlexGrid1.Cols[i].StyleNew.BackColor = System.Drawing.Color.Gray;
                }
			}

            string masterids = Data.ParseToDecimal(txtNum.Text).ToString();
            // Session roles come first; when blank, they are fetched from the database function
            // for the current user ID.
            string roleids = ModCommonVariable.g_CurrentUserRoles_Using;
            if (roleids.Trim() == "")
                roleids = Data.GetOneResult("select dbo.YCH_fn_GetUserRoles("+ModCommonVariable.g_CurrentUserID+",2)");
            string flowStatus = Data.GetOneResult("HD_sp_Flow_GetAuditStatus @p_RoleIDs='" + EscapeSql(roleids) + "',@p_num=" + masterids);
            // Any status other than "1" leaves the form read-only for decisions.
            if(flowStatus!="1")
            {
                btnPass.Enabled = false;
                btnNotPass.Enabled = false;
            }
		}
        private void btnPass_Click(object sender, System.EventArgs e)
        {
            InputBox frm = new InputBox();
            DialogResult dr = frm.ShowDialog();
            BlValid = frm.IsValid;
            frm.Dispose();
            // Only a Yes result goes on; cancelling the dialog does nothing, and a failed check
            // shows the password message.
            if (dr != DialogResult.Yes)
                return;
            if (!BlValid)
            {

                string msg = GetMessage("msg_Common_InputBox_Pwd");
                if (msg == "Not Found" || msg == "") msg = "密码验证不正确,请从新输入密码!";
                MessageBox.Show(msg);
                return;
            }

            string masterids = Data.ParseToDecimal(txtNum.Text).ToString();
            clsBXD bxdobj = new clsBXD();
            string perid = ModCommonVariable.g_CurrentPersonID;
            string pername = EscapeSql(bxdobj.getPerName(perid));
            string roleids = ModCommonVariable.g_CurrentUserRoles_Using;
            if (roleids.Trim() == "")
                roleids = Data.GetOneResult("select dbo.YCH_fn_GetUserRoles(" + ModCommonVariable.g_CurrentUserID + ",2)");
            roleids = EscapeSql(roleids);
            perid = EscapeSql(perid);
            // The batch order is: step status, main status, one update per grid line, then the
            // header amount and opinion.
            ArrayList sqlarr = new ArrayList();
            string sql = "HD_sp_Flow_UpdateSubStatus @p_RoleIDs='" + roleids + "',@p_userNum='" + perid + "',@p_userName='" + pername + "',@p_num=" + masterids;
            sqlarr.Add(sql);
            sql = "HD_sp_Flow_UpdateMainStatus @p_num=" + masterids;
            sqlarr.Add(sql);
            // Starts at 1 because row 0 is the grid's column-header row.
            for (int i = 1; i < C1FlexGrid1.Rows.Count; i++)
            {
                sql = "HD_sp_Flow_UpdateSubBxd @p_userNum='" + perid + "',@p_userName='" + pername + "',@p_num=" + masterids + ",@p_lineNum=" + Data.ParseToInt32(C1FlexGrid1.Rows[i]["行号"]).ToString() +
                      ",@p_passMoney=" + Data.ParseToDecimal(C1FlexGrid1.Rows[i]["批准金额"]).ToString() + ",@p_passOpinion='" + EscapeSql(Data.ParseToString(C1FlexGrid1.Rows[i]["审批意见"])) + "'";
                sqlarr.Add(sql);
            }
            // The header amount is the lines' approved total, summed afresh so the last edit counts.
            C1FlexGrid1_AfterRowColChange(null, null);
            sql = "HD_sp_Flow_UpdateMainBxd  @p_userNum='" + perid + "',@p_userName='" + pername + "',@p_num=" + masterids + ",@p_passMoney=" + Data.ParseToDecimal(txtPassMoney.Text).ToString() +
                   ",@p_passOpinion='" + EscapeSql(Data.ParseToString(txtOpinion.Text)) + "'";
            sqlarr.Add(sql);
            // The web-service sync is tried only after the whole batch reports success; otherwise
            // the failure message is shown and nothing is sent.
            if (Data.ExecuteNoneQueryMulti(sqlarr))
            {
                #region 同步到账务报销单
                localhost.Sync s = null;
                //MemberFunction.同步数据到账务系统
                try
                {
                    // A bad service address fails here and reaches the sync failure message below.
                    s = new localhost.Sync(PrintData.ServiceIP);
                    // Timeout is in milliseconds, so this allows about 6.9 days (600,000 seconds).
                    s.Timeout = 600000000;
                    s.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    // The service receives four tables under the names set below; if fewer come
                    // back, the indexing throws and the catch shows the sync failure.
                    DataSet ds = Data.GetDataSet("HD_sp_Flow_GetSyncBXDAuditing @p_num = " + masterids);
                    ds.Tables[0].TableName = "GDLBXA";
                    ds.Tables[1].TableName = "GDLBXB";
                    ds.Tables[2].TableName = "oo_FlowState";
                    ds.Tables[3].TableName = "oo_StepState";

                    string loginUser = PrintData.ServiveUser;
                    string loginPwd = PrintData.ServivePwd;
                   
                    // The company text shown in the header is passed to the service along with the
                    // "update" action.
                    string rs = s.SyncBXDAuditing(cmbComp.Text, loginUser, loginPwd, "update", ds);
                    // "0" is a refusal, which leaves the claim unflagged so it can be synced again.
                    if (rs != "0")
                    {
                        // Marks the claim as synced; the returned DataSet is not used.
                        Data.GetDataSet("HD_sp_Flow_SetSyncBXDAuditing @p_num = " + masterids);
                        string msg = GetMessage("msg_operSucess");
                        if (msg == "Not Found" || msg == "") msg = "操作成功";
                        MessageBox.Show(msg);
                    }
                    else
                    {
                        string msg = GetMessage("msg_syncNotSucess");
                        if (msg == "Not Found" || msg == "") msg = "同步没有成功，请重新操作！";
                        MessageBox.Show(msg);
                        return;
                    }
                }
                catch(Exception)
                {
                    string msg = GetMessage("msg_syncNotSucess");
                    if (msg == "Not Found" || msg == "") msg = "同步没有成功，请重新操作！";
                    MessageBox.Show(msg);
                }
                #endregion
            }
            else
            {
                // Reached when the batch itself reports failure.
                string msg = GetMessage("msg_operFailure");
                if (msg == "Not Found" || msg == "") msg = "同步没有成功，请重新操作！";
                MessageBox.Show(msg);
            }
        }

        /// <summary>
        /// Mirrors btnPass_Click, except that the batch removes the step and main status records.
        /// It writes 0 as every line's approved amount while keeping each line's opinion.
        /// </summary>
        private void btnNotPass_Click(object sender, System.EventArgs e)
        {
            InputBox frm = new InputBox();
            DialogResult dr = frm.ShowDialog();
            // Kept local, so BlValid still holds the value from the last approval attempt.
            bool blValid = frm.IsValid;
            frm.Dispose();
            if (dr != DialogResult.Yes)
                return;
            if (!blValid)
            {
                string msg = GetMessage("msg_Common_InputBox_Pwd");
                if (msg == "Not Found" || msg == "") msg = "密码验证不正确,请从新输入密码!";
                MessageBox.Show(msg);
                return;
            }
            string masterids = Data.ParseToDecimal(txtNum.Text).ToString();
            clsBXD bxdobj = new clsBXD();
            string perid = ModCommonVariable.g_CurrentPersonID;
            string pername = EscapeSql(bxdobj.getPerName(perid));
            string roleids = ModCommonVariable.g_CurrentUserRoles_Using;
            if (roleids.Trim() == "")
                roleids = Data.GetOneResult("select dbo.YCH_fn_GetUserRoles(" + ModCommonVariable.g_CurrentUserID + ",2)");
            roleids = EscapeSql(roleids);
            perid = EscapeSql(perid);
            ArrayList sqlarr = new ArrayList();
            string sql = "HD_sp_Flow_UpdateSubStatus @p_RoleIDs='" + roleids + "',@p_userNum='" + perid + "',@p_userName='" + pername + "',@p_num=" + masterids;
            sqlarr.Add(sql);
            // These two deletes follow the step-status update in the same batch, so that update
            // runs before the status rows are removed.
            sql = "HD_sp_Flow_DeleteSubStatus @p_num=" + masterids;
            sqlarr.Add(sql);
            sql = "HD_sp_Flow_deleteMainStatus @p_num=" + masterids;
            sqlarr.Add(sql);
            for (int i = 1; i < C1FlexGrid1.Rows.Count; i++)
            {
                sql = "HD_sp_Flow_UpdateSubBxd @p_userNum='" + perid + "',@p_userName='" + pername + "',@p_num=" + masterids + ",@p_lineNum=" + Data.ParseToInt32(C1FlexGrid1.Rows[i]["行号"]).ToString() +
                      ",@p_passMoney=0,@p_passOpinion='" + EscapeSql(Data.ParseToString(C1FlexGrid1.Rows[i]["审批意见"])) + "'";
                sqlarr.Add(sql);
            }
            // The header is written with an approved amount of 0 and the header opinion text.
            sql = "HD_sp_Flow_deleteMainBxd  @p_userNum='" + perid + "',@p_userName='" + pername + "',@p_num=" + masterids + ",@p_passMoney=0" +
                   ",@p_passOpinion='" + EscapeSql(Data.ParseToString(txtOpinion.Text)) + "'";
            sqlarr.Add(sql);
            if (Data.ExecuteNoneQueryMulti(sqlarr))
            {
                #region 同步到账务报销单
                localhost.Sync s = null;
                //MemberFunction.同步数据到账务系统
                try
                {
                    s = new localhost.Sync(PrintData.ServiceIP);
                    s.Timeout = 600000000;
                    s.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    DataSet ds = Data.GetDataSet("HD_sp_Flow_GetSyncBXDAuditing @p_num = " + masterids);
                    ds.Tables[0].TableName = "GDLBXA";
                    ds.Tables[1].TableName = "GDLBXB";
                    ds.Tables[2].TableName = "oo_FlowState";
                    ds.Tables[3].TableName = "oo_StepState";

                    string loginUser = PrintData.ServiveUser;
                    string loginPwd = PrintData.ServivePwd;

                    string rs = s.SyncBXDAuditing(cmbComp.Text, loginUser, loginPwd, "update", ds);
                    if (rs != "0")
                    {
                        Data.GetDataSet("HD_sp_Flow_SetSyncBXDAuditing @p_num = " + masterids);
                        string msg = GetMessage("msg_operSucess");
                        if (msg == "Not Found" || msg == "") msg = "操作成功";
                        MessageBox.Show(msg);
                    }
                    else
                    {
                        string msg = GetMessage("msg_syncNotSucess");
                        if (msg == "Not Found" || msg == "") msg = "同步没有成功，请重新操作！";
                        MessageBox.Show(msg);
                        return;
                    }
                }
                catch (Exception)
                {
                    string msg = GetMessage("msg_syncNotSucess");
                    if (msg == "Not Found" || msg == "") msg = "同步没有成功，请重新操作！";
                    MessageBox.Show(msg);
                }
                #endregion
            }
            else
            {
                // A failed batch ends here without any message, unlike the approval path.
                return;
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // DefInstance checks IsDisposed, so a closed-and-disposed form is rebuilt on next
            // access.
            this.Close();
        }

        /// <summary>
        /// Recomputes the approved total whenever the cursor moves, and when 批准 is pressed.
        /// For example, lines of 100 and 50.5 give 150.5.
        /// </summary>
        private void C1FlexGrid1_AfterRowColChange(object sender, C1.Win.C1FlexGrid.RangeEventArgs e)
        {
            // Sums as double, while the header totals in GetData use ParseToDecimal.
            double sum = 0;
            for (int i = 1; i < C1FlexGrid1.Rows.Count; i++)
            {
                sum += Data.ParseToDouble(C1FlexGrid1.Rows[i]["批准金额"].ToString());
            }
            txtPassMoney.Text = sum.ToString();
        }
        /// <summary>
        /// Reapplies the grid's column names whenever the form's text is reset.
        /// </summary>
        public override void ResetText()
        {
            base.ResetText();
            ResetColumnNames(ref C1FlexGrid1);
        } 

	}
}
