using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Reflection;
using SqlEngine;

namespace DAX2
{
    /// <summary>
    /// Keeps the tuning of one device (SystemID) in the DAX2 database. The rows it hands out are the
    /// context's tracked rows: change them and call UpdateDatabase to save them.
    /// </summary>
    public class DBHelper : IDisposable
    {
        readonly object m_lock = new object();
        SqlEngineConnection m_connection;
        DBContext m_ctx;

        public string SystemID { get; set; }

        /// <summary>
        /// The current Operation_Mode name; it picks the Device_Tuning row of that name.
        /// </summary>
        public string Mode { get; set; }

        /// <summary>
        /// The name of the current (default) endpoint, as given to CheckEndpoint.
        /// </summary>
        public string EndpointGUID { get; set; }

        public event EventHandler<DatabaseUpdatedEventArgs> DatabaseUpdatedEvent;

        /// <summary>
        /// The database file: the DAX2_DB environment variable, else DAX2.db in the machine's
        /// common application data folder.
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("DAX2_DB")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fentetia", "DAX2", "DAX2.db");
            }
        }

        /// <summary>
        /// Opens the database, and creates it from the shipped schema and seed rows when it is
        /// missing or when recreate is set.
        /// </summary>
        public void Initialize(bool recreate)
        {
            lock (m_lock)
            {
                string path = DatabasePath;
                if (recreate && File.Exists(path))
                    File.Delete(path);

                bool create = !File.Exists(path);
                if (create)
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));

                m_connection = new SqlEngineConnection(path);
                m_connection.Open();
                if (create)
                {
                    RunScript("DAX2.sql");
                    RunScript("DAX2_seed.sql");
                }
                m_ctx = new DBContext(m_connection);
            }
        }

        void RunScript(string name)
        {
            using (var reader = new StreamReader(typeof(DBHelper).Assembly.GetManifestResourceStream(name)))
            using (var cmd = m_connection.CreateCommand())
            {
                cmd.CommandText = reader.ReadToEnd();
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                if (m_ctx != null)
                    m_ctx.Dispose();
                if (m_connection != null)
                    m_connection.Dispose();
                m_ctx = null;
                m_connection = null;
            }
        }

        /// <summary>
        /// Saves the changed rows, then tells the listeners that the tuning changed.
        /// </summary>
        public void UpdateDatabase()
        {
            int endpointId;
            lock (m_lock)
            {
                m_ctx.SubmitChanges();
                Device_Endpoints ep = CurrentEndpoint();
                endpointId = ep == null ? -1 : ep.Endpoint_ID;
            }

            var handler = DatabaseUpdatedEvent;
            if (handler != null)
                handler(this, new DatabaseUpdatedEventArgs(endpointId));
        }

        #region Device and status

        public Device_Info GetDeviceInfo()
        {
            lock (m_lock)
                return DBQueryUtility.m_getDeviceInfoIDFunc(m_ctx, SystemID);
        }

        public Device_Status GetDeviceStatus()
        {
            lock (m_lock)
            {
                int deviceId = GetDeviceInfo().Device_ID;
                return m_ctx.Device_Status.First(s => s.Device_ID == deviceId);
            }
        }

        public string GetDAPVersion()
        {
            return GetDeviceInfo().DAP_Version;
        }

        public string GetInstallOptions()
        {
            return GetDeviceInfo().Install_Options;
        }

        /// <summary>
        /// The profile that applies now: "off" while the effect is disabled.
        /// </summary>
        public string GetCurrentProfile()
        {
            Device_Status status = GetDeviceStatus();
            return status.IsFentetiaEnabled == 0 ? DBMappings.ProfileMapping[(int)ProfileIndex.Off] : status.Active_Profile;
        }

        /// <summary>
        /// The stored profile, also while the effect is disabled.
        /// </summary>
        public string GetSelectedProfile()
        {
            return GetDeviceStatus().Active_Profile;
        }

        public void SetActiveProfile(string profile)
        {
            GetDeviceStatus().Active_Profile = profile;
            UpdateDatabase();
        }

        public void SetFentetiaEnabled(int enabled)
        {
            GetDeviceStatus().IsFentetiaEnabled = enabled;
            UpdateDatabase();
        }

        public bool IsValidAccess(string userName, string access)
        {
            lock (m_lock)
            {
                ACCESSRULES rule = DBQueryUtility.m_getAccessRulesFunc(m_ctx, userName);
                PropertyInfo column = typeof(ACCESSRULES).GetProperty(access);
                return rule != null && column != null && (int?)column.GetValue(rule) == 1;
            }
        }

        public Dictionary<string, int> GetCapabilites()
        {
            lock (m_lock)
                return DBQueryUtility.m_getCapabilitesFunc(m_ctx, SystemID).ToDictionary(c => c.Capability, c => c.Value);
        }

        public bool IsAvailableCapability(string capability)
        {
            int value;
            return GetCapabilites().TryGetValue(capability, out value) && value != 0;
        }

        #endregion

        #region Current rows

        Device_Endpoints CurrentEndpoint()
        {
            if (EndpointGUID == null)
                return null;
            return DBQueryUtility.m_getDeviceEndpointsBySSIDFunc(m_ctx, SystemID, EndpointGUID).FirstOrDefault();
        }

        /// <summary>
        /// The Device_Tuning row named after the current Mode, else the "default" row.
        /// </summary>
        public Device_Tuning GetCurrentDeviceTuning()
        {
            lock (m_lock)
            {
                int deviceId = GetDeviceInfo().Device_ID;
                return DBQueryUtility.m_getDeviceTuningFunc(m_ctx, deviceId, Mode ?? "default").FirstOrDefault()
                    ?? DBQueryUtility.m_getDeviceTuningFunc(m_ctx, deviceId, "default").FirstOrDefault();
            }
        }

        public Profile_Tuning GetCurrentProfileTuning()
        {
            lock (m_lock)
            {
                string profile = GetCurrentProfile();
                return DBQueryUtility.m_getProfileTuningFunc(m_ctx, SystemID).ToList().FirstOrDefault(p => p.Profile == profile);
            }
        }

        /// <summary>
        /// The current endpoint's port rows; an endpoint that was never registered uses "default".
        /// </summary>
        public Profile_EndpointPort GetCurrentProfileEndpointPort()
        {
            lock (m_lock)
            {
                Device_Endpoints ep = CurrentEndpoint();
                return DBQueryUtility.m_getProfileEndpointPortFunc(m_ctx, SystemID, GetCurrentProfile(), ep == null ? "default" : ep.Endpoint_Port).FirstOrDefault();
            }
        }

        /// <summary>
        /// Headphones and headsets use the "headphone" rows, every other form factor "speaker".
        /// </summary>
        static string EndpointTypeOf(int? formFactor)
        {
            return formFactor == (int)EndpointFormFactor.Headphones || formFactor == (int)EndpointFormFactor.Headset ? "headphone" : "speaker";
        }

        public Profile_EndpointType GetCurrentProfileEndpointType()
        {
            lock (m_lock)
            {
                Device_Endpoints ep = CurrentEndpoint();
                return DBQueryUtility.m_getProfileEndpointTypeFunc(m_ctx, SystemID, GetCurrentProfile(), EndpointTypeOf(ep == null ? null : ep.Form_Factor)).FirstOrDefault();
            }
        }

        public Dictionary<string, Profile_EndpointType> GetCurrentProfileEndpointTypes()
        {
            lock (m_lock)
                return DBQueryUtility.m_getProfileEndpointTypesFunc(m_ctx, SystemID, GetCurrentProfile()).ToDictionary(t => t.Endpoint_Type);
        }

        #endregion

        #region Band arrays

        static string Join<T>(IEnumerable<T> values)
        {
            return values == null ? null : string.Join(",", values);
        }

        static int[] Ints(string text)
        {
            return text == null ? null : text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        static uint[] UInts(string text)
        {
            return text == null ? null : text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray();
        }

        public void GetGEQLevels(out uint[] centers, out int[] gains)
        {
            Profile_Tuning row = GetCurrentProfileTuning();
            centers = UInts(row.Geq_centers);
            gains = Ints(row.Geq_gains);
        }

        /// <summary>
        /// Null centers keep the stored centers.
        /// </summary>
        public void SetGEQLevels(uint[] centers, int[] gains)
        {
            Profile_Tuning row = GetCurrentProfileTuning();
            if (centers != null)
                row.Geq_centers = Join(centers);
            row.Geq_gains = Join(gains);
            UpdateDatabase();
        }

        public void GetIEQLevels(out uint[] centers, out int[] targets)
        {
            Profile_Tuning row = GetCurrentProfileTuning();
            centers = UInts(row.Ieq_centers);
            targets = Ints(row.Ieq_targets);
        }

        public void SetIEQLevels(uint[] centers, int[] targets)
        {
            Profile_Tuning row = GetCurrentProfileTuning();
            row.Ieq_centers = Join(centers);
            row.Ieq_targets = Join(targets);
            UpdateDatabase();
        }

        public void GetRegulatorTuning(out uint[] bandCenters, out int[] lowThresholds, out int[] highThresholds, out int[] isolatedBands)
        {
            Device_Tuning row = GetCurrentDeviceTuning();
            bandCenters = UInts(row.Regulator_band_centers);
            lowThresholds = Ints(row.Regulator_low_thresholds);
            highThresholds = Ints(row.Regulator_high_thresholds);
            isolatedBands = Ints(row.Regulator_isolated_bands);
        }

        public void SetRegulatorTuning(uint[] bandCenters, int[] lowThresholds, int[] highThresholds, int[] isolatedBands)
        {
            Device_Tuning row = GetCurrentDeviceTuning();
            row.Regulator_band_centers = Join(bandCenters);
            row.Regulator_low_thresholds = Join(lowThresholds);
            row.Regulator_high_thresholds = Join(highThresholds);
            row.Regulator_isolated_bands = Join(isolatedBands);
            UpdateDatabase();
        }

        int[][] AudioOptimizerGains(Device_Tuning row)
        {
            // Ten gain sets separated by ';'; an empty set is one that was given as null.
            string[] sets = (row.Audio_optimizer_gains ?? "").Split(';');
            return Enumerable.Range(0, 10).Select(i => i < sets.Length && sets[i] != "" ? Ints(sets[i]) : null).ToArray();
        }

        public void GetAudioOptimizerBands(out uint[] freq, out int[] gains0, out int[] gains1, out int[] gains2, out int[] gains3, out int[] gains4,
            out int[] gains5, out int[] gains6, out int[] gains7, out int[] gains8, out int[] gains9)
        {
            Device_Tuning row = GetCurrentDeviceTuning();
            int[][] g = AudioOptimizerGains(row);
            freq = UInts(row.Audio_optimizer_freq);
            gains0 = g[0]; gains1 = g[1]; gains2 = g[2]; gains3 = g[3]; gains4 = g[4];
            gains5 = g[5]; gains6 = g[6]; gains7 = g[7]; gains8 = g[8]; gains9 = g[9];
        }

        public void SetAudioOptimizerBands(uint[] freq, int[] gains0, int[] gains1, int[] gains2, int[] gains3, int[] gains4,
            int[] gains5, int[] gains6, int[] gains7, int[] gains8, int[] gains9)
        {
            Device_Tuning row = GetCurrentDeviceTuning();
            row.Audio_optimizer_freq = Join(freq);
            row.Audio_optimizer_gains = string.Join(";", new[] { gains0, gains1, gains2, gains3, gains4, gains5, gains6, gains7, gains8, gains9 }.Select(Join));
            UpdateDatabase();
        }

        public void GetProcessOptimizerBands(out uint[] freq, out int[] gains)
        {
            Device_Tuning row = GetCurrentDeviceTuning();
            freq = UInts(row.Process_optimizer_freq);
            gains = Ints(row.Process_optimizer_gains);
        }

        public void SetProcessOptimizerBands(uint[] freq, int[] gains)
        {
            Device_Tuning row = GetCurrentDeviceTuning();
            row.Process_optimizer_freq = Join(freq);
            row.Process_optimizer_gains = Join(gains);
            UpdateDatabase();
        }

        public void GetTuningPartialOutputMode(out uint channels, out int[] matrix)
        {
            Device_Tuning row = GetCurrentDeviceTuning();
            channels = (uint)(row.Partial_output_channels ?? 0);
            matrix = Ints(row.Partial_output_matrix);
        }

        public void SetTuningPartialOutputMode(uint channels, int[] matrix)
        {
            Device_Tuning row = GetCurrentDeviceTuning();
            row.Partial_output_channels = (int)channels;
            row.Partial_output_matrix = Join(matrix);
            UpdateDatabase();
        }

        #endregion

        #region Endpoints and peripherals

        static T Copy<T>(T row)
        {
            return (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(row, null);
        }

        /// <summary>
        /// Gives the id of the endpoint of this name, registering a new name with its own copy of the
        /// "default" port rows of every profile.
        /// </summary>
        public int CheckEndpoint(string name, int formFactor, string friendlyName)
        {
            lock (m_lock)
            {
                Device_Endpoints ep = DBQueryUtility.m_getDeviceEndpointsBySSIDFunc(m_ctx, SystemID, name).FirstOrDefault();
                if (ep != null)
                    return ep.Endpoint_ID;

                int deviceId = GetDeviceInfo().Device_ID;
                ep = new Device_Endpoints
                {
                    Endpoint_ID = (m_ctx.Device_Endpoints.Max(e => (int?)e.Endpoint_ID) ?? 0) + 1,
                    Device_ID = deviceId,
                    Endpoint_Port = name,
                    Description = friendlyName,
                    Form_Factor = formFactor
                };
                m_ctx.Device_Endpoints.InsertOnSubmit(ep);
                foreach (Profile_EndpointPort port in m_ctx.Profile_EndpointPort.Where(p => p.Device_ID == deviceId && p.Endpoint_Port == "default").ToList())
                {
                    Profile_EndpointPort copy = Copy(port);
                    copy.Endpoint_Port = name;
                    m_ctx.Profile_EndpointPort.InsertOnSubmit(copy);
                }
                m_ctx.SubmitChanges();
                return ep.Endpoint_ID;
            }
        }

        public void getEndpointInfo(int endpointId, out string friendlyName, out uint formFactor)
        {
            lock (m_lock)
            {
                Device_Endpoints ep = DBQueryUtility.m_getDeviceAllEndpointsFunc(m_ctx, SystemID).FirstOrDefault(e => e.Endpoint_ID == endpointId);
                friendlyName = ep == null ? null : ep.Description;
                formFactor = ep == null ? 0 : (uint)(ep.Form_Factor ?? 0);
            }
        }

        List<int> PeripheralIds()
        {
            return m_ctx.DEVICEDATA.Select(d => d.Dev_id).ToList().OrderBy(id => id).ToList();
        }

        public int GetPeripheralCount()
        {
            lock (m_lock)
                return PeripheralIds().Count;
        }

        /// <summary>
        /// The id of the peripheral at index, or -1 past the list.
        /// </summary>
        public int GetPeripheralId(int index)
        {
            lock (m_lock)
            {
                List<int> ids = PeripheralIds();
                return index >= 0 && index < ids.Count ? ids[index] : -1;
            }
        }

        public PeripheralData GetPeripheralData(int peripheralId)
        {
            lock (m_lock)
            {
                DEVICEDATA data = DBQueryUtility.m_getDeviceDataByIDFunc(m_ctx, peripheralId);
                if (data == null)
                    return null;
                return new PeripheralData { brand = data.Brand, model = data.Model, deviceBitmap = data.Device_Bitmap == null ? null : data.Device_Bitmap.ToArray() };
            }
        }

        public void SelectPeripheral(string endpointName, int peripheralId)
        {
            lock (m_lock)
            {
                Device_Endpoints ep = DBQueryUtility.m_getDeviceEndpointsBySSIDFunc(m_ctx, SystemID, endpointName).FirstOrDefault();
                if (ep == null)
                    return;
                ep.Peripheral_ID = peripheralId;
                m_ctx.SubmitChanges();
            }
        }

        /// <summary>
        /// The index of the peripheral chosen for the endpoint, or -1 when none is.
        /// </summary>
        public int GetPeripheralIndex(string endpointName)
        {
            lock (m_lock)
            {
                Device_Endpoints ep = DBQueryUtility.m_getDeviceEndpointsBySSIDFunc(m_ctx, SystemID, endpointName).FirstOrDefault();
                if (ep == null || ep.Peripheral_ID == null)
                    return -1;
                return PeripheralIds().IndexOf(ep.Peripheral_ID.Value);
            }
        }

        #endregion

        #region Modes and logo

        public List<string> GetModeList()
        {
            lock (m_lock)
                return DBQueryUtility.m_getDeviceModeListFunc(m_ctx, SystemID).ToList();
        }

        static string ToBase64(Binary image)
        {
            return image == null ? null : Convert.ToBase64String(image.ToArray());
        }

        /// <summary>
        /// The icon of the mode at index, base64-encoded.
        /// </summary>
        public string GetDeviceModeIcon(int index)
        {
            lock (m_lock)
                return ToBase64(DBQueryUtility.m_getDeviceModeIconFunc(m_ctx, SystemID, GetModeList()[index]).FirstOrDefault());
        }

        /// <summary>
        /// The operator's logo, base64-encoded.
        /// </summary>
        public string GetOperatorLogo()
        {
            lock (m_lock)
                return ToBase64(DBQueryUtility.m_getOperatorLogoFunc(m_ctx, SystemID).FirstOrDefault());
        }

        #endregion

        #region Custom records

        /// <summary>
        /// Gives a third-party client its own uniquely named copy of the Personalize profile rows.
        /// </summary>
        public string AddRecordForCustomer(uint clientId)
        {
            lock (m_lock)
            {
                string personalize = DBMappings.ProfileMapping[(int)ProfileIndex.User1];
                string name = personalize + "_" + clientId + "_" + Guid.NewGuid().ToString("N");

                foreach (Profile_Tuning row in DBQueryUtility.m_getProfileTuningFunc(m_ctx, SystemID).ToList().Where(p => p.Profile == personalize))
                {
                    Profile_Tuning copy = Copy(row);
                    copy.Profile = name;
                    m_ctx.Profile_Tuning.InsertOnSubmit(copy);
                }
                foreach (Profile_EndpointPort row in DBQueryUtility.m_getProfileEndpointPortsFunc(m_ctx, SystemID, personalize).ToList())
                {
                    Profile_EndpointPort copy = Copy(row);
                    copy.Profile = name;
                    m_ctx.Profile_EndpointPort.InsertOnSubmit(copy);
                }
                foreach (Profile_EndpointType row in DBQueryUtility.m_getProfileEndpointTypesFunc(m_ctx, SystemID, personalize).ToList())
                {
                    Profile_EndpointType copy = Copy(row);
                    copy.Profile = name;
                    m_ctx.Profile_EndpointType.InsertOnSubmit(copy);
                }
                m_ctx.SubmitChanges();
                return name;
            }
        }

        public void RemoveRecordForCustomer(string name)
        {
            lock (m_lock)
            {
                m_ctx.Profile_Tuning.DeleteAllOnSubmit(m_ctx.Profile_Tuning.Where(p => p.Profile == name).ToList());
                m_ctx.Profile_EndpointPort.DeleteAllOnSubmit(m_ctx.Profile_EndpointPort.Where(p => p.Profile == name).ToList());
                m_ctx.Profile_EndpointType.DeleteAllOnSubmit(m_ctx.Profile_EndpointType.Where(p => p.Profile == name).ToList());
                m_ctx.SubmitChanges();
            }
        }

        #endregion

        #region Tuning data

        static int V(int? value)
        {
            return value ?? 0;
        }

        /// <summary>
        /// Fills every parameter from the current rows but OutputMode, which the driver's control
        /// resolves from its endpoint. Enables that have a device and a profile part are on only
        /// when both are; a missing array is given as an empty one.
        /// </summary>
        public void GetTuningData(ref DAPParameters op)
        {
            lock (m_lock)
            {
                Device_Tuning dt = GetCurrentDeviceTuning();
                Profile_Tuning pt = GetCurrentProfileTuning();
                Profile_EndpointType et = GetCurrentProfileEndpointType();
                Profile_EndpointPort ep = GetCurrentProfileEndpointPort();

                op.SystemGain = V(dt.System_gain);
                op.CalibrationBoost = V(et.Calibration_boost);
                op.VolmaxBoost = V(et.Volmax_boost);
                op.Pregain = V(dt.PreGain);
                op.Postgain = V(dt.PostGain);
                op.VolumeModelerCalibration = V(dt.Volume_modeler_calibration);

                op.VolumeLevelerOutTarget = V(ep.Volume_Leveler_Out_Target);
                op.VolumeLevelerInTarget = V(ep.Volume_Leveler_In_Target);
                op.VolumeModelerEnable = V(dt.Intermediate_tuning_volume_modeler_enable) & V(pt.Intermediate_profile_volume_modeler_enable);
                op.IeqEnable = V(pt.Ieq_enable);
                op.VolumeLevelerEnable = V(et.Volume_leveler_enable);
                op.VolumeLevelerAmount = V(et.Volume_leveler_amount);
                op.IeqAmount = V(pt.Ieq_amount);
                op.IeqBandsCenters = UInts(pt.Ieq_centers) ?? new uint[0];
                op.IeqBandsTargets = Ints(pt.Ieq_targets) ?? new int[0];
                op.IeqBandsCount = (uint)op.IeqBandsCenters.Length;

                op.BassEnhancerEnable = V(dt.Intermediate_tuning_bass_enhancer_enable) & V(pt.Intermediate_profile_bass_enhancer_enable);
                op.BassEnhancerBoost = V(dt.Bass_enhancer_boost);
                op.BassEnhancerCutoffFrequency = (uint)V(dt.Bass_enhancer_cutoff_frequency);
                op.BassEnhancerWidth = V(dt.Bass_enhancer_width);

                op.AudioOptimizerBandsFreq = UInts(dt.Audio_optimizer_freq) ?? new uint[0];
                op.AudioOptimizerBandsCount = (uint)op.AudioOptimizerBandsFreq.Length;
                op.AudioOptimizerBandsGains = AudioOptimizerGains(dt).Select(g => g ?? new int[0]).ToArray();
                op.AudioOptimizerEnable = V(dt.Intermediate_tuning_audio_optimizer_enable) & V(pt.Intermediate_profile_audio_optimizer_enable);

                op.GraphicEqualizerEnable = V(pt.Graphic_equalizer_enable);
                op.GraphicEqualizerBandsFreq = UInts(pt.Geq_centers) ?? new uint[0];
                op.GraphicEqualizerBandsGains = Ints(pt.Geq_gains) ?? new int[0];
                op.GraphicEqualizerBandsCount = (uint)op.GraphicEqualizerBandsFreq.Length;

                op.RegulatorTuningBandCenters = UInts(dt.Regulator_band_centers) ?? new uint[0];
                op.RegulatorTuningLowThresholds = Ints(dt.Regulator_low_thresholds) ?? new int[0];
                op.RegulatorTuningHighThresholds = Ints(dt.Regulator_high_thresholds) ?? new int[0];
                op.RegulatorTuningIsolatedBands = Ints(dt.Regulator_isolated_bands) ?? new int[0];
                op.RegulatorTuningBandsCount = (uint)op.RegulatorTuningBandCenters.Length;
                op.RegulatorEnable = V(dt.Intermediate_tuning_regulator_enable) & V(pt.Intermediate_profile_regulator_enable);
                op.RegulatorSpeakerDistortionEnable = V(dt.Intermediate_tuning_regulator_speaker_dist_enable) & V(pt.Intermediate_profile_regulator_speaker_dist_enable);
                op.RegulatorRelaxationAmount = V(dt.Regulator_relaxation_amount);
                op.RegulatorTimbrePreservation = V(dt.Regulator_timbre_preservation);
                op.RegulatorOverdrive = V(dt.Regulator_overdrive);

                op.VirtualizerHeadphoneReverbGain = V(pt.Virtualizer_headphone_reverb_gain);
                op.VirtualizerSpeakerAngle = (uint)V(dt.Virtualizer_speaker_angle);
                op.VirtualizerSpeakerStartFreq = (uint)V(dt.Virtualizer_speaker_start_freq);

                op.Mi2ieqSteeringEnable = V(pt.Mi_ieq_steering_enable);
                op.Mi2dvLevelerSteeringEnable = V(pt.Mi_dv_leveler_steering_enable);
                op.Mi2dialogEnhancerSteeringEnable = V(pt.Mi_dialog_enhancer_steering_enable);
                op.Mi2surroundCompressorSteeringEnable = V(pt.Mi_surround_compressor_steering_enable);
                op.Mi2dvsqSteeringEnable = op.Mi2surroundCompressorSteeringEnable;

                op.SurroundDecoderEnable = V(dt.Intermediate_tuning_surround_decoder_enable) & V(pt.Intermediate_profile_surround_decoder_enable);
                op.SurroundBoost = V(et.Surround_boost);
                op.DeDucking = V(et.Dialog_enhancer_ducking);
                op.DeAmount = V(et.Dialog_enhancer_amount);
                op.DeEnable = V(et.Dialog_enhancer_enable);
                op.VirtualizerEnable = V(dt.Intermediate_tuning_partial_virtualizer_enable) & V(et.Intermediate_profile_partial_virtualizer_enable);

                op.VirtualBassMode = V(dt.Virtual_bass_mode);
                op.VirtualBassSrcFreqsLow = V(dt.Virtual_bass_src_freq_low);
                op.VirtualBassSrcFreqsHigh = V(dt.Virtual_bass_src_freq_high);
                op.VirtualBassOverallGain = V(dt.Virtual_bass_overall_gain);
                op.VirtualBassSlopeGain = V(dt.Virtual_bass_slope_gain);
                op.VirtualBassSubgains = Ints(dt.Virtual_bass_subgains) ?? new int[0];
                op.VirtualBassSubgainsCount = op.VirtualBassSubgains.Length;
                op.VirtualBassMixFreqsLow = V(dt.Virtual_bass_mix_freq_low);
                op.VirtualBassMixFreqsHigh = V(dt.Virtual_bass_mix_freq_high);

                op.BassExtractionEnable = V(dt.Intermediate_tuning_bass_extraction_enable) & V(pt.Intermediate_profile_bass_extraction_enable);
                op.BassExtractionCutoffFrequency = (uint)V(dt.Bass_extraction_cutoff_frequency);
                op.HeightFilterMode = V(dt.Height_filter_mode);
                op.ProcessOptimizerEnable = V(dt.Intermediate_tuning_process_optimizer_enable) & V(pt.Intermediate_profile_process_optimizer_enable);
                op.ProcessOptimizerBandsFreq = UInts(dt.Process_optimizer_freq) ?? new uint[0];
                op.ProcessOptimizerBandsGains = Ints(dt.Process_optimizer_gains) ?? new int[0];
                op.ProcessOptimizerBandsCount = (uint)op.ProcessOptimizerBandsFreq.Length;
                op.TuningPartialOutputModeChannels = (uint)V(dt.Partial_output_channels);
                op.TuningPartialOutputModeMatrix = Ints(dt.Partial_output_matrix) ?? new int[0];

                op.VirtualizerFrontSpeakerAngle = (uint)V(dt.Virtualizer_front_speaker_angle);
                op.VirtualizerHeightSpeakerAngle = (uint)V(dt.Virtualizer_height_speaker_angle);
                op.VirtualizerSurroundSpeakerAngle = (uint)V(dt.Virtualizer_surround_speaker_angle);
            }
        }

        #endregion
    }
}
