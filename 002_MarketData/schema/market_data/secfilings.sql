CREATE TABLE IF NOT EXISTS secfilings (
  sec_accession_number VARCHAR(50) NOT NULL,
  sequence INT NOT NULL,
  symbol VARCHAR(16) NOT NULL,
  filing_date DATE NULL,
  form VARCHAR(25) NULL,
  form_text LONGBLOB NULL,
  description VARCHAR(128) NULL,
  sec_filing_url VARCHAR(255) NULL,
  PRIMARY KEY (sec_accession_number, sequence),
  KEY (symbol, filing_date)
);
