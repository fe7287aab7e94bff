/*
 * Drives the category form (FrmTypeEdit) and the flow form (FrmFlowEdit) through their own
 * controls, read by reflection through Ui, while a Dialogs instance records each message box and
 * answers the role picker. Each test starts from the data Db.Reset reloads, so the counts the
 * tests read back cover only the seeded rows plus what the test saved. Role choices go through
 * PickRoles, which queues one FrmRefRole handler; it has to be queued before the double-click that
 * opens that dialog, because each modal picker takes the oldest waiting handler. The saved results
 * are then checked in sb_FlowType, oo_Flow and oo_Step.
 */
using System.Linq;
using System.Windows.Forms;
using ZhiBanCommon;
using Xunit;

namespace BXD.Tests
{
	/// <summary>
	/// Categories and approval flows: FrmTypeEdit, FrmFlowEdit, FrmRefRole.
	/// </summary>
	public class SetupTests
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so the reset runs before each one.
		/// </summary>
		public SetupTests()
		{
			Db.Reset();
		}

		/// <summary>
		/// Every call overwrites all five boxes, so text from a refused attempt cannot carry into
		/// the next one.
		/// </summary>
		private static void Fill(FrmTypeEdit form, string code, string name, string min, string max)
		{
			Ui.Get<TextBox>(form, "txtCode").Text = code;
			Ui.Get<TextBox>(form, "txtName").Text = name;
			Ui.Get<TextBox>(form, "txtMinValue").Text = min;
			Ui.Get<TextBox>(form, "txtMaxValue").Text = max;
			Ui.Get<TextBox>(form, "txtrange").Text = "日常费用";
		}

		[Fact]
		public void A_category_is_saved_synced_and_updated_and_clashes_or_bad_amounts_are_refused()
		{
			using (var dialogs = new Dialogs())
			{
				using (FrmTypeEdit form = new FrmTypeEdit { TypeNumber = "2" })
				{
					form.Show();
					// A maximum of "abc" is not a number, so the save is refused and the form
					// stays open for the corrected retry.
					Fill(form, "C01", "日常", "0", "abc");
					Ui.Click(form, "btnSaveContinue");
					Assert.Equal("保存失败", dialogs.Last);
					Fill(form, "C01", "日常", "0", "5000");
					Ui.Click(form, "btnSaveContinue");
					Assert.Equal("保存成功！", dialogs.Last);
					// After save-and-continue the code box is empty again, ready for the next
					// category.
					Assert.Equal("", Ui.Get<TextBox>(form, "txtCode").Text);
					// This one differs from C01 in its code and in a band that starts where C01's
					// ends at 5000, yet it is still refused as existing.
					Fill(form, "C02", "日常", "5000", "10000");
					Ui.Click(form, "btnSaveContinue");
					Assert.Equal("相同的类别设置已经存在!", dialogs.Last);
				}
				// Asking for a positive ForeignID means the stored row must carry an outside key
				// as well as its own id; no matching row reads as "".
				string id = Data.GetOneResult("select sysTypeID from sb_FlowType where cType2='C01' and iType=2 and iMaxVal=5000 and ForeignID>0");
				Assert.NotEqual("", id);
				// Opening with TypeID loads the stored row, which the name check proves before the
				// maximum is changed.
				using (FrmTypeEdit form = new FrmTypeEdit { TypeNumber = "2", TypeID = id })
				{
					form.Show();
					Assert.Equal("日常", Ui.Get<TextBox>(form, "txtName").Text);
					Ui.Get<TextBox>(form, "txtMaxValue").Text = "8000";
					Ui.Click(form, "btnSaveexit");
					Assert.Equal("保存成功！", dialogs.Last);
				}
				// "1 8000.00" means one row in all, so the edit updated C01 instead of inserting,
				// the refused attempts wrote nothing, and the new maximum reads back with two
				// decimals.
				Assert.Equal("1 8000.00", Data.GetOneResult("select concat(count(*),' ',max(iMaxVal)) from sb_FlowType"));
			}
		}

		/// <summary>
		/// The queued handler ticks exactly the boxes whose text is in roles and clears the rest,
		/// so calling it with no roles leaves the step with no role at all.
		/// </summary>
		private static void PickRoles(Dialogs dialogs, params string[] roles)
		{
			dialogs.On<FrmRefRole>(f =>
			{
				foreach (CheckBox box in Ui.Get<GroupBox>(f, "grpRole").Controls)
					box.Checked = roles.Contains(box.Text);
				Ui.Click(f, "btnsure");
			});
		}

