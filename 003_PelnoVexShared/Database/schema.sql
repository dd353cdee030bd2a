-- cc.db: every table the entities map, and the fixed rows the code relies on.
-- DatabaseService.UpdateSchema runs this on every start; it creates only what does not exist yet.

CREATE TABLE IF NOT EXISTS animation (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, animation_name TEXT, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS channel_config (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, channel_config_name TEXT, is_active INTEGER NOT NULL, server_adress TEXT, server_port INTEGER NOT NULL, server_channel INTEGER NOT NULL, templates_folder_path TEXT, templates_folder_server_path TEXT);
CREATE TABLE IF NOT EXISTS data_source_type (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, data_source_type_name TEXT, is_file INTEGER NOT NULL, is_database INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS data_source (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, data_source_name TEXT, is_active INTEGER NOT NULL, type_id INTEGER NOT NULL, file_path TEXT, file_has_header_row INTEGER, file_field_delimiter TEXT, file_tab TEXT, database_server TEXT, database_port INTEGER, database_name TEXT, database_user TEXT, database_password TEXT, database_query TEXT);
CREATE TABLE IF NOT EXISTS direction (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, direction_name TEXT, is_active INTEGER NOT NULL, html_value TEXT, is_reverse INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS field_type (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, field_type_name TEXT, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS font (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, font_name TEXT, html_value TEXT, file_path TEXT, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS module (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, module_name TEXT, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS phase (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, phase_name TEXT, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS unit_type (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, unit_type_name TEXT);
CREATE TABLE IF NOT EXISTS playlist (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, playlist_name TEXT, shortcut TEXT, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS playlist_item (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, playlist_id INTEGER NOT NULL, channel_id INTEGER NOT NULL, template_id TEXT, data_source_id INTEGER, data_source_interval INTEGER, layer INTEGER NOT NULL, item_order INTEGER, is_running INTEGER NOT NULL, is_finished INTEGER NOT NULL, status TEXT, started_at TEXT, finished_at TEXT, update_counter INTEGER);
CREATE TABLE IF NOT EXISTS playlist_field (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, playlist_item_id INTEGER NOT NULL, field_name TEXT, field_value TEXT, field_type_id INTEGER, is_hidden INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS playlist_probel (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, playlist_item_id INTEGER NOT NULL, phase_id INTEGER NOT NULL, field_name TEXT, field_value TEXT);
CREATE TABLE IF NOT EXISTS template (id TEXT NOT NULL PRIMARY KEY, template_name TEXT, file_name TEXT, is_active INTEGER NOT NULL, font_id INTEGER NOT NULL, duration INTEGER, unit_type_id INTEGER, align_type_id INTEGER, align_margin INTEGER, left_margin INTEGER, right_margin INTEGER, other_margin INTEGER, font_size INTEGER);
CREATE TABLE IF NOT EXISTS template_item (id TEXT NOT NULL PRIMARY KEY, template_id TEXT, parent_id TEXT, item_order INTEGER NOT NULL, template_item_name TEXT, field_name TEXT, field_type_id INTEGER, direction_id INTEGER, template_weight INTEGER, template_text TEXT);
CREATE TABLE IF NOT EXISTS template_item_animation (id TEXT NOT NULL PRIMARY KEY, template_item_id TEXT, phase_id INTEGER NOT NULL, animation_id INTEGER NOT NULL, duration INTEGER, delay INTEGER);
CREATE TABLE IF NOT EXISTS template_item_style (id TEXT NOT NULL PRIMARY KEY, template_item_id TEXT, property_name TEXT, property_value TEXT, preset TEXT);
CREATE TABLE IF NOT EXISTS template_external (id TEXT NOT NULL PRIMARY KEY, template_external_name TEXT, file_name TEXT, duration INTEGER, fields TEXT, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS system_parameter (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, system_parameter_name TEXT, value TEXT);
CREATE TABLE IF NOT EXISTS probel_server (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, server_adress TEXT, server_port INTEGER NOT NULL, probel_level INTEGER NOT NULL, probel_matrix INTEGER NOT NULL, probel_multiplier INTEGER NOT NULL, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS template_data_source_mapping (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, template_id TEXT, data_source_id INTEGER NOT NULL, field_name TEXT, column_name TEXT);
CREATE TABLE IF NOT EXISTS country (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, country_name TEXT, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS club (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, club_name TEXT, image_path TEXT, is_active INTEGER NOT NULL, country_id INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS league (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, league_name TEXT, is_active INTEGER NOT NULL, country_id INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS season (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, league_id INTEGER NOT NULL, year_from INTEGER NOT NULL, year_to INTEGER, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS match_status (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, match_status_name TEXT, is_active INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS match (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, season_id INTEGER NOT NULL, round_number INTEGER NOT NULL, home_club_id INTEGER NOT NULL, away_club_id INTEGER NOT NULL, status_id INTEGER NOT NULL, home_score INTEGER, away_score INTEGER, start TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS league_option (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, season_id INTEGER NOT NULL, export_type_id INTEGER NOT NULL, template_id TEXT, rows_container_field TEXT, row_template_id TEXT, alter_row_template_id TEXT, group_template_id TEXT, page_size INTEGER);
CREATE TABLE IF NOT EXISTS league_option_mapping (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, league_option_id INTEGER NOT NULL, mapping_type_id INTEGER NOT NULL, field_name TEXT, field_type_id INTEGER, column_name TEXT);
CREATE TABLE IF NOT EXISTS template_module (template_id TEXT NOT NULL, module_id INTEGER NOT NULL, PRIMARY KEY (template_id, module_id));

INSERT OR IGNORE INTO data_source_type (id, data_source_type_name, is_file, is_database) VALUES (1, 'Text file', 1, 0), (2, 'CSV file', 1, 0), (3, 'MySQL', 0, 1), (4, 'SQL Server', 0, 1), (5, 'Excel file', 1, 0);
INSERT OR IGNORE INTO field_type (id, field_type_name, is_active) VALUES (1, 'Single', 1), (2, 'Collection', 1), (3, 'Image', 1);
INSERT OR IGNORE INTO animation (id, animation_name, is_active) VALUES (1, 'Fade in', 1), (2, 'Fade out', 1), (3, 'Horizontal grow', 1), (4, 'Vertical grow', 1), (5, 'Horizontal crawl', 1), (6, 'Vertical crawl', 1), (7, 'Horizontal shrink', 1), (8, 'Vertical shrink', 1), (9, 'Roll', 1);
INSERT OR IGNORE INTO direction (id, direction_name, is_active, html_value, is_reverse) VALUES (1, 'Column', 1, 'column', 0), (2, 'Row', 1, 'row', 0), (3, 'Column reverse', 1, 'column-reverse', 1), (4, 'Row reverse', 1, 'row-reverse', 1);
INSERT OR IGNORE INTO phase (id, phase_name, is_active) VALUES (1, 'Play', 1), (2, 'Stop', 1);
INSERT OR IGNORE INTO unit_type (id, unit_type_name) VALUES (1, 'Percent'), (2, 'Pixel');
INSERT OR IGNORE INTO module (id, module_name, is_active) VALUES (1, 'Titles', 1), (2, 'Crawls', 1), (3, 'Rolls', 1), (4, 'Externals', 1), (5, 'Leagues', 1);
INSERT OR IGNORE INTO match_status (id, match_status_name, is_active) VALUES (1, 'Scheduled', 1), (2, 'In progress', 1), (3, 'Finished', 1);
INSERT OR IGNORE INTO system_parameter (id, system_parameter_name, value) VALUES
(1, 'AppDeviceId', ''), (2, 'AppLicenseKey', ''), (3, 'AppMotherboardId', ''), (4, 'AppProcessorId', ''), (5, 'AppHddId', ''),
(6, 'AppExpirationDate', ''), (7, 'AppComputerName', ''), (8, 'Module_Leagues', '0'), (9, 'Protocol_UDP', '0'),
(10, 'Protocol_SW-P-08', '0'), (11, 'Protocol_Ember+', '0'), (12, 'AppUpdate', '1'), (13, 'AppTheme', 'BaseLight'), (14, 'AppColor', 'Blue');
