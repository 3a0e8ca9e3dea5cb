CREATE TABLE IF NOT EXISTS mstarsecurityid (
  symbol VARCHAR(16) NOT NULL,
  security_identifier VARCHAR(64) NULL,
  modified DATETIME NULL,
  PRIMARY KEY (symbol)
);
