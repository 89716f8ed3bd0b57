-- SQL Server stand-in procedure: the company's trades of the segment and settlement on the day for the chosen clients (a quoted list or ALL) and instruments (a list or ALL).
SELECT COMCustomerTrades_ID AS TradeID, COMCustomerTrades_CustomerID AS ClientID, COMCustomerTrades_ProductSeriesID AS Instrument, COMCustomerTrades_CONTRACTNOTENUMBER AS ContractNote
FROM Trans_COMCustomerTrades
WHERE COMCustomerTrades_Companyid = @Companyid AND COMCustomerTrades_ExchangeSegment = @trades_segment AND COMCustomerTrades_SettlementNumber = @trades_settlementno
  AND substr(COMCustomerTrades_TradeDate, 1, 10) = substr(@tradedate, 1, 10)
  AND (@ClientsID = 'ALL' OR instr(',' || replace(replace(@ClientsID, '''', ''), ' ', '') || ',', ',' || COMCustomerTrades_CustomerID || ',') > 0)
  AND (ifnull(@Instrument, 'ALL') = 'ALL' OR instr(',' || replace(@Instrument, ' ', '') || ',', ',' || COMCustomerTrades_ProductSeriesID || ',') > 0)
ORDER BY COMCustomerTrades_ID;
