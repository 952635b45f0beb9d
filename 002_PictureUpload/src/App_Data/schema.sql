-- The site's database. The start command creates App_Data/PictureUpload.db from this file when
-- it is missing.
CREATE TABLE LoginEmployee (ID INTEGER PRIMARY KEY AUTOINCREMENT, username NVARCHAR(50) NOT NULL, password NVARCHAR(50) NOT NULL);
CREATE TABLE UploadFile (ID INTEGER PRIMARY KEY AUTOINCREMENT, FileName NVARCHAR(260), ReFileName NVARCHAR(260), FilePath NVARCHAR(500), InsertTime NVARCHAR(20), Source NVARCHAR(50), SendBackDOID INT);
CREATE TABLE WebsiteConfig (ID INTEGER PRIMARY KEY AUTOINCREMENT, Type NVARCHAR(50), Param NVARCHAR(50), ParamValue NVARCHAR(500));
CREATE TABLE DP_Error_List (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name NVARCHAR(100));
CREATE TABLE Customer_Facility (CF_ID INTEGER PRIMARY KEY AUTOINCREMENT, CF_Chinese_Name NVARCHAR(100));
CREATE TABLE DP_Order (ID INTEGER PRIMARY KEY AUTOINCREMENT, TrackNo NVARCHAR(50), CF_ID INT, Delivery_Date NVARCHAR(20), Arrive_Date NVARCHAR(20));

INSERT INTO WebsiteConfig (Type, Param, ParamValue) VALUES ('PictureUpload', 'ReleaseWebsite', 'http://127.0.0.1:8080');
INSERT INTO WebsiteConfig (Type, Param, ParamValue) VALUES ('PictureUpload', 'WebserviceOuter', 'http://localhost:62419/Service.svc');
INSERT INTO WebsiteConfig (Type, Param, ParamValue) VALUES ('PictureUpload', 'WebserviceInner', 'http://localhost:62419/Service.svc');
