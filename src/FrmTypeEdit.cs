/*
 * A dialog for adding or editing one sb_FlowType category: company, code, name, an amount range
 * and a memo. On load it offers a single company and, when TypeID is set, reads that row into the
 * fields. Saving rejects a duplicate code or name within the same iType and any non-numeric
 * amount. It then inserts or updates the row and pushes it to a remote sync service, storing the
 * returned key in ForeignID. TypeID is the shared state: empty means the next save inserts, and a
 * successful insert fills it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using YCH.CommonClass;
using HD.RemotePrint;
using System.Net;

namespace BXD
{
    public class FrmTypeEdit : ZhiBanCommon.Form
    {
        private System.Windows.Forms.Label lblCompName;
        private System.Windows.Forms.Label lblCode;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblrange;
        private System.Windows.Forms.ComboBox cmbCompName;
        private System.Windows.Forms.TextBox txtCode;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.TextBox txtrange;
        private System.Windows.Forms.Button btnSaveContinue;
        private System.Windows.Forms.Button btnSaveexit;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblTotalRange;
        private System.Windows.Forms.Label lblMinValue;
        private System.Windows.Forms.TextBox txtMinValue;
        private System.Windows.Forms.Label lblYuan;
        private System.Windows.Forms.Label lblMaxValue;
        private System.Windows.Forms.TextBox txtMaxValue;
        private System.Windows.Forms.Label lblYUan2;

		/// <summary> 
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Key of the row being edited. It is public so it can be set before the form loads; empty
		/// means a new row.
		/// </summary>
		public string TypeID=string.Empty;
		/// <summary>
		/// Written to iType on insert and used to limit the duplicate check to rows of the same
		/// iType. An update never changes it.
		/// </summary>
		public string TypeNumber=string.Empty;
		

		public FrmTypeEdit()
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
		private static FrmTypeEdit defInstance;
		/// <summary>
		/// Returns the cached form, or a new one when there is none or the last one was disposed. A
		/// form reopened after Close therefore starts with an empty TypeID.
		/// </summary>
		public static FrmTypeEdit DefInstance
		{
			get
			{
				if (defInstance == null || defInstance.IsDisposed)
					defInstance = new FrmTypeEdit();
				return defInstance;
			}
		}


		#region Windows 窗体设计器生成的代码
		private void InitializeComponent()
		{
			this.lblCompName = new System.Windows.Forms.Label();
			this.lblCode = new System.Windows.Forms.Label();
			this.lblName = new System.Windows.Forms.Label();
			this.lblrange = new System.Windows.Forms.Label();
			this.cmbCompName = new System.Windows.Forms.ComboBox();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.txtName = new System.Windows.Forms.TextBox();
			this.txtrange = new System.Windows.Forms.TextBox();
			this.btnSaveContinue = new System.Windows.Forms.Button();
			this.btnSaveexit = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblTotalRange = new System.Windows.Forms.Label();
			this.lblMinValue = new System.Windows.Forms.Label();
			this.txtMinValue = new System.Windows.Forms.TextBox();
			this.lblYuan = new System.Windows.Forms.Label();
			this.lblMaxValue = new System.Windows.Forms.Label();
			this.txtMaxValue = new System.Windows.Forms.TextBox();
			this.lblYUan2 = new System.Windows.Forms.Label();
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
			// lblCode
			// 
			this.lblCode.Location = new System.Drawing.Point(8, 44);
			this.lblCode.Name = "lblCode";
			this.lblCode.Size = new System.Drawing.Size(48, 23);
			this.lblCode.TabIndex = 1;
			this.lblCode.Text = "编  号";
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(8, 76);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(48, 23);
			this.lblName.TabIndex = 2;
			this.lblName.Text = "名  称";
			// 
			// lblrange
			// 
			this.lblrange.Location = new System.Drawing.Point(16, 148);
			this.lblrange.Name = "lblrange";
			this.lblrange.Size = new System.Drawing.Size(40, 16);
			this.lblrange.TabIndex = 3;
			this.lblrange.Text = "说 明";
			// 
			// cmbCompName
			// 
			this.cmbCompName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCompName.Location = new System.Drawing.Point(72, 8);
			this.cmbCompName.Name = "cmbCompName";
			this.cmbCompName.Size = new System.Drawing.Size(352, 20);
			this.cmbCompName.TabIndex = 4;
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(72, 40);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(352, 21);
			this.txtCode.TabIndex = 5;
			this.txtCode.Text = "";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(72, 72);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(352, 21);
			this.txtName.TabIndex = 6;
			this.txtName.Text = "";
			// 
			// txtrange
			// 
			this.txtrange.Location = new System.Drawing.Point(72, 144);
			this.txtrange.Name = "txtrange";
			this.txtrange.Size = new System.Drawing.Size(352, 21);
			this.txtrange.TabIndex = 7;
			this.txtrange.Text = "";
			// 
			// btnSaveContinue
			// 
			this.btnSaveContinue.Location = new System.Drawing.Point(32, 184);
			this.btnSaveContinue.Name = "btnSaveContinue";
			this.btnSaveContinue.TabIndex = 8;
			this.btnSaveContinue.Text = "保存继续";
			this.btnSaveContinue.Click += new System.EventHandler(this.btnSaveContinue_Click);
			// 
			// btnSaveexit
			// 
			this.btnSaveexit.Location = new System.Drawing.Point(176, 184);
			this.btnSaveexit.Name = "btnSaveexit";
			this.btnSaveexit.TabIndex = 9;
			this.btnSaveexit.Text = "保存退出";
			this.btnSaveexit.Click += new System.EventHandler(this.btnSaveexit_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(312, 184);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "取消";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblTotalRange
			// 
			this.lblTotalRange.Location = new System.Drawing.Point(8, 112);
			this.lblTotalRange.Name = "lblTotalRange";
			this.lblTotalRange.Size = new System.Drawing.Size(56, 23);
			this.lblTotalRange.TabIndex = 11;
			this.lblTotalRange.Text = "金额范围";
			// 
			// lblMinValue
			// 
			this.lblMinValue.Location = new System.Drawing.Point(72, 112);
			this.lblMinValue.Name = "lblMinValue";
			this.lblMinValue.Size = new System.Drawing.Size(96, 16);
			this.lblMinValue.TabIndex = 14;
			this.lblMinValue.Text = "大于或等于(>=)";
			// 
			// txtMinValue
			// 
			this.txtMinValue.Location = new System.Drawing.Point(160, 108);
			this.txtMinValue.Name = "txtMinValue";
			this.txtMinValue.Size = new System.Drawing.Size(72, 21);
			this.txtMinValue.TabIndex = 15;
			this.txtMinValue.Text = "";
			// 
			// lblYuan
			// 
			this.lblYuan.Location = new System.Drawing.Point(240, 112);
			this.lblYuan.Name = "lblYuan";
			this.lblYuan.Size = new System.Drawing.Size(32, 16);
			this.lblYuan.TabIndex = 16;
			this.lblYuan.Text = "元，";
			// 
			// lblMaxValue
			// 
			this.lblMaxValue.Location = new System.Drawing.Point(272, 112);
			this.lblMaxValue.Name = "lblMaxValue";
			this.lblMaxValue.Size = new System.Drawing.Size(48, 16);
			this.lblMaxValue.TabIndex = 17;
			this.lblMaxValue.Text = "小于(<)";
			// 
			// txtMaxValue
			// 
			this.txtMaxValue.Location = new System.Drawing.Point(328, 108);
			this.txtMaxValue.Name = "txtMaxValue";
			this.txtMaxValue.Size = new System.Drawing.Size(72, 21);
			this.txtMaxValue.TabIndex = 18;
			this.txtMaxValue.Text = "";
			// 
			// lblYUan2
			// 
			this.lblYUan2.Location = new System.Drawing.Point(408, 112);
			this.lblYUan2.Name = "lblYUan2";
			this.lblYUan2.Size = new System.Drawing.Size(24, 16);
			this.lblYUan2.TabIndex = 19;
			this.lblYUan2.Text = "元";
			// 
			// FrmTypeEdit
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(432, 222);
			this.Controls.Add(this.lblYUan2);
			this.Controls.Add(this.txtMaxValue);
			this.Controls.Add(this.lblMaxValue);
			this.Controls.Add(this.lblYuan);
			this.Controls.Add(this.txtMinValue);
			this.Controls.Add(this.lblMinValue);
			this.Controls.Add(this.lblTotalRange);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSaveexit);
			this.Controls.Add(this.btnSaveContinue);
			this.Controls.Add(this.txtrange);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.cmbCompName);
			this.Controls.Add(this.lblrange);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblCode);
			this.Controls.Add(this.lblCompName);
			this.MaximizeBox = false;
			this.Name = "FrmTypeEdit";
			this.Text = "类别编辑";
			this.Load += new System.EventHandler(this.FrmTypeEdit_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void FrmTypeEdit_Load(object sender, System.EventArgs e)
		{
			this.cmbCompName.Items.Clear();
            
			//此时的公司代码是与报销单的公司代码不一样
			//目前报销单的公司代码不是连接ERP公司的代码，同步服务器类别要求ERP的公司代码
			//这里设计就不灵活
			cmbCompName.Items.Add(Data.CompanyName);
			// The one item just added is selected, so a new category defaults to the current
			// company.
			cmbCompName.Text = cmbCompName.Items[0].ToString();

			//当TypeID不为空时，则读
			if(TypeID.Trim()!=string.Empty)
			{
				System.Data.DataTable dt=null;
				string strSqlTypeEdit="select [Company]as[公司],[cType2] as [编号],[cTypeName] as [名称],[iMinVal] as [最小值],[iMaxVal] as [最大值],[cMemo] as [说明] from sb_FlowType where sysTypeID='"+SqlText(TypeID)+"'";
				try
				{
					dt=Data.GetDataTable(strSqlTypeEdit);
				}
				catch(Exception error)
				{
					MessageBox.Show(error.ToString());
					return;
				}

				// With no matching row the fields stay empty while TypeID stays set, so a later
				// save takes the update path.
				if(dt==null||dt.Rows.Count==0) return;
				cmbCompName.Text=Data.ParseToString(dt.Rows[0]["公司"]);
				txtCode.Text=Data.ParseToString(dt.Rows[0]["编号"]);
				txtName.Text=Data.ParseToString(dt.Rows[0]["名称"]);
				txtMinValue.Text=Data.ParseToString(dt.Rows[0]["最小值"]);
				txtMaxValue.Text=Data.ParseToString(dt.Rows[0]["最大值"]);
				txtrange.Text=Data.ParseToString(dt.Rows[0]["说明"]);
			}  
			
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void btnSaveexit_Click(object sender, System.EventArgs e)
		{
			// The form closes only when save succeeds, so input survives a failed check.
			if(this.save()) this.Close();
		}

		private void btnSaveContinue_Click(object sender, System.EventArgs e)
		{
			if(this.save())
			{
				// Clearing TypeID makes the next save an insert. The company selection is kept for
				// the next entry.
				this.ClearTxt();
				this.TypeID=string.Empty;
			}
		}

		//SQL文本中的单引号转义
		private static string SqlText(string value)
		{
			// Doubles single quotes so the value stays inside a quoted SQL literal, for example
			// O'Neil becomes O''Neil. Null gives an empty string.
			return value==null ? "" : value.Replace("'","''");
		}

		//检查是否为数值
		private static bool IsNumber(string value)
		{
			decimal result;
			// Only a sign and a decimal point are allowed, with the invariant culture. So "-12.5"
			// passes, while "1,000", "1e3" and "" fail.
			return decimal.TryParse(value,
				System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
				System.Globalization.CultureInfo.InvariantCulture, out result);
		}

		//保存修改信息
		private bool save()
		{
			string strid=TypeID;
			// For an update the row's own key is excluded, so saving an unchanged code and name is
			// not flagged. For an insert "-1" is used so the query keeps the same shape.
			if(strid==string.Empty) strid="-1";
			string strReturn="";
			// A match on either the code or the name counts as a duplicate.
			strReturn="select 1 from sb_FlowType where (cType2 = '"+SqlText(txtCode.Text.Trim())+"' or cTypeName = '"+SqlText(txtName.Text.Trim())+"') and iType = '"+ SqlText(TypeNumber) +"' and sysTypeID <> '"+ SqlText(strid)+"'";
			
			strReturn=Data.GetOneResult(strReturn);
			
			//检查类别是否存在，如存在提示出错
			if(strReturn=="1")
			{
				string strErrorInfo=GetMessage("msg_sameTypeExist");
				// A message text of "Not Found" or empty falls back to the built-in Chinese text.
				// The same pattern repeats below.
				if(strErrorInfo=="Not Found" ||strErrorInfo=="")
					strErrorInfo ="相同的类别设置已经存在!";
				MessageBox.Show(strErrorInfo); 
				return false;
			}

			//金额范围必须为数值
			if(!IsNumber(txtMinValue.Text.Trim()) || !IsNumber(txtMaxValue.Text.Trim()))
			{
				strReturn=GetMessage("msg_saveFail");
				if(strReturn=="Not Found" ||strReturn=="")
					strReturn ="保存失败";
				MessageBox.Show(strReturn); 
				return false;
			}
			
			//保存数据
			//如果是插入,则读得新值
			if(TypeID==string.Empty)
			{
				strReturn="insert into  sb_FlowType "
					+ "(iType,cType2,cTypeName,ComPany,iMinVal,iMaxVal,cMemo) values("
					+"'"+SqlText(TypeNumber)+"','"+SqlText(txtCode.Text.Trim())+"','"+SqlText(txtName.Text.Trim())+"','"+SqlText(cmbCompName.Text.Trim())+"',"
					+ ""+txtMinValue.Text.Trim()+"," +
					 ""+txtMaxValue.Text.Trim()+",'"+SqlText(txtrange.Text.Trim())+"')";
			}
			else //更新数据
			{
				strReturn="update sb_FlowType set " + 
					"cType2= '"+SqlText(txtCode.Text.Trim())+"',cTypeName= '"+SqlText(txtName.Text.Trim())+"',"
					+"ComPany= '"+SqlText(cmbCompName.Text.Trim())+"',iMinVal="+txtMinValue.Text.Trim()+
					",iMaxVal="+txtMaxValue.Text.Trim()+",cMemo= '"+SqlText(txtrange.Text.Trim()) +
					"' where sysTypeID='"+SqlText(TypeID)+"'";
			}

			try
			{
				// The identity is read in the same session as the insert (unused after an update).
				string newID=Data.ExecuteMultiResult(new System.Collections.ArrayList(new string[]{strReturn,"select @@identity"}));
				// TypeID is still empty here only when the statement just run was the insert.
				if(TypeID==string.Empty)
				{
					// The new row's identity, read with the insert, is passed to the sync. TypeID
					// keeps it even if the sync fails, so the next save becomes an update rather
					// than a second insert.
					TypeID=newID;
					//同步插入到服务器
					if(!insertSync(TypeID,"insert")) return false;
				}
				else
				{
					//同步更新到服务器
					if(!insertSync(TypeID,"update")) return false;
				}
			}
			catch
			{
				// Reached when the insert or update itself throws. insertSync handles its own
				// exceptions.
				strReturn=GetMessage("msg_saveFail");
				if(strReturn=="Not Found" ||strReturn=="")
					strReturn ="保存失败";
				MessageBox.Show(strReturn); 
				return false;
			}
			
			strReturn=GetMessage("msg_saveSucess");
			if(strReturn=="Not Found" ||strReturn=="")
				strReturn ="保存成功！";
			MessageBox.Show(strReturn); 
			return true;
		}

		private void ClearTxt()
		{
			this.txtCode.Text="";
			this.txtName.Text="";
			this.txtrange.Text="";
			this.txtMinValue.Text="";
			this.txtMaxValue.Text="";
		}

		//类别主键，操作
		private bool insertSync(string sysTypeID,string operation)
		{
			// Reads the saved row back by key and sends it with the selected company, the service
			// user and password, and the operation to SyncBXDType. Any result other than "0" is
			// stored as the row's ForeignID. An operation other than insert or update
			// (case-insensitive) calls nothing, and the empty result is written as ForeignID.
			localhost.Sync objWeb=null;
			//异常处理，防止IP地址错误或者不能访问服务器：由下面的 catch 显示
			try
			{
				//同步服务器
				objWeb=new localhost.Sync(PrintData.ServiceIP);
				//sync object
				objWeb.Timeout = 600000000;
				// Authenticates as the current Windows user.
				objWeb.Credentials = System.Net.CredentialCache.DefaultCredentials;
				string strUserName=PrintData.ServiveUser;
				string strUserPwd=PrintData.ServivePwd;

				//获得本地类别
				System.Data.DataSet ds=Data.GetDataSet("select * from sb_FlowTYpe where sysTYpeID='"+SqlText(sysTypeID)+"'");
				//系统默认表名
				ds.Tables[0].TableName="sb_FlowType";

				//服务器返回的类别主键
				string strFYid="";
				//同步更新到服务器
				if(operation.ToLower()=="update")
					strFYid=objWeb.SyncBXDType(cmbCompName.Text,strUserName,strUserPwd, "update",ds);
				//同步插入到服务器
				if(operation.ToLower()=="insert")
					strFYid=objWeb.SyncBXDType(cmbCompName.Text,strUserName,strUserPwd, "insert",ds);
				if(strFYid!="0")
				{
					//ERP正式库类别主键
					string strSql="update sb_FlowType set ForeignID='"+SqlText(strFYid)+"' where  sysTypeID='"+SqlText(sysTypeID)+"'";
					Data.ExecuteNoneQuery(strSql);
				}
				else
				{
					//此处异常，主要是更新服务器失败原因
					//读取错误描述
					string strErrorInfo=GetMessage("msg_syncNotSucess");
					if(strErrorInfo=="Not Found" ||strErrorInfo=="")
						strErrorInfo ="同步没有成功，请重新操作！";
					MessageBox.Show(strErrorInfo); 
					return false;
				}
			}
			catch(Exception error)
			{
				// Failures such as an unreachable service show the full exception text and report
				// failure.
				MessageBox.Show(error.ToString());
				return false;
			}
			return true;
		}

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void ResetText()
        {
            base.ResetText();
        }
	}
}
