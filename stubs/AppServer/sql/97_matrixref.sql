-- 全矩阵 (MatrixRef) on the 采购明细 page of a purchase that references a customer's order
-- (订货单 BUSBESPEAK, BESPEAKID) for a customer (BUYERID): per style and colour of the order the sizes
-- to take (分配, the purchase's lines), left (未配), ordered (订货), in the order's store (可配) and taken
-- (已配); its tool bar sums the order, the purchase and what the customer may still take.

-- Size groups as the client reads them (name, code, void flag); a style's size group.
CREATE VIEW defsizeg AS SELECT g.id, g.cid, g.name AS sizegname, lpad(g.id::text, 2, '0') AS sizegcode, 0 AS isdel FROM defsizegroup g;
ALTER TABLE defstyle ADD COLUMN sizegid integer REFERENCES defsizegroup(id);
UPDATE defstyle s SET sizegid = (SELECT max(z.sizegid) FROM defsku k JOIN defsize z ON z.id = k.sizeid WHERE k.styleid = s.id);
CREATE OR REPLACE VIEW defskuview AS
  SELECT k.id, k.cid, k.sku, k.styleid, s.style, s.stylename, k.rprice, k.sndays,
    k.clrid, c.clr, c.clrname, k.sizeid, z.sizename, z.sizecol, z.sizegid,
    s.stylename || coalesce(' ' || c.clrname, '') || coalesce(' ' || z.sizename, '') skuname, g.name AS sizegname, s.isdel, k.skuout
  FROM defsku k JOIN defstyle s ON s.id = k.styleid LEFT JOIN defclr c ON c.id = k.clrid LEFT JOIN defsize z ON z.id = k.sizeid
    LEFT JOIN defsizegroup g ON g.id = z.sizegid;

-- Oracle's wm_concat: the values joined by commas.
CREATE FUNCTION wm_concat_add(s text, v text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN v IS NULL THEN s WHEN s IS NULL THEN v ELSE s || ',' || v END $$;
CREATE AGGREGATE wm_concat(text) (SFUNC = wm_concat_add, STYPE = text);

-- Stock a store can give (QTYCAN: in stock, less what is on its way out, here none).
CREATE VIEW accstock AS SELECT t.storeid, t.skuid, t.qty, t.qty AS qtycan FROM defstock t;

-- Customers with their credit; what a customer may still take is the credit less its open orders.
CREATE TABLE defbuyer (id integer PRIMARY KEY, cid integer NOT NULL, buyer varchar(20), buyername varchar(50), credit numeric(14,2) DEFAULT 0);
CREATE TABLE busbespeak (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), orig integer REFERENCES defstore(id),
  buyerid integer REFERENCES defbuyer(id));
CREATE TABLE busbespeakdt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busbespeak(id),
  skuid integer NOT NULL REFERENCES defsku(id), qty numeric DEFAULT 0, qtyref numeric DEFAULT 0, dprice numeric(12,2), fprice numeric(12,2),
  famount numeric GENERATED ALWAYS AS (qty * fprice) STORED,
  qtyleft numeric GENERATED ALWAYS AS (qty - qtyref) STORED,
  famountleft numeric GENERATED ALWAYS AS ((qty - qtyref) * fprice) STORED);
CREATE VIEW accbuyerview AS
  SELECT b.id, b.cid, b.buyername, b.credit - coalesce((SELECT sum(d.famountleft) FROM busbespeak o JOIN busbespeakdt d ON d.masterid = o.id
    WHERE o.buyerid = b.id), 0) AS tmpcantake
  FROM defbuyer b;
INSERT INTO defbuyer(id, cid, buyer, buyername, credit) VALUES (1, 1, 'K001', '华东客户', 5000);
-- Order DH0001 from the main warehouse: white S2601 S/M and black S2601 S, grey S2602 M.
INSERT INTO busbespeak(id, cid, billno, orig, buyerid) VALUES (1, 1, 'DH0001', 3, 1);
INSERT INTO busbespeakdt(id, cid, masterid, skuid, qty, qtyref, dprice, fprice) VALUES
  (1, 1, 1, 101, 10, 2, 99, 50), (2, 1, 1, 102, 5, 0, 99, 50), (3, 1, 1, 104, 6, 1, 99, 50), (4, 1, 1, 111, 4, 0, 199, 120);

-- The purchase names the order (BESPEAKID) and its customer (BUYERID); its lines' amount. Purchase
-- CG0005 takes in order DH0001.
ALTER TABLE buspur ADD COLUMN bespeakid integer REFERENCES busbespeak(id);
ALTER TABLE buspur ADD COLUMN buyerid integer REFERENCES defbuyer(id);
ALTER TABLE buspurdt ADD COLUMN amount numeric GENERATED ALWAYS AS (qty * fprice) STORED;
INSERT INTO buspur(id, cid, billno, storeid, bespeakid, buyerid) VALUES (5, 1, 'CG0005', 3, 1, 1);
