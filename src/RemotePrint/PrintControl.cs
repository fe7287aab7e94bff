/*
 * Takes an XML print description, applies its paper size and margins to one PrintDocument, and
 * draws the elements of reporttable with GDI+. LoadData must run before Print or PrintPreview,
 * because the PrintPage handler calls Draw, which reads the loaded XML. Each page is first drawn
 * into a bitmap at twice the page resolution and then scaled onto the printer graphics. All
 * positions and sizes are integers in hundredths of an inch.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace HD.RemotePrint
{
	/// <summary>
	/// 按 PrintData 生成的 XML 打印或预览单据：pagesetting 为页面设置，reporttable 中的
	/// textarea、text、image、table 按其位置（百分之一英寸）和字体画出。
	/// </summary>
	public class PrintControl
	{
		// 没有安装的字体（如宋体）用这一中文字体代替
		private const string ChineseFont = "WenQuanYi Zen Hei";
		/// <summary>
		/// The document lives as long as this object, and its single PrintPage handler is attached
		/// once in the constructor.
		/// </summary>
		private readonly PrintDocument document = new PrintDocument();
		private XmlDocument data;

		public PrintControl()
		{
			// HasMorePages is always false, so exactly one page is produced, and anything laid out
			// below it is not printed.
			document.PrintPage += delegate(object sender, PrintPageEventArgs e)
			{
				// 先画在一张 200 dpi 的图上再印：Mono 的打印机绘图会丢失文字
				Rectangle page = e.PageBounds;
				// PageBounds are in hundredths of an inch, so an A4 page of 827 by 1169 gives a
				// bitmap of 1654 by 2338 pixels.
				using (Bitmap picture = new Bitmap(page.Width * 2, page.Height * 2))
				{
					// At 100 dpi a font in points maps to bitmap pixels the way it maps to
					// hundredths of an inch. After the 2x scale, text therefore keeps its size
					// relative to the element coordinates.
					picture.SetResolution(100, 100);
					using (Graphics g = Graphics.FromImage(picture))
					{
						g.Clear(Color.White);
						g.ScaleTransform(2, 2);
						Draw(g);
					}
					// Drawing the bitmap back at page size turns every two bitmap pixels into one
					// hundredth of an inch.
					e.Graphics.DrawImage(picture, 0, 0, page.Width, page.Height);
				}
				e.HasMorePages = false;
			};
		}

		public void LoadData(string xml)
		{
			// Replaces any earlier data. A missing pagesetting child makes the lookups below throw
			// NullReferenceException.
			data = new XmlDocument();
			data.LoadXml(xml);
			XmlNode setting = data.SelectSingleNode("/root/pagesetting");
			PageSettings page = document.DefaultPageSettings;
			// 纸张和页边距以毫米给出；横向时直接给出横放的纸张（Mono 的预览不理会 Landscape）
			int width = Inch(setting, "paperwidth"), height = Inch(setting, "paperheight");
			// Only the exact text "true" counts. Landscape passes height as the width, so a 210 by
			// 297 mm sheet becomes a PaperSize of 1169 by 827.
			if (setting.SelectSingleNode("landscape").InnerText == "true")
				page.PaperSize = new PaperSize(setting.SelectSingleNode("paperkind").InnerText, height, width);
			else
				page.PaperSize = new PaperSize(setting.SelectSingleNode("paperkind").InnerText, width, height);
			page.Margins = new Margins(Inch(setting, "pageleft"), Inch(setting, "pageright"), Inch(setting, "pagetop"), Inch(setting, "pagebottom"));
		}

		private static int Inch(XmlNode setting, string name)
		{
			// Millimetres divided by 0.254 give hundredths of an inch, so 210 mm gives 826.77,
			// which rounds to 827. double.Parse uses the current culture.
			return (int)Math.Round(double.Parse(setting.SelectSingleNode(name).InnerText) / 0.254);
		}

		public void Print()
		{
			document.Print();
		}

		public void PrintPreview()
		{
			using (PrintPreviewDialog dialog = new PrintPreviewDialog())
			{
				dialog.Document = document;
				dialog.Bounds = Screen.PrimaryScreen.WorkingArea;
				dialog.ShowDialog();
			}
		}

		internal void Draw(Graphics g)
		{
			// Elements are drawn in document order, so later ones paint over earlier ones. x and y
			// are parsed before the switch, so even an unknown element name must carry them.
			foreach (XmlElement e in data.SelectNodes("/root/reporttable/*"))
			{
				int x = Int(e, "x"), y = Int(e, "y");
				switch (e.Name)
				{
					case "text":
						using (Font font = FontOf(e))
						using (Brush brush = new SolidBrush(Color.FromName(e.GetAttribute("fontcolor"))))
							g.DrawString(e.InnerText, font, brush, x, y);
						break;
					case "textarea":
						// A textarea gets no border pen, so only its fill and text are drawn.
						DrawCell(g, e, new Rectangle(x, y, Int(e, "width"), Int(e, "height")), null);
						break;
					case "image":
						// The element text is the image file as base64.
						using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(e.InnerText)))
						using (Image image = Image.FromStream(ms))
							g.DrawImage(image, x, y, Int(e, "width"), Int(e, "height"));
						break;
					case "table":
						DrawTable(g, e, x, y);
						break;
				}
			}
		}

		private static void DrawTable(Graphics g, XmlElement table, int x, int y)
		{
			using (Pen border = new Pen(Color.FromName(table.GetAttribute("bordercolor")), Int(table, "border")))
			{
				// An XPath union returns nodes in document order, not in the order listed, so rows
				// follow their position in the XML.
				foreach (XmlElement tr in table.SelectNodes("tablehead/tr|tablebody/tr|tablefoot/tr"))
				{
					// Every row starts at the table's x, and y grows by each row height. Cells sit
					// side by side by width, so widths 100 and 50 place cells at x and x+100.
					// There are no spans.
					int height = Int(tr, "height"), left = x;
					foreach (XmlElement td in tr.SelectNodes("td"))
					{
						int width = Int(td, "width");
						DrawCell(g, td, new Rectangle(left, y, width, height), border);
						left += width;
					}
					y += height;
				}
			}
		}

		private static void DrawCell(Graphics g, XmlElement e, Rectangle r, Pen border)
		{
			using (Brush back = new SolidBrush(Color.FromName(e.GetAttribute("bgcolor"))))
				g.FillRectangle(back, r);
			if (border != null)
				g.DrawRectangle(border, r);
			using (StringFormat format = new StringFormat())
			using (Font font = FontOf(e))
			using (Brush brush = new SolidBrush(Color.FromName(e.GetAttribute("fontcolor"))))
			{
				format.Alignment = Align(e.GetAttribute("align"));
				// Table cells are always centred vertically; only a textarea uses valign.
				format.LineAlignment = e.Name == "td" ? StringAlignment.Center : Align(e.GetAttribute("valign"));
				// 竖排：一字一行
				string text = e.GetAttribute("direction") == "virtical" ? string.Join("\n", e.InnerText.ToCharArray()) : e.InnerText;
				g.DrawString(text, font, brush, r, format);
			}
		}

		/// <summary>
		/// Horizontal and vertical names share one mapping, so "middle" also centres horizontally.
		/// An empty or unknown value gives Near.
		/// </summary>
		private static StringAlignment Align(string align)
		{
			switch (align)
			{
				case "center":
				case "middle":
					return StringAlignment.Center;
				case "right":
				case "bottom":
					return StringAlignment.Far;
				default:
					return StringAlignment.Near;
			}
		}

		private static Font FontOf(XmlElement e)
		{
			FontStyle style = FontStyle.Regular;
			if (e.GetAttribute("b") == "true") style |= FontStyle.Bold;
			if (e.GetAttribute("i") == "true") style |= FontStyle.Italic;
			if (e.GetAttribute("u") == "true") style |= FontStyle.Underline;
			string family = e.GetAttribute("fontname");
			// The family must match an installed family name exactly. fontsize is parsed with the
			// current culture and read as points.
			foreach (FontFamily f in FontFamily.Families)
				if (f.Name == family)
					return new Font(family, float.Parse(e.GetAttribute("fontsize")), style);
			return new Font(ChineseFont, float.Parse(e.GetAttribute("fontsize")), style);
		}

		private static int Int(XmlElement e, string name)
		{
			// A missing attribute gives "", and int.Parse then throws FormatException.
			return int.Parse(e.GetAttribute(name));
		}
	}
}
