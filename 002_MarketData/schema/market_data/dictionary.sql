CREATE TABLE IF NOT EXISTS dictionary (
  word VARCHAR(128) NOT NULL,
  part_of_speech VARCHAR(32) NULL,
  KEY (word)
);
