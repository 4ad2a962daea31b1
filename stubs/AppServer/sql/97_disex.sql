-- POS add-on promotions (换购): F4 on the till (PosMain) opens DisEditEx for the promotion the
-- bill reaches; the add-on SKUs are staged in TmpDisEx under the bill and applied as bill lines at the
-- promotion's price. DEFPOSDISEX: a bill's sale lines of AMOUNT buy QTY add-ons once (the scale is how
-- many times the bill reaches AMOUNT), each at DISCOUNT percent of its price; DEFPOSDISEXP: queries of
-- DEFSKUVIEW.ID that give the add-on SKUs.
CREATE TABLE defposdisex (id integer PRIMARY KEY, cid integer NOT NULL, disname varchar(60), amount numeric(14,2),
  qty integer DEFAULT 1, discount numeric(8,2) DEFAULT 100);
CREATE TABLE defposdisexp (id serial PRIMARY KEY, masterid integer NOT NULL, skus_sql text);
-- ISORD 1: staged as a customer order (客订).
CREATE TABLE tmpdisex (id integer PRIMARY KEY, masterid integer NOT NULL, disid integer NOT NULL, skuid integer,
  qty numeric(13,3) DEFAULT 1, isord integer DEFAULT 0);

-- How many times bill p1 reaches promotion p2's amount, by its sale lines that are no add-ons of it.
CREATE FUNCTION posdisex_scale(p1 integer, p2 integer) RETURNS integer LANGUAGE sql AS $$
  SELECT coalesce(floor((SELECT sum(famount) FROM tmpretaildt WHERE masterid = p1 AND status = 1 AND disid IS DISTINCT FROM p2)
    / nullif(d.amount, 0))::integer, 0) FROM defposdisex d WHERE d.id = p2 $$;

-- The promotions bill p1 reaches: ID, DISNAME, SCALE.
CREATE FUNCTION getposdisex(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT d.id, d.disname, posdisex_scale(p1, d.id) scale FROM defposdisex d JOIN tmpretail t ON t.cid = d.cid
    WHERE t.id = p1 AND posdisex_scale(p1, d.id) > 0 ORDER BY d.id;
END $$;

-- Stages SKU p3 as an add-on of promotion p2 on bill p1 (p4 1 = customer order): one more of it.
CREATE FUNCTION addpostmpdisex(p1 integer, p2 integer, p3 text, p4 integer) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_sku integer; v_q text; v_ok integer := 0; v_n integer;
BEGIN
  SELECT max(k.id) INTO v_sku FROM defsku k JOIN tmpretail t ON t.cid = k.cid WHERE t.id = p1 AND k.sku = upper(p3);
  IF v_sku IS NULL THEN PERFORM geterr('条码 ' || p3 || ' 不存在！'); END IF;
  FOR v_q IN SELECT skus_sql FROM defposdisexp WHERE masterid = p2 LOOP
    EXECUTE 'SELECT count(1) FROM (' || v_q || ') q(id) WHERE q.id = $1' INTO v_n USING v_sku;
    v_ok := v_ok + v_n;
  END LOOP;
  IF v_ok = 0 THEN PERFORM geterr('条码 ' || p3 || ' 不是本促销的换购商品！'); END IF;
  UPDATE tmpdisex SET qty = qty + 1 WHERE masterid = p1 AND disid = p2 AND skuid = v_sku AND isord = p4;
  IF NOT FOUND THEN
    INSERT INTO tmpdisex(id, masterid, disid, skuid, qty, isord) VALUES (nextval('pos_seq'), p1, p2, v_sku, 1, p4);
  END IF;
END $$;

-- The staged add-ons of promotion p2 on bill p1 at the promotion's price, and whether they may be
-- applied at scale p3 (1 to QTY x p3 pieces).
CREATE FUNCTION getpostmpdisex2(p1 integer, p2 integer, p3 integer, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT x.id, k.sku, k.stylename, k.rprice, d.discount, round(k.rprice * d.discount / 100, 2) fprice, x.qty,
      CASE x.isord WHEN 1 THEN '客订' ELSE '正常' END statusname, k.style, k.clrname, k.sizename
    FROM tmpdisex x JOIN defskuview k ON k.id = x.skuid JOIN defposdisex d ON d.id = x.disid
    WHERE x.masterid = p1 AND x.disid = p2 ORDER BY x.id;
  OPEN r_out2 FOR SELECT CASE WHEN coalesce(sum(x.qty), 0) BETWEEN 1 AND max(d.qty) * p3 THEN 1 ELSE 0 END
    FROM defposdisex d LEFT JOIN tmpdisex x ON x.disid = d.id AND x.masterid = p1 WHERE d.id = p2;
END $$;
CREATE FUNCTION getpostmpdisex(p1 integer, p2 integer, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  SELECT * INTO r_out1, r_out2 FROM getpostmpdisex2(p1, p2, posdisex_scale(p1, p2));
END $$;

-- Applies the staged add-ons of promotion p2 as lines of bill p1 at the promotion's price.
CREATE FUNCTION exepostmpdisex(p1 integer, p2 integer) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_max integer; v_qty numeric;
BEGIN
  SELECT d.qty * posdisex_scale(p1, p2), (SELECT coalesce(sum(qty), 0) FROM tmpdisex WHERE masterid = p1 AND disid = p2)
    INTO v_max, v_qty FROM defposdisex d WHERE d.id = p2;
  IF v_qty < 1 THEN PERFORM geterr('没有换购商品！'); END IF;
  IF v_qty > coalesce(v_max, 0) THEN PERFORM geterr('本单最多换购 ' || coalesce(v_max, 0) || ' 件！'); END IF;
  INSERT INTO tmpretaildt(id, cid, masterid, skuid, qty, fprice, status, disid)
    SELECT nextval('pos_seq'), t.cid, p1, x.skuid, x.qty, round(k.rprice * d.discount / 100, 2), 1, p2
    FROM tmpdisex x JOIN tmpretail t ON t.id = x.masterid JOIN defsku k ON k.id = x.skuid JOIN defposdisex d ON d.id = x.disid
    WHERE x.masterid = p1 AND x.disid = p2 ORDER BY x.id;
  DELETE FROM tmpdisex WHERE masterid = p1 AND disid = p2;
END $$;

-- Each 250 of sale lines buys one round-neck T-shirt (style S2601, sql/90_matrix.sql) at half price.
INSERT INTO defposdisex(id, cid, disname, amount, qty, discount) VALUES (1, 1, '满250换购T恤', 250, 1, 50);
INSERT INTO defposdisexp(masterid, skus_sql) VALUES (1, 'SELECT id FROM defskuview WHERE style = ''S2601''');
