-- The store's own stored-value card: POS pay type 储值卡 (CLASSEX PosCard). The card window's 校验 asks
-- PosCardChkById whether the card may pay (answer "有效,number,balance,ratio" or the reason it may not);
-- the client charges nothing itself (PosCard.GetVerify), so the bill's save (PosPay_Save writing
-- TMPRETAILPAY) takes a card payment off the card's balance, and puts it back when a payment row goes.
-- Flag 3972 (储值卡密码): the client asks for the card's password and the check compares it.

INSERT INTO defpaytype(id, cid, paytype, payname, ab, classex, sortid) VALUES (6, 1, '06', '储值卡', 'F7', 'PosCard', 6);
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES (1, 3972, '储值卡密码验证', '0', 0);

-- DOCNO the card number, AMOUNT its balance, CARDPSWD the password as Func.Encrypt writes it (ChangePswd
-- sets it), MOBIL the holder's mobile, STATUS 1 in use, 0 stopped; PAYTYPEID the pay type it pays as.
CREATE TABLE defcard (id integer PRIMARY KEY, cid integer NOT NULL, docno varchar(30) NOT NULL, paytypeid integer REFERENCES defpaytype(id),
  amount numeric(14,2) DEFAULT 0, cardpswd varchar(64) DEFAULT '', mobil varchar(20) DEFAULT '', status integer DEFAULT 1,
  UNIQUE (cid, docno));

-- Check of a card (p1 user, p2 number, p3 encrypted password, p4 pay type, p5 the bill): unknown or of
-- another pay type, stopped, wrong password (flag 3972 on) and, on a sale, no balance are refused.
CREATE FUNCTION poscardchkbyid(p1 integer, p2 text, p3 text, p4 integer, p5 integer, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_card defcard; v_cid integer := (SELECT cid FROM sysuser WHERE id = p1);
BEGIN
  SELECT * INTO v_card FROM defcard WHERE cid = v_cid AND docno = upper(trim(p2)) AND paytypeid = p4;
  IF v_card.id IS NULL THEN r_out := '无效：卡号 ' || p2 || ' 不存在';
  ELSIF v_card.status <> 1 THEN r_out := '无效：卡已停用';
  ELSIF (SELECT parmvalue FROM sysparm WHERE cid = v_cid AND parmcode = 3972) = '1'
    AND coalesce(v_card.cardpswd, '') <> coalesce(p3, '') THEN r_out := '无效：密码错误';
  ELSIF v_card.amount <= 0 AND coalesce((SELECT famount FROM tmpretail WHERE id = p5), 0) >= 0 THEN r_out := '无效：余额不足';
  ELSE r_out := '有效,' || v_card.docno || ',' || v_card.amount || ',100';
  END IF;
END $$;

-- A card payment saved on a bill is taken off the card (refused if that leaves it below zero: spent
-- elsewhere since the check); a deleted one is put back.
CREATE FUNCTION tmpretailpay_card() RETURNS trigger LANGUAGE plpgsql AS $$
DECLARE v_left numeric;
BEGIN
  IF TG_OP = 'DELETE' THEN
    UPDATE defcard c SET amount = c.amount + OLD.amount FROM tmpretail r
      WHERE r.id = OLD.masterid AND c.cid = r.cid AND c.docno = OLD.docno AND c.paytypeid = OLD.paytypeid;
    RETURN OLD;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM defpaytype WHERE id = NEW.paytypeid AND classex = 'PosCard') THEN RETURN NEW; END IF;
  UPDATE defcard c SET amount = c.amount - NEW.amount FROM tmpretail r
    WHERE r.id = NEW.masterid AND c.cid = r.cid AND c.docno = NEW.docno AND c.paytypeid = NEW.paytypeid AND c.status = 1
    RETURNING c.amount INTO v_left;
  IF v_left IS NULL THEN PERFORM geterr('储值卡 ' || NEW.docno || ' 不存在或已停用！'); END IF;
  IF v_left < 0 THEN PERFORM geterr('储值卡 ' || NEW.docno || ' 余额不足！'); END IF;
  RETURN NEW;
END $$;
CREATE TRIGGER tmpretailpay_card AFTER INSERT OR DELETE ON tmpretailpay FOR EACH ROW EXECUTE FUNCTION tmpretailpay_card();

-- ---------------------------------------------------------------- seed
-- Password of C0001: 123456 (encrypted as the seeded user's).
INSERT INTO defcard(id, cid, docno, paytypeid, amount, cardpswd, mobil, status) VALUES
  (1, 1, 'C0001', 6, 300, 'C2B81F0E4415CD1A22E0E90D77D53506', '13800000001', 1),
  (2, 1, 'C0002', 6, 20, '', '13800000002', 1),
  (3, 1, 'C0003', 6, 500, '', '13800000003', 0);
