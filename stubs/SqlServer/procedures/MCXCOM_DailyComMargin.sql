-- SQL Server stand-in procedure: loads the MCX daily margin file (header line, then date,
-- symbol, margin rate).
CREATE TEMP TABLE tmp_margin (MarginDate, Symbol, MarginRate);
BULK INSERT tmp_margin FROM @FilePath WITH (FIRSTROW = 2);
INSERT INTO Trans_DailyComMargin SELECT 'MCX', MarginDate, Symbol, MarginRate, @ModifyUser FROM tmp_margin;
DROP TABLE tmp_margin;
