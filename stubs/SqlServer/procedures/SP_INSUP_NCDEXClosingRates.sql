-- SQL Server stand-in procedure: loads the NCDEX bhav copy (symbol, expiry date, closing price;
-- the CSV choice, @ddlfile 1, has a header line, the file made from the XLS choice has none) and
-- gives the number of rows imported, no row when none was.
CREATE TEMP TABLE tmp_bhav (Symbol, ExpiryDate, ClosePrice);
BULK INSERT tmp_bhav FROM @FilePath;
DELETE FROM tmp_bhav WHERE @ddlfile = '1' AND rowid = (SELECT min(rowid) FROM tmp_bhav);
INSERT INTO Trans_NCDEXClosingRates SELECT Symbol, ExpiryDate, ClosePrice, @ExchangeSegmentID, @ModifyUser FROM tmp_bhav;
SELECT Imported FROM (SELECT count(*) AS Imported FROM tmp_bhav) WHERE Imported > 0;
DROP TABLE tmp_bhav;
