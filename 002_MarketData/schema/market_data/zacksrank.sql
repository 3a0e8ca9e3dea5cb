CREATE TABLE IF NOT EXISTS zacksrank (
  symbol VARCHAR(16) NOT NULL,
  date DATE NOT NULL,
  zacks_rank VARCHAR(32) NULL,
  type VARCHAR(64) NULL,
  PRIMARY KEY (symbol, date)
);
