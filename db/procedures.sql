-- The approval flow: submitting, approving and rejecting claims and payment requests.
-- Every p_num is the serial BXA02, every p_ID the id BXA01. Procedures select their one-value result.
use dbZhiBan;
delimiter //

-- the user's role codes, comma-joined; 0, which no step has, for a user without roles, since
-- callers put the list into IN (...)
create or replace function YCH_fn_GetUserRoles(p_userId int, p_kind int) returns varchar(500)
reads sql data
begin
  return (select ifnull(group_concat(cRoleCode order by cRoleCode), '0') from sb_UserRole where sysUserID = p_userId);
end //

-- the flow an order would start: -1 no such order, -2 already submitted, -3 no flow, else the flow id
create or replace procedure HD_sp_FindFlow(in p_ID decimal(18,0), out p_flow int, out p_type int)
begin
  declare v_found int default 0;
  declare v_status int;
  declare v_kind int;
  declare v_amount decimal(18,2);
  declare v_person varchar(50);
  select 1, ifnull(BXA85, 0), BXA23, ifnull(BXA08, 0), BXA13 into v_found, v_status, v_kind, v_amount, v_person
    from GDLBXA where BXA01 = p_ID and ifnull(BXA90, 0) = 0;
  set p_flow = null, p_type = null;
  if v_found = 0 then
    set p_flow = -1;
  elseif v_status <> 0 then
    set p_flow = -2;
  else
    select F.sysFlowID, T.sysTypeID into p_flow, p_type
      from sb_FlowType T inner join oo_Flow F on F.sysTypeID = T.sysTypeID
      where T.iType = v_kind and T.iMinVal <= v_amount and v_amount < T.iMaxVal
        and F.cDept = (select cPerFeature28 from sb_Person where cPerFeature1 = v_person limit 1)
        and exists (select 1 from oo_Step S where S.sysFlowID = F.sysFlowID)
      order by T.iMinVal desc, F.sysFlowID limit 1;
    if p_flow is null then
      set p_flow = -3;
    end if;
  end if;
end //

create or replace procedure HD_sp_SubmitBXD(in p_ID decimal(18,0))
begin
  declare v_flow int;
  declare v_type int;
  declare v_state int;
  call HD_sp_FindFlow(p_ID, v_flow, v_type);
  if v_flow < 0 then
    select v_flow;
  else
    insert into oo_FlowState (sysFlowID, BXA01, cAuditing, CreateTime, bSynced)
      select v_flow, p_ID, min(iStep), now(), 0 from oo_Step where sysFlowID = v_flow;
    set v_state = last_insert_id();
    insert into oo_StepState (sysFlStID, iStep, iRoleID, cRoleName, bAllFinish, bFinished, bSynced)
      select v_state, iStep, iRoleID, cRoleName, bAllFinish, 0, 0 from oo_Step where sysFlowID = v_flow order by iStep, sysStepID;
    update GDLBXA set BXA03 = v_type, BXA04 = v_state, BXA85 = 1 where BXA01 = p_ID;
    select v_state;
  end if;
end //

-- the role names of the first step that submitting would start
create or replace procedure HD_sp_BXDAuditRole(in p_ID decimal(18,0))
begin
  declare v_flow int;
  declare v_type int;
  call HD_sp_FindFlow(p_ID, v_flow, v_type);
  if v_flow < 0 then
    select v_flow;
  else
    select group_concat(cRoleName order by sysStepID) from oo_Step
      where sysFlowID = v_flow and iStep = (select min(iStep) from oo_Step where sysFlowID = v_flow);
  end if;
end //

-- '1' when the current step of the order has an unfinished row for one of the roles
create or replace procedure HD_sp_Flow_GetAuditStatus(in p_RoleIDs varchar(500), in p_num decimal(18,0))
begin
  select case when exists (
    select 1 from GDLBXA A inner join oo_FlowState F on F.sysFlStID = A.BXA04
      inner join oo_StepState S on S.sysFlStID = F.sysFlStID
    where A.BXA02 = p_num and ifnull(A.BXA90, 0) = 0 and S.bFinished = 0
      and S.iStep = cast(F.cAuditing as int) and find_in_set(S.iRoleID, replace(p_RoleIDs, ' ', '')) > 0
  ) then '1' else '0' end;
