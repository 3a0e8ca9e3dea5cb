CREATE TABLE IF NOT EXISTS historical (
  symbol VARCHAR(16) NOT NULL,
  asof DATE NOT NULL,
  type VARCHAR(32) NOT NULL,
  value DOUBLE NULL,
  PRIMARY KEY (symbol, type, asof)
);
