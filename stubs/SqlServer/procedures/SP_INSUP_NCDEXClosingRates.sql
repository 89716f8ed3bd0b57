-- SQL Server stand-in procedure: loads the NCDEX bhav copy (header line, then symbol, expiry
-- date, closing price) and gives the number of rows imported.
CREATE TEMP TABLE tmp_bhav (Symbol, ExpiryDate, ClosePrice);
BULK INSERT tmp_bhav FROM @FilePath WITH (FIRSTROW = 2);
INSERT INTO Trans_NCDEXClosingRates SELECT Symbol, ExpiryDate, ClosePrice, @ExchangeSegmentID, @ModifyUser FROM tmp_bhav;
SELECT count(*) AS Imported FROM tmp_bhav;
DROP TABLE tmp_bhav;
