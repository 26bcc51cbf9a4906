-- GaldaVio.Reader database output: tables for SQLite (the database file is the host name).
-- One column to a line, starting with its [name] and its type, as the integrity check reads
-- them back from sqlite_master and compares them with sqlite_*_rows_result in src/DbQueries.resx.
CREATE TABLE IF NOT EXISTS lcevents (
[id_event] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
[id_country] INTEGER NULL,
[event_foreign_id] TEXT NULL,
[event_name] TEXT NOT NULL,
[event_begin] DATETIME NULL,
[event_end] DATETIME NULL,
[event_discipline] TEXT NULL,
[event_form] TEXT NULL,
[event_organiser] TEXT NULL,
[event_picture] TEXT NULL,
[event_url] TEXT NULL,
[event_location] TEXT NULL,
[last_modification] DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS lccards (
[id_card] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
[id_event] INTEGER NOT NULL,
[card_number] TEXT NOT NULL,
[card_readout_datetime] DATETIME NOT NULL,
[card_start_no] TEXT NULL,
[card_first_name] TEXT NULL,
[card_last_name] TEXT NULL,
[card_club] TEXT NULL,
[card_country] TEXT NULL,
[card_sex] TEXT NULL,
[card_date_of_birth] TEXT NULL,
[card_email] TEXT NULL,
[card_phone] TEXT NULL,
[card_street] TEXT NULL,
[card_zip_code] TEXT NULL,
[card_city] TEXT NULL,
[card_params] TEXT NULL,
[card_hardware_version] TEXT NULL,
[card_software_version] TEXT NULL,
[card_battery_date] TEXT NULL,
[card_battery_voltage] INTEGER NULL,
[card_clear_counter] INTEGER NULL,
[card_character_set] TEXT NULL,
[card_feedback] TEXT NULL,
[last_modification] DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS stamps (
[id_stamp] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
[id_event] INTEGER NOT NULL,
[id_card] INTEGER NULL,
[stamp_card_id] TEXT NOT NULL,
[stamp_control_code] INTEGER NOT NULL,
[stamp_control_mode] INTEGER NOT NULL,
[stamp_station_serial] INTEGER NOT NULL,
[stamp_pointer] INTEGER NOT NULL,
[stamp_type] INTEGER NOT NULL,
[stamp_readout_datetime] DATETIME NOT NULL,
[stamp_punch_timesi] INTEGER NOT NULL,
[stamp_punch_datetime] DATETIME NOT NULL,
[stamp_punch_wday] INTEGER NOT NULL,
[stamp_punch_ms_valid] INTEGER NOT NULL,
[stamp_record_no] INTEGER NOT NULL,
[stamp_record_count] INTEGER NOT NULL,
[stamp_radio_flags] INTEGER NOT NULL,
[stamp_low_battery] INTEGER NOT NULL,
[stamp_card_full] INTEGER NOT NULL,
[stamp_beacon_timing_mode] INTEGER NOT NULL,
[stamp_gate_mode] INTEGER NOT NULL,
[last_modification] DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
