CREATE TABLE IF NOT EXISTS etfholdings (
  etf_symbol VARCHAR(16) NOT NULL,
  holding_symbol VARCHAR(16) NULL,
  holding_symbol_sc VARCHAR(16) NULL,
  pcnt_of_assets DOUBLE NULL,
  company VARCHAR(255) NULL,
  modified DATE NULL,
  KEY (etf_symbol)
);
-- The DA classes also name this table ETFHoldings (MariaDB on Linux is case-sensitive).
CREATE OR REPLACE VIEW ETFHoldings AS SELECT * FROM etfholdings;
