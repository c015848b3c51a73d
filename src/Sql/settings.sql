-- The settings rows (Configuration.Instance) and the meeting types. Outside addresses point at this machine's stand-ins.
INSERT INTO MeetingType (Id, Name) VALUES (1, 'OneToOne'), (2, 'GroupMeeting'), (3, 'BigMeeting');
INSERT INTO Settings (Name, Value) VALUES ('EMAIL', 'meetings@localhost');
INSERT INTO Settings (Name, Value) VALUES ('EMAIL_PASSWORD', 'secret');
INSERT INTO Settings (Name, Value) VALUES ('IMAP_HOST', 'localhost');
INSERT INTO Settings (Name, Value) VALUES ('IMAP_PORT', '10993');
INSERT INTO Settings (Name, Value) VALUES ('TYPEFORM_API_URL', 'http://127.0.0.1:5080');
INSERT INTO Settings (Name, Value) VALUES ('SENDGRID_API_URL', 'http://127.0.0.1:5080');
INSERT INTO Settings (Name, Value) VALUES ('SENDGRID_API_KEY', 'stand-in-key');
INSERT INTO Settings (Name, Value) VALUES ('SITE_DOMAIN', 'http://localhost/');
INSERT INTO Settings (Name, Value) VALUES ('CRYPTO_KEY', 'meetings-portal-link-key');
INSERT INTO Settings (Name, Value) VALUES ('ONE_TO_ONE_SURVEY_TIMEOUT', '60');
INSERT INTO Settings (Name, Value) VALUES ('SURVEY_TIMEOUT', '120');
INSERT INTO Settings (Name, Value) VALUES ('BIG_MEETING_SURVEY_TIMEOUT', '180');
INSERT INTO Settings (Name, Value) VALUES ('ONE_TO_ONE_REMINDER_TIMEOUT', '30');
INSERT INTO Settings (Name, Value) VALUES ('REMINDER_TIMEOUT', '60');
INSERT INTO Settings (Name, Value) VALUES ('BIG_MEETING_REMINDER_TIMEOUT', '90');
