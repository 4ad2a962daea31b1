-- UHF RFID reader: with a user's setting 6032 on, RFID扫描 on a document (RFID_SCAN ->
-- RFID_SCAN_new) and RFID退货 on a till bill (RFID_RET) read the tags through the serial-port reader
-- (RfidBox2 over stubs/ReaderAPI) on the user's port 6033, asked once. Tags whose EPC decodes to
-- 1A000001 / 1A000002 are unique codes of two SKUs.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 6032, 'RFID新设备(串口读卡器)', '0', 1), (1, 6033, 'RFID新设备COM端口', '', 1);
INSERT INTO defmastercode(id, cid, skuid, mastercode, mastercode2) VALUES
  (2591, 1, 101, '1A000001', ''), (2592, 1, 102, '1A000002', '');
