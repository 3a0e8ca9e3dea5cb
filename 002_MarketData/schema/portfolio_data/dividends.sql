CREATE TABLE IF NOT EXISTS dividends (
  symbol VARCHAR(16) NOT NULL,
  payment_date DATE NOT NULL,
  account VARCHAR(64) NOT NULL,
  amount DOUBLE NOT NULL,
  KEY (symbol)
);
