-- SQL Server stand-in procedure: processes the spot trades of the settlement between the dates (clients 'ALL' or a quoted list, instruments 'ALL' or a list): trades of clients with brokerage set get a contract note per client and day; gives STATUS (1 processed, 2 nothing to process), then the clients without brokerage.
CREATE TEMP TABLE tmp_trades AS SELECT COMCustomerTrades_ID AS ID, COMCustomerTrades_CustomerID AS ClientID, COMCustomerTrades_TradeDate AS TradeDate FROM Trans_COMCustomerTrades
WHERE COMCustomerTrades_Companyid = @companyid AND COMCustomerTrades_ExchangeSegment = @trades_segment
  AND COMCustomerTrades_SettlementNumber = substr(@trades_settlementno, 1, 7) AND COMCustomerTrades_SettlementType = substr(@trades_settlementno, 8, 1)
  AND COMCustomerTrades_TradeDate BETWEEN @fromdate AND @todate
  AND (@ClientsID = 'ALL' OR instr(',' || replace(replace(@ClientsID, '''', ''), ' ', '') || ',', ',' || COMCustomerTrades_CustomerID || ',') > 0)
  AND (@Instrument = 'ALL' OR instr(',' || replace(@Instrument, ' ', '') || ',', ',' || COMCustomerTrades_ProductSeriesID || ',') > 0);
UPDATE Trans_COMCustomerTrades SET COMCustomerTrades_CONTRACTNOTENUMBER = 'CN-' || COMCustomerTrades_CustomerID || '-' || replace(substr(COMCustomerTrades_TradeDate, 1, 10), '-', '')
WHERE COMCustomerTrades_ID IN (SELECT ID FROM tmp_trades WHERE ClientID IN (SELECT SpotBrokerage_CustomerID FROM Config_SpotBrokerage WHERE SpotBrokerage_CompanyID = @companyid));
SELECT CASE WHEN count(*) > 0 THEN 1 ELSE 2 END AS STATUS FROM tmp_trades;
SELECT DISTINCT ClientID FROM tmp_trades WHERE ClientID NOT IN (SELECT SpotBrokerage_CustomerID FROM Config_SpotBrokerage WHERE SpotBrokerage_CompanyID = @companyid) ORDER BY ClientID;
DROP TABLE tmp_trades;
