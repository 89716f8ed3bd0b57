-- SQL Server stand-in: tables that only the stand-in's procedures and functions use.
CREATE TABLE Config_GlobalSettings (GS_SegmentID int, GS_Key varchar(50), GS_Value int);
CREATE TABLE Trans_BSECADetail (SecurityCode varchar(20) NOT NULL, CompanyName varchar(100) NOT NULL, Purpose varchar(200), ExDate varchar(20), RecordDate varchar(20), ModifyUser int, ExcSegmt int);
CREATE TABLE Trans_NCDEXClosingRates (Symbol varchar(50), ExpiryDate varchar(20), ClosePrice decimal(18,4), ExchangeSegmentID int, ModifyUser int);
CREATE TABLE Trans_CSTC (SettlementType varchar(2), SettlementNumber varchar(10), ClientID varchar(20), ISIN varchar(12), Quantity decimal(18,4));
CREATE TABLE Trans_DailyComMargin (Exchange varchar(10), MarginDate varchar(20), Symbol varchar(50), MarginRate decimal(18,4), ModifyUser int);
CREATE TABLE Trans_INRXClosingRates (ProductID int, ClosingRate decimal(18,4), ModifyUser varchar(20));
