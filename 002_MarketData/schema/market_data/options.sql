CREATE TABLE IF NOT EXISTS options (
  symbol VARCHAR(16) NOT NULL,
  expiration_date DATE NOT NULL,
  option_type CHAR(1) NOT NULL,
  strike DOUBLE NOT NULL,
  last_price DOUBLE NULL,
  change_price DOUBLE NULL,
  bid DOUBLE NULL,
  ask DOUBLE NULL,
  volume INT NULL,
  open_interest DOUBLE NULL,
  modified DATE NULL,
  PRIMARY KEY (symbol, expiration_date, option_type, strike)
);
