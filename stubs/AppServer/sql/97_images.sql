-- Pictures of a purchase: the purchase's edit form (table 9001, module 147) has the page 图片,
-- a sub-table whose filter /*Images*/ names the client's picture page. Its table BUSPURIMG (9175) keeps a
-- picture as the picture columns keep it (IMAGE1 the original file name, IMAGE1_PATH the file stored on
-- the server under \<company>\<table>\, its thumbnail of IMAGE1's Precision pixels in the 0 folder next
-- to it), in the order SORTID, with the colour (CLRID) it is bound to.
CREATE TABLE buspurimg (id integer PRIMARY KEY, masterid integer NOT NULL REFERENCES buspur(id),
  clrid integer REFERENCES defclr(id), image1 varchar(200), image1_path varchar(200), sortid integer DEFAULT 0);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9175, 'BUSPURIMG', '采购图片', 'BUSPURIMG', 917504, 57, 917505, 1, 'SORTID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, cascadefilter, "precision") VALUES
  (917501, 9175, 'ID',       '编号', 'BUSPURIMG.ID',       0,  1, 2, 1, '编号', 60, 1, '', 0),
  (917502, 9175, 'MASTERID', '主表', 'BUSPURIMG.MASTERID', 0,  1, 2, 1, '主表', 60, 2, '', 0),
  (917503, 9175, 'CLRID',    '颜色', 'BUSPURIMG.CLRID',    95, 2, 2, 1, '颜色', 80, 3, '', 0),
  (917504, 9175, 'IMAGE1',   '图片', 'BUSPURIMG.IMAGE1',   95, 2, 2, 1, '图片', 150, 4, '图片文件|*.jpg;*.jpeg;*.png;*.bmp', 150),
  (917505, 9175, 'SORTID',   '顺序', 'BUSPURIMG.SORTID',   0,  1, 2, 1, '顺序', 60, 5, '', 0);
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, filter, sortid) VALUES
  (9175, 9001, 9175, '图片', 917502, 'BUSPURIMG.MASTERID', '/*Images*/', 3);

-- The pictures of record p2 in picture table p1, in their order: ID, IMAGE1, IMAGE1_PATH, IMAGE1_FILE (the
-- file shown: the thumbnail when the table's IMAGE1 has a thumbnail size), CLRNAME.
CREATE FUNCTION images_get(p1 numeric, p2 numeric, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE
  t text := (SELECT realtable FROM systable WHERE id = p1);
  mini boolean := (SELECT "precision" > 0 FROM syscolumn WHERE tableid = p1 AND columnname = 'IMAGE1');
BEGIN
  OPEN r_out1 FOR EXECUTE format('SELECT i.id, i.image1, i.image1_path, CASE WHEN $2 THEN regexp_replace(i.image1_path, ''([^\\]+)$'', ''0\\\1'')'
    || ' ELSE i.image1_path END AS image1_file, c.clrname FROM %s i LEFT JOIN defclr c ON c.id = i.clrid WHERE i.masterid = $1 ORDER BY i.sortid, i.id', t)
    USING p2, coalesce(mini, false);
END $$;

-- The colours a picture of record p2 may be bound to: those of the styles on the record's lines (the
-- lines table of the master table that has picture table p1 as its sub-table).
CREATE FUNCTION images_getclr(p1 numeric, p2 numeric, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE t text := (SELECT m.realtable FROM syssubtable s JOIN systable m ON m.id = s.masterid WHERE s.tableid = p1 LIMIT 1);
BEGIN
  OPEN r_out1 FOR EXECUTE format('SELECT c.id, c.clrname FROM defclr c WHERE EXISTS (SELECT 1 FROM defsku k WHERE k.clrid = c.id AND k.styleid IN'
    || ' (SELECT s.styleid FROM %sdt d JOIN defsku s ON s.id = d.skuid WHERE d.masterid = $1)) ORDER BY c.clr', t) USING p2;
END $$;

-- A picture uploaded for record p2 of picture table p1 (p3 the file's name, p4 the stored file) goes last.
CREATE FUNCTION images_insert(p1 numeric, p2 numeric, p3 text, p4 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE t text := (SELECT realtable FROM systable WHERE id = p1);
BEGIN
  EXECUTE format('INSERT INTO %1$s(id, masterid, image1, image1_path, sortid) SELECT $1, $2, $3, $4, coalesce(max(sortid), 0) + 1 FROM %1$s WHERE masterid = $2', t)
    USING get_seq(t), p2, p3, p4;
END $$;

-- Picture p2 of table p1 takes the uploaded file p4 (its name p3).
CREATE FUNCTION images_update(p1 numeric, p2 numeric, p3 text, p4 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  EXECUTE format('UPDATE %s SET image1 = $2, image1_path = $3 WHERE id = $1', (SELECT realtable FROM systable WHERE id = p1)) USING p2, p3, p4;
END $$;

CREATE FUNCTION images_delete(p1 numeric, p2 numeric) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  EXECUTE format('DELETE FROM %s WHERE id = $1', (SELECT realtable FROM systable WHERE id = p1)) USING p2;
END $$;

-- Picture p3 of record p2 changes places with its neighbour p4 places on (-1 the one before, 1 the one
-- after); the first stays first, the last stays last. The record's pictures are then numbered 1, 2, ...
CREATE FUNCTION images_move(p1 numeric, p2 numeric, p3 numeric, p4 numeric) RETURNS void LANGUAGE plpgsql AS $$
DECLARE
  t text := (SELECT realtable FROM systable WHERE id = p1);
  ids integer[];
  k integer;
  d integer := p4;
BEGIN
  EXECUTE format('SELECT array_agg(id ORDER BY sortid, id) FROM %s WHERE masterid = $1', t) INTO ids USING p2;
  k := array_position(ids, p3::integer);
  IF k IS NULL OR k + d < 1 OR k + d > array_length(ids, 1) THEN RETURN; END IF;
  ids[k] := ids[k + d];
  ids[k + d] := p3;
  EXECUTE format('UPDATE %s SET sortid = array_position($2, id) WHERE masterid = $1', t) USING p2, ids;
END $$;

-- Picture p2 of table p1 is bound to colour p3.
CREATE FUNCTION images_setclr(p1 numeric, p2 numeric, p3 numeric) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  EXECUTE format('UPDATE %s SET clrid = $2 WHERE id = $1', (SELECT realtable FROM systable WHERE id = p1)) USING p2, p3;
END $$;
