-- Menu entries for jobs of the client that no other seed row reaches (issue 16).

-- ---------------------------------------------------------------- a user's grants
-- 用户 (module 10221, list of table 530; Search + Update); its edit form's 其他 menu has 授权, as the
-- role's has, whose Process Permis opens the user's own grants (with those of the user's roles).
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (10221, 1021, 'SYSUSER', '用户', 'table', 4, '100020121', 2, '', 530, 21);
UPDATE systable SET actiontype = 17 WHERE id = 530;
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (53004, 530, 'PERMIS', '授权', '', 4, 64, 2, 1, '授权', 0, 4, 'Permis');
