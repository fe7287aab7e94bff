using System;

namespace YCH.CommonClass
{
	/// <summary>
	/// 登录后的全局变量（登录时设置）。
	/// </summary>
	public class ModCommonVariable
	{
		/// <summary>当前用户ID（sb_User.sysUserID）</summary>
		public static string g_CurrentUserID = "";
		/// <summary>当前人员编号（sb_Person.cPerFeature1）</summary>
		public static string g_CurrentPersonID = "";
		/// <summary>当前人员所属部门编号</summary>
		public static string g_CurrentPersonDept = "";
		/// <summary>当前使用的角色，空串表示全部角色</summary>
		public static string g_CurrentUserRoles_Using = "";
		/// <summary>当前语言，如 zh-CN</summary>
		public static string g_CurrentCultureName = "";
	}
}