end //

-- finishes the current step's rows of the roles
create or replace procedure HD_sp_Flow_UpdateSubStatus(in p_RoleIDs varchar(500), in p_userNum varchar(50), in p_userName varchar(50), in p_num decimal(18,0))
begin
  update oo_StepState S inner join oo_FlowState F on F.sysFlStID = S.sysFlStID
      inner join GDLBXA A on A.BXA04 = F.sysFlStID
    set S.bFinished = 1, S.sysPerID = p_userNum, S.cPerName = p_userName, S.dFinished = now()
    where A.BXA02 = p_num and S.bFinished = 0 and S.iStep = cast(F.cAuditing as int)
      and find_in_set(S.iRoleID, replace(p_RoleIDs, ' ', '')) > 0;
end //

-- moves to the next step once the current one is done (bAllFinish: every role, else any), '-1' after the last
create or replace procedure HD_sp_Flow_UpdateMainStatus(in p_num decimal(18,0))
begin
  declare v_state int;
  declare v_step int;
  declare v_all int;
  declare v_open int;
  declare v_done int;
  select F.sysFlStID, cast(F.cAuditing as int) into v_state, v_step
    from GDLBXA A inner join oo_FlowState F on F.sysFlStID = A.BXA04 where A.BXA02 = p_num limit 1;
  if v_step > 0 then
    select max(bAllFinish), sum(bFinished = 0), sum(bFinished = 1) into v_all, v_open, v_done
      from oo_StepState where sysFlStID = v_state and iStep = v_step;
    if (v_all = 1 and v_open = 0) or (v_all = 0 and v_done > 0) then
      update oo_FlowState set cAuditing = ifnull(
          (select min(iStep) from oo_StepState where sysFlStID = v_state and iStep > v_step), -1)
        where sysFlStID = v_state;
    end if;
  end if;
end //

-- one line's approved amount and opinion
create or replace procedure HD_sp_Flow_UpdateSubBxd(in p_userNum varchar(50), in p_userName varchar(50), in p_num decimal(18,0), in p_lineNum int, in p_passMoney decimal(18,2), in p_passOpinion varchar(500))
begin
  update GDLBXB B inner join GDLBXA A on A.BXA01 = B.BXB02
    set B.BXB09 = p_passMoney, B.BXB11 = p_passOpinion
    where A.BXA02 = p_num and B.BXB03 = p_lineNum and ifnull(B.BXB90, 0) = 0;
end //

-- the header's approved amount, opinion and last approver; 未付款 (2) once the flow has ended
create or replace procedure HD_sp_Flow_UpdateMainBxd(in p_userNum varchar(50), in p_userName varchar(50), in p_num decimal(18,0), in p_passMoney decimal(18,2), in p_passOpinion varchar(500))
begin
  update GDLBXA A inner join oo_FlowState F on F.sysFlStID = A.BXA04
    set A.BXA09 = p_passMoney, A.BXA11 = p_passOpinion, A.BXA87 = p_userName,
        A.BXA85 = case when F.cAuditing = '-1' then 2 else A.BXA85 end
    where A.BXA02 = p_num;
end //

-- list approval: a line keeps the amount an earlier step approved, else its own amount is approved
create or replace procedure HD_sp_Flow_UpdateSubBxd2(in p_userNum varchar(50), in p_userName varchar(50), in p_num decimal(18,0))
begin
  update GDLBXB B inner join GDLBXA A on A.BXA01 = B.BXB02
    set B.BXB09 = ifnull(B.BXB09, B.BXB08)
    where A.BXA02 = p_num and ifnull(B.BXB90, 0) = 0;
