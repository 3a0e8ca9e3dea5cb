CREATE TABLE IF NOT EXISTS dividendhistory (
  symbol VARCHAR(16) NOT NULL,
  dividend_type VARCHAR(32) NULL,
  cash_amount DOUBLE NULL,
  div_ex_date DATE NOT NULL,
  declaration_date DATE NULL,
  record_date DATE NULL,
  payment_date DATE NULL,
  modified DATETIME NULL,
  KEY (symbol, div_ex_date)
);
