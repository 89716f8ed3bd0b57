-- SQL Server stand-in procedure: undoes the processing of the settlement's spot trades between the dates (clients 'ALL' or a quoted list, instruments 'ALL' or a list): their contract notes are cleared.
UPDATE Trans_COMCustomerTrades SET COMCustomerTrades_CONTRACTNOTENUMBER = NULL
WHERE COMCustomerTrades_Companyid = @companyid AND COMCustomerTrades_ExchangeSegment = @trades_segment
  AND COMCustomerTrades_SettlementNumber = substr(@trades_settlementno, 1, 7) AND COMCustomerTrades_SettlementType = substr(@trades_settlementno, 8, 1)
  AND COMCustomerTrades_TradeDate BETWEEN @fromdate AND @todate
  AND (@ClientsID = 'ALL' OR instr(',' || replace(replace(@ClientsID, '''', ''), ' ', '') || ',', ',' || COMCustomerTrades_CustomerID || ',') > 0)
  AND (@Instrument = 'ALL' OR instr(',' || replace(@Instrument, ' ', '') || ',', ',' || COMCustomerTrades_ProductSeriesID || ',') > 0);
