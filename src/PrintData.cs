/*
 * Builds the XML print layouts for two forms of one expense claim: a reimbursement form and a
 * payment request form. The data comes from header table GDLBXA, detail table GDLBXB and the
 * finished approval steps of the claim's workflow. GetBXDData and GetFKDData first load header
 * values into the instance fields, then call Head() and their table builder, TableRow or
 * FKDTableRow, which read those fields; so each builder relies on its Get method having just run
 * on the same instance. Both builders move the shared xPosition/yPosition cursor and write every
 * element at absolute coordinates into the markup. Amounts go through MoneyFormat and
 * ConvertToChineseMoney, the two Save methods increment one print counter, and three static
 * properties read settings and throw when they are empty.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Collections;
using YCH;
using ZhiBanCommon;
using YCH.CommonClass;

namespace BXD
{
	/// <summary>
	/// PrintData 数据处理类。
	/// </summary>
	public class PrintData
	{
		#region 变量
			//纸张长和宽均固定，横向打印。
            //行高
            private int rowHeight = 23;
            //打印开始的坐标
            private int xStart=80,yStart=80;
            //当前的行和列的坐标
            private int xPosition = 0, yPosition = 0;
        //变量
			private string cOrderCode,dBX,cCompName,cDeptName,cPersonName,dFK,cPayMode;
			/// <summary>
			/// Set by GetFKDData only when BXA08 is not NULL; otherwise the form prints the value
			/// left by an earlier call on this instance, or 0.00 on the first call. iOderSum below
			/// follows the same rule in GetBXDData.
			/// </summary>
			private decimal iApplyMoney=0.00M;
			/// <summary>
			/// Filled in GetFKDData from the first detail row only (BXB12, BXB80 and BXB06) and
			/// printed as the reason, payee and bank-account cells of the payment request table.
			/// </summary>
			private string cApplyReason,cGatherComp,cAccount;
			
		//总金额
			private decimal iOderSum = 0.00M;
            //电子签名图像的高度
            private int iDigitHeight = 90;
        #endregion

		#region 更新单据打印次数
        /// <summary>
        /// 更新单据打印次数
        /// </summary>
        /// <param name="OrderID">单据ID</param>
        /// <returns></returns>
		public bool SaveBXDPrintTime(Decimal OrderID)
		{
			// The count goes up on rows that are not deleted; a NULL BXA90 counts as 0, as in
			// GetBXDData.
			string strSQL="UPDATE [GDLBXA] set [BXA21]=isnull([BXA21],0)+1 where isnull([BXA90],0)=0 and [BXA01]="+OrderID;
			// The increment happens inside the UPDATE itself, so no count is read first; the
			// Boolean from Data.ExecuteNoneQuery is passed back as it is.
			return Data.ExecuteNoneQuery(strSQL);	
		}
		#endregion

		#region 报销单
		#region 取报销单数据
        /// <summary>
        /// 取报销单数据
        /// </summary>
        /// <param name="OrderID">单据ID</param>
        /// <returns></returns>
        public string GetBXDData(Decimal OrderID)
        {
            string strSQL = "";

            #region 主表数据读取查询
            // The lowered culture name picks which sb_Department column supplies the department
            // name: "zh-cn" maps to cDeptName, and any other name is used directly as a column
            // name, so "en-us" reads a column [en-us].
            string rptLang = YCH.CommonClass.ModCommonVariable.g_CurrentCultureName.ToLower();
			if(rptLang == "zh-cn") rptLang = "cDeptName";
            // Reads one header row. Style 20 cut to 10 characters gives the yyyy-mm-dd part of
            // BXA06. The department is found through the claimant's person row (cPerFeature1 =
            // BXA13, department code in cPerFeature28) and becomes '' when either lookup finds
            // nothing. Rows with a non-zero BXA90 are skipped.
            strSQL = 
                "SELECT BXA02 [cOrderCode],convert(varchar(10),BXA06,20) [dBX],BXA18 [cCompName],isnull((select top 1 ["+rptLang+"] from [dbZhiBan].dbo.[sb_Department] where [cDeptCode]=(select [cPerFeature28] from [sb_Person] where [cPerFeature1]=[BXA13])),'') [cDeptName],[BXA14] [cPersonName],[BXA10] [iOderSum] from [GDLBXA] where isnull([BXA90],0)=0 and [BXA01]=" + OrderID;
            #endregion

            #region 主表数据读取
            DataTable hDt = Data.GetDataTable(strSQL);
            // With no header row the caller gets an empty string instead of XML, and no instance
            // field has been changed yet.
            if (hDt == null || hDt.Rows.Count == 0) return "";

            //编码
            cOrderCode = hDt.Rows[0]["cOrderCode"].ToString().Trim();
            //报销日期
            dBX = hDt.Rows[0]["dBX"].ToString().Trim();
            //公司名称
            #region 公司名称
           
                string strCorpValue = "select [cDeptName] from [dbZhiBan].dbo.[sb_Department] where [cDeptCode]='001'";
                // If the lookup throws, the company name is left empty. The missing-table case is
                // the one the catch is written for.
                try
                {
                    // The query text is replaced by its own result: the name of the department
                    // with code '001' becomes the company line printed above the title.
                    strCorpValue = Data.GetOneResult(strCorpValue);
                }
                catch//不存在 系统参数表
                {
                    strCorpValue = "";
                }
                cCompName = strCorpValue.Trim();
            #endregion
            //部门
            cDeptName = hDt.Rows[0]["cDeptName"].ToString().Trim();
            //报销人
            cPersonName = hDt.Rows[0]["cPersonName"].ToString().Trim();
            // The amount is parsed from the column's text form; when the column is NULL the field
            // keeps its earlier value, which the total row then prints.
            if(!(hDt.Rows[0]["iOderSum"] == null || object.Equals(hDt.Rows[0]["iOderSum"],System.DBNull.Value)))
				iOderSum = Decimal.Parse(hDt.Rows[0]["iOderSum"].ToString());
            #endregion

            #region 票据表格
            // Head() opens <root> and closes only <pagesetting>, so the <reporttable> from
            // TableRow lands inside root, and the closing tag is added just below.
            string prrXML = this.Head();
            prrXML += this.TableRow(OrderID);
            #endregion
            prrXML += "</root>";

            // The result is one string of the form <?xml
            // ...?><root><pagesetting>…</pagesetting><reporttable>…</reporttable></root>.
            return prrXML;
		}
        #endregion

        #region 票据表格
        /// <summary>
        /// 票据表格
        /// </summary>
        /// <param name="OrderID">单据ID</param>
        /// <returns></returns>
		private string TableRow(Decimal OrderID)
		{
			//行数
			int RowNum = 12;

            // RowNum 12 is the form's row budget: it drives the page-overflow test, the number of
            // padding rows (at least RowNum-6 body rows) and the footer position. j stays 0, so
            // yStart + j*rowHeight is just yStart; k first holds the detail row count and is later
            // reused for the approver count.
            int i, j, k;
			//头和尾
			string prrstr ="<reporttable>";
			// The parts are filled separately and joined in a fixed order at the end. Header holds
			// positioned texts, the signature image and the opening <table> tag. HeaderRow and
			// BodyRow follow, then FootRow, which closes the table, and last FootRow2, the
			// sign-off line drawn below it.
			string Header = "";
			string BodyRow="",HeaderRow="",FootRow="",FootRow2="",TableRow="";

            // Any exception from the queries or the markup building reaches the caller through the
            // catch at the end of this method; signature image errors are handled inside and only
            // shown in a message box.
            try
            {
			#region 表头设置

                // The cursor fields keep values from earlier builds on this instance, so y is
                // reset before anything is placed.
                yPosition = yStart;

                #region 读取报销单据体
                // Fee names come from GDLBXC through BXB05; when no GDLBXC row matches, isnull
                // falls back to BXB06. Rows print in BXB03 order, and rows with a non-zero BXB90
                // are left out.
                string bodysql = @"SELECT isnull((select [BXC04] from [GDLBXC] where [BXC01]=[BXB05]),[BXB06]) [cFeeName],[BXB10] [iMoney],[BXB12] [cReason] from [GDLBXB] where isnull([BXB90],0)=0 and [BXB02]=" + OrderID + " order by [BXB03]";
                DataTable bodydt = Data.GetDataTable(bodysql);
                #endregion

                // With no detail rows nothing is drawn: the method returns just
                // <reporttable></reporttable>, with no title, header fields or signatures.
                if (bodydt != null && bodydt.Rows.Count > 0)
                {
                    j = 0;
                    k = bodydt.Rows.Count;
                    
                    #region 每张单可容纳的最大明细数
                    // 900 is the vertical budget in layout units. With yStart 80, rowHeight 23 and
                    // RowNum 12, more than 23 detail rows (80 + 35*23 = 885 fits, 36 rows gives
                    // 908) would need a second page. Only yPosition changes, and the same single
                    // table is still built.
                    if (900 < this.yPosition +(RowNum + k) * this.rowHeight)
                    {
                        //需要增加一个页
                        this.yPosition = this.yStart;
                    }
                    #endregion

                    // Layout trace with yStart 80 and rowHeight 23: the company line goes at y 70,
                    // the bold title at 93, two empty text elements at 80 and 103, and the code,
                    // department and date fields at 126.
                    this.xPosition = this.xStart;
                    this.yPosition -= 10;
                    //标题
                    Header = Header + "<textarea x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' width='640' height='30' align='center' valign='top' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false' bgcolor='White'>" + this.cCompName + "</textarea>";
                    this.yPosition += this.rowHeight;
                    //明细文件头
                    string strTitle = Program.GetMessage("msg_Common_PrintData_BXDTitle", "BXD");
                    // Program.GetMessage returns "Not Found" or an empty string when it has no
                    // text for the key; in either case the built-in Chinese label is used. Every
                    // label in this file follows this pattern.
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "费用报销单";
                    Header = Header + "<textarea x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' width='640' height='30' align='center' valign='top' fontname='宋体' fontsize='16' fontcolor='Black' b='true' i='false' u='false' bgcolor='White'>" + strTitle + "</textarea>";
                    // This jumps back up from 93 to yStart, so the header fields are measured from
                    // the top margin, not from the title line.
                    this.yPosition = this.yStart + j * this.rowHeight;
                    //设置单头
                    Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false' />";
                    this.yPosition += this.rowHeight;
                    Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false' />";
                    this.yPosition += this.rowHeight;
                    //单编码
                    strTitle = Program.GetMessage("msg_Common_PrintData_BXDCode", "BXD");
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "编号：";
                    Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false'>" + strTitle + "</text>";
                    // Horizontal trace from x 80: code label 80, code value 130, department label
                    // 290, department 365, date label 440, date 520, and the last approver at 615.
                    this.xPosition += 50;
                    Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false'>" + this.cOrderCode + "</text>";
                    this.xPosition += 160;
                    //报销部门
                    strTitle = Program.GetMessage("msg_Common_PrintData_BXDDept", "BXD");
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "报销部门：";
                    Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false'>" + strTitle + "</text>";
                    this.xPosition += 75;
                    Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false'>" + this.cDeptName + "</text>";
                    this.xPosition += 75;
                    //日期
                    strTitle = Program.GetMessage("msg_Common_PrintData_BXDDate", "BXD");
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "报销日期：";
                    Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false'>" + strTitle + "</text>";
                    this.xPosition += 80;
                    Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false'>" + this.dBX + "</text>";
                    this.xPosition += 95;
                    //要打印人员列表
                    string PerSql = "\r\n"
                        + "select\r\n"
                        + "	A.[iStep],\r\n"
                        + "	C.[imgDigit],\r\n"
                        + "    A.[sysPerID],\r\n"
                        + "	A.[cPerName],\r\n"
                        + "    A.[dFinished]\r\n"
                        + "from [oo_StepState] A LEFT JOIN [sb_Person] B ON A.[sysPerID]=B.[cPerFeature1] INNER JOIN [sb_User] C on C.[iPerCode]=B.[sysPerID]\r\n"
                        + "where A.[bFinished]=1 and A.[sysFlStID]=(select [BXA04] from [GDLBXA] where [BXA01]=" + OrderID + ")\r\n"
                        + "order by [iStep],[dFinished]\r\n";
                    // Lists the finished steps of the workflow whose ID is stored in BXA04 of this
                    // claim, ordered by step and finish time. sb_User is joined with INNER JOIN on
                    // a column of the left-joined sb_Person, so steps whose person has no matching
                    // user row are dropped.
                    DataTable PerDt = Data.GetDataTable(PerSql); 
                    int imgWidth = 0;
                    int imgHeight = 0;
                    if (PerDt != null && PerDt.Rows.Count > 0)
                    {
                        // The step finished last is drawn at the top right beside the date, not in
                        // the sign-off line. The "1=1" filter keeps every row, the sort puts the
                        // latest dFinished first, and that row is taken.
                        DataRow FinalRow = PerDt.Select("1=1", "dFinished desc")[0];
                        string ext = "";
                        string sysPerID = "";
                        string Base64Digit = "";
                        string cPerName = "";
                        imgWidth = imgHeight = 0;
                        byte[] bytDigit = null;
                        if (!(FinalRow["sysPerID"] == null || object.Equals(FinalRow["sysPerID"],System.DBNull.Value))) sysPerID = FinalRow["sysPerID"].ToString();
                        if (!(FinalRow["cPerName"] == null || object.Equals(FinalRow["cPerName"],System.DBNull.Value))) cPerName = FinalRow["cPerName"].ToString();
                        if (!(FinalRow["imgDigit"] == null || object.Equals(FinalRow["imgDigit"],System.DBNull.Value))) bytDigit = (byte[])FinalRow["imgDigit"];
                        if (bytDigit == null)
                        {
                            // Without image bytes the approver's name is printed at the cursor, x
                            // 615, y 126.
                            Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false'>" + cPerName + "</text>";
                        }
                        else
                        {
                            //电子签名要压缩
                            System.IO.MemoryStream ms = null;
                            try
                            {
                                // The image is decoded only to learn its size; the original bytes
                                // are embedded unchanged as Base64 and always tagged "jpg".
                                ms = new System.IO.MemoryStream(bytDigit);
                                ms.Position = 0;
                                Image img = System.Drawing.Image.FromStream(ms);
                                imgWidth = img.Width;
                                imgHeight = img.Height;
                                img.Dispose();
                                Base64Digit = System.Convert.ToBase64String(bytDigit, 0, bytDigit.Length);
                                ms.Close();
                                ext = "jpg";
                                // Scales to the fixed height iDigitHeight (90) and keeps the width
                                // in proportion, using integer division: a 300x120 image becomes
                                // 225x90, a 100x30 image becomes 300x90.
                                imgWidth = imgWidth * iDigitHeight / imgHeight;
                                imgHeight = iDigitHeight;
                                // The image y is yStart-10 (70), the company line, not the cursor
                                // y of 126.
                                Header = Header + "<image x='" + this.xPosition.ToString() + "' y='" + (this.yStart - 10).ToString() + "' width='" + imgWidth.ToString() + "' height='" + imgHeight.ToString() + "' ext='" + ext + "'>" + Base64Digit + "</image>";
                            }
                            catch (Exception ex)
                            {
                                // If FromStream throws, ms is already open and is closed here, and
                                // no signature is drawn.
                                ms.Close();
                                //电子签名图像出错
                                strTitle = Program.GetMessage("msg_Common_PrintData_DigitErroe", "BXD");
                                if (strTitle == "Not Found" || strTitle == "") strTitle = "电子签名图像出错";
                                // MessageBox.Show is modal, so building pauses until the box is
                                // closed and then goes on with the rest of the form.
                                MessageBox.Show(strTitle + ex.Message);
                            }
                        }
                        
                        // Removing the row keeps the sign-off loop below from drawing this
                        // approver a second time. It also lowers Rows.Count, and the loop takes
                        // its count k only afterwards.
                        PerDt.Rows.Remove(FinalRow); 
                    }
                    
                    
                    // x 720 is the right edge of the 640-wide table; y moves one row down to 149,
                    // the top of the table.
                    this.xPosition = this.xStart + 640;
                    this.yPosition += this.rowHeight;
                    //明细文件头
                    strTitle = Program.GetMessage("msg_Common_PrintData_WithBill", "BXD");
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "附单据    张";
                    // The vertical attachment note is 20 wide and (RowNum-4)*rowHeight = 8*23 =
                    // 184 tall, rotated by 90 degrees beside the table.
                    Header = Header + "<textarea x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' width='20' height='" + (RowNum - 4) * this.rowHeight + "' align='center' valign='top' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White' direction='virtical' rotate='90'>" + strTitle + "</textarea>";
                    this.xPosition = this.xStart;
                    // The three column widths, 180 + 140 + 320, add up to the 640 used for the
                    // titles; the footer's 180 + 460 keeps the same total.
                    Header = Header + "<table x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' border ='1' bordercolor='Black'>";
                    HeaderRow = "<tablehead>";
                    HeaderRow = HeaderRow + "<tr height='" + this.rowHeight + "'>";
                    //表头费用名称
                    strTitle = Program.GetMessage("txt_BXD_BXD_FrmEdit_FrmEdit_c1FlexGrid1_费用名称", "BXD");
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "费用名称";
                    HeaderRow = HeaderRow + "<td width='180' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
                    //金额
                    strTitle = Program.GetMessage("txt_BXD_BXD_FrmEdit_FrmEdit_c1FlexGrid1_金额", "BXD");
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "金额";
                    HeaderRow = HeaderRow + "<td width='140' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
                    //报销事由
                    strTitle = Program.GetMessage("msg_Common_PrintData_BXDReason", "BXD");
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "报销事由";
                    HeaderRow = HeaderRow + "<td width='320' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
                    HeaderRow = HeaderRow + "</tr>";
                    HeaderRow = HeaderRow + "</tablehead>";
                    #endregion

                    #region 明细体数据

                    BodyRow = BodyRow + "<tablebody>";
                    string cFeeName, cReason;
                    string strReason;
                    decimal iMoney;
                    // Each detail row becomes one table row. NULL columns print as a single space
                    // so no cell is empty, and amounts use MoneyFormat without the currency sign.
                    for (i = 0; i < k; i++)
                    {
                        //明细内容
                        cFeeName = " ";
                        iMoney = 0.00M;
                        cReason = " ";
                        if(!(bodydt.Rows[i]["cFeeName"] == null || object.Equals(bodydt.Rows[i]["cFeeName"],System.DBNull.Value)))
                            cFeeName = bodydt.Rows[i]["cFeeName"].ToString();
                        if(!(bodydt.Rows[i]["iMoney"] == null || object.Equals(bodydt.Rows[i]["iMoney"],System.DBNull.Value)))
                            iMoney = Decimal.Parse(bodydt.Rows[i]["iMoney"].ToString());
                        if(!(bodydt.Rows[i]["cReason"] == null || object.Equals(bodydt.Rows[i]["cReason"],System.DBNull.Value)))
                            cReason = bodydt.Rows[i]["cReason"].ToString();
                        BodyRow = BodyRow + "<tr height='" + this.rowHeight + "'>";
                        BodyRow = BodyRow + "<td width='180' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + cFeeName + "</td>";
                        BodyRow = BodyRow + "<td width='140' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + this.MoneyFormat(iMoney, false) + "</td>";
                        BodyRow = BodyRow + "<td width='320' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + cReason + "</td>";
                        BodyRow = BodyRow + "</tr>";
                    }

                    // Pads the body to RowNum-6 = 6 rows: with 2 detail rows, 4 blank rows follow;
                    // with 6 or more detail rows the count is zero or negative and no blank row is
                    // added.
                    for (i = 0; i < RowNum - 4 - k-2; i++)
                    {
                        BodyRow = BodyRow + "<tr height='" + this.rowHeight + "'>";
                        BodyRow = BodyRow + "<td width='180' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'> </td>";
                        BodyRow = BodyRow + "<td width='140' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'> </td>";
                        BodyRow = BodyRow + "<td width='320' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'> </td>";
                        BodyRow = BodyRow + "</tr>";
                    }

                    BodyRow = BodyRow + "</tablebody>";

                    //合计
                    strReason = ConvertToChineseMoney(iOderSum) + "  " + this.MoneyFormat(iOderSum,true);

                    // FootRow holds the total row and also the </table> tag, so it must be
                    // appended after BodyRow.
                    FootRow = FootRow + "<tablefoot>";
                    FootRow = FootRow + "<tr height='" + this.rowHeight + "'>";
                    //合计
                    strTitle = Program.GetMessage("msg_Common_PrintData_TotalMoney", "BXD");
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "合计(大写)";
                    FootRow = FootRow + "<td width='180' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
                    FootRow = FootRow + "<td width='460' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + strReason + "</td>";
                    FootRow = FootRow + "</tr>";
                    FootRow = FootRow + "</tablefoot>";
                    FootRow = FootRow + "</table>";

                    // Footer trace: with 3 detail rows y = 80 + 11*23 + 5 = 338, and with 8 rows y
                    // = 80 + 13*23 + 5 = 384. Both are 5 below the table bottom, which is 149 +
                    // header 23 + body rows + total 23 (e.g. 149 + 23 + 6*23 + 23 = 333).
                    this.xPosition = this.xStart;
                    // The footer line is at row RowNum-1 below yStart plus 5, moved down by each
                    // detail row beyond the RowNum-6 that the table is padded to.
                    this.yPosition = this.yStart + (RowNum - 1 + Math.Max(0, k - (RowNum - 6))) * this.rowHeight + 5;
                    //单尾
                    strTitle = Program.GetMessage("msg_Common_PrintData_Billor", "BXD");
                    // The sign-off labels start at x 80, the claimant's name at 325, the approver
                    // label at 415, and the approver signatures from 470 rightward.
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "会计:      出纳:      报销人:";
                    FootRow2 = FootRow2 + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false'>" + strTitle + "</text>";
                    this.xPosition += 245;
                    FootRow2 = FootRow2 + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false'>" + this.cPersonName + "</text>";
                    this.xPosition += 90;
                    strTitle = Program.GetMessage("msg_Common_PrintData_Approval", "BXD");
                    if (strTitle == "Not Found" || strTitle == "") strTitle = "审批人:";
                    FootRow2 = FootRow2 + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false'>" + strTitle + "</text>";
                    this.xPosition += 55;
                    //审批人
                    
                    
                    //TableRow
                    if (PerDt != null && PerDt.Rows.Count > 0)
                    {
                        // Perlist holds the sysPerID of each approver row handled so far, in
                        // order. Only the last entry is compared, so a person listed twice in a
                        // row is skipped, but printed again after someone else.
                        ArrayList Perlist = new ArrayList();
                        imgWidth = 0;
                        imgHeight = 0;
                        // k now counts the approver rows left after the last-finished row was
                        // removed above.
                        k = PerDt.Rows.Count;
                        for (i = 0; i < k; i++)
                        {
                            string ext = "";
                            string sysPerID = "";
                            string Base64Digit = "";
                            string cPerName = "";
                            imgWidth = imgHeight = 0;
                            byte[] bytDigit = null;
                            if (!(PerDt.Rows[i]["sysPerID"] == null || object.Equals(PerDt.Rows[i]["sysPerID"], System.DBNull.Value))) sysPerID = PerDt.Rows[i]["sysPerID"].ToString();
                            if (!(PerDt.Rows[i]["cPerName"] == null || object.Equals(PerDt.Rows[i]["cPerName"], System.DBNull.Value))) cPerName = PerDt.Rows[i]["cPerName"].ToString();
                            if (!(PerDt.Rows[i]["imgDigit"] == null || object.Equals(PerDt.Rows[i]["imgDigit"], System.DBNull.Value))) bytDigit = (byte[])PerDt.Rows[i]["imgDigit"];
                            //有两个人一样
                            if (Perlist.Count > 0)
                            {
                                // A skipped row is not added to Perlist and does not move the
                                // cursor.
                                if (Perlist[Perlist.Count - 1].ToString() == sysPerID) continue;
                            }
                            if (bytDigit == null)
                            {
                                if (cPerName.Trim() != "")
                                {
                                    FootRow2 = FootRow2 + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false'>" + cPerName + "</text>";
                                    
                                    // A name without an image takes a fixed 55 units of width. A
                                    // row with neither image nor name moves the cursor by 0 but is
                                    // still recorded in Perlist.
                                    imgWidth = 55;
                                }
                            }
                            else
                            {
                                //电子签名要压缩
                                System.IO.MemoryStream ms = null;
                                try
                                {
                                    ms = new System.IO.MemoryStream(bytDigit);
                                    ms.Position = 0;
                                    Image img = System.Drawing.Image.FromStream(ms);
                                    imgWidth = img.Width;
                                    imgHeight = img.Height;
                                    img.Dispose();
                                    Base64Digit = System.Convert.ToBase64String(bytDigit, 0, bytDigit.Length);
                                    ms.Close();
                                    ext = "jpg";
                                    imgWidth = imgWidth * iDigitHeight / imgHeight;
                                    imgHeight = iDigitHeight;
                                    // Here the image sits on the sign-off line's y, unlike the
                                    // header image, and the cursor then moves right by its scaled
                                    // width.
                                    FootRow2 = FootRow2 + "<image ext='" + ext + "' x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' width='" + imgWidth.ToString() + "' height='" + imgHeight.ToString() + "'>" + Base64Digit + "</image>";
                                }
                                catch (Exception ex)
                                {
                                    ms.Close();
                                    //电子签名图像出错
                                    strTitle = Program.GetMessage("msg_Common_PrintData_DigitErroe", "BXD");
                                    if (strTitle == "Not Found" || strTitle == "") strTitle = "电子签名图像出错。";
                                    MessageBox.Show(strTitle + ex.Message);
                                }
                            }
                            Perlist.Add(sysPerID);
                            this.xPosition +=  imgWidth;
                        }
                    }
                    #endregion

                    // This order gives well-formed nesting: Header ends with <table>, HeaderRow
                    // and BodyRow fill it, FootRow closes it, and FootRow2's texts and images
                    // follow outside the table.
                    TableRow = Header;
                    TableRow += HeaderRow;
                    TableRow += BodyRow;
                    TableRow += FootRow;
                    TableRow += FootRow2;
                    
                    prrstr += TableRow;
                }
                prrstr += "</reporttable>";
                return prrstr;
            }
            catch (Exception err)
            {
                // The caught exception is thrown on to the caller, and no markup is returned in
                // that case.
                throw err;
            }
		}
        #endregion

		#endregion


		#region 付款申请表
        #region 取报销单付款申请数据
        /// <summary>
        /// 取报销单付款申请数据
        /// </summary>
        /// <param name="OrderID">单据ID</param>
        /// <returns></returns>
        public string GetFKDData(Decimal OrderID)
        {
			//主表数据读取查询
            string strMainSql = "SELECT convert(varchar(10),BXA82,20) [dFK],BXA18 [cCompName],[BXA81] [cPersonCode],[BXA08] [iApplyMoney],[BXA22] [cPayMode] from [GDLBXA] where isnull([BXA90],0)=0 and [BXA01]=" + OrderID;
            //字表数据读取查询
			string strBodySql="select * from GDLBXB where isnull([BXB90],0)=0 and [BXB02]=" + OrderID;
            // The header query reads BXA82 as the payment date, BXA81 as the applicant code, BXA08
            // as the amount and BXA22 as the pay mode code. The detail query takes every column,
            // but only BXB12, BXB80 and BXB06 of the first row are used.
            DataTable hDt = Data.GetDataTable(strMainSql);
            DataTable bDt = Data.GetDataTable(strBodySql); 
            // Both a header row and at least one detail row are needed; otherwise an empty string
            // is returned before any field is set.
            if (hDt == null || hDt.Rows.Count == 0) return "";
            if (bDt == null || bDt.Rows.Count == 0) return "";

			//付款日期
			dFK = hDt.Rows[0]["dFK"].ToString().Trim();
            //公司名称
            #region 公司名称
            string strCorpName = "select [cDeptName] from [dbZhiBan].dbo.[sb_Department] where [cDeptCode]='001'";
            try
            {
                // Same company lookup as GetBXDData: a failing query leaves the company line
                // empty.
                strCorpName = Data.GetOneResult(strCorpName);
            }
            catch//不存在 系统参数表
            {
                strCorpName = "";
            }
            cCompName = strCorpName.Trim();
            #endregion
			//员工编码
			string cPersonCode=hDt.Rows[0]["cPersonCode"].ToString().Trim();
			//部门编码
			string cDeptCode="";
			try
			{
                // Same culture-to-column mapping as GetBXDData. Here sb_Department is read without
                // the [dbZhiBan].dbo prefix, and departments with cFeeType 'LB0005' are excluded.
                string rptLang = YCH.CommonClass.ModCommonVariable.g_CurrentCultureName.ToLower();
				if(rptLang == "zh-cn") rptLang = "cDeptName";
				// Single quotes in the code are doubled so the value stays inside its SQL string
				// literal.
				string strSql="select [cPerFeature28] as 部门编号,[cPerFeature2] as [员工姓名],(select top 1 ["+rptLang+"] from sb_Department where cDeptCode=[cPerFeature28] and [cFeeType]<>'LB0005') as [隶属部门] from sb_Person where [cPerFeature1]='"+cPersonCode.Replace("'", "''")+"'";
				DataTable dt = Data.GetDataTable(strSql);
				// This return inside the try leaves the whole method with an empty string when the
				// applicant is not found.
				if(dt==null || dt.Rows.Count <= 0) return "";		
				cDeptCode=dt.Rows[0]["部门编号"].ToString().Trim();
                cDeptName = dt.Rows[0]["隶属部门"].ToString().Trim();
                cPersonName = dt.Rows[0]["员工姓名"].ToString().Trim();
			}
			catch(Exception err)
			{
                // On an exception the message is shown and the form is still built; cDeptName and
                // cPersonName then keep whatever an earlier call left in them.
                string strMsgboxValue = Program.GetMessage("msg_Common_PrintData_QueryBillor", "BXD");
                if (strMsgboxValue == "Not Found" || strMsgboxValue == "") strMsgboxValue = "查询申请人信息出错。";
                MessageBox.Show(strMsgboxValue + err.Message);
			}
			//付款方式
			cPayMode=hDt.Rows[0]["cPayMode"].ToString().Trim();
            //支票
            string strPayMode_Bill = Program.GetMessage("msg_PayMode_Bill", "BXD");
            if (strPayMode_Bill == "Not Found" || strPayMode_Bill == "") strPayMode_Bill = "支票";
            //现金
            string strPayMode_Cash = Program.GetMessage("msg_PayMode_Cash", "BXD");
            if (strPayMode_Cash == "Not Found" || strPayMode_Cash == "") strPayMode_Cash = "现金";
            //汇票
            string strPayMode_MO = Program.GetMessage("msg_PayMode_MO", "BXD");
            if (strPayMode_MO == "Not Found" || strPayMode_MO == "") strPayMode_MO = "汇票";
            //电子转账
            string strPayMode_ET = Program.GetMessage("msg_PayMode_ET", "BXD");
            if (strPayMode_ET == "Not Found" || strPayMode_ET == "") strPayMode_ET = "电子转账";
			// Pay mode codes "1" to "4" are replaced by their localized labels; any other stored
			// value, including an empty one, is printed as it is.
			if(cPayMode=="1")
			{
                cPayMode = strPayMode_Bill;
			}
			else if(cPayMode=="2")
			{
                cPayMode = strPayMode_Cash;
			}
			else if(cPayMode=="3")
			{
                cPayMode = strPayMode_MO;
			}
			else if(cPayMode=="4")
			{
                cPayMode = strPayMode_ET;
			}
			//申请金额
			if(!(hDt.Rows[0]["iApplyMoney"] == null || object.Equals(hDt.Rows[0]["iApplyMoney"],System.DBNull.Value)))
				iApplyMoney=Decimal.Parse(hDt.Rows[0]["iApplyMoney"].ToString());
			//申请事由
			cApplyReason=bDt.Rows[0]["BXB12"].ToString().Trim();
			//收款单位全称
			cGatherComp=bDt.Rows[0]["BXB80"].ToString().Trim();
			//开户行及账号
			cAccount=bDt.Rows[0]["BXB06"].ToString().Trim();
			
              #region 付款申请头

            // Same assembly as GetBXDData: Head(), then the reporttable from FKDTableRow, then the
            // closing root tag.
            string prrXML = this.Head();

            #region 表格行

            prrXML += this.FKDTableRow(OrderID);
            
            #endregion

            #endregion
            prrXML += "</root>";

            return prrXML;
		}
        #endregion

        #region 表格行
        /// <summary>
        /// 表格行
        /// </summary>
        /// <param name="OrderID">单据ID</param>
        /// <returns></returns>
        private string FKDTableRow(Decimal OrderID)
		{
			//行数
			int RowNum = 10;
			// RowNum 10 only places the sign-off line here, since the table has a fixed set of
			// rows. j stays 0, and k serves only as the approver count.
			int i,j,k;
			//头和尾
			string prrstr="<reporttable>";
			string Header="";
			string BodyRow="",FootRow="",FootRow2="",TableRow="";

			#region 表头设置

            // Same header trace as the reimbursement form: company line at y 70, title at 93,
            // empty texts at 80 and 103, then the payment date at x 80, y 126 with no label.
            yPosition = yStart;

            this.xPosition = this.xStart;
            j = 0;

            this.yPosition -= 10;
            //标题
            Header = Header + "<textarea x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' width='640' height='30' align='center' valign='top' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false' bgcolor='White'>" + this.cCompName + "</textarea>";
            this.yPosition += this.rowHeight;
            string strTitle = Program.GetMessage("msg_Common_PrintData_FKApply", "BXD");
            if (strTitle == "Not Found" || strTitle == "") strTitle = "付款申请单";
            Header = Header + "<textarea x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' width='640' height='30' align='center' valign='top' fontname='宋体' fontsize='16' fontcolor='Black' b='true' i='false' u='false' bgcolor='White'>" + strTitle + "</textarea>";
            this.yPosition = this.yStart + j * this.rowHeight;
            //设置单头
            Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false' />";
            this.yPosition += this.rowHeight;
            Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false' />";
            this.yPosition += this.rowHeight;
            Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false'>" + this.dFK + "</text>";
            // The last approver goes at the fixed x 540 on the date line: as a name at y 126, or
            // as an image at y 70.
            this.xPosition = 540;
            //要打印人员列表
            string PerSql = "\r\n"
                + "select\r\n"
                + "	A.[iStep],\r\n"
                + "	C.[imgDigit],\r\n"
                + "    A.[sysPerID],\r\n"
                + "	A.[cPerName],\r\n"
                + "    A.[dFinished]\r\n"
                + "from [oo_StepState] A LEFT JOIN [sb_Person] B ON A.[sysPerID]=B.[cPerFeature1] INNER JOIN [sb_User] C on C.[iPerCode]=B.[sysPerID]\r\n"
                + "where A.[bFinished]=1 and A.[sysFlStID]=(select [BXA04] from [GDLBXA] where [BXA01]=" + OrderID + ")\r\n"
                + "order by [iStep],[dFinished]\r\n";
            // Same approval query as in TableRow; the last-finished row is drawn here and removed,
            // and the remaining rows go on the sign-off line.
            DataTable PerDt = Data.GetDataTable(PerSql);
            int imgWidth = 0;
            int imgHeight = 0;
            if (PerDt != null && PerDt.Rows.Count > 0)
            {
                DataRow FinalRow = PerDt.Select("1=1", "dFinished desc")[0];
                string ext = "";
                string sysPerID = "";
                string Base64Digit = "";
                string cPerName = "";
                imgWidth = imgHeight = 0;
                byte[] bytDigit = null;
                if (!(FinalRow["sysPerID"] == null || object.Equals(FinalRow["sysPerID"],System.DBNull.Value))) sysPerID = FinalRow["sysPerID"].ToString();
                if (!(FinalRow["cPerName"] == null || object.Equals(FinalRow["cPerName"],System.DBNull.Value))) cPerName = FinalRow["cPerName"].ToString();
                if (!(FinalRow["imgDigit"] == null || object.Equals(FinalRow["imgDigit"],System.DBNull.Value))) bytDigit = (byte[])FinalRow["imgDigit"];
                if (bytDigit == null)
                {
                    Header = Header + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false'>" + cPerName + "</text>";
                }
                else
                {
                    //电子签名要压缩
                    System.IO.MemoryStream ms = null;
                    try
                    {
                        ms = new System.IO.MemoryStream(bytDigit);
                        ms.Position = 0;
                        Image img = System.Drawing.Image.FromStream(ms);
                        imgWidth = img.Width;
                        imgHeight = img.Height;
                        img.Dispose();
                        Base64Digit = System.Convert.ToBase64String(bytDigit, 0, bytDigit.Length);
                        ms.Close();
                        ext = "jpg";
                        imgWidth = imgWidth * iDigitHeight / imgHeight;
                        imgHeight = iDigitHeight;
                        Header = Header + "<image x='" + this.xPosition.ToString() + "' y='" + (this.yStart - 10).ToString() + "' width='" + imgWidth.ToString() + "' height='" + imgHeight.ToString() + "' ext='" + ext + "'>" + Base64Digit + "</image>";
                    }
                    catch (Exception ex)
                    {
                        ms.Close();
                        //电子签名图像出错
                        strTitle = Program.GetMessage("msg_Common_PrintData_DigitErroe", "BXD");
                        if (strTitle == "Not Found" || strTitle == "") strTitle = "电子签名图像出错。";
                        MessageBox.Show(strTitle + ex.Message);
                    }
                }

                PerDt.Rows.Remove(FinalRow);
            }

            // The table starts at x 80, y 149 and has a fixed layout of five rows.
            this.xPosition = this.xStart;
            this.yPosition += this.rowHeight;
            //明细文件头
            Header = Header + "<table x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' border ='1' bordercolor='Black' width='640'>";
            // All rows go in <tablebody>, with no <tablehead>. Each row's cell widths add up to
            // 640: 90+120+90+140+90+110, 90+550, and 210+430.
            BodyRow = BodyRow + "<tablebody>";
            BodyRow = BodyRow + "<tr height='" + this.rowHeight + "'>";
            //表头申请人
            strTitle = Program.GetMessage("msg_Common_PrintData_Applyor", "BXD");
            if (strTitle == "Not Found" || strTitle == "") strTitle = "申请人";
            BodyRow = BodyRow + "<td width='90' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
            BodyRow = BodyRow + "<td width='120' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + this.cPersonName + "</td>";
            strTitle = Program.GetMessage("msg_Common_PrintData_Dept", "BXD");
            if (strTitle == "Not Found" || strTitle == "") strTitle = "部门";
            BodyRow = BodyRow + "<td width='90' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
            BodyRow = BodyRow + "<td width='140' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + cDeptName + "</td>";
            
            strTitle = Program.GetMessage("msg_Common_PrintData_PayMode", "BXD");
            if (strTitle == "Not Found" || strTitle == "") strTitle = "付款方式";
            BodyRow = BodyRow + "<td width='90' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
            BodyRow = BodyRow + "<td width='110' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + cPayMode + "</td>";
            BodyRow = BodyRow + "</tr>";
            BodyRow = BodyRow + "<tr height='" + this.rowHeight + "'>";
            //表头申请金额
            strTitle = Program.GetMessage("msg_Common_PrintData_ApplyMoney", "BXD");
            if (strTitle == "Not Found" || strTitle == "") strTitle = "申请金额";
            BodyRow = BodyRow + "<td width='90' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
            // Example: an applied amount of 1005 prints as "壹仟零伍元整  ￥1005.00".
            string strRow = ConvertToChineseMoney(iApplyMoney) + "  " + this.MoneyFormat(iApplyMoney, true);
            BodyRow = BodyRow + "<td width='550' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + strRow + "</td>";
            BodyRow = BodyRow + "</tr>";
            // The reason row is twice the row height, 46, giving room for longer text.
            BodyRow = BodyRow + "<tr height='" + this.rowHeight * 2 + "'>";
            //表头申请事由
            strTitle = Program.GetMessage("msg_Common_PrintData_FKReason", "BXD");
            if (strTitle == "Not Found" || strTitle == "") strTitle = "申请事由";
            BodyRow = BodyRow + "<td width='90' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
            BodyRow = BodyRow + "<td width='550' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + cApplyReason + "</td>";
            BodyRow = BodyRow + "</tr>";
            BodyRow = BodyRow + "<tr height='" + this.rowHeight + "'>";
            //供应商全称
            strTitle = Program.GetMessage("msg_Common_PrintData_FKCustomer", "BXD");
            if (strTitle == "Not Found" || strTitle == "") strTitle = "收款单位全称";
            BodyRow = BodyRow + "<td width='210' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
            BodyRow = BodyRow + "<td width='430' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + cGatherComp + "</td>";
            BodyRow = BodyRow + "</tr>";
            BodyRow = BodyRow + "<tr height='" + this.rowHeight + "'>";
            //开户行及账号
            strTitle = Program.GetMessage("msg_Common_PrintData_BillID", "BXD");
            if (strTitle == "Not Found" || strTitle == "") strTitle = "开户行及账号";
            BodyRow = BodyRow + "<td width='210' align='center' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + strTitle + "</td>";
            BodyRow = BodyRow + "<td width='430' align='left' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false' bgcolor='White'>" + cAccount + "</td>";
            BodyRow = BodyRow + "</tr>";

            BodyRow = BodyRow + "</tablebody>";

            // FootRow only closes the table; the payment request has no total row.
            FootRow = FootRow + "</table>";

            this.xPosition = this.xStart;
            // The table is 4*23 + 46 = 138 tall from y 149 and ends at 287; the sign-off line at
            // 80 + 9*23 + 5 = 292 is 5 below it.
            this.yPosition = this.yStart + (RowNum - 1) * this.rowHeight + 5;
            //单尾
            strTitle = Program.GetMessage("msg_Common_PrintData_Billor", "BXD");
            // The key is the same one the reimbursement form uses, so when it resolves both forms
            // show the same label text; only the fallbacks differ.
            if (strTitle == "Not Found" || strTitle == "") strTitle = "会计:      出纳:      审批人:";
            FootRow2 = FootRow2 + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='true' i='false' u='false'>" + strTitle + "</text>";

            // Signatures start at x 325, after the label text.
            this.xPosition += 245;

            //TableRow
            if (PerDt != null && PerDt.Rows.Count > 0)
            {
                // Same approver loop as in TableRow: consecutive duplicates are skipped, names
                // take 55 units, and images take their scaled width.
                ArrayList Perlist = new ArrayList();
                imgWidth = 0;
                imgHeight = 0;
                k = PerDt.Rows.Count;
                for (i = 0; i < k; i++)
                {
                    string ext = "";
                    string sysPerID = "";
                    string Base64Digit = "";
                    string cPerName = "";
                    imgWidth = imgHeight = 0;
                    byte[] bytDigit = null;
                    if (!(PerDt.Rows[i]["sysPerID"] == null || object.Equals(PerDt.Rows[i]["sysPerID"], System.DBNull.Value))) sysPerID = PerDt.Rows[i]["sysPerID"].ToString();
                    if (!(PerDt.Rows[i]["cPerName"] == null || object.Equals(PerDt.Rows[i]["cPerName"], System.DBNull.Value))) cPerName = PerDt.Rows[i]["cPerName"].ToString();
                    if (!(PerDt.Rows[i]["imgDigit"] == null || object.Equals(PerDt.Rows[i]["imgDigit"], System.DBNull.Value))) bytDigit = (byte[])PerDt.Rows[i]["imgDigit"];
                    //有两个人一样
                    if (Perlist.Count > 0)
                    {
                        if (Perlist[Perlist.Count - 1].ToString() == sysPerID) continue;
                    }
                    if (bytDigit == null)
                    {
                        if (cPerName.Trim() != "")
                        {
                            FootRow2 = FootRow2 + "<text x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' fontname='宋体' fontsize='12' fontcolor='Black' b='false' i='false' u='false'>" + cPerName + "</text>";
                            imgWidth = 55;
                        }
                    }
                    else
                    {
                        //电子签名要压缩
                        System.IO.MemoryStream ms = null;
                        try
                        {
                            ms = new System.IO.MemoryStream(bytDigit);
                            ms.Position = 0;
                            Image img = System.Drawing.Image.FromStream(ms);
                            imgWidth = img.Width;
                            imgHeight = img.Height;
                            img.Dispose();
                            Base64Digit = System.Convert.ToBase64String(bytDigit, 0, bytDigit.Length);
                            ms.Close();
                            ext = "jpg";
                            imgWidth = imgWidth * iDigitHeight / imgHeight;
                            imgHeight = iDigitHeight;
                            FootRow2 = FootRow2 + "<image ext='" + ext + "' x='" + this.xPosition.ToString() + "' y='" + this.yPosition.ToString() + "' width='" + imgWidth.ToString() + "' height='" + imgHeight.ToString() + "'>" + Base64Digit + "</image>";
                        }
                        catch (Exception ex)
                        {
                            ms.Close();
                            //电子签名图像出错
                            strTitle = Program.GetMessage("msg_Common_PrintData_DigitErroe", "BXD");
                            if (strTitle == "Not Found" || strTitle == "") strTitle = "电子签名图像出错。";
                            MessageBox.Show(strTitle + ex.Message);
                        }
                    }
                    Perlist.Add(sysPerID);
                    this.xPosition += imgWidth;
                }
            }

            // The same join order as in TableRow keeps the rows inside <table>...</table> and the
            // sign-off line after it. This method has no try block, so exceptions reach
            // GetFKDData's caller directly.
            TableRow = Header;
            TableRow += BodyRow;
            TableRow += FootRow;
            TableRow += FootRow2;
            #endregion

            prrstr += TableRow;

            prrstr += "</reporttable>";
            return prrstr;
		}
        #endregion
        #region 更新单据打印次数
        /// <summary>
        /// 更新单据打印次数
        /// </summary>
        /// <param name="OrderID">单据ID</param>
        /// <returns></returns>
        public bool SaveFKDPrintTime(Decimal OrderID)
        {
            // Increments the same BXA21 counter as SaveBXDPrintTime. The test here is [BXA90]=0
            // without isnull, so a row whose BXA90 is NULL is not matched and its count stays
            // unchanged.
            string strSQL = "UPDATE [GDLBXA] set [BXA21]=isnull([BXA21],0)+1 where [BXA90]=0 and [BXA01]=" + OrderID;
            return Data.ExecuteNoneQuery(strSQL);
        }
        #endregion
		#endregion


        #region 头部
        /// <summary>
        /// 头部
        /// </summary>
        /// <returns></returns>
        private string Head()
        {
            // Only <pagesetting> is closed here; <root> stays open for the caller, which appends
            // <reporttable> and then </root>. The paper is given as A4 with portrait dimensions,
            // 210 by 297, with the separate landscape flag set and 10 on each margin.
            string strhead = "<?xml version='1.0' encoding='gb2312' ?>";
            strhead += "<root>";
            strhead += "<pagesetting>";
            strhead += "<landscape>true</landscape>";
            strhead += "<paperkind>A4</paperkind>";
            strhead += "<paperwidth>210</paperwidth>";
            strhead += "<paperheight>297</paperheight>";
            strhead += "<pageleft>10</pageleft>";
            strhead += "<pageright>10</pageright>";
            strhead += "<pagetop>10</pagetop>";
            strhead += "<pagebottom>10</pagebottom>";
            // The row height comes from the rowHeight field, the same 23 used for every layout
            // step.
            strhead += "<rowheight>" + this.rowHeight.ToString() + "</rowheight>";
            strhead += "</pagesetting>";

            return strhead;
        }
        #endregion

        #region 金额格式化
        /// <summary>
        /// 金额格式化
        /// </summary>
        /// <param name="num"></param>
        /// <param name="money"></param>
        /// <returns></returns>
        public string MoneyFormat(decimal num, bool money)
        {
            string str;
            int dotPosition, numAllLength;
            string firstHead;
            string digit;

            // money selects the ￥ prefix: the detail cells pass false and the totals pass true.
            if (money == true)
                firstHead = "￥";
            else
                firstHead = "";
            // Zero in any scale, such as 0.000, equals 0 and short-cuts to "0.00".
            if (num == 0)
                return firstHead + "0.00";

            // This works on the invariant decimal text, so the result follows the stored scale and
            // always has "." as its separator, whatever the current culture.
            str = num.ToString(System.Globalization.CultureInfo.InvariantCulture);
            numAllLength = str.Length;
            // A value without a dot, such as 15, falls through to the end and becomes "15.00".
            dotPosition = str.IndexOf(".", 0);
            if (dotPosition > 0)
            {
                digit = str.Substring(dotPosition + 1, numAllLength - dotPosition - 1);
                if (digit.Length > 2) //小数位大于2位数
                {
                    // Only the third decimal decides: 12.345 rounds up to 12.35, 12.3449 is cut to
                    // 12.34, and 12.3451 goes to 12.35, because later digits are never looked at.
                    string temp = digit.Substring(2, 1);
                    if (int.Parse(temp) >= 5)//判断进位,>=5 逢5进位 不是 四舍五入
                    {
                        //不从1开始计数
                        temp = str.Substring(0, dotPosition)+digit.Substring(0,2);//dotPosition 是小数点索引
                        // int.Parse limits this carry path to about 21,474,836.47; a larger amount
                        // with three or more decimals throws OverflowException. Integer parts
                        // below 1 get their leading zero back ("0"+"05" → 6 → "006" → "0.06").
                        temp = (int.Parse(temp) + 1).ToString().PadLeft(3, '0');
                        numAllLength = temp.Length;
                        // The last two digits go back after a new dot: "1235" becomes "12.35".
                        str = temp.Substring(0, numAllLength-2) + "." + temp.Substring(numAllLength - 2, 2);
                        return firstHead + str;
                    }
                    // With a third decimal below 5, the integer part, the dot and two decimals are
                    // kept, e.g. 7.1249 gives 7.12.
                    return firstHead + str.Substring(0, dotPosition+3);
                }
                else
                {
                    // One or two decimals are brought to two: 5.1 gives 5.10, and 5.10 stays as it
                    // is.
                    if (numAllLength == dotPosition + 1) //小数点是最后一位
                        return firstHead + str + "00";
                    else if (digit.Length == 2)
                        return firstHead + str;
                    else
                        return firstHead + str + "0";
                }
            }

            return firstHead + str + ".00";

        }
        /// <summary>
        /// 数字转换为中文大写形式。
        /// </summary>
        /// <param name="num">数字</param>
        /// <returns>数字对应的中文大写形式。</returns>
        public static string ConvertToChineseMoney(decimal num)
        {
            // strUnit maps a digit to its uppercase character by index, so digit 3 selects the
            // fourth character.
            string strUnit = "零壹贰叁肆伍陆柒捌玖";
            // iUnit lists the place units for up to 15 digits of cents, highest first. It is cut
            // from the left so that its last character, 分, lines up with the last digit.
            string iUnit = "万仟佰拾亿仟佰拾万仟佰拾元角分";
            string realNum = "";
            string num2 = "";
            string numResult = "";
            string numWord = "";
            string unitWord = "";
            int posInUTemp = 0;
            int numLength;

            // The sign is dropped and the amount is rounded to cents. Math.Round on a decimal
            // rounds half to even by default, so 0.125 becomes 0.12 and 0.135 becomes 0.14.
            num = Math.Round(Math.Abs(num), 2);
            //以分为单位
            num2 = ((long)(num * 100)).ToString();
            numLength = num2.Length;
            // More than 15 digits, that is 10 trillion yuan or more, returns a message string in
            // place of an amount.
            if (numLength > 15)
            {
                return "位数过大，无法转换！";
            }
            //中文字母求位
            iUnit = iUnit.Substring(15 - numLength);
            for (int i = 0; i < numLength; i++)
            {
                //切割单文字
                realNum = num2.Substring(i, 1);

                int realNumNumber = System.Convert.ToInt32(realNum);

                // Positions numLength-3, -7, -11 and -15 are the 元, 万, 亿 and top 万 places. Zeros
                // there are handled apart, because the unit may still have to be written.
                if (i != numLength - 3 && i != numLength - 7 && i != numLength - 11 && i != numLength - 15)
                {
                    // An ordinary zero writes nothing and counts a pending zero in posInUTemp. The
                    // next non-zero digit then writes one 零 in front of itself, e.g. 1005 yuan
                    // gives 壹仟零伍元整.
                    if (realNum == "0")
                    {
                        numWord = "";
                        unitWord = "";
                        posInUTemp++;
                    }
                    else
                    {
                        if (realNum != "0" && posInUTemp != 0)
                        {
                            numWord = "零" + strUnit.Substring(realNumNumber, 1);
                            unitWord = iUnit.Substring(i, 1);
                            posInUTemp = 0;
                        }
                        else
                        {
                            numWord = strUnit.Substring(realNumNumber, 1);
                            unitWord = iUnit.Substring(i, 1);
                            posInUTemp = 0;
                        }
                    }
                }
                else
                {
                    if (realNum != "0" && posInUTemp != 0)
                    {
                        numWord = "零" + strUnit.Substring(realNumNumber, 1);
                        unitWord = iUnit.Substring(i, 1);
                        posInUTemp = 0;
                    }
                    else if (realNum != "0" && posInUTemp == 0)
                    {
                        //有数字，posInUTemp=0
                        numWord = strUnit.Substring(realNumNumber, 1);
                        unitWord = iUnit.Substring(i, 1);
                        posInUTemp = 0;
                    }
                    else if (realNum == "0" && posInUTemp >= 3)
                    {
                        numWord = "";
                        unitWord = "";
                        posInUTemp++;
                    }
                    else
                    {
                        // With fewer pending zeros, a number under 11 digits gets the unit written
                        // without a digit, as with 万 in 壹拾万元整; at 11 digits or more only the digit
                        // word is cleared.
                        if (numLength >= 11)
                        {
                            numWord = "";
                            posInUTemp++;
                        }
                        else
                        {
                            numWord = "";
                            unitWord = iUnit.Substring(i, 1);
                            posInUTemp++;
                        }
                    }
                }
                // At the 元 and 亿 places the unit is set regardless of the branch taken above, even
                // when that branch cleared it.
                if (i == numLength - 11 || i == numLength - 3)
                {
                    //如果到达亿或元位，添加此单位
                    unitWord = iUnit.Substring(i, 1);
                }
                numResult = numResult + numWord + unitWord;
                // A last digit of zero adds 整: 1.5 gives 壹元伍角整, while 1.55 ends in 伍分 with no 整.
                if (i == numLength - 1 && realNum == "0")
                {
                    numResult = numResult + '整';
                }
            }
            if (num == 0)
            {
                // Zero alone would produce only 整, so it is replaced as a whole. Amounts under one
                // yuan carry no 元: 0.5 gives 伍角整.
                numResult = "零元整";
            }
            return numResult;
        }
        #endregion
        #region OA网址
        /// <summary>
        /// OA网址
        /// </summary>
        public static string ServiceIP
        {
            get
            {
                // The getter either returns the stored value or throws: a failing lookup becomes
                // an empty string, and an empty string raises the exception below. Nothing is
                // cached, so each get runs the query again.
                string strValue = "";
                try
                {
					// Reads the row whose 参数名称 is '1001' from [参数表]; the two properties below read
					// [系统参数] by ID instead.
					strValue=Data.GetOneResult("select [参数] from [dbZhiBan].dbo.[参数表] where [参数名称] = '1001'");
                }
                catch//不存在 系统参数表
                {
                    strValue = "";
                }
                if (strValue == "") throw new Exception("总公司OA系统的IP地址未设置");
                return strValue;
            }
        }
        #endregion
        #region OA用户名
        /// <summary>
        /// OA用户名
        /// </summary>
        public static string ServiveUser
        {
            get
            {
                // Same pattern as ServiceIP: the [参数值] of ID 15, with an exception on an empty
                // result.
                string sql = "select [参数值] from [dbZhiBan].dbo.[系统参数] where [ID]=15";
                string strValue = "";
                try
                {
                    strValue = Data.GetOneResult(sql);
                }
                catch//不存在 系统参数表
                {
                    strValue = "";
                }
				if(strValue=="") throw new Exception("总公司OA系统的用户名未设置");
				return strValue;
            }
        }
        #endregion
        #region OA密码
        /// <summary>
        /// OA密码
        /// </summary>
        public static string ServivePwd
        {
            get
            {
                // Same pattern again with ID 16; the value is returned exactly as stored.
                string sql = "select [参数值] from [dbZhiBan].dbo.[系统参数] where [ID]=16";
                string strValue = "";
                try
                {
                    strValue = Data.GetOneResult(sql);
                }
                catch//不存在 系统参数表
                {
                    strValue = "";
                }
                if (strValue == "") throw new Exception("总公司OA系统的密码未设置");
                return strValue;
            }
        }
        #endregion

	}
}
