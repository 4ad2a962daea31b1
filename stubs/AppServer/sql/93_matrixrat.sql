-- Ratio (配码) entry and the order reference (MatrixRat, BusDtRefRat). A ratio is a pack of
-- sizes (e.g. S1 M2 L1); ratio lines (tables ending in DTRAT) book a style in a colour by packs. The
-- purchase document BUSPUR (9001, from 91_matrixdoc.sql) gets its ratio lines BUSPURDTRAT (9005) and
-- may reference a purchase order BUSORDER (its ratio lines BUSORDERDTRAT), whose lines 引用订单
-- (the builder action BUSDTREF) copies onto the purchase.

-- ---------------------------------------------------------------- ratios
CREATE TABLE defrat (id integer PRIMARY KEY, cid integer NOT NULL, rat varchar(20) NOT NULL, ratname varchar(50));
CREATE TABLE defratdt (ratid integer NOT NULL REFERENCES defrat(id), sizeid integer NOT NULL REFERENCES defsize(id),
  qty numeric(12,2) NOT NULL, PRIMARY KEY (ratid, sizeid));
INSERT INTO defrat(id, cid, rat, ratname) VALUES (1, 1, 'A', 'S1M2L1'), (2, 1, 'B', 'S1M1L1'), (3, 1, 'C', '38/2 39/2');
INSERT INTO defratdt(ratid, sizeid, qty) VALUES (1, 11, 1), (1, 12, 2), (1, 13, 1), (2, 11, 1), (2, 12, 1), (2, 13, 1),
  (3, 21, 2), (3, 22, 2);

-- Whole packs of ratio p4 in style p2, colour p3 that store p1 holds (p5: 0 stock, 1 in transit).
CREATE FUNCTION getratqty(p1 numeric, p2 numeric, p3 numeric, p4 numeric, p5 integer DEFAULT 0) RETURNS numeric LANGUAGE sql STABLE AS $$
  SELECT coalesce(min(floor(coalesce(CASE p5 WHEN 0 THEN t.qty ELSE t.wayqty END, 0) / d.qty)), 0)
  FROM defratdt d LEFT JOIN defsku k ON k.styleid = p2 AND k.clrid = p3 AND k.sizeid = d.sizeid
    LEFT JOIN defstock t ON t.storeid = p1 AND t.skuid = k.id
  WHERE d.ratid = p4 $$;

-- The colours of style p1 and the ratios whose sizes the style has.
CREATE FUNCTION matrixrat_cells(p1 numeric) RETURNS TABLE (clrid integer, clr varchar, clrname varchar, ratid integer, rat varchar, ratname varchar)
  LANGUAGE sql STABLE AS $$
  SELECT c.id, c.clr, c.clrname, r.id, r.rat, r.ratname FROM defclr c CROSS JOIN defrat r
  WHERE EXISTS (SELECT 1 FROM defsku k WHERE k.styleid = p1 AND k.clrid = c.id)
    AND NOT EXISTS (SELECT 1 FROM defratdt d WHERE d.ratid = r.id
      AND NOT EXISTS (SELECT 1 FROM defsku k WHERE k.styleid = p1 AND k.sizeid = d.sizeid)) $$;

