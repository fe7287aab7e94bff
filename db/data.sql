-- Base data: the least a first start needs. Categories and flows are made in the program.
insert into dbZhiBan.sb_Department (cDeptCode, cDeptName, cFaCode, cFeeType, `en-us`) values
  ('001', '总公司', '', 'LB0001', 'Head Office'),
  ('001001', '销售部', '001', 'LB0001', 'Sales'),
  ('001002', '财务部', '001', 'LB0001', 'Finance');

-- a claimant, a department manager and a cashier
insert into dbZhiBan.sb_Person (sysPerID, cPerFeature1, cPerFeature2, cPerFeature28) values
  (1, '0001', '张三', '001001'),
  (2, '0002', '李四', '001001'),
  (3, '0003', '王五', '001002');

insert into dbZhiBan.sb_User (sysUserID, cUserName, cPassword, iPerCode) values
  (1, 'zhangsan', '123', 1),
  (2, 'lisi', '123', 2),
  (3, 'wangwu', '123', 3);

insert into dbZhiBan.sb_Role (cRoleCode, cRoleName, `en-us`) values
  (1, '部门经理', 'Manager'),
  (2, '财务', 'Finance');

insert into dbZhiBan.sb_UserRole (sysUserID, cRoleCode) values (2, 1), (3, 2);

insert into dbZhiBan.费用名称表 (当前节点编号, 费用名称, 费用类别编号, `en-us`) values
  ('61', '差旅费', 'LB0001', 'Travel'),
  ('62', '办公费', 'LB0002', 'Office'),
  ('63', '招待费', 'LB0003', 'Hospitality'),
  ('64', '交通费', 'LB0004', 'Transport'),
  ('65', '运费', 'LB0004', 'Freight');

-- the head-office sync service (its stand-in on this machine) and its account
insert into dbZhiBan.参数表 (参数名称, 参数) values ('1001', 'http://127.0.0.1:8731/Sync.asmx');
insert into dbZhiBan.系统参数 (ID, 参数值) values (15, 'bxd'), (16, 'bxd-sync');
insert into 财务管理.系统参数 (ID, 参数值) values (15, 'bxd'), (16, 'bxd-sync');
