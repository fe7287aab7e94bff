/*
 * The program starts by setting the culture from the "Culture" app setting. It then signs in by
 * login name, taken from the first argument or the "Login" setting. On success it runs FrmMain;
 * otherwise it shows a message and exits. GetMessage loads each culture's lang XML file once,
 * caches it, and searches it on every call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using BXD;
using YCH.CommonClass;

namespace ZhiBanCommon
{
	/// <summary>
	/// 程序入口：设置语言、登录、打开主窗口；并提供多语言信息。
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Keyed by culture name. A null value records that the file is missing, so the disk is not
		/// checked again.
		/// </summary>
		private static readonly Dictionary<string, XmlDocument> messages = new Dictionary<string, XmlDocument>();

		[STAThread]
		public static void Main(string[] args)
		{
			SetCulture(ConfigurationManager.AppSettings["Culture"]);
			string login = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Login"];
			if (!SignIn(login))
			{
				MessageBox.Show("用户 " + login + " 不存在，无法登录!");
				return;
			}
			Application.EnableVisualStyles();
			Application.Run(new FrmMain());
		}

		public static void SetCulture(string name)
		{
			// A missing "Culture" setting gives null, which makes this constructor throw
			// ArgumentNullException. Setting both the defaults and the current thread covers the
			// UI thread and any threads started later.
			CultureInfo culture = new CultureInfo(name);
			CultureInfo.DefaultThreadCurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;
			ModCommonVariable.g_CurrentCultureName = culture.Name;
		}

		/// <summary>
		/// 按登录名登录，填写 ModCommonVariable；登录名不存在时返回 false
		/// </summary>
		public static bool SignIn(string login)
		{
			// Only the first matching row is used.
			DataTable dt = Data.GetDataTable("select U.sysUserID,P.cPerFeature1,P.cPerFeature28 from sb_User U inner join sb_Person P on P.sysPerID=U.iPerCode where U.cUserName=@p0", login);
			if (dt.Rows.Count == 0)
				return false;
			ModCommonVariable.g_CurrentUserID = Data.ParseToString(dt.Rows[0]["sysUserID"]);
			ModCommonVariable.g_CurrentPersonID = Data.ParseToString(dt.Rows[0]["cPerFeature1"]);
			ModCommonVariable.g_CurrentPersonDept = Data.ParseToString(dt.Rows[0]["cPerFeature28"]);
			ModCommonVariable.g_CurrentUserRoles_Using = "";
			return true;
		}

		public static string GetCultureName()
		{
			return Thread.CurrentThread.CurrentUICulture.Name;
		}

		/// <summary>
		/// 当前语言的信息文本（程序目录下 lang/语言.xml），没有时为 "Not Found"
		/// </summary>
		public static string GetMessage(string key, string module)
		{
			string culture = GetCultureName();
			XmlDocument doc;
			// The lock lets other threads share the cache safely.
			lock (messages)
			{
				if (!messages.TryGetValue(culture, out doc))
				{
					// Culture "en-US" gives lang/en-US.xml under the program's directory.
					string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("lang", culture + ".xml"));
					if (File.Exists(file))
					{
						doc = new XmlDocument();
						doc.Load(file);
					}
					messages[culture] = doc;
				}
			}
			// Every call scans all message elements, and the first one matching both module and
			// key wins.
			if (doc != null)
				foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("message"))
					if (e.GetAttribute("module") == module && e.GetAttribute("key") == key)
						return e.InnerText;
			return "Not Found";
		}
	}
}
