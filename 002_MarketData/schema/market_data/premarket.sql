CREATE TABLE IF NOT EXISTS premarket (
  market VARCHAR(64) NOT NULL,
  change_value DOUBLE NULL,
  change_percent DOUBLE NULL,
  timestamp VARCHAR(32) NOT NULL,
  KEY (market)
);
