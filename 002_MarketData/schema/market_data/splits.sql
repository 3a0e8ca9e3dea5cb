CREATE TABLE IF NOT EXISTS splits (
  symbol VARCHAR(16) NOT NULL,
  effective_date DATE NOT NULL,
  ratio VARCHAR(32) NULL,
  applied BOOLEAN NOT NULL DEFAULT FALSE,
  applied_least_recent DATE NULL,
  applied_most_recent DATE NULL,
  modified DATE NULL,
  created DATE NULL,
  PRIMARY KEY (symbol, effective_date)
);