-- The ratio matrix of style p1 (p2 the sending, p3 the receiving store, p4 the user): 1 per colour
-- each ratio (CLRID, RATID, CLRFNAME, RATNAME), 2 per "style,colour,ratio" the packs in stock/in
-- transit of the sending and the receiving store, 3 the style (id, name).
CREATE FUNCTION getmatrixrat(p1 numeric, p2 numeric, p3 numeric, p4 numeric,
  OUT r_out1 refcursor, OUT r_out2 refcursor, OUT r_out3 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT x.clrid, x.ratid, x.clrname AS clrfname, '[' || x.rat || ']' || x.ratname AS ratname
    FROM matrixrat_cells(p1) x ORDER BY x.clr, x.rat;
  OPEN r_out2 FOR SELECT p1 || ',' || x.clrid || ',' || x.ratid AS id,
      getratqty(p2, p1, x.clrid, x.ratid) AS origqty, getratqty(p2, p1, x.clrid, x.ratid, 1) AS origway,
      getratqty(p3, p1, x.clrid, x.ratid) AS destqty, getratqty(p3, p1, x.clrid, x.ratid, 1) AS destway
    FROM matrixrat_cells(p1) x;
  OPEN r_out3 FOR SELECT s.id, s.stylename FROM defstyle s WHERE s.id = p1;
END $$;

-- ---------------------------------------------------------------- the purchase's ratio lines
CREATE TABLE buspurdtrat (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES buspur(id),
  styleid integer NOT NULL REFERENCES defstyle(id), clrid integer NOT NULL REFERENCES defclr(id),
  ratid integer NOT NULL REFERENCES defrat(id), qty numeric(12,2) DEFAULT 0);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9005, 'BUSPURDTRAT', '采购配码明细', 'BUSPURDTRAT', 900503, 1, 900501, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, memo) VALUES
  (900501, 9005, 'ID',       '编号', 'BUSPURDTRAT.ID',       0, 0,  1, 2, 1, '编号', 60, 1, ''),
  (900502, 9005, 'MASTERID', '主表', 'BUSPURDTRAT.MASTERID', 0, 0,  1, 2, 1, '主表', 60, 2, ''),
  (900503, 9005, 'STYLEID',  '款号', 'BUSPURDTRAT.STYLEID',  0, 95, 2, 2, 1, '款号', 80, 3, ''),
  (900504, 9005, 'CLRID',    '颜色', 'BUSPURDTRAT.CLRID',    0, 95, 2, 2, 1, '颜色', 60, 4, ''),
  (900505, 9005, 'RATID',    '配码', 'BUSPURDTRAT.RATID',    0, 95, 2, 2, 1, '配码', 60, 5, ''),
  (900506, 9005, 'QTY',      '套数', 'BUSPURDTRAT.QTY',      0, 95, 2, 2, 2, '套数', 60, 6, '');

-- ---------------------------------------------------------------- the purchase order and 引用订单
-- Colours and ratios as lookup tables of lists (the reference list shows their names).
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9010, 'DEFCLR', '颜色', 'DEFCLR', 901003, 1, 901002, 1, 'CLR'),
  (9011, 'DEFRAT', '配码', 'DEFRAT', 901103, 1, 901102, 1, 'RAT'),
  (9012, 'BUSORDER', '采购订单', 'BUSORDER', 901202, 1, 901201, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (901001, 9010, 'ID', '编号', 'DEFCLR.ID', 0, 1, 2, 1, '编号', 60, 1),
  (901002, 9010, 'CLR', '色号', 'DEFCLR.CLR', 95, 2, 2, 1, '色号', 60, 2),
  (901003, 9010, 'CLRNAME', '颜色', 'DEFCLR.CLRNAME', 95, 2, 2, 1, '颜色', 80, 3),
  (901101, 9011, 'ID', '编号', 'DEFRAT.ID', 0, 1, 2, 1, '编号', 60, 1),
  (901102, 9011, 'RAT', '配码', 'DEFRAT.RAT', 95, 2, 2, 1, '配码', 60, 2),
  (901103, 9011, 'RATNAME', '配码名称', 'DEFRAT.RATNAME', 95, 2, 2, 1, '配码名称', 80, 3),
  (901201, 9012, 'ID', '编号', 'BUSORDER.ID', 0, 1, 2, 1, '编号', 60, 1),
  (901202, 9012, 'BILLNO', '单号', 'BUSORDER.BILLNO', 95, 2, 2, 1, '单号', 100, 2);

-- Purchase order DD0001 into the main warehouse, by ratio packs.
CREATE TABLE busorder (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), storeid integer REFERENCES defstore(id));
CREATE TABLE busorderdtrat (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busorder(id),
  styleid integer NOT NULL REFERENCES defstyle(id), clrid integer NOT NULL REFERENCES defclr(id),
  ratid integer NOT NULL REFERENCES defrat(id), qty numeric(12,2) DEFAULT 0, qtyin numeric(12,2) DEFAULT 0,
  dprice numeric(12,2));
INSERT INTO busorder(id, cid, billno, storeid) VALUES (1, 1, 'DD0001', 3);
INSERT INTO busorderdtrat(id, cid, masterid, styleid, clrid, ratid, qty, qtyin, dprice) VALUES
  (9311, 1, 1, 11, 1, 1, 5, 1, 180), (9312, 1, 1, 11, 2, 2, 3, 0, 140), (9313, 1, 1, 12, 2, 1, 2, 0, 380);

