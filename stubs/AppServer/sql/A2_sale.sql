-- Styles and sale ratios. 款式资料 (module 25005, table 327 DEFSTYLE): its insert form
-- has the button 检查款号 (DEFSTYLE_CHK()), which refuses a style code already taken. 销售单 (module
-- 25006, table 2502 BUSSALE) names a style in its header (STYLE); its SKU lines BUSSALEDT (2503, a
-- matrix table with the scan bar) and its ratio lines BUSSALEDTRAT (2504) are pages; its 其他 menu has
-- 加入款号 (INSERT_STYLE()), which adds the style's SKUs to the lines and puts the style in the scan
-- box, and 配码录入 (BUSSALE_RATIO()), the window BusSale_Ratio over BusSale_Ratio_Get.

-- ---------------------------------------------------------------- styles
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (25005, 25002, 'DEFSTYLE', '款式资料', 'table', 4, '200250103', 2, '', 327, 3),
  (25006, 25002, 'BUSSALE', '销售单', 'table', 4, '200250104', 2, '', 2502, 4);
UPDATE systable SET actiontype = 57 WHERE id = 327;
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, controlwidth, colwidth, sortid, process) VALUES
  (2500008, 327, 'DEFSTYLE_CHK', '检查款号', '', 3, 64, 4, 1, '检查款号', 100, 0, 2, 'DEFSTYLE_CHK()');

-- A new style code p2 (user p1) must not be taken in the user's company.
CREATE FUNCTION defstyle_chk(p1 numeric, p2 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF EXISTS (SELECT 1 FROM defstyle s JOIN sysuser u ON u.cid = s.cid WHERE u.id = p1 AND s.style = upper(trim(p2))) THEN
    PERFORM geterr('款号' || upper(trim(p2)) || '已存在');
  END IF;
END $$;

-- ---------------------------------------------------------------- the sale
CREATE TABLE bussale (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), storeid integer REFERENCES defstore(id),
  style varchar(30), qty numeric(12,2) DEFAULT 0, status integer DEFAULT 1);
CREATE TABLE bussaledt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES bussale(id) ON DELETE CASCADE,
  skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0, fprice numeric(12,2));
CREATE TABLE bussaledtrat (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES bussale(id) ON DELETE CASCADE,
  styleid integer NOT NULL REFERENCES defstyle(id), clrid integer NOT NULL REFERENCES defclr(id),
  ratid integer NOT NULL REFERENCES defrat(id), qty numeric(12,2) DEFAULT 0);
INSERT INTO bussale(id, cid, billno, storeid, style) VALUES (1, 1, 'XS0001', 3, 'S2601');

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, actiontype1, sortcolid, isasc, sortcol, showtype, saved, subs) VALUES
  (2502, 'BUSSALE', '销售单', 'BUSSALE', 250202, 57, 0, 250201, 0, 'ID DESC', 0, 'BusSale_Saved', 1),
  (2503, 'BUSSALEDT', '销售明细', 'BUSSALEDT', 250303, 57, 57, 250301, 1, 'ID', 512, 'BusSale_DtSaved', 0),
  (2504, 'BUSSALEDTRAT', '销售配码明细', 'BUSSALEDTRAT', 250403, 57, 57, 250401, 1, 'ID', 0, 'BusSale_DtSaved', 0);
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (250201, 2502, 'ID',       '编号',   'BUSSALE.ID',       0,   0,  1, 2, 1, '编号', 60, 1, ''),
  (250202, 2502, 'BILLNO',   '单号',   'BUSSALE.BILLNO',   0,   95, 2, 2, 1, '单号', 120, 2, ''),
  (250203, 2502, 'STOREID',  '发货仓', 'BUSSALE.STOREID',  311, 95, 4, 2, 1, '发货仓', 100, 3, ''),
  (250204, 2502, 'STYLE',    '款号',   'BUSSALE.STYLE',    0,   95, 2, 2, 1, '款号', 100, 4, ''),
  (250205, 2502, 'QTY',      '数量',   'BUSSALE.QTY',      0,   16, 2, 2, 2, '数量', 80, 5, ''),
  (250206, 2502, 'INSERT_STYLE', '加入款号', '',         0,   4,  64, 2, 1, '加入款号', 0, 6, 'INSERT_STYLE()'),
  (250207, 2502, 'BUSSALE_RATIO', '配码录入', '',        0,   4,  64, 2, 1, '配码录入', 0, 7, 'BUSSALE_RATIO()'),
  (250301, 2503, 'ID',       '编号',   'BUSSALEDT.ID',       0,   0,  1, 2, 1, '编号', 60, 1, ''),
  (250302, 2503, 'MASTERID', '主表',   'BUSSALEDT.MASTERID', 0,   0,  1, 2, 1, '主表', 60, 2, ''),
  (250303, 2503, 'SKUID',    '条码',   'BUSSALEDT.SKUID',    297, 95, 4, 2, 1, '条码', 130, 3, ''),
  (250304, 2503, 'QTY',      '数量',   'BUSSALEDT.QTY',      0,   95, 2, 2, 2, '数量', 60, 4, ''),
  (250305, 2503, 'FPRICE',   '单价',   'BUSSALEDT.FPRICE',   0,   95, 2, 2, 2, '单价', 80, 5, ''),
  (250401, 2504, 'ID',       '编号',   'BUSSALEDTRAT.ID',       0,    0,  1, 2, 1, '编号', 60, 1, ''),
  (250402, 2504, 'MASTERID', '主表',   'BUSSALEDTRAT.MASTERID', 0,    0,  1, 2, 1, '主表', 60, 2, ''),
  (250403, 2504, 'STYLEID',  '款号',   'BUSSALEDTRAT.STYLEID',  327,  95, 4, 2, 1, '款号', 80, 3, ''),
  (250404, 2504, 'CLRID',    '颜色',   'BUSSALEDTRAT.CLRID',    9010, 95, 4, 2, 1, '颜色', 60, 4, ''),
  (250405, 2504, 'RATID',    '配码',   'BUSSALEDTRAT.RATID',    9011, 95, 4, 2, 1, '配码', 60, 5, ''),
  (250406, 2504, 'QTY',      '套数',   'BUSSALEDTRAT.QTY',      0,    95, 2, 2, 2, '套数', 60, 6, '');
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (25001, 2502, 2503, '销售明细', 250302, 'BUSSALEDT.MASTERID', 1),
  (25002, 2502, 2504, '配码明细', 250402, 'BUSSALEDTRAT.MASTERID', 2);
