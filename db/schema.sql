-- The tables and columns that settingKDSTableZone.aspx reads and writes.
CREATE DATABASE IF NOT EXISTS pos CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
USE pos;

CREATE TABLE property (
  HeadOrBranch INT NOT NULL DEFAULT 0
);
INSERT INTO property (HeadOrBranch) VALUES (1);

-- The shops.
CREATE TABLE productlevel (
  ProductLevelID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ProductLevelCode VARCHAR(50) NOT NULL DEFAULT '',
  ProductLevelName VARCHAR(200) NOT NULL DEFAULT '',
  Deleted TINYINT NOT NULL DEFAULT 0
);

-- The shops' computers; ComputerType 3 is a KDS.
CREATE TABLE computername (
  KDSID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ComputerName VARCHAR(100) NOT NULL DEFAULT '',
  ComputerType INT NOT NULL DEFAULT 0,
  ProductLevelID INT NOT NULL DEFAULT 0,
  Deleted TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE tablezone (
  ZoneID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ZoneName VARCHAR(200) NOT NULL DEFAULT '',
  ShopID INT NOT NULL DEFAULT 0,
  Deleted TINYINT NOT NULL DEFAULT 0
);

-- Which KDS an order of a zone goes from and to.
CREATE TABLE kds_kdsidbytablezone (
  ZoneID INT NOT NULL,
  FromKDSID INT NOT NULL,
  ToKDSID INT NOT NULL,
  KEY (ZoneID)
);
