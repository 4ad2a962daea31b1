-- Captions of edit forms and search panels: every column that an insert or edit form or a search
-- panel shows (PermisType InsertDisp 1, ModifyDisp 4, SearchDisp 64), buttons aside, carries PropType
-- LabelShow (4), as the real server's metadata does; PanelEx gives a caption its width (LabelWidth, percent of
-- the panel: 30 by default, schema.sql) only then. The file is named to load after the other seed files, so it
-- covers the columns they seed.
UPDATE syscolumn SET proptype = proptype | 4 WHERE permistype & (1 | 4 | 64) <> 0 AND controltype <> 4;
