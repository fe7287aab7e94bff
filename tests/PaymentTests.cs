/*
 * Drives the payment-request and payment screens and checks the GDLBXA and GDLBXB columns they
 * write. Row reads several GDLBXA columns of one order, joined by spaces with concat_ws. Approved
 * calls Db.Submit and then sets BXA85, BXA09, BXA20 and BXB09 directly, so the pay tests do not
 * run the approval procedures. Print and preview are checked for both order kinds through FrmPay.
 */
using System.Windows.Forms;
using ZhiBanCommon;
using Xunit;

namespace BXD.Tests
{
	/// <summary>
	/// Payment requests and paying: FrmPayApply, FrmPayApplyList, FrmPayList, FrmPay.
	/// </summary>
	public class PaymentTests
	{
		public PaymentTests()
		{
			Db.Reset();
		}

		private static string Row(string id, string columns)
		{
			return Data.GetOneResult("select concat_ws(' '," + columns + ") from GDLBXA where BXA01=" + id);
		}

		[Fact]
		public void A_payment_request_is_saved_with_capitals_pay_mode_and_payee_then_submitted()
		{
			Db.Flow("3", 0, 10000, "1");
			using (var dialogs = new Dialogs())
			using (FrmPayApply form = new FrmPayApply())
			{
				form.Show();
				Ui.Get<YCH.Windows.Forms.TextBox>(form, "txtMoney").Text = "1234.5";
				// Typing the amount fills the capitals box at once: 1234.5 gives 壹仟贰佰叁拾肆元伍角整.
				Assert.Equal("壹仟贰佰叁拾肆元伍角整", Ui.Get<TextBox>(form, "txtMoneyCaptial").Text);
				Ui.Get<ComboBox>(form, "cmbPayFormat").SelectedIndex = 2;
				Ui.Get<TextBox>(form, "txtCustomer").Text = "华东印务";
				Ui.Get<TextBox>(form, "txtBankCode").Text = "工行 6222";
				Ui.Get<TextBox>(form, "txtReason").Text = "纸款";
				Ui.Click(form, "btnSave");
				Assert.Equal("保存成功", dialogs.Last);
				// The new request is unsubmitted, with BXA85 0, and its total is stored as
				// 1234.50.
				Assert.Equal("3 3 1234.50 0 张三", Row(form.PayID, "BXA23,BXA22,BXA08,BXA85,BXA14"));
				// Bank code, payee and reason go to the single line's BXB06, BXB80 and BXB12.
				Assert.Equal("工行 6222 华东印务 纸款", Data.GetOneResult("select concat_ws(' ',BXB06,BXB80,BXB12) from GDLBXB where BXB02=" + form.PayID));
				string detail = null;
				dialogs.On<FrmTiShi>(f => { detail = Ui.Get<TextBox>(f, "txtDetail").Text; Ui.Click(f, "btnSure"); });
				Ui.Click(form, "btnTiJiao");
				// The confirmation detail is payee, bank code and amount, separated by three
				// spaces and ending in a newline.
				Assert.Equal("华东印务   工行 6222   1234.50\n", detail);
				Assert.Equal("提交成功!", dialogs.Last);
				Assert.Equal("1 1", Row(form.PayID, "BXA85,BXA20"));
				// After the submit, the form's fields become read-only.
				Assert.True(Ui.Get<TextBox>(form, "txtCustomer").ReadOnly);
			}
		}

		[Fact]
		public void The_request_list_queries_deletes_and_opens_requests()
		{
			string open = Db.Order(3, 100m), other = Db.Order(3, 200m);
			Db.Order(2, 300m);
			// All three orders get BXA22 4; other gets BXA85 2 and the rest get 0.
			Data.ExecuteNoneQuery("update GDLBXA set BXA22=4,BXA85=case when BXA01=" + other + " then 2 else 0 end");
			using (var dialogs = new Dialogs())
			{
				FrmPayApplyList list = FrmPayApplyList.DefInstance;
				list.Show();
				var g = Ui.Get<MyC1FlexGrid>(list, "c1FlexGrid1");
				Assert.Equal(3, g.Rows.Count);
				Ui.Get<CheckBox>(list, "chkunpay").Checked = false;
				Ui.Click(list, "btnQuery");
				// Unticking chkunpay leaves the header and one row, open.
				Assert.Equal(2, g.Rows.Count);
				Assert.Equal(open, g.Rows[1]["ID"].ToString());
				Assert.Equal("未提交", g.Rows[1]["当前状态"]);

				dialogs.On<FrmPayApply>(f =>
				{
					Assert.Equal("100.00", Ui.Get<YCH.Windows.Forms.TextBox>(f, "txtMoney").Text);
					Assert.Equal("电子转账", Ui.Get<ComboBox>(f, "cmbPayFormat").Text);
					Assert.Equal(Db.Serial(open), Ui.Get<TextBox>(f, "txtOrder").Text);
					Ui.Click(f, "btnCancel");
				});
				// Double-clicking row 1 opens FrmPayApply for open; the handler checks the loaded
				// fields and cancels, and the next query shows BXA22 still 4.
				Ui.DoubleClick(g, 1);
				Assert.Equal(open, Data.GetOneResult("select BXA01 from GDLBXA where BXA22=4 and BXA01=" + open));

				g.Rows[1]["选择"] = true;
				Ui.Click(list, "btnDel");
				Assert.Equal("删除成功", dialogs.Last);
				// Deleting sets BXA90 to 1 and keeps the row; the grid keeps only its header.
				Assert.Equal("1", Row(open, "BXA90"));
				Assert.Equal(1, g.Rows.Count);
				list.Close();
			}
		}

