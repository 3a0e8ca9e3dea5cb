CREATE TABLE IF NOT EXISTS InsiderTransaction (
  symbol VARCHAR(16) NOT NULL,
  filing_date DATE NULL,
  transaction_date DATE NULL,
  insider_name VARCHAR(255) NULL,
  ownership_type VARCHAR(64) NULL,
  securities VARCHAR(255) NULL,
  nature_of_transaction VARCHAR(128) NULL,
  number_or_value_acquired_disposed DOUBLE NULL,
  price DOUBLE NULL,
  form VARCHAR(25) NOT NULL,
  sec_accession_number VARCHAR(50) NOT NULL,
  form_row_number VARCHAR(16) NOT NULL,
  modified DATETIME NULL,
  PRIMARY KEY (form, sec_accession_number, form_row_number),
  KEY (symbol, transaction_date)
);
-- The DA classes also name this table insidertransaction (MariaDB on Linux is case-sensitive).
CREATE OR REPLACE VIEW insidertransaction AS SELECT * FROM InsiderTransaction;
