-- DAX2 seed rows: the device of System_ID "default" with its tuning, profiles, capabilities,
-- access rules, peripherals, modes, and a blank 1x1 placeholder image for the logo and icons.

INSERT INTO [OPERATORLOGO] VALUES (1, X'89504E470D0A1A0A0000000D49484452000000010000000108060000001F15C4890000000D49444154789C6360000002000154A24F5D0000000049454E44AE426082');

INSERT INTO [Device_Info] VALUES (1, 'default', 'hdac', 1, 144, '2.1.0', 'DesktopIcon=1,TrayIcon=1,HelpImprove=2,ToastNotification=1');

INSERT INTO [Device_Status] VALUES (1, 1, 'movie');

INSERT INTO [Device_Tuning] VALUES (1, 'default', 0, 0, 0, 0, 192, 200, 16, 80, 0, 0, 96, 12, 10, 200, 10, 10, 10,
    1, 1, 1, 1, 1, 1, 1, 1, 1,
    0, 35, 160, 0, 0, '0,0,0,0', 35, 160,
    '47,141,234,328,469,656,844,1031,1313,1688,2250,3000,3750,4688,5813,7125,9000,11250,13875,19688', '-480,-480,-480,-480,-480,-480,-480,-480,-480,-480,-480,-480,-480,-480,-480,-480,-480,-480,-480,-480',
    '-192,-192,-192,-192,-192,-192,-192,-192,-192,-192,-192,-192,-192,-192,-192,-192,-192,-192,-192,-192', '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0',
    '47,141,234,328,469,656,844,1031,1313,1688,2250,3000,3750,4688,5813,7125,9000,11250,13875,19688', '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ';' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ';' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ';' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ';' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ';' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ';' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ';' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ';' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ';' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0',
    '47,141,234,328,469,656,844,1031,1313,1688,2250,3000,3750,4688,5813,7125,9000,11250,13875,19688', '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ',' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ',' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ',' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ',' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ',' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ',' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ',' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ',' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' || ',' || '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0',
    2, '');

-- A row per Operation_Mode, each a copy of the default tuning.
WITH m(n) AS (VALUES ('normal'), ('laptop'), ('lay_flat'), ('tablet'), ('stand'), ('tent'))
INSERT INTO [Device_Tuning]
    SELECT Device_ID, m.n, System_gain, PreGain, PostGain, Volume_modeler_calibration, Bass_enhancer_boost, Bass_enhancer_cutoff_frequency,
        Bass_enhancer_width, Bass_extraction_cutoff_frequency, Height_filter_mode, Regulator_overdrive, Regulator_relaxation_amount,
        Regulator_timbre_preservation, Virtualizer_speaker_angle, Virtualizer_speaker_start_freq, Virtualizer_front_speaker_angle,
        Virtualizer_height_speaker_angle, Virtualizer_surround_speaker_angle, Intermediate_tuning_volume_modeler_enable,
        Intermediate_tuning_bass_enhancer_enable, Intermediate_tuning_bass_extraction_enable, Intermediate_tuning_process_optimizer_enable,
        Intermediate_tuning_audio_optimizer_enable, Intermediate_tuning_regulator_enable, Intermediate_tuning_regulator_speaker_dist_enable,
        Intermediate_tuning_surround_decoder_enable, Intermediate_tuning_partial_virtualizer_enable, Virtual_bass_mode,
        Virtual_bass_src_freq_low, Virtual_bass_src_freq_high, Virtual_bass_overall_gain, Virtual_bass_slope_gain, Virtual_bass_subgains,
        Virtual_bass_mix_freq_low, Virtual_bass_mix_freq_high, Regulator_band_centers, Regulator_low_thresholds, Regulator_high_thresholds,
        Regulator_isolated_bands, Audio_optimizer_freq, Audio_optimizer_gains, Process_optimizer_freq, Process_optimizer_gains,
        Partial_output_channels, Partial_output_matrix
    FROM [Device_Tuning], m WHERE Name = 'default';

-- Every profile, and "off" with its processing turned off. The graphic equalizer is on in Personalize.
WITH p(n, e, g) AS (VALUES ('movie', 1, 0), ('music', 1, 0), ('game', 1, 0), ('voice', 1, 0), ('personalize', 1, 1), ('dynamic', 1, 0), ('off', 0, 0))
INSERT INTO [Profile_Tuning]
    SELECT 1, p.n, 0, 0, 0, 0, 0, 0, 0, 0, NULL, p.g, p.e, 10, p.e, p.e, p.e, p.e, p.e, p.e, p.e, p.e, p.e, p.e, p.e, p.e, 0, '47,141,234,328,469,656,844,1031,1313,1688,2250,3000,3750,4688,5813,7125,9000,11250,13875,19688', '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0', '47,141,234,328,469,656,844,1031,1313,1688,2250,3000,3750,4688,5813,7125,9000,11250,13875,19688', '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0' FROM p;

INSERT INTO [Profile_EndpointPort]
    SELECT 1, Profile, 'default', -320, -320 FROM [Profile_Tuning];

WITH t(n) AS (VALUES ('speaker'), ('headphone'))
INSERT INTO [Profile_EndpointType]
    SELECT 1, p.Profile, t.n, 0, 0, p.Ieq_enable, 7, 0, 5, 0, 48, p.Ieq_enable FROM [Profile_Tuning] AS p, t;

WITH c(n, v) AS (VALUES ('media_intelligence', 1), ('volume_leveler', 1), ('dialog_enhancer', 1), ('virtual_bass', 1), ('bass_enhancer', 1),
        ('surround_virtualizer', 3), ('graphic_equalizer', 1), ('intelligent_equalizer', 1), ('audio_optimizer', 1), ('audio_regulator', 1),
        ('surround_decoder', 1), ('volume_maximizer', 1))
INSERT INTO [CAPABILITIES]
    SELECT 'hdac', c.n, c.v FROM c;

-- UserName, IsFentetiaApp, CanChangeTechnology, CanChangeProfile, CanTurnFentetiaOff, CanChangeEQ
INSERT INTO [ACCESSRULES] VALUES ('{5B54DBBC-1F9B-41FC-9AA1-E99CEFE52D32}', 1, 1, 1, 1, 1);
INSERT INTO [ACCESSRULES] VALUES ('{3E9E420C-B11C-4092-9BE2-CAF6BAD7DBD5}', 1, 1, 1, 1, 1);
INSERT INTO [ACCESSRULES] VALUES ('{B94BA572-658F-40E6-861D-DFB7BB4001A8}', 0, 1, 1, 1, 1);
INSERT INTO [ACCESSRULES] VALUES ('ZentaTor', 0, 0, 1, 1, 0);

WITH d(i, b, m) AS (VALUES (1, 'Fentetia', 'Studio'), (2, 'Evritra', 'Travel'), (3, 'Generic', 'Earbuds'))
INSERT INTO [DEVICEDATA]
    SELECT d.i, 'peripheral' || d.i, d.b, d.m, o.Operator_Logo FROM d, [OPERATORLOGO] AS o;

WITH m(i, n) AS (VALUES (0, 'normal'), (1, 'laptop'), (2, 'lay_flat'), (3, 'tablet'), (4, 'stand'), (5, 'tent'))
INSERT INTO [Mode_Info]
    SELECT m.i, o.Id, m.n, o.Operator_Logo FROM m, [OPERATORLOGO] AS o;
