/*
 * Calls the approval-flow stored procedures with the command text the forms use and checks the
 * rows they leave in GDLBXA, oo_FlowState and oo_StepState. Submit wraps HD_sp_SubmitBXD. Approve
 * first asserts that HD_sp_Flow_GetAuditStatus returns 1 for the roles, then runs the four update
 * procedures as one ExecuteNoneQueryMulti batch in a fixed order. Field reads one GDLBXA column of
 * a claim. Each test sets up its own flows and orders after the constructor's Db.Reset.
 */
using System.Collections;
using Xunit;

namespace BXD.Tests
{
	/// <summary>
	/// The approval flow's procedures, called as the forms call them.
	/// </summary>
	public class FlowTests
	{
		public FlowTests()
		{
			Db.Reset();
		}

		private static string Submit(string id)
		{
			return Data.GetOneResult("HD_sp_SubmitBXD @p_ID='" + id + "'");
		}

		// FrmAuditList.pass: the approval batch of one claim by the roles
		private static void Approve(string roles, string num)
		{
			// 1 means the roles still have a pending step on this claim; the tests read 0 once
			// nothing is left for them.
			Assert.Equal("1", Data.GetOneResult("HD_sp_Flow_GetAuditStatus @p_RoleIDs='" + roles + "',@p_num=" + num));
			var al = new ArrayList();
			al.Add("HD_sp_Flow_UpdateSubStatus @p_RoleIDs='" + roles + "',@p_userNum='0002',@p_userName='李四',@p_num=" + num);
			al.Add("HD_sp_Flow_UpdateMainStatus @p_num=" + num);
			al.Add("HD_sp_Flow_UpdateSubBxd2 @p_userNum='0002',@p_userName='李四',@p_num=" + num);
			al.Add("HD_sp_Flow_UpdateMainBxd2  @p_userNum='0002',@p_userName='李四',@p_num=" + num);
			// A false result from the batch fails the approval here.
			Assert.True(Data.ExecuteNoneQueryMulti(al));
		}

		private static string Field(string id, string column)
		{
			return Data.GetOneResult("select " + column + " from GDLBXA where BXA01=" + id);
		}

		[Fact]
		public void Submit_answers_missing_no_flow_started_and_already_submitted()
		{
			// Return codes seen here are -1 for an unknown id, -3 when no flow matches, -2 for a
			// second submit, and the new flow state id otherwise.
			Assert.Equal("-1", Submit("999"));
			string id = Db.Order(2, 60m, 40m);
			Assert.Equal("-3", Submit(id));
			Assert.Equal("-3", Data.GetOneResult("HD_sp_BXDAuditRole @p_ID=" + id));
			// a category of the other kind, and one whose band does not hold the amount
			Db.Flow("3", 0, 1000, "1");
			Db.Flow("2", 0, 100, "1");
			Assert.Equal("-3", Submit(id));
			// The band 0–100 did not take the total of 60 + 40 = 100, but 100–1000 does, and its
			// roles are what HD_sp_BXDAuditRole now returns.
			Db.Flow("2", 100, 1000, "1,2", "2");
			Assert.Equal("部门经理,财务", Data.GetOneResult("HD_sp_BXDAuditRole @p_ID=" + id));
			string state = Submit(id);
			Assert.True(int.Parse(state) > 0);
			Assert.Equal(state, Field(id, "BXA04"));
			Assert.Equal("1", Field(id, "BXA85"));
			// BXA03 takes the newest sb_FlowType id.
			Assert.Equal(Data.GetOneResult("select max(sysTypeID) from sb_FlowType"), Field(id, "BXA03"));
			Assert.Equal("1", Data.GetOneResult("select cAuditing from oo_FlowState where sysFlStID=" + state));
			// Right after the submit, three oo_StepState rows of this flow are unfinished.
			Assert.Equal("3", Data.GetOneResult("select count(*) from oo_StepState where bFinished=0 and sysFlStID=" + state));
			Assert.Equal("-2", Submit(id));
		}

