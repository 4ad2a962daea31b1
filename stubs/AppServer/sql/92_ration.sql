-- Distribution of a purchase over stores (BusRation): a distribution document BUSRATION
-- (table 9004) names the purchase it distributes (ORIG, a BUSPUR id) and the receiving stores (DESTS,
-- store ids joined by commas); its lines BUSRATIONDT say how much of a SKU each store gets (BESPEAKID,
-- the receiving store: each store takes its part as one order). The document's sub-item is BusRation.

-- Purchase CG0003 into the main warehouse: style S2601 white S 10, M 6 and black S 4.
INSERT INTO buspur(id, cid, billno, storeid, fprice) VALUES (3, 1, 'CG0003', 3, 50);
INSERT INTO buspurdt(id, cid, masterid, skuid, qty, fprice) VALUES
  (9301, 1, 3, 101, 10, 50), (9302, 1, 3, 102, 6, 50), (9303, 1, 3, 104, 4, 50);

CREATE TABLE busration (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30),
  orig integer REFERENCES buspur(id), dests varchar(200), qty numeric(12,2) DEFAULT 0, status integer DEFAULT 1,
  storeid integer REFERENCES defstore(id));
CREATE TABLE busrationdt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busration(id),
  bespeakid integer NOT NULL REFERENCES defstore(id), skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0,
  w1 numeric(12,2), w2 numeric(12,2), q1 numeric(12,2));
INSERT INTO busration(id, cid, billno, orig, dests) VALUES (1, 1, 'PH0001', 3, '1,2');
-- The money a store may take goods for (可用金额); 智能配货 gives a store no more than it pays for.
ALTER TABLE defstore ADD COLUMN IF NOT EXISTS feecantake numeric(12,2) DEFAULT 0;
UPDATE defstore SET feecantake = CASE id WHEN 1 THEN 600 WHEN 2 THEN 400 ELSE 0 END;

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9004, 'BUSRATION', '配货单', 'BUSRATION', 900402, 1, 900401, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (900401, 9004, 'ID',     '编号',   'BUSRATION.ID',     0,  1,  2, 1, '编号', 60, 1, ''),
  (900402, 9004, 'BILLNO', '单号',   'BUSRATION.BILLNO', 95, 2,  2, 1, '单号', 120, 2, ''),
  (900403, 9004, 'ORIG',   '采购单', 'BUSRATION.ORIG',   95, 2,  2, 1, '采购单', 100, 3, ''),
  (900404, 9004, 'DESTS',  '收货店', 'BUSRATION.DESTS',  95, 2,  2, 1, '收货店', 200, 4, ''),
  (900405, 9004, 'RATION', '配货',   'BUSRATION.RATION', 95, 16, 2, 1, '配货', 400, 5, 'BusRation');

