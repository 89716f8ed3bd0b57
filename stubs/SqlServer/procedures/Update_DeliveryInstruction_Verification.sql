-- SQL Server stand-in procedure: writes the edited fields of the depository's imported slip row (@AcceptReject NULL = accepted, else rejected by @RejectedUser); gives the rows changed.
UPDATE Trans_OfflineBatchImport SET MarketType = @MarketFromValue, SettlementFrom = @SettlementFrom, CMBPID = @CMBPID, Exchange = @Exchange, OtherDPID = @OtherDPID, OtherClientID = @OtherClientID,
  OtherMarketType = @MarketToValue, SettlementTo = @SettlementTo, ISIN = @ISIN, Quantity = @QTY, TransactionDate = @TransactionDate, ExecutionDate = @ExecutionDate, CounterClientID = @CounterClientId,
  NSDLDPID = @NSDLDPID, NSDLClientid = @NSDLClientid, NSDLSettlement = @NSDLSettlement, EntryProfileType = @EntryProfileType, EnteredBy = @EntryUser, CMID = @CMID, ClearingHouseID = @ClearingHouseID,
  AcceptReject = CASE WHEN @AcceptReject IS NULL THEN 'Accept' ELSE 'Reject' END, RejectedUser = @RejectedUser, RejectReason = @RejectedReason
WHERE RecordID = @RecordID AND DP = @DP;
