/*
 * Runs SQL Server-style statements through Data against MariaDB and checks that each comes back as
 * the calling code expects: bracketed and three-part names, isnull, getdate, convert, top, cast to
 * bit, ident_current, begin/end batches with a variable, procedure calls with named values, and
 * literals that contain these words. Claims made by Db.Order supply the ids that tie the queries
 * together. DataTests then checks Data itself: a failing batch is rolled back, parameter values
 * are passed unchanged, and GetOneResult reads no row and null as "" while an error is thrown.
 */
using System;
using System.Collections;
using System.Data;
using Xunit;

namespace BXD.Tests
{
	/// <summary>
	/// The SQL Server stand-in's rewrites, each on a statement of src/, run through Data against MariaDB.
	/// </summary>
	public class SqlServerStandInTests
	{
		public SqlServerStandInTests()
		{
			Db.Reset();
		}

		[Fact]
		public void Three_part_names_and_isnull_run()
		{
			// PrintData.ServiceIP and PrintData.GetBXDData
			Assert.Equal("http://127.0.0.1:8731/Sync.asmx", Data.GetOneResult("select [参数] from [dbZhiBan].dbo.[参数表] where [参数名称] = '1001'"));
			Assert.Equal("bxd-sync", Data.GetOneResult("select [参数值] from [财务管理].dbo.[系统参数] where [ID]=16"));
			string id = Db.Order(2, 10m);
			// The innermost subquery reads [BXA13] from the outer claim row, maps that person to a
			// department code and then to a name; isnull and top 1 both have to work inside the
			// nested subqueries.
			Assert.Equal("销售部", Data.GetOneResult("SELECT isnull((select top 1 [cDeptName] from [dbZhiBan].dbo.[sb_Department] where [cDeptCode]=(select [cPerFeature28] from [sb_Person] where [cPerFeature1]=[BXA13])),'') [cDeptName] from [GDLBXA] where isnull([BXA90],0)=0 and [BXA01]=" + id));
		}

