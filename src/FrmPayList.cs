/*
 * Lists reimbursement and payment documents for the chosen company within a date range, filtered
 * by type and payment status, and lets the user mark ticked rows as fully paid. On load, initForm
 * fills the company and type combos and sets the default dates. showdata builds the SQL from those
 * controls and binds the result to the grid; it runs on Query and again after any pay or edit
 * action. pay walks the ticked rows, calls insertSync to push each document to the remote Sync
 * service, then runs update statements on GDLBXA and GDLBXB. User-facing texts come from
 * GetMessage, with a built-in Chinese fallback when the lookup returns "Not Found" or an empty
 * string.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using C1.Win.C1FlexGrid;
using ZhiBanCommon;
using System.Net;
using YCH.CommonClass;


namespace BXD
{
	/// <summary>
	/// 报销付款列表
	/// </summary>
	public class FrmPayList : ZhiBanCommon.Form
	{
        private System.Windows.Forms.Label lblCompName;
        private System.Windows.Forms.ComboBox cmbCompName;
        private System.Windows.Forms.Label lblApplyDay;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.Label lblEnd;
        private System.Windows.Forms.DateTimePicker dateTimePicker2;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.CheckBox chkunpay;
        private System.Windows.Forms.CheckBox chkNoAllPay;
        private System.Windows.Forms.CheckBox chkpayed;
        private System.Windows.Forms.Button btnQuery;
        private System.Windows.Forms.Button btnpay;
        private System.Windows.Forms.Button btnClose;
        private MyC1FlexGrid c1FlexGrid1;
        /// <summary>
        /// Single shared instance handed out by DefInstance.
        /// </summary>
        private static FrmPayList defInstance;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Current user's code, copied from the global current person ID in initForm and written
        /// into the payer fields by pay and sent to SyncFK.
        /// </summary>
        private string m_strPersonCode = "";
        /// <summary>
        /// Current user's name from clsBXD.getPerName, stored in BXA87 and BXB87 when paying.
        /// </summary>
        private string m_strPersonName = "";
		public FrmPayList()
		{
			InitializeComponent();
		}
		/// <summary>
		/// 清理所有正在使用的资源。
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
        /// Creates the form lazily and creates a new one if the previous instance has been
        /// disposed, so callers can reopen the list after it was closed.
        /// </summary>
        public static FrmPayList DefInstance
        {
            get
            {
                if (defInstance == null)
                    defInstance = new FrmPayList();
                else if (defInstance.IsDisposed) //如果已释放
                    defInstance = new FrmPayList();
                return defInstance;
            }
        }
        #region "代码"
        #region "Windows 窗体设计器生成的代码"

        private void InitializeComponent()
        {
            this.lblCompName = new System.Windows.Forms.Label();
            this.cmbCompName = new System.Windows.Forms.ComboBox();
            this.lblApplyDay = new System.Windows.Forms.Label();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.lblEnd = new System.Windows.Forms.Label();
            this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
            this.lblType = new System.Windows.Forms.Label();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.chkunpay = new System.Windows.Forms.CheckBox();
            this.chkNoAllPay = new System.Windows.Forms.CheckBox();
            this.chkpayed = new System.Windows.Forms.CheckBox();
            this.btnQuery = new System.Windows.Forms.Button();
            this.btnpay = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.c1FlexGrid1 = new ZhiBanCommon.MyC1FlexGrid();
            ((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblCompName
            // 
            this.lblCompName.Location = new System.Drawing.Point(8, 12);
            this.lblCompName.Name = "lblCompName";
            this.lblCompName.Size = new System.Drawing.Size(64, 23);
            this.lblCompName.TabIndex = 0;
            this.lblCompName.Text = "公  司";
            // 
            // cmbCompName
            // 
            this.cmbCompName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCompName.Location = new System.Drawing.Point(72, 8);
            this.cmbCompName.Name = "cmbCompName";
            this.cmbCompName.Size = new System.Drawing.Size(272, 20);
            this.cmbCompName.TabIndex = 1;
            // 
            // lblApplyDay
            // 
            this.lblApplyDay.Location = new System.Drawing.Point(8, 44);
            this.lblApplyDay.Name = "lblApplyDay";
            this.lblApplyDay.Size = new System.Drawing.Size(56, 23);
            this.lblApplyDay.TabIndex = 2;
            this.lblApplyDay.Text = "报销日期";
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.CustomFormat = "yyyy-MM-dd";
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker1.Location = new System.Drawing.Point(72, 40);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new System.Drawing.Size(120, 21);
            this.dateTimePicker1.TabIndex = 3;
            // 
            // lblEnd
            // 
            this.lblEnd.Location = new System.Drawing.Point(200, 48);
            this.lblEnd.Name = "lblEnd";
            this.lblEnd.Size = new System.Drawing.Size(16, 16);
            this.lblEnd.TabIndex = 4;
            this.lblEnd.Text = "~~";
            // 
            // dateTimePicker2
            // 
            this.dateTimePicker2.CustomFormat = "yyyy-MM-dd";
            this.dateTimePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker2.Location = new System.Drawing.Point(224, 40);
            this.dateTimePicker2.Name = "dateTimePicker2";
            this.dateTimePicker2.Size = new System.Drawing.Size(120, 21);
            this.dateTimePicker2.TabIndex = 5;
            // 
            // lblType
            // 
            this.lblType.Location = new System.Drawing.Point(16, 76);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(48, 16);
            this.lblType.TabIndex = 6;
            this.lblType.Text = "类  别";
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.Location = new System.Drawing.Point(72, 72);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(272, 20);
            this.cmbType.TabIndex = 7;
            // 
            // chkunpay
            // 
            this.chkunpay.Checked = true;
            this.chkunpay.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkunpay.Location = new System.Drawing.Point(16, 104);
            this.chkunpay.Name = "chkunpay";
            this.chkunpay.Size = new System.Drawing.Size(64, 24);
            this.chkunpay.TabIndex = 8;
            this.chkunpay.Text = "未付款";
            // 
            // chkNoAllPay
            // 
            this.chkNoAllPay.Checked = true;
            this.chkNoAllPay.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkNoAllPay.Location = new System.Drawing.Point(88, 104);
            this.chkNoAllPay.Name = "chkNoAllPay";
            this.chkNoAllPay.Size = new System.Drawing.Size(64, 24);
            this.chkNoAllPay.TabIndex = 9;
            this.chkNoAllPay.Text = "未结清";
            // 
            // chkpayed
            // 
            this.chkpayed.Location = new System.Drawing.Point(160, 104);
            this.chkpayed.Name = "chkpayed";
            this.chkpayed.Size = new System.Drawing.Size(64, 24);
            this.chkpayed.TabIndex = 10;
            this.chkpayed.Text = "已付款";
            // 
            // btnQuery
            // 
            this.btnQuery.Location = new System.Drawing.Point(232, 104);
            this.btnQuery.Name = "btnQuery";
            this.btnQuery.TabIndex = 11;
            this.btnQuery.Text = "查询";
            this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
            // 
            // btnpay
            // 
            this.btnpay.Location = new System.Drawing.Point(320, 104);
            this.btnpay.Name = "btnpay";
            this.btnpay.TabIndex = 12;
            this.btnpay.Text = "付款";
            this.btnpay.Click += new System.EventHandler(this.btnpay_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(408, 104);
            this.btnClose.Name = "btnClose";
            this.btnClose.TabIndex = 13;
            this.btnClose.Text = "关闭";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // c1FlexGrid1
            // 
            this.c1FlexGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.c1FlexGrid1.ColumnInfo = "10,1,0,0,0,0,Columns:";
            this.c1FlexGrid1.Location = new System.Drawing.Point(8, 136);
            this.c1FlexGrid1.Name = "c1FlexGrid1";
            this.c1FlexGrid1.Rows.DefaultSize = 18;
            this.c1FlexGrid1.Size = new System.Drawing.Size(784, 328);
            this.c1FlexGrid1.TabIndex = 14;
            this.c1FlexGrid1.DoubleClick += new System.EventHandler(this.c1FlexGrid1_DoubleClick);
            // 
            // FrmPayList
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(800, 478);
            this.Controls.Add(this.c1FlexGrid1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnpay);
            this.Controls.Add(this.btnQuery);
            this.Controls.Add(this.chkpayed);
            this.Controls.Add(this.chkNoAllPay);
            this.Controls.Add(this.chkunpay);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.dateTimePicker2);
            this.Controls.Add(this.lblEnd);
            this.Controls.Add(this.dateTimePicker1);
            this.Controls.Add(this.lblApplyDay);
            this.Controls.Add(this.cmbCompName);
            this.Controls.Add(this.lblCompName);
            this.Name = "FrmPayList";
            this.Text = "报销付款列表";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.FrmPayList_Load);
            ((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
        #region "事件"
        private void FrmPayList_Load(object sender, System.EventArgs e)
        {
            initForm();
        }
        private void btnQuery_Click(object sender, System.EventArgs e)
        {
            showdata();
        }
        private void btnpay_Click(object sender, System.EventArgs e)
        {
            string strMsg = null;
            // DataSource is null only until the first query has been run; after that, pay itself
            // checks whether any row is ticked.
            if (c1FlexGrid1.DataSource == null)
            {
                strMsg = base.GetMessage("msg_selectPayRecord");
                if (strMsg == "Not Found" || strMsg == "")
                    strMsg = "请选择要付款的单据";
                MessageBox.Show(strMsg);
            }
            else
                pay();
        }
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
        private void c1FlexGrid1_DoubleClick(object sender, System.EventArgs e)
        {
            int intRow = c1FlexGrid1.Row;
            string strMsg = null;
            // Row 0 is the column-header row, so only indexes from 1 to Rows.Count - 1 are data
            // rows.
            if (intRow <= 0 || intRow >= c1FlexGrid1.Rows.Count)
            {
                strMsg = base.GetMessage("msg_selectRecord");
                if (strMsg == "Not Found" || strMsg == "")
                    strMsg = "请选择合适的记录!";
                MessageBox.Show(strMsg);
            }
            else
            {
                BXD.FrmPay frm = new BXD.FrmPay();
                // ID (BXA01) and BXA23 are hidden columns but can still be read here; per the CASE
                // in showdata, BXA23 is 2 for a reimbursement and 3 for a payment document.
                frm.strOrder = c1FlexGrid1.Rows[intRow]["ID"].ToString();
                frm.OrderType = c1FlexGrid1.Rows[intRow]["BXA23"].ToString();
                frm.ShowDialog();
                frm.Dispose();
                // Re-queries so that changes made in FrmPay show up in the list.
                showdata();
            }
        }
        #endregion 

        #region "方法"
        /// <summary>
        /// 初始化窗体
        /// </summary>
        private void initForm()
        {
            cmbCompName.Items.Clear();
            // The company combo only ever holds this one entry; its text is used as the BXA18
            // filter in showdata and is also sent to SyncFK.
            cmbCompName.Items.Add(BXD.Data.CompanyName);
            cmbCompName.Text = cmbCompName.Items[0].ToString();
            m_strPersonCode = YCH.CommonClass.ModCommonVariable.g_CurrentPersonID;
            BXD.clsBXD objBXD = new BXD.clsBXD();
            m_strPersonName = objBXD.getPerName(m_strPersonCode);
            string sql = "select sysTypeID as ID,cTYpeName as 类别名称 from sb_FlowType ";
            DataTable tableType = BXD.Data.GetDataTable(sql);
            // A blank row is inserted at index 0 so the type combo starts empty, which showdata
            // treats as no type filter.
            DataRow typeDr = tableType.NewRow();
            typeDr.ItemArray[0] = string.Empty;
            typeDr["类别名称"] = string.Empty;
            tableType.Rows.InsertAt(typeDr, 0);
            cmbType.DisplayMember = "类别名称";
            cmbType.ValueMember = "ID";
            cmbType.DataSource = tableType;
            // Default range runs from one month ago to now.
            dateTimePicker1.Value = System.DateTime.Now.AddMonths(-1);
            dateTimePicker2.Value = System.DateTime.Now;
        }
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal, for example
            // O'Neil becomes O''Neil; null is returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }
        /// <summary>
        /// 显示拨款内容
        /// </summary>
        private void showdata()
        {
            // Each status label below feeds the CASE on BXA85 in the query, mapping 0 not
            // submitted, 1 submitted, 2 unpaid, 3 partly paid, 4 paid off, 5 voucher generated and
            // 9 not approved.
            string auditPerson = base.GetMessage("msg_status_notAudit");
            if (auditPerson == "Not Found" || auditPerson == "")
                auditPerson = "本人未审批";
            string noSubmit = base.GetMessage("msg_status_notSubmit");
            if (noSubmit == "Not Found" || noSubmit == "")
                noSubmit = "未提交";
            string auditting = base.GetMessage("msg_status_auditting");
            if (auditting == "Not Found" || auditting == "")
                auditting = "正在审批";
            string notPay = base.GetMessage("msg_status_notPay");
            if (notPay == "Not Found" || notPay == "")
                notPay = "未付款";
            string partPay = base.GetMessage("msg_status_partPay");
            if (partPay == "Not Found" || partPay == "")
                partPay = "部分付款";
            string payOff = base.GetMessage("msg_status_payOff");
            if (payOff == "Not Found" || payOff == "")
                payOff = "已结清";
            string bill = base.GetMessage("msg_status_bill");
            if (bill == "Not Found" || bill == "")
                bill = "已生成凭证";
            string notAgree = base.GetMessage("msg_status_notAgree");
            if (notAgree == "Not Found" || notAgree == "")
                notAgree = "未批准";
            string Audit = base.GetMessage("msg_status_Audited");
            if (Audit == "Not Found" || Audit == "")
                Audit = "已提交";
            string msgBXD = base.GetMessage("msg_BXD");
            if (msgBXD == "Not Found" || msgBXD == "")
                msgBXD = "报销单";
            string msgFK = base.GetMessage("msg_FK");
            if (msgFK == "Not Found" || msgFK == "")
                msgFK = "付款单";
            // Collects the BXA85 conditions from the three status checkboxes, joined with OR.
            string where = string.Empty;
            // The date filter is half-open: BXA06 must be on or after the start picker's date and
            // strictly before the end picker's value, which includes the time of day.
            string sql = "select cast(0 as bit) as 选择,BXA01 as ID,BXA02 as 流水号,(select cTypeName from sb_FlowType where sysTypeID=BXA03) as 类别,case [BXA23] when 2 then '"+msgBXD+"' when 3 then '"+msgFK+"' end  as [单据类别],[BXA23],case BXA85 when 0  then '"+noSubmit+"'when 1 then '"+Audit+"' when 2 then '"+notPay+"' when 3 then '"+partPay+"' when 4 then '"+payOff+"'when 5 then '"+bill+"'when 9 then '"+notAgree+"' end as 当前状态,BXA06 as 报销日期,isnull(BXA08,0) as 申报金额,isnull(BXA09,0) as 批准金额,isnull(BXA10,0) as 已付金额,isnull(BXA09,0)-isnull(BXA10,0) as 未付金额,BXA11 as 审批意见,BXA87 as 最后审批人,BXA14 as 报销人 from GDLBXA where ISNULL(BXA90,0)=0 and BXA18='" + SqlText(cmbCompName.Text) + "' and BXA06 >=@p0 and BXA06 <@p1";
            // SelectedValue is sysTypeID; the blank first row yields an empty string, so no type
            // condition is added.
            if (cmbType.SelectedValue != null && cmbType.SelectedValue.ToString() != "")
                sql =sql+"and BXA03='"+SqlText(cmbType.SelectedValue.ToString())+"'";
            if (chkunpay.Checked)
            {
                if (where == string.Empty)
                    where = "  BXA85=2";
                else
                    where = where + "  or BXA85=2";
            }
            if (chkNoAllPay.Checked)
            {
                if (where == string.Empty)
                    where = "  BXA85=3";
                else
                    where = where + " or BXA85=3";
            }
            if (chkpayed.Checked)
            {
                if (where == string.Empty)
                    where = " BXA85=4";
                else
                    where = where + " or BXA85=4";
            }
            // With no box ticked the filter is BXA85=10, a code the CASE gives no label to.
            if (!chkunpay.Checked && !chkNoAllPay.Checked && !chkpayed.Checked)
            {
                sql = sql + " and BXA85=10";
            }
            else
            {
                // The parentheses keep the ORs together under the preceding ANDs; ticking unpaid
                // and paid gives " and (  BXA85=2 or BXA85=4)".
                sql = sql + " and (" + where + ")";
            }          
            System.Data.DataTable table = BXD.Data.GetDataTable(sql, dateTimePicker1.Value.Date, dateTimePicker2.Value);
            c1FlexGrid1.DataSource = table;
            // Column headers are reapplied after each bind; ID and BXA23 stay in the table but are
            // hidden, because double-click and pay read them.
            base.ResetColumnNames(ref c1FlexGrid1);
            c1FlexGrid1.Cols["ID"].Visible = false;
            c1FlexGrid1.Cols["BXA23"].Visible = false;
            // Only the 选择 checkbox column is editable (white); every other column is read-only and
            // grey.
            for (int i = 0; i < c1FlexGrid1.Cols.Count; i++)
            {
                if (c1FlexGrid1.Cols[i].Name == "选择")
                {
                    c1FlexGrid1.Cols[i].AllowEditing = true;
                    c1FlexGrid1.Cols[i].StyleNew.BackColor = System.Drawing.Color.White;
                }
                else
                {
                    c1FlexGrid1.Cols[i].AllowEditing = false;
                    c1FlexGrid1.Cols[i].StyleNew.BackColor = System.Drawing.SystemColors.Control;
                }
            }
        }
        /// <summary>
        /// 付款
        /// </summary>
        private void pay()
        {
            // Update statements gathered across ticked rows.
            System.Collections.ArrayList sqlList = new System.Collections.ArrayList();
            // Stays true unless at least one ticked row is processed, which decides between the
            // "select a record" and success messages.
            bool isNotSel = true;           
            try
            {
                // Starts at 1 to skip the header row.
                for (int i = 1; i < c1FlexGrid1.Rows.Count; i++)
                {
                    // 选择 comes from a bit column, so a ticked cell reads "True".
                    if (c1FlexGrid1.Rows[i]["选择"].ToString() == "True")
                    {
                        // Marks the header as paid off: status 4, paid amount BXA10 set to the
                        // approved BXA09, plus payer code, time and name. For example, approved
                        // 500 and already paid 200 becomes paid 500, so the unpaid column shows 0.
                        string strSql = "update GDLBXA set BXA85=4,BXA10=BXA09,BXA83='" + SqlText(m_strPersonCode) +"',BXA84=getdate(),BXA87='"+SqlText(m_strPersonName)+"' where BXA01='" + BXD.Data.ParseToDecimal(c1FlexGrid1.Rows[i]["ID"]) + "' ";
                        sqlList.Add(strSql);
                       
                        // Detail rows are linked through BXB02 to the header ID, and each detail's
                        // BXB10 is set to its BXB09 in the same way.
                        strSql = "update GDLBXB set BXB10=BXB09,BXB83='" + SqlText(m_strPersonCode) + "',BXB84=getdate(),BXB87='" + SqlText(m_strPersonName) + "' where BXB02=" + BXD.Data.ParseToDecimal(c1FlexGrid1.Rows[i]["ID"]) + "";
                        sqlList.Add(strSql);

                        // Sync runs before this row's local updates; on failure the method
                        // returns, so this row's statements are never executed, while rows handled
                        // earlier in the loop have already been run.
                        bool b = insertSync(BXD.Data.ParseToString(c1FlexGrid1.Rows[i]["ID"]));
                        if (!b)
                        {
                            MessageBox.Show("付款失败!\n");
                            return;
                        }
                        // Executes every statement in sqlList, which still holds the statements
                        // added for earlier ticked rows too.
                        BXD.Data.ExecuteNoneQueryMulti(sqlList);
                        isNotSel = false;
                    }                  
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the method here, before the success message and refresh.
                string msg = base.GetMessage("msg_payFail");
                if (msg == "Not Found" || msg == "")
                    msg = "付款失败!";
                MessageBox.Show(msg + "\n" + ex.ToString());
                return;
            }
            if (isNotSel)
            {
                string msg = base.GetMessage("msg_selectPayRecord");
                if (msg == "Not Found" || msg == "")
                    msg = "请选择要付款的单据";
                MessageBox.Show(msg);
            }
            else
            {
                string msg = base.GetMessage("msg_paySuccess");
                if (msg == "Not Found" || msg == "")
                    msg = "付款成功!";
                MessageBox.Show(msg);
                // Refresh so the paid rows show their new status.
                showdata();
            }
        }
        /// <summary>
        /// Besides the base text reset, reapplies the grid's column names.
        /// </summary>
        public override void ResetText()
        {
            base.ResetText();
            base.ResetColumnNames(ref c1FlexGrid1);
        }

        /// <summary>
        /// Reads BXA19 for the document and sends it to SyncFK together with the company, the
        /// service user and password, "0" and the current person code. An empty reply means
        /// failure. Otherwise BXA20 and BXB13 are set to 1 and the result of that update is
        /// returned; any exception is shown and yields false.
        /// </summary>
        private bool insertSync(string orderID)
        {
            localhost.Sync ws = null;
            try
            {
                // A bad service address fails here and the catch below shows why.
                ws = new BXD.localhost.Sync(PrintData.ServiceIP);
                // The web-service Timeout is in milliseconds.
                ws.Timeout = 600000000;
                ws.Credentials = CredentialCache.DefaultCredentials;
                string username = PrintData.ServiveUser;
                string pwd = PrintData.ServivePwd;
                // orderID goes into the SQL unquoted; pay passes it the grid's ID value as a
                // string.
                string zhiBanID = "select BXA19 from GDLBXA where BXA01=" + orderID;
                zhiBanID = BXD.Data.GetOneResult(zhiBanID);
                string strBack = ws.SyncFK(cmbCompName.Text, username, pwd, zhiBanID, "0", m_strPersonCode);

                if (strBack.Trim() == "")
                {
                    MessageBox.Show("同步没有成功，请重新操作！");
                    return false;
                }

                // Both flag updates go in one begin...end batch, so they are sent in a single
                // call.
                string updateString = "begin update GDLBXA set BXA20=1 where BXA01=" + orderID + 
                    " update GDLBXB set BXB13=1 where BXB02=" + orderID + " end";
                return BXD.Data.ExecuteNoneQuery(updateString);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        #endregion
	}
}
