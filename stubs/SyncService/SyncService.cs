// Stand-in for the head-office sync web service, which can't be had here: a small console
// service on HttpListener that answers BXD's five SOAP calls (SyncBXDInfo, SyncBXDAuditing,
// SyncBXDFlow, SyncBXDType, SyncFK). It checks the account (App.config, the same as 系统参数
// 15/16), keeps what it receives (in memory and as files under the folder it is given), gives
// new claims, flows and categories their own keys, and answers "0" (SyncFK: "") to a refusal.
// Usage: mono SyncService.exe http://127.0.0.1:8731/ <folder>
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace SyncService
{
	public class Program
	{
		private const string Tempuri = "http://tempuri.org/";
		// head-office key -> what it stands for (bill, flow, type)
		private static readonly Dictionary<string, string> keys = new Dictionary<string, string>();
		private static int nextKey = 1001;
		private static int received;
		private static string folder;

		public static void Main(string[] args)
		{
			folder = args[1];
			Directory.CreateDirectory(folder);
			string keyFile = Path.Combine(folder, "keys.txt");
			if (File.Exists(keyFile))
				foreach (string line in File.ReadAllLines(keyFile))
				{
					string[] kindKey = line.Split(' ');
					keys[kindKey[1]] = kindKey[0];
					nextKey = Math.Max(nextKey, int.Parse(kindKey[1]) + 1);
				}
			received = Directory.GetFiles(folder, "*.xml").Length;
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(args[0]);
			listener.Start();
			Console.WriteLine("head-office sync stand-in listening on " + args[0]);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Handle(context);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					context.Response.StatusCode = 500;
					context.Response.Close();
				}
			}
		}

		private static void Handle(HttpListenerContext context)
		{
			XmlDocument request = new XmlDocument();
			request.Load(context.Request.InputStream);
			XmlElement call = null;
			foreach (XmlNode n in request.DocumentElement.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].ChildNodes)
				if (n is XmlElement)
					call = (XmlElement)n;
			Dictionary<string, XmlElement> args = new Dictionary<string, XmlElement>();
			foreach (XmlNode n in call.ChildNodes)
				if (n is XmlElement)
					args[n.LocalName] = (XmlElement)n;
			string answer = Answer(call.LocalName, args);
			Console.WriteLine(call.LocalName + " -> " + answer);
			string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ "<" + call.LocalName + "Response xmlns=\"" + Tempuri + "\"><" + call.LocalName + "Result>" + answer + "</" + call.LocalName + "Result></"
				+ call.LocalName + "Response></soap:Body></soap:Envelope>";
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private static string Text(Dictionary<string, XmlElement> args, string name)
		{
			XmlElement e;
			return args.TryGetValue(name, out e) ? e.InnerText : "";
		}

		private static string Answer(string method, Dictionary<string, XmlElement> args)
		{
			bool signedIn = Text(args, "user") == ConfigurationManager.AppSettings["User"]
				&& Text(args, "password") == ConfigurationManager.AppSettings["Password"];
			if (method == "SyncFK")
			{
				string bill = Text(args, "billKey");
				if (!signedIn || !Known(bill, "bill"))
					return "";
				Keep(method, "pay", null, bill + " paid by " + Text(args, "personCode"));
				return bill;
			}
			if (!signedIn)
				return "0";
			string operation = Text(args, "operation");
			DataSet ds = ReadDataSet(args);
			switch (method)
			{
				case "SyncBXDInfo":
					if (!Has(ds, "GDLBXA", "GDLBXB", "oo_FlowState", "oo_StepState") || ds.Tables["GDLBXA"].Rows.Count == 0)
						return "0";
					if (operation == "insert")
					{
						string bill = NewKey("bill"), flow = NewKey("flow");
						Keep(method, operation, ds, bill + " " + flow);
						return bill + "," + ds.Tables["GDLBXB"].Rows.Count + ";" + flow + "," + ds.Tables["oo_StepState"].Rows.Count;
					}
					return Update(method, operation, ds, ds.Tables["GDLBXA"], "BXA19", "bill");
				case "SyncBXDAuditing":
					if (!Has(ds, "GDLBXA", "GDLBXB", "oo_FlowState", "oo_StepState") || ds.Tables["GDLBXA"].Rows.Count == 0)
						return "0";
					return Update(method, operation, ds, ds.Tables["GDLBXA"], "BXA19", "bill");
				case "SyncBXDFlow":
					if (!Has(ds, "oo_Flow", "oo_Step") || ds.Tables["oo_Flow"].Rows.Count == 0)
						return "0";
					return Insert(method, operation, ds, ds.Tables["oo_Flow"], "flow");
				case "SyncBXDType":
					if (!Has(ds, "sb_FlowType") || ds.Tables["sb_FlowType"].Rows.Count == 0)
						return "0";
					return Insert(method, operation, ds, ds.Tables["sb_FlowType"], "type");
			}
			return "0";
		}

		// A new record gets a new key; an update answers the key it was given before.
		private static string Insert(string method, string operation, DataSet ds, DataTable table, string kind)
		{
			if (operation != "insert")
				return Update(method, operation, ds, table, "ForeignID", kind);
			string key = NewKey(kind);
			Keep(method, operation, ds, key);
			return key;
		}

		private static string Update(string method, string operation, DataSet ds, DataTable table, string keyColumn, string kind)
		{
			string key = table.Columns.Contains(keyColumn) ? Convert.ToString(table.Rows[0][keyColumn]) : "";
			if (!Known(key, kind))
				return "0";
			Keep(method, operation, ds, key);
			return key;
		}

		private static bool Has(DataSet ds, params string[] tables)
		{
			foreach (string t in tables)
				if (!ds.Tables.Contains(t))
					return false;
			return true;
		}

		private static bool Known(string key, string kind)
		{
			string k;
			return keys.TryGetValue(key, out k) && k == kind;
		}

		private static string NewKey(string kind)
		{
			string key = (nextKey++).ToString();
			keys[key] = kind;
			File.AppendAllText(Path.Combine(folder, "keys.txt"), kind + " " + key + "\n");
			return key;
		}

		// Each accepted call is kept as a file: what was sent, and the keys it concerns.
		private static void Keep(string method, string operation, DataSet ds, string keysOfCall)
		{
			string name = Path.Combine(folder, (++received).ToString("D5") + "-" + method + "-" + operation);
			File.WriteAllText(name + ".keys", keysOfCall);
			if (ds != null)
				ds.WriteXml(name + ".xml", XmlWriteMode.WriteSchema);
			else
				File.WriteAllText(name + ".xml", "<" + method + "/>");
		}

		private static DataSet ReadDataSet(Dictionary<string, XmlElement> args)
		{
			DataSet ds = new DataSet();
			XmlElement e;
			if (!args.TryGetValue("ds", out e))
				return ds;
			foreach (XmlNode n in e.ChildNodes)
			{
				if (n.LocalName == "schema")
					ds.ReadXmlSchema(new XmlNodeReader(n));
				else if (n.LocalName == "diffgram")
					ds.ReadXml(new XmlNodeReader(n), XmlReadMode.DiffGram);
			}
			return ds;
		}
	}
}
