-- 公司设置 - 数据重算 (UserAdmin.btResetData): each choice runs its procedure with the company id (p1),
-- which recomputes the kept figures from the company's documents.
-- A transfer (bustran) goes to its store (bustran.storeid) from the stores of its lines (bustrandt.storeid):
-- unsubmitted (status 1) it is on order out of those stores, submitted (2) it is on the way to its store.
ALTER TABLE defstock ADD COLUMN outqty numeric(12,2) DEFAULT 0;
ALTER TABLE buspur ADD COLUMN supplyid integer;
ALTER TABLE defsupply ADD COLUMN balance numeric(14,2) DEFAULT 0;
ALTER TABLE busorder ADD COLUMN custid integer;
ALTER TABLE defcustom ADD COLUMN balance numeric(14,2) DEFAULT 0;
-- The BI figures per store.
CREATE TABLE rptbishop (cid integer NOT NULL, storeid integer NOT NULL, qty numeric(14,2), wayqty numeric(14,2),
  outqty numeric(14,2), inittime timestamp DEFAULT localtimestamp(0));

-- 重算在单: what unsubmitted transfers take out of each store.
CREATE FUNCTION accstock_qtyout(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE defstock t SET outqty = 0 FROM defstore s WHERE s.id = t.storeid AND s.cid = p1;
  INSERT INTO defstock(storeid, skuid, outqty)
    SELECT d.storeid, d.skuid, sum(d.qty) FROM bustrandt d JOIN bustran m ON m.id = d.masterid
      WHERE m.cid = p1 AND m.status = 1 GROUP BY d.storeid, d.skuid
    ON CONFLICT (storeid, skuid) DO UPDATE SET outqty = excluded.outqty;
END $$;

-- 重算在途: what submitted transfers bring to each store.
CREATE FUNCTION accstock_qtyin(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE defstock t SET wayqty = 0 FROM defstore s WHERE s.id = t.storeid AND s.cid = p1;
  INSERT INTO defstock(storeid, skuid, wayqty)
    SELECT m.storeid, d.skuid, sum(d.qty) FROM bustrandt d JOIN bustran m ON m.id = d.masterid
      WHERE m.cid = p1 AND m.status = 2 GROUP BY m.storeid, d.skuid
    ON CONFLICT (storeid, skuid) DO UPDATE SET wayqty = excluded.wayqty;
END $$;

-- 重算库存: submitted purchases in, less submitted transfers out and paid retail bills.
CREATE FUNCTION accstock_reset(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE defstock t SET qty = 0 FROM defstore s WHERE s.id = t.storeid AND s.cid = p1;
  INSERT INTO defstock(storeid, skuid, qty)
    SELECT storeid, skuid, sum(qty) FROM (
      SELECT m.storeid, d.skuid, d.qty FROM buspurdt d JOIN buspur m ON m.id = d.masterid WHERE m.cid = p1 AND m.status = 2
      UNION ALL SELECT d.storeid, d.skuid, -d.qty FROM bustrandt d JOIN bustran m ON m.id = d.masterid WHERE m.cid = p1 AND m.status = 2
      UNION ALL SELECT r.storeid, d.skuid, -d.qty FROM tmpretaildt d JOIN tmpretail r ON r.id = d.masterid WHERE r.cid = p1 AND r.status = 2
    ) x GROUP BY storeid, skuid
    ON CONFLICT (storeid, skuid) DO UPDATE SET qty = excluded.qty;
END $$;

-- 重算BI: the store totals of the stock.
CREATE FUNCTION rptbishop_init(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  DELETE FROM rptbishop WHERE cid = p1;
  INSERT INTO rptbishop(cid, storeid, qty, wayqty, outqty)
    SELECT p1, t.storeid, sum(t.qty), sum(t.wayqty), sum(t.outqty) FROM defstock t JOIN defstore s ON s.id = t.storeid
      WHERE s.cid = p1 GROUP BY t.storeid;
END $$;

-- 重算经销商余额: what the customer's orders come to.
CREATE FUNCTION imp_accbuyersum(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE defcustom c SET balance = coalesce((SELECT sum(d.qty * d.dprice) FROM busorderdtrat d JOIN busorder m ON m.id = d.masterid
    WHERE m.custid = c.id), 0) WHERE c.cid = p1;
END $$;

-- 重算供应商余额: what the submitted purchases from the supplier come to.
CREATE FUNCTION imp_accprovidesum(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE defsupply s SET balance = coalesce((SELECT sum(d.qty * coalesce(d.fprice, m.fprice)) FROM buspurdt d JOIN buspur m ON m.id = d.masterid
    WHERE m.supplyid = s.id AND m.status = 2), 0) WHERE s.cid = p1;
END $$;
