using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BXD.Tests
{
	/// <summary>
	/// Fresh test data, the sign-in, and the forms' own controls.
	/// </summary>
	public static class Db
	{
		private static readonly string[] Tables = { "GDLBXA", "GDLBXB", "GDLBXC", "GDLBXD", "sb_FlowType", "oo_Flow", "oo_Step", "oo_FlowState", "oo_StepState",
			"sb_Department", "sb_Person", "sb_User", "sb_Role", "sb_UserRole", "费用名称表", "参数表", "系统参数", "财务管理.系统参数" };

		/// <summary>Empties every table, loads db/data.sql and signs the login in.</summary>
		public static void Reset(string login = "zhangsan")
		{
			var sql = new ArrayList();
			foreach (string t in Tables)
				sql.Add("truncate table " + t);
			string data = string.Join("\n", File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.sql")).Where(l => !l.StartsWith("--")));
			foreach (string s in data.Split(';'))
				if (s.Trim() != "")
					sql.Add(s);
			Assert.True(Data.ExecuteNoneQueryMulti(sql));
			ZhiBanCommon.Program.SetCulture("zh-CN");
			Assert.True(ZhiBanCommon.Program.SignIn(login));
		}

		/// <summary>A category (band from..to) and a flow for department 001001 whose steps are role lists.</summary>
		public static string Flow(string kind, decimal from, decimal to, params string[] steps)
		{
			Data.ExecuteNoneQuery("insert into sb_FlowType (iType,cType2,cTypeName,iMinVal,iMaxVal,cMemo) values (@p0,@p1,@p2,@p3,@p4,'')", kind, "T" + kind + from, "类别" + kind + from, from, to);
			string type = Data.GetOneResult("select max(sysTypeID) from sb_FlowType");
			Data.ExecuteNoneQuery("insert into oo_Flow (sysTypeID,cTypeName,cDept) values (@p0,'流程','001001')", type);
			string flow = Data.GetOneResult("select max(sysFlowID) from oo_Flow");
			for (int i = 0; i < steps.Length; i++)
			{
				bool all = steps[i].StartsWith("all:");
				foreach (string role in steps[i].Replace("all:", "").Split(','))
					Data.ExecuteNoneQuery("insert into oo_Step (sysFlowID,iStep,iRoleID,cRoleName,bAllFinish) values (@p0,@p1,@p2,(select cRoleName from sb_Role where cRoleCode=@p2),@p3)", flow, i + 1, role, all ? 1 : 0);
			}
			return flow;
		}

		/// <summary>An unsubmitted order of the signed-in claimant with the given line amounts; returns BXA01.</summary>
		public static string Order(int kind, params decimal[] lines)
		{
			var sql = new ArrayList();
			decimal serial = Data.ParseToDecimal(Data.GetOneResult("select ifnull(max(BXA02),202600000000000000)+1 from GDLBXA"));
			sql.Add("insert into GDLBXA (BXA02,BXA06,BXA07,BXA08,BXA13,BXA14,BXA18,BXA23,BXA81,BXA85,BXA90) values (@p2,curdate(),'人民币',@p0,'0001','张三','总公司',@p1,'0001',0,0)");
			for (int i = 0; i < lines.Length; i++)
				sql.Add("insert into GDLBXB (BXB02,BXB03,BXB06,BXB08,BXB12,BXB90) values ((select max(BXA01) from GDLBXA),'" + (i + 1) + "','差旅费','" + lines[i] + "','出差',0)");
			sql.Add("select max(BXA01) from GDLBXA");
			return Data.ExecuteMultiResult(sql, lines.Sum(), kind, serial);
		}

		/// <summary>Submits an order and syncs it, as FrmEdit's 提交 does.</summary>
		public static void Submit(string id)
		{
			Assert.True(int.Parse(Data.GetOneResult("HD_sp_SubmitBXD @p_ID=" + id)) > 0);
			using (FrmEdit edit = new FrmEdit())
				Ui.Call(edit, "insertSync", id);
		}

		public static string Serial(string id)
		{
			return Data.GetOneResult("select BXA02 from GDLBXA where BXA01=@p0", id);
		}
	}

	public static class Ui
	{
		public static T Get<T>(object form, string field)
		{
			return (T)form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);
		}

		public static void Click(object form, string button)
		{
			Get<Button>(form, button).PerformClick();
		}

		/// <summary>Edits a cell as the user does; a column with an editor control only opens it.</summary>
		public static void Edit(C1.Win.C1FlexGrid.C1FlexGrid grid, int row, string column, string text)
		{
			DataGridView view = grid.Controls.OfType<DataGridView>().Single();
			view.CurrentCell = view.Rows[row - 1].Cells[view.Columns[column].Index];
			view.BeginEdit(true);
			if (view.EditingControl == null)
				return;
			view.EditingControl.Text = text;
			view.EndEdit();
		}

		/// <summary>Double-clicks a row of the grid.</summary>
		public static void DoubleClick(C1.Win.C1FlexGrid.C1FlexGrid grid, int row)
		{
			grid.Row = row;
			Call(grid.Controls.OfType<DataGridView>().Single(), "OnDoubleClick", EventArgs.Empty);
		}

		public static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
		}
	}

	/// <summary>
	/// Answers the dialogs that the code opens while a test runs: a WinForms timer finds the open
	/// message box, records its text and closes it (Yes/OK); other dialogs get the handler queued
	/// for their type.
	/// </summary>
	public sealed class Dialogs : IDisposable
	{
		public readonly List<string> Messages = new List<string>();
		private readonly Timer timer = new Timer { Interval = 50 };
		private readonly Dictionary<Type, Queue<Action<Form>>> handlers = new Dictionary<Type, Queue<Action<Form>>>();
		private readonly HashSet<Form> handled = new HashSet<Form>();
		public DialogResult Answer = DialogResult.Yes;
		private Exception failure;

		public Dialogs()
		{
			timer.Tick += delegate { Tick(); };
			timer.Start();
		}

		public Dialogs On<T>(Action<T> handler) where T : Form
		{
			if (!handlers.ContainsKey(typeof(T)))
				handlers[typeof(T)] = new Queue<Action<Form>>();
			handlers[typeof(T)].Enqueue(f => handler((T)f));
			return this;
		}

		public string Last
		{
			get { return Messages.Count == 0 ? null : Messages[Messages.Count - 1]; }
		}

		private void Tick()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			{
				if (!f.Visible || handled.Contains(f))
					continue;
				if (f.GetType().Name == "MessageBoxForm")
				{
					handled.Add(f);
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					Messages.Add((string)text.GetValue(f));
					Button button = f.Controls.OfType<Button>().FirstOrDefault(b => b.Text == Answer.ToString())
						?? f.Controls.OfType<Button>().First(b => b.Text == "OK");
					button.PerformClick();
				}
				else if (handlers.ContainsKey(f.GetType()) && handlers[f.GetType()].Count > 0 && f.Modal)
				{
					// run from the dialog's own loop, so that the boxes it opens are answered too
					handled.Add(f);
					Action<Form> handler = handlers[f.GetType()].Dequeue();
					f.BeginInvoke((Action)delegate
					{
						try
						{
							handler(f);
						}
						catch (Exception ex)
						{
							failure = failure ?? ex;
							f.Close();
						}
					});
				}
			}
		}

		public void Dispose()
		{
			timer.Stop();
			timer.Dispose();
			if (failure != null)
				throw new Exception("in a dialog: " + failure.Message, failure);
		}
	}
}
