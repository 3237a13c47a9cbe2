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
CREATE TABLE all_objects (owner TEXT, object_name TEXT, object_id INTEGER, object_type TEXT, status TEXT DEFAULT 'VALID');
CREATE TABLE all_all_tables (owner TEXT, table_name TEXT, nested TEXT DEFAULT 'NO', iot_name TEXT);
CREATE TABLE all_types (owner TEXT, type_name TEXT, typecode TEXT DEFAULT 'OBJECT', incomplete TEXT DEFAULT 'NO');
CREATE TABLE all_type_attrs (owner TEXT, type_name TEXT, attr_name TEXT, attr_type_name TEXT, attr_no INTEGER);
CREATE TABLE all_coll_types (owner TEXT, type_name TEXT, coll_type TEXT, elem_type_owner TEXT, elem_type_name TEXT);
CREATE TABLE all_indexes (owner TEXT, index_name TEXT, table_owner TEXT, table_name TEXT, uniqueness TEXT DEFAULT 'NONUNIQUE');
CREATE TABLE all_constraints (owner TEXT, constraint_name TEXT, constraint_type TEXT, table_name TEXT);
CREATE TABLE all_queue_tables (owner TEXT, queue_table TEXT, object_type TEXT);
CREATE TABLE all_queues (owner TEXT, name TEXT, queue_table TEXT);
CREATE TABLE sys_alerts (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, message TEXT);