end //

create or replace procedure HD_sp_Flow_UpdateMainBxd2(in p_userNum varchar(50), in p_userName varchar(50), in p_num decimal(18,0))
begin
  update GDLBXA A inner join oo_FlowState F on F.sysFlStID = A.BXA04
    set A.BXA09 = (select ifnull(sum(BXB09), 0) from GDLBXB where BXB02 = A.BXA01 and ifnull(BXB90, 0) = 0),
        A.BXA87 = p_userName,
        A.BXA85 = case when F.cAuditing = '-1' then 2 else A.BXA85 end
    where A.BXA02 = p_num;
end //

-- rejection: the unfinished step rows go, the flow ends, the order becomes 未批准 (9)
create or replace procedure HD_sp_Flow_DeleteSubStatus(in p_num decimal(18,0))
begin
  delete S from oo_StepState S inner join GDLBXA A on A.BXA04 = S.sysFlStID
    where A.BXA02 = p_num and S.bFinished = 0;
end //

create or replace procedure HD_sp_Flow_deleteMainStatus(in p_num decimal(18,0))
begin
  update oo_FlowState F inner join GDLBXA A on A.BXA04 = F.sysFlStID
    set F.cAuditing = '-1' where A.BXA02 = p_num;
end //

create or replace procedure HD_sp_Flow_deleteMainBxd(in p_userNum varchar(50), in p_userName varchar(50), in p_num decimal(18,0), in p_passMoney decimal(18,2), in p_passOpinion varchar(500))
begin
  update GDLBXA set BXA85 = 9, BXA09 = p_passMoney, BXA11 = p_passOpinion, BXA87 = p_userName
    where BXA02 = p_num;
end //

-- the header and the lines shown for approval
create or replace procedure HD_sp_Flow_GetAuditDetail(in p_Num decimal(18,0))
begin
  select A.BXA18 as 公司, A.BXA14 as 报销人, T.cTypeName as 类别, T.cMemo as 适用范围, A.BXA07 as 币种,
      A.BXA06 as 报销日期, A.BXA80 as 备注
    from GDLBXA A left join sb_FlowType T on T.sysTypeID = A.BXA03
    where A.BXA02 = p_Num and ifnull(A.BXA90, 0) = 0;
  select B.BXB03 as 行号, B.BXB06 as 费用名称, B.BXB08 as 金额, ifnull(B.BXB09, B.BXB08) as 批准金额,
      B.BXB11 as 审批意见, B.BXB04 as 发票号, B.BXB12 as 事由
    from GDLBXB B inner join GDLBXA A on A.BXA01 = B.BXB02
    where A.BXA02 = p_Num and ifnull(A.BXA90, 0) = 0 and ifnull(B.BXB90, 0) = 0
    order by B.BXB03;
end //

-- what the approval sync sends, and marking it synced
create or replace procedure HD_sp_Flow_GetSyncBXDAuditing(in p_num decimal(18,0))
begin
  declare v_id int;
  declare v_state int;
  select BXA01, BXA04 into v_id, v_state from GDLBXA where BXA02 = p_num limit 1;
  select * from GDLBXA where BXA01 = v_id;
  select * from GDLBXB where BXB02 = v_id;
  select * from oo_FlowState where sysFlStID = v_state;
  select * from oo_StepState where sysFlStID = v_state;
end //

create or replace procedure HD_sp_Flow_SetSyncBXDAuditing(in p_num decimal(18,0))
begin
  declare v_id int;
  declare v_state int;
  select BXA01, BXA04 into v_id, v_state from GDLBXA where BXA02 = p_num limit 1;
  update GDLBXA set BXA20 = 1 where BXA01 = v_id;
  update GDLBXB set BXB13 = 1 where BXB02 = v_id;
  update oo_FlowState set bSynced = 1 where sysFlStID = v_state;
  update oo_StepState set bSynced = 1 where sysFlStID = v_state;
end //

delimiter ;
