/*
 * Edits one reimbursement bill: a header (serial, applicant, date, currency, total, remark) and a
 * grid of fee lines. On load the form fills its lists and current person, then loads a saved bill
 * when BillID is set, or prefills freight lines when StrBanHao is set. Saving either inserts a new
 * header with its lines and freight rows and reads the new ID back into BillID, or updates the
 * header and replaces every line. Submit is enabled by a successful save; it calls a stored
 * procedure and, on success, sends the bill and its flow state to a remote sync service. The total
 * box is recomputed from the grid's amount column after each cell edit and each deletion.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using YCH;
using YCH.CommonClass;
using ZhiBanCommon;


namespace BXD
{
	public class FrmEdit : ZhiBanCommon.Form
	{
		#region 变量定义
		private System.Windows.Forms.Label lblCompName;
		private System.Windows.Forms.ComboBox cmbCompName;
		private System.Windows.Forms.Label lblType;
		private System.Windows.Forms.ComboBox cmbTYpe;
		private System.Windows.Forms.Label lblRange;
		private System.Windows.Forms.TextBox txtRange;
		private System.Windows.Forms.Label lblcurrency;
		private System.Windows.Forms.ComboBox cmbcurrency;
		private System.Windows.Forms.Label lblTotal;
		private System.Windows.Forms.TextBox txtTotal;
		private System.Windows.Forms.Label lblRemark;
		private System.Windows.Forms.TextBox txtRemarl;
		private ZhiBanCommon.MyC1FlexGrid c1FlexGrid1;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnTijiao;
		private System.Windows.Forms.Button btnCancal;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnDel;
		private System.Windows.Forms.Label lblNum;
		private System.Windows.Forms.TextBox txtCode;
		private System.Windows.Forms.Label lblPreson;
		private System.Windows.Forms.TextBox txtPerson;
		private System.Windows.Forms.Label lblDate;
		private System.Windows.Forms.DateTimePicker dateTimePicker1;
		private System.Windows.Forms.ComboBox comboBox1;
		/// <summary>
		/// Cached instance handed out by DefInstance.
		/// </summary>
		private static FrmEdit defInstance;
		/// <summary>
		/// Set from ModCommonVariable.g_CurrentPersonID in initForm and written as the creator on
		/// insert and the modifier on update.
		/// </summary>
		private string strPersonCode;
		/// <summary>
		/// Name looked up for strPersonCode; written as the modifier name (BXA87) only on the
		/// update path.
		/// </summary>
		private string strPersonName;
		private string strPersonDeptCode;

		

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Empty means a new bill, so saveData inserts; otherwise it is the BXA01 key that GetData,
		/// the update path and submit use. saveData fills it after a first insert.
		/// </summary>
		public string BillID=string.Empty;
		/// <summary>
		/// Comma-separated list read by BXFee, parallel to StrFee; when set, the first save also
		/// inserts the dtYunFee rows.
		/// </summary>
		public string StrBanHao=string.Empty;
		/// <summary>
		/// Comma-separated amounts, one per entry in StrBanHao; a count mismatch makes BXFee add
		/// nothing.
		/// </summary>
		public string StrFee=string.Empty;
		/// <summary>
		/// Rows written to GDLBXD on the first save when StrBanHao is set; each row needs every
		/// column named in that insert.
		/// </summary>
		public DataTable dtYunFee=null;
		#endregion
		#region 加载

		/// <summary>
		/// Disposes the designer container only on an explicit dispose, then lets the base form
		/// release the rest.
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
		/// Returns one shared form, building a new one when none exists or the last one was closed
		/// and disposed, so callers never get a dead window.
		/// </summary>
		public static FrmEdit DefInstance
		{
			get
			{
				if (defInstance == null)
					defInstance = new FrmEdit();
				else  
				{
					if (defInstance.IsDisposed)
						defInstance = new FrmEdit();
				}
				return defInstance;
			}
		}
		#endregion
		#region 页面构造
		private void InitializeComponent()
		{
			this.lblCompName = new System.Windows.Forms.Label();
			this.cmbCompName = new System.Windows.Forms.ComboBox();
			this.lblType = new System.Windows.Forms.Label();
			this.cmbTYpe = new System.Windows.Forms.ComboBox();
			this.lblRange = new System.Windows.Forms.Label();
			this.txtRange = new System.Windows.Forms.TextBox();
			this.lblcurrency = new System.Windows.Forms.Label();
			this.cmbcurrency = new System.Windows.Forms.ComboBox();
			this.lblTotal = new System.Windows.Forms.Label();
			this.txtTotal = new System.Windows.Forms.TextBox();
			this.lblRemark = new System.Windows.Forms.Label();
			this.txtRemarl = new System.Windows.Forms.TextBox();
			this.c1FlexGrid1 = new ZhiBanCommon.MyC1FlexGrid();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnTijiao = new System.Windows.Forms.Button();
			this.btnCancal = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnDel = new System.Windows.Forms.Button();
			this.lblNum = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.lblPreson = new System.Windows.Forms.Label();
			this.txtPerson = new System.Windows.Forms.TextBox();
			this.lblDate = new System.Windows.Forms.Label();
			this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1)).BeginInit();
			this.SuspendLayout();
			// 
			// lblCompName
			// 
			this.lblCompName.Location = new System.Drawing.Point(8, 12);
			this.lblCompName.Name = "lblCompName";
			this.lblCompName.Size = new System.Drawing.Size(48, 23);
			this.lblCompName.TabIndex = 0;
			this.lblCompName.Text = "公司";
			// 
			// cmbCompName
			// 
			this.cmbCompName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCompName.Location = new System.Drawing.Point(64, 8);
			this.cmbCompName.Name = "cmbCompName";
			this.cmbCompName.Size = new System.Drawing.Size(344, 20);
			this.cmbCompName.TabIndex = 1;
			// 
			// lblType
			// 
			this.lblType.Location = new System.Drawing.Point(616, 344);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(32, 23);
			this.lblType.TabIndex = 2;
			this.lblType.Text = "类别";
			this.lblType.Visible = false;
			// 
			// cmbTYpe
			// 
			this.cmbTYpe.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbTYpe.Location = new System.Drawing.Point(664, 344);
			this.cmbTYpe.Name = "cmbTYpe";
			this.cmbTYpe.Size = new System.Drawing.Size(48, 20);
			this.cmbTYpe.TabIndex = 3;
			this.cmbTYpe.Visible = false;
			this.cmbTYpe.SelectedValueChanged += new System.EventHandler(this.cmbTYpe_SelectedValueChanged);
			// 
			// lblRange
			// 
			this.lblRange.Location = new System.Drawing.Point(608, 312);
			this.lblRange.Name = "lblRange";
			this.lblRange.Size = new System.Drawing.Size(40, 23);
			this.lblRange.TabIndex = 4;
			this.lblRange.Text = "适用范围";
			this.lblRange.Visible = false;
			// 
			// txtRange
			// 
			this.txtRange.Location = new System.Drawing.Point(656, 312);
			this.txtRange.Name = "txtRange";
			this.txtRange.Size = new System.Drawing.Size(56, 21);
			this.txtRange.TabIndex = 5;
			this.txtRange.Text = "";
			this.txtRange.Visible = false;
			// 
			// lblcurrency
			// 
			this.lblcurrency.Location = new System.Drawing.Point(8, 76);
			this.lblcurrency.Name = "lblcurrency";
			this.lblcurrency.Size = new System.Drawing.Size(48, 16);
			this.lblcurrency.TabIndex = 6;
			this.lblcurrency.Text = "币种";
			// 
			// cmbcurrency
			// 
			this.cmbcurrency.Location = new System.Drawing.Point(64, 72);
			this.cmbcurrency.Name = "cmbcurrency";
			this.cmbcurrency.Size = new System.Drawing.Size(344, 20);
			this.cmbcurrency.TabIndex = 7;
			// 
			// lblTotal
			// 
			this.lblTotal.Location = new System.Drawing.Point(408, 76);
			this.lblTotal.Name = "lblTotal";
			this.lblTotal.Size = new System.Drawing.Size(56, 12);
			this.lblTotal.TabIndex = 8;
			this.lblTotal.Text = "金额合计";
			// 
			// txtTotal
			// 
			this.txtTotal.AcceptsReturn = true;
			this.txtTotal.Location = new System.Drawing.Point(464, 72);
			this.txtTotal.Name = "txtTotal";
			this.txtTotal.ReadOnly = true;
			this.txtTotal.Size = new System.Drawing.Size(256, 21);
			this.txtTotal.TabIndex = 9;
			this.txtTotal.Text = "";
			// 
			// lblRemark
			// 
			this.lblRemark.Location = new System.Drawing.Point(8, 106);
			this.lblRemark.Name = "lblRemark";
			this.lblRemark.Size = new System.Drawing.Size(48, 16);
			this.lblRemark.TabIndex = 10;
			this.lblRemark.Text = "备注";
			// 
			// txtRemarl
			// 
			this.txtRemarl.Location = new System.Drawing.Point(64, 104);
			this.txtRemarl.Name = "txtRemarl";
			this.txtRemarl.Size = new System.Drawing.Size(656, 21);
			this.txtRemarl.TabIndex = 11;
			this.txtRemarl.Text = "";
			// 
			// c1FlexGrid1
			// 
			this.c1FlexGrid1.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.c1FlexGrid1.ColumnInfo = "17,1,0,0,0,0,Columns:1{Width:50;Name:\"行号\";Caption:\"行号\";}\t3{Width:100;Name:\"费用名" +
				"称\";Caption:\"费用名称\";Editor:\"comboBox1\";Style:\"\";}\t4{Width:50;Name:\"费用编号\";Captio" +
				"n:\"费用编号\";Visible:False;AllowEditing:False;}\t5{Width:50;Name:\"金额\";Caption:\"金额\";}\t6{" +
				"Width:150;Name:\"发票号\";Caption:\"发票号\";}\t7{Width:200;Name:\"事由\";Caption:\"事由\";}\t8{W" +
				"idth:50;Name:\"ID\";Caption:\"ID\";Visible:False;}\t";
			this.c1FlexGrid1.Location = new System.Drawing.Point(8, 136);
			this.c1FlexGrid1.Name = "c1FlexGrid1";
			this.c1FlexGrid1.Rows.DefaultSize = 18;
			this.c1FlexGrid1.Size = new System.Drawing.Size(584, 344);
			this.c1FlexGrid1.TabIndex = 12;
			this.c1FlexGrid1.AfterEdit += new C1.Win.C1FlexGrid.RowColEventHandler(this.c1FlexGrid1_AfterEdit);
			// 
			// btnSave
			// 
			this.btnSave.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.btnSave.Location = new System.Drawing.Point(320, 488);
			this.btnSave.Name = "btnSave";
			this.btnSave.TabIndex = 13;
			this.btnSave.Text = "保存";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnTijiao
			// 
			this.btnTijiao.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.btnTijiao.Location = new System.Drawing.Point(416, 488);
			this.btnTijiao.Name = "btnTijiao";
			this.btnTijiao.TabIndex = 14;
			this.btnTijiao.Text = "提交";
			this.btnTijiao.Click += new System.EventHandler(this.btnTijiao_Click);
			// 
			// btnCancal
			// 
			this.btnCancal.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.btnCancal.Location = new System.Drawing.Point(512, 488);
			this.btnCancal.Name = "btnCancal";
			this.btnCancal.TabIndex = 15;
			this.btnCancal.Text = "取消";
			this.btnCancal.Click += new System.EventHandler(this.btnCancal_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.btnAdd.Location = new System.Drawing.Point(602, 136);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.TabIndex = 16;
			this.btnAdd.Text = "添加";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnDel
			// 
			this.btnDel.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.btnDel.Location = new System.Drawing.Point(602, 176);
			this.btnDel.Name = "btnDel";
			this.btnDel.TabIndex = 17;
			this.btnDel.Text = "删除";
			this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
			// 
			// lblNum
			// 
			this.lblNum.Location = new System.Drawing.Point(408, 12);
			this.lblNum.Name = "lblNum";
			this.lblNum.Size = new System.Drawing.Size(48, 20);
			this.lblNum.TabIndex = 18;
			this.lblNum.Text = "流水号";
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(464, 8);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(256, 21);
			this.txtCode.TabIndex = 19;
			this.txtCode.Text = "";
			// 
			// lblPreson
			// 
			this.lblPreson.Location = new System.Drawing.Point(8, 40);
			this.lblPreson.Name = "lblPreson";
			this.lblPreson.Size = new System.Drawing.Size(48, 23);
			this.lblPreson.TabIndex = 20;
			this.lblPreson.Text = "报销人";
			// 
			// txtPerson
			// 
			this.txtPerson.Location = new System.Drawing.Point(64, 40);
			this.txtPerson.Name = "txtPerson";
			this.txtPerson.Size = new System.Drawing.Size(344, 21);
			this.txtPerson.TabIndex = 21;
			this.txtPerson.Text = "";
			// 
			// lblDate
			// 
			this.lblDate.Location = new System.Drawing.Point(408, 44);
			this.lblDate.Name = "lblDate";
			this.lblDate.Size = new System.Drawing.Size(56, 12);
			this.lblDate.TabIndex = 22;
			this.lblDate.Text = "报销日期";
			// 
			// dateTimePicker1
			// 
			this.dateTimePicker1.CustomFormat = "yyyy-MM-dd";
			this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTimePicker1.Location = new System.Drawing.Point(464, 40);
			this.dateTimePicker1.Name = "dateTimePicker1";
			this.dateTimePicker1.Size = new System.Drawing.Size(256, 21);
			this.dateTimePicker1.TabIndex = 23;
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(608, 280);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(121, 20);
			this.comboBox1.TabIndex = 24;
			this.comboBox1.Visible = false;
			// 
			// FrmEdit
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(730, 518);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.dateTimePicker1);
			this.Controls.Add(this.lblDate);
			this.Controls.Add(this.txtPerson);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.c1FlexGrid1);
			this.Controls.Add(this.txtRemarl);
			this.Controls.Add(this.txtTotal);
			this.Controls.Add(this.txtRange);
			this.Controls.Add(this.lblPreson);
			this.Controls.Add(this.lblNum);
			this.Controls.Add(this.btnDel);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.btnCancal);
			this.Controls.Add(this.btnTijiao);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.lblRemark);
			this.Controls.Add(this.lblTotal);
			this.Controls.Add(this.cmbcurrency);
			this.Controls.Add(this.lblcurrency);
			this.Controls.Add(this.lblRange);
			this.Controls.Add(this.cmbTYpe);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.cmbCompName);
			this.Controls.Add(this.lblCompName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "FrmEdit";
			this.Text = "报销单编辑";
			this.Load += new System.EventHandler(this.FrmEdit_Load);
			((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// 初始化窗体
		/// </summary>


		public FrmEdit()
		{	
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();

		}
		#region 初始化窗体
		/// <summary>
		/// Order matters: initForm resets the grid and binds the fee list before either loader
		/// writes rows. If both BillID and StrBanHao are set, BXFee runs last and resizes the grid
		/// to its own rows.
		/// </summary>
		private void FrmEdit_Load(object sender, System.EventArgs e)
		{
			this.initForm();
			if(BillID!=string.Empty)
			{
				GetData();
			}
			if(StrBanHao!=string.Empty)
			{
				BXFee();
			}
		}
		/// <summary>
		/// 初始化窗体
		/// </summary>
		private void initForm()
		{
			// The company list holds only Data.CompanyName; its text is what save writes to BXA18
			// and what insertSync sends to the service.
			this.cmbCompName.Items.Clear();
			this.cmbCompName.Items.Add(Data.CompanyName);
			this.cmbCompName.Text=this.cmbCompName.Items[0].ToString();
            this.cmbcurrency.Items.Clear();
            this.cmbcurrency.Items.Add("人民币");
            this.cmbcurrency.Text = this.cmbcurrency.Items[0].ToString();
			// Leaves only the fixed header row, so data rows start at index 1 everywhere in this
			// form.
			this.c1FlexGrid1.Rows.Count=1;
			clsBXD cls=new clsBXD();
		 
			  strPersonCode=ModCommonVariable.g_CurrentPersonID;
				this.txtPerson.Text=cls.getPerName(strPersonCode);
				strPersonName=cls.getPerName(strPersonCode);
				strPersonDeptCode=ModCommonVariable.g_CurrentPersonDept;
			// Submit stays disabled until saveData succeeds and enables it.
			this.btnTijiao.Enabled=false;
			this.btnDel.Enabled=true;
			this.btnAdd.Enabled=true;
			string strSQL = string.Empty;
			// For zh-CN the base name column is read; other cultures read a column named after the
			// culture code and fall back to the base name where it is NULL.
			if (ZhiBanCommon.Program.GetCultureName() == "zh-CN") //简体中文
			{
                           strSQL = "select 当前节点编号 as 费用编号,[费用名称] as 费用名称 from 费用名称表 where 费用类别编号 in ('LB0001','LB0002','LB0003','LB0004')";
			}
			else
			{
				strSQL = "select 当前节点编号 as 费用编号,ISNULL([" + ZhiBanCommon.Program.GetCultureName() + "],[费用名称]) as 费用名称 from 费用名称表 where 费用类别编号 in ('LB0001','LB0002','LB0003','LB0004')";
			}

			DataTable dt=Data.GetDataTable(strSQL);
			// comboBox1 is the grid's editor for the fee-name column; AfterEdit copies its
			// SelectedValue, the fee code, into the hidden code column.
			this.comboBox1.DisplayMember="费用名称";
			this.comboBox1.ValueMember="费用编号";
			this.comboBox1.DataSource=dt;
			
			this.c1FlexGrid1.Cols["行号"].AllowEditing=false;
		}
		/// <summary>
		/// 自动添加运费信息
		/// </summary>
		private void BXFee()
		{
			// Example: StrBanHao "A,B" with StrFee "10,20.5" gives two rows with code "65",
			// reasons "版号:A运费:10" and "版号:B运费:20.5", and a total of 30.5.
			string[] arrName=StrBanHao.Split(',');
			decimal total=0;
			int i=0;
			string[] arrFee=StrFee.Split(',');
			if(arrName.Length!=arrFee.Length)
				return;
			string strFeeName=string.Empty;
			if (ZhiBanCommon.Program.GetCultureName() == "zh-CN") //简体中文
			{
                strFeeName = "select [费用名称] as 费用名称 from 费用名称表 where  当前节点编号='65'";
			}
			else
			{
				strFeeName = "select ISNULL([" + ZhiBanCommon.Program.GetCultureName() + "],[费用名称]) as 费用名称 from 费用名称表 where  当前节点编号='65'";
			}

			// The query text is replaced by its single result, the display name for fee code 65.
			strFeeName=Data.GetOneResult(strFeeName);
			// Sets the grid to exactly one row per entry plus the header, dropping any rows
			// already there.
			this.c1FlexGrid1.Rows.Count=arrName.Length+1;
			for(i=0;i<arrName.Length;i++)
			{
				c1FlexGrid1.Rows[i+1]["行号"]=Data.ParseToString(i+1);
				c1FlexGrid1.Rows[i+1]["费用名称"]=strFeeName;
				c1FlexGrid1.Rows[i+1]["费用编号"]="65";
				c1FlexGrid1.Rows[i+1]["金额"]=Data.ParseToDecimal(arrFee[i]);
				total+=Data.ParseToDecimal(arrFee[i]);
				c1FlexGrid1.Rows[i+1]["事由"]="版号:"+arrName[i]+"运费:"+arrFee[i];
			}
			this.txtTotal.Text=total.ToString();
		}
		#endregion
		#region 数据操作
		/// <summary>
		/// 获取基本信息
		/// </summary>
		private void GetData()
		{
			// Cleared first so the line loop below can append with Rows.Add and row i+1 matches
			// data row i.
			this.c1FlexGrid1.Rows.Count=1;
			string strSQL="";
			DataTable dt=null;
			strSQL="select BXA02 as 流水号,bXA03 as 类别,BXA06 as 报销日期,BXA07 as 币种,BXA08 as 金额,BXA18 as 公司,"
			+"BXA14 as 申请人,[BXA85],[BXA80] as [备注] from GDLBXA where BXA01='"+SqlText(BillID)+"'";
			dt=Data.GetDataTable(strSQL);
			// With no header row the form stays blank and the lines are not read.
			if(dt==null)
				return;
			if(dt.Rows.Count==0)
				return;
			this.txtCode.Text=dt.Rows[0]["流水号"].ToString();
			this.txtPerson.Text=dt.Rows[0]["申请人"].ToString();
			this.txtTotal.Text=dt.Rows[0]["金额"].ToString();
			this.txtRemarl.Text=Data.ParseToString(dt.Rows[0]["备注"]);
			this.dateTimePicker1.Value=Convert.ToDateTime(dt.Rows[0]["报销日期"]);

				// A nonzero BXA85 disables add, delete, save and submit, leaving the bill
				// view-only; new bills are inserted with '0'.
				if(System.Convert.ToInt16(dt.Rows[0]["BXA85"])!=0)
				{
					this.btnAdd.Enabled=false;
					this.btnDel.Enabled=false;
					this.btnSave.Enabled=false;
					this.btnTijiao.Enabled=false;
				}
			// Lines are matched by BXB02, the header key, and arrive in whatever order the
			// database returns.
			strSQL="select BXB01 as ID,BXB03 as 行号,BXB06 as 费用名称,BXB08 as 金额,BXB04 as 发票号,BXB12 as 事由,BXB05 as 费用编号 from GDlBXB " +
					" where BXB02='"+SqlText(BillID)+"'";
			dt=Data.GetDataTable(strSQL);
			if(dt==null)
				return;
			if(dt.Rows.Count==0)
				return;
			for(int i=0;i<dt.Rows.Count;i++)
			{
				this.c1FlexGrid1.Rows.Add();
				this.c1FlexGrid1.Rows[i+1]["ID"]=dt.Rows[i]["ID"].ToString();
				this.c1FlexGrid1.Rows[i+1]["行号"]=dt.Rows[i]["行号"].ToString();
				this.c1FlexGrid1.Rows[i+1]["费用名称"]=dt.Rows[i]["费用名称"].ToString();
				this.c1FlexGrid1.Rows[i+1]["金额"]=dt.Rows[i]["金额"].ToString();
				this.c1FlexGrid1.Rows[i+1]["发票号"]=dt.Rows[i]["发票号"].ToString();
				this.c1FlexGrid1.Rows[i+1]["事由"]=dt.Rows[i]["事由"].ToString();
				this.c1FlexGrid1.Rows[i+1]["费用编号"]=dt.Rows[i]["费用编号"].ToString();
			}
			this.c1FlexGrid1.Cols["费用编号"].Visible=false;
			this.c1FlexGrid1.Cols["ID"].Visible=false;

		}
		#endregion
		#region 事件
		/// <summary>
		/// 更改单据类型
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbTYpe_SelectedValueChanged(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// 删除行
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>

		private void btnDel_Click(object sender, System.EventArgs e)
		{
			// Row 0 is the header and a negative Row means no selection; both are ignored.
			int row=this.c1FlexGrid1.Row;
			if(row<=0)
				return;
			if(row>=this.c1FlexGrid1.Rows.Count)
				return;

			DialogResult dlRst = DialogResult.None; 

			// Each message lookup falls back to the built-in text when the key yields "Not Found"
			// or an empty string; the same pattern recurs below.
			string strTmp = GetMessage("msg_delSure");
			if ((strTmp == "Not Found") || (strTmp == "")) strTmp = "您确定要执行删除操作吗？";
			string strTmpInfo = GetMessage("msg_delInfo");
			if ((strTmpInfo == "Not Found") || (strTmpInfo == "")) strTmpInfo = "删除提示信息";

			dlRst = MessageBox.Show(strTmp, strTmpInfo, MessageBoxButtons.YesNo);

			if(dlRst != DialogResult.Yes)
				return;

			this.c1FlexGrid1.Rows.Remove(row);
			// Passing column 0 skips the fee-code copy in AfterEdit, so the call only recomputes
			// the total without the removed row.
			this.c1FlexGrid1_AfterEdit(this.c1FlexGrid1, new C1.Win.C1FlexGrid.RowColEventArgs(row, 0));
		}
		/// <summary>
		/// 增加行
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			// The new row's line number equals its index; with a header and three rows, Count
			// becomes 5 and the new row gets "4". No other cell is filled.
			this.c1FlexGrid1.Rows.Count+=1;
			c1FlexGrid1.Rows[c1FlexGrid1.Rows.Count-1]["行号"]=(c1FlexGrid1.Rows.Count-1).ToString();

		}
		/// <summary>
		/// 保存报销单
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			// Fewer than two rows means only the header, so there is nothing to save.
			if(this.c1FlexGrid1.Rows.Count<2)
			{
				string strTmp = GetMessage("msg_notNull");
				if ((strTmp == "Not Found") || (strTmp == "")) strTmp = "报销单的记录不能为空";
				MessageBox.Show(strTmp);
			}
			else
				this.saveData();
		}
		/// <summary>
		/// 提交报销单
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnTijiao_Click(object sender, System.EventArgs e)
		{
			string strTmp =string.Empty;
			
			if(this.c1FlexGrid1.Rows.Count<2)
			{
				strTmp = GetMessage("msg_notNull");
				if ((strTmp == "Not Found") || (strTmp == "")) strTmp = "报销单的记录不能为空";
				System.Windows.Forms.MessageBox.Show(strTmp);
			}
			else
			{
				// Confirmation dialog given the bill ID and order type "2"; anything but Yes
				// cancels the submit.
				FrmTiShi frm=new FrmTiShi();
				frm.OrderID=BillID;
				frm.OrderType="2";
				DialogResult dr=frm.ShowDialog();
				frm.Dispose();

				if(dr!=DialogResult.Yes)
					return;
				string strResult = string.Empty;
				try
				{
					string strSQL="";
					strSQL="HD_sp_SubmitBXD @p_ID='"+SqlText(BillID)+"'";
					// The procedure's single result is read as a number: 0, -1, -2 and -3 each
					// show their message, positive means success. Text that is not a number throws
					// and is shown by the catch.
					strResult = Data.GetOneResult(strSQL);
					
					if(Convert.ToDecimal(strResult)==0)
					{
						strTmp = GetMessage("msg_submitFail");
						if ((strTmp == "Not Found") || (strTmp == "")) strTmp = "提交失败!";
						System.Windows.Forms.MessageBox.Show(strTmp);
						return;
					}
					if(Convert.ToDecimal(strResult)==-1)
					{
						strTmp = GetMessage("msg_recordNotExist");
						if ((strTmp == "Not Found") || (strTmp == "")) strTmp = "单据不存在!";
						System.Windows.Forms.MessageBox.Show(strTmp);
						return;
					}
					if(Convert.ToDecimal(strResult)==-2)
					{
						strTmp = GetMessage("msg_recordAlreadySubmit");
						if ((strTmp == "Not Found") || (strTmp == "")) strTmp = "单据已提交!";
						System.Windows.Forms.MessageBox.Show(strTmp);
						return;
					}
					if(Convert.ToDecimal(strResult)==-3)
					{
						strTmp = GetMessage("msg_notSetFlow");
						if ((strTmp == "Not Found") || (strTmp == "")) strTmp = "没有设置相应的基本流程!";
						System.Windows.Forms.MessageBox.Show(strTmp);
						return;
					}
					
					if(Convert.ToDecimal(strResult)>0)
					{
						// Sync runs before the success message; insertSync catches its own errors,
						// so the submit is still reported as successful.
						insertSync(BillID);
						strTmp = GetMessage("msg_submitSucess");
						if ((strTmp == "Not Found") || (strTmp == "")) strTmp = "提交成功!";
						System.Windows.Forms.MessageBox.Show(strTmp);
						// Locks buttons, text boxes and grid so the submitted bill cannot be
						// changed from this form.
						this.btnSave.Enabled=false; 
						this.btnTijiao.Enabled=false;
						this.btnAdd.Enabled=false;
						this.btnDel.Enabled=false;
						this.txtCode.ReadOnly=true;
						this.txtPerson.ReadOnly=true;
						this.txtRemarl.ReadOnly=true;
						this.c1FlexGrid1.AllowEditing=false;
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.ToString());
				}
			}
		}
		/// <summary>
		/// 取消
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancal_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		#endregion
		#region 保存
		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
		/// becomes O''Neil; null becomes an empty string.
		/// </summary>
		private static string SqlText(object value)
		{
			return Convert.ToString(value).Replace("'", "''");
		}

		private void saveData()
		{
			string strSQL = "";
			ArrayList arrSQL=new ArrayList();  
			// Empty BillID selects the insert path; otherwise the existing bill is updated.
			if(BillID==string.Empty)
			{
				// A fresh serial from BLOrder replaces whatever was typed; its numeric value is
				// passed as @p0 so the line inserts can find the new header.
				this.txtCode.Text=BLOrder();
				try
				{
					strSQL=" insert into GDlBXA (BXA02,BXA06,BXA07,BXA08,BXA12,BXA13,BXA14,BXA18,BXA23,BXA80,BXA81,BXA82,"
						+ "BXA85,BXA86,BXA90) values ('"+SqlText(this.txtCode.Text.Trim())+"','"+this.dateTimePicker1.Value.ToString("yyyy-MM-dd")+"','"
						+SqlText(this.cmbcurrency.Text)+"','"+SqlText(this.txtTotal.Text.Trim())+"',getdate(),'"+SqlText(strPersonCode)+"','"+SqlText(this.txtPerson.Text)+"','"+SqlText(this.cmbCompName.Text)+"',2,'"
						+SqlText(this.txtRemarl.Text)+"','"+SqlText(strPersonCode)+"',getdate(),'0','"+ SqlText(this.txtPerson.Text.Trim()) +"',0)";
					arrSQL.Add(strSQL);
					for(int i=1;i<this.c1FlexGrid1.Rows.Count;i++)
					{
						strSQL="insert into GDlBXB(BXB02,BXB03,BXB04,BXB05,BXB06,BXB07,BXB08,BXB12,BXB80,BXB81,BXB82,"
								+"BXB86,BXB90) values ((select BXA01 from GDLBXA where BXA02=@p0),'"
								+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["行号"]))+"','"+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["发票号"]))+"','"
								+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["费用编号"]))+"','"+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["费用名称"]))
								+"','" + SqlText(this.cmbcurrency.Text.Trim()) +"','"+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["金额"]))+"','"+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["事由"]))
								+"','','"+SqlText(strPersonCode)+"',getdate(),'"+SqlText(this.txtPerson.Text.Trim())+"',0)";
						arrSQL.Add(strSQL);
					}
					// Freight detail rows are written only for a bill prefilled from StrBanHao,
					// and only on its first save.
					if(StrBanHao!=string.Empty)
					{
						for(int i=0;i<dtYunFee.Rows.Count;i++)
						{
							strSQL="insert into GDLBXD (BXD02,BXD03,BXD04,BXD05,BXD06,BXD07,BXD08,BXD09,BXD10,BXD11,BXD12) values ('"+
								SqlText(dtYunFee.Rows[i]["版号"])+"','"+SqlText(dtYunFee.Rows[i]["序号"])+"','"+SqlText(dtYunFee.Rows[i]["目的地"])+"','"+
								SqlText(dtYunFee.Rows[i]["运费"])+"','"+SqlText(dtYunFee.Rows[i]["发版方式"])+"','"+SqlText(dtYunFee.Rows[i]["货车牌号"])+"','"+
								SqlText(dtYunFee.Rows[i]["联系人"])+"','"+SqlText(dtYunFee.Rows[i]["电话"])+"','"+SqlText(dtYunFee.Rows[i]["发车时间"])+"','"+
								SqlText(dtYunFee.Rows[i]["发版司机"])+"','"+SqlText(dtYunFee.Rows[i]["发版车号"])+"')";
							arrSQL.Add(strSQL);
						}
					}
					if(arrSQL.Count>0)
					{
						arrSQL.Add("select BXA01 from GDLBXA where BXA02=@p0");
						// The header insert, line inserts, freight inserts and the closing
						// select go to ExecuteMultiResult as one batch; the lines find their BXB02
						// through the header's serial (@p0, unique), so the header must stay first.
						BillID=Data.ExecuteMultiResult(arrSQL,Data.ParseToDecimal(this.txtCode.Text));
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.ToString());
					return;
				}
			}
			else
			{
				// The update path rewrites the header, deletes every line of the bill and
				// reinserts the grid, so the grid is always the full line set.
				try
				{
					strSQL=" update GDlBXA set BXA02='"+SqlText(this.txtCode.Text.Trim())+"',BXA06='"
						+this.dateTimePicker1.Value.ToString("yyyy-MM-dd")+"',BXA07='"
						+SqlText(this.cmbcurrency.Text)+"',BXA08='"+SqlText(this.txtTotal.Text.Trim())+"',BXA84=getdate(),BXA83='"+SqlText(strPersonCode)+"',BXA87='"+SqlText(strPersonName)+"',BXA18='"+SqlText(this.cmbCompName.Text)+"',BXA80='"+SqlText(this.txtRemarl.Text)+"' where BXA01='"+SqlText(BillID)+"'";
					arrSQL.Add(strSQL);
					strSQL="delete from GDlBXB where  BXB02='"+SqlText(BillID)+"' ";
					arrSQL.Add(strSQL);
					for(int i=1;i<this.c1FlexGrid1.Rows.Count;i++)
					{
						strSQL="insert into GDlBXB(BXB02,BXB03,BXB04,BXB05,BXB06,BXB07,BXB08,BXB12,BXB80,BXB81,BXB82,"
								+"BXB86,BXB90) values ('"+SqlText(BillID)+"','"
								+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["行号"]))+"','"+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["发票号"]))+"','"
								+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["费用编号"]))+"','"+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["费用名称"]))
								+"','" + SqlText(this.cmbcurrency.Text.Trim()) +"','"+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["金额"]))+"','"+SqlText(Data.ParseToString(this.c1FlexGrid1.Rows[i]["事由"]))
								+"','','"+SqlText(strPersonCode)+"',getdate(),'"+SqlText(this.txtPerson.Text.Trim())+"',0)";
						arrSQL.Add(strSQL);
					}
					if(arrSQL.Count>0)
					{
						Data.ExecuteNoneQueryMulti(arrSQL);
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.ToString());
					return;
				}
			}

			// Reached only when no exception occurred; a failed save returns early and leaves Save
			// enabled and Submit as it was.
			string strTmp=GetMessage("msg_saveSucess");
			if ((strTmp == "Not Found") || (strTmp == "")) strTmp = "保存成功";
			MessageBox.Show(strTmp);
			this.btnTijiao.Enabled=true;
			this.btnSave.Enabled=false;
		}

		#endregion
		/// <summary>
		/// max(BXA02)+1 comes back as text; empty means no bills yet, giving the current year plus
		/// a counter of 1.
		/// </summary>
		private string BLOrder()
		{
			string strOrder="";
			int nYear=DateTime.Now.Year;
			string strYear=Convert.ToString(nYear);
			string strSQL="select max(BXA02)+1 from GDlBXA ";
			strSQL=Data.GetOneResult(strSQL);
			if(strSQL==string.Empty)
			{
				strOrder=strYear+"00000000000001";
			}
			else
			{
				// The first four characters of the incremented serial are swapped for the current
				// year while the remaining counter keeps counting up from the largest serial.
				string str=strSQL.Remove(0,4);
				strOrder=strYear+str;
			}
			return strOrder;

		}



        


		/// <summary>
		/// Column 3 is the fee-name column edited through comboBox1, so a change there copies the
		/// chosen fee code into the same row.
		/// </summary>
		private void c1FlexGrid1_AfterEdit(object sender, C1.Win.C1FlexGrid.RowColEventArgs e)
		{
			decimal total=0;
			if(e.Col==3 && e.Row >0 && e.Row<this.c1FlexGrid1.Rows.Count)
			{
				c1FlexGrid1.Rows[e.Row]["费用编号"]=comboBox1.SelectedValue;
			}
			// Sums every data row's amount, skipping null cells; amounts 10, empty and 5.5 give
			// 15.5.
			for(int i=1;i<this.c1FlexGrid1.Rows.Count;i++)
			{
				if(this.c1FlexGrid1.Rows[i]["金额"]!=null)
				{
					total+=Data.ParseToDecimal(this.c1FlexGrid1.Rows[i]["金额"]);
				}
			}				
			this.txtTotal.Text=total.ToString();

		}
		/// <summary>
		/// 插入同步信息
		/// </summary>
		/// <param name="billID"></param>
		private void insertSync(string billID)
		{
			localhost.Sync sync=null;
			try
			{
				// A bad service address fails here and its message is shown by the catch below.
				sync=new localhost.Sync(PrintData.ServiceIP);
				sync.Timeout=600000000;
				sync.Credentials=System.Net.CredentialCache.DefaultCredentials;
				// One batch returns four result sets: flow state, step states, the header and its
				// lines, all keyed by this bill or its flow ID in BXA04.
				string strSQL="\r\nbegin\r\n"+
					"\tdeclare @flowid decimal(18,0)\r\n"+
					"\tselect @flowid=[BXA04] from GDLBXA where BXA01='"+SqlText(billID)+"'\r\n"+
					"\tselect * from oo_FlowState where sysFlStID=@flowid\r\n"+
					"\tselect * from oo_StepState where sysFlStID=@flowid\r\n"+
					"\tselect * from GDLBXA where BXA01='"+SqlText(billID)+"'\r\n"+
					"\tselect * from GDLBXB where BXB02='"+SqlText(billID)+"'\r\n"+
					"end\r\n";
				DataSet ds=Data.GetDataSet(strSQL);
				// A null or empty result ends the sync silently without calling the service.
				if(ds==null)
					return;
				if(ds.Tables.Count==0)
					return;
				// Tables are named by position so the service receives them under these names; the
				// select order above must match.
				ds.Tables[0].TableName="oo_FlowState";
				ds.Tables[1].TableName="oo_StepState";
				ds.Tables[2].TableName="GDLBXA";
				ds.Tables[3].TableName="GDLBXB";
				string user= PrintData.ServiveUser;
				string pwd= PrintData.ServivePwd;
				
				// A return of "0" means the service did not accept the data; the local rows stay
				// unmarked so the user can retry.
				string returnFlag=sync.SyncBXDInfo(cmbCompName.Text,user,pwd,"insert",ds);
				if(returnFlag=="0")
				{
					string strTmp = GetMessage("msg_syncNotSucess");
					if ((strTmp == "Not Found") || (strTmp == "")) strTmp = "同步没有成功，请重新操作！";
					System.Windows.Forms.MessageBox.Show(strTmp);
					return;
				}
				// Text before the first comma is stored as BXA19; after the first semicolon, text
				// before the next comma becomes ForeignID. Example: "X,1;Y,2" stores X and Y.
				string[] arr1=returnFlag.Split(',');
				string[] arr2=returnFlag.Split(';');
				string[] arr3=arr2[1].Split(',');
				// One batch marks the header, its lines, the flow and its steps as synced, using
				// the flow ID read again from BXA04.
				strSQL="begin declare @flowid decimal(18,0)  select @flowid=[BXA04] from GDLBXA where BXA01='"+SqlText(billID)
					+"'    update GDLBXA set BXA19='"+SqlText(arr1[0])+"',BXa20=1 where  BXA01='"+SqlText(billID)+"'";
				strSQL+=" update GDLBXB set [BXB13]=1 where [BXB02]='"+SqlText(billID)+"' ";
				strSQL+=" update oo_FlowState set [ForeignID]='"+SqlText(arr3[0])+"',bSynced=1 where [sysFlStID]= @flowid  ";
				strSQL+=" update oo_StepState set bSynced=1 where [sysFlStID]=@flowid    end";
				Data.ExecuteNoneQuery(strSQL);
			}
			catch(Exception ex)
			{
				// Only the exception message is shown here, unlike the full text shown elsewhere
				// in this form.
				MessageBox.Show(ex.Message);
			}

		}

        #region Manual Update

        /// <summary>
        /// After the base reset, the grid is handed by reference to ResetColumnNames.
        /// </summary>
        public override void ResetText()
        {
            base.ResetText();
            this.ResetColumnNames(ref c1FlexGrid1);
        }

        #endregion
	}
}
