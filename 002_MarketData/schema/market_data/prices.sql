CREATE TABLE IF NOT EXISTS prices (
  date DATE NOT NULL,
  symbol VARCHAR(16) NOT NULL,
  open DOUBLE NULL,
  high DOUBLE NULL,
  low DOUBLE NULL,
  close DOUBLE NULL,
  volume BIGINT NULL,
  adjclose DOUBLE NULL,
  source VARCHAR(32) NULL,
  PRIMARY KEY (symbol, date)
);
