-- DAX2 tuning database schema (SQLite dialect: the engine is the stand-in in stubs/SqlEngine).

CREATE TABLE [Device_Info] (
    [Device_ID] INTEGER NOT NULL,
    [System_ID] TEXT,
    [SKU_Name] TEXT,
    [Opp_logo_id] INTEGER,
    [Geq_maximum_range] INTEGER,
    [DAP_Version] TEXT,
    [Install_Options] TEXT,
    PRIMARY KEY ([Device_ID])
);

CREATE TABLE [Device_Status] (
    [Device_ID] INTEGER NOT NULL,
    [IsFentetiaEnabled] INTEGER NOT NULL,
    [Active_Profile] TEXT,
    PRIMARY KEY ([Device_ID])
);

CREATE TABLE [Profile_Tuning] (
    [Device_ID] INTEGER NOT NULL,
    [Profile] TEXT,
    [Bass] INTEGER,
    [Treble] INTEGER,
    [Loudness] INTEGER,
    [Stereo_Balance] INTEGER,
    [Preamp_Attenuator] INTEGER,
    [Fader] INTEGER,
    [Digital_Delay] INTEGER,
    [Mic_Input] INTEGER,
    [User_Name] TEXT,
    [Graphic_equalizer_enable] INTEGER,
    [Ieq_enable] INTEGER,
    [Ieq_amount] INTEGER,
    [Intermediate_profile_volume_modeler_enable] INTEGER,
    [Intermediate_profile_bass_enhancer_enable] INTEGER,
    [Intermediate_profile_bass_extraction_enable] INTEGER,
    [Intermediate_profile_process_optimizer_enable] INTEGER,
    [Intermediate_profile_audio_optimizer_enable] INTEGER,
    [Intermediate_profile_regulator_enable] INTEGER,
    [Intermediate_profile_regulator_speaker_dist_enable] INTEGER,
    [Intermediate_profile_surround_decoder_enable] INTEGER,
    [Mi_ieq_steering_enable] INTEGER,
    [Mi_dv_leveler_steering_enable] INTEGER,
    [Mi_dialog_enhancer_steering_enable] INTEGER,
    [Mi_surround_compressor_steering_enable] INTEGER,
    [Virtualizer_headphone_reverb_gain] INTEGER,
    [Geq_centers] TEXT,
    [Geq_gains] TEXT,
    [Ieq_centers] TEXT,
    [Ieq_targets] TEXT,
    PRIMARY KEY ([Device_ID], [Profile])
);

CREATE TABLE [Profile_EndpointPort] (
    [Device_ID] INTEGER NOT NULL,
    [Profile] TEXT,
    [Endpoint_Port] TEXT,
    [Volume_Leveler_In_Target] INTEGER,
    [Volume_Leveler_Out_Target] INTEGER,
    PRIMARY KEY ([Device_ID], [Profile], [Endpoint_Port])
);

CREATE TABLE [Profile_EndpointType] (
    [Device_ID] INTEGER NOT NULL,
    [Profile] TEXT,
    [Endpoint_Type] TEXT,
    [Calibration_boost] INTEGER,
    [Volmax_boost] INTEGER,
    [Volume_leveler_enable] INTEGER,
    [Volume_leveler_amount] INTEGER,
    [Dialog_enhancer_enable] INTEGER,
    [Dialog_enhancer_amount] INTEGER,
    [Dialog_enhancer_ducking] INTEGER,
    [Surround_boost] INTEGER,
    [Intermediate_profile_partial_virtualizer_enable] INTEGER,
    PRIMARY KEY ([Device_ID], [Profile], [Endpoint_Type])
);

CREATE TABLE [GEQ_Bands] (
    [Device_ID] INTEGER,
    [Id] TEXT,
    [_100] INTEGER,
    [_160] INTEGER,
    [_200] INTEGER,
    [_315] INTEGER,
    [_400] INTEGER,
    [_630] INTEGER,
    [_800] INTEGER,
    [_1k25] INTEGER,
    [_1k6] INTEGER,
    [_2k5] INTEGER,
    [_3k15] INTEGER,
    [_5k] INTEGER,
    [_6k3] INTEGER,
    [_8k] INTEGER,
    [_10k] INTEGER,
    PRIMARY KEY ([Device_ID], [Id])
);

CREATE TABLE [IEQ_Bands] (
    [Device_ID] INTEGER,
    [Id] TEXT,
    [_31_5Hz] INTEGER,
    [_40Hz] INTEGER,
    [_50Hz] INTEGER,
    [_63Hz] INTEGER,
    [_80Hz] INTEGER,
    [_100Hz] INTEGER,
    [_125Hz] INTEGER,
    [_160Hz] INTEGER,
    [_200Hz] INTEGER,
    [_250Hz] INTEGER,
    [_315Hz] INTEGER,
    [_400Hz] INTEGER,
    [_500Hz] INTEGER,
    [_630Hz] INTEGER,
    [_800Hz] INTEGER,
    [_1kHz] INTEGER,
    [_1k25Hz] INTEGER,
    [_1k6Hz] INTEGER,
    [_2kHz] INTEGER,
    [_2k5Hz] INTEGER,
    [_3k15Hz] INTEGER,
    [_4kHz] INTEGER,
    [_5kHz] INTEGER,
    [_6k3Hz] INTEGER,
    [_8kHz] INTEGER,
    [_10kHz] INTEGER,
    [_12k5Hz] INTEGER,
    [_16kHz] INTEGER,
    [_20kHz] INTEGER,
    PRIMARY KEY ([Device_ID], [Id])
);

