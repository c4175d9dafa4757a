// STAND-IN for the HiFi DSP vendor's COM type library (HiFiDAX2APILib): only its interface, with the
// members that the service's HiFiControl and GetHiFiControl call. Nothing implements it here: COM
// activation of the DSP's class throws on this machine, and GetHiFiControl's own catch leaves
// that path as written.
using System;
using System.Runtime.InteropServices;

namespace HiFiDAX2APILib
{
    [ComVisible(true), Guid("B3500FC1-5A61-4901-A552-587DE40FEE1B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHiFiDAX2API
    {
        int GetModuleCount();
        void GetModuleInfo(uint module, out Guid endpointGuid, out uint index, out string name, out uint nb_in_channels);
        void SelectModule(int module);
        void GetSystemGain(out int value);
        void SetSystemGain(int value);
        void GetCalibrationBoost(out int value);
        void SetCalibrationBoost(int value);
        void GetVolmaxBoost(out int value);
        void SetVolmaxBoost(int value);
        void GetPregain(out int value);
        void SetPregain(int value);
        void GetPostgain(out int value);
        void SetPostgain(int value);
        void GetVolumeModelerCalibration(out int value);
        void SetVolumeModelerCalibration(int value);
        void GetVolumeLevelerOutTarget(out int value);
        void SetVolumeLevelerOutTarget(int value);
        void GetVolumeLevelerInTarget(out int value);
        void SetVolumeLevelerInTarget(int value);
        void GetVolumeModelerEnable(out int value);
        void SetVolumeModelerEnable(int value);
        void GetIeqEnable(out int value);
        void SetIeqEnable(int value);
        void GetVolumeLevelerEnable(out int value);
        void SetVolumeLevelerEnable(int value);
        void GetVolumeLevelerAmount(out int value);
        void SetVolumeLevelerAmount(int value);
        void GetIeqAmount(out int value);
        void SetIeqAmount(int value);
        void GetBassEnhancerEnable(out int value);
        void SetBassEnhancerEnable(int value);
        void GetBassEnhancerBoost(out int value);
        void SetBassEnhancerBoost(int value);
        void GetBassEnhancerWidth(out int value);
        void SetBassEnhancerWidth(int value);
        void GetAudioOptimizerEnable(out int value);
        void SetAudioOptimizerEnable(int value);
        void GetGraphicEqualizerEnable(out int value);
        void SetGraphicEqualizerEnable(int value);
        void GetRegulatorEnable(out int value);
        void SetRegulatorEnable(int value);
        void GetRegulatorSpeakerDistortionEnable(out int value);
        void SetRegulatorSpeakerDistortionEnable(int value);
        void GetRegulatorRelaxationAmount(out int value);
        void SetRegulatorRelaxationAmount(int value);
        void GetRegulatorTimbrePreservation(out int value);
        void SetRegulatorTimbrePreservation(int value);
        void GetRegulatorOverdrive(out int value);
        void SetRegulatorOverdrive(int value);
        void GetVirtualizerHeadphoneReverbGain(out int value);
        void SetVirtualizerHeadphoneReverbGain(int value);
        void GetSurroundDecoderEnable(out int value);
        void SetSurroundDecoderEnable(int value);
        void GetSurroundBoost(out int value);
        void SetSurroundBoost(int value);
        void GetOutputMode(out int value);
        void SetOutputMode(int value);
        void GetBassEnhancerCutoffFrequency(out uint value);
        void SetBassEnhancerCutoffFrequency(uint value);
        void GetVirtualizerSpeakerAngle(out uint value);
        void SetVirtualizerSpeakerAngle(uint value);
        void GetVirtualizerSpeakerStartFreq(out uint value);
        void SetVirtualizerSpeakerStartFreq(uint value);
        void GetIeqBands(out uint bands, out uint[] centers, out int[] targets);
        void SetIeqBands(uint bands, uint[] centers, int[] targets);
        void GetAudioOptimizerBands(out uint bands, out uint[] freq, out int[] gains0, out int[] gains1, out int[] gains2, out int[] gains3, out int[] gains4, out int[] gains5, out int[] gains6, out int[] gains7);
        void SetAudioOptimizerBands(uint bands, uint[] freq, int[] gains0, int[] gains1, int[] gains2, int[] gains3, int[] gains4, int[] gains5, int[] gains6, int[] gains7);
        void GetGraphicEqualizerBands(out uint bands, out uint[] freq, out int[] gains);
        void SetGraphicEqualizerBands(uint bands, uint[] freq, int[] gains);
        void GetRegulatorTuning(out uint bands, out uint[] bandCenters, out int[] lowThresholds, out int[] highThresholds, out int[] isolatedBands);
        void SetRegulatorTuning(uint bands, uint[] bandCenters, int[] lowThresholds, int[] highThresholds, int[] isolatedBands);
    }
}
