CREATE TABLE IF NOT EXISTS trades (
  trade_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  symbol VARCHAR(16) NOT NULL,
  trade_date DATE NOT NULL,
  shares DOUBLE NOT NULL,
  price DOUBLE NOT NULL,
  buysell VARCHAR(4) NOT NULL,
  account VARCHAR(64) NOT NULL,
  status VARCHAR(16) NOT NULL,
  commission DOUBLE NOT NULL DEFAULT 0,
  date_sold DATE NULL,
  sell_price DOUBLE NULL,
  KEY (symbol)
);
