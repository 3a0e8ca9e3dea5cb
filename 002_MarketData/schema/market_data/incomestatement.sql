CREATE TABLE IF NOT EXISTS incomestatement (
  symbol VARCHAR(16) NOT NULL,
  asof DATE NOT NULL,
  total_revenue DOUBLE NULL,
  cost_of_revenue DOUBLE NULL,
  income_tax_expense DOUBLE NULL,
  gross_profit DOUBLE NULL,
  net_income DOUBLE NULL,
  sga DOUBLE NULL,
  net_income_applicable_to_common_shares DOUBLE NULL,
  ebit DOUBLE NULL,
  operating_expenses DOUBLE NULL,
  research_and_development DOUBLE NULL,
  interest_expense DOUBLE NULL,
  period INT NOT NULL,
  modified DATE NULL,
  PRIMARY KEY (symbol, asof, period)
);