		[Fact]
		public void A_step_that_needs_every_role_waits_for_all_then_the_last_step_ends_the_flow()
		{
			// As the test name says, the first step needs both roles 1 and 2; the second needs
			// role 1.
			Db.Flow("2", 0, 1000, "all:1,2", "1");
			string id = Db.Order(2, 60m, 40m);
			string num = Db.Serial(id);
			string state = Submit(id);
			// Role 3 has no step in this flow, so its status is 0.
			Assert.Equal("0", Data.GetOneResult("HD_sp_Flow_GetAuditStatus @p_RoleIDs='3',@p_num=" + num));
			Approve("1", num);
			Assert.Equal("1", Data.GetOneResult("select cAuditing from oo_FlowState where sysFlStID=" + state));
			// Role 1 is done; the flow stays at cAuditing 1 and the claim unapproved until role 2
			// also approves.
			Assert.Equal("0", Data.GetOneResult("HD_sp_Flow_GetAuditStatus @p_RoleIDs='1',@p_num=" + num));
			Assert.Equal("1", Field(id, "BXA85"));
			Approve("2", num);
			// cAuditing moves to 2 once both roles of the first step have approved.
			Assert.Equal("2", Data.GetOneResult("select cAuditing from oo_FlowState where sysFlStID=" + state));
			Assert.Equal("0", Data.GetOneResult("HD_sp_Flow_GetAuditStatus @p_RoleIDs='2',@p_num=" + num));
			Approve("1", num);
			// cAuditing -1 ends the flow; BXA85 becomes 2 and BXA09 takes the whole 60 + 40 =
			// 100.00.
			Assert.Equal("-1", Data.GetOneResult("select cAuditing from oo_FlowState where sysFlStID=" + state));
			Assert.Equal("2", Field(id, "BXA85"));
			Assert.Equal("100.00", Field(id, "BXA09"));
			Assert.Equal("李四", Field(id, "BXA87"));
			// The smallest sysPerID stored on the steps is 0002, the user code passed to every
			// approval.
			Assert.Equal("0002", Data.GetOneResult("select min(sysPerID) from oo_StepState where sysFlStID=" + state));
		}

		[Fact]
		public void A_step_that_needs_any_role_moves_on_after_one()
		{
			Db.Flow("2", 0, 1000, "1,2", "2");
			string id = Db.Order(2, 10m);
			string state = Submit(id);
			// One approval by role 2 is enough on this step, so the flow reaches step 2.
			Approve("2", Db.Serial(id));
			Assert.Equal("2", Data.GetOneResult("select cAuditing from oo_FlowState where sysFlStID=" + state));
		}

		[Fact]
		public void Rejection_ends_the_flow_as_not_approved()
		{
			Db.Flow("2", 0, 1000, "1", "2");
			string id = Db.Order(2, 10m);
			string num = Db.Serial(id);
			string state = Submit(id);
			// FrmAuditList.notPass
			var al = new ArrayList();
			al.Add("HD_sp_Flow_UpdateSubStatus @p_RoleIDs='1',@p_userNum='0002',@p_userName='李四',@p_num=" + num);
			al.Add("HD_sp_Flow_DeleteSubStatus @p_num=" + num);
			al.Add("HD_sp_Flow_deleteMainStatus @p_num=" + num);
			al.Add("HD_sp_Flow_UpdateSubBxd2 @p_userNum='0002',@p_userName='李四',@p_num=" + num);
			// The last call passes an amount of 0 and the opinion, read back below from BXA09 and
			// BXA11.
			al.Add("HD_sp_Flow_deleteMainBxd @p_userNum='0002',@p_userName='李四',@p_num=" + num + ",@p_passMoney=0,@p_passOpinion='不同意'");
			Assert.True(Data.ExecuteNoneQueryMulti(al));
			// BXA85 9, cAuditing -1 and no open step mean no role finds the claim pending any
			// more.
			Assert.Equal("9", Field(id, "BXA85"));
			Assert.Equal("不同意", Field(id, "BXA11"));
			Assert.Equal("0.00", Field(id, "BXA09"));
			Assert.Equal("-1", Data.GetOneResult("select cAuditing from oo_FlowState where sysFlStID=" + state));
			Assert.Equal("0", Data.GetOneResult("select count(*) from oo_StepState where bFinished=0 and sysFlStID=" + state));
			Assert.Equal("0", Data.GetOneResult("HD_sp_Flow_GetAuditStatus @p_RoleIDs='1,2',@p_num=" + num));
		}
	}
}
