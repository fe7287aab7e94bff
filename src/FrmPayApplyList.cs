/*
 * Lists the current person's payment applications from table GDLBXA in a grid and lets the user
 * add, open or delete them. On load, initForm fills the type list and the default date range. Then
 * the current person ID is stored in strPersonCode, and showdata runs the query. Query, add,
 * delete and a grid double-click each end by calling showdata again, so the grid reflects the
 * database after every change. Add and double-click open FrmPayApply modally; double-click passes
 * the chosen row's ID. Delete marks the checked rows and their detail rows as deleted, and only
 * when none of them has been submitted.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Drawing.Printing;
using HD.RemotePrint;
namespace BXD
{
    /// <summary>
    /// 付款申请
    /// </summary>
    public class FrmPayApplyList : ZhiBanCommon.Form
    {
        #region 变量
        private Label lblCompName;
        private ComboBox cmbCompName;
        private Label lblstarttime;
        private DateTimePicker dateTimePicker1;
        private Label lblEndTime;
        private DateTimePicker dateTimePicker2;
        private Label lblType;
        private ComboBox cmbType;
        private Label lblState;
        private CheckBox chkNoTijiao;
        private CheckBox chkTijiao;
        private CheckBox chkunpay;
        private CheckBox chkunjieqing;
        private CheckBox chkPay;
        private CheckBox chkdisagree;
        private ZhiBanCommon.MyC1FlexGrid c1FlexGrid1;
        private Button btnQuery;
        private Button btnAdd;
        private Button btnDel;
        private Button btnClose;
        /// <summary>
        /// 必须的设计器变量。
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set in Load from the global current person ID; showdata filters rows by it, so it has to
        /// be assigned before the first query runs.
        /// </summary>
        private string strPersonCode = "";
        #endregion
        public FrmPayApplyList()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // True when called through Dispose(), so the designer components are released here;
            // the base class is disposed in either case.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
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
            ((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1))
                .BeginInit();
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
            this.cmbCompName.DropDownStyle =
                System.Windows.Forms.ComboBoxStyle.DropDownList;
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
            this.dateTimePicker1.Format =
                System.Windows.Forms.DateTimePickerFormat.Custom;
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
            this.dateTimePicker2.Format =
                System.Windows.Forms.DateTimePickerFormat.Custom;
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
            this.cmbType.DropDownStyle =
                System.Windows.Forms.ComboBoxStyle.DropDownList;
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
            this.c1FlexGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)
                    ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                       | System.Windows.Forms.AnchorStyles.Left)
                      | System.Windows.Forms.AnchorStyles.Right)));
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
            this.btnQuery.Location = new System.Drawing.Point(528, 104);
            this.btnQuery.Name = "btnQuery";
            this.btnQuery.Size = new System.Drawing.Size(56, 23);
            this.btnQuery.TabIndex = 16;
            this.btnQuery.Text = "查询";
            this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)
                    ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.Location = new System.Drawing.Point(624, 104);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(56, 23);
            this.btnAdd.TabIndex = 17;
            this.btnAdd.Text = "新增";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDel
            // 
            this.btnDel.Anchor = ((System.Windows.Forms.AnchorStyles)
                    ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDel.Location = new System.Drawing.Point(696, 104);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size(56, 23);
            this.btnDel.TabIndex = 18;
            this.btnDel.Text = "删除";
            this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)
                    ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(768, 104);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(56, 23);
            this.btnClose.TabIndex = 19;
            this.btnClose.Text = "关闭";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // FrmPayApplyList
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
            this.Name = "FrmPayApplyList";
            this.Text = "付款申请";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.FrmPayApplyList_Load);
            ((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1))
                .EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region DefInstance
        /// <summary>
        /// Default instance of the form.
        /// </summary>
        private static FrmPayApplyList defInstance;
        /// <summary>
        /// Creates a new default instance of the form.
        /// </summary>
        public static FrmPayApplyList DefInstance
        {
            get
            {
                // Returns one shared form, creating a new one when none exists yet or when the
                // previous one was closed and disposed, so callers never receive a disposed form.
                if (defInstance == null)
                    defInstance = new FrmPayApplyList();
                else if (defInstance.IsDisposed)
                    defInstance = new FrmPayApplyList();
                return defInstance;
            }
        }
        #endregion

        #region 加载表单
        /// <summary>
        /// 加载表单
        /// </summary>
        private void FrmPayApplyList_Load(object sender, EventArgs e)
        {
            // Must run before showdata, which reads the type list and date pickers that initForm
            // sets up.
            initForm();
            // Read before showdata because the query restricts rows to this person's BXA13.
            strPersonCode = YCH.CommonClass.ModCommonVariable.g_CurrentPersonID;
            showdata();
        }
        #endregion

        #region initForm 初始化表单

        /// <summary>
        /// 初始化表单
        /// </summary>
        private void initForm()
        {
            //公司
            cmbCompName.Items.Clear();
            // Offers only the single company from Data.CompanyName; showdata never reads this
            // combo.
            cmbCompName.Items.Add(Data.CompanyName);
            cmbCompName.Text = cmbCompName.Items[0].ToString();
            //报销类型
            string strText = "select 0 as ID,'' as 类别名称 union select sysTypeID as ID,cTYpeName as 类别名称 from sb_FlowType where iType='3'";
            // The union adds an entry with ID 0 and a blank name, which showdata treats as "all
            // types".
            System.Data.DataTable dtType = Data.GetDataTable(strText);
            this.cmbType.DisplayMember = "类别名称";
            this.cmbType.ValueMember = "ID";
            this.cmbType.DataSource = dtType;
            //开始日期
            this.dateTimePicker1.Value = System.DateTime.Now.AddMonths(-1);
            // Together with the line above, the default range is the last month ending at the
            // current moment.
            this.dateTimePicker2.Value = System.DateTime.Now;
        }

        #endregion

        #region 按条件查询

        /// <summary>
        /// 按条件查询
        /// </summary>
        private void btnQuery_Click(object sender, EventArgs e)
        {
            showdata();
        }
        #endregion

        #region 查询数据显示
        /// <summary>
        /// 查询数据显示
        /// </summary>
        private void showdata()
        {
            // Collects one OR term per checked status box.
            string strWhere = string.Empty;
            // The base query keeps only rows not soft-deleted (BXA90 null or 0), belonging to the
            // current person (BXA13), with BXA23 = 3. The date range includes the start value and
            // excludes the end value (the start picker's date, the end picker's date and time).
            string strsql = "select cast(0 as bit) as 选择,BXA01 as ID,BXA02 as 流水号,"
                + "case BXA85 when 0  then '未提交'when 1 then '已提交' "
                    + "when 2 then '未付款' when 3 then '部分付款' "
                    +"when 4 then '已结清'"
                          + "when 5 then '已生成凭据'when 9 then '不批准' "
                      + "end as 当前状态,"
                      + "convert(varchar(10),BXA06,20) as 报销日期,"
                      + "convert(varchar(10),BXA82,20) as 编辑时间,"
                      + "BXA08 as 申报金额,BXA09 as 批准金额,"
                      + "BXA10 as 已付金额,"
                      + "BXA11 as 审批意见,BXA87 as 最后审批人,BXA14 as 报销人 "
                      + " from GDLBXA where ISNULL(BXA90,0)=0 and BXA06>=@p0"
                      + " and BXA06<@p1"
                      + " and BXA13='"
                      + (strPersonCode ?? "").Replace("'", "''") + "' and BXA23 =3";
            // Each checked box appends one BXA85 value, and only the first term lacks "or". For
            // example, checking 未提交 and 未付款 gives " ISNULL(BXA85,0)=0 or ISNULL(BXA85,0)=2".
            // ISNULL makes rows with a null status count as 0, so they appear under 未提交.
            if (chkNoTijiao.Checked)
            {
                if (strWhere == string.Empty)
                {
                    strWhere += " ISNULL(BXA85,0)=0";
                }
                else
                {
                    strWhere += " or ISNULL(BXA85,0)=0";
                }
            }
            if (chkTijiao.Checked)
            {
                if (strWhere == string.Empty)
                {
                    strWhere += " ISNULL(BXA85,0)=1";
                }
                else
                {
                    strWhere += " or ISNULL(BXA85,0)=1";
                }
            }
            if (chkunpay.Checked)
            {
                if (strWhere == string.Empty)
                {
                    strWhere += " ISNULL(BXA85,0)=2";
                }
                else
                {
                    strWhere += " or ISNULL(BXA85,0)=2";
                }
            }
            if (chkunjieqing.Checked)
            {
                if (strWhere == string.Empty)
                {
                    strWhere += "  ISNULL(BXA85,0)=3";
                }
                else
                {
                    strWhere += " or ISNULL(BXA85,0)=3";
                }
            }
            // This box maps to status 4, which the CASE labels 已结清; it is the only status box that
            // starts unchecked.
            if (chkPay.Checked)
            {
                if (strWhere == string.Empty)
                {
                    strWhere += "  ISNULL(BXA85,0)=4";
                }
                else
                {
                    strWhere += " or ISNULL(BXA85,0)=4";
                }
            }
            if (chkdisagree.Checked)
            {
                if (strWhere == string.Empty)
                {
                    strWhere += " ISNULL(BXA85,0)=9";
                }
                else
                {
                    strWhere += " or ISNULL(BXA85,0)=9";
                }
            }
            // With no box checked, the filter becomes status 10, a value the CASE gives no label.
            // The status condition is therefore never dropped, so clearing every box does not show
            // all rows.
            if (strWhere == string.Empty)
            {
                strsql += " and ISNULL(BXA85,0)=10";
            }
            else
            {
                // Parentheses keep the OR terms inside the AND chain; without them, any one status
                // would bypass the person, date and deletion filters.
                strsql = strsql + " and (" + strWhere + ")";
            }
            // Only a type with an ID above 0 narrows the query, so the blank ID 0 entry leaves
            // every type in.
            if (Data.ParseToDecimal(cmbType.SelectedValue) > 0)
            {
                strsql = strsql + " and BXA03='"
                    + Convert.ToString(cmbType.SelectedValue).Replace("'", "''") + "'";
            }
            // The pickers are bound to @p0 and @p1. The start value is cut to midnight, while the
            // end value keeps its time of day.
            System.Data.DataTable DT = Data.GetDataTable(strsql, dateTimePicker1.Value.Date, dateTimePicker2.Value);
            this.c1FlexGrid1.DataSource = DT;
            base.ResetColumnNames(ref c1FlexGrid1);
            // ID stays in the data because delete and double-click read it, but it is hidden from
            // view.
            this.c1FlexGrid1.Cols["ID"].Visible = false;
            // Only the 选择 checkbox column is editable and shown white; every other column is
            // read-only on the control background.
            for (int i = 0; i < c1FlexGrid1.Cols.Count; i++)
            {
                if (c1FlexGrid1.Cols[i].Name == "选择")
                {
                    c1FlexGrid1.Cols[i].AllowEditing = true;
                    c1FlexGrid1.Cols[i].StyleNew.BackColor = Color.White;
                }
                else
                {
                    c1FlexGrid1.Cols[i].AllowEditing = false;
                    c1FlexGrid1.Cols[i].StyleNew.BackColor = SystemColors.Control;
                }
            }
        }
        #endregion

        #region 新增列表
        /// <summary>
        /// 新增列表
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // A fresh dialog is created for each add, disposed after it closes, and then the list
            // is refreshed.
            FrmPayApply f = new FrmPayApply();
            f.ShowDialog();
            f.Dispose();
            showdata();
        }
        #endregion

        #region 删除记录
        /// <summary>
        /// 删除记录
        /// </summary>
        private void btnDel_Click(object sender, EventArgs e)
        {

               DelRecord();

        }
        #region 执行删除操作
        private void DelRecord()
        {
            DialogResult RetDlgRes = DialogResult.None;
            // GetMessage results of "Not Found" or empty fall back to built-in text; the same
            // pattern repeats for each message below.
            string msg = base.GetMessage("msg_delSure");
            if (msg == "Not Found" || msg == "")
                msg = "您确定要执行删除操作吗？";
            string title = base.GetMessage("msg_delInfo");
            if (title == "Not Found" || title == "")
                title = "删除提示信息";
            //询问用户是否真的要删除
            RetDlgRes = MessageBox.Show(msg, title,
                MessageBoxButtons.YesNo);
            if (RetDlgRes != DialogResult.Yes)
            {
                return;
            }
            ArrayList arrStr = new ArrayList();
            // Row 0 is the header, so scanning starts at 1 and considers only rows whose 选择 cell
            // is True.
            for (int i = 1; i < this.c1FlexGrid1.Rows.Count; i++)
            {
                if (this.c1FlexGrid1.Rows[i]["选择"].ToString() != "True")
                {
                    continue;
                }
                try
                {
                    // The status is read from the database rather than the grid, so a change made
                    // since the last query is still caught.
                    string strsql = "select BXA85 as 状态 from GDLBXA where BXA01='" +
                        Convert.ToString(c1FlexGrid1.Rows[i]["ID"]).Replace("'", "''") + "'";
                    strsql = Data.GetOneResult(strsql);
                    // A status of 1 or higher aborts the whole delete at the first such row;
                    // statements already queued for earlier rows are discarded and never run.
                    if (Data.ParseToInt32(strsql) >= 1)
                    {
                        msg = base.GetMessage("msg_notAllowDel");
                        if (msg == "Not Found" || msg == "")
                            msg = "此报销单已提交，不能删除!";
                        //提示
                        MessageBox.Show(msg);
                        return;
                    }
                    // The header row is flagged BXA90 = 1, which showdata's base filter excludes.
                    strsql = "update GDLBXA set BXA90='1' where BXA01='" +
                        Convert.ToString(c1FlexGrid1.Rows[i]["ID"]).Replace("'", "''") + "' ";
                    arrStr.Add(strsql);
                    // Detail rows whose BXB02 holds the header ID are flagged as well, giving two
                    // statements per selected row.
                    strsql = "update GDLBXB set BXB90=1 where BXB02='"
                        + Convert.ToString(c1FlexGrid1.Rows[i]["ID"]).Replace("'", "''") +
                        "'";
                    arrStr.Add(strsql);
                }
                catch (Exception ex)
                {
                    // Any error while building the list stops the delete before anything is
                    // executed.
                    MessageBox.Show(ex.ToString());
                    return;
                }
            }
            // An empty list here means no row was checked.
            if (arrStr.Count == 0)
            {
                msg = base.GetMessage("msg_delSelect");
                if (msg == "Not Found" || msg == "")
                    msg = "请选择要删除的记录!";
                //提示
                MessageBox.Show(msg);
                return;
            }
            try
            {
                // All queued updates are passed together in a single call.
                Data.ExecuteNoneQueryMulti(arrStr);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }
            msg = base.GetMessage("msg_delSuccess");
            if (msg == "Not Found" || msg == "")
                msg = "删除成功";
            MessageBox.Show(msg);
            // Refreshing drops the flagged rows from the grid.
            showdata();
        }
        #endregion
        #endregion

        /// <summary>
        /// 关闭操作
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void c1FlexGrid1_DoubleClick(object sender, EventArgs e)
        {
            // Row is the grid's current row; values of 0 or below mean the header row or no
            // selection.
            int rowSelect = this.c1FlexGrid1.Row;
            if (rowSelect <= 0 || rowSelect > this.c1FlexGrid1.Rows.Count)
            {
                MessageBox.Show("请选择合适的记录!");
                return;
            }
            FrmPayApply f = new FrmPayApply();
            // PayID is set before ShowDialog so the dialog opens this existing record instead of a
            // new one.
            f.PayID = c1FlexGrid1.Rows[rowSelect]["ID"].ToString();
            f.ShowDialog();
            f.Dispose();
            showdata();
        }

        public override void ResetText()
        {
            base.ResetText();
            // Column captions are reapplied after the base text reset, as showdata does after
            // binding.
            ResetColumnNames(ref c1FlexGrid1);
        }
    }
}
