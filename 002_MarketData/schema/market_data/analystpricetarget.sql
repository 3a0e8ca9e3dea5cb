CREATE TABLE IF NOT EXISTS analystpricetarget (
  symbol VARCHAR(16) NOT NULL,
  date DATE NOT NULL,
  mean_target DOUBLE NULL,
  median_target DOUBLE NULL,
  high_target DOUBLE NULL,
  low_target DOUBLE NULL,
  modified DATE NULL,
  PRIMARY KEY (symbol, date)
);
