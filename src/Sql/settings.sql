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
-- Wrap-up survey mail and Typeform forms (stand-in addresses: stubs/ApiStub on http://127.0.0.1:5080)
INSERT INTO Settings (Name, Value) VALUES ('SURVEY_HTML_TEMPLATE', '<html><body>
<p>It is time to wrap up [MEETINGNAME] of [MEETINGDATE] at [MEETINGTIME] (organizer: [MEETINGORGANIZER], [PARTICIPANTNUMBERS] participants, recurring: [RECURRING], score: [MEETINGEFFECTIVE], rating: [MEETINGRATING]).</p>
<p><a href="http://127.0.0.1:5080/to/%5BFORMID%5D#email=%EMAIL%">Open the wrap-up http://127.0.0.1:5080/to/[FORMID]</a> before [MEETINCLOSING].</p>
<p><a href="[EDIT_PREF_LINK]">Edit preferences</a> | <a href="[UNSUBSCRIBE_LINK]">Unsubscribe</a></p>
</body></html>');
INSERT INTO Settings (Name, Value) VALUES ('TYPEFORM_JSON', '{"title": "<TITLE>", "type": "form",
"workspace": {"href": "http://127.0.0.1:5080/workspaces/meetings"},
"hidden": ["email"],
"welcome_screens": [{"ref": "welcome", "title": "<MeetingInfo>"}],
"fields": [
{"ref": "in_meeting", "title": "Were you in the meeting?", "type": "yes_no"},
{"ref": "on_time", "title": "Did the meeting start on time?", "type": "multiple_choice", "properties": {"choices": [{"label": "Yes"}, {"label": "No"}, {"label": "I wasn''t there"}]}},
{"ref": "effective", "title": "Did you get what you needed?", "type": "multiple_choice", "properties": {"choices": [{"label": "Yes"}, {"label": "No"}]}},
{"ref": "rating", "title": "How would you rate the meeting?", "type": "rating", "properties": {"steps": 5, "shape": "star"}},
{"ref": "feeling", "title": "How did the meeting leave you?", "type": "multiple_choice", "properties": {"allow_multiple_selection": true, "choices": [{"label": "Energized"}, {"label": "Curious"}, {"label": "Productive"}, {"label": "Fine"}, {"label": "Overwhelmed"}, {"label": "Stuck"}, {"label": "Disengaged"}]}},
[PARTICPANTQUESTIONSTART]{"ref": "recognize", "title": "Whom would you recognize?", "type": "multiple_choice", "properties": {"allow_multiple_selection": true, "choices": <CHOICES>}},[PARTICPANTQUESTIONEND]
{"ref": "magic_wand", "title": "With a magic wand, what would you change?", "type": "long_text"}
],
"logic": [[LOGICSTART]{"type": "field", "ref": "feeling", "actions": [{"action": "jump", "details": {"to": {"type": "field", "value": "magic_wand"}}, "condition": {"op": "is", "vars": [{"type": "field", "value": "in_meeting"}, {"type": "constant", "value": false}]}}]}[LOGICEND]]
}');
INSERT INTO Settings (Name, Value) VALUES ('1_TYPEFORM_JSON', '{"title": "<TITLE>", "type": "form",
"workspace": {"href": "http://127.0.0.1:5080/workspaces/meetings"},
"hidden": ["email"],
"welcome_screens": [{"ref": "welcome", "title": "<MeetingInfo>"}],
"fields": [
{"ref": "know_kind", "title": "Did you know what kind of meeting it was?", "type": "multiple_choice", "properties": {"choices": [{"label": "Yes"}, {"label": "No"}]}},
{"ref": "kind", "title": "What kind of meeting was it?", "type": "multiple_choice", "properties": {"allow_other_choice": true, "choices": [{"label": "Status update"}, {"label": "Planning"}, {"label": "Coaching"}, {"label": "Feedback"}]}},
{"ref": "advance", "title": "Did the meeting advance your work?", "type": "multiple_choice", "properties": {"allow_other_choice": true, "choices": [{"label": "Yes"}, {"label": "Somewhat"}, {"label": "No"}]}},
{"ref": "questions", "title": "Did you leave with questions not answered?", "type": "multiple_choice", "properties": {"choices": [{"label": "Yes"}, {"label": "No"}]}}
]}');
INSERT INTO Settings (Name, Value) VALUES ('EXPIRE_TYPEFORM', '{"title": "[SUBJECT] [DATE]", "type": "form",
"workspace": {"href": "http://127.0.0.1:5080/workspaces/meetings"},
"fields": [{"ref": "closed", "title": "The wrap-up of [SUBJECT] ([DATE]) closed [EXPIREDMINUTES] minutes after the meeting ended.", "type": "statement"}]}');
INSERT INTO Settings (Name, Value) VALUES ('TYPEFORM_HOOK_URL', 'http://localhost/TypeForm/WebHook');
INSERT INTO Settings (Name, Value) VALUES ('1_TYPEFORM_HOOK_URL', 'http://localhost/TypeForm/WebHook1to1');
-- Final reports: the group report, the not-enough-responses notice and the one-to-one report bodies
INSERT INTO Settings (Name, Value) VALUES ('EMAIL_HTML_TEMPLATE', '<html><body>
<h2>STRETCH Report: [MEETINGNAME]</h2>
<p>[MEETINGDATE], organized by [MEETINGORGANIZER] (recurring: [RECURRING]); the wrap-up closed at [MEETINCLOSING] (form [FORMID]).</p>
<p>[PARTICIPANTNUMBERS] wrap-ups, <strong>[MEETINGCOMPLETION]%</strong> completed; [MEETINGSTARTONTIMETemplate]; <strong>[MEETINGGETTHEYNEED]%</strong> got what they needed. Score [MEETINGEFFECTIVE], rating [MEETINGRATING], mood [MEETINGSATISFICATION] of 7.</p>
<table><tr>[MAGICWANDREFLECTIONS]</tr></table>
[TEMPLATEHEADERSTART]<h3>Recognition</h3>[TEMPLATEHEADEREND]
<table>[MEETINPARTICIPANTLISTSTART]<tr class="[MEETINPARTICIPANTBG]"><td>[MEETINPARTICIPANTLATER]</td><td>[MEETINPARTICIPANTNAME]</td><td>[MEETINPARTICIPANTSCORE]</td><td>[EMAILNAME]</td></tr>[MEETINPARTICIPANTLISTEND]</table>
[STARTEMOJIS]<h3>Magic wands by feeling</h3><table>
<tr><td>Energized</td>[MAGICWANDENERGIZED]</tr><tr><td>Curious</td>[MAGICWANDCURIOUS]</tr><tr><td>Productive</td>[MAGICWANDPRODUCTIVE]</tr><tr><td>Fine</td>[MAGICWANDFINE]</tr>
<tr><td>Overwhelmed</td>[MAGICWANDOVERWHELMED]</tr><tr><td>Stuck</td>[MAGICWANDSTUCK]</tr><tr><td>Disengaged</td>[MAGICWANDDISENGAGED]</tr></table>[ENDEMOJIS]
[WORDCLOUDIMAGESTART]word cloud[WORDCLOUDIMAGEEND]
<h3>My wrap-up</h3>
<table><tr>[SELFREFLECTIONS]</tr><tr>[MYMAGICWAND]</tr></table>
<p>[FEELINGEMOJI]</p>
<p>In [MONUTH] I spent [MINUTS] minutes in [NUMBEROFMEETINGS] meetings I wrapped up.</p>
<p>Got what they needed in meetings I led: [LEADERPERCENTAGE]%, in meetings I was invited to: [INVITEEPERCENTAGE]%.</p>
<p>I recognized myself in [RECOGNIZEMYSELF]% of my wrap-ups.</p>
[WHOIRECOGNIZEDMOSTSTART]<p>[WHOIRECOGNIZEDMOST].</p>[WHOIRECOGNIZEDMOSTEND]
[STARTONTIMEWHENIHOSTSTART]<p>Meetings I host started on time for [STARTONTIMEWHENIHOST]% of wrap-ups.</p>[STARTONTIMEWHENIHOSTEND]
[QUICKSTATSSTART]<h3>This series</h3><p>Started on time: [ONTIMEQUICKSTATS]%. Got what they needed: [WHATTHEYNEEDED]%. [EMOJIQUICKSTATS]</p>[QUICKSTATSEND]
[QUICKSTATSNONRECURINGSTART]<p>Across recent meetings, [WHATTHEYNEEDEDNONRECURING]% got what they needed.</p>[QUICKSTATSNONRECURINGEND]
<p><a href="[EDIT_PREF_LINK]">Edit preferences</a> | <a href="[UNSUBSCRIBE_LINK]">Unsubscribe</a></p>
</body></html>');
INSERT INTO Settings (Name, Value) VALUES ('NO_ENOUGH_RESPONSE_HTML_TEMPLATE', '<html><body>
<p>Not enough of the [PARTICIPANTNUMBERS] participants of [MEETINGNAME] on [MEETINGDATE] at [MEETINGTIME], organized by [MEETINGORGANIZER], completed their STRETCH Wrap-Up by [MEETINCLOSING], so there is no report this time.</p>
<p><a href="[EDIT_PREF_LINK]">Edit preferences</a> | <a href="[UNSUBSCRIBE_LINK]">Unsubscribe</a></p>
</body></html>');
INSERT INTO Settings (Name, Value) VALUES ('1_1Scenario_yes_yes', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you both said it advanced your work; you both named it a [MEETINGKIND] meeting; neither of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario20', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you both said it somewhat advanced your work; you both named it a [MEETINGKIND] meeting; you both left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario21', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you both said it somewhat advanced your work; you both named it a [MEETINGKIND] meeting; neither of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1-1_Kind-Y_Advance-SS_Question-NoAnser', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you both said it somewhat advanced your work; you both named it a [MEETINGKIND] meeting; one of you did not say whether questions were left unanswered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario24', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you both said it somewhat advanced your work; you both named it a [MEETINGKIND] meeting; one of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario19', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you both said it somewhat advanced your work; you named different kinds of meeting; you both left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario23', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you both said it somewhat advanced your work; you named different kinds of meeting; neither of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1-1_Kind-N_Advance-SS_Question-NoAnser', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you both said it somewhat advanced your work; you named different kinds of meeting; one of you did not say whether questions were left unanswered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario22', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you both said it somewhat advanced your work; you named different kinds of meeting; one of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1_1Scenario_advance_noQuestion', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you said it advanced your work (one of you perhaps only somewhat); you both named it a [MEETINGKIND] meeting; you both left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario25', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you said it advanced your work (one of you perhaps only somewhat); you both named it a [MEETINGKIND] meeting; neither of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1-1_Kind-Y_Advance-YY_Question-NoAnser', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you said it advanced your work (one of you perhaps only somewhat); you both named it a [MEETINGKIND] meeting; one of you did not say whether questions were left unanswered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario6', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you said it advanced your work (one of you perhaps only somewhat); you both named it a [MEETINGKIND] meeting; one of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario10', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you said it advanced your work (one of you perhaps only somewhat); you named different kinds of meeting; you both left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario12', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you said it advanced your work (one of you perhaps only somewhat); you named different kinds of meeting; neither of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1-1_Kind-N_Advance-YY_Question-NoAnser', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you said it advanced your work (one of you perhaps only somewhat); you named different kinds of meeting; one of you did not say whether questions were left unanswered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario11', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: you said it advanced your work (one of you perhaps only somewhat); you named different kinds of meeting; one of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario7', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: neither of you said it fully advanced your work; you both named it a [MEETINGKIND] meeting; you both left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario9', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: neither of you said it fully advanced your work; you both named it a [MEETINGKIND] meeting; neither of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1-1_Kind-Y_Advance-NN_Question-NoAnser', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: neither of you said it fully advanced your work; you both named it a [MEETINGKIND] meeting; one of you did not say whether questions were left unanswered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario16', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: neither of you said it fully advanced your work; you both named it a [MEETINGKIND] meeting; one of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1_1Scenario_not_advance', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: neither of you said it fully advanced your work; you named different kinds of meeting; you both left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario14', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: neither of you said it fully advanced your work; you named different kinds of meeting; neither of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1-1_Kind-N_Advance-NN_Question-NoAnser', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: neither of you said it fully advanced your work; you named different kinds of meeting; one of you did not say whether questions were left unanswered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario13', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: neither of you said it fully advanced your work; you named different kinds of meeting; one of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario8', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: one of you said it advanced your work and the other said it did not; you both named it a [MEETINGKIND] meeting; you both left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario17', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: one of you said it advanced your work and the other said it did not; you both named it a [MEETINGKIND] meeting; neither of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1-1_Kind-Y_Advance-YN_Question-NoAnser', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: one of you said it advanced your work and the other said it did not; you both named it a [MEETINGKIND] meeting; one of you did not say whether questions were left unanswered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario18', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: one of you said it advanced your work and the other said it did not; you both named it a [MEETINGKIND] meeting; one of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('scenario15', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: one of you said it advanced your work and the other said it did not; you named different kinds of meeting; you both left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1_1Scenario_not_advance_Nokind_noQuestion', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: one of you said it advanced your work and the other said it did not; you named different kinds of meeting; neither of you left with questions not answered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1-1_Kind-N_Advance-YN_Question-NoAnser', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: one of you said it advanced your work and the other said it did not; you named different kinds of meeting; one of you did not say whether questions were left unanswered.</p>');
INSERT INTO Settings (Name, Value) VALUES ('1_1Scenario_not_advance_Question_Nokind', '<p>STRETCH one-on-one report for [MEETINGNAME] on [MEETINGDATE]: one of you said it advanced your work and the other said it did not; you named different kinds of meeting; one of you left with questions not answered.</p>');
