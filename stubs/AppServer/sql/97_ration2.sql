-- Weighed distribution (BusRationW): a 配货单(称重) (table 9007, module 151) distributes a
-- purchase as the 配货单 does, but a store's part of a SKU is weighed: gross weight, tare and count are
-- kept with the line (BUSRATIONDT.W1/W2/Q1) and the quantity is gross less tare times count.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9007, 'BUSRATIONW', '配货单(称重)', 'BUSRATION', 900702, 57, 900701, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (900701, 9007, 'ID',     '编号',   'BUSRATIONW.ID',     0,  1,  2, 1, '编号', 60, 1, ''),
  (900702, 9007, 'BILLNO', '单号',   'BUSRATIONW.BILLNO', 95, 2,  2, 1, '单号', 120, 2, ''),
  (900703, 9007, 'ORIG',   '采购单', 'BUSRATIONW.ORIG',   95, 2,  2, 1, '采购单', 100, 3, ''),
  (900704, 9007, 'DESTS',  '收货店', 'BUSRATIONW.DESTS',  95, 2,  2, 1, '收货店', 200, 4, ''),
  (900705, 9007, 'RATION', '配货',   'BUSRATIONW.RATION', 95, 16, 2, 1, '配货', 400, 5, 'BusRationW');
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (151, 5351, 'BUSRATIONW', '配货单(称重)', 'table', 4, '200030104', 2, '', 9007, 4);
INSERT INTO busration(id, cid, billno, orig, dests) VALUES (3, 1, 'PH0003', 3, '1,2');

-- The rows of BusRation_Get carry the lines' weights; saving checks as BusRation_Save.
CREATE FUNCTION busrationw_get(p1 integer, p2 integer, p3 integer,
  OUT r_out1 refcursor, OUT r_out2 refcursor, OUT r_out3 refcursor) LANGUAGE sql AS $$ SELECT * FROM busration_get(p1, p2, p3) $$;
CREATE FUNCTION busrationw_save(p1 numeric, p2 numeric) RETURNS void LANGUAGE sql AS $$ SELECT busration_save(p1, p2) $$;

-- ---------------------------------------------------------------- 总部调拨单 (BusTranZZ)
-- A 总部调拨单 (table 9008, module 4212) is a transfer (BUSTRAN) whose store's goods head office takes from
-- the other stores, style/colour by style/colour, with per store what it holds, sold and still gets.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9008, 'BUSTRANZZ', '总部调拨单', 'BUSTRAN', 900802, 57, 900801, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (900801, 9008, 'ID',      '编号',   'BUSTRANZZ.ID',      0,  1,  2, 1, '编号', 60, 1, ''),
  (900802, 9008, 'BILLNO',  '单号',   'BUSTRANZZ.BILLNO',  95, 2,  2, 1, '单号', 120, 2, ''),
  (900803, 9008, 'STOREID', '调入仓', 'BUSTRANZZ.STOREID', 95, 2,  2, 1, '调入仓', 100, 3, ''),
  (900804, 9008, 'TRAN',    '调拨',   'BUSTRANZZ.TRAN',    95, 16, 2, 1, '调拨', 400, 4, 'BusTranZZ');
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (4212, 4201, 'BUSTRANZZ', '总部调拨单', 'table', 4, '200040102', 2, '', 9008, 2);
INSERT INTO bustran(id, cid, billno, storeid) VALUES (2, 1, 'DB0002', 2);

