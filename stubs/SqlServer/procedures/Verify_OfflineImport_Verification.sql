-- SQL Server stand-in procedure: marks the chosen slips (@doc: rows of SlipNumber, SlipType, BenID, DPID) of the depository verified by the user; gives the rows changed.
SET NOCOUNT ON;
CREATE TEMP TABLE tmp_slips (SlipNumber, SlipType, BenID, DPID);
XML INSERT tmp_slips FROM @doc;
SET NOCOUNT OFF;
UPDATE Trans_OfflineBatchImport SET VerifyDateTime = datetime('now', 'localtime'), VerifiedBy = @VerifierUserID
WHERE DP = @WhichDP AND VerifyDateTime IS NULL
  AND EXISTS (SELECT 1 FROM tmp_slips t WHERE t.SlipNumber = Trans_OfflineBatchImport.SlipNumber AND t.SlipType = Trans_OfflineBatchImport.SlipType AND t.BenID = ClientID AND t.DPID = Trans_OfflineBatchImport.DPID);
DROP TABLE tmp_slips;