		[Fact]
		public void Getdate_convert_and_top_in_a_subquery_run()
		{
			string id = Db.Order(2, 10m);
			Data.ExecuteNoneQuery("update GDLBXA set BXA06='2026-03-05 14:30:00',BXA82=getdate() where BXA01=" + id);
			// Style 20 cut to varchar(10) keeps only the yyyy-MM-dd part of the value. Db.Order
			// leaves BXA03 unset, so the top 1 subquery finds no category and gives DBNull, not
			// "".
			DataTable dt = Data.GetDataTable("select convert(varchar(10),BXA06,20) as 报销日期,convert(varchar(10),BXA82,20) as 编辑时间,(select top 1 [cTypeName] from sb_FlowType where [BXA03] = [sysTypeID]) [类别] from GDLBXA where BXA01=" + id);
			Assert.Equal("2026-03-05", dt.Rows[0]["报销日期"]);
			Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), dt.Rows[0]["编辑时间"]);
			Assert.Equal(DBNull.Value, dt.Rows[0]["类别"]);
		}

		[Fact]
		public void Top_limits_its_own_query()
		{
			// Both calls return a single row, the highest department code, so top limits only the
			// query it belongs to.
			Assert.Equal(1, Data.GetDataTable("select top 1 cDeptName from sb_Department order by cDeptCode desc").Rows.Count);
			Assert.Equal("财务部", Data.GetOneResult("select top 1 cDeptName from sb_Department order by cDeptCode desc"));
		}

		[Fact]
		public void Cast_bit_comes_back_Boolean()
		{
			Db.Order(2, 10m);
			// cast(0 as bit) must come back as a Boolean column, while a plain literal 0 must not.
			DataTable dt = Data.GetDataTable("select cast(0 as bit) [选择],[BXA02] [流水号],0 as canEdit from [GDLBXA]");
			Assert.Equal(typeof(bool), dt.Columns["选择"].DataType);
			Assert.Equal(false, dt.Rows[0]["选择"]);
			Assert.NotEqual(typeof(bool), dt.Columns["canEdit"].DataType);
		}

		[Fact]
		public void Ident_current_gives_the_last_id_in_the_transaction()
		{
			// FrmEdit.saveData: the lines take the header's id, and the last select hands it back
			var sql = new ArrayList();
			// Each line's ident_current returns the id of the header inserted earlier in the same
			// batch, and ExecuteMultiResult returns the value of the final select.
			sql.Add("insert into GDlBXA (BXA02,BXA08,BXA23,BXA85,BXA90) values ('202600000000000009','5',2,'0',0)");
			sql.Add("insert into GDlBXB(BXB02,BXB03,BXB08) values (ident_current('GDLBXA'),'1','5')");
			sql.Add("insert into GDlBXB(BXB02,BXB03,BXB08) values (ident_current('GDLBXA'),'2','6')");
			sql.Add("select ident_current('GDLBXA')");
			string id = Data.ExecuteMultiResult(sql);
			Assert.Equal(Data.GetOneResult("select BXA01 from GDLBXA where BXA02=202600000000000009"), id);
			Assert.Equal("2", Data.GetOneResult("select count(*) from GDLBXB where BXB02=" + id));
		}

		[Fact]
		public void Begin_end_batch_with_a_variable_gives_its_result_sets_in_order()
		{
			// FrmEdit.insertSync
			string id = Db.Order(2, 10m, 20m);
			// A flow-state row is created and linked through BXA04, so that @flowid finds exactly
			// one row.
			Data.ExecuteNoneQuery("insert into oo_FlowState (cAuditing) values ('1')");
			Data.ExecuteNoneQuery("update GDLBXA set BXA04=(select max(sysFlStID) from oo_FlowState) where BXA01=" + id);
			string strSQL = "\r\nbegin\r\n" +
				"\tdeclare @flowid decimal(18,0)\r\n" +
				"\tselect @flowid=[BXA04] from GDLBXA where BXA01='" + id + "'\r\n" +
				"\tselect * from oo_FlowState where sysFlStID=@flowid\r\n" +
				"\tselect * from oo_StepState where sysFlStID=@flowid\r\n" +
				"\tselect * from GDLBXA where BXA01='" + id + "'\r\n" +
				"\tselect * from GDLBXB where BXB02='" + id + "'\r\n" +
				"end\r\n";
			DataSet ds = Data.GetDataSet(strSQL);
			// The assignment select gives no result set, so four remain, in order: one flow state,
			// no step states, one header and the two lines made from 10 and 20.
			Assert.Equal(4, ds.Tables.Count);
			Assert.Equal(1, ds.Tables[0].Rows.Count);
			Assert.True(ds.Tables[0].Columns.Contains("cAuditing"));
			Assert.Equal(0, ds.Tables[1].Rows.Count);
			Assert.Equal(1, ds.Tables[2].Rows.Count);
			Assert.Equal(2, ds.Tables[3].Rows.Count);
			// a declared variable starts empty again in the next batch on the same pooled connection
			DataSet none = Data.GetDataSet(strSQL.Replace("BXA01='" + id + "'\r\n\tselect * from oo", "BXA01='0'\r\n\tselect * from oo"));
			Assert.Equal(0, none.Tables[0].Rows.Count);
		}

		[Fact]
		public void Procedure_call_passes_named_values_in_declared_order()
		{
			Db.Flow("2", 0, 1000, "1");
			string id = Db.Order(2, 10m);
			string num = Db.Serial(id);
			// The procedure's value after submitting must be a positive number.
			Assert.True(int.Parse(Data.GetOneResult("HD_sp_SubmitBXD @p_ID='" + id + "'")) > 0);
			// the values are given in another order than the procedure declares them
			Assert.Equal("1", Data.GetOneResult("HD_sp_Flow_GetAuditStatus @p_num=" + num + ",@p_RoleIDs='1'"));
			// The procedure gives two result sets: the claim's person and the line's approved
			// amount of 10.
			DataSet ds = Data.GetDataSet("HD_sp_Flow_GetAuditDetail @p_Num = " + num);
			Assert.Equal(2, ds.Tables.Count);
			Assert.Equal("张三", ds.Tables[0].Rows[0]["报销人"]);
			Assert.Equal(10m, ds.Tables[1].Rows[0]["批准金额"]);
		}

		[Fact]
		public void Quotes_and_keywords_inside_literals_are_left_alone()
		{
			string id = Db.Order(2, 10m);
			// A semicolon, a doubled quote, a backslash and SQL words inside the literal must
			// reach the column as typed: it reads back with one quote and the backslash unchanged.
			Assert.True(Data.ExecuteNoneQuery("update GDLBXA set BXA80='select top 1 isnull(a,b) from dbo.x; it''s \\n' where BXA01=" + id));
			Assert.Equal("select top 1 isnull(a,b) from dbo.x; it's \\n", Data.GetOneResult("select BXA80 from GDLBXA where BXA01=" + id));
		}
	}

	public class DataTests
	{
		public DataTests()
		{
			Db.Reset();
		}

		[Fact]
		public void A_failing_statement_rolls_back_the_batch()
		{
			// The second statement fails, so the first one's rename must be undone and the
			// person's old name read back.
			var sql = new ArrayList();
			sql.Add("update sb_Person set cPerFeature2='改名' where cPerFeature1='0001'");
			sql.Add("update no_such_table set x=1");
			Assert.False(Data.ExecuteNoneQueryMulti(sql));
			Assert.Equal("张三", new clsBXD().getPerName("0001"));
		}

		[Fact]
		public void Parameter_values_pass_unchanged()
		{
			// The quote and backslash in the text, and the bytes 0, 39, 92 and 255, must all be
			// stored as given; the hex check reads back the first two bytes and the last two.
			Assert.True(Data.ExecuteNoneQuery("update sb_User set cPassword=@p0,imgDigit=@p1 where sysUserID=1", "a'b\\c", new byte[] { 0, 39, 92, 255 }));
			Assert.Equal("a'b\\c", Data.GetOneResult("select cPassword from sb_User where sysUserID=@p0", 1));
			Assert.Equal("0027 5CFF", Data.GetOneResult("select concat(hex(left(imgDigit,2)),' ',hex(right(imgDigit,2))) from sb_User where sysUserID=1"));
		}

		[Fact]
		public void GetOneResult_is_empty_for_no_row_and_for_null()
		{
			Assert.Equal("", Data.GetOneResult("select cDeptName from sb_Department where cDeptCode='none'"));
			// The null that the union supplies reads as "", just as having no row does.
			Assert.Equal("", Data.GetOneResult("select cFaCode from sb_Department where cDeptCode='001' and cFaCode<>'' union select null"));
			// Errors are not turned into "": the driver's exception reaches the caller.
			Assert.Throws<MySqlConnector.MySqlException>(() => Data.GetOneResult("select x from no_such_table"));
		}
	}
}
