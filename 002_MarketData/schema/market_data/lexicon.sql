CREATE TABLE IF NOT EXISTS lexicon (
  word VARCHAR(128) NOT NULL,
  sentiment VARCHAR(16) NOT NULL,
  part_of_speech VARCHAR(32) NULL,
  PRIMARY KEY (word, sentiment)
);
