-- SQL Server stand-in procedure: the offline-imported slip rows of the depository on the day, by choice (MatchedRecord, AllRecord, AcceptedRecord, RejectedRecord, NotVerifyRecord; ReportRecord = all);
-- then the slips of those rows still to verify (SlipText, SlipValue and "slip+type+ben+dp"), or for ReportRecord the report rows, one per transaction.
SELECT *, substr(CounterClientID, 9) AS OtherBenID FROM Trans_OfflineBatchImport
WHERE DP = @WhichDp AND substr(ImportDate, 1, 10) = substr(@date, 1, 10)
  AND (@WhichRecord IN ('AllRecord', 'ReportRecord') OR (@WhichRecord = 'MatchedRecord' AND IsMatched = 1) OR (@WhichRecord = 'AcceptedRecord' AND AcceptReject = 'Accept')
    OR (@WhichRecord = 'RejectedRecord' AND AcceptReject = 'Reject') OR (@WhichRecord = 'NotVerifyRecord' AND VerifyDateTime IS NULL))
ORDER BY RecordID;
SELECT SlipNumber AS SlipText, SlipNumber || '+' || SlipType || '+' || ClientID || '+' || DPID AS SlipValue, SlipNumber || '+' || SlipType || '+' || ClientID || '+' || DPID AS SlipKey,
  TransactionType, ISIN, Quantity, AcceptReject, VerifyDateTime, VerifiedBy
FROM Trans_OfflineBatchImport
WHERE DP = @WhichDp AND substr(ImportDate, 1, 10) = substr(@date, 1, 10)
  AND (@WhichRecord IN ('AllRecord', 'ReportRecord') OR (@WhichRecord = 'MatchedRecord' AND IsMatched = 1) OR (@WhichRecord = 'AcceptedRecord' AND AcceptReject = 'Accept')
    OR (@WhichRecord = 'RejectedRecord' AND AcceptReject = 'Reject') OR (@WhichRecord = 'NotVerifyRecord' AND VerifyDateTime IS NULL))
  AND (@WhichRecord = 'ReportRecord' OR VerifyDateTime IS NULL)
GROUP BY CASE WHEN @WhichRecord = 'ReportRecord' THEN RecordID ELSE SlipNumber || '+' || SlipType || '+' || ClientID || '+' || DPID END
ORDER BY min(RecordID);
