-- SQL Server stand-in function: the global setting of a segment (0 when it is not set).
SELECT ifnull((SELECT GS_Value FROM Config_GlobalSettings WHERE GS_SegmentID = @a1 AND GS_Key = @a2), 0);
