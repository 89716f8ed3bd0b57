-- SQL Server stand-in procedure: spot expiry (or its roll-back) of the settlement's trades of the segment in one asset or ALL; records the run and gives its message, no row when no trade matches.
CREATE TEMP TABLE tmp_expiry AS SELECT count(*) AS Trades FROM Trans_COMCustomerTrades
WHERE COMCustomerTrades_ExchangeSegment = @SegmentID AND COMCustomerTrades_SettlementNumber = @Settno AND COMCustomerTrades_SettlementType = @SettType
  AND (@Assetid = 'ALL' OR COMCustomerTrades_ProductSeriesID = @Assetid);
INSERT INTO Trans_SpotExpiry (SegmentID, GenDate, Assetid, MasterSegment, RollBack, CreateUser, Settno, SettType, Trades)
SELECT @SegmentID, @GenDate, @Assetid, @MasterSegment, @RollBack, @CreateUser, @Settno, @SettType, Trades FROM tmp_expiry WHERE Trades > 0;
SELECT CASE WHEN @RollBack = 'True' THEN 'Spot Expiry Rolled Back For ' ELSE 'Spot Expiry Generated For ' END || Trades || ' Trades' AS Message FROM tmp_expiry WHERE Trades > 0;
DROP TABLE tmp_expiry;
