CREATE TABLE IF NOT EXISTS earningsannouncements (
  symbol VARCHAR(16) NOT NULL,
  date DATE NOT NULL,
  period_ending DATE NULL,
  estimate DOUBLE NULL,
  reported DOUBLE NULL,
  surprise DOUBLE NULL,
  surprise_pct DOUBLE NULL,
  time VARCHAR(32) NULL,
  modified DATETIME NULL,
  PRIMARY KEY (symbol, date)
);
-- The DA classes also name this table EarningsAnnouncements (MariaDB on Linux is case-sensitive).
CREATE OR REPLACE VIEW EarningsAnnouncements AS SELECT * FROM earningsannouncements;
