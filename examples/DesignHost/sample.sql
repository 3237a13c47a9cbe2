-- A stand-in database for DesignHost: two accounts and a dictionary with tables, procedures,
-- packages, object types, queue tables and queues.
INSERT INTO all_users (username, password, user_id) VALUES ('SCOTT', 'tiger', 1), ('HR', 'hr', 2);
CREATE TABLE dept (deptno NUMBER PRIMARY KEY, dname VARCHAR2(14), loc VARCHAR2(13));
CREATE TABLE emp (empno NUMBER PRIMARY KEY, ename VARCHAR2(10), deptno NUMBER);
INSERT INTO dept VALUES (10, 'ACCOUNTING', 'NEW YORK'), (20, 'RESEARCH', 'DALLAS');
INSERT INTO emp VALUES (7369, 'SMITH', 20), (7782, 'CLARK', 10);
INSERT INTO all_all_tables (owner, table_name) VALUES ('SCOTT', 'DEPT'), ('SCOTT', 'EMP'), ('HR', 'JOBS');
INSERT INTO all_objects (owner, object_name, object_id, object_type, status) VALUES
  ('SCOTT', 'DEPT', 1, 'TABLE', 'VALID'), ('SCOTT', 'EMP', 2, 'TABLE', 'VALID'), ('HR', 'JOBS', 3, 'TABLE', 'VALID'),
  ('SCOTT', 'RAISE_SALARY', 10, 'PROCEDURE', 'VALID'), ('SCOTT', 'GET_DNAME', 11, 'FUNCTION', 'VALID'),
  ('SCOTT', 'EMP_PKG', 12, 'PACKAGE', 'VALID'), ('HR', 'JOB_PKG', 13, 'PACKAGE', 'INVALID');
INSERT INTO all_arguments (owner, object_name, package_name, object_id, overload, argument_name, position, sequence, data_type, in_out) VALUES
  ('SCOTT', 'RAISE_SALARY', NULL, 10, NULL, 'P_EMPNO', 1, 1, 'NUMBER', 'IN'),
  ('SCOTT', 'RAISE_SALARY', NULL, 10, NULL, 'P_AMOUNT', 2, 2, 'NUMBER', 'IN'),
  ('SCOTT', 'GET_DNAME', NULL, 11, NULL, NULL, 0, 1, 'VARCHAR2', 'OUT'),
  ('SCOTT', 'GET_DNAME', NULL, 11, NULL, 'P_DEPTNO', 1, 2, 'NUMBER', 'IN'),
  ('SCOTT', 'HIRE', 'EMP_PKG', 12, NULL, 'P_ENAME', 1, 1, 'VARCHAR2', 'IN'),
  ('SCOTT', 'HIRE', 'EMP_PKG', 12, NULL, 'RESULT', 2, 2, 'NUMBER', 'OUT'),
  ('SCOTT', 'COUNT_EMPS', 'EMP_PKG', 12, NULL, NULL, 0, 1, 'NUMBER', 'OUT');
INSERT INTO all_types (owner, type_name, typecode) VALUES ('SCOTT', 'ADDRESS_T', 'OBJECT'), ('SCOTT', 'PHONE_T', 'OBJECT'), ('HR', 'JOB_T', 'OBJECT'), (NULL, 'CLOB', 'CLOB');
INSERT INTO all_type_attrs (owner, type_name, attr_name, attr_type_name, attr_no) VALUES ('SCOTT', 'ADDRESS_T', 'STREET', 'VARCHAR2', 1), ('SCOTT', 'ADDRESS_T', 'CITY', 'VARCHAR2', 2);
INSERT INTO all_coll_types (owner, type_name, coll_type, elem_type_owner, elem_type_name) VALUES ('SCOTT', 'ADDRESS_LIST', 'TABLE', 'SCOTT', 'ADDRESS_T'), ('SCOTT', 'PHONE_LIST', 'VARYING ARRAY', 'SCOTT', 'PHONE_T'),
  ('SCOTT', 'TEXT_LIST', 'TABLE', NULL, 'CLOB'), ('HR', 'JOB_LIST', 'TABLE', 'HR', 'JOB_T');
INSERT INTO all_queue_tables (owner, queue_table, object_type) VALUES ('SCOTT', 'ORDERS_QT', 'SCOTT.ADDRESS_T'), ('SCOTT', 'EVENTS_QT', 'RAW'), ('HR', 'JOBS_QT', 'RAW');
INSERT INTO all_queues (owner, name, queue_table) VALUES ('SCOTT', 'ORDERS_Q', 'ORDERS_QT'), ('SCOTT', 'ORDERS_EXCEPTIONS', 'ORDERS_QT'), ('SCOTT', 'EVENTS_Q', 'EVENTS_QT');
