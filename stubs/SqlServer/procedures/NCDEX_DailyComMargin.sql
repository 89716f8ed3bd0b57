-- SQL Server stand-in procedure: loads the NCDEX daily margin file (header line, then symbol,
-- margin rate) for the date taken from its name.
CREATE TEMP TABLE tmp_margin (Symbol, MarginRate);
BULK INSERT tmp_margin FROM @FilePath WITH (FIRSTROW = 2);
INSERT INTO Trans_DailyComMargin SELECT 'NCDEX', @Date, Symbol, MarginRate, @ModifyUser FROM tmp_margin;
DROP TABLE tmp_margin;
