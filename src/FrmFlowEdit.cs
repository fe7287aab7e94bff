/*
 * Edits one approval flow: a company, a department and a flow type, plus an ordered grid of steps,
 * each holding comma-separated role names, matching role IDs and a "needs all to pass" flag. On
 * load the combos are filled from the database, and when strID names an existing flow its header
 * fields and steps are read back into the controls. The grid buttons add, move and delete step
 * rows, and double-clicking a row picks its roles in a dialog. Saving checks for a duplicate flow,
 * writes the flow and its steps as one batch of statements, then pushes the saved rows to a remote
 * sync web service.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using ZhiBanCommon;
using System.Net;
using BXD.localhost;



namespace BXD
{
	/// <summary>
	/// Grid row 0 is the header, so every loop and row check treats rows 1 to Rows.Count-1 as the
	/// steps.
	/// </summary>
	public class FrmFlowEdit : ZhiBanCommon.Form
	{
		private System.Windows.Forms.Label lblCompName;
		private System.Windows.Forms.ComboBox cmbCompName;
		private System.Windows.Forms.Label lblUseDept;
		private System.Windows.Forms.ComboBox cmbuseDept;
		private System.Windows.Forms.Label lblType;
		private System.Windows.Forms.Label lblTypeName;
		private System.Windows.Forms.Label lblRemark;
		private System.Windows.Forms.TextBox txtRemark;
		private ZhiBanCommon.MyC1FlexGrid c1FlexGrid1;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button benSaveContinue;
		private System.Windows.Forms.Button btnSaveExit;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnaddone;
		private System.Windows.Forms.Button btnbuttom;
		private System.Windows.Forms.Button btnDel;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Empty means a new flow is being created; otherwise it holds the sysFlowID being edited,
		/// and save takes the update path.
		/// </summary>
		public string strID=string.Empty;
		/// <summary>
		/// Filters sb_FlowType by iType for the type combo; while it is empty, load only shows a
		/// message and fills nothing.
		/// </summary>
		public string TypeNumber=string.Empty;
		private System.Windows.Forms.ComboBox cmbType;
		private System.Windows.Forms.TextBox txtTypeName;
		//提供全局唯一访问入口
		private static BXD.FrmFlowEdit defInstance;
        
		public FrmFlowEdit()
		{
			// Windows 窗体设计器支持所必需的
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
       /// Lazily creates the shared form, and creates a new one once the previous instance has been
       /// disposed, because a closed form cannot be shown again.
       /// </summary>
       public static BXD.FrmFlowEdit DefInstance
        {
             get 
            {
                if (defInstance == null)
                    defInstance = new BXD.FrmFlowEdit();
                else
                {
                    if (defInstance.IsDisposed)
                        defInstance = new BXD.FrmFlowEdit();
                }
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
			this.lblUseDept = new System.Windows.Forms.Label();
			this.cmbuseDept = new System.Windows.Forms.ComboBox();
			this.lblType = new System.Windows.Forms.Label();
			this.cmbType = new System.Windows.Forms.ComboBox();
			this.lblTypeName = new System.Windows.Forms.Label();
			this.txtTypeName = new System.Windows.Forms.TextBox();
			this.lblRemark = new System.Windows.Forms.Label();
			this.txtRemark = new System.Windows.Forms.TextBox();
			this.c1FlexGrid1 = new ZhiBanCommon.MyC1FlexGrid();
			this.btnAdd = new System.Windows.Forms.Button();
			this.benSaveContinue = new System.Windows.Forms.Button();
			this.btnSaveExit = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnaddone = new System.Windows.Forms.Button();
			this.btnbuttom = new System.Windows.Forms.Button();
			this.btnDel = new System.Windows.Forms.Button();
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
			this.cmbCompName.Location = new System.Drawing.Point(72, 8);
			this.cmbCompName.Name = "cmbCompName";
			this.cmbCompName.Size = new System.Drawing.Size(368, 20);
			this.cmbCompName.TabIndex = 1;
			// 
			// lblUseDept
			// 
			this.lblUseDept.Location = new System.Drawing.Point(8, 44);
			this.lblUseDept.Name = "lblUseDept";
			this.lblUseDept.Size = new System.Drawing.Size(56, 23);
			this.lblUseDept.TabIndex = 2;
			this.lblUseDept.Text = "使用部门";
			// 
			// cmbuseDept
			// 
			this.cmbuseDept.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbuseDept.Location = new System.Drawing.Point(72, 40);
			this.cmbuseDept.Name = "cmbuseDept";
			this.cmbuseDept.Size = new System.Drawing.Size(368, 20);
			this.cmbuseDept.TabIndex = 3;
			// 
			// lblType
			// 
			this.lblType.Location = new System.Drawing.Point(8, 75);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(56, 16);
			this.lblType.TabIndex = 4;
			this.lblType.Text = "类  别";
			// 
			// cmbType
			// 
			this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbType.Location = new System.Drawing.Point(72, 72);
			this.cmbType.Name = "cmbType";
			this.cmbType.Size = new System.Drawing.Size(121, 20);
			this.cmbType.TabIndex = 5;
			this.cmbType.SelectedValueChanged += new System.EventHandler(this.cmbType_SelectedValueChanged);
			// 
			// lblTypeName
			// 
			this.lblTypeName.Location = new System.Drawing.Point(200, 75);
			this.lblTypeName.Name = "lblTypeName";
			this.lblTypeName.Size = new System.Drawing.Size(32, 16);
			this.lblTypeName.TabIndex = 6;
			this.lblTypeName.Text = "名称";
			// 
			// txtTypeName
			// 
			this.txtTypeName.Location = new System.Drawing.Point(232, 72);
			this.txtTypeName.Name = "txtTypeName";
			this.txtTypeName.Size = new System.Drawing.Size(208, 21);
			this.txtTypeName.TabIndex = 7;
			this.txtTypeName.Text = "";
			// 
			// lblRemark
			// 
			this.lblRemark.Location = new System.Drawing.Point(8, 108);
			this.lblRemark.Name = "lblRemark";
			this.lblRemark.Size = new System.Drawing.Size(56, 23);
			this.lblRemark.TabIndex = 8;
			this.lblRemark.Text = "备  注";
			// 
			// txtRemark
			// 
			this.txtRemark.Location = new System.Drawing.Point(72, 104);
			this.txtRemark.Name = "txtRemark";
			this.txtRemark.ReadOnly = true;
			this.txtRemark.Size = new System.Drawing.Size(368, 21);
			this.txtRemark.TabIndex = 9;
			this.txtRemark.Text = "";
			// 
			// c1FlexGrid1
			// 
			this.c1FlexGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.c1FlexGrid1.ColumnInfo = "17,1,0,0,0,0,Columns:3{Width:50;Name:\"步骤\";Caption:\"步骤\";}\t4{Width:300;Name:\"角色\"" +
				";Caption:\"角色\";AllowEditing:False;}\t5{Width:50;Name:\"角色ID\";Caption:\"角色ID\";Vis" +
				"ible:False;}\t6{Width:0;Name:\"角色ID\";Caption:\"角色ID\";}\t7{Width:100;Name:\"需要全部通" +
				"过\";Caption:\"需要全部通过\";Style:\"DataType:System.Boolean;TextAlign:LeftCenter;Image" +
				"Align:CenterCenter;\";}\t";
			this.c1FlexGrid1.Location = new System.Drawing.Point(8, 136);
			this.c1FlexGrid1.Name = "c1FlexGrid1";
			this.c1FlexGrid1.Rows.DefaultSize = 18;
			this.c1FlexGrid1.Size = new System.Drawing.Size(496, 272);
			this.c1FlexGrid1.TabIndex = 10;
			this.c1FlexGrid1.DoubleClick += new System.EventHandler(this.c1FlexGrid1_DoubleClick);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAdd.Location = new System.Drawing.Point(512, 144);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.TabIndex = 11;
			this.btnAdd.Text = "添加";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// benSaveContinue
			// 
			this.benSaveContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.benSaveContinue.Location = new System.Drawing.Point(280, 424);
			this.benSaveContinue.Name = "benSaveContinue";
			this.benSaveContinue.TabIndex = 12;
			this.benSaveContinue.Text = "保存继续";
			this.benSaveContinue.Click += new System.EventHandler(this.benSaveContinue_Click);
			// 
			// btnSaveExit
			// 
			this.btnSaveExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnSaveExit.Location = new System.Drawing.Point(392, 424);
			this.btnSaveExit.Name = "btnSaveExit";
			this.btnSaveExit.TabIndex = 13;
			this.btnSaveExit.Text = "保存退出";
			this.btnSaveExit.Click += new System.EventHandler(this.button3_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnClose.Location = new System.Drawing.Point(504, 424);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 14;
			this.btnClose.Text = "关闭";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// btnaddone
			// 
			this.btnaddone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnaddone.Location = new System.Drawing.Point(512, 184);
			this.btnaddone.Name = "btnaddone";
			this.btnaddone.TabIndex = 15;
			this.btnaddone.Text = "上移";
			this.btnaddone.Click += new System.EventHandler(this.btnaddone_Click);
			// 
			// btnbuttom
			// 
			this.btnbuttom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnbuttom.Location = new System.Drawing.Point(512, 224);
			this.btnbuttom.Name = "btnbuttom";
			this.btnbuttom.TabIndex = 16;
			this.btnbuttom.Text = "下移";
			this.btnbuttom.Click += new System.EventHandler(this.btnbuttom_Click);
			// 
			// btnDel
			// 
			this.btnDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDel.Location = new System.Drawing.Point(512, 264);
			this.btnDel.Name = "btnDel";
			this.btnDel.TabIndex = 17;
			this.btnDel.Text = "删除";
			this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
			// 
			// FrmFlowEdit
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(600, 454);
			this.Controls.Add(this.btnDel);
			this.Controls.Add(this.btnbuttom);
			this.Controls.Add(this.btnaddone);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnSaveExit);
			this.Controls.Add(this.benSaveContinue);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.c1FlexGrid1);
			this.Controls.Add(this.txtRemark);
			this.Controls.Add(this.txtTypeName);
			this.Controls.Add(this.lblRemark);
			this.Controls.Add(this.lblTypeName);
			this.Controls.Add(this.cmbType);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.cmbuseDept);
			this.Controls.Add(this.lblUseDept);
			this.Controls.Add(this.cmbCompName);
			this.Controls.Add(this.lblCompName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "FrmFlowEdit";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "基本流程编辑";
			this.Load += new System.EventHandler(this.FrmSetEdit_Load);
			((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Order matters here: initForm must fill the combos before initData selects values in
		/// them, and the grid is cut back to its header row so initData can write its rows from
		/// index 1.
		/// </summary>
		private void FrmSetEdit_Load(object sender, System.EventArgs e)
		{
			if(TypeNumber=="")
			{
				string sMsg = base.GetMessage("msg_Bill_Type");
				if(sMsg=="Not Found" || sMsg=="")
				{
					sMsg = "请选择单据类别!";
				}
				MessageBox.Show(sMsg );
			}
			else
			{
				initForm();
				c1FlexGrid1.Rows.Count=1;
				c1FlexGrid1.Cols["角色"].AllowEditing=false;
				c1FlexGrid1.Cols[ "角色" ].StyleNew.BackColor = System.Drawing.SystemColors.Control;

				if(strID!=string.Empty)
				{
			
					//赋值
					initData();		
				}
				
				
				

			}
			
		}

		/// <summary>
		/// Bound to the "save and exit" button; the form stays open when savedata returns false, so
		/// the user can correct the input.
		/// </summary>
		private void button3_Click(object sender, System.EventArgs e)
		{
			//保存信息
			if(savedata())this.Close();
			
		}

		/// <summary>
		/// Double-clicking a step row opens the role picker. It is pre-filled only when the row
		/// already has both role names and role IDs, and cancelling leaves the row unchanged.
		/// </summary>
		private void c1FlexGrid1_DoubleClick(object sender, System.EventArgs e)
		{
			int numrow=c1FlexGrid1.Row;
			if(numrow<=0||numrow>=c1FlexGrid1.Rows.Count)return;
			string roleName="";
			string roleId="";
			if(Data.ParseToString(c1FlexGrid1.Rows[numrow]["角色"])!=""&&Data.ParseToString(c1FlexGrid1.Rows[numrow]["角色ID"])!="")
			{
			
				FrmRefRole frm=new FrmRefRole();
				frm.strRoleId=Data.ParseToString(c1FlexGrid1.Rows[numrow]["角色ID"]);
				frm.strRoleName=Data.ParseToString(c1FlexGrid1.Rows[numrow]["角色"]);
				DialogResult dr=frm.ShowDialog();
				if(dr!=DialogResult.OK)return;
				roleName=frm.strRoleName;
				roleId=frm.strRoleId;
			}
			else
			{
				FrmRefRole frm=new FrmRefRole();
				DialogResult dr=frm.ShowDialog();
				if(dr!=DialogResult.OK)return;
				roleName=frm.strRoleName;
				roleId=frm.strRoleId;
			}
			// Both cells are cleared and then written through the row indexer and through SetData,
			// so the grid shows the picked values.
			c1FlexGrid1.Rows[numrow]["角色"]=string.Empty;
			
			c1FlexGrid1.Rows[numrow]["角色ID"]=string.Empty;

		
			c1FlexGrid1.Rows[numrow]["角色"]=roleName;
			c1FlexGrid1.Rows[numrow]["角色ID"]=roleId;
			c1FlexGrid1.SetData(numrow,"角色",roleName);
			c1FlexGrid1.SetData(numrow,"角色ID",roleId);

		}
		
		/// <summary>
		/// Fills the company combo with a single entry, the department combo with departments plus
		/// a blank first choice from the union, and the type combo with the flow types for
		/// TypeNumber.
		/// </summary>
		private void initForm()
		{
			//初始化公司
			cmbCompName.Items.Clear();			
			cmbCompName.Items.Add(Data.CompanyName);
			cmbCompName.Text = cmbCompName.Items[0].ToString();

			//初始化部门
			//增加了全球化
			string departmentField = YCH.CommonClass.ModCommonVariable.g_CurrentCultureName.ToLower();
			// For the zh-cn culture the department name comes from cDeptName; for any other
			// culture, a column named after the lower-cased culture name is read, e.g. "en-us"
			// reads [en-us].
			if (departmentField == "zh-cn")
				departmentField = "cDeptName";
            string sql = "select '' as cDeptCode,'' as cDeptName union select cDeptCode,[" + departmentField + "] as cDeptName from [sb_Department] where cFaCode = '001' and cFeeType<>'LB0005' ";
			DataTable dtTemp=Data.GetDataTable(sql);
			cmbuseDept.DisplayMember="cDeptName";
			cmbuseDept.ValueMember="cDeptCode";
			cmbuseDept.DataSource=dtTemp;
            ResetComboBox_x(ref cmbuseDept, "sb_Department", "cFeeType<>'LB0005'");

			//初始化类别
			if(TypeNumber=="")
			{
				
			}
			else
			{
				sql="select cTypeName,sysTypeID from sb_FlowType where iType="+TypeNumber;
				dtTemp=Data.GetDataTable(sql);
				cmbType.ValueMember="sysTypeID";
				cmbType.DisplayMember="cTypeName";
				cmbType.DataSource=dtTemp;

			}
		}

		/// <summary>
		/// Shows the selected type's cMemo as the read-only remark; the remark is also written into
		/// each step row on save.
		/// </summary>
		private void cmbType_SelectedValueChanged(object sender, System.EventArgs e)
		{
			if(cmbType.SelectedValue!=null)
			{
				//备注信息呈现
				string sql="select cMemo from sb_FlowType where iType='2' and sysTypeID='"+cmbType.SelectedValue+"'";
				string result=Data.GetOneResult(sql);
				txtRemark.Text=result;
			}
			
		
		}

		/// <summary>
		/// The new row's step number equals its row index, e.g. with a header and two steps Count
		/// becomes 4 and the step is "3". The flag starts as false so the bool casts in the move
		/// handlers succeed.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			//添加记录
			c1FlexGrid1.Rows.Count=c1FlexGrid1.Rows.Count+1;
			c1FlexGrid1.Rows[c1FlexGrid1.Rows.Count-1]["步骤"]=(c1FlexGrid1.Rows.Count-1).ToString();
			c1FlexGrid1.Rows[c1FlexGrid1.Rows.Count-1]["需要全部通过"]=false;
		}

		/// <summary>
		/// Swaps the role, flag and role-ID cells with the row above and moves the selection with
		/// them. Step numbers stay with their positions, so the steps remain numbered 1 to n.
		/// </summary>
		private void btnaddone_Click(object sender, System.EventArgs e)
		{

			//选择当前行的向上一行
			int nextrow=0;
			// A row with no selection gives a negative remainder, which fails the range check
			// below; the first step gives nextrow 0, which is the header and is also rejected.
			int therow=c1FlexGrid1.Row%c1FlexGrid1.Rows.Count;
			if(therow>0&&therow<c1FlexGrid1.Rows.Count)
			{
				nextrow=(therow-1)%c1FlexGrid1.Rows.Count;
			}
			else
			{
				// Count is always out of range, so this forces the error message.
				nextrow=c1FlexGrid1.Rows.Count;
			}
			if(!(therow>0&&therow<c1FlexGrid1.Rows.Count&&nextrow>0&&nextrow<c1FlexGrid1.Rows.Count))
			{
				MessageBox.Show("请选择合适的行号!");
			}
			else
			{

				//做数据交换
				string tempRole=Data.ParseToString(c1FlexGrid1.Rows[therow]["角色"]);
				bool tempValue=(bool)c1FlexGrid1.Rows[therow]["需要全部通过"];
				string tempRoleId=Data.ParseToString(c1FlexGrid1.Rows[therow]["角色ID"]);
				c1FlexGrid1.Rows[therow]["角色"]=c1FlexGrid1.Rows[nextrow]["角色"];
				c1FlexGrid1.Rows[therow]["需要全部通过"]=c1FlexGrid1.Rows[nextrow]["需要全部通过"];
				c1FlexGrid1.Rows[therow]["角色ID"]=c1FlexGrid1.Rows[nextrow]["角色ID"];
				c1FlexGrid1.Rows[nextrow]["角色"]=tempRole;
				c1FlexGrid1.Rows[nextrow]["需要全部通过"]=tempValue;
				c1FlexGrid1.Rows[nextrow]["角色ID"]=tempRoleId;
				c1FlexGrid1.Row=nextrow;
			}
		}

		/// <summary>
		/// Same swap as the move-up handler, but with the row below.
		/// </summary>
		private void btnbuttom_Click(object sender, System.EventArgs e)
		{

			//选择当前行的向下一行
			int nextrow=0;
			int therow=c1FlexGrid1.Row%c1FlexGrid1.Rows.Count;
			if(therow>0&&therow<c1FlexGrid1.Rows.Count)
			{
				// The modulo wraps the last step to 0, e.g. Count 4 and row 3 give 0, so the
				// header check rejects moving the last row down.
				nextrow=(therow+1)%c1FlexGrid1.Rows.Count;
			}
			else
			{
				nextrow=c1FlexGrid1.Rows.Count;
			}
			if(!(therow>0&&therow<c1FlexGrid1.Rows.Count&&nextrow>0&&nextrow<c1FlexGrid1.Rows.Count))
			{
				MessageBox.Show("请选择合适的行号!");
			}
			else
			{
				
				//做数据交换
				string tempRole=Data.ParseToString(c1FlexGrid1.Rows[therow]["角色"]);
				bool tempValue=(bool)c1FlexGrid1.Rows[therow]["需要全部通过"];
				string tempRoleId=Data.ParseToString(c1FlexGrid1.Rows[therow]["角色ID"]);
				c1FlexGrid1.Rows[therow]["角色"]=c1FlexGrid1.Rows[nextrow]["角色"];
				c1FlexGrid1.Rows[therow]["需要全部通过"]=c1FlexGrid1.Rows[nextrow]["需要全部通过"];
				c1FlexGrid1.Rows[therow]["角色ID"]=c1FlexGrid1.Rows[nextrow]["角色ID"];
				c1FlexGrid1.Rows[nextrow]["角色"]=tempRole;
				c1FlexGrid1.Rows[nextrow]["需要全部通过"]=tempValue;
				c1FlexGrid1.Rows[nextrow]["角色ID"]=tempRoleId;
				c1FlexGrid1.Row=nextrow;
			}
		}

		/// <summary>
		/// Removes the selected step and renumbers every remaining row 1..n so the step numbers
		/// stay contiguous.
		/// </summary>
		private void btnDel_Click(object sender, System.EventArgs e)
		{
			//删除当前行
			int thenow=c1FlexGrid1.Row%c1FlexGrid1.Rows.Count;
			if(!(thenow>0&&thenow<c1FlexGrid1.Rows.Count))
			{
				string sMsg = base.GetMessage("msg_selectLine");
				if(sMsg=="Not Found" || sMsg=="")
				{
					sMsg = "请选择正确的行号!";
				}
				MessageBox.Show(sMsg );
			}
			else
			{
				//删除
				c1FlexGrid1.Rows.Remove(thenow);
				//修改步骤
				for(int i=1;i<c1FlexGrid1.Rows.Count;i++)
				{
					c1FlexGrid1.Rows[i]["步骤"]=i;
				}
			}
		}
		/// <summary>
		/// Only the grid is emptied; company, department, type and remark keep their values for the
		/// next flow.
		/// </summary>
		private void clearData()
		{
			c1FlexGrid1.Rows.Count=1;
		}

		/// <summary>
		/// 保存数据
		/// </summary>
		private bool savedata()
		{
			//将别的Id用 , 分开
			string tempID=strID;
			// "-1" lets the duplicate check below exclude nothing when a new flow is being
			// created.
			if(tempID==string.Empty)  tempID="-1";
			string sql="";
			//插入sql语句集合
			ArrayList sqlStrArray=new ArrayList();
			//步骤（参数 @p0、@p1 …）
			ArrayList steps=new ArrayList();
			//部门ID
			string strDeptId=cmbuseDept.SelectedValue.ToString();
			//流程类型
			string strTypeID=cmbType.SelectedValue.ToString();
			int allRole=0;
			// A row means another flow already has this department and type; the flow's own ID is
			// excluded so that an edit does not match itself.
			sql="select 1 from [oo_Flow] where [cDept]='"+strDeptId.Replace("'","''")+"' and [sysTypeID]="+strTypeID+" and [sysFlowID]<>"+tempID;
			sql=Data.GetOneResult(sql);
			if(sql=="1")
			{
				string sMsg = base.GetMessage("msg_AlreadyExist");
				if(sMsg=="Not Found" || sMsg=="")
				{
					sMsg = "相同部门、相同类别的审批流程已存在";
				}
				MessageBox.Show(sMsg );
				return false;
			}
			else
			{
				//判断信息存在
				if(strID!=string.Empty)
				{
					//修改
					sql="update oo_Flow set sysTypeID="+cmbType.SelectedValue+",cTypeName='"+txtTypeName.Text.Trim().Replace("'","''")+"',Company='"+cmbCompName.Text.Trim().Replace("'","''")+"',cDept='"+strDeptId.Replace("'","''")+"' where sysFlowID="+strID;
					sqlStrArray.Add(sql);
					// All steps of an edited flow are deleted and then inserted again from the
					// grid, so no per-row update is needed.
					sql="delete from oo_Step where sysFlowID="+strID;
					sqlStrArray.Add(sql);
				}
				else
				{
					//添加
					//当前ID：本部门、本类别的流程只有一个
					tempID="(select max(sysFlowID) from oo_Flow where cDept='"+strDeptId.Replace("'","''")+"' and sysTypeID="+strTypeID+")";
					sql="insert into oo_Flow (sysTypeID,cTypeName,Company,cDept,CreateTime) values ('"+cmbType.SelectedValue+"','"+txtTypeName.Text.Trim().Replace("'","''")+"','"+cmbCompName.Text.Trim().Replace("'","''")+"','"+strDeptId.Replace("'","''")+"',getdate()) ";
					sqlStrArray.Add(sql);
					
				}
				//添加或者修改信息
				for(int i=1;i<c1FlexGrid1.Rows.Count;i++)
				{
					//角色
					string role=Data.ParseToString(c1FlexGrid1.Rows[i]["角色"]);
					//角色ID
					string roleIdList=Data.ParseToString(c1FlexGrid1.Rows[i]["角色ID"]);
					//需要全部通过
					string[] roles=role.Split(',');
					// Role names and IDs are split in parallel, so the j-th name pairs with the
					// j-th ID.
					string[] roleIds=roleIdList.Split(',');
					allRole=0;
					if(c1FlexGrid1.Rows[i]["需要全部通过"].ToString()=="True")allRole=1;

					if(role=="")
					{
						string sMsg = base.GetMessage("msg_RoleNotNull");
						if(sMsg=="Not Found" || sMsg=="")
						{
							sMsg = "审批步骤的角色不能为空";
						}
						MessageBox.Show(sMsg );
					    c1FlexGrid1.Row=i;
						return false;
					}
					// One oo_step row is written per role, and all roles of a grid row share its
					// step number. Each number is bound to @pN through the steps list, e.g. rows
					// "A,B" (step 1) and "C" (step 2) give @p0..@p2 bound to "1","1","2".
					for(int j=0;j<roles.Length;j++)
					{
						sql="insert into oo_step (sysFlowID,iStep,iRoleID,cRoleName,bAllFinish,cMemo) values ("+tempID+",@p"+steps.Count+",'"+roleIds[j].Replace("'","''")+"','"+roles[j].Replace("'","''")+"','"+allRole+"','"+txtRemark.Text.Trim().Replace("'","''")+"') ";
						sqlStrArray.Add(sql);
						steps.Add(c1FlexGrid1.Rows[i]["步骤"].ToString().Trim());
					}

				}
				
				//提交
				try
				{
					// Any exception from the batch ends in the failure message and false.
					// insertSync catches its own errors, so a sync failure never turns a completed
					// save into false.
					Data.ExecuteNoneQueryMulti(sqlStrArray,steps.ToArray());
					//增加插入到同步数据库
					if(strID!=string.Empty)insertSync(strID,"update");
					else
					{
						// Reads back the new flow's ID with the same department and type lookup
						// used for the step inserts; a later save then takes the update path.
						strID=Data.GetOneResult("select max(sysFlowID) from oo_Flow where cDept=@p0 and sysTypeID=@p1",strDeptId,strTypeID);
						insertSync(strID,"insert");
					}
				}
					
				catch (Exception)
				{
					string sMsg = base.GetMessage("msg_saveFail");
					if(sMsg=="Not Found" || sMsg=="")
					{
						sMsg = "保存失败";
					}
					MessageBox.Show(sMsg );
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Reads the flow header and its oo_Step rows. Each run of adjacent rows with the same
		/// iStep becomes one grid row with comma-joined roles and IDs, which is the format savedata
		/// splits again.
		/// </summary>
		private void initData()
		{
			//查询字段
			string getStepSql="select iStep  as 步骤,iRoleID as 角色ID,cRoleName as 角色,bAllFinish as 需要全部通过  from oo_Step where sysFlowId='"+strID+"'";
			string getflowSql="select sysTypeID, cTypeName as 名称,Company as 公司,cDept as 部门,cMemo  as 备注 from oo_Flow where sysFlowId='"+strID+"' ";
			//进行查询信息
			DataTable stepTable=Data.GetDataTable(getStepSql);
			DataTable flowTable=Data.GetDataTable(getflowSql);
			
			if(flowTable.Rows.Count>0)
			{
				cmbCompName.Text=Data.ParseToString(flowTable.Rows[0]["公司"]);
				if(flowTable.Rows[0]["部门"].ToString()!=string.Empty)
				{
					cmbuseDept.SelectedValue=flowTable.Rows[0]["部门"].ToString();

				}
				txtTypeName.Text=Data.ParseToString(flowTable.Rows[0]["名称"]);
				txtRemark.Text=Data.ParseToString(flowTable.Rows[0]["备注"]);
				cmbType.SelectedValue=flowTable.Rows[0]["sysTypeID"];
				
			}

			//创建表的临时数据
			DataTable tempTable=new DataTable();
			DataColumn tempCol1=new DataColumn();
			tempCol1.ColumnName="步骤";
			tempCol1.Caption="步骤";
			DataColumn tempCol2=new DataColumn();
			tempCol2.ColumnName="角色";
			tempCol2.Caption="角色";
			DataColumn tempCol3=new DataColumn();
			tempCol3.ColumnName="需要全部通过";
			tempCol3.Caption="需要全部通过";
			tempCol3.DataType=typeof(bool);
			DataColumn tempCol4=new DataColumn();
			tempCol4.ColumnName="角色ID";
			tempCol4.Caption="角色ID";
			tempTable.Columns.Add(tempCol1);
			tempTable.Columns.Add(tempCol2);
			tempTable.Columns.Add(tempCol3);
			tempTable.Columns.Add(tempCol4);

			if(stepTable.Rows.Count>0)
			{
				string role=string.Empty;
				string roleId=string.Empty;
				// Each role is prefixed with a comma and the leading one is cut off with
				// Substring(1), e.g. rows (1,A),(1,B),(2,C) give grid rows "A,B" for step 1 and
				// "C" for step 2.
				role=","+stepTable.Rows[0]["角色"].ToString();
				roleId=","+stepTable.Rows[0]["角色ID"].ToString();
				for(int i=1;i<stepTable.Rows.Count;i++)
				{
					if(stepTable.Rows[i]["步骤"].ToString()==stepTable.Rows[i-1]["步骤"].ToString())
					{
						role=role+","+stepTable.Rows[i]["角色"].ToString();
						roleId=roleId+","+stepTable.Rows[i]["角色ID"].ToString();
					}
					else
					{
						role=role.Substring(1);
						roleId=roleId.Substring(1);
						DataRow tempRow=tempTable.NewRow();
						tempRow["步骤"]=stepTable.Rows[i-1]["步骤"].ToString();
						tempRow["角色"]=role;
						tempRow["角色ID"]=roleId;
						// The flag of a group is taken from its last row; both "True" and "1" read
						// as set, covering bit and numeric storage.
						string allFinish=stepTable.Rows[i-1]["需要全部通过"].ToString();
						if(allFinish=="True"||allFinish=="1")
						{
							tempRow["需要全部通过"]=true;
						}
						else
						{
							tempRow["需要全部通过"]=false;
						}
						tempTable.Rows.Add(tempRow);
						role=string.Empty;
						roleId=string.Empty;
						role=role+","+stepTable.Rows[i]["角色"].ToString();
						roleId=roleId+","+stepTable.Rows[i]["角色ID"].ToString();

					}
				
				}
				//交新加的最后的信息入表中
				role=role.Substring(1);
				roleId=roleId.Substring(1);
				DataRow tempLastRow=tempTable.NewRow();
				tempLastRow["步骤"]=stepTable.Rows[stepTable.Rows.Count-1]["步骤"].ToString();
				tempLastRow["角色"]=role;
				tempLastRow["角色ID"]=roleId;
				string lastAllFinish=stepTable.Rows[stepTable.Rows.Count-1]["需要全部通过"].ToString();
				if(lastAllFinish=="True"||lastAllFinish=="1")
				{
					tempLastRow["需要全部通过"]=true;
				}
				else
				{
					tempLastRow["需要全部通过"]=false;
				}
				
				tempTable.Rows.Add(tempLastRow);
				
			}
			

			for(int i=0;i<tempTable.Rows.Count;i++)
			{
				// Rows are appended after the header, which is why row i+1 matches tempTable row
				// i.
				c1FlexGrid1.Rows.Add();
				c1FlexGrid1.Rows[i+1]["步骤"]=tempTable.Rows[i]["步骤"];
				c1FlexGrid1.Rows[i+1]["角色"]=tempTable.Rows[i]["角色"];
				c1FlexGrid1.Rows[i+1]["需要全部通过"]=tempTable.Rows[i]["需要全部通过"];
				c1FlexGrid1.Rows[i+1]["角色ID"]=tempTable.Rows[i]["角色ID"];
			}
			c1FlexGrid1.Cols[ "角色ID" ].Visible = false;	
			c1FlexGrid1.Cols[ "角色" ].AllowEditing = false;
			c1FlexGrid1.Cols[ "角色" ].StyleNew.BackColor = System.Drawing.SystemColors.Control;
		}

		/// <summary>
		/// Clearing strID after a good save makes the next save insert a new flow instead of
		/// updating this one.
		/// </summary>
		private void benSaveContinue_Click(object sender, System.EventArgs e)
		{
			//保存，继续
			if(savedata())
			{
				strID=string.Empty;
				clearData();
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		/// <summary>
		/// 插入同步指定数据库
		/// </summary>
		private void insertSync(string strFLowID,string operation)
		{
			//插入的操作之后，需要进行信息的添加和同步
			Sync sync=null;
			try
			{
				sync=new Sync(PrintData.ServiceIP);
				//进行同步操作
				sync.Timeout=600000000;
				sync.Credentials=CredentialCache.DefaultCredentials;
				string userName=PrintData.ServiveUser;
				string pwd=PrintData.ServivePwd;
				string sql=@"
begin
	select * from oo_Flow where sysFlowID='"+strFLowID+@"'
	select * from oo_Step where sysFlowID='"+strFLowID+@"'
end";
				DataSet ds=Data.GetDataSet(sql);
				if(ds==null)return;
				if(ds.Tables.Count==0)return;
				ds.Tables[0].TableName="oo_Flow";
				ds.Tables[1].TableName="oo_Step";
		
				string returnResult="";
				if(operation.ToLower()=="insert")returnResult=sync.SyncBXDFlow(cmbCompName.Text,userName, pwd, "insert",ds);
				if(operation.ToLower()=="update")returnResult=sync.SyncBXDFlow(cmbCompName.Text,userName, pwd, "update",ds);
				// A reply of "0" means the sync did not succeed; no ForeignID is stored in that
				// case.
				if(returnResult=="0")
				{
					string sMsg = base.GetMessage("msg_syncNotSucess");
					if(sMsg=="Not Found" || sMsg=="")
					{
						sMsg = "同步没有成功，请重新操作！";
					}
					MessageBox.Show(sMsg );
					return;
				}
				if(operation.ToLower()=="insert")
				{
					// For an insert, the first comma-separated field of the reply is parsed as a
					// whole number and stored as the flow's ForeignID; a reply that does not parse
					// leaves ForeignID unchanged.
					string[] returnresult=returnResult.Split(',');
					long foreignId;
					if(returnresult.Length>0&&long.TryParse(returnresult[0],System.Globalization.NumberStyles.Integer,System.Globalization.CultureInfo.InvariantCulture,out foreignId))
					{
						sql="update oo_Flow set ForeignID="+foreignId.ToString(System.Globalization.CultureInfo.InvariantCulture)+" where  sysFlowID='"+strFLowID+"'";
						Data.ExecuteNoneQuery(sql);
					}
				}
				return;
			}
			catch(Exception err)
			{
				System.Windows.Forms.MessageBox.Show(err.ToString());
			}
			
		}
		/// <summary>
		/// Besides the base text reset, refreshes the grid column names and reloads the department
		/// combo with the same table and filter used in initForm.
		/// </summary>
		public override void ResetText()
		{
			base.ResetText();
			base.ResetColumnNames(ref c1FlexGrid1);
            ResetComboBox_x(ref cmbuseDept, "sb_Department", "cFeeType<>'LB0005'");
		}
	}
}