		// approved claims, synced to head office, whose head-office flag is cleared again
		private static string Approved(params decimal[] lines)
		{
			string id = Db.Order(2, lines);
			Db.Flow("2", 0, 1000, "1");
			Db.Submit(id);
			// BXA09 copies the total and each BXB09 its line amount, and BXA20 is cleared.
			Data.ExecuteNoneQuery("update GDLBXA set BXA85=2,BXA09=BXA08,BXA20=0 where BXA01=" + id);
			Data.ExecuteNoneQuery("update GDLBXB set BXB09=BXB08 where BXB02=" + id);
			return id;
		}

		[Fact]
		public void Ticked_orders_are_paid_in_full_and_one_order_from_its_own_screen()
		{
			string a = Approved(50m), b = Approved(30m, 20m);
			Data.ExecuteNoneQuery("update GDLBXA set BXA06=date_sub(curdate(),interval 1 month) where BXA01=" + a);
			Program.SignIn("wangwu");
			using (var dialogs = new Dialogs())
			{
				FrmPayList list = FrmPayList.DefInstance;
				list.Show();
				Ui.Click(list, "btnpay");
				// Paying before any query shows the nothing-selected message.
				Assert.Equal("请选择要付款的单据", dialogs.Last);
				Ui.Click(list, "btnQuery");
				var g = Ui.Get<MyC1FlexGrid>(list, "c1FlexGrid1");
				Assert.Equal(3, g.Rows.Count);
				g.Rows[1]["选择"] = true;
				Ui.Click(list, "btnpay");
				Assert.Equal("付款成功!", dialogs.Last);
				// A full payment sets BXA85 4, BXA10 to 50.00 and BXA20 1, and the paid order
				// leaves the list.
				Assert.Equal("4 50.00 1 王五", Row(a, "BXA85,BXA10,BXA20,BXA87"));
				Assert.Equal(2, g.Rows.Count);

				dialogs.On<FrmPay>(f =>
				{
					var lines = Ui.Get<MyC1FlexGrid>(f, "c1FlexGrid1");
					Assert.Equal("50.00", Ui.Get<TextBox>(f, "txtunpay").Text);
					Ui.Edit(lines, 1, "付款金额", "40");
					// 40 is more than the 30 line's unpaid amount, so the edit is refused.
					Assert.Equal("付款金额大于未付金额!", dialogs.Last);
					Ui.Edit(lines, 1, "付款金额", "10");
					Assert.Equal("10.00", Ui.Get<TextBox>(f, "txtwillpay").Text);
					// btnAllPay pays the whole order whatever was typed, so BXA10 reaches 50.00,
					// and the button is then disabled.
					Ui.Click(f, "btnAllPay");
					Assert.Equal("4 50.00 1", Row(b, "BXA85,BXA10,BXA20"));
					Assert.False(Ui.Get<Button>(f, "btnAllPay").Enabled);
					Ui.Click(f, "btnCancel");
				});
				Ui.DoubleClick(g, 1);
				// Each line's BXB10 holds its full amount after the pay-all.
				Assert.Equal("30.00,20.00", Data.GetOneResult("select group_concat(BXB10 order by BXB03) from GDLBXB where BXB02=" + b));
				list.Close();
			}
		}

		[Fact]
		public void Print_counts_up_and_preview_shows_both_forms()
		{
			string claim = Approved(50m), request = Db.Order(3, 80m);
			Data.ExecuteNoneQuery("update GDLBXA set BXA22=1 where BXA01=" + request);
			using (var dialogs = new Dialogs())
			{
				foreach (string id in new[] { claim, request })
				{
					// OrderType 2 opens the claim and 3 the request.
					using (FrmPay pay = new FrmPay { strOrder = id, OrderType = id == claim ? "2" : "3" })
					{
						pay.Show();
						bool previewed = false;
						// The handler only checks that a document was attached, then closes the
						// preview.
						dialogs.On<PrintPreviewDialog>(f => { previewed = f.Document != null; f.Close(); });
						Ui.Click(pay, "btnPrintPreview");
						Assert.True(previewed);
						// Preview leaves BXA21 at 0; btnPrint raises it to 1.
						Assert.Equal("0", Row(id, "BXA21"));
						Ui.Click(pay, "btnPrint");
						Assert.Equal("1", Row(id, "BXA21"));
					}
				}
			}
		}
	}
}
