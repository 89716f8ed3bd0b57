-- SQL Server stand-in procedure: loads the rows of the CSTC file (settlement type, settlement
-- number, client, ISIN, quantity) whose settlement type is ticked; an unticked type comes doubled
-- ("NN") and so matches no row.
CREATE TEMP TABLE tmp_cstc (SettlementType, SettlementNumber, ClientID, ISIN, Quantity);
BULK INSERT tmp_cstc FROM @FilePath;
INSERT INTO Trans_CSTC SELECT * FROM tmp_cstc WHERE SettlementType IN (@Type_N, @Type_W, @Type_A, @Type_Q, @Type_B, @Type_L, @Type_X, @Type_D, @Type_O, @Type_Z, @Type_U, @Type_P);
DROP TABLE tmp_cstc;
