-- SQL Server stand-in procedure: loads the BSE corporate-action file (header line, then
-- security code, company, purpose, ex-date, record date).
CREATE TEMP TABLE tmp_bseca (SecurityCode, CompanyName, Purpose, ExDate, RecordDate);
BULK INSERT tmp_bseca FROM @FilePath WITH (FIRSTROW = 2);
INSERT INTO Trans_BSECADetail SELECT SecurityCode, CompanyName, Purpose, ExDate, RecordDate, @ModifyUser, @ExcSegmt FROM tmp_bseca;
DROP TABLE tmp_bseca;
