/*
 * Drives the claim screens through their controls and checks what they write to GDLBXA, GDLBXB and
 * GDLBXD, plus the files written under the sync data folder. NewClaim gives the save and submit
 * tests a saved two-line claim to start from. The freight and list tests build their own orders
 * with Db.Order and Db.Flow. A Dialogs scope collects the messages the screens show, so tests can
 * read the last one. Its On handlers answer the confirmation forms, such as FrmTiShi, that the
 * screens open.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZhiBanCommon;
using Xunit;

namespace BXD.Tests
{
	/// <summary>
	/// Writing, submitting and listing claims: FrmEdit, FrmTiShi, FrmList.
	/// </summary>
	public class ClaimTests
	{
		public ClaimTests()
		{
			// xUnit creates a new instance for every test, so this call runs before each test
			// method.
			Db.Reset();
		}

		// A new claim as FrmList's 新增 opens it: two lines, a fee picked for each, amounts typed.
		private static FrmEdit NewClaim(Dialogs dialogs)
		{
			FrmEdit edit = new FrmEdit();
			edit.Show();
			var g = Ui.Get<MyC1FlexGrid>(edit, "c1FlexGrid1");
			var fee = Ui.Get<ComboBox>(edit, "comboBox1");
			Ui.Click(edit, "btnAdd");
			Ui.Click(edit, "btnAdd");
			// Each fee is picked by editing the 费用名称 cell and then setting comboBox1's index, as
			// GridTests shows the combo acting as that cell's editor; indices 0 and 3 give the
			// codes later read back as 61,64.
			Ui.Edit(g, 1, "费用名称", null);
			fee.SelectedIndex = 0;
			Ui.Edit(g, 1, "金额", "120.5");
			Ui.Edit(g, 2, "费用名称", null);
			fee.SelectedIndex = 3;
			Ui.Edit(g, 2, "金额", "30");
			Ui.Edit(g, 2, "事由", "出租车");
			Ui.Click(edit, "btnSave");
			// Fails right here if the save did not report success, so every test using this helper
			// starts from a stored claim.
			Assert.Equal("保存成功", dialogs.Last);
			return edit;
		}

		[Fact]
		public void A_new_claim_is_saved_with_its_lines_reopened_and_updated()
		{
			using (var dialogs = new Dialogs())
			{
				string id;
				using (FrmEdit edit = NewClaim(dialogs))
				{
					// 120.5 + 30 = 150.5; the box shows the sum as typed, while the stored BXA08
					// reads 150.50.
					Assert.Equal("150.5", Ui.Get<TextBox>(edit, "txtTotal").Text);
					// The code is the current year followed by a 14-digit counter ending in 1,
					// since this is the only claim saved in the test.
					Assert.Equal(DateTime.Now.Year + "00000000000001", Ui.Get<TextBox>(edit, "txtCode").Text);
					Assert.True(Ui.Get<Button>(edit, "btnTijiao").Enabled);
					// The id is kept because the form is disposed when this block ends.
					id = edit.BillID;
				}
				// The filter on BXA23, BXA85 and BXA13 makes the query return nothing, and the
				// assert fail, unless those columns hold the values a new claim gets.
				Assert.Equal("150.50", Data.GetOneResult("select BXA08 from GDLBXA where BXA23=2 and BXA85=0 and BXA13='0001' and BXA01=" + id));
				// group_concat ordered by BXB03 lists each line's BXB05 in row order, so the first
				// line's code comes first.
				Assert.Equal("61,64", Data.GetOneResult("select group_concat(BXB05 order by BXB03) from GDLBXB where BXB02=" + id));
				Assert.Equal("出租车", Data.GetOneResult("select BXB12 from GDLBXB where BXB03=2 and BXB02=" + id));
				// the reopened claim keeps its own date, also when saved again
				Data.ExecuteNoneQuery("update GDLBXA set BXA06='2026-03-05' where BXA01=" + id);
				// Setting BillID before Show makes the form load the stored claim instead of a
				// blank one.
				using (FrmEdit edit = new FrmEdit { BillID = id })
				{
					edit.Show();
					var g = Ui.Get<MyC1FlexGrid>(edit, "c1FlexGrid1");
					// Two lines plus the header row give three grid rows.
					Assert.Equal(3, g.Rows.Count);
					Assert.Equal("交通费", g.Rows[2]["费用名称"]);
					Assert.Equal(new DateTime(2026, 3, 5), Ui.Get<DateTimePicker>(edit, "dateTimePicker1").Value.Date);
					Ui.Edit(g, 2, "金额", "40");
					Assert.Equal("160.50", Ui.Get<TextBox>(edit, "txtTotal").Text);
					Ui.Click(edit, "btnSave");
				}
				// left(BXA06,10) cuts the stored value to its date part, so the check holds
				// whatever time the column carries.
				Assert.Equal("2026-03-05 160.50", Data.GetOneResult("select concat(left(BXA06,10),' ',BXA08) from GDLBXA where BXA01=" + id));
				// Saving again leaves two lines, not four.
				Assert.Equal("2", Data.GetOneResult("select count(*) from GDLBXB where BXB02=" + id));
			}
		}

		[Fact]
		public void A_claim_without_lines_is_not_saved_and_a_deleted_line_leaves_the_total()
		{
			using (var dialogs = new Dialogs())
			using (FrmEdit edit = new FrmEdit())
			{
				edit.Show();
				// Saving with no lines shows the empty-list message and writes no GDLBXA row.
				Ui.Click(edit, "btnSave");
				Assert.Equal("报销单的记录不能为空", dialogs.Last);
				Assert.Equal("0", Data.GetOneResult("select count(*) from GDLBXA"));
				var g = Ui.Get<MyC1FlexGrid>(edit, "c1FlexGrid1");
				Ui.Click(edit, "btnAdd");
				Ui.Click(edit, "btnAdd");
				Ui.Edit(g, 1, "金额", "10");
				Ui.Edit(g, 2, "金额", "5");
				// Selects the line of 10 so btnDel removes it, leaving the line of 5.
				g.Row = 1;
				Ui.Click(edit, "btnDel");
				// The delete asks for confirmation first; the row count below shows it went
				// through.
				Assert.Equal("您确定要执行删除操作吗？", dialogs.Last);
				Assert.Equal(2, g.Rows.Count);
				// The total is recomputed from the remaining line: 10 + 5 − 10 = 5.
				Assert.Equal("5", Ui.Get<TextBox>(edit, "txtTotal").Text);
			}
		}

		[Fact]
		public void Submitting_confirms_starts_the_flow_and_stores_head_office_keys()
		{
			using (var dialogs = new Dialogs())
			using (FrmEdit edit = NewClaim(dialogs))
			{
				string shown = null;
				// This handler reads the confirmation form's total, detail and role boxes, then
				// cancels, so nothing is submitted.
				dialogs.On<FrmTiShi>(f => { shown = string.Join("|", Ui.Get<TextBox>(f, "txtTotalMoney").Text, Ui.Get<TextBox>(f, "txtDetail").Text, Ui.Get<TextBox>(f, "txtRole").Text); Ui.Click(f, "btnCancel"); });
				Ui.Click(edit, "btnTijiao");
				// The detail gives each line as fee name, three spaces and the amount with two
				// decimals, each ending in a newline; with no matching flow the role box shows the
				// no-flow text.
				Assert.Equal("150.50|差旅费   120.50\n交通费   30.00\n|没有设置相应的基本流程", shown);
				// Confirming without a flow fails with the same text plus an exclamation mark.
				dialogs.On<FrmTiShi>(f => Ui.Click(f, "btnSure"));
				Ui.Click(edit, "btnTijiao");
				Assert.Equal("没有设置相应的基本流程!", dialogs.Last);

				Db.Flow("2", 0, 1000, "1");
				dialogs.On<FrmTiShi>(f => { shown = Ui.Get<TextBox>(f, "txtRole").Text; Ui.Click(f, "btnSure"); });
				Ui.Click(edit, "btnTijiao");
				// With Db.Flow called for this claim's kind and amount range, the role box names
				// the approving role and the submit succeeds.
				Assert.Equal("部门经理", shown);
				Assert.Equal("提交成功!", dialogs.Last);
				// A submitted claim cannot be submitted again from this form.
				Assert.False(Ui.Get<Button>(edit, "btnTijiao").Enabled);
				// The inner join on BXA04 returns no row, and Rows[0] throws, unless the claim is
				// linked to its oo_FlowState row.
				DataTable row = Data.GetDataTable("select BXA85,BXA19,BXA20,F.ForeignID,F.bSynced from GDLBXA inner join oo_FlowState F on F.sysFlStID=BXA04 where GDLBXA.BXA01=" + edit.BillID);
				Assert.Equal(1, row.Rows[0]["BXA85"]);
				// BXA19 and the flow's ForeignID must be positive keys after the submit, and
				// bSynced true.
				Assert.True(long.Parse(row.Rows[0]["BXA19"].ToString()) > 0);
				Assert.True(long.Parse(row.Rows[0]["ForeignID"].ToString()) > 0);
				Assert.Equal(true, row.Rows[0]["bSynced"]);
				// the stand-in keeps the claim, its lines and its flow as sent
				string kept = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.data/sync"), "*-SyncBXDInfo-insert.keys")
					.First(f => File.ReadAllText(f).StartsWith(row.Rows[0]["BXA19"] + " "));
				// The .keys file whose text starts with this claim's BXA19 shares its name with an
				// .xml file holding the sent DataSet, which is checked for both lines, the flow
				// state and the claim id.
				DataSet sent = new DataSet();
				sent.ReadXml(Path.ChangeExtension(kept, ".xml"));
				Assert.Equal(2, sent.Tables["GDLBXB"].Rows.Count);
				Assert.Equal("1", sent.Tables["oo_FlowState"].Rows[0]["cAuditing"]);
				Assert.Equal(edit.BillID, sent.Tables["GDLBXA"].Rows[0]["BXA01"].ToString());
			}
		}

		[Fact]
		public void Freight_plates_become_freight_lines_and_their_rows_are_saved()
		{
			// The column names match what FrmEdit reads from dtYunFee; the plates and amounts
			// agree with StrBanHao and StrFee.
			DataTable freight = new DataTable();
			foreach (string c in "版号,序号,目的地,运费,发版方式,货车牌号,联系人,电话,发车时间,发版司机,发版车号".Split(','))
				freight.Columns.Add(c);
			freight.Rows.Add("B-01", "1", "上海", "300", "汽运", "沪A1234", "王", "123", "8:00", "赵", "7");
			freight.Rows.Add("B-02", "2", "杭州", "200.5", "汽运", "浙A1", "李", "456", "9:00", "钱", "8");
			using (var dialogs = new Dialogs())
			using (FrmEdit edit = new FrmEdit { StrBanHao = "B-01,B-02", StrFee = "300,200.5", dtYunFee = freight })
			{
				// Setting StrBanHao, StrFee and dtYunFee before Show fills the grid with one 运费
				// line per plate.
				edit.Show();
				var g = Ui.Get<MyC1FlexGrid>(edit, "c1FlexGrid1");
				Assert.Equal(3, g.Rows.Count);
				Assert.Equal("运费", g.Rows[2]["费用名称"]);
				// 事由 joins 版号:, the plate, 运费: and the amount with no separator.
				Assert.Equal("版号:B-02运费:200.5", g.Rows[2]["事由"]);
				// 300 + 200.5 = 500.5.
				Assert.Equal("500.5", Ui.Get<TextBox>(edit, "txtTotal").Text);
				Ui.Click(edit, "btnSave");
				Assert.Equal("65,65", Data.GetOneResult("select group_concat(BXB05) from GDLBXB where BXB02=" + edit.BillID));
				// GDLBXD gets one row per plate, with the plate in BXD02 and the destination in
				// BXD04.
				Assert.Equal("B-01 上海,B-02 杭州", Data.GetOneResult("select group_concat(concat(BXD02,' ',BXD04) order by BXD02) from GDLBXD"));
			}
		}

		[Fact]
		public void The_claim_list_queries_by_date_category_and_status_and_deletes_unsubmitted_claims()
		{
			Db.Flow("2", 0, 1000, "1");
			string open = Db.Order(2, 10m), submitted = Db.Order(2, 20m);
			Db.Order(3, 30m);
			// Only submitted goes through HD_sp_SubmitBXD; open stays unsubmitted.
			Data.GetOneResult("HD_sp_SubmitBXD @p_ID=" + submitted);
			// the start picker's date (a month back) counts whatever the time of day
			Data.ExecuteNoneQuery("update GDLBXA set BXA06=date_sub(curdate(),interval 1 month) where BXA01=" + open);
			using (var dialogs = new Dialogs())
			{
				FrmList list = FrmList.DefInstance;
				list.Show();
				var g = Ui.Get<MyC1FlexGrid>(list, "c1FlexGrid1");
				// With the default filters the header plus two rows are listed.
				Assert.Equal(3, g.Rows.Count);
				// The 选择 column is boolean so rows can be ticked for deletion.
				Assert.Equal(typeof(bool), ((DataTable)g.DataSource).Columns["选择"].DataType);
				Assert.False(g.Cols["ID"].Visible);
				// Unticking chkTijiao leaves only the unsubmitted claim.
				Ui.Get<CheckBox>(list, "chkTijiao").Checked = false;
				Ui.Click(list, "btnQuery");
				Assert.Equal(2, g.Rows.Count);
				Assert.Equal(open, g.Rows[1]["ID"].ToString());
				Ui.Get<CheckBox>(list, "chkTijiao").Checked = true;
				Ui.Get<ComboBox>(list, "cmbType").SelectedIndex = 1;
				Ui.Click(list, "btnQuery");
				Assert.Equal(submitted, g.Rows[1]["ID"].ToString());
				Ui.Get<ComboBox>(list, "cmbType").SelectedIndex = 0;
				// With dateTimePicker2 moved to yesterday, only the claim dated a month back is
				// listed.
				Ui.Get<DateTimePicker>(list, "dateTimePicker2").Value = DateTime.Now.AddDays(-1);
				Ui.Click(list, "btnQuery");
				Assert.Equal(2, g.Rows.Count);
				Assert.Equal(open, g.Rows[1]["ID"].ToString());
				// Moving it a minute ahead brings today's claims back before the deletes.
				Ui.Get<DateTimePicker>(list, "dateTimePicker2").Value = DateTime.Now.AddMinutes(1);
				Ui.Click(list, "btnQuery");

				// Deleting with nothing ticked only shows a message.
				Ui.Click(list, "btnDel");
				Assert.Equal("请选择要删除的记录!", dialogs.Last);
				g.Rows[1]["选择"] = true;
				g.Rows[2]["选择"] = true;
				// When a submitted claim is among the ticked rows the whole delete is refused, and
				// no claim has BXA90 set.
				Ui.Click(list, "btnDel");
				Assert.Equal("此报销单已提交，不能删除!", dialogs.Last);
				Assert.Equal("0", Data.GetOneResult("select sum(BXA90) from GDLBXA"));
				g.Rows[2]["选择"] = false;
				Ui.Click(list, "btnDel");
				Assert.Equal("删除成功", dialogs.Last);
				// Deleting sets BXA90 and the line's BXB90 to 1 but keeps both rows in the tables,
				// while the grid drops the claim.
				Assert.Equal("1 1", Data.GetOneResult("select concat(BXA90,' ',(select BXB90 from GDLBXB where BXB02=BXA01)) from GDLBXA where BXA01=" + open));
				Assert.Equal(2, g.Rows.Count);
				list.Close();
			}
		}
	}
}
