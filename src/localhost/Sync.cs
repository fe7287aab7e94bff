/*
 * A SOAP client for the head-office sync service. Each method passes its arguments in order to
 * Invoke as a document-style request and casts the first returned value to string. The endpoint
 * comes only from the constructor.
 */
using System;
using System.Data;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace BXD.localhost
{
	/// <summary>
	/// 总公司同步服务的 Web Service 客户端（SOAP，命名空间 http://tempuri.org/）。
	/// 每个方法返回 "0" 表示同步被拒绝。
	/// </summary>
	[WebServiceBinding(Name = "SyncSoap", Namespace = "http://tempuri.org/")]
	public class Sync : SoapHttpClientProtocol
	{
		/// <summary>
		/// The URL is set per instance, and no default address is given.
		/// </summary>
		public Sync(string url)
		{
			this.Url = url;
		}

		/// <summary>
		/// The action and namespaces must match the service description. Invoke finds this
		/// attribute through the method name it is given, so that string must equal the C# method
		/// name.
		/// </summary>
		[SoapDocumentMethod("http://tempuri.org/SyncBXDInfo", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
		public string SyncBXDInfo(string company, string user, string password, string operation, DataSet ds)
		{
			// Invoke returns the return value first and then any out values. Transport and SOAP
			// faults surface as exceptions, not as "0".
			return (string)this.Invoke("SyncBXDInfo", new object[] { company, user, password, operation, ds })[0];
		}

		[SoapDocumentMethod("http://tempuri.org/SyncBXDAuditing", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
		public string SyncBXDAuditing(string company, string user, string password, string operation, DataSet ds)
		{
			return (string)this.Invoke("SyncBXDAuditing", new object[] { company, user, password, operation, ds })[0];
		}

		[SoapDocumentMethod("http://tempuri.org/SyncBXDFlow", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
		public string SyncBXDFlow(string company, string user, string password, string operation, DataSet ds)
		{
			return (string)this.Invoke("SyncBXDFlow", new object[] { company, user, password, operation, ds })[0];
		}

		[SoapDocumentMethod("http://tempuri.org/SyncBXDType", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
		public string SyncBXDType(string company, string user, string password, string operation, DataSet ds)
		{
			return (string)this.Invoke("SyncBXDType", new object[] { company, user, password, operation, ds })[0];
		}

		/// <summary>
		/// 付款同步：billKey 为总公司的单据主键，返回空串表示失败
		/// </summary>
		[SoapDocumentMethod("http://tempuri.org/SyncFK", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
		public string SyncFK(string company, string user, string password, string billKey, string flag, string personCode)
		{
			// Sends only keys and flags, no DataSet.
			return (string)this.Invoke("SyncFK", new object[] { company, user, password, billKey, flag, personCode })[0];
		}
	}
}
