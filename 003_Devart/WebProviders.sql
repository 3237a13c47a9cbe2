-- The tables of the ASP.NET providers (membership, roles, profiles, personalization, session state,
-- site map, web events). Plain SQL that runs on Oracle and on the stand-in alike.
CREATE TABLE aspnet_Applications (
  ApplicationId RAW(16) PRIMARY KEY,
  ApplicationName VARCHAR2(256) NOT NULL,
  LoweredApplicationName VARCHAR2(256) NOT NULL UNIQUE
);
CREATE TABLE aspnet_Users (
  UserId RAW(16) PRIMARY KEY,
  ApplicationId RAW(16) NOT NULL REFERENCES aspnet_Applications (ApplicationId),
  UserName VARCHAR2(256) NOT NULL,
  LoweredUserName VARCHAR2(256) NOT NULL,
  IsAnonymous NUMBER(1) DEFAULT 0 NOT NULL,
  LastActivityDate TIMESTAMP NOT NULL
);
CREATE TABLE aspnet_Membership (
  UserId RAW(16) PRIMARY KEY REFERENCES aspnet_Users (UserId),
  Password VARCHAR2(128) NOT NULL,
  PasswordFormat NUMBER(10) NOT NULL,
  PasswordSalt VARCHAR2(128) NOT NULL,
  Email VARCHAR2(256),
  LoweredEmail VARCHAR2(256),
  PasswordQuestion VARCHAR2(256),
  PasswordAnswer VARCHAR2(128),
  IsApproved NUMBER(1) NOT NULL,
  IsLockedOut NUMBER(1) NOT NULL,
  CreateDate TIMESTAMP NOT NULL,
  LastLoginDate TIMESTAMP NOT NULL,
  LastPasswordChangedDate TIMESTAMP NOT NULL,
  LastLockoutDate TIMESTAMP NOT NULL,
  FailedPasswordAttemptCount NUMBER(10) NOT NULL,
  FailedPasswordAttemptStart TIMESTAMP NOT NULL,
  FailedAnswerAttemptCount NUMBER(10) NOT NULL,
  FailedAnswerAttemptStart TIMESTAMP NOT NULL,
  Comments VARCHAR2(3000)
);
CREATE TABLE aspnet_Roles (
  RoleId RAW(16) PRIMARY KEY,
  ApplicationId RAW(16) NOT NULL REFERENCES aspnet_Applications (ApplicationId),
  RoleName VARCHAR2(256) NOT NULL,
  LoweredRoleName VARCHAR2(256) NOT NULL
);
CREATE TABLE aspnet_UsersInRoles (
  UserId RAW(16) NOT NULL REFERENCES aspnet_Users (UserId),
  RoleId RAW(16) NOT NULL REFERENCES aspnet_Roles (RoleId),
  PRIMARY KEY (UserId, RoleId)
);
CREATE TABLE aspnet_Profile (
  UserId RAW(16) PRIMARY KEY REFERENCES aspnet_Users (UserId),
  PropertyNames CLOB NOT NULL,
  PropertyValuesString CLOB NOT NULL,
  PropertyValuesBinary BLOB NOT NULL,
  LastUpdatedDate TIMESTAMP NOT NULL
);
CREATE TABLE aspnet_Paths (
  PathId RAW(16) PRIMARY KEY,
  ApplicationId RAW(16) NOT NULL REFERENCES aspnet_Applications (ApplicationId),
  Path VARCHAR2(256) NOT NULL,
  LoweredPath VARCHAR2(256) NOT NULL
);
CREATE TABLE aspnet_PersonalizationAllUsers (
  PathId RAW(16) PRIMARY KEY REFERENCES aspnet_Paths (PathId),
  PageSettings BLOB NOT NULL,
  LastUpdatedDate TIMESTAMP NOT NULL
);
CREATE TABLE aspnet_PersonalizationPerUser (
  PathId RAW(16) NOT NULL REFERENCES aspnet_Paths (PathId),
  UserId RAW(16) NOT NULL REFERENCES aspnet_Users (UserId),
  PageSettings BLOB NOT NULL,
  LastUpdatedDate TIMESTAMP NOT NULL,
  PRIMARY KEY (PathId, UserId)
);
CREATE TABLE aspnet_SessionState (
  SessionId VARCHAR2(300) PRIMARY KEY,
  Created TIMESTAMP NOT NULL,
  Expires TIMESTAMP NOT NULL,
  LockDate TIMESTAMP NOT NULL,
  LockId NUMBER(10) NOT NULL,
  Timeout NUMBER(10) NOT NULL,
  Locked NUMBER(1) NOT NULL,
  SessionItems BLOB,
  Flags NUMBER(10) NOT NULL
);
CREATE TABLE aspnet_SiteMap (
  Id NUMBER(10) PRIMARY KEY,
  Title VARCHAR2(256),
  Description VARCHAR2(512),
  Url VARCHAR2(512),
  Roles VARCHAR2(512),
  Parent NUMBER(10)
);
CREATE TABLE aspnet_WebEvent_Events (
  EventId CHAR(32) PRIMARY KEY,
  EventTimeUtc TIMESTAMP NOT NULL,
  EventTime TIMESTAMP NOT NULL,
  EventType VARCHAR2(256) NOT NULL,
  EventSequence NUMBER(19) NOT NULL,
  EventOccurrence NUMBER(19) NOT NULL,
  EventCode NUMBER(10) NOT NULL,
  EventDetailCode NUMBER(10) NOT NULL,
  Message VARCHAR2(1024),
  ApplicationPath VARCHAR2(256),
  ApplicationVirtualPath VARCHAR2(256),
  MachineName VARCHAR2(256) NOT NULL,
  RequestUrl VARCHAR2(1024),
  ExceptionType VARCHAR2(256),
  Details CLOB
);
