-- SQL Server stand-in procedure: carry-forward mark-to-market of the company's trades of the segment and settlement type between the dates; records the run with the number of trades it covered.
INSERT INTO Trans_CFMTMProcessing (CompanyId, Segment, FromDate, ToDate, FinYear, MasterSegment, SettlementType, CreateUser, Trades)
SELECT @CompanyId, @Segment, @FromDate, @ToDate, @FinYear, @MasterSegment, @SettlementType, @CreateUser, count(*) FROM Trans_COMCustomerTrades
WHERE COMCustomerTrades_Companyid = @CompanyId AND COMCustomerTrades_ExchangeSegment = @Segment AND COMCustomerTrades_SettlementType = @SettlementType
  AND COMCustomerTrades_TradeDate BETWEEN @FromDate AND @ToDate;
