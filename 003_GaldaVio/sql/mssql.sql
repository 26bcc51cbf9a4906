-- GaldaVio.Reader database output: tables for Microsoft SQL Server. Run it in the database named
-- as schema in the settings (default lcgaldavio_events; create it first with
-- CREATE DATABASE lcgaldavio_events). The integrity check compares the columns with
-- mssql_*_rows_result in src/DbQueries.resx.
CREATE TABLE lcevents (
  id_event BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  id_country INT NULL,
  event_foreign_id NVARCHAR(50) NULL,
  event_name NVARCHAR(255) NOT NULL,
  event_begin DATETIME NULL,
  event_end DATETIME NULL,
  event_discipline NVARCHAR(50) NULL,
  event_form NVARCHAR(50) NULL,
  event_organiser NVARCHAR(255) NULL,
  event_picture NVARCHAR(255) NULL,
  event_url NVARCHAR(255) NULL,
  event_location NVARCHAR(255) NULL,
  last_modification DATETIME NOT NULL DEFAULT GETDATE()
);

CREATE TABLE lccards (
  id_card BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  id_event BIGINT NOT NULL,
  card_number NVARCHAR(20) NOT NULL,
  card_readout_datetime DATETIME NOT NULL,
  card_start_no NVARCHAR(50) NULL,
  card_first_name NVARCHAR(100) NULL,
  card_last_name NVARCHAR(100) NULL,
  card_club NVARCHAR(100) NULL,
  card_country NVARCHAR(50) NULL,
  card_sex NVARCHAR(10) NULL,
  card_date_of_birth NVARCHAR(20) NULL,
  card_email NVARCHAR(100) NULL,
  card_phone NVARCHAR(50) NULL,
  card_street NVARCHAR(100) NULL,
  card_zip_code NVARCHAR(20) NULL,
  card_city NVARCHAR(100) NULL,
  card_params NVARCHAR(255) NULL,
  card_hardware_version NVARCHAR(20) NULL,
  card_software_version NVARCHAR(20) NULL,
  card_battery_date NVARCHAR(10) NULL,
  card_battery_voltage INT NULL,
  card_clear_counter INT NULL,
  card_character_set NVARCHAR(20) NULL,
  card_feedback NVARCHAR(50) NULL,
  last_modification DATETIME NOT NULL DEFAULT GETDATE()
);

CREATE TABLE stamps (
  id_stamp BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  id_event BIGINT NOT NULL,
  id_card BIGINT NULL,
  stamp_card_id NVARCHAR(20) NOT NULL,
  stamp_control_code INT NOT NULL,
  stamp_control_mode INT NOT NULL,
  stamp_station_serial INT NOT NULL,
  stamp_pointer BIGINT NOT NULL,
  stamp_type INT NOT NULL,
  stamp_readout_datetime DATETIME NOT NULL,
  stamp_punch_timesi BIGINT NOT NULL,
  stamp_punch_datetime DATETIME NOT NULL,
  stamp_punch_wday INT NOT NULL,
  stamp_punch_ms_valid INT NOT NULL,
  stamp_record_no INT NOT NULL,
  stamp_record_count INT NOT NULL,
  stamp_radio_flags INT NOT NULL,
  stamp_low_battery INT NOT NULL,
  stamp_card_full INT NOT NULL,
  stamp_beacon_timing_mode INT NOT NULL,
  stamp_gate_mode INT NOT NULL,
  last_modification DATETIME NOT NULL DEFAULT GETDATE()
);
