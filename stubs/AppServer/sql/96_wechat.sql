-- WeChat official account: the account's parameters 3600-3603 (appid, secret, cached token and its
-- expiry; WXHelper reads them by position), the token store (SysParm_SetWX) and the image and article
-- materials that 获取素材 (Builder.MaterialToken) copies from the WeChat API. Loaded after schema.sql and seed.sql.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue) VALUES
  (1, 3600, '公众号AppId', ''), (1, 3601, '公众号AppSecret', ''), (1, 3602, '公众号令牌', ''), (1, 3603, '令牌过期时间', '');

CREATE FUNCTION sysparm_setwx(p1 integer, p2 text, p3 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE sysparm SET parmvalue = CASE parmcode WHEN 3602 THEN p2 ELSE p3 END WHERE cid = p1 AND parmcode IN (3602, 3603);
END $$;

CREATE TABLE wximage (id serial PRIMARY KEY, cid integer NOT NULL, media_id varchar(100) NOT NULL, name varchar(200),
  url varchar(500), update_time timestamp, UNIQUE (cid, media_id));
CREATE TABLE wxnews (id serial PRIMARY KEY, cid integer NOT NULL, media_id varchar(100) NOT NULL, title varchar(200),
  url varchar(500), update_time timestamp, UNIQUE (cid, media_id));

-- One material (cid, media_id, name/title, url, time); a material already there is updated.
CREATE FUNCTION wximage_add(p1 integer, p2 text, p3 text, p4 text, p5 timestamp) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO wximage(cid, media_id, name, url, update_time) VALUES (p1, p2, p3, p4, p5)
  ON CONFLICT (cid, media_id) DO UPDATE SET name = excluded.name, url = excluded.url, update_time = excluded.update_time;
END $$;
CREATE FUNCTION wxnews_add(p1 integer, p2 text, p3 text, p4 text, p5 timestamp) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO wxnews(cid, media_id, title, url, update_time) VALUES (p1, p2, p3, p4, p5)
  ON CONFLICT (cid, media_id) DO UPDATE SET title = excluded.title, url = excluded.url, update_time = excluded.update_time;
END $$;

-- Table 1841 WXIMAGE: the image list; its 其他 menu has 获取素材 (Process MaterialToken(), ControlText 1: images).
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (1841, 'WXIMAGE', '微信图片素材', 'WXIMAGE', 184102, 1, 184104, 0, 'UPDATE_TIME DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process, controltext) VALUES
  (184101, 1841, 'ID',          '编号',     'WXIMAGE.ID',          0,  1,  2, 1, '编号', 60, 1, '', ''),
  (184102, 1841, 'NAME',        '名称',     'WXIMAGE.NAME',        48, 2,  2, 1, '名称', 160, 2, '', ''),
  (184103, 1841, 'MEDIA_ID',    '素材ID',   'WXIMAGE.MEDIA_ID',    48, 2,  2, 1, '素材ID', 200, 3, '', ''),
  (184104, 1841, 'UPDATE_TIME', '更新时间', 'WXIMAGE.UPDATE_TIME', 48, 2,  2, 1, '更新时间', 130, 4, '', ''),
  (184105, 1841, 'GETMAT',      '获取素材', 'WXIMAGE.GETMAT',      16, 64, 2, 1, '获取素材', 80, 5, 'MaterialToken()', '1');
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (10218, 1021, 'WXIMAGE', '微信图片素材', 'table', 4, '100020110', 2, '', 1841, 10);
