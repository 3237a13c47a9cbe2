-- A stand-in database for IdeHost: an account and a dictionary with procedures, functions, an
-- overloaded package procedure, indexes and primary keys.
INSERT INTO all_users (username, password, user_id) VALUES ('SCOTT', 'tiger', 1);
INSERT INTO all_all_tables (owner, table_name) VALUES ('SCOTT', 'DEPT'), ('SCOTT', 'EMP');
INSERT INTO all_objects (owner, object_name, object_id, object_type) VALUES
  ('SCOTT', 'RAISE_SALARY', 10, 'PROCEDURE'), ('SCOTT', 'FIRE', 11, 'PROCEDURE'), ('SCOTT', 'RESET_ALL', 12, 'PROCEDURE'),
  ('SCOTT', 'GET_DNAME', 20, 'FUNCTION'), ('SCOTT', 'EMP_COUNT', 21, 'FUNCTION'), ('SCOTT', 'EMP_PKG', 30, 'PACKAGE');
INSERT INTO all_arguments (owner, object_name, package_name, object_id, overload, argument_name, position, sequence, data_type, in_out, data_length) VALUES
  ('SCOTT', 'RAISE_SALARY', NULL, 10, NULL, 'P_EMPNO', 1, 1, 'NUMBER', 'IN', 22),
  ('SCOTT', 'RAISE_SALARY', NULL, 10, NULL, 'P_AMOUNT', 2, 2, 'NUMBER', 'IN', 22),
  ('SCOTT', 'FIRE', NULL, 11, NULL, 'P_EMPNO', 1, 1, 'NUMBER', 'IN', 22),
  ('SCOTT', 'GET_DNAME', NULL, 20, NULL, NULL, 0, 1, 'VARCHAR2', 'OUT', 14),
  ('SCOTT', 'GET_DNAME', NULL, 20, NULL, 'P_DEPTNO', 1, 2, 'NUMBER', 'IN', 22),
  ('SCOTT', 'EMP_COUNT', NULL, 21, NULL, NULL, 0, 1, 'NUMBER', 'OUT', 22),
  ('SCOTT', 'HIRE', 'EMP_PKG', 30, '1', 'P_ENAME', 1, 1, 'VARCHAR2', 'IN', 10),
  ('SCOTT', 'HIRE', 'EMP_PKG', 30, '2', 'P_ENAME', 1, 1, 'VARCHAR2', 'IN', 10),
  ('SCOTT', 'HIRE', 'EMP_PKG', 30, '2', 'P_DEPTNO', 2, 2, 'NUMBER', 'IN', 22),
  ('SCOTT', 'COUNT_EMPS', 'EMP_PKG', 30, NULL, NULL, 0, 1, 'NUMBER', 'OUT', 22);
INSERT INTO all_indexes (owner, index_name, table_owner, table_name, uniqueness) VALUES
  ('SCOTT', 'EMP_ENAME_IX', 'SCOTT', 'EMP', 'NONUNIQUE'), ('SCOTT', 'DEPT_DNAME_UK', 'SCOTT', 'DEPT', 'UNIQUE');
INSERT INTO all_constraints (owner, constraint_name, constraint_type, table_name) VALUES
  ('SCOTT', 'EMP_PK', 'P', 'EMP'), ('SCOTT', 'DEPT_PK', 'P', 'DEPT');
