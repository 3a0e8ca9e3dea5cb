CREATE TABLE IF NOT EXISTS watchlist (
  watch_list_id INT NOT NULL,
  symbol VARCHAR(16) NOT NULL,
  PRIMARY KEY (watch_list_id, symbol)
);
