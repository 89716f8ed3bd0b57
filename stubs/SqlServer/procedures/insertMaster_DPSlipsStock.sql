-- SQL Server stand-in procedure: stores the slip book unless its slip numbers overlap a book in
-- stock for the DP, slip type and prefix; gives the books stored (1 or 0) and the next slip number.
-- The stock date comes as "dd MMMM yyyy".
INSERT INTO Master_DPSlipsStock (DpId, SlipType, SlipNoPrefix, SlipsPerBook, BookNoFrom, BookNoTo, SlipNoFrom, SlipNoTo, TotalNoOfBooks, Remarks, CreateUser, StockEntryDate)
SELECT @DpId, @SlipType, @SlipNoPrefix, @SlipsPerBook, @BookNoFrom, @BookNoTo, @SlipNoFrom, @SlipNoTo, @TotalNoOfBooks, @Remarks, @user,
  printf('%s-%02d-%s 00:00:00', substr(@stockEntryDate, -4), (instr('JanFebMarAprMayJunJulAugSepOctNovDec', substr(@stockEntryDate, 4, 3)) + 2) / 3, substr(@stockEntryDate, 1, 2))
WHERE NOT EXISTS (SELECT 1 FROM Master_DPSlipsStock WHERE DpId = @DpId AND SlipType = @SlipType AND ifnull(SlipNoPrefix, '') = ifnull(@SlipNoPrefix, '')
  AND CAST(SlipNoFrom AS int) <= CAST(@SlipNoTo AS int) AND CAST(SlipNoTo AS int) >= CAST(@SlipNoFrom AS int));
SELECT changes() AS Stored, (SELECT max(CAST(SlipNoTo AS int)) + 1 FROM Master_DPSlipsStock WHERE DpId = @DpId AND SlipType = @SlipType AND ifnull(SlipNoPrefix, '') = ifnull(@SlipNoPrefix, '')) AS NextSlipNo;
