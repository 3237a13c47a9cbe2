-- The example site's data: an account, a table for the grid and the site map.
INSERT INTO all_users (username, password, user_id) VALUES ('SCOTT', 'tiger', 1);
CREATE TABLE items (id NUMBER PRIMARY KEY, name VARCHAR2(30));
INSERT INTO items VALUES (1, 'pear'), (2, 'apple'), (3, 'plum'), (4, 'fig'), (5, 'cherry'), (6, 'lime');
INSERT INTO aspnet_SiteMap (Id, Title, Description, Url, Roles, Parent) VALUES
  (1, 'Home', 'The start page', '/default.aspx', NULL, NULL),
  (2, 'Grid', 'Paged items', '/grid.aspx', NULL, 1),
  (3, 'Account', 'Membership and profile', '/account.aspx', 'users', 1);