CREATE TABLE [Device_Endpoints] (
    [Endpoint_ID] INTEGER NOT NULL,
    [Device_ID] INTEGER,
    [Endpoint_Port] TEXT,
    [Mode] TEXT,
    [Endpoint_Gain] INTEGER,
    [Endpoint_Launch_Volume] INTEGER,
    [Endpoint_Mode_Pass_Through] INTEGER,
    [Active] INTEGER,
    [Static_Mute] INTEGER,
    [Temp_Mute] INTEGER,
    [DSP_SPL_Degradation_Level] INTEGER,
    [DSP_Delay] INTEGER,
    [DIP_Switch_Address] INTEGER,
    [DIP_Switch_Address_2] INTEGER,
    [DIP_Switch_Address_3] INTEGER,
    [Notes] TEXT,
    [Description] TEXT,
    [Form_Factor] INTEGER,
    [Peripheral_ID] INTEGER,
    PRIMARY KEY ([Endpoint_ID])
);

CREATE TABLE [Device_Tuning] (
    [Device_ID] INTEGER NOT NULL,
    [Name] TEXT,
    [System_gain] INTEGER,
    [PreGain] INTEGER,
    [PostGain] INTEGER,
    [Volume_modeler_calibration] INTEGER,
    [Bass_enhancer_boost] INTEGER,
    [Bass_enhancer_cutoff_frequency] INTEGER,
    [Bass_enhancer_width] INTEGER,
    [Bass_extraction_cutoff_frequency] INTEGER,
    [Height_filter_mode] INTEGER,
    [Regulator_overdrive] INTEGER,
    [Regulator_relaxation_amount] INTEGER,
    [Regulator_timbre_preservation] INTEGER,
    [Virtualizer_speaker_angle] INTEGER,
    [Virtualizer_speaker_start_freq] INTEGER,
    [Virtualizer_front_speaker_angle] INTEGER,
    [Virtualizer_height_speaker_angle] INTEGER,
    [Virtualizer_surround_speaker_angle] INTEGER,
    [Intermediate_tuning_volume_modeler_enable] INTEGER,
    [Intermediate_tuning_bass_enhancer_enable] INTEGER,
    [Intermediate_tuning_bass_extraction_enable] INTEGER,
    [Intermediate_tuning_process_optimizer_enable] INTEGER,
    [Intermediate_tuning_audio_optimizer_enable] INTEGER,
    [Intermediate_tuning_regulator_enable] INTEGER,
    [Intermediate_tuning_regulator_speaker_dist_enable] INTEGER,
    [Intermediate_tuning_surround_decoder_enable] INTEGER,
    [Intermediate_tuning_partial_virtualizer_enable] INTEGER,
    [Virtual_bass_mode] INTEGER,
    [Virtual_bass_src_freq_low] INTEGER,
    [Virtual_bass_src_freq_high] INTEGER,
    [Virtual_bass_overall_gain] INTEGER,
    [Virtual_bass_slope_gain] INTEGER,
    [Virtual_bass_subgains] TEXT,
    [Virtual_bass_mix_freq_low] INTEGER,
    [Virtual_bass_mix_freq_high] INTEGER,
    [Regulator_band_centers] TEXT,
    [Regulator_low_thresholds] TEXT,
    [Regulator_high_thresholds] TEXT,
    [Regulator_isolated_bands] TEXT,
    [Audio_optimizer_freq] TEXT,
    [Audio_optimizer_gains] TEXT,
    [Process_optimizer_freq] TEXT,
    [Process_optimizer_gains] TEXT,
    [Partial_output_channels] INTEGER,
    [Partial_output_matrix] TEXT,
    PRIMARY KEY ([Device_ID], [Name])
);

CREATE TABLE [CAPABILITIES] (
    [Device] TEXT,
    [Capability] TEXT,
    [Value] INTEGER NOT NULL,
    PRIMARY KEY ([Device], [Capability])
);

CREATE TABLE [ACCESSRULES] (
    [UserName] TEXT,
    [IsFentetiaApp] INTEGER,
    [CanChangeTechnology] INTEGER,
    [CanChangeProfile] INTEGER,
    [CanTurnFentetiaOff] INTEGER,
    [CanChangeEQ] INTEGER,
    PRIMARY KEY ([UserName])
);

CREATE TABLE [DEVICEDATA] (
    [Dev_id] INTEGER NOT NULL,
    [Id] TEXT,
    [Brand] TEXT,
    [Model] TEXT,
    [Device_Bitmap] BLOB,
    PRIMARY KEY ([Dev_id])
);

CREATE TABLE [OPERATORLOGO] (
    [Id] INTEGER NOT NULL,
    [Operator_Logo] BLOB,
    PRIMARY KEY ([Id])
);

CREATE TABLE [Mode_Info] (
    [Mode_ID] INTEGER NOT NULL,
    [Operator_ID] INTEGER,
    [Operation_Mode_Name] TEXT,
    [Mode_Image] BLOB,
    PRIMARY KEY ([Mode_ID])
);

-- Gives an operator's modes in Mode_ID order.
CREATE INDEX [Mode_Info_Operator] ON [Mode_Info] ([Operator_ID], [Mode_ID]);
