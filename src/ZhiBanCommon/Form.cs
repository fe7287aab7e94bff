/*
 * The base for module windows. It looks up localised texts through Program.GetMessage with keys
 * built from the form's Name. A result of "Not Found" or "" leaves the current text in place.
 * Combo box items are localised from a database table instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using BXD;

namespace ZhiBanCommon
{
	/// <summary>
	/// 模块窗体的基类：多语言信息、表格列名、界面文字和下拉框文字。
	/// </summary>
	public class Form : System.Windows.Forms.Form
	{
		public string GetMessage(string key)
		{
			return Program.GetMessage(key, "BXD");
		}

		private string TextKey(string control)
		{
			// Form "FrmList" and control "btnSave" give "txt_BXD_BXD_FrmList_FrmList_btnSave", so
			// Name must be set before any lookup.
			return "txt_BXD_BXD_" + Name + "_" + Name + "_" + control;
		}

		/// <summary>
		/// 表格列名取自 txt_BXD_BXD_窗体_窗体_表格_列；没有时不变
		/// </summary>
		public void ResetColumnNames(ref MyC1FlexGrid grid)
		{
			// Starts at 1 to skip the fixed column 0, and writes the caption into row 0, the
			// header row.
			for (int i = 1; i < grid.Cols.Count; i++)
			{
				string name = grid.Cols[i].Name;
				// Unnamed columns never get a lookup.
				string caption = name == "" ? "Not Found" : GetMessage(TextKey(grid.Name + "_" + name));
				if (caption != "Not Found" && caption != "")
					grid.Rows[0][name] = caption;
			}
		}

		/// <summary>
		/// 窗体和控件的文字取自 txt_BXD_BXD_窗体_窗体_控件；没有时不变
		/// </summary>
		public void ResetTextString()
		{
			string text = GetMessage(TextKey(Name));
			if (text != "Not Found" && text != "")
				Text = text;
			ResetTextString(Controls);
		}

		private void ResetTextString(Control.ControlCollection controls)
		{
			foreach (Control c in controls)
			{
				string text = GetMessage(TextKey(c.Name));
				if (text != "Not Found" && text != "")
					c.Text = text;
				// Recurses so that controls inside containers are covered too. Every control costs
				// one message lookup.
				ResetTextString(c.Controls);
			}
		}

		/// <summary>
		/// 输入法切换为当前语言的输入法（已安装时）
		/// </summary>
		public void ResetTextInputLanguage()
		{
			// FromCulture gives null when no installed input language matches the culture.
			InputLanguage language = InputLanguage.FromCulture(CultureInfo.CurrentUICulture);
			if (language != null)
				InputLanguage.CurrentInputLanguage = language;
		}

		/// <summary>
		/// 非简体中文时，下拉框各项文字取自 table 中当前语言的列（按 ValueMember 对应，限 filter 条件）
		/// </summary>
		public void ResetComboBox_x(ref ComboBox combo, string table, string filter)
		{
			DataTable items = combo.DataSource as DataTable;
			string culture = Program.GetCultureName();
			// Also returns when the combo box is not bound to a DataTable.
			if (culture == "zh-CN" || items == null)
				return;
			Dictionary<string, string> texts = new Dictionary<string, string>();
			// The text column is named after the culture, such as "en-US", and filter is used as
			// the whole WHERE clause. When a value appears twice, the later row's text wins.
			foreach (DataRow row in Data.GetDataTable("select [" + combo.ValueMember + "],[" + culture + "] from [" + table + "] where " + filter).Rows)
				texts[Data.ParseToString(row[0])] = Data.ParseToString(row[1]);
			foreach (DataRow row in items.Rows)
			{
				string text;
				// Items are matched by the text of their ValueMember. Missing or empty
				// translations keep the original display text.
				if (texts.TryGetValue(Data.ParseToString(row[combo.ValueMember]), out text) && text != "")
					row[combo.DisplayMember] = text;
			}
		}
	}
}
