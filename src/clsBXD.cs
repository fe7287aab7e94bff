using System;

namespace BXD
{
	/// <summary>
	/// clsBXD 人员、部门名称查询。
	/// </summary>
	public class clsBXD
	{
		/// <summary>
		/// 人员姓名
		/// </summary>
		/// <param name="personCode">人员编号</param>
		public string getPerName(string personCode)
		{
			return Data.GetOneResult("select cPerFeature2 from sb_Person where cPerFeature1=@p0", personCode);
		}

		/// <summary>
		/// 部门名称
		/// </summary>
		/// <param name="deptCode">部门编号</param>
		public string getDeptName(string deptCode)
		{
			return Data.GetOneResult("select cDeptName from sb_Department where cDeptCode=@p0", deptCode);
		}
	}
}
