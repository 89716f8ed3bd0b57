-- SQL Server stand-in procedure: the last slip number in stock for the DP, slip type and prefix,
-- and the stock date of its book (no row when the DP has no such book).
SELECT CAST(SlipNoTo AS int) AS SlipNoTo, StockEntryDate FROM Master_DPSlipsStock
WHERE DpId = @DpId AND SlipType = @SlipType AND ifnull(SlipNoPrefix, '') = ifnull(@SlipPreFix, '')
ORDER BY CAST(SlipNoTo AS int) DESC LIMIT 1;
