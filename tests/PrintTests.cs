/*
 * Draws PrintData's claim and payment-request XML with PrintControl onto a 1169×827 bitmap at 100
 * dpi, then checks pixels at positions read from the same XML. Page renders a layout, and Ink
 * counts the pixels in a rectangle that pass a test, dark by default. Box and Cell turn XML
 * attributes into rectangles. FormIsDrawn combines them to check ink in the title box, a solid top
 * border at the table's corner, ink in the capitals cell and a blank margin above and left of the
 * table. Other tests cover footer placement, title messages and signature images.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using HD.RemotePrint;
using Xunit;

namespace BXD.Tests
{
	/// <summary>
	/// PrintData's forms drawn by PrintControl on a page image.
	/// </summary>
	public class PrintTests
	{
		public PrintTests()
		{
			Db.Reset();
		}

		private static Bitmap Page(string xml)
		{
			// The checks read XML coordinates directly as pixel positions on this page.
			Bitmap page = new Bitmap(1169, 827);
			page.SetResolution(100, 100);
			PrintControl print = new PrintControl();
			print.LoadData(xml);
			using (Graphics g = Graphics.FromImage(page))
			{
				g.Clear(Color.White);
				print.Draw(g);
			}
			return page;
		}

		private static int Ink(Bitmap page, Rectangle r, Func<Color, bool> kind = null)
		{
			int n = 0;
			for (int x = r.Left; x < r.Right; x++)
				for (int y = r.Top; y < r.Bottom; y++)
				{
					Color c = page.GetPixel(x, y);
					// Without a kind test, a pixel counts when its brightness is below 0.5.
					if (kind != null ? kind(c) : c.GetBrightness() < 0.5)
						n++;
				}
			return n;
		}

		private static Rectangle Box(XmlElement e)
		{
			return new Rectangle(int.Parse(e.GetAttribute("x")), int.Parse(e.GetAttribute("y")), int.Parse(e.GetAttribute("width")), int.Parse(e.GetAttribute("height")));
		}

		// the cell of the table whose text starts with the words, inside its borders
		private static Rectangle Cell(XmlDocument doc, string words)
		{
			XmlElement table = (XmlElement)doc.SelectSingleNode("//table");
			int y = int.Parse(table.GetAttribute("y"));
			foreach (XmlElement tr in table.SelectNodes("tablehead/tr|tablebody/tr|tablefoot/tr"))
			{
				int x = int.Parse(table.GetAttribute("x"));
				foreach (XmlElement td in tr.SelectNodes("td"))
				{
					if (td.InnerText.StartsWith(words))
						return new Rectangle(x + 3, y + 3, int.Parse(td.GetAttribute("width")) - 6, int.Parse(tr.GetAttribute("height")) - 6);
					// x adds the widths of the cells before the match, and y the heights of
					// earlier rows across head, body and foot.
					x += int.Parse(td.GetAttribute("width"));
				}
				y += int.Parse(tr.GetAttribute("height"));
			}
			throw new Exception("no cell " + words);
		}

		private static void FormIsDrawn(string xml, string title, string capitals)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			using (Bitmap page = Page(xml))
			{
				XmlElement heading = doc.SelectNodes("//textarea").Cast<XmlElement>().Single(e => e.InnerText == title);
				Assert.True(Ink(page, Box(heading)) > 50);
				XmlElement table = (XmlElement)doc.SelectSingleNode("//table");
				Point corner = new Point(int.Parse(table.GetAttribute("x")), int.Parse(table.GetAttribute("y")));
				// All 100 pixels of this one-pixel strip from the table's corner must be dark: the
				// top border.
				Assert.Equal(100, Ink(page, new Rectangle(corner.X, corner.Y, 100, 1)));
				Assert.True(Ink(page, Cell(doc, capitals)) > 50);
				// The area from the page corner to 5 left of and 20 above the table must hold no
				// ink.
				Assert.Equal(0, Ink(page, new Rectangle(0, 0, corner.X - 5, corner.Y - 20)));
			}
		}

		[Fact]
		public void The_claim_form_draws_its_title_table_and_amount_in_capitals()
		{
			string id = Db.Order(2, 60m, 40m);
			Data.ExecuteNoneQuery("update GDLBXA set BXA10=100 where BXA01=" + id);
			Data.ExecuteNoneQuery("update GDLBXB set BXB10=BXB08 where BXB02=" + id);
			string xml = new PrintData().GetBXDData(decimal.Parse(id));
			// The 100 in BXA10 appears as capitals, two spaces and the ￥ amount.
			Assert.Contains("壹佰元整  ￥100.00", xml);
			FormIsDrawn(xml, "费用报销单", "壹佰元整");
		}

		[Fact]
		public void The_payment_request_form_draws_its_title_table_and_amount_in_capitals()
		{
			string id = Db.Order(3, 1234.5m);
			Data.ExecuteNoneQuery("update GDLBXA set BXA22=2 where BXA01=" + id);
			FormIsDrawn(new PrintData().GetFKDData(decimal.Parse(id)), "付款申请单", "壹仟贰佰叁拾肆元伍角整");
		}

		[Fact]
		public void Seven_lines_push_the_footer_below_the_table()
		{
			string id = Db.Order(2, 1m, 2m, 3m, 4m, 5m, 6m, 7m);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(new PrintData().GetBXDData(decimal.Parse(id)));
			XmlElement table = (XmlElement)doc.SelectSingleNode("//table");
			// The table's bottom is its y plus the heights of all its rows, and the 会计 footer must
			// start below it.
			int bottom = int.Parse(table.GetAttribute("y")) + table.SelectNodes(".//tr").Cast<XmlElement>().Sum(tr => int.Parse(tr.GetAttribute("height")));
			XmlElement footer = doc.SelectNodes("//text").Cast<XmlElement>().Single(e => e.InnerText.StartsWith("会计"));
			Assert.True(int.Parse(footer.GetAttribute("y")) > bottom);
		}

		[Fact]
		public void The_claim_title_is_its_own_message_not_the_cheque_pay_mode()
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang", "en-US.xml");
			// messages is a private static dictionary on Program; it is cleared so the file
			// written below is read.
			var cache = (IDictionary)typeof(ZhiBanCommon.Program).GetField("messages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			// The file gives msg_PayMode_Bill an English text; the claim title must stay 费用报销单,
			// and that text must not appear anywhere.
			File.WriteAllText(file, "<messages><message module=\"BXD\" key=\"msg_PayMode_Bill\">Cheque</message></messages>");
			try
			{
				cache.Clear();
				ZhiBanCommon.Program.SetCulture("en-US");
				string xml = new PrintData().GetBXDData(decimal.Parse(Db.Order(2, 10m)));
				Assert.Contains(">费用报销单</textarea>", xml);
				Assert.DoesNotContain("Cheque", xml);
			}
			finally
			{
				// Culture, file and cache are restored in finally, so later tests see the default
				// messages even if an assert fails.
				ZhiBanCommon.Program.SetCulture("zh-CN");
				File.Delete(file);
				cache.Clear();
			}
		}

		// an order of the kind whose one step lisi has finished
		private static string ApprovedByLisi(string kind)
		{
			Db.Flow(kind, 0, 1000, "1");
			string id = Db.Order(int.Parse(kind), 10m);
			Data.GetOneResult("HD_sp_SubmitBXD @p_ID=" + id);
			var al = new ArrayList();
			al.Add("HD_sp_Flow_UpdateSubStatus @p_RoleIDs='1',@p_userNum='0002',@p_userName='李四',@p_num=" + Db.Serial(id));
			// Only UpdateSubStatus runs, finishing role 1's step for user code 0002.
			Assert.True(Data.ExecuteNoneQueryMulti(al));
			return id;
		}

		[Fact]
		public void A_signature_that_is_no_image_is_reported_and_both_forms_still_print()
		{
			// Three bytes that are no image are stored as the signature.
			Data.ExecuteNoneQuery("update sb_User set imgDigit=@p0 where cUserName='lisi'", new byte[] { 1, 2, 3 });
			string claim = ApprovedByLisi("2"), request = ApprovedByLisi("3");
			using (var dialogs = new Dialogs())
			{
				// No image element is written and a signature-error message is shown; the request
				// layout below does the same.
				Assert.DoesNotContain("<image", new PrintData().GetBXDData(decimal.Parse(claim)));
				Assert.StartsWith("电子签名图像出错", dialogs.Last);
				// Clearing the messages makes the second check see only what GetFKDData reports.
				dialogs.Messages.Clear();
				Assert.DoesNotContain("<image", new PrintData().GetFKDData(decimal.Parse(request)));
				Assert.StartsWith("电子签名图像出错", dialogs.Last);
			}
		}

		[Fact]
		public void The_approvers_signature_is_drawn()
		{
			byte[] png;
			// A 60×30 solid red PNG is built so its pixels can be told apart from black ink.
			using (Bitmap sign = new Bitmap(60, 30))
			using (MemoryStream ms = new MemoryStream())
			{
				using (Graphics g = Graphics.FromImage(sign))
					g.Clear(Color.Red);
				sign.Save(ms, ImageFormat.Png);
				png = ms.ToArray();
			}
			Data.ExecuteNoneQuery("update sb_User set imgDigit=@p0 where cUserName='lisi'", png);
			string id = ApprovedByLisi("2");
			string xml;
			using (var dialogs = new Dialogs())
			{
				xml = new PrintData().GetBXDData(decimal.Parse(id));
				// A valid image raises no message at all.
				Assert.Null(dialogs.Last);
			}
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlElement image = (XmlElement)doc.SelectSingleNode("//image");
			// The image is placed 180 wide, whatever the source's 60-pixel width.
			Assert.Equal("180", image.GetAttribute("width"));
			using (Bitmap page = Page(xml))
			{
				// the top of the signature, above the table that is drawn after it
				Rectangle r = Box(image);
				// top runs from the image's inner top edge to two pixels above the table's y.
				int top = int.Parse(((XmlElement)doc.SelectSingleNode("//table")).GetAttribute("y")) - r.Y - 2;
				// Inset by one pixel on each side, every pixel of that band must be red: (width −
				// 2) × top of them.
				Assert.Equal((r.Width - 2) * top, Ink(page, new Rectangle(r.X + 1, r.Y + 1, r.Width - 2, top), c => c.R > 200 && c.G < 60 && c.B < 60));
			}
		}
	}
}
