-- Points company 1 of the stand-in server at the outside stand-ins that OutsideHost started: run by
-- stubs/OutsideHost/start.sh with the values the host printed as psql variables. Tokens the client kept are
-- cleared, as each start issues new ones.
UPDATE sysparm SET parmvalue = CASE parmcode WHEN 3401 THEN :'qkappid' WHEN 3402 THEN :'qksecret'
    WHEN 3408 THEN coalesce(nullif(parmvalue, ''), '001') WHEN 3330 THEN :'u8url' WHEN 3600 THEN :'wxappid'
    WHEN 3601 THEN :'wxsecret' WHEN 6014 THEN :'ymurl' WHEN 6015 THEN :'ymappid' WHEN 6016 THEN :'ymkey'
    WHEN 3350 THEN :'ytzurl' WHEN 3351 THEN :'ytzkey' WHEN 4800 THEN :'wxminiappid' WHEN 4801 THEN :'wxminisecret'
    WHEN 4804 THEN :'wxurl' WHEN 6010 THEN :'aipkey' WHEN 6011 THEN :'aipsecret' ELSE '' END
 WHERE cid = 1 AND parmcode IN (3401, 3402, 3403, 3404, 3408, 3330, 3350, 3351, 3600, 3601, 3602, 3603, 6014, 6015, 6016, 6017, 6018,
   4800, 4801, 4802, 4803, 4804, 6010, 6011, 6012, 6013);
UPDATE crmconfig SET corpid = :'wwcorpid', secret = CASE kind WHEN 1 THEN :'wwsecret1' ELSE :'wwsecret2' END, token = '', expires = ''
 WHERE cid = 1 AND kind IN (1, 2);
UPDATE ecparm SET url = :'gyurl', appkey = :'gyappkey', sessionkey = :'gysession', appsecret = :'gysecret' WHERE cid = 1;
DELETE FROM yzapi WHERE cid = 1;
INSERT INTO yzapi(id, cid, appid, url, pkey) VALUES (1, 1, :'yzappid', :'yzurl', :'yzkey');
-- 银联商务 (PosUmsPay): address, app id and key.
UPDATE sysparm SET parmvalue = CASE parmcode WHEN 3024 THEN :'umsurl' WHEN 3025 THEN :'umsappid' ELSE :'umskey' END
 WHERE cid = 1 AND parmcode IN (3024, 3025, 3026);
UPDATE sysparm SET parmvalue = CASE parmcode WHEN 3455 THEN :'ybsurl' WHEN 3456 THEN :'ybskey' ELSE :'ybssecret' END
 WHERE cid = 1 AND parmcode IN (3455, 3456, 3457);
