/*
 * Checks the program's startup pieces: sign-in filling the session values in ModCommonVariable,
 * messages read from a per-culture XML file, the password box, the key filter of the amount box,
 * and the main menu opening its screens. Db.Reset signs in a default login before each test, so a
 * SignIn here replaces that session. Files written under the base directory are deleted in
 * finally, so later tests do not see them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using YCH.CommonClass;
using ZhiBanCommon;
using Xunit;

namespace BXD.Tests
{
	public class StartTests
	{
		public StartTests()
		{
			Db.Reset();
		}

		[Fact]
		public void Sign_in_fills_the_session_and_refuses_an_unknown_login()
		{
			Assert.True(Program.SignIn("lisi"));
			Assert.Equal("2", ModCommonVariable.g_CurrentUserID);
			Assert.Equal("0002", ModCommonVariable.g_CurrentPersonID);
			Assert.Equal("001001", ModCommonVariable.g_CurrentPersonDept);
			Assert.Equal("", ModCommonVariable.g_CurrentUserRoles_Using);
			Assert.Equal("zh-CN", ModCommonVariable.g_CurrentCultureName);
			// A refused login leaves the previous session in place, which the unchanged person id
			// shows.
			Assert.False(Program.SignIn("nobody"));
			Assert.Equal("0002", ModCommonVariable.g_CurrentPersonID);
		}

		[Fact]
		public void Messages_come_from_the_culture_file_or_are_Not_Found()
		{
			string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang");
			Directory.CreateDirectory(dir);
			// The XML comment placed before the message must not stop the lookup.
			File.WriteAllText(Path.Combine(dir, "en-US.xml"), "<messages><!-- test --><message module=\"BXD\" key=\"msg_delSure\">Delete?</message></messages>");
			try
			{
				Program.SetCulture("en-US");
				Assert.Equal("Delete?", Program.GetMessage("msg_delSure", "BXD"));
				// A match needs both the key and the module; otherwise "Not Found" comes back.
				Assert.Equal("Not Found", Program.GetMessage("msg_delSure", "HR"));
				Assert.Equal("Not Found", Program.GetMessage("msg_none", "BXD"));
				// After switching back to zh-CN the en-US file is no longer read.
				Program.SetCulture("zh-CN");
				Assert.Equal("Not Found", Program.GetMessage("msg_delSure", "BXD"));
			}
			finally
			{
				Program.SetCulture("zh-CN");
				File.Delete(Path.Combine(dir, "en-US.xml"));
			}
		}

		[Fact]
		public void Password_box_accepts_only_the_signed_in_users_password()
		{
			Program.SignIn("lisi");
			using (InputBox box = new InputBox())
			{
				// IsValid compares the typed text with the signed-in user's password, "123".
				Ui.Get<TextBox>(box, "txtPwd").Text = "123";
				Assert.True(box.IsValid);
				Ui.Get<TextBox>(box, "txtPwd").Text = "124";
				Assert.False(box.IsValid);
				Assert.Equal(DialogResult.Yes, Ui.Get<Button>(box, "btnOK").DialogResult);
			}
		}

		[Fact]
		public void Amount_box_refuses_a_letter_and_a_second_point()
		{
			using (FrmPayApply form = new FrmPayApply())
			{
				var money = Ui.Get<YCH.Windows.Forms.TextBox>(form, "txtMoney");
				// Calls the box's own OnKeyPress, appends the character only when it was not
				// handled, and keeps the caret at the end, as typing would.
				Func<char, bool> typed = c =>
				{
					var e = new KeyPressEventArgs(c);
					Ui.Call(money, "OnKeyPress", e);
					if (!e.Handled)
					{
						money.Text += c;
						money.SelectionStart = money.Text.Length;
					}
					return !e.Handled;
				};
				// Trace: '-' and '1' are accepted, 'a' is refused, the first '.' is accepted and
				// the second refused, '5' and '0' are accepted, and a third decimal '1' is
				// refused, leaving "-1.50".
				Assert.True(typed('-'));
				Assert.True(typed('1'));
				Assert.False(typed('a'));
				Assert.True(typed('.'));
				Assert.False(typed('.'));
				Assert.True(typed('5'));
				Assert.True(typed('0'));
				Assert.False(typed('1'));
				Assert.Equal("-1.50", money.Text);
			}
		}

		[Fact]
		public void Each_menu_entry_opens_its_screen()
		{
			using (FrmMain main = new FrmMain())
			{
				main.Show();
				MainMenu menu = main.Menu;
				foreach (MenuItem item in menu.MenuItems[0].MenuItems)
					item.PerformClick();
				var opened = main.MdiChildren.Select(f => f.GetType()).ToList();
				Assert.Contains(typeof(FrmList), opened);
				Assert.Contains(typeof(FrmPayApplyList), opened);
				Assert.Contains(typeof(FrmAuditList), opened);
				Assert.Contains(typeof(FrmPayList), opened);

				// Kind 3 with a band starting at 0 gives the code "T30" and the name "类别30".
				Db.Flow("3", 0, 1000, "2");
				MenuItem types = menu.MenuItems[2].MenuItems[0];
				types.PerformSelect();
				// The submenu is filled on popup: a new-entry item, then the categories, here the
				// one just seeded.
				Ui.Call(types, "OnPopup", EventArgs.Empty);
				Assert.Equal(new[] { "新建", "类别30" }, types.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray());
				types.MenuItems[1].PerformClick();
				Assert.Equal("3", FrmTypeEdit.DefInstance.TypeNumber);
				Assert.Equal("T30", Ui.Get<TextBox>(FrmTypeEdit.DefInstance, "txtCode").Text);
				MenuItem flows = menu.MenuItems[2].MenuItems[1];
				Ui.Call(flows, "OnPopup", EventArgs.Empty);
				flows.MenuItems[1].PerformClick();
				// A header row plus the seeded flow's single step.
				Assert.Equal(2, Ui.Get<ZhiBanCommon.MyC1FlexGrid>(FrmFlowEdit.DefInstance, "c1FlexGrid1").Rows.Count);
				// The children are closed before the main form is disposed.
				foreach (System.Windows.Forms.Form child in main.MdiChildren)
					child.Close();
			}
		}
	}
}