		[Fact]
		public void A_flow_is_built_from_steps_with_roles_saved_and_reopened()
		{
			// Two kind-2 categories are seeded with bands 0..100 and 100..200, and their flows and
			// steps are then deleted so only the categories remain; index 1 picks the second one,
			// and its name "类别2100" comes back on reopening.
			Db.Flow("2", 0, 100, "1");
			Db.Flow("2", 100, 200, "1");
			Data.ExecuteNoneQuery("delete from oo_Flow");
			Data.ExecuteNoneQuery("delete from oo_Step");
			using (var dialogs = new Dialogs())
			{
				string id;
				using (FrmFlowEdit form = new FrmFlowEdit { TypeNumber = "2" })
				{
					form.Show();
					var g = Ui.Get<MyC1FlexGrid>(form, "c1FlexGrid1");
					Ui.Get<ComboBox>(form, "cmbuseDept").SelectedValue = "001001";
					Ui.Get<TextBox>(form, "txtTypeName").Text = "销售部流程";
					Ui.Get<ComboBox>(form, "cmbType").SelectedIndex = 1;
					for (int i = 0; i < 3; i++)
						Ui.Click(form, "btnAdd");
					// Row 1 gets two roles, which come back joined by commas, with their ids in
					// the same order.
					PickRoles(dialogs, "部门经理", "财务");
					Ui.DoubleClick(g, 1);
					g.Rows[1]["需要全部通过"] = true;
					PickRoles(dialogs, "财务");
					Ui.DoubleClick(g, 2);
					Assert.Equal("部门经理,财务", g.Rows[1]["角色"]);
					Assert.Equal("1,2", g.Rows[1]["角色ID"]);
					// a step left without a role in the role dialog is refused
					PickRoles(dialogs);
					Ui.DoubleClick(g, 3);
					// The save stops at the roleless step 3 and moves the grid's row there, so
					// btnDel removes that step.
					Ui.Click(form, "btnSaveExit");
					Assert.Equal("审批步骤的角色不能为空", dialogs.Last);
					Assert.Equal(3, g.Row);
					Ui.Click(form, "btnDel");
					// the two steps change places, and their numbers stay in order
					g.Row = 2;
					Ui.Click(form, "btnaddone");
					Assert.Equal("财务", g.Rows[1]["角色"]);
					Assert.Equal(false, g.Rows[1]["需要全部通过"]);
					Assert.Equal(1, g.Row);
					// btnbuttom sends it back to the end, and the step column is renumbered so
					// that row 2 reads 2.
					Ui.Click(form, "btnbuttom");
					Assert.Equal("财务", g.Rows[2]["角色"]);
					Assert.Equal("2", g.Rows[2]["步骤"].ToString());
					Ui.Click(form, "btnSaveExit");
					// strID is still readable after the form has been disposed by a successful
					// save.
					Assert.True(form.IsDisposed);
					id = form.strID;
				}
				// oo_Step holds one row per role of each step: step 1 has roles 1 and 2, both with
				// bAllFinish 1; step 2 has role 2 with 0.
				Assert.Equal("1 1 1,1 2 1,2 2 0", Data.GetOneResult("select group_concat(concat(iStep,' ',iRoleID,' ',bAllFinish) order by iStep,iRoleID) from oo_Step where sysFlowID=" + id));
				Assert.True(long.Parse(Data.GetOneResult("select ForeignID from oo_Flow where sysFlowID=" + id)) > 0);
				using (FrmFlowEdit form = new FrmFlowEdit { TypeNumber = "2", strID = id })
				{
					form.Show();
					var g = Ui.Get<MyC1FlexGrid>(form, "c1FlexGrid1");
					// Row 0 is the header, so three rows are the two saved steps.
					Assert.Equal(3, g.Rows.Count);
					Assert.Equal("部门经理,财务", g.Rows[1]["角色"]);
					Assert.Equal(true, g.Rows[1]["需要全部通过"]);
					Assert.Equal("001001", Ui.Get<ComboBox>(form, "cmbuseDept").SelectedValue);
					Assert.Equal("类别2100", Ui.Get<ComboBox>(form, "cmbType").Text);
				}
				// a second flow for the same department and category is refused
				using (FrmFlowEdit form = new FrmFlowEdit { TypeNumber = "2" })
				{
					form.Show();
					Ui.Get<ComboBox>(form, "cmbuseDept").SelectedValue = "001001";
					Ui.Get<ComboBox>(form, "cmbType").SelectedIndex = 1;
					Ui.Click(form, "btnAdd");
					Ui.Click(form, "btnSaveExit");
					Assert.Equal("相同部门、相同类别的审批流程已存在", dialogs.Last);
				}
			}
		}

		/// <summary>
		/// Here one category is seeded and index 0 picks it. After the refusal the cursor sits on
		/// step 2, so btnaddone moves that step up and btnDel then deletes the roleless step that
		/// has dropped to row 1. The step cell of the remaining row is edited to "1步", and the
		/// saved row has step 1 and role 2.
		/// </summary>
		[Fact]
		public void A_step_left_without_a_role_is_refused_and_moves_and_a_typed_step_is_saved()
		{
			Db.Flow("2", 0, 100, "1");
			Data.ExecuteNoneQuery("delete from oo_Flow");
			Data.ExecuteNoneQuery("delete from oo_Step");
			using (var dialogs = new Dialogs())
			using (FrmFlowEdit form = new FrmFlowEdit { TypeNumber = "2" })
			{
				form.Show();
				var g = Ui.Get<MyC1FlexGrid>(form, "c1FlexGrid1");
				Ui.Get<ComboBox>(form, "cmbuseDept").SelectedValue = "001001";
				Ui.Get<ComboBox>(form, "cmbType").SelectedIndex = 0;
				Ui.Click(form, "btnAdd");
				Ui.Click(form, "btnAdd");
				PickRoles(dialogs, "财务");
				Ui.DoubleClick(g, 1);
				// the added step 2 has never had a role picked
				Ui.Click(form, "btnSaveExit");
				Assert.Equal("审批步骤的角色不能为空", dialogs.Last);
				Ui.Click(form, "btnaddone");
				Assert.Equal("财务", g.Rows[2]["角色"]);
				Ui.Click(form, "btnDel");
				Ui.Edit(g, 1, "步骤", "1步");
				Ui.Click(form, "btnSaveExit");
				Assert.True(form.IsDisposed);
			}
			Assert.Equal("1 2", Data.GetOneResult("select concat(iStep,' ',iRoleID) from oo_Step"));
		}
	}
}
