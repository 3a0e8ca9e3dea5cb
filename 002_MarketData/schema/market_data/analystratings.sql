CREATE TABLE IF NOT EXISTS analystratings (
  date DATE NOT NULL,
  symbol VARCHAR(16) NOT NULL,
  company VARCHAR(255) NULL,
  brokerage_firm VARCHAR(128) NOT NULL,
  type VARCHAR(64) NULL,
  ratings_change VARCHAR(128) NULL,
  price_target DOUBLE NULL,
  KEY (symbol, date)
);