-- The distribution lines (table 153): their quantity column 4929 gives the precision and format
-- BusRation shows quantities in: whole numbers.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (153, 'BUSRATIONDT', '配货明细', 'BUSRATIONDT', 4929, 1, 4929, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (4929, 153, 'QTY', '数量', 'BUSRATIONDT.QTY', 95, 2, 2, 2, '数量', 60, 1, '');
UPDATE syscolumn SET "precision" = 0, customformat = '0' WHERE id = 4929;

-- What distribution p1 gives out: the lines of its purchase, or (铺货, STOREID set) its store's stock at the
-- retail price.
CREATE FUNCTION busration_src(p1 integer) RETURNS TABLE (skuid integer, qty numeric, fprice numeric) LANGUAGE sql STABLE AS $$
  SELECT d.skuid, d.qty, d.fprice FROM busration r JOIN buspurdt d ON d.masterid = r.orig WHERE r.id = p1 AND r.storeid IS NULL
  UNION ALL
  SELECT t.skuid, t.qty, k.rprice FROM busration r JOIN defstock t ON t.storeid = r.storeid JOIN defsku k ON k.id = t.skuid
  WHERE r.id = p1 AND t.qty > 0 $$;

-- Distribution p2 (table p1) for style p3 (0: only the style list). 1 the purchase's styles (STYLEID,
-- STYLE, STYLENAME, RPRICE, QTY, LOAD null = rows not read yet); 2 per SKU one row of what the purchase
-- brings (ISDOC 0, QTY) and per receiving store one row (ISDOC 1) with what it gets (QTY), what is left
-- for it (QTYLEFT: purchased less the other stores' parts), its stock (QTYDEST), the money it may take
-- (FEECANTAKE), the money totals of the store (FDEST) and of its order (FDOC) and the weights of its lines
-- (W1 gross, W2 tare, Q1 count; BusRationW); 铺货 (table 9006) gives out
-- the store's stock: QTYPRE is then the receiving store's stock and QTYLEFT what it sold; IDS = "sku,order,style,buyer"; 3 per store/style/colour
-- the quantity and amount.
CREATE FUNCTION busration_get(p1 integer, p2 integer, p3 integer,
  OUT r_out1 refcursor, OUT r_out2 refcursor, OUT r_out3 refcursor) LANGUAGE plpgsql AS $$
DECLARE
  v_dests integer[];
BEGIN
  SELECT string_to_array(r.dests, ',')::integer[] INTO v_dests FROM busration r WHERE r.id = p2;
  OPEN r_out1 FOR SELECT s.id AS styleid, s.style, s.stylename, max(k.rprice) AS rprice, sum(d.qty) AS qty, NULL::text AS load
    FROM busration_src(p2) d JOIN defsku k ON k.id = d.skuid JOIN defstyle s ON s.id = k.styleid
    GROUP BY s.id, s.style, s.stylename ORDER BY s.style;
  OPEN r_out2 FOR WITH pur AS (
      SELECT k.styleid, s.style, c.clrname AS clr, k.clrid, z.id AS sizeid, z.sizename AS sizecode, z.sizecol,
        k.sku, k.id AS skuid, sum(d.qty) AS qtycan, coalesce(max(d.fprice), 0) AS fprice
      FROM busration_src(p2) d JOIN defsku k ON k.id = d.skuid JOIN defstyle s ON s.id = k.styleid
        JOIN defclr c ON c.id = k.clrid JOIN defsize z ON z.id = k.sizeid
      WHERE k.styleid = p3
      GROUP BY k.styleid, s.style, c.clrname, k.clrid, z.id, z.sizename, z.sizecol, k.sku, k.id),
    got AS (SELECT t.bespeakid, t.skuid, sum(t.qty) AS qty, sum(t.w1) AS w1, sum(t.w2) AS w2, sum(t.q1) AS q1 FROM busrationdt t WHERE t.masterid = p2 GROUP BY t.bespeakid, t.skuid),
    fee AS (SELECT t.bespeakid, sum(t.qty * d.fprice) AS famount FROM busrationdt t
      JOIN busration_src(p2) d ON d.skuid = t.skuid WHERE t.masterid = p2 GROUP BY t.bespeakid)
    SELECT p.styleid, p.style, p.clr, p.clrid, 0 AS isdoc, p.sizeid, p.sizecode, p.sizecol, p.sku, p.skuid,
        p.qtycan AS qty, p.qtycan, 0 AS dest, '' AS store, 0 AS bespeakid, 0 AS buyerid, 0::numeric AS feecantake,
        0::numeric AS fdest, 0::numeric AS fdoc, '' AS masterid, '' AS dateout, 0::numeric AS qtypre,
        0::numeric AS qtyleft, 0::numeric AS qtydest, 0::numeric AS qtyretail, '' AS ids, p.fprice, p.qtycan * p.fprice AS famount,
        NULL::numeric AS w1, NULL::numeric AS w2, NULL::numeric AS q1
      FROM pur p
    UNION ALL
    SELECT p.styleid, p.style, p.clr, p.clrid, 1, p.sizeid, p.sizecode, p.sizecol, p.sku, p.skuid,
        coalesce(g.qty, 0), p.qtycan, st.id, st.store || ' ' || st.storename, st.id, st.id, st.feecantake,
        coalesce(f.famount, 0), coalesce(f.famount, 0), r.billno, '', CASE WHEN p1 = 9006 THEN
          coalesce((SELECT k.qty FROM defstock k WHERE k.storeid = st.id AND k.skuid = p.skuid), 0) ELSE p.qtycan END,
        CASE WHEN p1 = 9006 THEN (SELECT coalesce(sum(d.qty), 0) FROM tmpretaildt d JOIN tmpretail x ON x.id = d.masterid
          WHERE x.storeid = st.id AND d.skuid = p.skuid AND x.status = 2)
        ELSE p.qtycan - coalesce((SELECT sum(o.qty) FROM got o WHERE o.skuid = p.skuid AND o.bespeakid <> st.id), 0) END,
        coalesce((SELECT k.qty FROM defstock k WHERE k.storeid = st.id AND k.skuid = p.skuid), 0), 0::numeric,
        p.skuid || ',' || st.id || ',' || p.styleid || ',' || st.id, p.fprice, coalesce(g.qty, 0) * p.fprice,
        g.w1, g.w2, g.q1
      FROM pur p CROSS JOIN defstore st JOIN busration r ON r.id = p2
        LEFT JOIN got g ON g.skuid = p.skuid AND g.bespeakid = st.id LEFT JOIN fee f ON f.bespeakid = st.id
      WHERE st.id = ANY (v_dests);
  OPEN r_out3 FOR SELECT st.id AS bespeakid, k.styleid, k.clrid, sum(coalesce(t.qty, 0)) AS qty,
      0::numeric AS fdoc, 0::numeric AS fdest, max(d.fprice) AS fprice, sum(coalesce(t.qty, 0) * d.fprice) AS famount
    FROM busration_src(p2) d JOIN defsku k ON k.id = d.skuid CROSS JOIN defstore st
      LEFT JOIN busrationdt t ON t.masterid = p2 AND t.bespeakid = st.id AND t.skuid = d.skuid
    WHERE k.styleid = p3 AND st.id = ANY (v_dests)
    GROUP BY st.id, k.styleid, k.clrid;
END $$;

-- After the lines were written (p1 the document, p2 unused): no SKU may be given out beyond what the
-- purchase brings (铺货: the store holds); the document's quantity is the sum of its lines.
CREATE FUNCTION busration_save(p1 numeric, p2 numeric) RETURNS void LANGUAGE plpgsql AS $$
DECLARE
  v record;
BEGIN
  FOR v IN SELECT k.sku, sum(t.qty) AS qty,
      (SELECT coalesce(sum(d.qty), 0) FROM busration_src(p1::integer) d WHERE d.skuid = t.skuid) AS qtycan
    FROM busrationdt t JOIN defsku k ON k.id = t.skuid
    WHERE t.masterid = p1 GROUP BY k.sku, t.skuid LOOP
    IF v.qty > v.qtycan THEN PERFORM geterr(v.sku || ' 配货量 ' || v.qty::int || ' 大于可配量 ' || v.qtycan::int); END IF;
  END LOOP;
  UPDATE busration SET qty = (SELECT coalesce(sum(t.qty), 0) FROM busrationdt t WHERE t.masterid = p1) WHERE id = p1;
END $$;
