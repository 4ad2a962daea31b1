-- Points company 1 of the stand-in server at the outside stand-ins that OutsideHost started: run by
-- stubs/OutsideHost/start.sh with the values the host printed as psql variables. Tokens the client kept are
-- cleared, as each start issues new ones.
UPDATE sysparm SET parmvalue = CASE parmcode WHEN 3401 THEN :'qkappid' WHEN 3402 THEN :'qksecret'
    WHEN 3408 THEN coalesce(nullif(parmvalue, ''), '001') WHEN 3330 THEN :'u8url' WHEN 3600 THEN :'wxappid'
    WHEN 3601 THEN :'wxsecret' WHEN 6014 THEN :'ymurl' WHEN 6015 THEN :'ymappid' WHEN 6016 THEN :'ymkey'
    WHEN 3350 THEN :'ytzurl' WHEN 3351 THEN :'ytzkey' ELSE '' END
 WHERE cid = 1 AND parmcode IN (3401, 3402, 3403, 3404, 3408, 3330, 3350, 3351, 3600, 3601, 3602, 3603, 6014, 6015, 6016, 6017, 6018);
UPDATE ecparm SET url = :'gyurl', appkey = :'gyappkey', sessionkey = :'gysession', appsecret = :'gysecret' WHERE cid = 1;
DELETE FROM yzapi WHERE cid = 1;
INSERT INTO yzapi(id, cid, appid, url, pkey) VALUES (1, 1, :'yzappid', :'yzurl', :'yzkey');
UPDATE sysparm SET parmvalue = CASE parmcode WHEN 3455 THEN :'ybsurl' WHEN 3456 THEN :'ybskey' ELSE :'ybssecret' END
 WHERE cid = 1 AND parmcode IN (3455, 3456, 3457);
