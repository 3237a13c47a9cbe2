-- A small stand-in database for ReportHost: two accounts and one table.
INSERT INTO all_users (username, password, user_id) VALUES ('SCOTT', 'tiger', 1), ('HR', 'hr', 2);
CREATE TABLE dept (deptno NUMBER PRIMARY KEY, dname VARCHAR2(14), loc VARCHAR2(13));
INSERT INTO dept VALUES (10, 'ACCOUNTING', 'NEW YORK'), (20, 'RESEARCH', 'DALLAS'), (30, 'SALES', 'CHICAGO');
