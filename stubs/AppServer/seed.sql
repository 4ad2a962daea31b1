-- Stand-in application server's demo data (loaded after schema.sql): one company, one user, the
-- module bar and menu, a favourite, a few parameters and a small customer list with its list
-- metadata. The user's password is 123456 as src/Common/Func.cs Encrypt writes it; the token is what
-- tests put into FormBase.User.Token (CheckLogin always refuses, so no login hands one out).
INSERT INTO syscompany(id, code, fname, name, appkey, copyright) VALUES
  (1, '000001', '示例商贸有限公司', '示例商贸', '', 2);

INSERT INTO sysuser(id, cid, usercode, username, loginpswd, empid, storeid, buyerid, companycode, companyfname,
  xe, accmonth, sourcetype, posdis, userpara, mattype, appkey, brands, brands2, canoffpos, lang, tradition, isadmin,
  listday, rptday, rptmon, token) VALUES
  (1, 1, '000', '系统管理员', 'C2B81F0E4415CD1A22E0E90D77D53506', 0, 0, 0, '000001', '示例商贸有限公司',
   0, 202601, 'WIN', 1, 0, 0, '', '', '', 0, '', 0, 1, 0, 0, 0, 'appsrv-token-000001-000');

-- Module bar: two top modules (AllLevel 3) with children (5); menu groups (7) and items (9).
-- ContentType 1 = custom form named by ModuleDiag, 2 = list of table ContentId.
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (100, 0,    'BASE',        '基础资料', 'basic',    1, '100',       0, '', 0, 1),
  (101, 100,  'BASE_CUSTOM', '客户管理', 'custom',   2, '10001',     0, '', 0, 1),
  (102, 100,  'BASE_SYS',    '系统设置', 'setup',    2, '10002',     0, '', 0, 2),
  (1011, 101, 'G_CUSTOM',    '客户资料', '',         3, '1000101',   0, '', 0, 1),
  (10111, 1011, 'DEFCUSTOM', '客户列表', 'table',    4, '100010101', 2, '', 1001, 1),
  (1012, 101, 'G_QUERY',     '客户查询', '',         3, '1000102',   0, '', 0, 2),
  (10121, 1012, 'DEFCUSTOM_Q', '客户查询', 'searchor', 4, '100010201', 2, '', 1001, 1),
  (1021, 102, 'G_SYS',       '系统',     '',         3, '1000201',   0, '', 0, 1),
  (10211, 1021, 'CHANGEPSWD', '修改密码', 'changepswd', 4, '100020101', 1, 'ChangePswd', 0, 1),
  (200, 0,    'BUSIN',       '业务管理', 'busin',    1, '200',       0, '', 0, 2),
  (201, 200,  'BUSIN_SALE',  '销售管理', 'sale',     2, '20001',     0, '', 0, 1),
  (2011, 201, 'G_SALE',      '销售资料', '',         3, '2000101',   0, '', 0, 1),
  (20111, 2011, 'DEFCUSTOM_S', '销售客户', 'table',  4, '200010101', 2, '', 1001, 1);

INSERT INTO sysfavor(userid, moduleid, sortid) VALUES (1, 10111, 1);

-- 2002 touch mode off, 3151 message poll every 5 minutes, 3004 no upgrade check, 3103 the label printer of table 822.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 2002, '触摸屏模式', '0', 1),
  (1, 3151, '消息提醒间隔(分钟)', '5', 1),
  (1, 3004, '自动升级', '0', 0),
  (1, 3103, '格口标签打印机', '', 1);

-- One message that was already read: no popup at startup.
INSERT INTO sysmsg(cid, userid, title, content, sender, isread) VALUES (1, 1, '欢迎', '欢迎使用本系统', '系统管理员', 1);

-- Status 1: the customer's state.
INSERT INTO sysstatus(id, statusname, cid) VALUES (1, '客户状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (11, 1, 0, '停用', -8355712), (12, 1, 1, '正常', -16777216);

-- Table 1001 DEFCUSTOM: Search+Insert+Update+Delete+Export = 569. Columns: PermisType
-- 95 = InsertDisp+InsertEdit+ModifyDisp+ModifyEdit+ListDisp+SearchDisp.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, actiontype1, sortcolid, isasc, sortcol, statuscolid) VALUES
  (1001, 'DEFCUSTOM', '客户', 'DEFCUSTOM', 100103, 569, 0, 100102, 1, 'CODE', 100104);
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, statusid, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (100101, 1001, 'ID',     '编号',   'DEFCUSTOM.ID',     0,  1,  0, 2,  1,  '编号',   60, 1),
  (100102, 1001, 'CODE',   '客户编码', 'DEFCUSTOM.CODE', 95, 2,  0, 2,  1,  '客户编码', 100, 2),
  (100103, 1001, 'NAME',   '客户名称', 'DEFCUSTOM.NAME', 95, 2,  0, 2,  1,  '客户名称', 200, 3),
  (100104, 1001, 'STATUS', '状态',   'DEFCUSTOM.STATUS', 95, 32, 1, 16, 32, '状态',   80, 4);

INSERT INTO defcustom(id, cid, code, name, status) VALUES
  (1, 1, 'C001', '华东贸易公司', 1),
  (2, 1, 'C002', '南方百货', 1),
  (3, 1, 'C003', '北方批发部', 0),
  (4, 1, 'C004', '西部连锁店', 1);

-- Table 536 SYSMSG: the user's messages (设置 - 消息 opens it as a list); Search+Delete = 33. The
-- filter keeps each user to their own rows. PermisType 80 = ListDisp+SearchDisp, 16 = ListDisp.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, actiontype1, datafilter, sortcolid, isasc, sortcol) VALUES
  (536, 'SYSMSG', '消息', 'SYSMSG', 53602, 33, 0, 'SYSMSG.USERID=$USERID$', 53605, 0, 'CREATETIME DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (53601, 536, 'ID',         '编号',   'SYSMSG.ID',         0,  1, 2,  1, '编号',   60,  1),
  (53602, 536, 'TITLE',      '标题',   'SYSMSG.TITLE',      80, 2, 2,  1, '标题',   160, 2),
  (53603, 536, 'CONTENT',    '内容',   'SYSMSG.CONTENT',    16, 2, 2,  1, '内容',   300, 3),
  (53604, 536, 'SENDER',     '发送人', 'SYSMSG.SENDER',     80, 2, 2,  1, '发送人', 100, 4),
  (53605, 536, 'CREATETIME', '时间',   'SYSMSG.CREATETIME', 16, 2, 32, 4, '时间',   140, 5),
  (53606, 536, 'ISREAD',     '已读',   'SYSMSG.ISREAD',     16, 2, 64, 8, '已读',   60,  6);
