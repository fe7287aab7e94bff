-- BXD tables, in MariaDB's dialect (run with lower_case_table_names=1, utf8mb4).
-- dbZhiBan holds every table; 财务管理 holds only 系统参数.
create database if not exists dbZhiBan character set utf8mb4 collate utf8mb4_general_ci;
create database if not exists 财务管理 character set utf8mb4 collate utf8mb4_general_ci;

create table if not exists 财务管理.系统参数 (
  ID int not null primary key,
  参数值 varchar(200)
);

use dbZhiBan;

-- 报销单 / 付款申请 header; BXA23 2 claim, 3 payment request; BXA85 status (0 未提交 … 9 未批准)
create table if not exists GDLBXA (
  BXA01 int not null auto_increment primary key,
  BXA02 decimal(18,0) unique,     -- 流水号 (max+1 at save: a serial taken at the same time is refused)
  BXA03 int,                      -- category, sb_FlowType.sysTypeID
  BXA04 int,                      -- flow state, oo_FlowState.sysFlStID
  BXA06 datetime,                 -- 报销日期
  BXA07 varchar(20),              -- 币种
  BXA08 decimal(18,2),            -- 申报金额
  BXA09 decimal(18,2),            -- 批准金额
  BXA10 decimal(18,2) default 0,  -- 已付金额
  BXA11 varchar(500),             -- 审批意见
  BXA12 datetime,
  BXA13 varchar(50),              -- person code
  BXA14 varchar(50),              -- person name
  BXA18 varchar(100),             -- company
  BXA19 varchar(50),              -- head office key
  BXA20 tinyint(1) default 0,     -- synced
  BXA21 int default 0,            -- print count
  BXA22 int,                      -- pay mode 1-4
  BXA23 int,
  BXA80 varchar(500),             -- 备注
  BXA81 varchar(50),
  BXA82 datetime,
  BXA83 varchar(50),
  BXA84 datetime,
  BXA85 int default 0,
  BXA86 varchar(50),
  BXA87 varchar(50),              -- last approver / payer
  BXA90 int default 0             -- deleted
);

-- lines; BXB02 = BXA01
create table if not exists GDLBXB (
  BXB01 int not null auto_increment primary key,
  BXB02 int,
  BXB03 int,                      -- 行号
  BXB04 varchar(100),             -- 发票号
  BXB05 varchar(50),              -- 费用编号
  BXB06 varchar(200),             -- 费用名称 / 开户行及账号
  BXB07 varchar(20),
  BXB08 decimal(18,2),            -- 金额
  BXB09 decimal(18,2),            -- 批准金额
  BXB10 decimal(18,2) default 0,  -- 已付金额
  BXB11 varchar(500),             -- 审批意见
  BXB12 varchar(500),             -- 事由
  BXB13 tinyint(1) default 0,     -- synced
  BXB80 varchar(200),             -- 收款单位
  BXB81 varchar(50),
  BXB82 datetime,
  BXB83 varchar(50),
  BXB84 datetime,
  BXB86 varchar(50),
  BXB87 varchar(50),
  BXB90 int default 0,
  key (BXB02)
);

-- fee names used in print
create table if not exists GDLBXC (
  BXC01 varchar(50) not null primary key,
  BXC04 varchar(100)
);

-- freight lines of a freight claim
create table if not exists GDLBXD (
  BXD01 int not null auto_increment primary key,
  BXD02 varchar(50),              -- 版号
  BXD03 varchar(50),              -- 序号
  BXD04 varchar(100),             -- 目的地
  BXD05 varchar(50),              -- 运费
  BXD06 varchar(50),              -- 发版方式
  BXD07 varchar(50),              -- 货车牌号
  BXD08 varchar(50),              -- 联系人
  BXD09 varchar(50),              -- 电话
  BXD10 varchar(50),              -- 发车时间
  BXD11 varchar(50),              -- 发版司机
  BXD12 varchar(50)               -- 发版车号
);

-- categories; iType 2 claims, 3 payment requests; amount band iMinVal <= amount < iMaxVal
create table if not exists sb_FlowType (
  sysTypeID int not null auto_increment primary key,
  iType int,
  cType2 varchar(50),
  cTypeName varchar(100),
  Company varchar(100),
  iMinVal decimal(18,2),
  iMaxVal decimal(18,2),
  cMemo varchar(500),
  ForeignID varchar(50)
);

-- approval flows of a category and a department, and their steps
create table if not exists oo_Flow (
  sysFlowID int not null auto_increment primary key,
  sysTypeID int,
  cTypeName varchar(100),
  Company varchar(100),
  cDept varchar(50),
  CreateTime datetime,
  cMemo varchar(500),
  ForeignID varchar(50)
);

create table if not exists oo_Step (
  sysStepID int not null auto_increment primary key,
  sysFlowID int,
  iStep int,
  iRoleID int,
  cRoleName varchar(100),
  bAllFinish tinyint(1) default 0,
  cMemo varchar(500)
);

-- a running flow of one order (GDLBXA.BXA04); cAuditing is the current step, '-1' when ended
create table if not exists oo_FlowState (
  sysFlStID int not null auto_increment primary key,
  sysFlowID int,
  BXA01 int,
  cAuditing varchar(10),
  CreateTime datetime,
  ForeignID varchar(50),
  bSynced tinyint(1) default 0
);

create table if not exists oo_StepState (
  sysStStID int not null auto_increment primary key,
  sysFlStID int,
  iStep int,
  iRoleID int,
  cRoleName varchar(100),
  bAllFinish tinyint(1) default 0,
  bFinished tinyint(1) default 0,
  sysPerID varchar(50),           -- approver's person code
  cPerName varchar(50),
  dFinished datetime,
  bSynced tinyint(1) default 0,
  key (sysFlStID)
);

create table if not exists sb_Department (
  cDeptCode varchar(50) not null primary key,
  cDeptName varchar(100),
  cFaCode varchar(50),
  cFeeType varchar(50),
  `en-us` varchar(100)
);

-- cPerFeature1 person code, cPerFeature2 name, cPerFeature28 department code
create table if not exists sb_Person (
  sysPerID int not null auto_increment primary key,
  cPerFeature1 varchar(50),
  cPerFeature2 varchar(50),
  cPerFeature28 varchar(50)
);

create table if not exists sb_User (
  sysUserID int not null auto_increment primary key,
  cUserName varchar(50) not null unique,
  cPassword varchar(50) collate utf8mb4_bin,
  iPerCode int,                   -- sb_Person.sysPerID
  imgDigit blob                   -- signature image
);

create table if not exists sb_Role (
  cRoleCode int not null primary key,
  cRoleName varchar(100),
  `en-us` varchar(100)
);

create table if not exists sb_UserRole (
  sysUserID int not null,
  cRoleCode int not null,
  primary key (sysUserID, cRoleCode)
);

create table if not exists 费用名称表 (
  当前节点编号 varchar(50) not null primary key,
  费用名称 varchar(100),
  费用类别编号 varchar(50),
  `en-us` varchar(100)
);

create table if not exists 参数表 (
  参数名称 varchar(50) not null primary key,
  参数 varchar(500)
);

create table if not exists 系统参数 (
  ID int not null primary key,
  参数值 varchar(200)
);
