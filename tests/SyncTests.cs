/*
 * Calls the head-office sync service through its client, using the address and account that
 * PrintData reads. A claim is submitted, and its rows are sent as DataSets whose tables are named
 * after the local tables. The service's reply supplies the keys that the approval and payment
 * calls then need. Flows and categories are synced the same way, and a refusal comes back as "0",
 * or as "" from SyncFK.
 */
using System.Data;
using System.Text.RegularExpressions;
using BXD.localhost;
using Xunit;

namespace BXD.Tests
{
	/// <summary>
	/// The head-office client against the running stand-in, with the account of 系统参数 15/16.
	/// </summary>
	public class SyncTests
	{
		private readonly Sync sync = new Sync(PrintData.ServiceIP);
		private readonly string user = PrintData.ServiveUser, password = PrintData.ServivePwd;

		public SyncTests()
		{
			Db.Reset();
		}

		/// <summary>
		/// Names the result sets in order; the service finds its tables by these names, so a
		/// missing table is refused.
		/// </summary>
		private static DataSet Tables(string sql, params string[] names)
		{
			DataSet ds = Data.GetDataSet(sql);
			for (int i = 0; i < names.Length; i++)
				ds.Tables[i].TableName = names[i];
			return ds;
		}

		[Fact]
		public void A_claim_gets_keys_its_approval_and_payment_answer_with_them()
		{
			string flow = Db.Flow("2", 0, 1000, "1", "2");
			string id = Db.Order(2, 10m, 20m);
			Data.GetOneResult("HD_sp_SubmitBXD @p_ID=" + id);
			DataSet ds = Tables("HD_sp_Flow_GetSyncBXDAuditing @p_num=" + Db.Serial(id), "GDLBXA", "GDLBXB", "oo_FlowState", "oo_StepState");
			Assert.Equal("0", sync.SyncBXDInfo("总公司", user, "wrong", "insert", ds));
			string reply = sync.SyncBXDInfo("总公司", user, password, "insert", ds);
			// The reply carries two numbers, each followed by ",2"; the first is the claim's key
			// at head office.
			Match keys = Regex.Match(reply, @"^(\d+),2;(\d+),2$");
			Assert.True(keys.Success, reply);
			string bill = keys.Groups[1].Value;

			// not synced yet: head office doesn't know the claim
			Assert.Equal("0", sync.SyncBXDAuditing("总公司", user, password, "update", ds));
			ds.Tables["GDLBXA"].Rows[0]["BXA19"] = bill;
			Assert.Equal(bill, sync.SyncBXDAuditing("总公司", user, password, "update", ds));
			ds.Tables.Remove("oo_StepState");
			Assert.Equal("0", sync.SyncBXDAuditing("总公司", user, password, "update", ds));

			Assert.Equal(bill, sync.SyncFK("总公司", user, password, bill, "0", "0003"));
			// Payment answers "" for an unknown bill or a wrong password.
			Assert.Equal("", sync.SyncFK("总公司", user, password, "424242", "0", "0003"));
			Assert.Equal("", sync.SyncFK("总公司", user, "wrong", bill, "0", "0003"));

			// The begin/end batch gives the flow and its steps as two result sets.
			DataSet flows = Tables("begin select * from oo_Flow where sysFlowID=" + flow + " select * from oo_Step where sysFlowID=" + flow + " end", "oo_Flow", "oo_Step");
			string flowKey = sync.SyncBXDFlow("总公司", user, password, "insert", flows);
			Assert.Matches(@"^\d+$", flowKey);
			Assert.NotEqual(bill, flowKey);
			// An update is refused until ForeignID holds the key returned by the insert.
			Assert.Equal("0", sync.SyncBXDFlow("总公司", user, password, "update", flows));
			flows.Tables["oo_Flow"].Rows[0]["ForeignID"] = flowKey;
			Assert.Equal(flowKey, sync.SyncBXDFlow("总公司", user, password, "update", flows));

			DataSet types = Tables("select * from sb_FlowType", "sb_FlowType");
			string typeKey = sync.SyncBXDType("总公司", user, password, "insert", types);
			Assert.Matches(@"^\d+$", typeKey);
			Assert.Equal("0", sync.SyncBXDType("总公司", "nobody", password, "insert", types));
		}
	}
}
