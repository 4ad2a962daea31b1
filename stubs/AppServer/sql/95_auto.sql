-- Automatic service and integrations: scheduled jobs (AutoSvrItem), e-commerce orders
-- (ECHelper, Guanyi), qiakr members (QKHelper), U8 stock adjustments and counts (U8Test). Loaded after
-- schema.sql and seed.sql. The outside services' addresses are rows here that tests point at their stand-ins.

-- ---------------------------------------------------------------- scheduled jobs (AutoSvrItem)
-- code: `Ns.Cls.M()` for a static method of the client, else a procedure (cid, last, id).
-- Schedule: every spanmin minutes; with runat (HH24:MI) once a day from that time on.
-- lasttime is the start of the window the next run covers; prevtime keeps the one before, for DEFAUTO_Back.
CREATE TABLE defauto (
  id integer PRIMARY KEY, cid integer NOT NULL, code varchar(200) NOT NULL, name varchar(100),
  spanmin integer DEFAULT 60, runat varchar(5), lasttime timestamp, prevtime timestamp,
  status integer DEFAULT 1, isdel integer DEFAULT 0);

-- The job list shown in the console: one text per job.
CREATE FUNCTION defauto_get(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT a.name || '  ' || coalesce(to_char(a.lasttime, 'YYYY-MM-DD HH24:MI:SS'), '未执行') AS name
    FROM defauto a WHERE a.cid = p1 AND a.isdel = 0 AND a.status = 1 ORDER BY a.id;
END $$;

-- The jobs due now, each with the start of its window (lasttime); the window is moved on to now.
CREATE FUNCTION defauto_run(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_now timestamp := localtimestamp(0); v_ids integer[];
BEGIN
  SELECT coalesce(array_agg(a.id), '{}') INTO v_ids FROM defauto a
   WHERE a.cid = p1 AND a.isdel = 0 AND a.status = 1
     AND CASE WHEN coalesce(a.runat, '') <> '' THEN
              v_now >= date_trunc('day', v_now) + a.runat::time
              AND (a.lasttime IS NULL OR a.lasttime < date_trunc('day', v_now) + a.runat::time)
         ELSE a.lasttime IS NULL OR a.lasttime + make_interval(mins => greatest(a.spanmin, 1)) <= v_now END;
  UPDATE defauto a SET prevtime = a.lasttime, lasttime = v_now WHERE a.id = ANY (v_ids);
  OPEN r_out1 FOR SELECT a.id, a.code, a.name, coalesce(a.prevtime, v_now - interval '1 day') AS lasttime
    FROM defauto a WHERE a.id = ANY (v_ids) ORDER BY a.id;
END $$;

-- A failed run: the window goes back, so the next run covers it again.
CREATE FUNCTION defauto_back(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE defauto SET lasttime = prevtime WHERE id = p1;
END $$;

-- ---------------------------------------------------------------- e-commerce (ECHelper, Guanyi)
-- SysParm_GetEC columns by position: url, appkey, appsecret, sessionkey, pagemax, pagesize, ordertype,
-- retailtype, relay flag, relay url, relay token, cid, returntype, adjtype, (unused), upstyle,
-- adjpandtype, retailup, stockup.
CREATE TABLE ecparm (
  cid integer PRIMARY KEY, url varchar(200), appkey varchar(100), appsecret varchar(100),
  sessionkey varchar(100), pagemax integer DEFAULT 10, pagesize integer DEFAULT 50, ordertype integer DEFAULT 0,
  retailtype integer DEFAULT 0, isrelay integer DEFAULT 0, relayurl varchar(200) DEFAULT '',
  relaytoken varchar(100) DEFAULT '', ecid integer, returntype integer DEFAULT 0, adjtype varchar(20) DEFAULT '',
  memo varchar(100) DEFAULT '', upstyle integer DEFAULT 0, adjpandtype varchar(20) DEFAULT '',
  retailup integer DEFAULT 0, stockup integer DEFAULT 0);
CREATE TABLE ecware (
  id serial PRIMARY KEY, cid integer NOT NULL, code varchar(50) NOT NULL, store varchar(50), isqd varchar(1) DEFAULT '0',
  isdel integer DEFAULT 0);
-- Downloaded orders: one row per shop order (code), lines in ecretaildt. status 1 new, 2 checked, 4 sent.
CREATE TABLE ecretail (
  id serial PRIMARY KEY, cid integer NOT NULL, code varchar(50) NOT NULL, shop_code varchar(50),
  warehouse_code varchar(50), vip_code varchar(50), createtime timestamp, amount numeric(14,2),
  status integer DEFAULT 1, gettime timestamp DEFAULT localtimestamp(0), UNIQUE (cid, code));
CREATE TABLE ecretaildt (
  retailid integer NOT NULL REFERENCES ecretail(id) ON DELETE CASCADE, item_code varchar(50),
  sku_code varchar(50), qty integer, price numeric(14,2), amount numeric(14,2));

INSERT INTO ecparm(cid, url, appkey, appsecret, sessionkey, pagemax, pagesize, ordertype, ecid)
VALUES (1, 'http://v2.api.guanyierp.com/rest/erp_open', '', '', '', 10, 50, 0, 1);
INSERT INTO ecware(cid, code, store) VALUES (1, 'WH01', '001');

CREATE FUNCTION sysparm_getec(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT e.url, e.appkey, e.appsecret, e.sessionkey, e.pagemax, e.pagesize, e.ordertype,
    e.retailtype, e.isrelay, e.relayurl, e.relaytoken, e.ecid, e.returntype, e.adjtype, e.memo, e.upstyle,
    e.adjpandtype, e.retailup, e.stockup FROM ecparm e WHERE e.cid = p1;
END $$;

-- One page of the shop's answer (JSON, orders[]): an order already downloaded is replaced with the new state.
CREATE FUNCTION ecretail_get(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE o json; d json; v_id integer;
BEGIN
  FOR o IN SELECT * FROM json_array_elements(coalesce(p2::json -> 'orders', p2::json -> 'deliverys')) LOOP
    INSERT INTO ecretail(cid, code, shop_code, warehouse_code, vip_code, createtime, amount)
    VALUES (p1, o ->> 'code', o ->> 'shop_code', o ->> 'warehouse_code', o ->> 'vip_code',
            (o ->> 'createtime')::timestamp, (o ->> 'amount')::numeric)
    ON CONFLICT (cid, code) DO UPDATE SET shop_code = excluded.shop_code, vip_code = excluded.vip_code,
      warehouse_code = excluded.warehouse_code, amount = excluded.amount, gettime = localtimestamp(0)
    RETURNING id INTO v_id;
    DELETE FROM ecretaildt WHERE retailid = v_id;
    FOR d IN SELECT * FROM json_array_elements(coalesce(o -> 'details', '[]'::json)) LOOP
      INSERT INTO ecretaildt(retailid, item_code, sku_code, qty, price, amount)
      VALUES (v_id, d ->> 'item_code', d ->> 'sku_code', (d ->> 'qty')::integer, (d ->> 'price')::numeric, (d ->> 'amount')::numeric);
    END LOOP;
  END LOOP;
END $$;

-- A procedure job: checks the orders downloaded since the window start whose lines add up to the order
-- amount (status 1 -> 2); the others stay new and are logged.
CREATE FUNCTION ecretail_check(p1 integer, p2 timestamp, p3 integer) RETURNS void LANGUAGE plpgsql AS $$
DECLARE r record;
BEGIN
  FOR r IN SELECT e.id, e.code, e.amount, coalesce((SELECT sum(d.amount) FROM ecretaildt d WHERE d.retailid = e.id), 0) AS lines
             FROM ecretail e WHERE e.cid = p1 AND e.status = 1 AND e.gettime >= p2 LOOP
    IF r.lines = r.amount THEN
      UPDATE ecretail SET status = 2 WHERE id = r.id;
    ELSE
      INSERT INTO syslog(cid, tableid, action, masterid, machine)
      VALUES (p1, 842, '审核订单', r.code || ' 明细合计 ' || r.lines || ' 与订单金额 ' || r.amount || ' 不符', 'defauto ' || p3);
    END IF;
  END LOOP;
END $$;

INSERT INTO defauto(id, cid, code, name, spanmin, runat) VALUES
  (1, 1, 'Normetro.Frame.WinUI.ECHelper.GetOrder()', '下载电商订单', 5, NULL),
  (2, 1, 'ECRETAIL_CHECK', '审核电商订单', 5, NULL),
  (3, 1, 'Normetro.Frame.WinUI.QKHelper.GetVip()', '获取洽客会员', 30, NULL),
  (4, 1, 'ECRETAIL_CHECK', '每日复核电商订单', 0, '23:59');
UPDATE defauto SET status = 0 WHERE id IN (3, 4);

-- ---------------------------------------------------------------- qiakr members (QKHelper)
-- sysparm 3400 qiakr id, 3401 appId, 3402 appSecret, 3403 access token, 3404 its expiry, 3405 page max,
-- 3406 page size, 3407 stock store, 3408 member store.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue) VALUES
  (1, 3400, '洽客ID', ''), (1, 3401, '洽客AppId', ''), (1, 3402, '洽客AppSecret', ''),
  (1, 3403, '洽客令牌', ''), (1, 3404, '洽客令牌到期', ''), (1, 3405, '洽客最大页数', '10'),
  (1, 3406, '洽客每页条数', '50'), (1, 3407, '洽客库存门店', ''), (1, 3408, '洽客会员门店', '');
CREATE TABLE qkvip (
  id serial PRIMARY KEY, cid integer NOT NULL, mobil varchar(20) NOT NULL, vipname varchar(50),
  wechatname varchar(50), birthday varchar(20), openid varchar(100), viplevel varchar(20), sex varchar(10),
  gettime timestamp DEFAULT localtimestamp(0), UNIQUE (cid, mobil));

CREATE FUNCTION sysparm_getqk(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT
    max(CASE WHEN parmcode = 3400 THEN parmvalue END) AS qkid, max(CASE WHEN parmcode = 3401 THEN parmvalue END) AS appid,
    max(CASE WHEN parmcode = 3402 THEN parmvalue END) AS appsecret, max(CASE WHEN parmcode = 3403 THEN parmvalue END) AS accesstoken,
    max(CASE WHEN parmcode = 3404 THEN parmvalue END) AS tokenexpires, max(CASE WHEN parmcode = 3405 THEN parmvalue END) AS pagemax,
    max(CASE WHEN parmcode = 3406 THEN parmvalue END) AS pagesize, max(CASE WHEN parmcode = 3407 THEN parmvalue END) AS stockstore,
    max(CASE WHEN parmcode = 3408 THEN parmvalue END) AS vipstore, p1 AS cid
    FROM sysparm WHERE cid = p1 AND parmcode BETWEEN 3400 AND 3408;
END $$;

-- One page of members (the qk_vip reply as XML): a member is keyed by phone.
CREATE FUNCTION qkvip_get(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v xml;
BEGIN
  FOR v IN SELECT unnest(xpath('/qk_vip/customerList/qk_viplist', p2::xml)) LOOP
    INSERT INTO qkvip(cid, mobil, vipname, wechatname, birthday, openid, viplevel, sex)
    VALUES (p1, (xpath('/*/customerPhone/text()', v))[1]::text, (xpath('/*/customerName/text()', v))[1]::text,
            (xpath('/*/wechatName/text()', v))[1]::text, (xpath('/*/birthday/text()', v))[1]::text,
            (xpath('/*/customerWeixinOpenId/text()', v))[1]::text, (xpath('/*/vipLevel/text()', v))[1]::text,
            (xpath('/*/gender/text()', v))[1]::text)
    ON CONFLICT (cid, mobil) DO UPDATE SET vipname = excluded.vipname, wechatname = excluded.wechatname,
      birthday = excluded.birthday, openid = excluded.openid, viplevel = excluded.viplevel, sex = excluded.sex,
      gettime = localtimestamp(0);
  END LOOP;
END $$;

-- A failed qiakr service: the service's last run time (parameter p2 + 9) goes back one hour.
CREATE FUNCTION sysservice_back(p1 integer, p2 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE sysparm SET parmvalue = to_char(coalesce(nullif(parmvalue, '')::timestamp, localtimestamp(0)) - interval '1 hour', 'YYYY-MM-DD HH24:MI:SS')
   WHERE cid = p1 AND parmcode = p2 + 9;
END $$;

-- ---------------------------------------------------------------- U8 EAI (U8Test)
-- sysparm 3330 EAI address, 3331 sender, 3332 maker, 3336 last run, 3339 gift.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue) VALUES
  (1, 3330, 'U8接口地址', 'http://localhost/u8eai/import.asp'), (1, 3331, 'U8发送方', '999'),
  (1, 3332, 'U8制单人', 'demo'), (1, 3335, 'U8间隔分钟', '5'), (1, 3336, 'U8上次执行', ''), (1, 3339, 'U8赠品', '');
-- Stock adjustments (调整单) to post to U8 as other-out vouchers (storeout).
CREATE TABLE stockadj (
  id integer PRIMARY KEY, cid integer NOT NULL, docno varchar(30) NOT NULL, ware varchar(20), dept varchar(20),
  docdate timestamp, memo varchar(200) DEFAULT '', status integer DEFAULT 1, submittime timestamp);
CREATE TABLE stockadjdt (
  masterid integer NOT NULL REFERENCES stockadj(id), id integer NOT NULL, sku varchar(50), qty integer,
  price numeric(14,2));

-- Page p1 (PAGEMAX pages) of the adjustments of company p2 submitted between p3 and p4 (or the one
-- with docno p5): T0 headers in the order of the storeout template, T1 their lines.
CREATE FUNCTION u8adj_get(p1 integer, p2 integer, p3 timestamp, p4 timestamp, p5 text,
  OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_ids integer[];
BEGIN
  SELECT coalesce(array_agg(x.id), '{}') INTO v_ids FROM (SELECT a.id FROM stockadj a
   WHERE a.cid = p2 AND a.status = 2
     AND CASE WHEN coalesce(p5, '') = '' THEN a.submittime BETWEEN p3 AND p4 ELSE a.docno = p5 END
   ORDER BY a.id LIMIT 50 OFFSET (p1 - 1) * 50) x;
  OPEN r_out1 FOR SELECT a.id AS masterid, 0 AS receiveflag, '09' AS vouchtype, '其他出库' AS businesstype,
      '库存' AS source, a.ware AS warehousecode, to_char(a.docdate, 'YYYY-MM-DD') AS vdate, a.id::text AS code,
      a.dept AS departmentcode, a.memo AS memory, '01' AS receivecode
    FROM stockadj a WHERE a.id = ANY (v_ids) ORDER BY a.id;
  OPEN r_out2 FOR SELECT d.masterid, d.sku AS inventorycode, d.qty AS quantity, d.price, d.qty * d.price AS cost,
      '' AS assitantunit, 1 AS irate, d.qty AS number
    FROM stockadjdt d WHERE d.masterid = ANY (v_ids) ORDER BY d.masterid, d.id;
END $$;
-- Stock counts (盘点): the counted quantity of each line against the book quantity.
CREATE TABLE stockpand (
  id integer PRIMARY KEY, cid integer NOT NULL, docno varchar(30) NOT NULL, ware varchar(20), dept varchar(20),
  docdate timestamp, memo varchar(200) DEFAULT '', status integer DEFAULT 1, submittime timestamp);
CREATE TABLE stockpanddt (
  masterid integer NOT NULL REFERENCES stockpand(id), id integer NOT NULL, sku varchar(50), bookqty integer,
  qty integer, price numeric(14,2));
-- The submitted counts are posted the same way, as u8adj_get pages them: T0 headers, T1 the lines whose count
-- differs from the book, the shortfall as the quantity out (a surplus goes out negative).
CREATE FUNCTION u8pand_get(p1 integer, p2 integer, p3 timestamp, p4 timestamp, p5 text,
  OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_ids integer[];
BEGIN
  SELECT coalesce(array_agg(x.id), '{}') INTO v_ids FROM (SELECT a.id FROM stockpand a
   WHERE a.cid = p2 AND a.status = 2
     AND CASE WHEN coalesce(p5, '') = '' THEN a.submittime BETWEEN p3 AND p4 ELSE a.docno = p5 END
   ORDER BY a.id LIMIT 50 OFFSET (p1 - 1) * 50) x;
  OPEN r_out1 FOR SELECT a.id AS masterid, 0 AS receiveflag, '09' AS vouchtype, '盘亏出库' AS businesstype,
      '库存' AS source, a.ware AS warehousecode, to_char(a.docdate, 'YYYY-MM-DD') AS vdate, a.id::text AS code,
      a.dept AS departmentcode, a.memo AS memory, '01' AS receivecode
    FROM stockpand a WHERE a.id = ANY (v_ids) ORDER BY a.id;
  OPEN r_out2 FOR SELECT d.masterid, d.sku AS inventorycode, d.bookqty - d.qty AS quantity, d.price,
      (d.bookqty - d.qty) * d.price AS cost, '' AS assitantunit, 1 AS irate, d.bookqty - d.qty AS number
    FROM stockpanddt d WHERE d.masterid = ANY (v_ids) AND d.qty <> d.bookqty ORDER BY d.masterid, d.id;
END $$;

INSERT INTO stockadj(id, cid, docno, ware, dept, docdate, memo, status, submittime) VALUES
  (501, 1, 'TZ0000501', '01', '01', localtimestamp(0), '盘亏调整', 2, localtimestamp(0));
INSERT INTO stockadjdt(masterid, id, sku, qty, price) VALUES (501, 1, 'A001-01', 2, 50), (501, 2, 'A002-01', 1, 80);
INSERT INTO stockpand(id, cid, docno, ware, dept, docdate, memo, status, submittime) VALUES
  (601, 1, 'PD0000601', '01', '01', localtimestamp(0), '月末盘点', 2, localtimestamp(0));
INSERT INTO stockpanddt(masterid, id, sku, bookqty, qty, price) VALUES
  (601, 1, 'A001-01', 10, 7, 50), (601, 2, 'A002-01', 5, 5, 80), (601, 3, 'A003-01', 2, 3, 10);

-- ---------------------------------------------------------------- integration forms (ModuleDiag)
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (10215, 1021, 'QKTEST', '洽客接口', 'web', 4, '100020105', 1, 'QKTest', 0, 5),
  (10216, 1021, 'U8TEST', 'U8接口',   'web', 4, '100020106', 1, 'U8Test', 0, 6);
-- The logs the integration forms open after each action: 洽客日志 (770) and U8接口日志 (1562), lists of syslog.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, datafilter, sortcolid, isasc, sortcol) VALUES
  (1951, 'QKLOG', '洽客日志', 'SYSLOG', 195103, 0, 'QKLOG.TABLEID=738', 195101, 0, 'ID DESC'),
  (1952, 'U8LOG', 'U8接口日志', 'SYSLOG', 195203, 0, 'U8LOG.TABLEID=1582', 195201, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (195101, 1951, 'ID', '编号', 'QKLOG.ID', 0, 1, 2, 1, '编号', 60, 1),
  (195102, 1951, 'ACTION', '操作', 'QKLOG.ACTION', 48, 2, 2, 1, '操作', 120, 2),
  (195103, 1951, 'MASTERID', '内容', 'QKLOG.MASTERID', 48, 2, 2, 1, '内容', 400, 3),
  (195104, 1951, 'CREATETIME', '时间', 'QKLOG.CREATETIME', 48, 2, 2, 1, '时间', 130, 4),
  (195201, 1952, 'ID', '编号', 'U8LOG.ID', 0, 1, 2, 1, '编号', 60, 1),
  (195202, 1952, 'ACTION', '操作', 'U8LOG.ACTION', 48, 2, 2, 1, '操作', 120, 2),
  (195203, 1952, 'MASTERID', '内容', 'U8LOG.MASTERID', 48, 2, 2, 1, '内容', 400, 3),
  (195204, 1952, 'CREATETIME', '时间', 'U8LOG.CREATETIME', 48, 2, 2, 1, '时间', 130, 4);
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (770, 1021, 'QKLOG', '洽客日志', 'web', 4, '100020108', 2, '', 1951, 8),
  (1562, 1021, 'U8LOG', 'U8接口日志', 'web', 4, '100020109', 2, '', 1952, 9);

-- ---------------------------------------------------------------- YZ gateway (YZAPI)
-- The company's gateway parameters, set in the form (接口参数设置): app id, address ({0} = method), private
-- key (Base64). PostYZ is forwarded by AppServer itself (Api.cs), signed with appid + pkey.
CREATE TABLE yzapi (id integer PRIMARY KEY, cid integer NOT NULL UNIQUE, appid varchar(100), url varchar(200), pkey text);
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (10217, 1021, 'YZAPI', '有赞接口', 'web', 4, '100020107', 1, 'YZAPI', 0, 7);
