-- SQL Server stand-in procedure: deletes the DP charge with this id.
DELETE FROM Config_DPChargeMain WHERE DPChargeMain_ID = @DPChargeMain_ID;