UPDATE syscolumn SET "precision" = 2 WHERE id = 250305; -- 单价 in yuan and fen
-- 加入款号 reloads the lines page (SelectType SubItem, page 0 by its precision).
UPDATE syscolumn SET selecttype = 8 WHERE id = 250206;

-- The sale's quantity: its SKU lines and its ratio lines (packs times the pieces of a pack).
CREATE FUNCTION bussale_saved(p1 numeric, p2 numeric) RETURNS void LANGUAGE sql AS $$
  UPDATE bussale SET qty = (SELECT coalesce(sum(d.qty), 0) FROM bussaledt d WHERE d.masterid = p1)
    + (SELECT coalesce(sum(r.qty * (SELECT sum(x.qty) FROM defratdt x WHERE x.ratid = r.ratid)), 0) FROM bussaledtrat r WHERE r.masterid = p1)
  WHERE id = p1 $$;
-- After a line changed (p1 the line): its sale's quantity.
CREATE FUNCTION bussale_dtsaved(p1 numeric, p2 numeric) RETURNS void LANGUAGE sql AS $$
  SELECT bussale_saved(coalesce((SELECT masterid FROM bussaledt WHERE id = p1), (SELECT masterid FROM bussaledtrat WHERE id = p1)), p2) $$;

-- 加入款号: every SKU of the sale's style that is not on its lines yet joins them with no quantity.
CREATE FUNCTION insert_style(p1 numeric) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM bussale b JOIN defstyle s ON s.cid = b.cid AND s.style = b.style WHERE b.id = p1) THEN
    PERFORM geterr('款号不存在');
  END IF;
  INSERT INTO bussaledt(id, cid, masterid, skuid, qty)
    SELECT get_seq('BUSSALEDT'), b.cid, b.id, k.id, 0 FROM bussale b JOIN defstyle s ON s.cid = b.cid AND s.style = b.style
      JOIN defsku k ON k.styleid = s.id
    WHERE b.id = p1 AND NOT EXISTS (SELECT 1 FROM bussaledt d WHERE d.masterid = b.id AND d.skuid = k.id)
    ORDER BY k.id;
END $$;

-- 配码录入 of document p2 of table p1 (user p3): per colour of the sale's style each ratio its sizes fit
-- (STYLEID, CLRID, RATID and their names); the packs to add are typed in QTY.
CREATE FUNCTION bussale_ratio_get(p1 numeric, p2 numeric, p3 numeric, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT s.id AS styleid, x.clrid, x.ratid, s.style AS 款号, x.clrname AS 颜色,
      '[' || x.rat || ']' || x.ratname AS 配码, NULL::numeric AS qty
    FROM bussale b JOIN defstyle s ON s.cid = b.cid AND s.style = b.style CROSS JOIN LATERAL matrixrat_cells(s.id) x
    WHERE p1 = 2502 AND b.id = p2 ORDER BY x.clr, x.rat;
END $$;
