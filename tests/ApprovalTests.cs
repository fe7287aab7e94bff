/*
 * Approves and rejects claims through FrmAuditList and FrmAuditingBXD and checks what ends up in
 * GDLBXA and GDLBXB. xUnit makes a new instance for each fact, so the constructor's setup runs
 * before every test. The fourth test then resets and builds its own order with a two-entry flow.
 * Each test calls Password before the click that asks for the password, then checks dialogs.Last
 * or dialogs.Messages and the Status string.
 */
using System.Linq;
using System.Windows.Forms;
using ZhiBanCommon;
using Xunit;

namespace BXD.Tests
{
	/// <summary>
	/// Approving and rejecting: FrmAuditList, FrmAuditingBXD, the password box.
	/// </summary>
	public class ApprovalTests
	{
		/// <summary>
		/// Ids of the constructor's two orders: first was passed the amounts 60 and 40, and second
		/// was passed 20. The asserts expect these sums back in BXA09.
		/// </summary>
		private readonly string first, second;

		public ApprovalTests()
		{
			Db.Reset();
			Db.Flow("2", 0, 1000, "1");
			first = Db.Order(2, 60m, 40m);
			second = Db.Order(2, 20m);
			Db.Submit(first);
			Db.Submit(second);
			// the approval's own sync marks them again
			Data.ExecuteNoneQuery("update GDLBXA set BXA20=0");
			Program.SignIn("lisi");
		}

		private static void Password(Dialogs dialogs, string password)
		{
			// The handler types the password into the InputBox's txtPwd and presses btnOK. A wrong
			// one makes the form show its password error instead of acting, as the first test
			// checks.
			dialogs.On<InputBox>(f => { Ui.Get<TextBox>(f, "txtPwd").Text = password; Ui.Click(f, "btnOK"); });
		}

		/// <summary>Opens the order in FrmAuditingBXD, sets one line's 批准金额 without leaving the cell, and approves.</summary>
		private static void ApproveInDetail(Dialogs dialogs, string id, int line, string amount)
		{
			FrmAuditingBXD detail = FrmAuditingBXD.DefInstance;
			detail.txtNum.Text = Db.Serial(id);
			detail.Show();
			Ui.Edit(Ui.Get<MyC1FlexGrid>(detail, "C1FlexGrid1"), line, "批准金额", amount);
			Password(dialogs, "123");
			detail.btnPass.PerformClick();
			detail.Close();
		}

		private static string Status(string id)
		{
			// Joins BXA85, BXA09 and BXA20 with spaces, turning a null BXA09 or BXA20 into empty
			// text. "1  0" has two spaces because BXA09 is still null, while "2 100.00 1" is state
			// 2, amount 100.00 and BXA20 1.
			return Data.GetOneResult("select concat(BXA85,' ',ifnull(BXA09,''),' ',ifnull(BXA20,'')) from GDLBXA where BXA01=" + id);
		}

		[Fact]
		public void The_list_approves_and_rejects_the_ticked_claims_after_the_password()
		{
			using (var dialogs = new Dialogs())
			{
				FrmAuditList list = FrmAuditList.DefInstance;
				list.Show();
				var g = Ui.Get<MyC1FlexGrid>(list, "C1FlexGrid1");
				// The three rows are the header and the two orders, which is why every loop over
				// rows here starts at 1.
				Assert.Equal(3, g.Rows.Count);
				Assert.Equal("本人未审批", g.Rows[1]["当前状态"]);
				Assert.Same(Ui.Get<ContextMenu>(list, "contextMenu1"), g.ContextMenu);

				g.Rows[1]["选择"] = true;
				Password(dialogs, "wrong");
				Ui.Click(list, "btnPass");
				Assert.Equal("密码验证不正确,请从新输入密码!", dialogs.Last);
				// The wrong password leaves the first order untouched: state 1, no amount, and
				// BXA20 still 0.
				Assert.Equal("1  0", Status(first));

				Password(dialogs, "123");
				Ui.Click(list, "btnPass");
				Assert.Equal("操作成功", dialogs.Last);
				// 100.00 is 60 plus 40, both lines approved in full, and BXA20 is back at 1.
				Assert.Equal("2 100.00 1", Status(first));

				g.Rows[2]["选择"] = true;
				Password(dialogs, "123");
				Ui.Click(list, "btnNotPass");
				// Rejecting writes state 9 and an amount of 0.00.
				Assert.Equal("9 0.00 1", Status(second));

				// both are handled now: the handled part lists them with their state
				Ui.Get<CheckBox>(list, "checkBox1").Checked = false;
				Ui.Get<CheckBox>(list, "checkBox2").Checked = true;
				Ui.Click(list, "btnQuery");
				// The states are sorted so that the assertion does not depend on the grid's row
				// order.
				Assert.Equal(new[] { "未付款", "未批准" }, Enumerable.Range(1, g.Rows.Count - 1).Select(i => g.Rows[i]["当前状态"].ToString()).OrderBy(s => s));
				list.Close();
			}
		}

