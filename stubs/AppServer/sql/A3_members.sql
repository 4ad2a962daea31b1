-- Members, cards, rights, SMS and coupons: the member tables (338 DEFVIP and the till's 1127),
-- the top-up 会员充值 (2053, module 1990), members' delivery addresses (2330) on the 全渠道下单 order
-- (QDRETAIL, module 1604), the store/user 店仓权限 (who may work in which store) with their copy, the
-- card-making document 制卡单, SMS triggers and the coupon document 发券单 with the loyalty service.
-- Menu: 业务管理 > 零售管理 > 会员管理 (members, top-ups, card making, coupons) and 零售 > 全渠道下单, 系统 > 店铺.

-- ---------------------------------------------------------------- menu
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (26001, 202, 'G_VIP', '会员管理', '', 3, '2000226', 0, '', 0, 26),
  (26002, 26001, 'DEFVIP', '会员资料', 'table', 4, '200022601', 2, '', 338, 1),
  (1990, 26001, 'VIPAMTADJ', '会员充值', 'table', 4, '200022602', 2, '', 2053, 2),
  (26003, 26001, 'DEFCARDMAKE', '制卡单', 'table', 4, '200022603', 2, '', 2601, 3),
  (26004, 26001, 'MLGIFT', '发券单', 'table', 4, '200022604', 2, '', 2602, 4),
  (26006, 1021, 'DEFSTORE', '店铺', 'table', 4, '100020126', 2, '', 311, 26),
  (1604, 2021, 'QDRETAIL', '全渠道下单', 'table', 4, '200020126', 2, '', 2604, 26);

-- ---------------------------------------------------------------- members
-- BALANCE: the member's stored value (top-ups add to it).
ALTER TABLE defvip ADD COLUMN IF NOT EXISTS balance numeric(14,2) DEFAULT 0;
-- 338 the member list's table (its edit form adds a member; the till's VIP 新增 opens it with the number
-- the cashier scanned); 1127 the till's form of a member (VIP 修改).
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (338, 'DEFVIP', '会员', 'DEFVIP', 33802, 57, 33802, 1, 'VIPNO'),
  (1127, 'DEFVIPPOS', '会员', 'DEFVIP', 112702, 17, 112702, 1, 'VIPNO'),
  (2607, 'DEFEMP', '营业员', 'DEFEMP', 260703, 1, 260702, 1, 'EMPCODE');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, proptype, controltype, datatype, "precision", labeltext, colwidth, sortid, process) VALUES
  (33801, 338, 'ID', '编号', 'DEFVIP.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (33802, 338, 'VIPNO', '卡号', 'DEFVIP.VIPNO', 0, 95, 2, 32, 2, 1, 0, '卡号', 110, 2, ''),
  (33803, 338, 'VIPNAME', '姓名', 'DEFVIP.VIPNAME', 0, 95, 2, 0, 2, 1, 0, '姓名', 90, 3, ''),
  (33804, 338, 'MOBIL', '手机', 'DEFVIP.MOBIL', 0, 95, 2, 0, 2, 1, 0, '手机', 110, 4, ''),
  (33806, 338, 'BALANCE', '储值余额', 'DEFVIP.BALANCE', 0, 21, 2, 0, 2, 2, 2, '储值余额', 80, 6, ''),
  (33807, 338, 'SETMOBIL', '卡号作手机号', '', 0, 4, 64, 0, 2, 1, 0, '卡号作手机号', 0, 7, 'DEFVIP_SETMOBIL()'),
  (112701, 1127, 'ID', '编号', 'DEFVIPPOS.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (112702, 1127, 'VIPNO', '卡号', 'DEFVIPPOS.VIPNO', 0, 95, 2, 32, 2, 1, 0, '卡号', 110, 2, ''),
  (112703, 1127, 'VIPNAME', '姓名', 'DEFVIPPOS.VIPNAME', 0, 95, 2, 0, 2, 1, 0, '姓名', 90, 3, ''),
  (112704, 1127, 'MOBIL', '手机', 'DEFVIPPOS.MOBIL', 0, 95, 2, 0, 2, 1, 0, '手机', 110, 4, ''),
  (112705, 1127, 'BALANCE', '储值余额', 'DEFVIPPOS.BALANCE', 0, 21, 2, 0, 2, 2, 2, '储值余额', 80, 5, ''),
  (260701, 2607, 'ID', '编号', 'DEFEMP.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (260702, 2607, 'EMPCODE', '编码', 'DEFEMP.EMPCODE', 0, 95, 2, 0, 2, 1, 0, '编码', 80, 2, ''),
  (260703, 2607, 'EMPNAME', '姓名', 'DEFEMP.EMPNAME', 0, 95, 2, 0, 2, 1, 0, '姓名', 90, 3, '');

-- The till's 其他 - VIP新增/修改 (TMPRETAIL_VIP on the till's table 707).
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (2600001, 707, 'VIP', 'VIP新增/修改', '', 4, 64, 2, 1, 'VIP新增/修改', 0, 20, 'TMPRETAIL_VIP()');

-- The member p1 shown on bill p2: an open bill takes the member (the till's member forms add or change
-- one, then show it through this).
CREATE OR REPLACE FUNCTION getposvipbyid2(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  UPDATE tmpretail t SET vipid = p1 FROM defvip v
    WHERE t.id = p2 AND t.status = 0 AND v.id = p1 AND v.cid = t.cid AND t.vipid IS DISTINCT FROM p1;
  OPEN r_out1 FOR SELECT id, vipno, vipname, mobil, discount, totleamount, balance FROM defvip WHERE id = p1;
END $$;

-- ---------------------------------------------------------------- 会员充值 (table 2053, module 1990)
-- A top-up books its AMOUNT onto the member's balance; changing or deleting it books the difference.
CREATE TABLE vipamtadj (
  id integer PRIMARY KEY, cid integer NOT NULL, storeid integer, vipid integer NOT NULL REFERENCES defvip(id), empid integer,
  amount numeric(14,2) NOT NULL DEFAULT 0, remark varchar(200) DEFAULT '',
  createtime timestamp DEFAULT localtimestamp(0));
CREATE FUNCTION vipamtadj_book() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  IF TG_OP <> 'INSERT' THEN
    UPDATE defvip SET balance = balance - OLD.amount WHERE id = OLD.vipid;
  END IF;
  IF TG_OP = 'DELETE' THEN RETURN OLD; END IF;
  IF coalesce(NEW.amount, 0) <= 0 THEN PERFORM geterr('充值金额必须大于0！'); END IF;
  UPDATE defvip SET balance = balance + NEW.amount WHERE id = NEW.vipid;
  RETURN NEW;
END $$;
CREATE TRIGGER vipamtadj_book AFTER INSERT OR UPDATE OR DELETE ON vipamtadj FOR EACH ROW EXECUTE FUNCTION vipamtadj_book();

-- The till's 充值 opens the top-up form for its bill p1: the bill's store, member and main salesperson
-- (as their display keys: store name, member number, name).
CREATE FUNCTION vipamtadj_init(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT s.storename, v.vipno,
      (SELECT e.empname FROM tmpretailemp r JOIN defemp e ON e.id = r.empid WHERE r.masterid = t.id
        ORDER BY r.ratio DESC, e.empcode LIMIT 1) AS empname
    FROM tmpretail t LEFT JOIN defstore s ON s.id = t.storeid LEFT JOIN defvip v ON v.id = t.vipid WHERE t.id = p1;
END $$;

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2053, 'VIPAMTADJ', '会员充值', 'VIPAMTADJ', 205301, 57, 205301, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, proptype, controltype, datatype, "precision", labeltext, colwidth, sortid, process) VALUES
  (205301, 2053, 'ID', '编号', 'VIPAMTADJ.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (205302, 2053, 'STOREID', '店铺', 'VIPAMTADJ.STOREID', 311, 95, 4, 32, 2, 1, 0, '店铺', 100, 2, ''),
  (205303, 2053, 'VIPID', '会员', 'VIPAMTADJ.VIPID', 338, 95, 4, 32, 2, 1, 0, '会员', 100, 3, ''),
  (205304, 2053, 'EMPID', '营业员', 'VIPAMTADJ.EMPID', 2607, 95, 4, 0, 2, 1, 0, '营业员', 80, 4, ''),
  (205305, 2053, 'AMOUNT', '充值金额', 'VIPAMTADJ.AMOUNT', 0, 95, 2, 32, 2, 2, 2, '充值金额', 80, 5, ''),
  (205307, 2053, 'REMARK', '备注', 'VIPAMTADJ.REMARK', 0, 95, 2, 0, 2, 1, 0, '备注', 150, 7, ''),
  (205308, 2053, 'SMSTRIG', '短信通知', '', 0, 4, 64, 0, 2, 1, 0, '短信通知', 0, 8, 'SMSTRIG()');

-- ---------------------------------------------------------------- SMS triggers (SMSTRIG)
-- A trigger of a table's action column (COLUMNID) names its procedure TRIGPROC(document id, trigger id),
-- which queues the trigger's message (CONTENT with {FIELD}s of the document) for each number and gives
-- the numbers as a comma list; request type SmsSends then hands the queued messages of those numbers to
-- the SMS platform. The stand-in keeps them (STATUS 1 with SENDTIME) and sends nothing.
CREATE TABLE smstrig (
  id integer PRIMARY KEY, cid integer NOT NULL, tableid integer NOT NULL, columnid integer NOT NULL, trigname varchar(50),
  trigproc varchar(60) NOT NULL, content varchar(500) NOT NULL, isuse integer DEFAULT 1);
CREATE TABLE smssend (
  id integer PRIMARY KEY, cid integer NOT NULL, trigid integer, tableid integer, docid integer, mobile varchar(20) NOT NULL,
  content varchar(500) NOT NULL, status integer DEFAULT 0, createtime timestamp DEFAULT localtimestamp(0), sendtime timestamp);

-- The triggers of table p1's action column p3 for company p2: ID, TRIGPROC.
CREATE FUNCTION getsmstrig2(p1 integer, p2 integer, p3 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT id, trigproc FROM smstrig WHERE tableid = p1 AND cid = p2 AND columnid = p3 AND isuse = 1 ORDER BY id;
END $$;

-- Top-up p1, trigger p2: the member's message (nothing when the member has no mobile).
CREATE FUNCTION smstrig_vipamtadj(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_text text; v_cid integer; v_mobil text;
BEGIN
  SELECT a.cid, trim(v.mobil),
      replace(replace(replace(replace(g.content, '{VIPNAME}', coalesce(v.vipname, v.vipno)), '{VIPNO}', v.vipno),
        '{AMOUNT}', to_char(a.amount, 'FM999999990.00')), '{BALANCE}', to_char(v.balance, 'FM999999990.00'))
    INTO v_cid, v_mobil, v_text
    FROM vipamtadj a JOIN defvip v ON v.id = a.vipid JOIN smstrig g ON g.id = p2 AND g.cid = a.cid WHERE a.id = p1;
  IF v_cid IS NULL THEN PERFORM geterr('充值单或短信触发设置不存在！'); END IF;
  r_out := '';
  IF coalesce(v_mobil, '') = '' THEN RETURN; END IF;
  INSERT INTO smssend(id, cid, trigid, tableid, docid, mobile, content) VALUES (nextval('pos_seq'), v_cid, p2, 2053, p1, v_mobil, v_text);
  r_out := v_mobil || ',';
END $$;

-- SmsSends (query = comma list of numbers): the queued messages of those numbers go to the platform.
-- The answer is empty on success, else the error.
CREATE FUNCTION api_smssends(query text, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_n integer;
BEGIN
  UPDATE smssend SET status = 1, sendtime = localtimestamp(0)
    WHERE status = 0 AND mobile = ANY (array_remove(string_to_array(replace(coalesce(query, ''), ' ', ''), ','), ''));
  GET DIAGNOSTICS v_n = ROW_COUNT;
  r_out := CASE WHEN v_n = 0 THEN '没有待发送的短信：' || coalesce(query, '') ELSE '' END;
END $$;

INSERT INTO smstrig(id, cid, tableid, columnid, trigname, trigproc, content) VALUES
  (1, 1, 2053, 205308, '充值通知', 'SmsTrig_VipAmtAdj', '尊敬的{VIPNAME}，您已充值{AMOUNT}元，当前余额{BALANCE}元。');

-- ---------------------------------------------------------------- 收货地址 (table 2330) and 全渠道下单 (QDRETAIL)
CREATE TABLE defvipaddress (
  id integer PRIMARY KEY, cid integer NOT NULL, vipid integer NOT NULL REFERENCES defvip(id), receiver varchar(50) DEFAULT '',
  tel varchar(30) DEFAULT '', address varchar(200) DEFAULT '');
CREATE TABLE IF NOT EXISTS qdretail (
  id integer PRIMARY KEY, cid integer NOT NULL, docno varchar(30), vipid integer, receiver varchar(50) DEFAULT '',
  tel varchar(30) DEFAULT '', address varchar(200) DEFAULT '', remark varchar(200) DEFAULT '');
-- Address p3 for document p2 of table p1, in the document's column names.
CREATE FUNCTION defvipaddress_get2(p1 integer, p2 integer, p3 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT a.receiver, a.tel, a.address FROM defvipaddress a WHERE a.id = p3;
END $$;
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2330, 'DEFVIPADDRESS', '收货地址', 'DEFVIPADDRESS', 233003, 57, 233001, 1, 'ID'),
  (2604, 'QDRETAIL', '全渠道下单', 'QDRETAIL', 260402, 17, 260401, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, proptype, controltype, datatype, "precision", labeltext, colwidth, sortid, process) VALUES
  (233001, 2330, 'ID', '编号', 'DEFVIPADDRESS.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (233002, 2330, 'VIPID', '会员', 'DEFVIPADDRESS.VIPID', 338, 95, 4, 32, 2, 1, 0, '会员', 100, 2, ''),
  (233003, 2330, 'RECEIVER', '收货人', 'DEFVIPADDRESS.RECEIVER', 0, 95, 2, 32, 2, 1, 0, '收货人', 80, 3, ''),
  (233004, 2330, 'TEL', '电话', 'DEFVIPADDRESS.TEL', 0, 95, 2, 0, 2, 1, 0, '电话', 110, 4, ''),
  (233005, 2330, 'ADDRESS', '地址', 'DEFVIPADDRESS.ADDRESS', 0, 95, 2, 32, 2, 1, 0, '地址', 240, 5, ''),
  (260401, 2604, 'ID', '编号', 'QDRETAIL.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (260402, 2604, 'DOCNO', '单号', 'QDRETAIL.DOCNO', 0, 95, 2, 0, 2, 1, 0, '单号', 110, 2, ''),
  (260403, 2604, 'VIPID', '会员', 'QDRETAIL.VIPID', 338, 95, 4, 0, 2, 1, 0, '会员', 100, 3, ''),
  (260404, 2604, 'RECEIVER', '收货人', 'QDRETAIL.RECEIVER', 0, 95, 2, 0, 2, 1, 0, '收货人', 80, 4, ''),
  (260405, 2604, 'TEL', '电话', 'QDRETAIL.TEL', 0, 95, 2, 0, 2, 1, 0, '电话', 110, 5, ''),
  (260406, 2604, 'ADDRESS', '收货地址', 'QDRETAIL.ADDRESS', 0, 95, 2, 0, 2, 1, 0, '收货地址', 240, 6, ''),
  (260407, 2604, 'REMARK', '备注', 'QDRETAIL.REMARK', 0, 95, 2, 0, 2, 1, 0, '备注', 150, 7, ''),
  (260408, 2604, 'ADDR', '选择收货地址', '', 0, 4, 64, 0, 2, 1, 0, '选择收货地址', 0, 8, 'QDRETAIL_ADDR()'),
  (260409, 2604, 'ADDRADD', '新增收货地址', '', 0, 4, 64, 0, 2, 1, 0, '新增收货地址', 0, 9, 'QDRETAIL_ADDR_ADD()');
INSERT INTO defvipaddress(id, cid, vipid, receiver, tel, address) VALUES
  (1, 1, 1, '陈女士', '13800000001', '上海市黄浦区南京东路100号');
INSERT INTO qdretail(id, cid, docno, vipid) VALUES (1, 1, 'QD0001', 1);

-- ---------------------------------------------------------------- 店仓权限: who may work in which store
-- Seen from the store (its edit form's page 店仓权限 lists its users) and from the user (the stores).
-- DEFSTORE_COPYPPERS(p1, p2) gives p1 the rights of p2, both of the same kind: the users of store p2 to
-- store p1 (复制店仓权限 on a store), or the stores of user p2 to user p1 (on a user). Ids of stores and
-- users come from one sequence on the real server; where ids of both kinds fit, they are stores.
CREATE TABLE sysuserstore (id integer PRIMARY KEY, cid integer NOT NULL, userid integer NOT NULL REFERENCES sysuser(id),
  storeid integer NOT NULL REFERENCES defstore(id), UNIQUE (userid, storeid));
CREATE FUNCTION defstore_copyppers(p1 integer, p2 integer) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_cid integer;
BEGIN
  IF p1 = p2 THEN PERFORM geterr('不能复制给自己！'); END IF;
  SELECT a.cid INTO v_cid FROM defstore a JOIN defstore b ON b.id = p2 AND b.cid = a.cid WHERE a.id = p1;
  IF v_cid IS NOT NULL THEN
    DELETE FROM sysuserstore WHERE storeid = p1;
    INSERT INTO sysuserstore(id, cid, userid, storeid) SELECT nextval('pos_seq'), v_cid, userid, p1 FROM sysuserstore WHERE storeid = p2;
    RETURN;
  END IF;
  SELECT a.cid INTO v_cid FROM sysuser a JOIN sysuser b ON b.id = p2 AND b.cid = a.cid WHERE a.id = p1;
  IF v_cid IS NULL THEN PERFORM geterr('没有可复制的店仓权限！'); END IF;
  DELETE FROM sysuserstore WHERE userid = p1;
  INSERT INTO sysuserstore(id, cid, userid, storeid) SELECT nextval('pos_seq'), v_cid, p1, storeid FROM sysuserstore WHERE userid = p2;
END $$;

-- 311 DEFSTORE gets its list (module 26006) with 修改; 554 the user selector; the pages (Subs 1) of both.
UPDATE systable SET actiontype = 17, subs = 1 WHERE id = 311;
UPDATE systable SET subs = 1 WHERE id = 530;
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (554, 'SYSUSERSEL', '用户', 'SYSUSER', 55403, 1, 55402, 1, 'USERCODE'),
  (2605, 'DEFSTOREUSER', '店仓权限', 'SYSUSERSTORE', 260503, 1, 260501, 1, 'ID'),
  (2606, 'SYSUSERSTORE', '店仓权限', 'SYSUSERSTORE', 260603, 1, 260601, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (55401, 554, 'ID', '编号', 'SYSUSERSEL.ID', 0, 0, 1, 2, 1, '编号', 60, 1, ''),
  (55402, 554, 'USERCODE', '编码', 'SYSUSERSEL.USERCODE', 0, 95, 2, 2, 1, '编码', 80, 2, ''),
  (55403, 554, 'USERNAME', '名称', 'SYSUSERSEL.USERNAME', 0, 95, 2, 2, 1, '名称', 120, 3, ''),
  (260501, 2605, 'ID', '编号', 'DEFSTOREUSER.ID', 0, 0, 1, 2, 1, '编号', 60, 1, ''),
  (260502, 2605, 'STOREID', '店铺', 'DEFSTOREUSER.STOREID', 0, 0, 1, 2, 1, '店铺', 60, 2, ''),
  (260503, 2605, 'USERID', '用户', 'DEFSTOREUSER.USERID', 530, 95, 4, 2, 1, '用户', 120, 3, ''),
  (260601, 2606, 'ID', '编号', 'SYSUSERSTORE.ID', 0, 0, 1, 2, 1, '编号', 60, 1, ''),
  (260602, 2606, 'USERID', '用户', 'SYSUSERSTORE.USERID', 0, 0, 1, 2, 1, '用户', 60, 2, ''),
  (260603, 2606, 'STOREID', '店铺', 'SYSUSERSTORE.STOREID', 311, 95, 4, 2, 1, '店铺', 120, 3, ''),
  (2600002, 311, 'COPYPPERS', '复制店仓权限', '', 0, 4, 64, 2, 1, '复制店仓权限', 0, 10, 'DEFSTORE_COPYPPERS()'),
  (2600003, 530, 'COPYPPERS', '复制店仓权限', '', 0, 4, 64, 2, 1, '复制店仓权限', 0, 10, 'SYSUSER_COPYPPERS()');
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (2601, 311, 2605, '店仓权限', 260502, 'DEFSTOREUSER.STOREID', 1),
  (2602, 530, 2606, '店仓权限', 260602, 'SYSUSERSTORE.USERID', 1);
-- User 000 works in S01 and S02, the manager 018 in S01.
INSERT INTO sysuserstore(id, cid, userid, storeid) VALUES (1, 1, 1, 1), (2, 1, 1, 2), (3, 1, 18, 1);

-- ---------------------------------------------------------------- 制卡单 (DEFCARDMAKE_HCE, PosCardMake)
-- A card-making document makes QTY stored-value cards of AMOUNT each: its lines are the cards to make,
-- and 制卡 binds each line to the number of a physical card (DefCardMake_Set), which opens the card
-- (DEFCARD of the stored-value pay type, PosCard) with the line's amount.
CREATE TABLE defcardmake (
  id integer PRIMARY KEY, cid integer NOT NULL, docno varchar(30), qty integer NOT NULL DEFAULT 1,
  amount numeric(14,2) NOT NULL DEFAULT 0, remark varchar(200) DEFAULT '');
CREATE TABLE defcardmakedt (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES defcardmake(id) ON DELETE CASCADE,
  seq integer NOT NULL, cardno varchar(30) DEFAULT '', amount numeric(14,2) DEFAULT 0, maketime timestamp, makeid integer);
-- The document's lines follow its quantity and amount; cards already made stay as they are.
CREATE FUNCTION defcardmake_lines() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  IF NEW.qty < (SELECT count(1) FROM defcardmakedt WHERE masterid = NEW.id AND cardno <> '') THEN
    PERFORM geterr('张数不能少于已制的卡数！');
  END IF;
  UPDATE defcardmakedt SET amount = NEW.amount WHERE masterid = NEW.id AND cardno = '';
  DELETE FROM defcardmakedt WHERE masterid = NEW.id AND cardno = '' AND seq > NEW.qty;
  INSERT INTO defcardmakedt(id, cid, masterid, seq, amount)
    SELECT nextval('pos_seq'), NEW.cid, NEW.id, s, NEW.amount FROM generate_series(1, NEW.qty) s
    WHERE NOT EXISTS (SELECT 1 FROM defcardmakedt d WHERE d.masterid = NEW.id AND d.seq = s);
  RETURN NEW;
END $$;
CREATE TRIGGER defcardmake_lines AFTER INSERT OR UPDATE ON defcardmake FOR EACH ROW EXECUTE FUNCTION defcardmake_lines();

-- The cards of document p1 (p2 the user): the line id first.
CREATE FUNCTION defcardmake_get(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT d.id AS "ID", d.seq AS "序号", d.cardno AS "卡号", d.amount AS "面值"
    FROM defcardmakedt d WHERE d.masterid = p1 ORDER BY d.seq;
END $$;
-- Line p2 of document p1 gets card number p3 (p4 the user).
CREATE FUNCTION defcardmake_set(p1 integer, p2 integer, p3 text, p4 integer) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_no text := upper(trim(coalesce(p3, ''))); v_line defcardmakedt; v_pay integer;
BEGIN
  SELECT * INTO v_line FROM defcardmakedt WHERE id = p2 AND masterid = p1;
  IF v_line.id IS NULL THEN PERFORM geterr('制卡单没有这张卡！'); END IF;
  IF v_no = '' THEN PERFORM geterr('请刷卡或输入卡号！'); END IF;
  IF v_line.cardno <> '' THEN PERFORM geterr('第' || v_line.seq || '张已制卡：' || v_line.cardno); END IF;
  IF EXISTS (SELECT 1 FROM defcard WHERE cid = v_line.cid AND docno = v_no) THEN PERFORM geterr('卡号 ' || v_no || ' 已存在！'); END IF;
  SELECT min(id) INTO v_pay FROM defpaytype WHERE cid = v_line.cid AND classex = 'PosCard' AND isdel = 0;
  IF v_pay IS NULL THEN PERFORM geterr('没有储值卡付款方式！'); END IF;
  INSERT INTO defcard(id, cid, docno, paytypeid, amount, status) VALUES (nextval('pos_seq'), v_line.cid, v_no, v_pay, v_line.amount, 1);
  UPDATE defcardmakedt SET cardno = v_no, maketime = localtimestamp(0), makeid = p4 WHERE id = p2;
END $$;

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2601, 'DEFCARDMAKE', '制卡单', 'DEFCARDMAKE', 260102, 57, 260101, 0, 'ID DESC'),
  (2608, 'DEFCARDMAKEDT', '卡号', 'DEFCARDMAKEDT', 260804, 1, 260803, 1, 'SEQ');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, proptype, controltype, datatype, "precision", labeltext, colwidth, sortid, process) VALUES
  (260101, 2601, 'ID', '编号', 'DEFCARDMAKE.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (260102, 2601, 'DOCNO', '单号', 'DEFCARDMAKE.DOCNO', 0, 95, 2, 32, 2, 1, 0, '单号', 110, 2, ''),
  (260103, 2601, 'QTY', '张数', 'DEFCARDMAKE.QTY', 0, 95, 2, 32, 2, 2, 0, '张数', 60, 3, ''),
  (260104, 2601, 'AMOUNT', '面值', 'DEFCARDMAKE.AMOUNT', 0, 95, 2, 32, 2, 2, 2, '面值', 80, 4, ''),
  (260105, 2601, 'REMARK', '备注', 'DEFCARDMAKE.REMARK', 0, 95, 2, 0, 2, 1, 0, '备注', 150, 5, ''),
  (260106, 2601, 'HCE', '制卡', '', 0, 4, 64, 0, 2, 1, 0, '制卡', 0, 6, 'DEFCARDMAKE_HCE()'),
  (260801, 2608, 'ID', '编号', 'DEFCARDMAKEDT.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (260802, 2608, 'MASTERID', '制卡单', 'DEFCARDMAKEDT.MASTERID', 0, 0, 1, 0, 2, 1, 0, '制卡单', 60, 2, ''),
  (260803, 2608, 'SEQ', '序号', 'DEFCARDMAKEDT.SEQ', 0, 16, 2, 0, 2, 2, 0, '序号', 50, 3, ''),
  (260804, 2608, 'CARDNO', '卡号', 'DEFCARDMAKEDT.CARDNO', 0, 16, 2, 0, 2, 1, 0, '卡号', 120, 4, ''),
  (260805, 2608, 'AMOUNT', '面值', 'DEFCARDMAKEDT.AMOUNT', 0, 16, 2, 0, 2, 2, 2, '面值', 80, 5, '');
UPDATE systable SET subs = 1 WHERE id = 2601;
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (2603, 2601, 2608, '卡号', 260802, 'DEFCARDMAKEDT.MASTERID', 1);
INSERT INTO defcardmake(id, cid, docno, qty, amount, remark) VALUES (1, 1, 'ZK0001', 3, 200, '储值卡200元');

-- ---------------------------------------------------------------- 发券单 (MLGIFT, loyalty service)
-- A coupon document issues the coupon COUPONID (the loyalty service's coupon, its masterId), valid
-- DATEBEG..DATEEND, to each member of its lines; 发券 asks the service (request type YBSHttp, parameters
-- 3455 address, 3456 app key, 3457 secret) for each line still without one, and keeps the serial it gives.
CREATE TABLE mlgift (
  id integer PRIMARY KEY, cid integer NOT NULL, docno varchar(30), couponid varchar(40) NOT NULL, couponname varchar(60) DEFAULT '',
  datebeg date NOT NULL, dateend date NOT NULL, status integer DEFAULT 0);
CREATE TABLE mlgiftdt (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES mlgift(id) ON DELETE CASCADE,
  vipid integer NOT NULL REFERENCES defvip(id), underlinesn varchar(60) DEFAULT '', senddate timestamp);
-- The lines of document p1 still to issue: ID, MASTERID (the coupon), VIPNO, DATEBEG, DATEEND.
CREATE FUNCTION getmlgift(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT d.id, g.couponid AS masterid, v.vipno, to_char(g.datebeg, 'YYYY-MM-DD') AS datebeg,
      to_char(g.dateend, 'YYYY-MM-DD') AS dateend
    FROM mlgiftdt d JOIN mlgift g ON g.id = d.masterid JOIN defvip v ON v.id = d.vipid
    WHERE d.masterid = p1 AND coalesce(d.underlinesn, '') = '' ORDER BY d.id;
END $$;
-- Line p2 of document p1 got serial p3; the document is issued (STATUS 1) when no line is left.
CREATE FUNCTION getmlgiftdt(p1 integer, p2 integer, p3 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF coalesce(p3, '') = '' THEN PERFORM geterr('会员接口没有返回券号！'); END IF;
  UPDATE mlgiftdt SET underlinesn = p3, senddate = localtimestamp(0) WHERE id = p2 AND masterid = p1 AND coalesce(underlinesn, '') = '';
  UPDATE mlgift SET status = 1 WHERE id = p1
    AND NOT EXISTS (SELECT 1 FROM mlgiftdt WHERE masterid = p1 AND coalesce(underlinesn, '') = '');
END $$;
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 3455, '会员接口地址', '', 0), (1, 3456, '会员接口app_key', '', 0), (1, 3457, '会员接口secret', '', 0);

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, actiontype1, sortcolid, isasc, sortcol) VALUES
  (2602, 'MLGIFT', '发券单', 'MLGIFT', 260202, 57, 0, 260201, 0, 'ID DESC'),
  (2609, 'MLGIFTDT', '发券明细', 'MLGIFTDT', 260903, 57, 57, 260901, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, proptype, controltype, datatype, "precision", labeltext, colwidth, sortid, process) VALUES
  (260201, 2602, 'ID', '编号', 'MLGIFT.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (260202, 2602, 'DOCNO', '单号', 'MLGIFT.DOCNO', 0, 95, 2, 32, 2, 1, 0, '单号', 110, 2, ''),
  (260203, 2602, 'COUPONID', '券编号', 'MLGIFT.COUPONID', 0, 95, 2, 32, 2, 1, 0, '券编号', 90, 3, ''),
  (260204, 2602, 'COUPONNAME', '券名称', 'MLGIFT.COUPONNAME', 0, 95, 2, 0, 2, 1, 0, '券名称', 120, 4, ''),
  (260205, 2602, 'DATEBEG', '开始日期', 'MLGIFT.DATEBEG', 0, 95, 2, 32, 32, 4, 0, '开始日期', 90, 5, ''),
  (260206, 2602, 'DATEEND', '结束日期', 'MLGIFT.DATEEND', 0, 95, 2, 32, 32, 4, 0, '结束日期', 90, 6, ''),
  (260207, 2602, 'MLGIFT', '发券', '', 0, 4, 64, 0, 2, 1, 0, '发券', 0, 7, 'MLGIFT()'),
  (260901, 2609, 'ID', '编号', 'MLGIFTDT.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (260902, 2609, 'MASTERID', '发券单', 'MLGIFTDT.MASTERID', 0, 0, 1, 0, 2, 1, 0, '发券单', 60, 2, ''),
  (260903, 2609, 'VIPID', '会员', 'MLGIFTDT.VIPID', 338, 127, 4, 0, 2, 1, 0, '会员', 110, 3, ''),
  (260904, 2609, 'UNDERLINESN', '券号', 'MLGIFTDT.UNDERLINESN', 0, 16, 2, 0, 2, 1, 0, '券号', 150, 4, '');
UPDATE systable SET subs = 1 WHERE id = 2602;
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (2604, 2602, 2609, '发券明细', 260902, 'MLGIFTDT.MASTERID', 1);
INSERT INTO defvip(id, cid, vipno, vipname, mobil, discount) VALUES (2, 1, 'V0002', '林先生', '13800000002', 100);
INSERT INTO mlgift(id, cid, docno, couponid, couponname, datebeg, dateend) VALUES
  (1, 1, 'FQ0001', 'CP100', '满300减50', current_date, current_date + 60);
INSERT INTO mlgiftdt(id, cid, masterid, vipid) VALUES (1, 1, 1, 1), (2, 1, 1, 2);
