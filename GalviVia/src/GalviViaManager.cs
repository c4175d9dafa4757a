using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace GalviVia
{
    /// <summary>
    /// The class that COM creates for each client of the service. Initialize logs the client in;
    /// every member calls the service with that client's id, and Dispose logs it out.
    /// </summary>
    [ComVisible(true), Guid("8B5EBABD-2E48-4FE9-BB06-4AAEE618A7D8"), ClassInterface(ClassInterfaceType.None), ProgId("GalviVia.GalviViaManager")]
    public class GalviViaManager : IGalviViaManager, IGalviViaManager2, IGalviViaLowLevel2, IGalviViaAdvanced, IGalviViaAdvanced_Spatial,
        IGalviViaEndpointIntelligence, IGalviViaDataTrackInterface, IDisposable
    {
        /// <summary>
        /// The client id from Login, where 0 means not logged in. Every member passes it unchanged,
        /// so a call made before a successful Initialize or after Dispose sends 0.
        /// </summary>
        uint m_id;

        /// <summary>
        /// This goes through GetInstance on every use, and the class keeps no reference of its own
        /// to the result.
        /// </summary>
        static DAX2APIImplement Api
        {
            get { return DAX2APIImplement.GetInstance(); }
        }

        public bool Initialize(string userName)
        {
            // A zero id counts as failure. m_id still holds that 0, so any later call goes out
            // with 0.
            m_id = Api.Login(userName);
            return m_id != 0;
        }

        public void Dispose()
        {
            // Logout runs only for a live id, and m_id is zeroed afterwards. A second Dispose, or
            // a Dispose after a failed Initialize, therefore calls nothing.
            if (m_id != 0)
                Api.Logout(m_id);
            m_id = 0;
        }

        #region IGalviViaManager, IGalviViaManager2

        public bool FentetiaEnable { get { return Api.GetFentetiaEnable(m_id); } set { Api.SetFentetiaEnable(m_id, value); } }
        /// <summary>
        /// This getter passes no client id, unlike its setter and every other getter here.
        /// </summary>
        public int ActiveProfile { get { return Api.GetActiveProfile(); } set { Api.SetActiveProfile(m_id, value); } }
        public int SurroundVirtualizerEnable { get { return Api.GetSurroundVirtualizerEnable(m_id); } set { Api.SetSurroundVirtualizerEnable(m_id, value); } }
        public int DialogEnhancerEnable { get { return Api.GetDialogEnhancerEnable(m_id); } set { Api.SetDialogEnhancerEnable(m_id, value); } }
        public int VolumeLevelerEnable { get { return Api.GetVolumeLevelerEnable(m_id); } set { Api.SetVolumeLevelerEnable(m_id, value); } }
        public int BassEnhancerEnable { get { return Api.GetBassEnhancerEnable(m_id); } set { Api.SetBassEnhancerEnable(m_id, value); } }
        public int[] GEQLevels { get { return Api.GetGEQLevels(m_id); } set { Api.SetGEQLevels(m_id, value); } }
        public void ResetGEQ() { Api.ResetGEQ(m_id); }
        public string DAPVersion { get { return Api.GetDAPVersion(m_id); } }
        public int DeviceMode { get { return Api.GetDeviceMode(m_id); } }
        public int DeviceModeCount { get { return Api.GetDeviceModeCount(m_id); } }
        public string GetDeviceModeName(int index) { return Api.GetDeviceModeName(m_id, index); }
        public string GetDeviceModeIcon(int index) { return Api.GetDeviceModeIcon(m_id, index); }
        public string OperatorInfo { get { return Api.GetOpearatorInfo(m_id); } }

        /// <summary>
        /// The thirteen flags are handed on by position, so their order here must match
        /// Api.GetSystemCapabilities exactly.
        /// </summary>
        public void GetSystemCapabilities(out short MediaIntelligenceEnabled, out short VolumeLevelerEnabled, out short DialogEnchancerEnabled,
            out short VirtualBassEnabled, out short BassEnchancerEnabled, out short SpeakerVirtualizerEnabled, out short HeadphoneVirtualizerEnabled,
            out short GEQEnabled, out short IEQEnabled, out short AudioOptimizerEnabled, out short AudioRegulatorEnabled,
            out short SurroundDecoderEnabled, out short VolumeMaximizerEnabled)
        {
            Api.GetSystemCapabilities(m_id, out MediaIntelligenceEnabled, out VolumeLevelerEnabled, out DialogEnchancerEnabled, out VirtualBassEnabled,
                out BassEnchancerEnabled, out SpeakerVirtualizerEnabled, out HeadphoneVirtualizerEnabled, out GEQEnabled, out IEQEnabled,
                out AudioOptimizerEnabled, out AudioRegulatorEnabled, out SurroundDecoderEnabled, out VolumeMaximizerEnabled);
        }

        public int GetGEQMaximumRange() { return Api.GetGEQMaximumRange(m_id); }

        #endregion

        #region IGalviViaLowLevel, IGalviViaLowLevel2

        public int CalibrationBoost { get { return Api.GetCalibrationBoost(m_id); } set { Api.SetCalibrationBoost(m_id, value); } }
        public int VolmaxBoost { get { return Api.GetVolmaxBoost(m_id); } set { Api.SetVolmaxBoost(m_id, value); } }
        public int VolumeModelerCalibration { get { return Api.GetVolumeModelerCalibration(m_id); } set { Api.SetVolumeModelerCalibration(m_id, value); } }
        public int VolumeLevelerOutTarget { get { return Api.GetVolumeLevelerOutTarget(m_id); } set { Api.SetVolumeLevelerOutTarget(m_id, value); } }
        public int VolumeLevelerInTarget { get { return Api.GetVolumeLevelerInTarget(m_id); } set { Api.SetVolumeLevelerInTarget(m_id, value); } }
        public int VolumeModelerEnable { get { return Api.GetVolumeModelerEnable(m_id); } set { Api.SetVolumeModelerEnable(m_id, value); } }
        public int IeqEnable { get { return Api.GetIeqEnable(m_id); } set { Api.SetIeqEnable(m_id, value); } }
        public int VolumeLevelerEnableLowLevel { get { return Api.GetVolumeLevelerEnableLowLevel(m_id); } set { Api.SetVolumeLevelerEnableLowLevel(m_id, value); } }
        public int VolumeLevelerAmount { get { return Api.GetVolumeLevelerAmount(m_id); } set { Api.SetVolumeLevelerAmount(m_id, value); } }
        public int IeqAmount { get { return Api.GetIeqAmount(m_id); } set { Api.SetIeqAmount(m_id, value); } }
        public int BassEnhancerEnableLowLevel { get { return Api.GetBassEnhancerEnableLowLevel(m_id); } set { Api.SetBassEnhancerEnableLowLevel(m_id, value); } }
        public int BassEnhancerBoost { get { return Api.GetBassEnhancerBoost(m_id); } set { Api.SetBassEnhancerBoost(m_id, value); } }
        public uint BassEnhancerCutoffFrequency { get { return Api.GetBassEnhancerCutoffFrequency(m_id); } set { Api.SetBassEnhancerCutoffFrequency(m_id, value); } }
        public int BassEnhancerWidth { get { return Api.GetBassEnhancerWidth(m_id); } set { Api.SetBassEnhancerWidth(m_id, value); } }
        public int AudioOptimizerEnable { get { return Api.GetAudioOptimizerEnable(m_id); } set { Api.SetAudioOptimizerEnable(m_id, value); } }
        public int GraphicEqualizerEnable { get { return Api.GetGraphicEqualizerEnable(m_id); } set { Api.SetGraphicEqualizerEnable(m_id, value); } }
        public int RegulatorEnable { get { return Api.GetRegulatorEnable(m_id); } set { Api.SetRegulatorEnable(m_id, value); } }
        public int RegulatorSpeakerDistortionEnable { get { return Api.GetRegulatorSpeakerDistortionEnable(m_id); } set { Api.SetRegulatorSpeakerDistortionEnable(m_id, value); } }
        public int RegulatorRelaxationAmount { get { return Api.GetRegulatorRelaxationAmount(m_id); } set { Api.SetRegulatorRelaxationAmount(m_id, value); } }
        public int RegulatorTimbrePreservation { get { return Api.GetRegulatorTimbrePreservation(m_id); } set { Api.SetRegulatorTimbrePreservation(m_id, value); } }
        public int RegulatorOverdrive { get { return Api.GetRegulatorOverdrive(m_id); } set { Api.SetRegulatorOverdrive(m_id, value); } }
        public int VirtualizerEnable { get { return Api.GetVirtualizerEnable(m_id); } set { Api.SetVirtualizerEnable(m_id, value); } }
        public int VirtualizerHeadphoneReverbGain { get { return Api.GetVirtualizerHeadphoneReverbGain(m_id); } set { Api.SetVirtualizerHeadphoneReverbGain(m_id, value); } }
        public uint VirtualizerSpeakerAngle { get { return Api.GetVirtualizerSpeakerAngle(m_id); } set { Api.SetVirtualizerSpeakerAngle(m_id, value); } }
        public uint VirtualizerSpeakerStartFreq { get { return Api.GetVirtualizerSpeakerStartFreq(m_id); } set { Api.SetVirtualizerSpeakerStartFreq(m_id, value); } }
        public int Mi2ieqSteeringEnable { get { return Api.GetMi2ieqSteeringEnable(m_id); } set { Api.SetMi2ieqSteeringEnable(m_id, value); } }
        public int Mi2dvLevelerSteeringEnable { get { return Api.GetMi2dvLevelerSteeringEnable(m_id); } set { Api.SetMi2dvLevelerSteeringEnable(m_id, value); } }
        public int Mi2dialogEnhancerSteeringEnable { get { return Api.GetMi2dialogEnhancerSteeringEnable(m_id); } set { Api.SetMi2dialogEnhancerSteeringEnable(m_id, value); } }
        public int Mi2surroundCompressorSteeringEnable { get { return Api.GetMi2surroundCompressorSteeringEnable(m_id); } set { Api.SetMi2surroundCompressorSteeringEnable(m_id, value); } }
        public int SurroundDecoderEnable { get { return Api.GetSurroundDecoderEnable(m_id); } set { Api.SetSurroundDecoderEnable(m_id, value); } }
        public int SurroundBoost { get { return Api.GetSurroundBoost(m_id); } set { Api.SetSurroundBoost(m_id, value); } }
        public int DeDucking { get { return Api.GetDeDucking(m_id); } set { Api.SetDeDucking(m_id, value); } }
        public int DeAmount { get { return Api.GetDeAmount(m_id); } set { Api.SetDeAmount(m_id, value); } }
        public int DeEnable { get { return Api.GetDeEnable(m_id); } set { Api.SetDeEnable(m_id, value); } }
        public int BassExtractionEnable { get { return Api.GetBassExtractionEnable(m_id); } set { Api.SetBassExtractionEnable(m_id, value); } }
        public uint BassExtractionCutoffFrequency { get { return Api.GetBassExtractionCutoffFrequency(m_id); } set { Api.SetBassExtractionCutoffFrequency(m_id, value); } }
        public int HeightFilterMode { get { return Api.GetHeightFilterMode(m_id); } set { Api.SetHeightFilterMode(m_id, value); } }
        public int ProcessOptimizerEnable { get { return Api.GetProcessOptimizerEnable(m_id); } set { Api.SetProcessOptimizerEnable(m_id, value); } }
        public uint VirtualizerFrontSpeakerAngle { get { return Api.GetVirtualizerFrontSpeakerAngle(m_id); } set { Api.SetVirtualizerFrontSpeakerAngle(m_id, value); } }
        public uint VirtualizerHeightSpeakerAngle { get { return Api.GetVirtualizerHeightSpeakerAngle(m_id); } set { Api.SetVirtualizerHeightSpeakerAngle(m_id, value); } }
        public uint VirtualizerSurroundSpeakerAngle { get { return Api.GetVirtualizerSurroundSpeakerAngle(m_id); } set { Api.SetVirtualizerSurroundSpeakerAngle(m_id, value); } }

        public void SetIeqBands(uint[] centers, int[] targets) { Api.SetIEQLevels(m_id, centers, targets); }
        public void GetIeqBands(out uint[] centers, out int[] targets) { Api.GetIEQLevels(m_id, out centers, out targets); }
        public void SetGraphicEqualizerBands(uint[] centers, int[] Gains) { Api.SetGEQLowLevels(m_id, centers, Gains); }
        public void GetGraphicEqualizerBands(out uint[] centers, out int[] Gains) { Api.GetGEQLowLevels(m_id, out centers, out Gains); }

        public void SetAudioOptimizerBands(uint[] freq, int[] gains0, int[] gains1, int[] gains2, int[] gains3, int[] gains4, int[] gains5, int[] gains6, int[] gains7)
        {
            // This eight-set form passes null for the ninth and tenth gain sets. Only
            // SetAudioOptimizerBands2 sends all ten.
            Api.SetAudioOptimizerBands(m_id, freq, gains0, gains1, gains2, gains3, gains4, gains5, gains6, gains7, null, null);
        }

        public void GetAudioOptimizerBands(out uint[] freq, out int[] gains0, out int[] gains1, out int[] gains2, out int[] gains3, out int[] gains4, out int[] gains5, out int[] gains6, out int[] gains7)
        {
            // Api returns ten gain sets, and this eight-set form drops the last two.
            // GetAudioOptimizerBands2 returns all ten.
            int[] gains8, gains9;
            Api.GetAudioOptimizerBands(m_id, out freq, out gains0, out gains1, out gains2, out gains3, out gains4, out gains5, out gains6, out gains7, out gains8, out gains9);
        }

        public void SetAudioOptimizerBands2(uint[] freq, int[] gains0, int[] gains1, int[] gains2, int[] gains3, int[] gains4, int[] gains5, int[] gains6, int[] gains7, int[] gains8, int[] gains9)
        {
            Api.SetAudioOptimizerBands(m_id, freq, gains0, gains1, gains2, gains3, gains4, gains5, gains6, gains7, gains8, gains9);
        }

        public void GetAudioOptimizerBands2(out uint[] freq, out int[] gains0, out int[] gains1, out int[] gains2, out int[] gains3, out int[] gains4, out int[] gains5, out int[] gains6, out int[] gains7, out int[] gains8, out int[] gains9)
        {
            Api.GetAudioOptimizerBands(m_id, out freq, out gains0, out gains1, out gains2, out gains3, out gains4, out gains5, out gains6, out gains7, out gains8, out gains9);
        }

        public void SetRegulatorTuning(uint[] bandCenters, int[] lowThresholds, int[] highThresholds, int[] isolatedBands)
        {
            Api.SetRegulatorTuning(m_id, bandCenters, lowThresholds, highThresholds, isolatedBands);
        }

        public void GetRegulatorTuning(out uint[] bandCenters, out int[] lowThresholds, out int[] highThresholds, out int[] isolatedBands)
        {
            Api.GetRegulatorTuning(m_id, out bandCenters, out lowThresholds, out highThresholds, out isolatedBands);
        }

        public void SetProcessOptimizerBands(uint[] freq, int[] gains) { Api.SetProcessOptimizerBands(m_id, freq, gains); }
        public void GetProcessOptimizerBands(out uint[] freq, out int[] gains) { Api.GetProcessOptimizerBands(m_id, out freq, out gains); }
        public void SetTuningPartialOutputMode(uint channels, int[] matrix) { Api.SetTuningPartialOutputMode(m_id, channels, matrix); }
        public void GetTuningPartialOutputMode(out uint channels, out int[] matrix) { Api.GetTuningPartialOutputMode(m_id, out channels, out matrix); }

        #endregion

        #region IGalviViaAdvanced, IGalviViaAdvanced_Spatial

        /// <summary>
        /// The matching Unregister calls take only the client id, so the callback is identified by
        /// that id alone.
        /// </summary>
        public void RegisterCallback(IGalviViaEvent callback) { Api.RegisterCallback(m_id, callback); }
        public void UnregisterCallback() { Api.UnregisterCallback(m_id); }
        public void GetVisualizationData(out float[] gain, out float[] excitation) { Api.GetVisualizationData(m_id, out gain, out excitation); }
        public void RegisterVisualizationCallback(IGalviViaVisualizationEvent callback) { Api.RegisterVisualizationCallback(m_id, callback); }
        public void UnregisterVisualizationCallback() { Api.UnregisterVisualizationCallback(m_id); }
        public int GetAPIProcessID() { return Api.GetAPIProcessID(m_id); }
        public void SetClientActive(int clientProcessID) { Api.SetClientActive(m_id, clientProcessID); }
        public bool IsSpatialAudioSupported() { return Api.IsSpatialAudioSupported(m_id); }
        public int GetSpatialAudioStatus() { return Api.GetSpatialAudioStatus(m_id); }
        public void RegisterCallback_Spatial(IGalviViaEvent_Spatial callback) { Api.RegisterCallback_Spatial(m_id, callback); }
        public void UnregisterCallback_Spatial() { Api.UnregisterCallback_Spatial(m_id); }

        #endregion

        #region IGalviViaEndpointIntelligence

        public int EndpointCount { get { return Api.GetEndpointCount(m_id); } }

        public void GetEndpointData(int nIndex, out string friendlyName, out uint formFactor, out bool offloaded, out bool defaultDevice)
        {
            // The endpoint id is received but is not passed out through this interface.
            int endpointId;
            Api.GetEndpointInfo(m_id, nIndex, out endpointId, out friendlyName, out formFactor, out offloaded, out defaultDevice);
        }

        public int SelectedEndpoint { get { return Api.GetSelectedEndpoint(m_id); } set { Api.SetSelectedEndpoint(m_id, value); } }
        public int PeripheralCount { get { return Api.GetPeripheralCount(m_id); } }

        public void GetPeripheralData(int index, out string brand, out string model, out byte[] deviceBitmap)
        {
            // The peripheral id is received but is not passed out through this interface.
            int peripheralId;
            Api.GetPeripheralData(m_id, index, out peripheralId, out brand, out model, out deviceBitmap);
        }

        /// <summary>
        /// This overload names the endpoint by index. The overload below takes only a peripheral
        /// index.
        /// </summary>
        public void SelectPeripheral(int endpointIndex, int periferalIndex) { Api.SelectPeripheral(m_id, endpointIndex, periferalIndex); }
        public int GetSelectedPeripheral(int endpointIndex) { return Api.GetSelectedPeripheral(m_id, endpointIndex); }
        public void SelectPeripheral(int peripheralIndex) { Api.SelectPeripheral(m_id, peripheralIndex); }

        #endregion

        #region IGalviViaDataTrackInterface

        /// <summary>
        /// These three calls go to Analysis, not Api, and carry no client id. They therefore work
        /// whether or not Initialize succeeded.
        /// </summary>
        public void TrackFeatureChange(string featureName) { Analysis.TrackFeature(featureName); }
        public void TrackFeatureTime(string featureGroup, string featureName) { Analysis.TrackExclusiveFeature(featureGroup, featureName); }
        public void TrackFeatureTimeStop(string featureGroup) { Analysis.TrackExclusiveStop(featureGroup); }

        /// <summary>
        /// The HelpImprove choice in the registry: 1 lets usage be recorded.
        /// </summary>
        public int GetTrackState()
        {
            // RegMonitor.RegistryLock orders this read against other registry work that takes the
            // same lock, including SetTrackState.
            lock (RegMonitor.RegistryLock)
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Fentetia\\DAX"))
            {
                object value = key == null ? null : key.GetValue("HelpImprove");
                // A missing key, a missing value or a value of another type all read as 0.
                // SetTrackState writes an int, which the registry stores as a DWORD and returns
                // boxed as int.
                return value is int ? (int)value : 0;
            }
        }

        public void SetTrackState(int state)
        {
            lock (RegMonitor.RegistryLock)
            {
                // CreateSubKey opens the key or creates it if it is absent. Writing under
                // LocalMachine throws when the process lacks write access to that hive.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Fentetia\\DAX"))
                    key.SetValue("HelpImprove", state);
                // This runs after the key is closed and while the lock is still held. No other
                // writer using the same lock can land between the write and this update.
                Analysis.UpdateAnalysisStatus();
            }
        }

        #endregion
    }
}
