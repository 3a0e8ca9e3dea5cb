CREATE TABLE IF NOT EXISTS securitymaster (
  symbol VARCHAR(16) NOT NULL PRIMARY KEY,
  company VARCHAR(255) NULL,
  security_type VARCHAR(16) NULL,
  sector VARCHAR(128) NULL,
  industry VARCHAR(128) NULL,
  cik VARCHAR(16) NULL,
  create_date DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
-- The DA classes also name this table SecurityMaster (MariaDB on Linux is case-sensitive).
CREATE OR REPLACE VIEW SecurityMaster AS SELECT * FROM securitymaster;
