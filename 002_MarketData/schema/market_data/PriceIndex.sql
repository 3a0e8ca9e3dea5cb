CREATE TABLE IF NOT EXISTS PriceIndex (
  index_code VARCHAR(32) NOT NULL,
  index_name VARCHAR(255) NULL,
  index_value DOUBLE NULL,
  as_of DATE NOT NULL,
  source VARCHAR(64) NULL,
  modified DATE NULL,
  PRIMARY KEY (index_code, as_of)
);
