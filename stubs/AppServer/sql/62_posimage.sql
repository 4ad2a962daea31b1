-- POS side windows of the main window: the style's picture (PosImage/PosImages ask
-- GetStyleImage for it) and where the windows float (system parameter 3135, "x,y,w,h").
-- A style's picture is kept as the picture columns keep it (Images.cs: IMAGE1 the original file name,
-- IMAGE1_PATH the file stored on the server under \<company>\<table>\), served by the file GET.
ALTER TABLE defstyle ADD COLUMN image1 varchar(100), ADD COLUMN image1_path varchar(200);

INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES (1, 3135, '商品图片窗口位置', '120,80,360,320', 0);

-- The stored picture of style p2 (its code, or its id) in company p1; empty when it has none.
CREATE FUNCTION getstyleimage(p1 integer, p2 text, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT coalesce(max(s.image1_path), '') INTO r_out FROM defstyle s
    WHERE s.cid = p1 AND (s.style = p2 OR s.id::text = p2) AND s.isdel = 0;
END $$;
