-- Part of the Oracle server stand-in: the tables that make a SQLite file a "server".
-- Run it on a new NAME.db in the stand-in's data folder (README), then add accounts and objects.
CREATE TABLE all_users (
  username TEXT PRIMARY KEY,
  password TEXT NOT NULL,
  user_id INTEGER,
  created TEXT DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE all_arguments (
  owner TEXT, object_name TEXT, package_name TEXT, object_id INTEGER, overload TEXT,
  argument_name TEXT, position INTEGER, sequence INTEGER, data_level INTEGER DEFAULT 0,
  data_type TEXT, in_out TEXT DEFAULT 'IN', data_length INTEGER, data_precision INTEGER, data_scale INTEGER,
  default_value TEXT, default_length INTEGER, type_owner TEXT, type_name TEXT, type_subname TEXT, pls_type TEXT
);
CREATE TABLE sys_alerts (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, message TEXT);
