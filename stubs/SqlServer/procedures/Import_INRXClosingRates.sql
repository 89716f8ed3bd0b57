-- SQL Server stand-in procedure: loads the INRX closing rates (header line, then product name,
-- closing rate) of the known products; gives the message, then the products it does not know.
CREATE TEMP TABLE tmp_inrx (ProductName, ClosingRate);
BULK INSERT tmp_inrx FROM @FilePath WITH (FIRSTROW = 2);
INSERT INTO Trans_INRXClosingRates SELECT p.Products_ID, t.ClosingRate, @ModifyUser FROM tmp_inrx t JOIN Master_Products p ON p.Products_Name = t.ProductName;
SELECT (SELECT count(*) FROM tmp_inrx t JOIN Master_Products p ON p.Products_Name = t.ProductName) || ' Closing Rates Imported' AS Message;
SELECT ProductName AS Product FROM tmp_inrx WHERE ProductName NOT IN (SELECT Products_Name FROM Master_Products);
DROP TABLE tmp_inrx;
