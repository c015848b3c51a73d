-- The database the model layer maps (Models.Entity and ApplicationDbContext), for SQLite.
CREATE TABLE MeetingType (Id INTEGER PRIMARY KEY, Name TEXT);
CREATE TABLE Participate (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Email TEXT, WrapUpNotify BIT NOT NULL DEFAULT 1,
  ReportNotify BIT NOT NULL DEFAULT 1, ReportNoticeNotify BIT NOT NULL DEFAULT 1, IsUnsubscribed BIT NOT NULL DEFAULT 0);
CREATE TABLE Meeting (Id INTEGER PRIMARY KEY AUTOINCREMENT, MeetingID TEXT, Subject TEXT, Status TEXT, Location TEXT, timeZone TEXT,
  ServiceEmail TEXT, StartDate DATETIME, EndDate DATETIME, EnddateUTC DATETIME, RecurrenceId DATETIME, MailDate DATETIME,
  ModifiedDate DATETIME, CreatedDate DATETIME, Duration INTEGER, MeetingtypeId INTEGER REFERENCES MeetingType (Id),
  Organizer INTEGER REFERENCES Participate (Id), isFewParticpants BIT, formId TEXT, SurvayLink TEXT, camaginId INTEGER,
  finalcamaginId INTEGER, SGMessageID TEXT, TemplateSent TEXT, MeetingOverAllRating INTEGER, MeetingOverAllScore DECIMAL,
  RecurringMeeting BIT, RecurringDay TEXT, RecurringFrequancy TEXT, RecurringInterval INTEGER, RecurringUntilDate DATETIME);
CREATE TABLE MeetingUser (Id INTEGER PRIMARY KEY AUTOINCREMENT, MeetingId INTEGER, ParticipateId INTEGER REFERENCES Participate (Id),
  IsOrganizer BIT NOT NULL DEFAULT 0, IsInMeeting BIT, ParticpantRole TEXT, VoteResult INTEGER, VoteRefId TEXT, MeetingRating INTEGER,
  MeetingScore DECIMAL, SelfReflection TEXT, SubmitDate DATETIME, IsMeetingStartOnTimeAnswer TEXT, EffectiveMeetingAnswer TEXT,
  MissingMeetingAnswer TEXT, MeetingFeelingAnswer TEXT, MeetingAdvanceAnswer1to1 TEXT, OtherMeetingAdvanceAnswer1to1 TEXT,
  DoYouKnowMeetingKindAnswer1to1 TEXT, MeetingKindAnswer1to1 TEXT, OtherMeetingKindAnswer1to1 TEXT, QuestionsNotAnswerAnswer1to1 TEXT,
  TypeFormToken TEXT, TypeFormNetworkId TEXT, TypeFormAgent TEXT, SGMessageID TEXT, SGFinalReportMessageID TEXT);
CREATE TABLE Streak (Id INTEGER PRIMARY KEY AUTOINCREMENT, ParticipateId INTEGER, MeetingId INTEGER, TypeId INTEGER, Value INTEGER,
  isActive BIT, StreakDate DATETIME, Description TEXT);
CREATE TABLE EMOJIAnswer (Id INTEGER PRIMARY KEY AUTOINCREMENT, ParticpantId INTEGER, MeetingId INTEGER, Emoji TEXT);
CREATE TABLE Log (Id INTEGER PRIMARY KEY AUTOINCREMENT, LogDate DATETIME, Text TEXT);
CREATE TABLE CanceledMeetingOccurance (Id INTEGER PRIMARY KEY AUTOINCREMENT, MeetingId INTEGER, StartDate DATETIME,
  CanceledDate DATETIME, IsSeriesCanceled BIT, CanceledType TEXT);
CREATE TABLE RecurringMeeting (Id INTEGER PRIMARY KEY AUTOINCREMENT, MeetingId INTEGER, Frequancy TEXT, Interval INTEGER, Days TEXT,
  ByDay TEXT, Weeks TEXT, Months TEXT, ByMonthDay TEXT, UntilDate DATETIME);
CREATE TABLE Settings (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL UNIQUE, Value TEXT);
-- The sign-in store (Portals.Models.ApplicationDbContext).
CREATE TABLE Users (Id TEXT PRIMARY KEY, UserName TEXT NOT NULL, PasswordHash TEXT NOT NULL, Email TEXT NOT NULL,
  FirstName TEXT NOT NULL, LastName TEXT NOT NULL, IsActive BIT NOT NULL, ProfilePicture TEXT);
CREATE TABLE Permissions (Id TEXT PRIMARY KEY, Name TEXT, Description TEXT, PublicName TEXT, GroupName TEXT);
CREATE TABLE Roles (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Description TEXT, DefaultPage TEXT);
CREATE TABLE UserPermissions (UserId TEXT NOT NULL REFERENCES Users (Id), PermissionId TEXT NOT NULL REFERENCES Permissions (Id),
  ParentRoleId INTEGER NOT NULL REFERENCES Roles (Id), PRIMARY KEY (UserId, PermissionId));
