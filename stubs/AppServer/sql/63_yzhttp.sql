-- YZ (有赞) coupons and pickup codes, served by request type YZHttp (Api.cs) through the YZ gateway: the
-- POS pay type 有赞券 (CLASSEX PosCardYZ: GetGift checks the coupon, SetGift redeems it when the bill is paid),
-- and the self-fetch lines of YZ orders (table YZRETAILDT, module 20241 有赞自提) whose edit form's 其他 menu
-- has 自提核销 (Builder.YZRETAILDT_SELFFETCH: GetSelfFetch / SetSelfFetch, then YZRETAILDT_SUBMIT).

INSERT INTO defpaytype(id, cid, paytype, payname, ab, classex, sortid) VALUES (5, 1, '05', '有赞券', 'F6', 'PosCardYZ', 5);

-- ---------------------------------------------------------------- tables
-- A YZ order (TID its number at YZ) and its lines; a self-fetch line carries the pickup code the customer
-- shows, SELFOK 1 once the code was redeemed, STATUS 1 待自提, 2 已自提 (status 77).
CREATE TABLE yzretail (id integer PRIMARY KEY, cid integer NOT NULL, tid varchar(40) NOT NULL, buyer varchar(50),
  storeid integer REFERENCES defstore(id), famount numeric(14,2) DEFAULT 0);
CREATE TABLE yzretaildt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES yzretail(id),
  skuname varchar(60), qty numeric(13,3) DEFAULT 1, selffetchcode varchar(30) DEFAULT '', selfok integer DEFAULT 0,
  status integer DEFAULT 1, submittime timestamp);

-- Hands a line over (p1 id, p2 the confirmations so far): only once its pickup code was redeemed.
CREATE FUNCTION yzretaildt_submit(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF coalesce((SELECT selfok FROM yzretaildt WHERE id = p1), 0) <> 1 THEN PERFORM geterr('自提码未核销！'); END IF;
  UPDATE yzretaildt SET status = 2, submittime = localtimestamp(0) WHERE id = p1 AND status = 1;
END $$;

-- ---------------------------------------------------------------- metadata
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (2024, 202, 'G_YZ', '有赞', '', 3, '2000204', 0, '', 0, 4),
  (20241, 2024, 'YZRETAILDT', '有赞自提', 'table', 4, '200020401', 2, '', 772, 1);
INSERT INTO sysstatus(id, statusname, cid) VALUES (77, '自提状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (7701, 77, 1, '待自提', -16777216), (7702, 77, 2, '已自提', -16776961);

-- Table 771 YZRETAIL (foreign table of the line's order, shown by its number); 772 YZRETAILDT: Search+Update,
-- 自提核销 (InputType Others, ModifyDisp) in its edit form's 其他 menu.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (771, 'YZRETAIL', '有赞订单', 'YZRETAIL', 77102, 1, 77102, 1, 'TID'),
  (772, 'YZRETAILDT', '有赞自提', 'YZRETAILDT', 77203, 17, 77201, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, statusid, controltype,
  datatype, "precision", labeltext, colwidth, sortid, process) VALUES
  (77101, 771, 'ID', '编号', 'YZRETAIL.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (77102, 771, 'TID', '订单号', 'YZRETAIL.TID', 0, 95, 2, 0, 2, 1, 0, '订单号', 120, 2, ''),
  (77201, 772, 'ID', '编号', 'YZRETAILDT.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, ''),
  (77202, 772, 'MASTERID', '订单号', 'YZRETAILDT.MASTERID', 771, 85, 4, 0, 2, 1, 0, '订单号', 120, 2, ''),
  (77203, 772, 'SKUNAME', '商品', 'YZRETAILDT.SKUNAME', 0, 85, 2, 0, 2, 1, 0, '商品', 120, 3, ''),
  (77204, 772, 'SELFFETCHCODE', '自提码', 'YZRETAILDT.SELFFETCHCODE', 0, 95, 2, 0, 2, 1, 0, '自提码', 100, 4, ''),
  (77205, 772, 'STATUS', '状态', 'YZRETAILDT.STATUS', 0, 81, 32, 77, 16, 32, 0, '状态', 70, 5, ''),
  (77206, 772, 'SELFFETCH', '自提核销', '', 0, 4, 64, 0, 2, 1, 0, '自提核销', 0, 6, 'YZRETAILDT_SELFFETCH()');

-- ---------------------------------------------------------------- seed
INSERT INTO yzretail(id, cid, tid, buyer, storeid, famount) VALUES
  (1, 1, 'E20261201001', '陈女士', 1, 99), (2, 1, 'E20261201002', '李先生', 1, 259);
INSERT INTO yzretaildt(id, cid, masterid, skuname, qty) VALUES (1, 1, 1, '纯棉T恤', 1), (2, 1, 2, '牛仔裤', 1);
