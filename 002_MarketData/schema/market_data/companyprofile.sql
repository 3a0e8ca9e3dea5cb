CREATE TABLE IF NOT EXISTS companyprofile (
  symbol VARCHAR(16) NOT NULL,
  description TEXT NULL,
  pricing_source VARCHAR(32) NULL,
  can_roll_previous BOOLEAN NULL,
  freeze_pricing BOOLEAN NULL,
  PRIMARY KEY (symbol)
);
-- The DA classes also name this table CompanyProfile (MariaDB on Linux is case-sensitive).
CREATE OR REPLACE VIEW CompanyProfile AS SELECT * FROM companyprofile;
