CREATE TABLE IF NOT EXISTS currencyconversion (
  asof DATE NOT NULL,
  source_currency VARCHAR(8) NOT NULL,
  destination_currency VARCHAR(8) NOT NULL,
  destination_currency_name VARCHAR(64) NULL,
  units_per_source DOUBLE NULL,
  source_per_unit DOUBLE NULL,
  PRIMARY KEY (asof, source_currency, destination_currency)
);
-- The DA classes also name this table CurrencyConversion (MariaDB on Linux is case-sensitive).
CREATE OR REPLACE VIEW CurrencyConversion AS SELECT * FROM currencyconversion;
