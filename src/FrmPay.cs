/*
 * Shows one expense claim or payment request, keyed by strOrder, and records payment against it in
 * the GDLBXA header and GDLBXB line tables. On load the form fills its lookups and calls showdata,
 * which reads the header into the read-only fields and binds the lines to the grid, where only the
 * 付款金额 column can be edited. The pay button settles every line in full through AllPay, which first
 * pushes the order through insertSync and writes the local updates only if that returns true.
 * SavePay instead writes the amounts typed into the grid and marks the order partly or fully paid.
 * The print buttons pass XML built by PrintData for the order to a PrintControl, chosen by
 * OrderType.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms; 
using System.Data;
using ZhiBanCommon;
using C1.Win.C1FlexGrid;
using YCH.CommonClass;
using System.Net;
using BXD.localhost;
using HD.RemotePrint;

namespace BXD
{
    /// <summary>
    /// Payment form for one order; DefInstance hands out a single shared instance while it is still
    /// alive.
    /// </summary>
    public class FrmPay : ZhiBanCommon.Form
	{
        private System.Windows.Forms.Label lblCompName;
        private System.Windows.Forms.ComboBox cmbCompName;
        private System.Windows.Forms.Label lblOrder;
        private System.Windows.Forms.TextBox txtOrder;
        private System.Windows.Forms.Label lblApplication;
        private System.Windows.Forms.TextBox txtApply;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.Label lblRange;
        private System.Windows.Forms.TextBox txtRange;
        private System.Windows.Forms.Label lblBIll;
        private System.Windows.Forms.ComboBox cmbBill;
        private System.Windows.Forms.Label lblTotal;
        private System.Windows.Forms.TextBox txtTotal;
        private System.Windows.Forms.Label lbldate;
        private System.Windows.Forms.TextBox txtdate;
        private System.Windows.Forms.Label lblRemark;
        private System.Windows.Forms.TextBox txtRemark;
        private System.Windows.Forms.Label lblApproval;
        private System.Windows.Forms.TextBox txtApproval;
        private System.Windows.Forms.Label lblPay;
        private System.Windows.Forms.TextBox txtpay;
        private System.Windows.Forms.Label lblunpay;
        private System.Windows.Forms.TextBox txtunpay;
        private System.Windows.Forms.Label lblwillpay;
        private System.Windows.Forms.TextBox txtwillpay;
        private System.Windows.Forms.Label lblResult;
        private ZhiBanCommon.MyC1FlexGrid c1FlexGrid1;
        private System.Windows.Forms.Button btnAllPay;
        private System.Windows.Forms.Button btnSavePay;
        private System.Windows.Forms.Button btnCancel;
        private TextBox txtResult;
        private Button btnPrint;
        private Button btnPrintPreview;
        /// <summary>
        /// Instance returned by DefInstance; it is replaced when it is null or has been disposed,
        /// so a closed form is not handed out again.
        /// </summary>
        private static FrmPay defInstance = null;

        /// <summary>
        /// Holds the PrintControl from the last print or preview; each click replaces it with a new
        /// one.
        /// </summary>
        private HD.RemotePrint.PrintControl m_Print = null;
        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Key of the order, matched against BXA01 in the header and BXB02 in the lines.
        /// FrmPay_Load queries with it at once, so it has to be set before the form loads; left
        /// empty, showdata finds no header and the order fields stay blank.
        /// </summary>
        public string strOrder = "";
        private string m_OrderType = "";//2表示报销单，3表示付款申请单
        /// <summary>
        /// Current user's ID, taken at load; AllPay stamps it into BXB83 and BXA83, and insertSync
        /// passes it to SyncFK.
        /// </summary>
        private string m_strPersonCode = "";
        /// <summary>
        /// Name looked up for that ID, stamped into BXB87 and BXA87 by AllPay.
        /// </summary>
        private string m_strPersonName = "";   

        public FrmPay( )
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
        /// Builds a new form on first use or after the previous one was closed and disposed,
        /// otherwise returns the existing one.
        /// </summary>
        public static FrmPay  DefInstance 
        {
            get 
            {
                if (defInstance==null)
                    defInstance = new FrmPay();
                else if (defInstance.IsDisposed)
                    defInstance = new FrmPay();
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
            this.lblCompName = new System.Windows.Forms.Label();
            this.cmbCompName = new System.Windows.Forms.ComboBox();
            this.lblOrder = new System.Windows.Forms.Label();
            this.txtOrder = new System.Windows.Forms.TextBox();
            this.lblApplication = new System.Windows.Forms.Label();
            this.txtApply = new System.Windows.Forms.TextBox();
            this.lblType = new System.Windows.Forms.Label();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.lblRange = new System.Windows.Forms.Label();
            this.txtRange = new System.Windows.Forms.TextBox();
            this.lblBIll = new System.Windows.Forms.Label();
            this.cmbBill = new System.Windows.Forms.ComboBox();
            this.lblTotal = new System.Windows.Forms.Label();
            this.txtTotal = new System.Windows.Forms.TextBox();
            this.lbldate = new System.Windows.Forms.Label();
            this.txtdate = new System.Windows.Forms.TextBox();
            this.lblRemark = new System.Windows.Forms.Label();
            this.txtRemark = new System.Windows.Forms.TextBox();
            this.lblApproval = new System.Windows.Forms.Label();
            this.txtApproval = new System.Windows.Forms.TextBox();
            this.lblPay = new System.Windows.Forms.Label();
            this.txtpay = new System.Windows.Forms.TextBox();
            this.lblunpay = new System.Windows.Forms.Label();
            this.txtunpay = new System.Windows.Forms.TextBox();
            this.lblwillpay = new System.Windows.Forms.Label();
            this.txtwillpay = new System.Windows.Forms.TextBox();
            this.txtResult = new System.Windows.Forms.TextBox();
            this.lblResult = new System.Windows.Forms.Label();
            this.c1FlexGrid1 = new ZhiBanCommon.MyC1FlexGrid();
            this.btnAllPay = new System.Windows.Forms.Button();
            this.btnSavePay = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnPrint = new System.Windows.Forms.Button();
            this.btnPrintPreview = new System.Windows.Forms.Button();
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
            this.cmbCompName.Location = new System.Drawing.Point(88, 8);
            this.cmbCompName.Name = "cmbCompName";
            this.cmbCompName.Size = new System.Drawing.Size(360, 20);
            this.cmbCompName.TabIndex = 1;
            // 
            // lblOrder
            // 
            this.lblOrder.Location = new System.Drawing.Point(8, 44);
            this.lblOrder.Name = "lblOrder";
            this.lblOrder.Size = new System.Drawing.Size(72, 23);
            this.lblOrder.TabIndex = 2;
            this.lblOrder.Text = "流水号";
            // 
            // txtOrder
            // 
            this.txtOrder.Location = new System.Drawing.Point(88, 40);
            this.txtOrder.Name = "txtOrder";
            this.txtOrder.ReadOnly = true;
            this.txtOrder.Size = new System.Drawing.Size(152, 21);
            this.txtOrder.TabIndex = 3;
            this.txtOrder.Text = "";
            // 
            // lblApplication
            // 
            this.lblApplication.Location = new System.Drawing.Point(248, 44);
            this.lblApplication.Name = "lblApplication";
            this.lblApplication.Size = new System.Drawing.Size(56, 23);
            this.lblApplication.TabIndex = 4;
            this.lblApplication.Text = "报销人";
            // 
            // txtApply
            // 
            this.txtApply.Location = new System.Drawing.Point(312, 40);
            this.txtApply.Name = "txtApply";
            this.txtApply.ReadOnly = true;
            this.txtApply.Size = new System.Drawing.Size(136, 21);
            this.txtApply.TabIndex = 5;
            this.txtApply.Text = "";
            // 
            // lblType
            // 
            this.lblType.Location = new System.Drawing.Point(8, 76);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(72, 23);
            this.lblType.TabIndex = 6;
            this.lblType.Text = "类  别";
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.Location = new System.Drawing.Point(88, 72);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(152, 20);
            this.cmbType.TabIndex = 7;
            this.cmbType.SelectedValueChanged += new System.EventHandler(this.cmbType_SelectedValueChanged);
            // 
            // lblRange
            // 
            this.lblRange.Location = new System.Drawing.Point(248, 76);
            this.lblRange.Name = "lblRange";
            this.lblRange.Size = new System.Drawing.Size(56, 23);
            this.lblRange.TabIndex = 8;
            this.lblRange.Text = "使用范围";
            // 
            // txtRange
            // 
            this.txtRange.Location = new System.Drawing.Point(312, 72);
            this.txtRange.Name = "txtRange";
            this.txtRange.ReadOnly = true;
            this.txtRange.Size = new System.Drawing.Size(136, 21);
            this.txtRange.TabIndex = 9;
            this.txtRange.Text = "";
            // 
            // lblBIll
            // 
            this.lblBIll.Location = new System.Drawing.Point(8, 108);
            this.lblBIll.Name = "lblBIll";
            this.lblBIll.Size = new System.Drawing.Size(64, 23);
            this.lblBIll.TabIndex = 10;
            this.lblBIll.Text = "币  种";
            // 
            // cmbBill
            // 
            this.cmbBill.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBill.Location = new System.Drawing.Point(88, 104);
            this.cmbBill.Name = "cmbBill";
            this.cmbBill.Size = new System.Drawing.Size(152, 20);
            this.cmbBill.TabIndex = 11;
            // 
            // lblTotal
            // 
            this.lblTotal.Location = new System.Drawing.Point(248, 108);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(56, 23);
            this.lblTotal.TabIndex = 12;
            this.lblTotal.Text = "金额合计";
            // 
            // txtTotal
            // 
            this.txtTotal.Location = new System.Drawing.Point(312, 104);
            this.txtTotal.Name = "txtTotal";
            this.txtTotal.ReadOnly = true;
            this.txtTotal.Size = new System.Drawing.Size(136, 21);
            this.txtTotal.TabIndex = 13;
            this.txtTotal.Text = "";
            // 
            // lbldate
            // 
            this.lbldate.Location = new System.Drawing.Point(8, 140);
            this.lbldate.Name = "lbldate";
            this.lbldate.Size = new System.Drawing.Size(64, 23);
            this.lbldate.TabIndex = 14;
            this.lbldate.Text = "报销日期";
            // 
            // txtdate
            // 
            this.txtdate.Location = new System.Drawing.Point(88, 136);
            this.txtdate.Name = "txtdate";
            this.txtdate.ReadOnly = true;
            this.txtdate.Size = new System.Drawing.Size(152, 21);
            this.txtdate.TabIndex = 15;
            this.txtdate.Text = "";
            // 
            // lblRemark
            // 
            this.lblRemark.Location = new System.Drawing.Point(248, 140);
            this.lblRemark.Name = "lblRemark";
            this.lblRemark.Size = new System.Drawing.Size(56, 23);
            this.lblRemark.TabIndex = 16;
            this.lblRemark.Text = "备  注";
            // 
            // txtRemark
            // 
            this.txtRemark.Location = new System.Drawing.Point(312, 136);
            this.txtRemark.Name = "txtRemark";
            this.txtRemark.ReadOnly = true;
            this.txtRemark.Size = new System.Drawing.Size(456, 21);
            this.txtRemark.TabIndex = 17;
            this.txtRemark.Text = "";
            // 
            // lblApproval
            // 
            this.lblApproval.Location = new System.Drawing.Point(456, 12);
            this.lblApproval.Name = "lblApproval";
            this.lblApproval.Size = new System.Drawing.Size(56, 23);
            this.lblApproval.TabIndex = 18;
            this.lblApproval.Text = "批准金额";
            // 
            // txtApproval
            // 
            this.txtApproval.Location = new System.Drawing.Point(528, 8);
            this.txtApproval.Name = "txtApproval";
            this.txtApproval.ReadOnly = true;
            this.txtApproval.Size = new System.Drawing.Size(80, 21);
            this.txtApproval.TabIndex = 19;
            this.txtApproval.Text = "";
            // 
            // lblPay
            // 
            this.lblPay.Location = new System.Drawing.Point(616, 12);
            this.lblPay.Name = "lblPay";
            this.lblPay.Size = new System.Drawing.Size(56, 23);
            this.lblPay.TabIndex = 20;
            this.lblPay.Text = "已付金额";
            // 
            // txtpay
            // 
            this.txtpay.Location = new System.Drawing.Point(680, 8);
            this.txtpay.Name = "txtpay";
            this.txtpay.ReadOnly = true;
            this.txtpay.Size = new System.Drawing.Size(88, 21);
            this.txtpay.TabIndex = 21;
            this.txtpay.Text = "";
            // 
            // lblunpay
            // 
            this.lblunpay.Location = new System.Drawing.Point(456, 44);
            this.lblunpay.Name = "lblunpay";
            this.lblunpay.Size = new System.Drawing.Size(56, 23);
            this.lblunpay.TabIndex = 22;
            this.lblunpay.Text = "未付金额";
            // 
            // txtunpay
            // 
            this.txtunpay.Location = new System.Drawing.Point(528, 40);
            this.txtunpay.Name = "txtunpay";
            this.txtunpay.ReadOnly = true;
            this.txtunpay.Size = new System.Drawing.Size(80, 21);
            this.txtunpay.TabIndex = 23;
            this.txtunpay.Text = "";
            // 
            // lblwillpay
            // 
            this.lblwillpay.Location = new System.Drawing.Point(616, 44);
            this.lblwillpay.Name = "lblwillpay";
            this.lblwillpay.Size = new System.Drawing.Size(56, 23);
            this.lblwillpay.TabIndex = 24;
            this.lblwillpay.Text = "付款金额";
            // 
            // txtwillpay
            // 
            this.txtwillpay.Location = new System.Drawing.Point(680, 40);
            this.txtwillpay.Name = "txtwillpay";
            this.txtwillpay.Size = new System.Drawing.Size(88, 21);
            this.txtwillpay.TabIndex = 25;
            this.txtwillpay.Text = "";
            // 
            // txtResult
            // 
            this.txtResult.Location = new System.Drawing.Point(528, 72);
            this.txtResult.Multiline = true;
            this.txtResult.Name = "txtResult";
            this.txtResult.ReadOnly = true;
            this.txtResult.Size = new System.Drawing.Size(240, 48);
            this.txtResult.TabIndex = 26;
            this.txtResult.Text = "";
            // 
            // lblResult
            // 
            this.lblResult.Location = new System.Drawing.Point(456, 76);
            this.lblResult.Name = "lblResult";
            this.lblResult.Size = new System.Drawing.Size(64, 23);
            this.lblResult.TabIndex = 27;
            this.lblResult.Text = "审批意见";
            // 
            // c1FlexGrid1
            // 
            this.c1FlexGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.c1FlexGrid1.ColumnInfo = "10,1,0,0,0,0,Columns:";
            this.c1FlexGrid1.Location = new System.Drawing.Point(8, 168);
            this.c1FlexGrid1.Name = "c1FlexGrid1";
            this.c1FlexGrid1.Rows.DefaultSize = 18;
            this.c1FlexGrid1.Size = new System.Drawing.Size(760, 280);
            this.c1FlexGrid1.TabIndex = 28;
            this.c1FlexGrid1.AfterEdit += new C1.Win.C1FlexGrid.RowColEventHandler(this.c1FlexGrid1_AfterEdit);
            // 
            // btnAllPay
            // 
            this.btnAllPay.Location = new System.Drawing.Point(176, 456);
            this.btnAllPay.Name = "btnAllPay";
            this.btnAllPay.TabIndex = 29;
            this.btnAllPay.Text = "付款";
            this.btnAllPay.Click += new System.EventHandler(this.btnAllPay_Click);
            // 
            // btnSavePay
            // 
            this.btnSavePay.Location = new System.Drawing.Point(656, 456);
            this.btnSavePay.Name = "btnSavePay";
            this.btnSavePay.TabIndex = 30;
            this.btnSavePay.Text = "保存付款";
            this.btnSavePay.Visible = false;
            this.btnSavePay.Click += new System.EventHandler(this.btnSavePay_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(520, 456);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 31;
            this.btnCancel.Text = "取  消";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.Location = new System.Drawing.Point(296, 456);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.TabIndex = 33;
            this.btnPrint.Text = "打印";
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnPrintPreview
            // 
            this.btnPrintPreview.Location = new System.Drawing.Point(408, 456);
            this.btnPrintPreview.Name = "btnPrintPreview";
            this.btnPrintPreview.TabIndex = 34;
            this.btnPrintPreview.Text = "打印设置";
            this.btnPrintPreview.Click += new System.EventHandler(this.btnPrintPreview_Click);
            // 
            // FrmPay
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(784, 486);
            this.Controls.Add(this.btnPrintPreview);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSavePay);
            this.Controls.Add(this.btnAllPay);
            this.Controls.Add(this.c1FlexGrid1);
            this.Controls.Add(this.txtResult);
            this.Controls.Add(this.txtwillpay);
            this.Controls.Add(this.txtunpay);
            this.Controls.Add(this.txtpay);
            this.Controls.Add(this.txtApproval);
            this.Controls.Add(this.txtRemark);
            this.Controls.Add(this.txtdate);
            this.Controls.Add(this.txtTotal);
            this.Controls.Add(this.txtRange);
            this.Controls.Add(this.txtApply);
            this.Controls.Add(this.txtOrder);
            this.Controls.Add(this.lblResult);
            this.Controls.Add(this.lblwillpay);
            this.Controls.Add(this.lblunpay);
            this.Controls.Add(this.lblPay);
            this.Controls.Add(this.lblApproval);
            this.Controls.Add(this.lblRemark);
            this.Controls.Add(this.lbldate);
            this.Controls.Add(this.lblTotal);
            this.Controls.Add(this.cmbBill);
            this.Controls.Add(this.lblBIll);
            this.Controls.Add(this.lblRange);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.lblApplication);
            this.Controls.Add(this.lblOrder);
            this.Controls.Add(this.cmbCompName);
            this.Controls.Add(this.lblCompName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FrmPay";
            this.Text = "报销付款";
            this.Load += new System.EventHandler(this.FrmPay_Load);
            ((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1)).EndInit();
            this.ResumeLayout(false);

		}

     

        /// <summary>
        /// Chooses which detail columns showdata loads and which print data the print buttons
        /// request; only "2" and "3" are handled by printing, and any other value makes both print
        /// buttons do nothing.
        /// </summary>
        public string OrderType
        {
            get
            {
                return m_OrderType; 
            }
            set 
            {
                m_OrderType = value;
            }
        }

		#endregion

        /// <summary>
        /// Makes a value fit inside a quoted SQL literal by doubling each single quote, so a'b
        /// becomes a''b; null gives an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        private void FrmPay_Load(object sender, System.EventArgs e)
        {
            #region 初始化公司名称控件
            cmbCompName.Items.Clear();
            cmbCompName.Items.Add(Data.CompanyName);
            cmbCompName.Text = cmbCompName.Items[0].ToString();
            #endregion
            #region 初始化币种控件
            cmbBill.Items.Clear();
            cmbBill.Items.Add("人民币");
            cmbBill.Text = cmbBill.Items[0].ToString();
            #endregion
            // The user ID is read once here; later changes to the global value are not seen by
            // this form.
            m_strPersonCode = YCH.CommonClass.ModCommonVariable.g_CurrentPersonID;
            clsBXD objBXD = new clsBXD();
            m_strPersonName = objBXD.getPerName(m_strPersonCode);
            #region 初始化报销类别;
            // Categories are bound with sysTypeID as value, so showdata can select the order's
            // category by its BXA03 code and cmbType_SelectedValueChanged can look up its
            // description.
            string strCommand = "select sysTypeID as ID,cTypeName as 类别名称 from sb_FlowType";
            DataTable dt = Data.GetDataTable(strCommand);
            cmbType.DisplayMember = "类别名称";
            cmbType.ValueMember = "ID";
            cmbType.DataSource = dt;
            #endregion
            // Both pay buttons start enabled; showdata disables them when the order's status is 4
            // or higher.
            btnSavePay.Enabled=true;
            btnAllPay.Enabled = true;
            showdata();
        }

        /// <summary>
        /// 付款
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAllPay_Click(object sender, System.EventArgs e)
        {
            // showdata runs whether or not payment succeeded, so the fields and the button lock
            // reflect what the database now holds.
            if (AllPay())
            {
                string strMsg = GetMessage("msg_paySuccess");
                // GetMessage gives "Not Found" or an empty string when no text exists for the key;
                // the built-in text is used then, here and in the other message lookups.
                if (strMsg == "Not Found" || strMsg == "")
                    strMsg = "付款成功!";

                MessageBox.Show(strMsg);
            }
            showdata();
        }
        private void btnSavePay_Click(object sender, System.EventArgs e)
        {
            SavePay();
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void showdata()
        {
            DataTable dt = null;
            DataTable dt_xm = null;
            try
            {
                // Header query: rows with a nonzero BXA90 are skipped, and the CASE turns BXA85
                // into a label (0 not submitted, 1 submitted, 2 unpaid, 3 partly paid, 4 settled,
                // 5 voucher created, 9 not approved) while the raw BXA85 is kept for the check
                // below; 未付金额 is approved BXA09 minus paid BXA10.
                string commastr = @"select BXA02 as 流水号,BXA03 as 类别,BXA18 as 公司,
                case BXA85 when 0  then '未提交'when 1 then '已提交'
when 2 then '未付款' when 3 then '部分付款' when 4 then '已结清'when 5 then '已生成凭据'when 9 then '不批准'  end as 当前状态,
                BXA06 as 报销日期,BXA07 as 币种,
                BXA08 as 申报金额,BXA09 as 批准金额,BXA10 as 已付金额,
                BXA09-BXA10 as 未付金额,BXA11 as 审批意见,BXA14 as 报销人,
                BXA80 as 备注,BXA85 
                from GDLBXA 
                where BXA01='" + SqlText(strOrder) + "' and ISNULL(BXA90,0)=0";
                dt = Data.GetDataTable(commastr);
            }
            catch (Exception ec)
            {
                // On a query error the message is shown and dt stays null, so the check below ends
                // the refresh.
                MessageBox.Show(ec.ToString());
            }
            // With no matching header, every field and the grid keep what they showed before.
            if (dt == null || dt.Rows.Count <= 0)
                return;

            #region 如果已经全额付款,则付款颜色变成灰色，不能进行无论是全额还是指定账号付款都不能再操作
            // Status 4 and above covers settled (4), voucher created (5) and not approved (9), so
            // none of these can be paid again from this form.
            if (Data.ParseToInt32(dt.Rows[0]["BXA85"]) >= 4)
            {
                btnAllPay.Enabled = false;
                btnSavePay.Enabled = false;
            }
            #endregion
            cmbCompName.Text = dt.Rows[0]["公司"].ToString();
            txtOrder.Text = dt.Rows[0]["流水号"].ToString();
            txtApply.Text = dt.Rows[0]["报销人"].ToString();
            // Setting SelectedValue raises cmbType_SelectedValueChanged, which fills txtRange from
            // sb_FlowType; on a refresh with the same category it does not, so it is filled here.
            cmbType.SelectedValue = dt.Rows[0]["类别"];
            cmbType_SelectedValueChanged(cmbType, EventArgs.Empty);
            cmbBill.Text = dt.Rows[0]["币种"].ToString();
            // The total box shows the approved amount, not the claimed BXA08; SavePay compares
            // against it to choose between status 3 and 4.
            txtTotal.Text = dt.Rows[0]["批准金额"].ToString();
            txtdate.Text = dt.Rows[0]["报销日期"].ToString();
            txtRemark.Text = dt.Rows[0]["备注"].ToString();
            txtApproval.Text = dt.Rows[0]["批准金额"].ToString();
            txtpay.Text = dt.Rows[0]["已付金额"].ToString();
            txtunpay.Text = dt.Rows[0]["未付金额"].ToString();
            txtResult.Text = dt.Rows[0]["审批意见"].ToString();

            try
            {
                string commastr = "";
                // Both detail queries return ID, 批准金额, 已付金额, 未付金额 and a 付款金额 column fixed at 0.00
                // for the user to fill in; type "2" adds expense name, invoice number and reason,
                // any other type adds bank, reason and unit.
                if (OrderType == "2")
                    commastr = "select BXB01 as ID,BXB03 as 行号,BXB06 as 费用名称,isnull(BXB09,0) as 批准金额,isnull(BXB10,0) as 已付金额,isnull(BXB09,0)-isnull(BXb10,0) as 未付金额,cast(0.0 as decimal(18,2)) as 付款金额,BXB11 as 审批意见,BXB04 as 发票号,BXB12 as 事由, '报销单' as [单据类别]  from GDLBXB where BXB02 in ('" + SqlText(strOrder) + "')";
                else
                    commastr = "select BXB01 as ID,BXB03 as 行号,isnull(BXB09,0) as 批准金额,isnull(BXB10,0) as 已付金额,isnull(BXB09,0)-isnull(BXb10,0) as 未付金额,cast(0.0 as decimal(18,2)) as 付款金额,BXB11 as 审批意见,[BXB06] as [开户行],[BXB12] as [申请事由],[BXB80] as [单位],'付款申请' as [单据类别]  from GDLBXB where BXB02 in ('" + SqlText(strOrder) + "')";
                dt_xm = Data.GetDataTable(commastr);
            }
            catch (Exception ec)
            {
                MessageBox.Show(ec.ToString());
                // A detail error returns before binding, so the grid keeps its previous rows while
                // the header fields are already updated.
                return;
            }

            c1FlexGrid1.DataSource = dt_xm;
            // ID is hidden but stays in the row data, where AllPay and SavePay read it to target
            // each GDLBXB row.
            c1FlexGrid1.Cols["ID"].Visible = false;
            // Only 付款金额 is editable and drawn white; every other column is locked and drawn in the
            // control colour.
            for (int i = 0; i < c1FlexGrid1.Cols.Count; i++)
            {
                if (c1FlexGrid1.Cols[i].Name == "付款金额")
                {
                    c1FlexGrid1.Cols[i].AllowEditing = true;
                    c1FlexGrid1.Cols[i].StyleNew.BackColor = Color.White;
                    continue;
                }
                else
                {
                    c1FlexGrid1.Cols[i].AllowEditing = false;
                    c1FlexGrid1.Cols[i].StyleNew.BackColor = System.Drawing.SystemColors.Control;
                }
            }
        }
        #region c1FlexGrid1_AfterEdit
        /// <summary>
        /// After any cell edit, recomputes the amount being paid and warns when an entry is above
        /// its line's unpaid balance.
        /// </summary>
        private void c1FlexGrid1_AfterEdit(object sender, C1.Win.C1FlexGrid.RowColEventArgs e)
        {
            decimal d_paysum = 0;
            // Rows start at 1 because row 0 is the grid's fixed header row; AllPay and SavePay
            // loop the same way.
            for (int i = 1; i < c1FlexGrid1.Rows.Count; i++)
            {
                d_paysum = d_paysum + Data.ParseToDecimal(c1FlexGrid1.Rows[i]["付款金额"].ToString());
                // On the first over-limit row the message is shown and the method returns before
                // txtwillpay is set, so it keeps its old sum while the edited value stays in the
                // cell; for example, unpaid 300 and typed 350 gives the warning.
                if (Data.ParseToDecimal(c1FlexGrid1.Rows[i]["付款金额"]) > Data.ParseToDecimal(c1FlexGrid1.Rows[i]["未付金额"]))
                {
                    string strMsg = GetMessage("msg_payTooMuch");
                    if (strMsg == "Not Found" || strMsg == "")
                    {
                        strMsg = "付款金额大于未付金额!";
                    }
                    MessageBox.Show(strMsg);
                    return;
                }
            }
            // Display only: SavePay recomputes its totals from the grid and does not read this
            // box.
            txtwillpay.Text = d_paysum.ToString();
        }
        #endregion

        #region 付款
        /// <summary>
        /// 付款
        /// </summary>
        private bool AllPay()
        {
            // Settles the whole order regardless of the amounts typed into the grid: every line
            // gets BXB10 set to its approved BXB09, and the header gets BXA10=BXA09 and status 4,
            // each stamped with the current user and time.
            ArrayList sendcommands = new ArrayList();
            string commastr = "";
            for (int i = 1; i < c1FlexGrid1.Rows.Count; i++)
            {
                commastr = "update GDLBXB set BXB10=BXB09,BXB83='" + SqlText(m_strPersonCode) + "',BXB84=getdate(),BXB87='" + SqlText(m_strPersonName) + "' where BXB01='" + SqlText(c1FlexGrid1.Rows[i]["ID"]) + "'";
                sendcommands.Add(commastr);
            }

            commastr = "update GDLBXA set BXA10=BXA09,BXA85=4,BXA83='" + SqlText(m_strPersonCode) + "',BXA84=getdate(),BXA87='" + SqlText(m_strPersonName) + "' where BXA01='" + SqlText(strOrder) + "'";//BXA85:个人费用明细状态(0为未提交 1为已提交 2位未付款 3为部分付款 4为全部结清；5为已生成凭据,9不批准)
            sendcommands.Add(commastr);

            try
            {
                // The remote sync runs first and these commands are sent only if it returns true;
                // insertSync writes its own BXA20 and BXB13 flags in a separate call before this
                // batch.
                if (insertSync(strOrder))
                {
                    // Returns the batch result; whether the statements run as one transaction
                    // depends on Data.ExecuteNoneQueryMulti.
                    return Data.ExecuteNoneQueryMulti(sendcommands);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show(ec.ToString());
                return false;
            }
        }
        #endregion

        #region 保存付款
        /// <summary>
        /// 保存付款
        /// </summary>
        private void SavePay()
        {
            // Records the grid's 付款金额 entries as partial payments: each line's new paid amount is
            // its old 已付金额 plus the entry, and d_paysum totals these over all lines to become the
            // header's BXA10.
            ArrayList sendcommands = new ArrayList();
            string commastr = "";
            decimal d_paysum = 0;

            for (int i = 1; i < c1FlexGrid1.Rows.Count; i++)
            {
                decimal sum=0;
                sum=Data.ParseToDecimal(c1FlexGrid1.Rows[i]["已付金额"])+Data.ParseToDecimal(c1FlexGrid1.Rows[i]["付款金额"]);
                     d_paysum = d_paysum + Data.ParseToDecimal(c1FlexGrid1.Rows[i]["已付金额"]) + Data.ParseToDecimal(c1FlexGrid1.Rows[i]["付款金额"]);
                     // An entry above its line's unpaid amount aborts the whole save with a
                     // message before anything is written, since the commands only run after the
                     // loop.
                     if (Data.ParseToDecimal(c1FlexGrid1.Rows[i]["未付金额"]) >= Data.ParseToDecimal(c1FlexGrid1.Rows[i]["付款金额"]))
                     {
                         // Every line is rewritten, including those with an entry of 0, which
                         // write back their current paid amount.
                         commastr = "update GDLBXB set BXB10=" + sum + " where BXB01='" + SqlText(c1FlexGrid1.Rows[i]["ID"]) + "'";
                         sendcommands.Add(commastr);
                     }
                     else
                     {
                         string strMsg = GetMessage("msg_payTooMuch");
                         if (strMsg == "Not Found" || strMsg == "")
                         {
                             strMsg = "付款金额大于未付金额!";
                         }
                         MessageBox.Show(strMsg);
                         return;
                     }
            }
            // Example: approved total 1000, lines already paid 200 and 300, entries 100 and 0 give
            // d_paysum 600, below 1000, so status 3; once paid amounts plus entries reach 1000,
            // status 4.
            if (Data.ParseToDecimal(txtTotal.Text) > d_paysum)
            {
                // This header update matches the order on BXA01, as AllPay does.
                commastr = "update GDLBXA set BXA10=" + d_paysum + ",BXA85=3 where BXA01='" + SqlText(strOrder) + "'";
                sendcommands.Add(commastr);
            }
            else
            {
                commastr = "update GDLBXA set BXA10=" + d_paysum + ",BXA85=4 where BXA01='" + SqlText(strOrder) + "'";
                sendcommands.Add(commastr);
            }
            if (sendcommands.Count > 0)
            {
                try
                {
                    // A false result and an exception both show a message and skip the refresh; on
                    // success the refresh disables the buttons if the status became 4.
                    if (!Data.ExecuteNoneQueryMulti(sendcommands))
                    {
                        string failMsg = GetMessage("msg_payFail");
                        if (failMsg == "Not Found" || failMsg == "")
                            failMsg = "付款失败!";
                        MessageBox.Show(failMsg);
                        return;
                    }
                }
                catch (Exception ec)
                {
                    MessageBox.Show(ec.ToString());
                    return;
                }
                string strMsg = GetMessage("msg_paySuccess");
                if (strMsg == "Not Found" || strMsg == "")
                {
                    strMsg = "付款成功!";
                }
                MessageBox.Show(strMsg);
                showdata();
            }
        }
        #endregion

        /// <summary>
        /// Fills the usage range box with the cMemo of the selected sb_FlowType row; nothing
        /// happens while no value is selected.
        /// </summary>
        private void cmbType_SelectedValueChanged(object sender, EventArgs e)
        {
            if (cmbType.SelectedValue != null)
            {
                string commastr = "select cMemo from sb_FlowType where sysTypeID='" + SqlText(cmbType.SelectedValue) + "'";
                string returnstr = Data.GetOneResult(commastr);
                txtRange.Text = returnstr;
            }
        }

        public override void ResetText()
        {
            base.ResetText();
            // After the base reset, the grid's column captions are reset through ResetColumnNames.
            ResetColumnNames(ref c1FlexGrid1);
        }

        /// <summary>
        /// 同步推送
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        private bool insertSync(string orderID)
        {
            // Pushes an order's payment to the remote Sync service and, if it answers, flags the
            // order as synced locally; any failure shows a message and returns false, which stops
            // AllPay.
            BXD.localhost.Sync sync = null;
            try
            {
                // A bad service address fails here and the catch below shows why.
                sync = new Sync(PrintData.ServiceIP);
                sync.Timeout = 600000000;
                sync.Credentials = CredentialCache.DefaultCredentials;
                string user = PrintData.ServiveUser;
                string pwd = PrintData.ServivePwd;
                // The order's BXA19 value is the key sent to the service, passed on as
                // GetOneResult returns it.
                string remoteKey = "select BXA19 from GDLBXA where BXA01='" + SqlText(orderID) + "'";
                remoteKey = Data.GetOneResult(remoteKey);
                string reply = sync.SyncFK(cmbCompName.Text, user, pwd, remoteKey, "0", m_strPersonCode);
                // A blank reply counts as failure, so the local flags are not set and AllPay
                // writes nothing.
                if (reply.Trim() == "")
                {
                    MessageBox.Show("同步没有成功，请重新操作！");
                    return false;
                }
                // The begin … end batch sets BXA20 on the header and BXB13 on every line of the
                // order in one call, and its result is returned.
                string sql = "begin update GDLBXA set BXA20=1 where BXA01='"
                    + SqlText(orderID) + "' update GDLBXB set BXB13=1 where BXB02='" +
                    SqlText(orderID) + "' end";
                return Data.ExecuteNoneQuery(sql);
            }
            catch (Exception ec)
            {
                // Only the exception message is shown here, while other handlers in this form show
                // the whole exception text.
                MessageBox.Show(ec.Message);
                return false;
            }
        }
        #region 打印
        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrint_Click(object sender, System.EventArgs e)
        {
            PrintData p_printdata = new PrintData();
            string xmlStr = "";
            // Builds the order's XML through PrintData, records the print time and prints
            // directly; types other than "2" and "3" print nothing.
            if (OrderType != "2" && OrderType != "3")
            {
                return;
            }

            if (OrderType == "2") //报销单
            {
                xmlStr = p_printdata.GetBXDData(Data.ParseToDecimal(this.strOrder));
                // Only the print button stores a print time; the preview handler below does not.
                p_printdata.SaveBXDPrintTime(Data.ParseToDecimal(this.strOrder));
            }
            if (OrderType == "3") //付款申请单
            {
                xmlStr = p_printdata.GetFKDData(Data.ParseToDecimal(this.strOrder));
                p_printdata.SaveFKDPrintTime(Data.ParseToDecimal(this.strOrder));
            }
            m_Print = new PrintControl();
            m_Print.LoadData(xmlStr);
            m_Print.Print();
        }
        private void btnPrintPreview_Click(object sender, System.EventArgs e)
        {
            // Uses the same data as btnPrint_Click but opens a preview and records no print time.
            PrintData p_printdata = new PrintData();
            string xmlStr = "";
            if (OrderType != "2" && OrderType != "3")
            {
                return;
            }
            if (OrderType == "2") //报销单
            {
                xmlStr = p_printdata.GetBXDData(Data.ParseToDecimal(this.strOrder));
            }
            if (OrderType == "3") //付款申请单
            {
                xmlStr = p_printdata.GetFKDData(Data.ParseToDecimal(this.strOrder));
            }
            m_Print = new PrintControl();
            m_Print.LoadData(xmlStr);
            m_Print.PrintPreview();
        }
        #endregion
    }
}
