CREATE TABLE IF NOT EXISTS EconomicIndicators (
  country_code VARCHAR(8) NOT NULL,
  country_name VARCHAR(128) NULL,
  indicator_code VARCHAR(64) NOT NULL,
  indicator_name VARCHAR(255) NULL,
  indicator_value DOUBLE NULL,
  year INT NOT NULL,
  source VARCHAR(64) NULL,
  modified DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY (country_code, year)
);
-- The DA classes also name this table economicindicators (MariaDB on Linux is case-sensitive).
CREATE OR REPLACE VIEW economicindicators AS SELECT * FROM EconomicIndicators;