-- The purchase names the order it takes in (REFID) and whether it goes by ratio (ISRAT); its 其他
-- menu has 引用订单 (the builder action BUSDTREF); its store (入库) is looked up in the stores (table 311).
ALTER TABLE buspur ADD COLUMN refid integer REFERENCES busorder(id);
ALTER TABLE buspur ADD COLUMN israt integer DEFAULT 0;
UPDATE syscolumn SET fkid = 311, inputtype = 4 WHERE id = 900103;
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (900106, 9001, 'REFID', '引用订单', 'BUSPUR.REFID', 95, 2, 2, 1, '引用订单', 80, 6, ''),
  (900107, 9001, 'ISRAT', '配码', 'BUSPUR.ISRAT', 95, 2, 2, 1, '配码', 40, 7, ''),
  (900108, 9001, 'BUSDTREF', '引用订单', '', 4, 64, 2, 1, '引用订单', 0, 8, 'BUSDTREF()');
INSERT INTO buspur(id, cid, billno, storeid, refid, israt) VALUES (4, 1, 'CG0004', 3, 1, 1);

-- The reference list (table 2255): the lines of the referenced order (its real table is set by the
-- client from GetBusDtRef), with the packs ordered. Search+Update with memo SAVEALL: the list's editable
-- column (the input column 数量 the form adds) can be typed into.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol, memo) VALUES
  (2255, 'BUSDTREFRAT', '引用订单明细', 'BUSORDERDTRAT', 225503, 17, 225501, 1, 'ID', 'SAVEALL');
-- 未到套数 (ordered less received) is worked out in the list's SQL (PropType 16: SummaryExpr is the column's SQL).
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, proptype, summaryexpr) VALUES
  (225501, 2255, 'ID',       '编号', 'BUSDTREFRAT.ID',       0,    0,  1, 2, 1, '编号', 60, 1, 0, ''),
  (225502, 2255, 'MASTERID', '订单', 'BUSDTREFRAT.MASTERID', 9012, 95, 4, 2, 1, '订单', 80, 2, 0, ''),
  (225503, 2255, 'STYLEID',  '款号', 'BUSDTREFRAT.STYLEID',  327,  95, 4, 2, 1, '款号', 80, 3, 0, ''),
  (225504, 2255, 'CLRID',    '颜色', 'BUSDTREFRAT.CLRID',    9010, 95, 4, 2, 1, '颜色', 60, 4, 0, ''),
  (225505, 2255, 'RATID',    '配码', 'BUSDTREFRAT.RATID',    9011, 95, 4, 2, 1, '配码', 60, 5, 0, ''),
  (225506, 2255, 'QTY',      '订货套数', 'BUSDTREFRAT.QTY',  0,    95, 2, 2, 2, '订货套数', 60, 6, 0, ''),
  (225508, 2255, 'QTYLEFT',  '未到套数', 'BUSDTREFRAT.QTYLEFT', 0, 95, 2, 2, 2, '未到套数', 60, 8, 16, 'BUSDTREFRAT.QTY-BUSDTREFRAT.QTYIN'),
  (225550, 2255, 'DPRICE',   '单价', 'BUSDTREFRAT.DPRICE',   0,    95, 2, 2, 2, '单价', 60, 50, 0, '');
UPDATE syscolumn SET "precision" = 2 WHERE id = 225550; -- 单价 in yuan and fen

-- The order that document p2 (its 引用订单 button p1) references: REFID, the order's detail table
-- REALTABLE (the client adds RAT for ratio lines) and CASCADE, the condition on its lines.
CREATE FUNCTION getbusdtref(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  IF (SELECT c.tableid FROM syscolumn c WHERE c.id = p1) IS DISTINCT FROM 9001 THEN
    PERFORM geterr('单据不能引用订单');
  END IF;
  OPEN r_out1 FOR SELECT b.refid, 'BUSORDERDT' AS realtable,
      CASE WHEN b.refid IS NULL THEN '' ELSE 'BUSDTREFRAT.MASTERID=' || b.refid END AS cascade
    FROM buspur b WHERE b.id = p2;
END $$;
