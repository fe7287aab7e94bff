/*
 * Checks each typed character by building the text it would produce and rejecting it through
 * Handled. When focus leaves, the text is normalised.
 */
using System;
using System.Windows.Forms;

namespace YCH.Windows.Forms
{
	/// <summary>
	/// 数值输入框：OnlyNumber 时只接受数字、一个小数点和（LessThanZero 时）开头的负号；
	/// Money 保留两位小数；离开时为空则取 DefaultValue。
	/// </summary>
	public class TextBox : System.Windows.Forms.TextBox
	{
		public enum NumericTypes
		{
			None,
			Money
		}

		public string DefaultValue = "";
		public bool LessThanZero = false;
		public bool OnlyNumber = false;
		public NumericTypes NumericType = NumericTypes.None;

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			// Control characters, such as Backspace, always pass.
			if (!OnlyNumber || char.IsControl(e.KeyChar))
				return;
			// 输入后的文本
			string text = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.KeyChar.ToString());
			int point = text.IndexOf('.');
			bool ok;
			if (char.IsDigit(e.KeyChar))
				ok = NumericType != NumericTypes.Money || point < 0 || text.Length - point - 1 <= 2;
			else if (e.KeyChar == '.')
				ok = point == text.LastIndexOf('.');
			else if (e.KeyChar == '-')
				ok = LessThanZero && text.LastIndexOf('-') == 0;
			else
				ok = false;
			e.Handled = !ok;
		}

		protected override void OnLeave(EventArgs e)
		{
			decimal value;
			if (Text.Trim() == "")
				Text = DefaultValue;
			else if (NumericType == NumericTypes.Money && decimal.TryParse(Text, out value))
				Text = value.ToString("0.00");
			base.OnLeave(e);
		}
	}
}
