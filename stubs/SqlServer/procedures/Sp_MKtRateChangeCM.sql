-- SQL Server stand-in procedure: market rates of the settlement's trades. SELECT: a status (none when the settlement has no trades of the company; 1 none on the day, 3 none of the instruments, else 0), then the day's trades of the instruments (@product, a list); UPDATE: writes the rates and values of the XML rows (@ALLMKTRATEDATE) and reports the rows changed.
CREATE TEMP TABLE tmp_day AS SELECT * FROM Trans_CMCustomerTrades
WHERE CustomerTrades_CompanyID = @Companyid AND CustomerTrades_Segment = @segment AND CustomerTrades_SettlementNumber = @SettNo AND CustomerTrades_SettlementType = @SettType
  AND (@TYPE = 'SELECT' OR @TYPE IS NULL);
SELECT CASE WHEN sum(substr(CustomerTrades_TradeDate, 1, 10) = substr(@date, 1, 10)) = 0 THEN 1
  WHEN sum(substr(CustomerTrades_TradeDate, 1, 10) = substr(@date, 1, 10) AND instr(',' || replace(@product, ' ', '') || ',', ',' || CustomerTrades_ProductSeriesID || ',') > 0) = 0 THEN 3 ELSE 0 END AS status
FROM tmp_day HAVING count(*) > 0;
SELECT CustomerTrades_ID AS CustTransactionID, CustomerTrades_ExchangeTradeID AS ExchangeTradesID, CustomerTrades_CustomerID AS ClientID, CustomerTrades_ProductSeriesID AS Instrument,
  CustomerTrades_UnitPriceQuantity AS UnitPriceQuantity, CustomerTrades_MarketRate AS UnitPric, CustomerTrades_MarketValue AS MarketValue
FROM tmp_day WHERE substr(CustomerTrades_TradeDate, 1, 10) = substr(@date, 1, 10)
  AND instr(',' || replace(@product, ' ', '') || ',', ',' || CustomerTrades_ProductSeriesID || ',') > 0 ORDER BY CustomerTrades_ID;
DROP TABLE tmp_day;
SET NOCOUNT ON;
CREATE TEMP TABLE tmp_rates (CustTransactionID int, MktRate decimal(18,4), MktValue decimal(18,4), Quantity decimal(18,4), ExchangeTradesID int);
XML INSERT tmp_rates FROM @ALLMKTRATEDATE;
SET NOCOUNT OFF;
UPDATE Trans_CMCustomerTrades SET CustomerTrades_MarketRate = (SELECT MktRate FROM tmp_rates WHERE CustTransactionID = CustomerTrades_ID),
  CustomerTrades_MarketValue = (SELECT MktValue FROM tmp_rates WHERE CustTransactionID = CustomerTrades_ID)
WHERE @TYPE = 'UPDATE' AND CustomerTrades_CompanyID = @Companyid AND CustomerTrades_Segment = @segment
  AND EXISTS (SELECT 1 FROM tmp_rates WHERE CustTransactionID = CustomerTrades_ID AND (MktRate IS NOT CustomerTrades_MarketRate OR MktValue IS NOT CustomerTrades_MarketValue));
DROP TABLE tmp_rates;
