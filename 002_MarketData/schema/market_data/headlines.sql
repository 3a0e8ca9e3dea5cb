CREATE TABLE IF NOT EXISTS headlines (
  symbol VARCHAR(16) NOT NULL,
  asof DATE NOT NULL,
  headline VARCHAR(1024) NOT NULL,
  source VARCHAR(255) NULL,
  modified DATETIME NULL,
  KEY (asof)
);
-- The DA classes also name this table Headlines (MariaDB on Linux is case-sensitive).
CREATE OR REPLACE VIEW Headlines AS SELECT * FROM headlines;
