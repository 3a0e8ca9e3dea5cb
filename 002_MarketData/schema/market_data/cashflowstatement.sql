CREATE TABLE IF NOT EXISTS cashflowstatement (
  symbol VARCHAR(16) NOT NULL,
  asof DATE NOT NULL,
  depreciation_and_amortization DOUBLE NULL,
  deferred_income_taxes DOUBLE NULL,
  stock_based_compensation DOUBLE NULL,
  accounts_receivable DOUBLE NULL,
  inventory DOUBLE NULL,
  accounts_payable DOUBLE NULL,
  accrued_liabilities DOUBLE NULL,
  operating_cashflow DOUBLE NULL,
  free_cashflow DOUBLE NULL,
  period INT NOT NULL,
  modified DATE NULL,
  PRIMARY KEY (symbol, asof, period)
);
