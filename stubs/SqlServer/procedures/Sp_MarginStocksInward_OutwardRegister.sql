-- SQL Server stand-in procedure: the margin stocks held by the clients (a quoted, comma-separated
-- list) in the company's segments (comma-separated ids) for the financial year: inward less outward
-- quantity per client and scrip, rows with nothing held left out.
SELECT MarginStocks_ClientID AS ClientID, MarginStocks_Scrip AS Scrip,
  sum(CASE WHEN MarginStocks_Type = 'O' THEN -MarginStocks_Qty ELSE MarginStocks_Qty END) AS Qty
FROM Trans_MarginStocks
WHERE MarginStocks_CompanyID = @CompanyID AND MarginStocks_FinYear = @Finyear
  AND instr(',' || @segment || ',', ',' || MarginStocks_SegmentID || ',') > 0
  AND instr(',' || @clients || ',', ',''' || replace(MarginStocks_ClientID, '''', '''''') || ''',') > 0
GROUP BY MarginStocks_ClientID, MarginStocks_Scrip
HAVING sum(CASE WHEN MarginStocks_Type = 'O' THEN -MarginStocks_Qty ELSE MarginStocks_Qty END) <> 0
ORDER BY 1, 2;
