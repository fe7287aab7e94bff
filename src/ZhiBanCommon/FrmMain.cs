/*
 * The MDI main window. Its menu items show single shared form instances as children. The two setup
 * menus, for type numbers "2" and "3", rebuild their category and approval-flow lists from the
 * database every time a submenu opens. A chosen entry sets the editor form's properties before the
 * form is shown.
 */
using System;
using System.Data;
using System.Windows.Forms;
using BXD;

namespace ZhiBanCommon
{
	/// <summary>
	/// 主窗口：菜单打开报销模块的各个窗体。
	/// </summary>
	public class FrmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;

		public FrmMain()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			MenuItem bill = new MenuItem("报销(&B)");
			bill.MenuItems.Add("报销申请", delegate { Open(FrmList.DefInstance); });
			bill.MenuItems.Add("付款申请", delegate { Open(FrmPayApplyList.DefInstance); });
			bill.MenuItems.Add("报销审批", delegate { Open(FrmAuditList.DefInstance); });
			bill.MenuItems.Add("报销付款", delegate { Open(FrmPayList.DefInstance); });
			this.mainMenu1.MenuItems.Add(bill);
			this.mainMenu1.MenuItems.Add(SetupMenu("报销单设置(&S)", "2"));
			this.mainMenu1.MenuItems.Add(SetupMenu("付款申请设置(&P)", "3"));
			this.ClientSize = new System.Drawing.Size(1000, 680);
			this.IsMdiContainer = true;
			this.Menu = this.mainMenu1;
			this.Name = "FrmMain";
			this.Text = "报销管理";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
		}

		// 类别和审批流程的编辑：新建，或打开已有的一条（列表在菜单打开时读取）
		private MenuItem SetupMenu(string text, string typeNumber)
		{
			MenuItem setup = new MenuItem(text);
			MenuItem types = setup.MenuItems.Add("类别");
			MenuItem flows = setup.MenuItems.Add("审批流程");
			// The placeholder child makes each item a submenu, so its Popup handler runs. The
			// handler then replaces the placeholder.
			types.MenuItems.Add("");
			flows.MenuItems.Add("");
			types.Popup += delegate
			{
				// Clearing first means every opening shows the current rows without duplicates.
				types.MenuItems.Clear();
				types.MenuItems.Add("新建", delegate { OpenType(typeNumber, ""); });
				foreach (DataRow row in Data.GetDataTable("select sysTypeID,cTypeName from sb_FlowType where iType=@p0 order by sysTypeID", typeNumber).Rows)
				{
					// Each click handler captures its own copy of the ID for its row.
					string id = row["sysTypeID"].ToString();
					types.MenuItems.Add(row["cTypeName"].ToString(), delegate { OpenType(typeNumber, id); });
				}
			};
			flows.Popup += delegate
			{
				flows.MenuItems.Clear();
				flows.MenuItems.Add("新建", delegate { OpenFlow(typeNumber, ""); });
				foreach (DataRow row in Data.GetDataTable("select F.sysFlowID,F.cTypeName,T.cTypeName as 类别 from oo_Flow F inner join sb_FlowType T on T.sysTypeID=F.sysTypeID where T.iType=@p0 order by F.sysFlowID", typeNumber).Rows)
				{
					string id = row["sysFlowID"].ToString();
					// The label is the category name, " - ", then the flow name.
					flows.MenuItems.Add(row["类别"] + " - " + row["cTypeName"], delegate { OpenFlow(typeNumber, id); });
				}
			};
			return setup;
		}

		private void OpenType(string typeNumber, string id)
		{
			// An open editor is closed before the new type number and ID are set and the form is
			// shown again.
			if (FrmTypeEdit.DefInstance.Created)
				FrmTypeEdit.DefInstance.Close();
			FrmTypeEdit.DefInstance.TypeNumber = typeNumber;
			FrmTypeEdit.DefInstance.TypeID = id;
			Open(FrmTypeEdit.DefInstance);
		}

		private void OpenFlow(string typeNumber, string id)
		{
			if (FrmFlowEdit.DefInstance.Created)
				FrmFlowEdit.DefInstance.Close();
			FrmFlowEdit.DefInstance.TypeNumber = typeNumber;
			FrmFlowEdit.DefInstance.strID = id;
			Open(FrmFlowEdit.DefInstance);
		}

		private void Open(System.Windows.Forms.Form form)
		{
			// Show followed by Activate also brings an already open child to the front.
			form.MdiParent = this;
			form.Show();
			form.Activate();
		}
	}
}
