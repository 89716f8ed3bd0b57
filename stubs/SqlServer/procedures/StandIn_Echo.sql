-- Stand-in for SQL Server used by this project's tests and start script:
-- a tiny procedure that proves the procedure mechanism (call "StandIn_Echo" with @Text and @Number).
SELECT @Text AS Text, @Number AS Number, @Number + 1 AS NextNumber;
