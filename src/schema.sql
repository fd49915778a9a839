-- WelteVio's MariaDB/MySQL tables
-- megastore: the release database the triggers search (SELECT * reads: 0 release, 1 time, 3 section)
CREATE TABLE IF NOT EXISTS megastore (
	`release` VARCHAR(255) NOT NULL,
	`time` INT NOT NULL,            -- seconds since 1970
	genre VARCHAR(64) NOT NULL DEFAULT '',
	section VARCHAR(64) NOT NULL DEFAULT '',
	KEY (`release`),
	KEY (`time`)
);

-- checks: what each user asked to be told about, and on which network (a TriggerTypes name)
CREATE TABLE IF NOT EXISTS checks (
	id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	`user` VARCHAR(255) NOT NULL,
	checkfor VARCHAR(255) NOT NULL,
	network VARCHAR(16) NOT NULL
);

-- syvinia: releases announced on the hub with !addpre
CREATE TABLE IF NOT EXISTS syvinia (
	added VARCHAR(255) NOT NULL UNIQUE,
	adder VARCHAR(64) NOT NULL,
	`time` DATETIME NOT NULL
);
