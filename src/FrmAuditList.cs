/*
 * Lists expense-claim records from GDLBXA for the current user's roles and lets the user approve
 * or reject the checked rows in bulk. Load fills the company and type combos and then calls
 * GetData. GetData builds the grid query from those combos, the date pickers and the status
 * checkboxes. The pass and reject buttons check a password through InputBox, then call pass or
 * notPass once for each checked grid row. Each of those runs a batch of stored procedures and then
 * pushes the updated claim to a web service. The shared state is the grid's bound table, the combo
 * selections and the ModCommonVariable user globals.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using YCH.CommonClass;
using ZhiBanCommon;
using BXD.localhost;

namespace BXD
{
	/// <summary>
	/// FrmAuditList その他の概要。
	/// </summary>
	public class FrmAuditList : ZhiBanCommon.Form
	{
		/// <summary>
		/// ユーザー スタイルは、直接のインスタンス作成の代わりにデフォルトのインスタンスを使って、参照することができます。
		/// </summary>
			private  static FrmAuditList defInstance;

		#region Windows フォーム デザイナによって生成されたコード


		/// <summary>
		/// The designer code wires every event handler here, so nothing responds until
		/// InitializeComponent has run.
		/// </summary>
		public FrmAuditList()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit Dispose; the base class is
			// called on both paths.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// checkBox3 to checkBox6 narrow the "already handled by me" rows by BXA85 status code.
		/// They are read only inside the checkBox2 branch of GetData, and checkBox2_CheckedChanged
		/// enables them only while checkBox2 is checked.
		/// </summary>
		private System.Windows.Forms.CheckBox checkBox3;
		private System.Windows.Forms.CheckBox checkBox2;
		/// <summary>
		/// When checked, GetData adds the rows whose current unfinished step belongs to one of the
		/// user's roles, marked canEdit 1.
		/// </summary>
		private System.Windows.Forms.CheckBox checkBox1;
		/// <summary>
		/// Bound to the query result; column 选择 is the only editable one, and the last column
		/// (canEdit) is hidden.
		/// </summary>
		internal ZhiBanCommon.MyC1FlexGrid C1FlexGrid1;
		private System.Windows.Forms.CheckBox checkBox4;
		private System.Windows.Forms.CheckBox checkBox5;
		private System.Windows.Forms.CheckBox checkBox6;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnNotPass;
		private System.Windows.Forms.Button btnPass;
		private System.Windows.Forms.Button btnQuery;
		private System.Windows.Forms.Button btnClose;
		/// <summary>
		/// Its value member is sysTypeID. Index 0 is the blank row added by the load query and
		/// means no type filter.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbType;
		/// <summary>
		/// Disabled and filled from one department row; its Text is sent as the company argument to
		/// SyncBXDAuditing.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbComp;
		private System.Windows.Forms.DateTimePicker dtpEndTime;
		private System.Windows.Forms.DateTimePicker dtpStartTime;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            this.btnNotPass = new System.Windows.Forms.Button();
            this.btnPass = new System.Windows.Forms.Button();
            this.btnQuery = new System.Windows.Forms.Button();
            this.checkBox3 = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.C1FlexGrid1 = new ZhiBanCommon.MyC1FlexGrid();
            this.checkBox4 = new System.Windows.Forms.CheckBox();
            this.checkBox5 = new System.Windows.Forms.CheckBox();
            this.checkBox6 = new System.Windows.Forms.CheckBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.cmbComp = new System.Windows.Forms.ComboBox();
            this.dtpEndTime = new System.Windows.Forms.DateTimePicker();
            this.dtpStartTime = new System.Windows.Forms.DateTimePicker();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.C1FlexGrid1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnNotPass
            // 
            this.btnNotPass.Location = new System.Drawing.Point(776, 112);
            this.btnNotPass.Name = "btnNotPass";
            this.btnNotPass.TabIndex = 18;
            this.btnNotPass.Text = "不批准";
            this.btnNotPass.Click += new System.EventHandler(this.btnNotPass_Click);
            // 
            // btnPass
            // 
            this.btnPass.Location = new System.Drawing.Point(688, 112);
            this.btnPass.Name = "btnPass";
            this.btnPass.TabIndex = 17;
            this.btnPass.Text = "批准";
            this.btnPass.Click += new System.EventHandler(this.btnPass_Click);
            // 
            // btnQuery
            // 
            this.btnQuery.Location = new System.Drawing.Point(552, 112);
            this.btnQuery.Name = "btnQuery";
            this.btnQuery.TabIndex = 16;
            this.btnQuery.Text = "查询";
            this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
            // 
            // checkBox3
            // 
            this.checkBox3.Checked = true;
            this.checkBox3.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox3.Enabled = false;
            this.checkBox3.Location = new System.Drawing.Point(224, 112);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new System.Drawing.Size(80, 24);
            this.checkBox3.TabIndex = 15;
            this.checkBox3.Text = "正在审批";
            // 
            // checkBox2
            // 
            this.checkBox2.Location = new System.Drawing.Point(120, 112);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(88, 24);
            this.checkBox2.TabIndex = 14;
            this.checkBox2.Text = "本人已审批";
            this.checkBox2.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
            // 
            // checkBox1
            // 
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Location = new System.Drawing.Point(16, 112);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(88, 24);
            this.checkBox1.TabIndex = 13;
            this.checkBox1.Text = "本人未审批";
            // 
            // C1FlexGrid1
            // 
            this.C1FlexGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.C1FlexGrid1.ColumnInfo = "10,1,0,0,0,0,Columns:";
            this.C1FlexGrid1.Location = new System.Drawing.Point(8, 160);
            this.C1FlexGrid1.Name = "C1FlexGrid1";
            this.C1FlexGrid1.Rows.DefaultSize = 18;
            this.C1FlexGrid1.Size = new System.Drawing.Size(976, 336);
            this.C1FlexGrid1.TabIndex = 12;
            this.C1FlexGrid1.DoubleClick += new System.EventHandler(this.C1FlexGrid1_DoubleClick);
            this.C1FlexGrid1.ContextMenu = this.contextMenu1;
            // 
            // checkBox4
            // 
            this.checkBox4.Checked = true;
            this.checkBox4.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox4.Enabled = false;
            this.checkBox4.Location = new System.Drawing.Point(320, 112);
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Size = new System.Drawing.Size(64, 24);
            this.checkBox4.TabIndex = 19;
            this.checkBox4.Text = "未结清";
            // 
            // checkBox5
            // 
            this.checkBox5.Enabled = false;
            this.checkBox5.Location = new System.Drawing.Point(400, 112);
            this.checkBox5.Name = "checkBox5";
            this.checkBox5.Size = new System.Drawing.Size(64, 24);
            this.checkBox5.TabIndex = 20;
            this.checkBox5.Text = "已付款";
            // 
            // checkBox6
            // 
            this.checkBox6.Checked = true;
            this.checkBox6.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox6.Enabled = false;
            this.checkBox6.Location = new System.Drawing.Point(480, 112);
            this.checkBox6.Name = "checkBox6";
            this.checkBox6.Size = new System.Drawing.Size(64, 24);
            this.checkBox6.TabIndex = 21;
            this.checkBox6.Text = "未批准";
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(864, 112);
            this.btnClose.Name = "btnClose";
            this.btnClose.TabIndex = 22;
            this.btnClose.Text = "关闭";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(40, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 17);
            this.label1.TabIndex = 23;
            this.label1.Text = "公司";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 17);
            this.label2.TabIndex = 24;
            this.label2.Text = "报销日期";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(208, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(11, 17);
            this.label3.TabIndex = 25;
            this.label3.Text = "~";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(40, 88);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(29, 17);
            this.label4.TabIndex = 26;
            this.label4.Text = "类别";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.cmbType);
            this.groupBox1.Controls.Add(this.cmbComp);
            this.groupBox1.Controls.Add(this.dtpEndTime);
            this.groupBox1.Controls.Add(this.dtpStartTime);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.checkBox1);
            this.groupBox1.Controls.Add(this.checkBox5);
            this.groupBox1.Controls.Add(this.checkBox6);
            this.groupBox1.Controls.Add(this.checkBox4);
            this.groupBox1.Controls.Add(this.checkBox2);
            this.groupBox1.Controls.Add(this.checkBox3);
            this.groupBox1.Controls.Add(this.btnQuery);
            this.groupBox1.Controls.Add(this.btnPass);
            this.groupBox1.Controls.Add(this.btnNotPass);
            this.groupBox1.Controls.Add(this.btnClose);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(976, 144);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.Location = new System.Drawing.Point(80, 80);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(120, 20);
            this.cmbType.TabIndex = 30;
            // 
            // cmbComp
            // 
            this.cmbComp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbComp.Enabled = false;
            this.cmbComp.Location = new System.Drawing.Point(80, 16);
            this.cmbComp.Name = "cmbComp";
            this.cmbComp.Size = new System.Drawing.Size(264, 20);
            this.cmbComp.TabIndex = 29;
            // 
            // dtpEndTime
            // 
            this.dtpEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpEndTime.Location = new System.Drawing.Point(224, 48);
            this.dtpEndTime.Name = "dtpEndTime";
            this.dtpEndTime.Size = new System.Drawing.Size(120, 21);
            this.dtpEndTime.TabIndex = 28;
            // 
            // dtpStartTime
            // 
            this.dtpStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpStartTime.Location = new System.Drawing.Point(80, 48);
            this.dtpStartTime.Name = "dtpStartTime";
            this.dtpStartTime.Size = new System.Drawing.Size(120, 21);
            this.dtpStartTime.TabIndex = 27;
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.Text = "查看详细";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // FrmAuditList
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(992, 502);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.C1FlexGrid1);
            this.Name = "FrmAuditList";
            this.Text = "报销审批列表";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.FrmAuditList_Load);
            ((System.ComponentModel.ISupportInitialize)(this.C1FlexGrid1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

	    /// <summary>
	    /// Returns one shared instance, creating it on first use and again whenever the previous
	    /// one has been disposed. Callers may therefore get a new form after the old one was
	    /// closed.
	    /// </summary>
	    public  static FrmAuditList DefInstance 
		{
			get 
			{
				if (defInstance == null)
				{
					defInstance = new FrmAuditList();
				} 
				else
				{
					if (defInstance.IsDisposed) 
					{
						defInstance = new FrmAuditList();
					}
				}
				return defInstance;
			}		
		}

		/// <summary>
		/// The combos must be bound before GetData, because GetData reads cmbType.SelectedValue and
		/// cmbComp.Text.
		/// </summary>
		private void FrmAuditList_Load(object sender, System.EventArgs e)
		{
			System.Data.DataTable dt = null;
			string strSQL = "select cDeptName from [sb_Department] where cDeptCode = '001'";

			dt = Data.GetDataTable(strSQL);
			cmbComp.DisplayMember = "cDeptName";
			cmbComp.DataSource    = dt;

			// The union adds a row with ID 0 and an empty name, which gives the user a "no filter"
			// choice.
			strSQL = "select 0 as sysTypeID,'' as cTypeName union select sysTypeID,cTypeName from [sb_FlowType] ";

			dt = Data.GetDataTable(strSQL);
			cmbType.DisplayMember = "cTypeName";
			cmbType.ValueMember   = "sysTypeID";
			cmbType.DataSource    = dt;

			// The default range runs from one month ago to now.
			dtpStartTime.Value = System.DateTime.Now.AddMonths(-1);
			dtpEndTime.Value   = System.DateTime.Now;

			GetData();
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal; null becomes an
		/// empty string. Example: O'Neil becomes O''Neil.
		/// </summary>
		private static string SqlText(string value)
		{
			return value == null ? "" : value.Replace("'", "''");
		}

		/// <summary>
		/// Builds up to two SELECTs: rows awaiting the user (checkBox1) and rows the user already
		/// handled (checkBox2). It appends the same type and date filter to each, unions them and
		/// binds the result to the grid.
		/// </summary>
		private void GetData()
		{
			string Comp    = cmbComp.Text;
			string start   = dtpStartTime.Text;
			string end     = dtpEndTime.Text;
			// Throws if the type combo has no selected value, so this relies on Load having bound
			// cmbType first.
			string typeid  = cmbType.SelectedValue.ToString();
			// The role list is pasted directly into IN (...) clauses. When the cached list is
			// blank, a database function supplies it for the current user ID.
			string roleIDs = ModCommonVariable.g_CurrentUserRoles_Using;
			if(roleIDs.Trim() == "")
				roleIDs = Data.GetOneResult("select dbo.YCH_fn_GetUserRoles(" + ModCommonVariable.g_CurrentUserID + ",2)");

			// Each status text comes from the message table, falling back to built-in Chinese text
			// when the lookup returns "Not Found" or empty. These texts become literals in the
			// query.
			string msg_status_notAudit  = base.GetMessage("msg_status_notAudit");
			if(msg_status_notAudit == "Not Found" || msg_status_notAudit == "")
				msg_status_notAudit = "本人未审批";
			string msg_status_notSubmit = base.GetMessage("msg_status_notSubmit");
			if(msg_status_notSubmit == "Not Found" || msg_status_notSubmit == "")
				msg_status_notSubmit = "未提交";
			string msg_status_auditting = base.GetMessage("msg_status_auditting");
			if(msg_status_auditting == "Not Found" || msg_status_auditting == "")
				msg_status_auditting = "正在审批";
			string msg_status_notPay  = base.GetMessage("msg_status_notPay");
			if(msg_status_notPay == "Not Found" || msg_status_notPay == "")
				msg_status_notPay = "未付款";
			string msg_status_partPay  = base.GetMessage("msg_status_partPay");
			if(msg_status_partPay == "Not Found" || msg_status_partPay == "")
				msg_status_partPay = "部分付款";
			string msg_status_payOff  = base.GetMessage("msg_status_payOff");
			if(msg_status_payOff == "Not Found" || msg_status_payOff == "")
				msg_status_payOff = "已结清";
			string msg_status_bill  = base.GetMessage("msg_status_bill");
			if(msg_status_bill == "Not Found" || msg_status_bill == "")
				msg_status_bill = "已生成凭证";
			string msg_status_notAgree  = base.GetMessage("msg_status_notAgree");
			if(msg_status_notAgree == "Not Found" || msg_status_notAgree == "")
				msg_status_notAgree = "未批准";

			// Shared column list. 选择 starts as bit 0 so the grid shows a checkbox, and 当前状态 is
			// fixed to the "not yet audited" text for the first branch.
			string strSQL = "select cast(0 as bit) [选择],[BXA02] [流水号],(select top 1 [cTypeName] from sb_FlowType where [BXA03] = [sysTypeID]) [类别],'" + SqlText(msg_status_notAudit) + "' [当前状态],convert(varchar(10),[BXA06],20) [报销日期],[BXA08] [申报金额],[BXA09] [批准金额],[BXA10] [已付金额],[BXA11] [审批意见],[BXA87] [最后审批人], [BXA14] [报销人]";

			string strSQL_SelectPart = "";
			string strSQL_Select     = "";
			string strSQL_WherePart = "";
			string strSQLWhere = "";

			if(checkBox1.Checked)
			{
				strSQL_Select = strSQL + ",1 as canEdit from [GDLBXA]";

				// Keeps claims whose flow has an unfinished step (bFinished=0) for one of the
				// user's roles at exactly the flow's current step, cAuditing cast to int.
				strSQL_Select = strSQL_Select + "\r\nwhere [BXA04] in (\r\nselect [sysFlStID]\r\nfrom [oo_FlowState] A\r\nwhere exists(\r\nselect 1 from [oo_StepState] B\r\nwhere A.[sysFlStID]=B.[sysFlStID] and [bFinished]=0 and [iRoleID] in (" + roleIDs + ")\r\n    and B.[iStep]=cast(A.[cAuditing] as int)\r\n)\r\n)";
			}

			if(checkBox2.Checked)
			{
				// Replaces strSQL with a CASE that maps BXA85 codes 0, 1, 2, 3, 4, 5 and 9 to
				// status texts. Any other code yields NULL.
				strSQL = "select cast(0 as bit) as [选择],[BXA02] [流水号],(select top 1 [cTypeName] from sb_FlowType where [BXA03] = [sysTypeID]) [类别],case BXA85 when 0 then '" + SqlText(msg_status_notSubmit) + "' when 1 then '" + SqlText(msg_status_auditting) + "' when 2 then '" + SqlText(msg_status_notPay) + "' when 3 then '" + SqlText(msg_status_partPay) + "' when 4 then '" + SqlText(msg_status_payOff) + "' when 5 then '" + SqlText(msg_status_bill) + "' when 9 then '" + SqlText(msg_status_notAgree) + "' end as [当前状态],convert(varchar(10),[BXA06],20) [报销日期],[BXA08] [申报金额],[BXA09] [批准金额],[BXA10] [已付金额],[BXA11] [审批意见],[BXA87] [最后审批人], [BXA14] [报销人]";

				strSQL_SelectPart = strSQL + ",0 as canEdit from [GDLBXA]";

				// Keeps flows whose cAuditing is -1, or that have a finished step for the user's
				// roles earlier than the current step.
				strSQL_SelectPart = strSQL_SelectPart + "\r\nwhere [BXA04] in (\r\nselect [sysFlStID]\r\nfrom [oo_FlowState] A\r\nwhere (cast(A.[cAuditing] as int)=-1 or exists(\r\nselect 1 from [oo_StepState] B\r\nwhere A.[sysFlStID]=B.[sysFlStID] and [bFinished]=1 and [iRoleID] in (" + roleIDs + ")\r\n    and B.[iStep]<cast(A.[cAuditing] as int)\r\n)))\r\n";
                                
				strSQL_WherePart = "";
				// The status clauses are OR-ed. Example: with checkBox3 and checkBox6 checked this
				// gives " BXA85=1 or BXA85=9", wrapped in parentheses on the next append.
				if(checkBox3.Checked) //正在审批
				{
					strSQL_WherePart = " BXA85=1";
				}
				if(checkBox4.Checked) //未结清
				{
					if(strSQL_WherePart != "")
						strSQL_WherePart += " or";
					strSQL_WherePart += " BXA85=2 or BXA85=3";
				}
				if(checkBox5.Checked) //已付款
				{
					if(strSQL_WherePart != "")
						strSQL_WherePart += " or";
					strSQL_WherePart += " BXA85=4"; 
				}
				if(checkBox6.Checked) //未批准
				{
					if(strSQL_WherePart != "")
						strSQL_WherePart += " or";
					strSQL_WherePart += " BXA85=9";
				}
				// With no status box checked, 1=0 makes this branch return no rows rather than
				// every row.
				if(strSQL_WherePart == "")
					strSQL_WherePart = " 1=0";
				strSQL_SelectPart = strSQL_SelectPart + "\r\n\t\t\t\t and (" + strSQL_WherePart + ")";
			}

			strSQLWhere = "";

			if(cmbType.SelectedIndex > 0)
			{
				strSQLWhere = strSQLWhere + " and BXA03=" + cmbType.SelectedValue;
			}

			// The date range is inclusive on both ends, using dates formatted as yyyy-MM-dd. The
			// same suffix is added to each branch separately, since each SELECT needs its own
			// WHERE before the union.
			strSQLWhere = strSQLWhere + " and (BXA06 BETWEEN '" + dtpStartTime.Value.ToString("yyyy-MM-dd") + "' AND '" + dtpEndTime.Value.ToString("yyyy-MM-dd") + "')";

			if(strSQL_Select != "")
				strSQL_Select += strSQLWhere;

			if(strSQL_SelectPart != "")
				strSQL_SelectPart += strSQLWhere;

			if(strSQL_SelectPart != "")
			{
				if(strSQL_Select != "")
					strSQL_Select += "\r\nunion\r\n";
				strSQL_Select += strSQL_SelectPart;
			}

			// With both main boxes unchecked, an always-empty query still returns the full column
			// set so the grid keeps its headers.
			if(strSQL_Select == "")
			{
				strSQL_Select = strSQL + ",0 as canEdit from GDLBXA where 1=0";
			}

			System.Data.DataTable dt = Data.GetDataTable(strSQL_Select);
			C1FlexGrid1.DataSource = dt;
			// Column names are reset right after binding, because the new data source replaces the
			// grid's columns.
			this.ResetColumnNames(ref this.C1FlexGrid1);

			if(C1FlexGrid1.Cols.Count > 0)
			{
				// Hides canEdit, which is always the last column in every SELECT built above.
				C1FlexGrid1.Cols[C1FlexGrid1.Cols.Count - 1].Visible = false;
			}

			// Only 选择 stays editable, so the user can tick rows but not change claim data.
			for(int i = 0;i < C1FlexGrid1.Cols.Count;i++)
			{
				if(C1FlexGrid1.Cols[i].Name == "选择")
					C1FlexGrid1.Cols[i].AllowEditing = true;
				else
					C1FlexGrid1.Cols[i].AllowEditing = false;
			}
		}

		private void btnQuery_Click(object sender, System.EventArgs e)
		{
			GetData();
		}

		private void btnPass_Click(object sender, System.EventArgs e)
		{
			// IsValid is read before Dispose, because the dialog's state is not used after
			// disposal.
			InputBox frm = new InputBox();
			System.Windows.Forms.DialogResult dr = frm.ShowDialog();
			bool blValid = frm.IsValid;
			frm.Dispose();

			// Any result other than Yes cancels with no message.
			if(dr != System.Windows.Forms.DialogResult.Yes)
				return;

			if(!blValid)
			{
				string msg_Common_InputBox_Pwd  = base.GetMessage("msg_Common_InputBox_Pwd");
				if(msg_Common_InputBox_Pwd == "Not Found" || msg_Common_InputBox_Pwd == "")
					msg_Common_InputBox_Pwd = "密码验证不正确,请从新输入密码!";
				System.Windows.Forms.MessageBox.Show(msg_Common_InputBox_Pwd);
			}
			else
			{
				decimal num = 0;
				// Row 0 is the header row, so data starts at 1. The checkbox value is compared as
				// text, so "True" from the bool matches after ToLower.
				for(int i = 1;i < C1FlexGrid1.Rows.Count;i++)
				{
					if(C1FlexGrid1.Rows[i]["选择"].ToString().ToLower() != "true")
					{
						continue;
					}

					// 流水号 is the claim number given to pass; each ticked row is processed on its
					// own and shows its own message boxes.
					num = Data.ParseToDecimal(C1FlexGrid1.Rows[i]["流水号"].ToString());

					this.pass(num);
				}
			}
		}

		private void btnNotPass_Click(object sender, System.EventArgs e)
		{
			InputBox frm = new InputBox();
			System.Windows.Forms.DialogResult dr = frm.ShowDialog();
			bool blValid = frm.IsValid;
			frm.Dispose();

			if(dr != System.Windows.Forms.DialogResult.Yes)
				return;

			if(!blValid)
			{
				string msg_Common_InputBox_Pwd  = base.GetMessage("msg_Common_InputBox_Pwd");
				if(msg_Common_InputBox_Pwd == "Not Found" || msg_Common_InputBox_Pwd == "")
					msg_Common_InputBox_Pwd = "密码验证不正确,请从新输入密码!";
				System.Windows.Forms.MessageBox.Show(msg_Common_InputBox_Pwd);
			}
			else
			{
				decimal num = 0;
				for(int i = 1;i < C1FlexGrid1.Rows.Count;i++)
				{
					if(C1FlexGrid1.Rows[i]["选择"].ToString().ToLower() != "true")
					{
						continue;
					}

					num = Data.ParseToDecimal(C1FlexGrid1.Rows[i]["流水号"].ToString());

					this.notPass(num);
				}
			}
		}

		/// <summary>
		/// Approves one claim. It first asks HD_sp_Flow_GetAuditStatus whether the user's roles may
		/// act on it now. Only then does it run four update procedures as one batch and push the
		/// result to the sync service.
		/// </summary>
		private void pass(decimal num)
		{
			clsBXD bxdobj = new clsBXD();
			string userNum = ModCommonVariable.g_CurrentPersonID;
			string userName = bxdobj.getPerName(userNum);

			string roleIDs = ModCommonVariable.g_CurrentUserRoles_Using;
			if(roleIDs.Trim() == "")
				roleIDs = Data.GetOneResult("select dbo.YCH_fn_GetUserRoles(" + ModCommonVariable.g_CurrentUserID + ",2)");

			// Only the exact result "1" allows the update; any other value shows the not-allowed
			// message.
			string auditStatus = Data.GetOneResult("HD_sp_Flow_GetAuditStatus @p_RoleIDs='"+SqlText(roleIDs)+"',@p_num=" + num);
			if(auditStatus != "1")
			{
				string msg_notAllowUpdate  = base.GetMessage("msg_notAllowUpdate");
				if(msg_notAllowUpdate == "Not Found" || msg_notAllowUpdate == "")
					msg_notAllowUpdate = "该单据的审批状态已提交，不允许修改。";
				System.Windows.Forms.MessageBox.Show(msg_notAllowUpdate);
			}
			else
			{
				ArrayList al = new ArrayList();
				// The batch order is step status, then main status, then the two claim-record
				// updates, all passed together to ExecuteNoneQueryMulti.
				string strSQL = "HD_sp_Flow_UpdateSubStatus @p_RoleIDs='"+SqlText(roleIDs)+"',@p_userNum='"+SqlText(userNum)+"',@p_userName='"+SqlText(userName)+"',@p_num=" + num;
				al.Add(strSQL);

				strSQL = "HD_sp_Flow_UpdateMainStatus @p_num=" + num;
				al.Add(strSQL);

				strSQL = "HD_sp_Flow_UpdateSubBxd2 @p_userNum='"+SqlText(userNum)+"',@p_userName='"+SqlText(userName)+"',@p_num=" + num;
				al.Add(strSQL);

				strSQL = "HD_sp_Flow_UpdateMainBxd2  @p_userNum='"+SqlText(userNum)+"',@p_userName='"+SqlText(userName)+"',@p_num=" + num;
				al.Add(strSQL);
				// Sync runs only when the batch reports success. The database changes stay in
				// place even if the sync below fails.
				if(Data.ExecuteNoneQueryMulti(al))
				{
					/*******推送网络中心********/
					// 取得设置的Web Service 地址
					BXD.localhost.Sync ws = null;
					
					// Any exception from here through the message display, including a missing
					// result table, ends in the sync-failure message.
					try
					{
						// A bad service address fails here and reaches the sync failure message below.
						ws =new BXD.localhost.Sync(PrintData.ServiceIP);
						// Timeout is in milliseconds, so 600000000 is 600000 seconds, about 6.9
						// days.
						ws.Timeout = 600000000;
						ws.Credentials = System.Net.CredentialCache.DefaultCredentials;
						// The procedure must return at least four tables. They are renamed in
						// order to GDLBXA, GDLBXB, oo_FlowState and oo_StepState before sending.
						System.Data.DataSet ds = Data.GetDataSet("HD_sp_Flow_GetSyncBXDAuditing @p_num = " + num);
						ds.Tables[0].TableName = "GDLBXA";
						ds.Tables[1].TableName = "GDLBXB";
						ds.Tables[2].TableName = "oo_FlowState";
						ds.Tables[3].TableName = "oo_StepState";

						string LoginUser = PrintData.ServiveUser;
						string LoginPwd  = PrintData.ServivePwd;

						string rs = ws.SyncBXDAuditing(cmbComp.Text,LoginUser ,LoginPwd,"update",ds);	

						// Any reply other than "0" counts as success, and only then is the claim
						// marked as synced.
						if(rs != "0")
						{
							// GetDataSet is used here only to run the procedure; its result is
							// discarded.
							Data.GetDataSet("HD_sp_Flow_SetSyncBXDAuditing @p_num = " + num);
							string msg_operSucess  = base.GetMessage("msg_operSucess");
							if(msg_operSucess == "Not Found" || msg_operSucess == "")
							{
								msg_operSucess = "操作成功";
							}
							System.Windows.Forms.MessageBox.Show(msg_operSucess);
						}
						else
						{
							string msg_syncNotSucess  = base.GetMessage("msg_syncNotSucess");
							if(msg_syncNotSucess == "Not Found" || msg_syncNotSucess == "")
							{
								msg_syncNotSucess = "同步没有成功，请重新操作！";
							}
							System.Windows.Forms.MessageBox.Show(msg_syncNotSucess);
						}
					}
					catch(Exception)
					{
						string msg_syncNotSucess  = base.GetMessage("msg_syncNotSucess");
						if(msg_syncNotSucess == "Not Found" || msg_syncNotSucess == "")
						{
							msg_syncNotSucess = "同步没有成功，请重新操作！";
						}
						System.Windows.Forms.MessageBox.Show(msg_syncNotSucess);
					}	
				}
				else
				{
					string msg_operFailure  = base.GetMessage("msg_operFailure");
					if(msg_operFailure == "Not Found" || msg_operFailure == "")
						msg_operFailure = "操作失败";
					System.Windows.Forms.MessageBox.Show(msg_operFailure);
				}
			}
		}

		/// <summary>
		/// Rejects one claim, using the same permission check and sync path as pass. The batch
		/// first updates the step status, then deletes step and main status, updates the detail
		/// record and resets the main record with approved amount 0 and an empty opinion.
		/// </summary>
		private void notPass(decimal num)
		{
			clsBXD bxdobj = new clsBXD();
			string userNum = ModCommonVariable.g_CurrentPersonID;
			string userName = bxdobj.getPerName(userNum);

			string roleIDs = ModCommonVariable.g_CurrentUserRoles_Using;
			if(roleIDs.Trim() == "")
				roleIDs = Data.GetOneResult("select dbo.YCH_fn_GetUserRoles(" + ModCommonVariable.g_CurrentUserID + ",2)");

			string auditStatus = Data.GetOneResult("HD_sp_Flow_GetAuditStatus @p_RoleIDs='" + SqlText(roleIDs) + "',@p_num=" + num);
			if(auditStatus != "1")
			{
				string msg_notAllowUpdate  = base.GetMessage("msg_notAllowUpdate");
				if(msg_notAllowUpdate == "Not Found" || msg_notAllowUpdate == "")
					msg_notAllowUpdate = "该单据的审批状态已提交，不允许修改。";
				System.Windows.Forms.MessageBox.Show(msg_notAllowUpdate);
			}
			else
			{
				ArrayList al = new ArrayList();

				string strSQL = "HD_sp_Flow_UpdateSubStatus @p_RoleIDs='"+SqlText(roleIDs)+"',@p_userNum='"+SqlText(userNum)+"',@p_userName='"+SqlText(userName)+"',@p_num=" + num;
				al.Add(strSQL);

				strSQL = "HD_sp_Flow_DeleteSubStatus @p_num=" + num;
				al.Add(strSQL);

				strSQL = "HD_sp_Flow_deleteMainStatus @p_num=" + num;
				al.Add(strSQL);

				strSQL = "HD_sp_Flow_UpdateSubBxd2 @p_userNum='"+SqlText(userNum)+"',@p_userName='"+SqlText(userName)+"',@p_num=" + num;
				al.Add(strSQL);

				strSQL = "HD_sp_Flow_deleteMainBxd @p_userNum='"+SqlText(userNum)+"',@p_userName='"+SqlText(userName)+"',@p_num=" + num + ",@p_passMoney=0,@p_passOpinion=''";
				al.Add(strSQL);

				if(Data.ExecuteNoneQueryMulti(al))
				{
					/*******推送网络中心********/
					// 取得设置的Web Service 地址
					BXD.localhost.Sync ws = null;
					
					try
					{
						ws =new BXD.localhost.Sync(PrintData.ServiceIP);
						ws.Timeout = 600000000;
						ws.Credentials = System.Net.CredentialCache.DefaultCredentials;
						System.Data.DataSet ds =  Data.GetDataSet("HD_sp_Flow_GetSyncBXDAuditing @p_num = " + num);
						ds.Tables[0].TableName = "GDLBXA";
						ds.Tables[1].TableName = "GDLBXB";
						ds.Tables[2].TableName = "oo_FlowState";
						ds.Tables[3].TableName = "oo_StepState";

						string LoginUser = PrintData.ServiveUser;
						string LoginPwd  = PrintData.ServivePwd;
						// The rejection is also sent with the "update" operation, carrying the
						// data the procedure now returns.
						string rs = ws.SyncBXDAuditing(cmbComp.Text,LoginUser,LoginPwd,"update",ds);	
						if(rs != "0")
						{
							Data.GetDataSet("HD_sp_Flow_SetSyncBXDAuditing @p_num = " + num);
							string msg_operSucess  = base.GetMessage("msg_operSucess");
							if(msg_operSucess == "Not Found" || msg_operSucess == "")
							{
								msg_operSucess = "操作成功";
							}
							System.Windows.Forms.MessageBox.Show(msg_operSucess);
						}
						else
						{
							string msg_syncNotSucess  = base.GetMessage("msg_syncNotSucess");
							if(msg_syncNotSucess == "Not Found" || msg_syncNotSucess == "")
							{
								msg_syncNotSucess = "同步没有成功，请重新操作！";
							}
							System.Windows.Forms.MessageBox.Show(msg_syncNotSucess);
						}
					}
					catch(Exception)
					{
						string msg_syncNotSucess  = base.GetMessage("msg_syncNotSucess");
						if(msg_syncNotSucess == "Not Found" || msg_syncNotSucess == "")
						{
							msg_syncNotSucess = "同步没有成功，请重新操作！";
						}
						System.Windows.Forms.MessageBox.Show(msg_syncNotSucess);
					}			
				}
				else
				{
					string msg_operFailure  = base.GetMessage("msg_operFailure");
					if(msg_operFailure == "Not Found" || msg_operFailure == "")
						msg_operFailure = "操作失败";
					System.Windows.Forms.MessageBox.Show(msg_operFailure);
				}
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Disabling the sub-filters keeps their checked state, but GetData ignores them while
		/// checkBox2 is unchecked.
		/// </summary>
		private void checkBox2_CheckedChanged(object sender, System.EventArgs e)
		{
			bool ch = checkBox2.Checked;

			checkBox3.Enabled = ch;
			checkBox4.Enabled = ch;
			checkBox5.Enabled = ch;
			checkBox6.Enabled = ch;
		}

		private void C1FlexGrid1_DoubleClick(object sender, System.EventArgs e)
		{
			ShowDetail();
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			ShowDetail();
		}

		/// <summary>
		/// Row must be above 0 to skip the header and the no-selection case, and below Rows.Count
		/// to stay in range.
		/// </summary>
		private void ShowDetail()
		{
			if(C1FlexGrid1.Row > 0 && C1FlexGrid1.Row < C1FlexGrid1.Rows.Count)
			{
				string num = C1FlexGrid1.Rows[C1FlexGrid1.Row]["流水号"].ToString();

				// Writes the claim number into the shared FrmAuditingBXD instance and enables its
				// approve and reject buttons before showing it.
				BXD.FrmAuditingBXD.DefInstance.txtNum.Text = num;
				BXD.FrmAuditingBXD.DefInstance.btnNotPass.Enabled = true;
				BXD.FrmAuditingBXD.DefInstance.btnPass.Enabled = true;
				BXD.FrmAuditingBXD.DefInstance.BringToFront();
				BXD.FrmAuditingBXD.DefInstance.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
				BXD.FrmAuditingBXD.DefInstance.Show();
			}
		}

		/// <summary>
		/// Column names are reapplied after the base reset, so the grid headers follow the reset
		/// text.
		/// </summary>
		public override void ResetText()
		{
			base.ResetText();
			this.ResetColumnNames(ref this.C1FlexGrid1);		
		}
	}
}