-- The styles/colours the other stores hold (ID style id * 1000 + colour id, STYLE, CLRNAME, ATTRIBNAME,
-- STYLENAME, DPRICE, LOAD 0 = its stores not read yet).
CREATE FUNCTION bustranzz_get(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT k.styleid * 1000 + k.clrid AS id, s.style, c.clrname, '' AS attribname, s.stylename,
      max(k.rprice) AS dprice, 0 AS load
    FROM defstock t JOIN defsku k ON k.id = t.skuid JOIN defstyle s ON s.id = k.styleid JOIN defclr c ON c.id = k.clrid
    WHERE t.qty > 0 AND t.storeid <> (SELECT b.storeid FROM bustran b WHERE b.id = p1)
    GROUP BY k.styleid, k.clrid, s.style, c.clr, c.clrname, s.stylename ORDER BY s.style, c.clr;
END $$;

-- Entry p2 of transfer p1. 1: per giving store (one holding the entry) and SKU the size (SIZEFNAME, SIZECOL),
-- what it can give (QTYCAN, its stock), sold (QTYOUT, paid retail bills), still gets from distributions
-- (QTYIN) and gives on this transfer (QTY); 2: per store (same order) its name and figures: share of the
-- entry's stock and sales of all giving stores (%), stock to sales, what transfers brought it, its
-- sales, what distributions give it, what this transfer takes and what is left; no dates are kept.
CREATE FUNCTION bustranzz_get2(p1 integer, p2 integer, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  CREATE TEMP TABLE IF NOT EXISTS bustranzz_rows (id integer, storeid integer, storesort text, storefname text, skuid integer,
    sizeid integer, sizecol integer, sizefname text, qtycan numeric, qtyout numeric, qtyin numeric, qty numeric) ON COMMIT DROP;
  DELETE FROM bustranzz_rows;
  INSERT INTO bustranzz_rows SELECT p2, st.id, st.store, st.store || ' ' || st.storename, k.id, z.id, z.sizecol, z.sizename,
      coalesce(t.qty, 0), (SELECT coalesce(sum(d.qty), 0) FROM tmpretaildt d JOIN tmpretail r ON r.id = d.masterid
        WHERE r.storeid = st.id AND d.skuid = k.id AND r.status = 2),
      (SELECT coalesce(sum(d.qty), 0) FROM busrationdt d WHERE d.bespeakid = st.id AND d.skuid = k.id),
      coalesce((SELECT sum(d.qty) FROM bustrandt d WHERE d.masterid = p1 AND d.storeid = st.id AND d.skuid = k.id), 0)
    FROM defsku k JOIN defsize z ON z.id = k.sizeid CROSS JOIN defstore st LEFT JOIN defstock t ON t.storeid = st.id AND t.skuid = k.id
    WHERE k.styleid = p2 / 1000 AND k.clrid = p2 % 1000 AND st.id <> (SELECT b.storeid FROM bustran b WHERE b.id = p1)
      AND EXISTS (SELECT 1 FROM defstock x JOIN defsku y ON y.id = x.skuid
        WHERE x.storeid = st.id AND y.styleid = k.styleid AND y.clrid = k.clrid AND x.qty > 0);
  OPEN r_out1 FOR SELECT * FROM bustranzz_rows ORDER BY storesort, sizecol;
  OPEN r_out2 FOR SELECT p2 AS id, a.storefname,
      round(100 * a.qtycan / nullif(sum(a.qtycan) OVER (), 0), 1) AS stockshare, round(100 * a.qtyout / nullif(sum(a.qtyout) OVER (), 0), 1) AS saleshare,
      round(a.qtycan / nullif(a.qtyout, 0), 2) AS stocktosales, NULL AS turndays, NULL AS firstin, NULL AS lastin,
      (SELECT coalesce(sum(d.qty), 0) FROM bustrandt d JOIN bustran b ON b.id = d.masterid JOIN defsku k ON k.id = d.skuid
        WHERE b.storeid = a.storeid AND k.styleid = p2 / 1000 AND k.clrid = p2 % 1000) AS qtyin, NULL AS days, NULL AS lastout,
      NULL AS firstsale, a.qtyout AS sales, a.qtyout AS sales1, a.qtyin AS ordered, a.qty AS given, a.qtycan - a.qty AS qtyleft
    FROM (SELECT storeid, storesort, storefname, sum(qtycan) AS qtycan, sum(qtyout) AS qtyout, sum(qtyin) AS qtyin, sum(qty) AS qty
      FROM bustranzz_rows GROUP BY storeid, storesort, storefname) a ORDER BY a.storesort;
END $$;

-- Saves entry p2 of transfer p1 as BusTranEx_Set does.
CREATE FUNCTION bustranzz_set(p1 integer, p2 integer, p3 text) RETURNS void LANGUAGE sql AS $$ SELECT bustranex_set(p1, p2, p3) $$;

-- The transfer p1 summed (p2 1: by giving store, 2: by style; columns = caption and width, then the rows).
CREATE FUNCTION bustranzz_rpt(p1 integer, p2 integer, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT * FROM (VALUES (CASE p2 WHEN 1 THEN '店仓' ELSE '款号' END, 160), ('数量', 80)) v(caption, width);
  OPEN r_out2 FOR SELECT CASE p2 WHEN 1 THEN st.store || ' ' || st.storename ELSE s.style || ' ' || s.stylename END AS name, sum(d.qty) AS qty
    FROM bustrandt d JOIN defstore st ON st.id = d.storeid JOIN defsku k ON k.id = d.skuid JOIN defstyle s ON s.id = k.styleid
    WHERE d.masterid = p1
    GROUP BY 1 ORDER BY 1;
END $$;

-- ---------------------------------------------------------------- RFID退货 (RFID_RET) on a till bill
-- 零售单 (module 2291, table 7071 over the till's bills TMPRETAIL) lists the bills; RFID退货 in a bill's 其他
-- menu reads the reader's tags and books each as a returned piece on the bill, which the till then shows.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (7071, 'RETAILBILL', '零售单', 'TMPRETAIL', 707102, 57, 707101, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (707101, 7071, 'ID',       '编号', 'RETAILBILL.ID',       0,  1,  2, 1, '编号', 60, 1, ''),
  (707102, 7071, 'MASTERID', '单号', 'RETAILBILL.MASTERID', 20, 2,  2, 1, '单号', 150, 2, ''),
  (707103, 7071, 'FAMOUNT',  '金额', 'RETAILBILL.FAMOUNT',  20, 2,  2, 2, '金额', 80, 3, ''),
  (707104, 7071, 'RFID_RET', 'RFID退货', '',              4,  64, 2, 1, 'RFID退货', 0, 4, 'RFID_RET()');
UPDATE syscolumn SET "precision" = 2 WHERE id = 707103; -- 金额 in yuan and fen
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (2291, 2021, 'RETAILBILL', '零售单', 'table', 4, '200020104', 2, '', 7071, 4);

-- The known unique codes of the reader's list p4 (<DS><data>code</data>..</DS>; p3 the user) not yet returned
-- on bill p2 (kept in TMPRETAILDTMS) each return one piece of their SKU on it (p1 the table).
CREATE TABLE tmpretaildtms (masterid integer NOT NULL, mastercode varchar(50) NOT NULL, cid integer, skuid integer,
  PRIMARY KEY (masterid, mastercode));
CREATE FUNCTION rfid_ret(p1 numeric, p2 numeric, p3 numeric, p4 text) RETURNS void LANGUAGE sql AS $$
  WITH c AS (INSERT INTO tmpretaildtms(masterid, mastercode, cid, skuid)
    SELECT p2, m.mastercode, m.cid, m.skuid
    FROM (SELECT DISTINCT upper(trim((unnest(xpath('/DS/data/text()', xmlparse(document p4))))::text)) AS code) x
      JOIN defmastercode m ON m.mastercode = x.code JOIN sysuser u ON u.cid = m.cid AND u.id = p3
    ON CONFLICT DO NOTHING RETURNING cid, skuid)
  INSERT INTO tmpretaildt(id, cid, masterid, skuid, qty) SELECT get_seq('TMPRETAILDT'), cid, p2, skuid, -1 FROM c $$;