		[Fact]
		public void The_detail_saves_each_lines_approved_amount_and_opinion()
		{
			using (var dialogs = new Dialogs())
			{
				FrmAuditList list = FrmAuditList.DefInstance;
				list.Show();
				var g = Ui.Get<MyC1FlexGrid>(list, "C1FlexGrid1");
				g.Row = 1;
				Ui.Get<MenuItem>(list, "menuItem1").PerformClick();
				FrmAuditingBXD detail = FrmAuditingBXD.DefInstance;
				var lines = Ui.Get<MyC1FlexGrid>(detail, "C1FlexGrid1");
				// The three rows are the header and the first order's two lines.
				Assert.Equal(3, lines.Rows.Count);
				Assert.True(detail.btnPass.Enabled);
				Ui.Edit(lines, 1, "批准金额", "50");
				Ui.Edit(lines, 2, "审批意见", "发票不全");
				Ui.Edit(lines, 1, "金额", "1");
				// The attempt to set 金额 to 1 is not kept, so the line still shows its 60.00.
				Assert.Equal("60.00", lines.Rows[1]["金额"].ToString());
				Assert.Equal("90", Ui.Get<TextBox>(detail, "txtPassMoney").Text);
				Ui.Get<TextBox>(detail, "txtOpinion").Text = "同意";
				Password(dialogs, "123");
				detail.btnPass.PerformClick();
				Assert.Equal("操作成功", dialogs.Last);
				string id = Data.GetOneResult("select BXA01 from GDLBXA where BXA02=" + detail.txtNum.Text);
				Assert.Equal("2 90.00 1", Status(id));
				Assert.Equal("同意", Data.GetOneResult("select BXA11 from GDLBXA where BXA01=" + id));
				Assert.Equal("50.00 ,40.00 发票不全", Data.GetOneResult("select group_concat(concat(BXB09,' ',ifnull(BXB11,'')) order by BXB03) from GDLBXB where BXB02=" + id));
				detail.Close();
				list.Close();
			}
		}

		[Fact]
		public void The_detail_sends_the_total_with_the_last_edit()
		{
			using (var dialogs = new Dialogs())
				ApproveInDetail(dialogs, second, 1, "15");
			Assert.Equal("2 15.00 1", Status(second));
		}

		[Fact]
		public void The_list_keeps_the_amounts_an_earlier_step_approved()
		{
			Db.Reset();
			Db.Flow("2", 0, 1000, "1", "2");
			string id = Db.Order(2, 300m, 150.50m);
			Db.Submit(id);
			Program.SignIn("lisi");
			using (var dialogs = new Dialogs())
			{
				ApproveInDetail(dialogs, id, 2, "100");
				Program.SignIn("wangwu");
				FrmAuditList list = FrmAuditList.DefInstance;
				list.Show();
				Ui.Get<MyC1FlexGrid>(list, "C1FlexGrid1").Rows[1]["选择"] = true;
				Password(dialogs, "123");
				Ui.Click(list, "btnPass");
				Assert.Equal("操作成功", dialogs.Last);
				list.Close();
			}
			Assert.Equal("2 400.00 1", Status(id));
			Assert.Equal("300.00,100.00", Data.GetOneResult("select group_concat(BXB09 order by BXB03) from GDLBXB where BXB02=" + id));
		}

		[Fact]
		public void A_bad_service_address_fails_only_the_sync_in_the_list_and_the_detail()
		{
			string[] more = { Db.Order(2, 5m), Db.Order(2, 6m), Db.Order(2, 7m) };
			foreach (string id in more)
				Db.Submit(id);
			Data.ExecuteNoneQuery("update GDLBXA set BXA20=0");
			// With 'abc' in parameter 1001, each claim handled below gives the sync error message.
			Data.ExecuteNoneQuery("update 参数表 set 参数='abc' where 参数名称='1001'");
			using (var dialogs = new Dialogs())
			{
				FrmAuditList list = FrmAuditList.DefInstance;
				list.Show();
				var g = Ui.Get<MyC1FlexGrid>(list, "C1FlexGrid1");
				foreach (string id in new[] { first, second, more[0] })
				{
					// Rows are found by 流水号 because their order in the grid is not asserted. first
					// and second are ticked, and more[0] is left for the rejection.
					int row = Enumerable.Range(1, g.Rows.Count - 1).Single(i => g.Rows[i]["流水号"].ToString() == Db.Serial(id));
					g.Rows[row]["选择"] = id != more[0];
				}
				Password(dialogs, "123");
				Ui.Click(list, "btnPass");
				for (int i = 1; i < g.Rows.Count; i++)
					g.Rows[i]["选择"] = g.Rows[i]["流水号"].ToString() == Db.Serial(more[0]);
				Password(dialogs, "123");
				Ui.Click(list, "btnNotPass");
				list.Close();

				ApproveInDetail(dialogs, more[1], 1, "6");
				FrmAuditingBXD detail = FrmAuditingBXD.DefInstance;
				detail.txtNum.Text = Db.Serial(more[2]);
				detail.Show();
				Password(dialogs, "123");
				detail.btnNotPass.PerformClick();
				detail.Close();
				// Five messages: two for the list approval of first and second, one for rejecting
				// more[0], and one each for the two actions in the detail.
				Assert.Equal(Enumerable.Repeat("同步没有成功，请重新操作！", 5), dialogs.Messages);
			}
			// Each claim still gets its new state and amount, while BXA20 stays at the 0 set
			// above.
			Assert.Equal(new[] { "2 100.00 0", "2 20.00 0", "9 0.00 0", "2 6.00 0", "9 0.00 0" }, new[] { first, second, more[0], more[1], more[2] }.Select(Status));
		}

		[Fact]
		public void The_detail_is_read_only_when_it_is_not_the_users_turn()
		{
			Program.SignIn("wangwu");
			FrmAuditingBXD detail = FrmAuditingBXD.DefInstance;
			detail.txtNum.Text = Db.Serial(first);
			detail.Show();
			Assert.Equal("张三", Ui.Get<TextBox>(detail, "txtPerson").Text);
			// Neither button is enabled for a user whose turn it is not, though the claim's person
			// is still shown.
			Assert.False(detail.btnPass.Enabled);
			Assert.False(detail.btnNotPass.Enabled);
			detail.Close();
		}
	}
}
