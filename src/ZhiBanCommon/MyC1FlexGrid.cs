using System;

namespace ZhiBanCommon
{
	/// <summary>
	/// 各窗体使用的表格控件。
	/// </summary>
	public class MyC1FlexGrid : C1.Win.C1FlexGrid.C1FlexGrid
	{
	}
}
