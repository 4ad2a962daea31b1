-- Matrix, scan and RFID jobs: styles, colours, sizes and their SKUs, unique codes of a
-- purchase document, the RFID reader's address setting (6030) and the procedures these panels call.

-- ---------------------------------------------------------------- per-user parameters by parameter row
-- The client keeps a user's own value of a parameter by the parameter's row id (parmid) and reads
-- it with "sysparmuser a, sysparm b where a.parmid=b.id" (Builder RFID_IP); the code is filled in
-- from that row so sysparm_get/getuservars see the same value.
ALTER TABLE sysparmuser ADD COLUMN IF NOT EXISTS id integer;
ALTER TABLE sysparmuser ADD COLUMN IF NOT EXISTS cid integer;
ALTER TABLE sysparmuser ADD COLUMN IF NOT EXISTS parmid integer;

CREATE OR REPLACE FUNCTION sysparmuser_fill() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  IF NEW.parmcode IS NULL AND NEW.parmid IS NOT NULL THEN
    SELECT s.parmcode INTO NEW.parmcode FROM sysparm s WHERE s.id = NEW.parmid;
  ELSIF NEW.parmid IS NULL THEN
    SELECT s.id INTO NEW.parmid FROM sysparm s JOIN sysuser u ON u.cid = s.cid
      WHERE u.id = NEW.userid AND s.parmcode = NEW.parmcode;
  END IF;
  RETURN NEW;
END $$;
DROP TRIGGER IF EXISTS sysparmuser_fill ON sysparmuser;
CREATE TRIGGER sysparmuser_fill BEFORE INSERT OR UPDATE ON sysparmuser FOR EACH ROW EXECUTE FUNCTION sysparmuser_fill();

-- 6030 network RFID reader address (set per user; none for the company), 4135 unique codes carry a
-- linked code.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 6030, 'RFID设备扫描地址', '', 1),
  (1, 4135, '唯一码关联码', '1', 0);

-- ---------------------------------------------------------------- styles, colours, sizes, SKUs
-- defstyle/defsku/defskuview come from 60_pos.sql, defsize (S/M/L = 11..13) from 30_print.sql; the
-- matrix adds each SKU's colour and size.
CREATE TABLE defclr (id integer PRIMARY KEY, cid integer NOT NULL, clr varchar(20) NOT NULL, clrname varchar(50));
ALTER TABLE defsku ADD COLUMN IF NOT EXISTS clrid integer REFERENCES defclr(id);
ALTER TABLE defsku ADD COLUMN IF NOT EXISTS sizeid integer REFERENCES defsize(id);
CREATE OR REPLACE VIEW defskuview AS
  SELECT k.id, k.cid, k.sku, k.styleid, s.style, s.stylename, k.rprice, k.sndays,
    k.clrid, c.clr, c.clrname, k.sizeid, z.sizename, z.sizecol, z.sizegid,
    s.stylename || coalesce(' ' || c.clrname, '') || coalesce(' ' || z.sizename, '') skuname
  FROM defsku k JOIN defstyle s ON s.id = k.styleid LEFT JOIN defclr c ON c.id = k.clrid LEFT JOIN defsize z ON z.id = k.sizeid;

INSERT INTO defclr(id, cid, clr, clrname) VALUES (1, 1, '01', '白色'), (2, 1, '02', '黑色'), (3, 1, '03', '灰色');
INSERT INTO defstyle(id, cid, style, stylename) VALUES (11, 1, 'S2601', '圆领T恤'), (12, 1, 'S2602', '休闲长裤');
-- Style S2601 in white and black, S2602 in black and grey, each in S/M/L: SKU ids 101..112.
INSERT INTO defsku(id, cid, styleid, clrid, sizeid, sku, rprice)
  SELECT 100 + row_number() OVER (ORDER BY s.id, c.id, z.id), 1, s.id, c.id, z.id, s.style || '-' || c.clr || '-' || z.sizename,
    CASE s.id WHEN 11 THEN 99 ELSE 199 END
  FROM defstyle s JOIN defclr c ON (s.id = 11 AND c.id IN (1, 2)) OR (s.id = 12 AND c.id IN (2, 3)), defsize z
  WHERE z.sizegid = 1;

-- ---------------------------------------------------------------- unique codes
-- Issued unique codes of each SKU with their linked code (MasterCode2), and the codes already
-- booked on a document.
CREATE TABLE defmastercode (id integer PRIMARY KEY, cid integer NOT NULL, skuid integer NOT NULL REFERENCES defsku(id),
  mastercode varchar(50) NOT NULL UNIQUE, mastercode2 varchar(50) DEFAULT '');
INSERT INTO defmastercode(id, cid, skuid, mastercode, mastercode2) VALUES
  (1, 1, 101, 'U0001', 'L0001'), (2, 1, 101, 'U0002', 'L0002'), (3, 1, 101, 'U0003', 'L0003'), (4, 1, 102, 'U0101', 'L0101');

-- Linked code of a unique code of the SKU; empty when the code is not one of that SKU's.
CREATE FUNCTION getmastercode2(p1 text, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT m.mastercode2 INTO r_out FROM defmastercode m WHERE upper(m.mastercode) = upper(trim(p1)) AND m.skuid = p2;
END $$;
