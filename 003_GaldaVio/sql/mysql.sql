-- GaldaVio.Reader database output: tables for MySQL / MariaDB (schema lcgaldavio_events).
-- The column lists follow the statements in src/DbQueries.resx; the integrity check compares
-- them with mysql_*_rows_result there.
CREATE DATABASE IF NOT EXISTS lcgaldavio_events;
USE lcgaldavio_events;

CREATE TABLE IF NOT EXISTS lcevents (
  id_event BIGINT NOT NULL AUTO_INCREMENT,
  id_country INT NULL,
  event_foreign_id VARCHAR(50) NULL,
  event_name VARCHAR(255) NOT NULL,
  event_begin DATETIME NULL,
  event_end DATETIME NULL,
  event_discipline VARCHAR(50) NULL,
  event_form VARCHAR(50) NULL,
  event_organiser VARCHAR(255) NULL,
  event_picture VARCHAR(255) NULL,
  event_url VARCHAR(255) NULL,
  event_location VARCHAR(255) NULL,
  last_modification TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (id_event)
);

CREATE TABLE IF NOT EXISTS lccards (
  id_card BIGINT NOT NULL AUTO_INCREMENT,
  id_event BIGINT NOT NULL,
  card_number VARCHAR(20) NOT NULL,
  card_readout_datetime DATETIME NOT NULL,
  card_start_no VARCHAR(50) NULL,
  card_first_name VARCHAR(100) NULL,
  card_last_name VARCHAR(100) NULL,
  card_club VARCHAR(100) NULL,
  card_country VARCHAR(50) NULL,
  card_sex VARCHAR(10) NULL,
  card_date_of_birth VARCHAR(20) NULL,
  card_email VARCHAR(100) NULL,
  card_phone VARCHAR(50) NULL,
  card_street VARCHAR(100) NULL,
  card_zip_code VARCHAR(20) NULL,
  card_city VARCHAR(100) NULL,
  card_params VARCHAR(255) NULL,
  card_hardware_version VARCHAR(20) NULL,
  card_software_version VARCHAR(20) NULL,
  card_battery_date VARCHAR(10) NULL,
  card_battery_voltage INT NULL,
  card_clear_counter INT NULL,
  card_character_set VARCHAR(20) NULL,
  card_feedback VARCHAR(50) NULL,
  last_modification TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (id_card),
  KEY ix_lccards_event (id_event, card_number)
);

CREATE TABLE IF NOT EXISTS stamps (
  id_stamp BIGINT NOT NULL AUTO_INCREMENT,
  id_event BIGINT NOT NULL,
  id_card BIGINT NULL,
  stamp_card_id VARCHAR(20) NOT NULL,
  stamp_control_code INT NOT NULL,
  stamp_control_mode INT NOT NULL,
  stamp_station_serial INT NOT NULL,
  stamp_pointer BIGINT NOT NULL,
  stamp_type INT NOT NULL,
  stamp_readout_datetime DATETIME NOT NULL,
  stamp_punch_timesi BIGINT NOT NULL,
  stamp_punch_datetime DATETIME(3) NOT NULL,
  stamp_punch_wday INT NOT NULL,
  stamp_punch_ms_valid INT NOT NULL,
  stamp_record_no INT NOT NULL,
  stamp_record_count INT NOT NULL,
  stamp_radio_flags INT NOT NULL,
  stamp_low_battery INT NOT NULL,
  stamp_card_full INT NOT NULL,
  stamp_beacon_timing_mode INT NOT NULL,
  stamp_gate_mode INT NOT NULL,
  last_modification TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (id_stamp),
  KEY ix_stamps_event (id_event, stamp_card_id),
  KEY ix_stamps_card (id_card)
);
