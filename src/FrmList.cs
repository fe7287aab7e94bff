/*
 * Lists the signed-in person's expense claims in a grid and lets them open, add or delete claims.
 * On load it fills the company and category filters, sets the date range to the last month, takes
 * the current person's ID and runs the query. The query button, adding a claim, editing one by
 * double-click and deleting all end by calling showdata, so the grid always shows what is in the
 * database. Deleting reads the ticked 选择 cells and checks each claim's status before sending
 * soft-delete updates as one batch. Each message uses GetMessage and falls back to built-in
 * Chinese text when the key returns "Not Found" or an empty string.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using YCH.CommonClass;
using ZhiBanCommon;

namespace BXD
{
	/// <summary>
	/// FrmList 的摘要说明。
	/// </summary>
	public class FrmList : ZhiBanCommon.Form
	{
		/// <summary> 
		/// 必需的设计器变量。
		/// </summary>
		private System.Windows.Forms.Label lblCompName;
		private System.Windows.Forms.ComboBox cmbCompName;
		private System.Windows.Forms.Label lblstarttime;
		private System.Windows.Forms.DateTimePicker dateTimePicker1;
		private System.Windows.Forms.Label lblEndTime;
		private System.Windows.Forms.DateTimePicker dateTimePicker2;
		private System.Windows.Forms.Label lblType;
		private System.Windows.Forms.ComboBox cmbType;
		private System.Windows.Forms.Label lblState;
		private System.Windows.Forms.CheckBox chkNoTijiao;
		private System.Windows.Forms.CheckBox chkTijiao;
		private System.Windows.Forms.CheckBox chkunpay;
		private System.Windows.Forms.CheckBox chkunjieqing;
		private System.Windows.Forms.CheckBox chkPay;
		private System.Windows.Forms.CheckBox chkdisagree;
		private ZhiBanCommon.MyC1FlexGrid c1FlexGrid1;
		private System.Windows.Forms.Button btnQuery;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnDel;
		private System.Windows.Forms.Button btnClose;
        /// <summary>
        /// Holds the one form that DefInstance hands out. It is replaced when it is null or has
        /// been disposed.
        /// </summary>
        private static FrmList defInstance;
        /// <summary>
        /// Set in FrmList_Load before the first showdata. showdata filters BXA13 on it and treats
        /// null as an empty string.
        /// </summary>
        private string strPersonCode;

		private System.ComponentModel.Container components = null;

		public FrmList()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		#region Windows 窗体设计器生成的代码
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Returns the cached form. It builds a new one when none exists or the last one was closed
        /// and disposed, so callers can open the screen again after closing it.
        /// </summary>
        public static FrmList DefInstance
        {
            get
            {
                if (defInstance == null)
                    defInstance = new FrmList();
                else if (defInstance.IsDisposed)
                    defInstance = new FrmList();
                return defInstance;
            }
        }
		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.lblCompName = new System.Windows.Forms.Label();
			this.cmbCompName = new System.Windows.Forms.ComboBox();
			this.lblstarttime = new System.Windows.Forms.Label();
			this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
			this.lblEndTime = new System.Windows.Forms.Label();
			this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
			this.lblType = new System.Windows.Forms.Label();
			this.cmbType = new System.Windows.Forms.ComboBox();
			this.lblState = new System.Windows.Forms.Label();
			this.chkNoTijiao = new System.Windows.Forms.CheckBox();
			this.chkTijiao = new System.Windows.Forms.CheckBox();
			this.chkunpay = new System.Windows.Forms.CheckBox();
			this.chkunjieqing = new System.Windows.Forms.CheckBox();
			this.chkPay = new System.Windows.Forms.CheckBox();
			this.chkdisagree = new System.Windows.Forms.CheckBox();
			this.c1FlexGrid1 = new ZhiBanCommon.MyC1FlexGrid();
			this.btnQuery = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnDel = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1)).BeginInit();
			this.SuspendLayout();
			// 
			// lblCompName
			// 
			this.lblCompName.Location = new System.Drawing.Point(8, 12);
			this.lblCompName.Name = "lblCompName";
			this.lblCompName.Size = new System.Drawing.Size(48, 23);
			this.lblCompName.TabIndex = 0;
			this.lblCompName.Text = "公  司";
			// 
			// cmbCompName
			// 
			this.cmbCompName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCompName.Location = new System.Drawing.Point(88, 8);
			this.cmbCompName.Name = "cmbCompName";
			this.cmbCompName.Size = new System.Drawing.Size(264, 20);
			this.cmbCompName.TabIndex = 1;
			// 
			// lblstarttime
			// 
			this.lblstarttime.Location = new System.Drawing.Point(8, 44);
			this.lblstarttime.Name = "lblstarttime";
			this.lblstarttime.Size = new System.Drawing.Size(80, 23);
			this.lblstarttime.TabIndex = 2;
			this.lblstarttime.Text = "报销日期";
			// 
			// dateTimePicker1
			// 
			this.dateTimePicker1.CustomFormat = "yyyy-MM-dd";
			this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTimePicker1.Location = new System.Drawing.Point(88, 40);
			this.dateTimePicker1.Name = "dateTimePicker1";
			this.dateTimePicker1.Size = new System.Drawing.Size(120, 21);
			this.dateTimePicker1.TabIndex = 3;
			// 
			// lblEndTime
			// 
			this.lblEndTime.Location = new System.Drawing.Point(216, 48);
			this.lblEndTime.Name = "lblEndTime";
			this.lblEndTime.Size = new System.Drawing.Size(16, 16);
			this.lblEndTime.TabIndex = 4;
			this.lblEndTime.Text = "~~";
			// 
			// dateTimePicker2
			// 
			this.dateTimePicker2.CustomFormat = "yyyy-MM-dd";
			this.dateTimePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTimePicker2.Location = new System.Drawing.Point(240, 40);
			this.dateTimePicker2.Name = "dateTimePicker2";
			this.dateTimePicker2.Size = new System.Drawing.Size(112, 21);
			this.dateTimePicker2.TabIndex = 5;
			// 
			// lblType
			// 
			this.lblType.Location = new System.Drawing.Point(8, 76);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(72, 20);
			this.lblType.TabIndex = 6;
			this.lblType.Text = "类  别";
			// 
			// cmbType
			// 
			this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbType.Location = new System.Drawing.Point(88, 72);
			this.cmbType.Name = "cmbType";
			this.cmbType.Size = new System.Drawing.Size(120, 20);
			this.cmbType.TabIndex = 7;
			// 
			// lblState
			// 
			this.lblState.Location = new System.Drawing.Point(8, 108);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(72, 20);
			this.lblState.TabIndex = 8;
			this.lblState.Text = "状  态";
			// 
			// chkNoTijiao
			// 
			this.chkNoTijiao.Checked = true;
			this.chkNoTijiao.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkNoTijiao.Location = new System.Drawing.Point(88, 104);
			this.chkNoTijiao.Name = "chkNoTijiao";
			this.chkNoTijiao.Size = new System.Drawing.Size(64, 24);
			this.chkNoTijiao.TabIndex = 9;
			this.chkNoTijiao.Text = "未提交";
			// 
			// chkTijiao
			// 
			this.chkTijiao.Checked = true;
			this.chkTijiao.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkTijiao.Location = new System.Drawing.Point(168, 104);
			this.chkTijiao.Name = "chkTijiao";
			this.chkTijiao.Size = new System.Drawing.Size(64, 24);
			this.chkTijiao.TabIndex = 10;
			this.chkTijiao.Text = "已提交";
			// 
			// chkunpay
			// 
			this.chkunpay.Checked = true;
			this.chkunpay.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkunpay.Location = new System.Drawing.Point(248, 104);
			this.chkunpay.Name = "chkunpay";
			this.chkunpay.Size = new System.Drawing.Size(64, 24);
			this.chkunpay.TabIndex = 11;
			this.chkunpay.Text = "未付款";
			// 
			// chkunjieqing
			// 
			this.chkunjieqing.Checked = true;
			this.chkunjieqing.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkunjieqing.Location = new System.Drawing.Point(320, 104);
			this.chkunjieqing.Name = "chkunjieqing";
			this.chkunjieqing.Size = new System.Drawing.Size(64, 24);
			this.chkunjieqing.TabIndex = 12;
			this.chkunjieqing.Text = "未结清";
			// 
			// chkPay
			// 
			this.chkPay.Location = new System.Drawing.Point(392, 104);
			this.chkPay.Name = "chkPay";
			this.chkPay.Size = new System.Drawing.Size(64, 24);
			this.chkPay.TabIndex = 13;
			this.chkPay.Text = "已付款";
			// 
			// chkdisagree
			// 
			this.chkdisagree.Checked = true;
			this.chkdisagree.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkdisagree.Location = new System.Drawing.Point(464, 104);
			this.chkdisagree.Name = "chkdisagree";
			this.chkdisagree.Size = new System.Drawing.Size(64, 24);
			this.chkdisagree.TabIndex = 14;
			this.chkdisagree.Text = "未批准";
			// 
			// c1FlexGrid1
			// 
			this.c1FlexGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.c1FlexGrid1.ColumnInfo = "10,1,0,0,0,0,Columns:";
			this.c1FlexGrid1.Location = new System.Drawing.Point(8, 136);
			this.c1FlexGrid1.Name = "c1FlexGrid1";
			this.c1FlexGrid1.Rows.DefaultSize = 18;
			this.c1FlexGrid1.Size = new System.Drawing.Size(864, 344);
			this.c1FlexGrid1.TabIndex = 15;
			this.c1FlexGrid1.DoubleClick += new System.EventHandler(this.c1FlexGrid1_DoubleClick);
			// 
			// btnQuery
			// 
			this.btnQuery.Location = new System.Drawing.Point(536, 104);
			this.btnQuery.Name = "btnQuery";
			this.btnQuery.Size = new System.Drawing.Size(56, 23);
			this.btnQuery.TabIndex = 16;
			this.btnQuery.Text = "查询";
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAdd.Location = new System.Drawing.Point(624, 104);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(56, 23);
			this.btnAdd.TabIndex = 17;
			this.btnAdd.Text = "新增";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnDel
			// 
			this.btnDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDel.Location = new System.Drawing.Point(696, 104);
			this.btnDel.Name = "btnDel";
			this.btnDel.Size = new System.Drawing.Size(56, 23);
			this.btnDel.TabIndex = 18;
			this.btnDel.Text = "删除";
			this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.Location = new System.Drawing.Point(768, 104);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(56, 23);
			this.btnClose.TabIndex = 19;
			this.btnClose.Text = "关闭";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// FrmList
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(880, 494);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnDel);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.btnQuery);
			this.Controls.Add(this.c1FlexGrid1);
			this.Controls.Add(this.chkdisagree);
			this.Controls.Add(this.chkunjieqing);
			this.Controls.Add(this.chkunpay);
			this.Controls.Add(this.chkTijiao);
			this.Controls.Add(this.chkNoTijiao);
			this.Controls.Add(this.chkPay);
			this.Controls.Add(this.lblState);
			this.Controls.Add(this.cmbType);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.dateTimePicker2);
			this.Controls.Add(this.lblEndTime);
			this.Controls.Add(this.dateTimePicker1);
			this.Controls.Add(this.lblstarttime);
			this.Controls.Add(this.cmbCompName);
			this.Controls.Add(this.lblCompName);
			this.Name = "FrmList";
			this.Text = "报销申请";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.FrmList_Load);
			((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		private void btnQuery_Click(object sender, System.EventArgs e)
		{
			showdata();
		}

		private void FrmList_Load(object sender, System.EventArgs e)
		{

			initForm();
			// Must be set before showdata runs, because the query limits rows to this person.
			strPersonCode=ModCommonVariable.g_CurrentPersonID;
			showdata();
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			FrmEdit frmEdit = new FrmEdit();
			// ShowDialog blocks until the edit form closes. The form is then disposed and the grid
			// is reloaded so the new claim appears.
			frmEdit.ShowDialog();
			frmEdit.Dispose();
			showdata();
		}

		private void btnDel_Click(object sender, System.EventArgs e)
		{
			DelRecord();
		}

		private void c1FlexGrid1_DoubleClick(object sender, System.EventArgs e)
		{
			int irow = c1FlexGrid1.Row;
			// Row 0 is the header, as DelRecord's loop also assumes. A value of 0 or below means
			// no data row is current.
			if (irow <= 0 || irow > this.c1FlexGrid1.Rows.Count) 
			{
				string msg=GetMessage("msg_selectRecord");
                if (msg == "Not Found" || msg == "")
                {
                    msg = "请选择合适的记录!";
                }
				MessageBox.Show(msg);
				return;
			}

			FrmEdit frmEdit = new FrmEdit();
            // The hidden ID column tells FrmEdit which claim to load. The add path leaves BillID
            // unset.
            frmEdit.BillID = c1FlexGrid1.Rows[irow]["ID"].ToString();
			frmEdit.ShowDialog();
			frmEdit.Dispose();
			showdata();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		


		private void initForm()
		{
			//field
			cmbCompName.Items.Clear();
			// The company list has exactly one entry, Data.CompanyName, and it is selected through
			// Text. updateSync later sends this text to the service.
			cmbCompName.Items.Add(Data.CompanyName);
			cmbCompName.Text = cmbCompName.Items[0].ToString();

			//类别
			string strSQL = "select sysTypeID as ID,cTYpeName as 类别名称 from sb_FlowType where iType='2'";
			DataTable dt=Data.GetDataTable(strSQL);
			DataRow NullRow = dt.NewRow();
			NullRow.ItemArray[0] = string.Empty;
			NullRow["类别名称"] = string.Empty;
			// The blank row at index 0 lets the category filter be empty. showdata adds the BXA03
			// condition only when SelectedValue parses to a non-empty string.
			dt.Rows.InsertAt(NullRow,0);

			cmbType.DisplayMember = "类别名称";
			cmbType.ValueMember  = "ID";
			cmbType.DataSource = dt;

			// Example: if the form opens on 15 March at 10:00, showdata queries from 15 February
			// 00:00, since it uses only the date part. The end bound is 15 March 10:00 and is
			// exclusive.
			dateTimePicker1.Value = System.DateTime.Now.AddMonths(-1);
			dateTimePicker2.Value =System.DateTime.Now;

		}


		private void DelRecord()
		{
			DialogResult result = DialogResult.None;
			string msg=GetMessage("msg_delSure");
            if (msg == "Not Found" || msg == "")
            {
                msg="您确定要执行删除操作吗？";
            }
            string title = GetMessage("msg_delInfo");
            if (title == "Not Found" || title == "")
            {
                title ="删除提示信息";
            }
			result=MessageBox.Show(msg,title,MessageBoxButtons.YesNo);
			if (result != DialogResult.Yes) 
				return;

			// Collects two UPDATE statements for each ticked row. Nothing runs until every ticked
			// row has been checked.
			ArrayList nSql = new ArrayList();
			string nRegisterID = string.Empty;

			// Starts at 1 to skip the header row.
			for (int i = 1; i < c1FlexGrid1.Rows.Count; i++)
			{
				//如果没有被选中
				if (c1FlexGrid1.Rows[i]["选择"].ToString() != "True")
					continue;

				try
				{
					string strID = Convert.ToString(c1FlexGrid1.Rows[i]["ID"]).Replace("'", "''");

					//判断是否能删除
					string strSql = "select BXA85 as 状态 from GDLBXA where BXA01='" + strID + "'";
					strSql = Data.GetOneResult(strSql);
					// A status of 1 or more stops the whole delete. Statements already queued for
					// earlier rows are dropped as well, so the delete is all or nothing.
					if (Data.ParseToInt32(strSql) >= 1)
					{
                        msg = GetMessage("msg_notAllowDel");
                        if (msg == "Not Found" || msg == "")
                        {
                            msg = "此报销单已提交，不能删除!";
                        }
						MessageBox.Show(msg);
						return;
					}

					// The delete is soft. BXA90 becomes 1, which showdata excludes through
					// ISNULL(BXA90,0)=0, and the detail rows linked by BXB02 are flagged the same
					// way.
					strSql = "update GDLBXA set BXA90='1' where BXA01='" + strID + "' ";
					nSql.Add(strSql);

					strSql = "update GDLBXB set BXB90=1 where BXB02='" + strID + "'";
					nSql.Add(strSql);

				}
				catch(System.Exception e)
				{
					MessageBox.Show(e.ToString());
					return;
				}
			}
			// An empty batch means no row was ticked.
			if (nSql.Count == 0)
			{
				msg = GetMessage("msg_delSelect");
                if (msg == "Not Found" || msg == "")
                {
                    msg = "请选择要删除的记录!";
                }
				MessageBox.Show(msg);
				return;
			}
			try
			{
				// Runs every queued statement in a single call. Any exception is shown, and the
				// grid is not reloaded.
				Data.ExecuteNoneQueryMulti(nSql);

			}
			catch(System.Exception e)
			{	
				MessageBox.Show(e.ToString());
				return;
			}
			msg = GetMessage("msg_delSuccess");
            if (msg == "Not Found" || msg == "")
            {
                msg = "删除成功";
            }
			MessageBox.Show(msg);
			showdata();
		}

		private void showdata()
		{
			// These localized labels are inserted as literals into the query's CASE expression,
			// which turns each BXA85 code into text.
			string strAuditting = GetMessage("msg_status_notAudit");
            if (strAuditting == "Not Found" || strAuditting == "")
            {
                strAuditting = "本人未审批";
            }
			string strNoticket = GetMessage("msg_status_notSubmit");
            if (strNoticket == "Not Found" || strNoticket == "")
            {
                strNoticket = "未提交";
            }
			string strInticket = GetMessage("msg_status_auditting");
            if (strInticket == "Not Found" || strInticket == "")
            {
                strInticket = "正在审批";
            }
            string strnotpay = GetMessage("msg_status_notPay");
            if (strnotpay == "Not Found" || strnotpay == "")
            {
                strnotpay = "未付款";
            }
			string strPay = GetMessage("msg_status_partPay");
            if (strPay == "Not Found" || strPay == "")
            {
                strPay = "部分付款";
            }
			string strCirculate = GetMessage("msg_status_payOff");
            if (strCirculate == "Not Found" || strCirculate == "")
            {
                strCirculate = "已结清";
            }
			string strDispatch = GetMessage("msg_status_bill");
            if (strDispatch == "Not Found" || strDispatch == "")
            {
                strDispatch = "已生成凭证";
            }
			string strdisAgree = GetMessage("msg_status_notAgree");
            if (strdisAgree == "Not Found" || strdisAgree == "")
            {
                strdisAgree = "未批准";
            }
            string strAudited = GetMessage("msg_status_Audited");
            if (strAudited == "Not Found" || strAudited == "")
            {
                strAudited = "已提交";
            }
			
			//显示状态
			string  strStatus=string.Empty;


			// Builds the claim list for the signed-in person only (BXA13). The leading 选择 column
			// is a false bit so every row starts unticked in the grid. A NULL BXA90 counts as not
			// deleted. BXA06 is compared from the start date inclusive to the end value
			// exclusive; the end picker's value carries the time of day as well as the date.
			string strSql= "select cast(0 as bit) as 选择,BXA01 as ID,BXA02 as 流水号,(select cTYpeName from sb_FlowType where sysTYpeID=BXA03) " +
				"as 类别,case BXA85 when 0  then '" + strNoticket + "'when 1 then '" + strAudited + "' " +
				"when 2 then '" + strnotpay + "' when 3 then '" + strPay + "' when 4 then '" + strCirculate + "'" +
				"when 5 then '" + strDispatch + "'when 9 then '" + strdisAgree + "' end as 当前状态," +
				"convert(varchar(10),BXA06,20) as 报销日期,convert(varchar(10),BXA82,20) as 编辑时间,BXA08 as 申报金额,BXA09 as 批准金额,BXA10 as 已付金额,BXA11 as 审批意见," +
				"BXA87 as 最后审批人,BXA14 as 报销人 from GDLBXA where ISNULL(BXA90,0)=0 and BXA23=2 and  BXA06>=@p0 " +//状态码为2为现金业务 
				"and BXA06<@p1 and BXA13='" + (strPersonCode ?? string.Empty).Replace("'", "''") + "'";   

			
			// Each ticked box ORs in one BXA85 value, with NULL counted as 0. Example: with only
			// 未提交 and 未批准 ticked, the clause is "( ISNULL(BXA85,0)=0 or ISNULL(BXA85,0)=9)". No
			// box adds 5, so claims with that status are never listed.
			if (chkNoTijiao.Checked==true)
			{
				if(strStatus==string.Empty)
                    strStatus += " ISNULL(BXA85,0)=0";
				else
                    strStatus += " or ISNULL(BXA85,0)=0";
			}
			if (chkTijiao.Checked==true)
			{
				if(strStatus==string.Empty)
                    strStatus += " ISNULL(BXA85,0)=1";
				else
                    strStatus += " or ISNULL(BXA85,0)=1";
			}
			if (chkunpay.Checked==true)
			{
				if(strStatus==string.Empty)
                    strStatus += " ISNULL(BXA85,0)=2";
				else
                    strStatus += " or ISNULL(BXA85,0)=2";
			}
			if (chkunjieqing.Checked==true)
			{
				if(strStatus==string.Empty)
                    strStatus += "  ISNULL(BXA85,0)=3";
				else
                    strStatus += " or ISNULL(BXA85,0)=3";
			}
			if (chkPay.Checked==true)
			{
				if(strStatus==string.Empty)
                    strStatus += "  ISNULL(BXA85,0)=4";
				else
                    strStatus += " or ISNULL(BXA85,0)=4";
			}
			
			if (chkdisagree.Checked==true)
			{
				if(strStatus==string.Empty)
                    strStatus += " ISNULL(BXA85,0)=9";
				else
                    strStatus += " or ISNULL(BXA85,0)=9";
			}

			// With no box ticked, the query still gets a status clause, and it matches only BXA85
			// = 10.
			if (chkNoTijiao.Checked == true || chkTijiao.Checked == true ||chkunpay.Checked == true ||chkunjieqing.Checked == true || chkPay.Checked == true || chkdisagree.Checked == true)
                strSql += " and (" + strStatus + ")"; 
			else
                strSql += " and ISNULL(BXA85,0)=10";


			if (Data.ParseToString(cmbType.SelectedValue) != "")
                strSql += " and BXA03='" + Data.ParseToString(cmbType.SelectedValue).Replace("'", "''") + "'";

			// The start is passed as a date at midnight and the end as the full picker value.
			// These fill @p0 and @p1 in that order.
			DataTable dt = Data.GetDataTable(strSql, dateTimePicker1.Value.Date, dateTimePicker2.Value);
			c1FlexGrid1.DataSource=dt;

			// Runs after every rebinding, so captions are applied to the newly bound columns.
			this.ResetColumnNames(ref this.c1FlexGrid1);
			// Only the 选择 tick column can be edited. Users can mark rows for DelRecord but cannot
			// change claim data in the grid.
			for (int i = 0; i < c1FlexGrid1.Cols.Count; i++)
			{
				if (c1FlexGrid1.Cols[i].Name == "选择" )
					c1FlexGrid1.Cols[i].AllowEditing = true;
				else
					c1FlexGrid1.Cols[i].AllowEditing = false;
			}
			// ID is hidden but kept, because the double-click and delete paths read it.
			c1FlexGrid1.Cols["ID"].Visible = false;
		}

		/// <summary>
		/// Reads the service URL from the parameter table. It builds a DataSet of the GDLBXA header
		/// rows and GDLBXB detail rows for the given IDs, plus empty OO_FlowState and OO_StepState
		/// tables, and sends it through SyncBXDInfo with the company name and service credentials.
		/// </summary>
		private void updateSync(string strBXA01)
		{
			BXD.localhost.Sync oBXDSync = null;
			try
			{
				//增加连接路径读取
				string strURLSQL = "select [参数] from [dbZhiBan].dbo.[参数表] where [参数名称] = '1001'";
				string strURL = Data.GetOneResult(strURLSQL);
				oBXDSync = new BXD.localhost.Sync(strURL);
			}
			catch
			{
			}
			oBXDSync.Timeout = 600000000;
			oBXDSync.Credentials = System.Net.CredentialCache.DefaultCredentials;
			

			try
			{
				string strUser = PrintData.ServiveUser;  //远程调用的用户
				string strPwd = PrintData.ServivePwd;    //远程调用的密码

				DataSet ds = new DataSet();
				//表头信息
				// strBXA01 goes into the IN list as-is, so it must already be a comma-separated
				// list of quoted claim IDs.
				DataTable dt = Data.GetDataTable("select * from GDLBXA where BXA01 in (" + strBXA01 + ")");
                dt.TableName = "GDLBXA";

				//明细信息
				DataTable dt2 = Data.GetDataTable("select * from GDLBXB where BXB02 in(" + strBXA01 + ")");
                dt2.TableName = "GDLBXB";

				// Copies are added, so the tables returned by GetDataTable are not themselves
				// placed into ds.
				ds.Tables.Add(dt.Copy());
                ds.Tables.Add(dt2.Copy());


				//审批流相关表
				DataTable flow = new DataTable();
                flow.TableName = "OO_FlowState";

				DataTable step = new DataTable();
                step.TableName = "OO_StepState";

				ds.Tables.Add(flow.Copy());
				ds.Tables.Add(step.Copy());


				//进行同步
				string strRst = oBXDSync.SyncBXDInfo(cmbCompName.Text, strUser, strPwd,"update", ds);
				// A result of "0" counts as success and shows nothing. Any other result shows the
				// failure message, and exceptions are swallowed.
				if (strRst == "0")
				{
					
				}
				else
				{
					string msg=GetMessage("msg_syncNotSucess");
                    if (msg == "Not Found" || msg == "")
                    {
                        msg = "同步没有成功，请重新操作！";
                    }
					MessageBox.Show(msg);
				}

			}
			catch (System.Exception)
			{
			}
		}

        /// <summary>
        /// Re-applies the input language and text strings, then the base reset, then the grid
        /// captions, so a language switch also updates the column headers.
        /// </summary>
        public override void ResetText()
        {
            //Language
            ResetTextInputLanguage();

            //Fonts
            //设置在ResetTextInputLanguage

            //Text
            ResetTextString();
            base.ResetText();
            ResetColumnNames(ref c1FlexGrid1);
        }
   }
}
