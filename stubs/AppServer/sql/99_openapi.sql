-- The server's open API (接口测试 - 调用接口, APITest): POST <app>/<name>.ashx with a JSON body is answered by
-- the function ashx_<name>(body) (Program.cs), its JSON text as the reply. ebossapi.ashx takes
-- {"appid": company code, "appkey": the company's key, "method": ..., arguments}.
CREATE FUNCTION ashx_ebossapi(p1 text) RETURNS text LANGUAGE plpgsql AS $$
DECLARE v json := p1::json; v_cid integer; v_rows json;
BEGIN
  SELECT c.id INTO v_cid FROM syscompany c WHERE c.code = v->>'appid' AND c.appkey = coalesce(v->>'appkey', '');
  IF v_cid IS NULL THEN RETURN json_build_object('success', false, 'error', 'appid或appkey错误')::text; END IF;
  -- 数据交换 (APIBUY) sends "api" instead of "method" (sql/A2_trade.sql).
  IF v->>'api' IS NOT NULL THEN RETURN ebossapi_apibuy(v_cid, v); END IF;
  IF v->>'method' = 'eboss.goods.get' THEN
    SELECT coalesce(json_agg(json_build_object('sku', k.sku, 'style', k.style, 'stylename', k.stylename, 'rprice', k.rprice) ORDER BY k.sku), '[]')
      INTO v_rows FROM defskuview k WHERE k.cid = v_cid AND k.sku LIKE coalesce(v->>'code', '') || '%';
  ELSIF v->>'method' = 'eboss.stock.get' THEN
    SELECT coalesce(json_agg(json_build_object('store', s.store, 'sku', k.sku, 'qty', t.qty) ORDER BY s.store, k.sku), '[]')
      INTO v_rows FROM defstock t JOIN defstore s ON s.id = t.storeid JOIN defsku k ON k.id = t.skuid
      WHERE s.cid = v_cid AND s.store LIKE coalesce(v->>'store', '') || '%';
  ELSE
    RETURN json_build_object('success', false, 'error', '不支持的方法 ' || coalesce(v->>'method', ''))::text;
  END IF;
  RETURN json_build_object('success', true, 'data', v_rows)::text;
END $$;
