/*
 * Holds a complete set of tuning values for an audio processing driver and reports only the values
 * that changed between applications. A caller fills the fields of DAPParametersWithCallback,
 * either directly or by copying another DAPParameters through SetValue. It can let
 * ResolveOutputMode pick OutputMode from the endpoint, then calls UpdateCache. UpdateCache
 * compares every value with the snapshot in op and calls the matching IDAPEvents method for each
 * difference, or every method on the first run, before storing a fresh snapshot. SetCallback has
 * to run before the first UpdateCache, because the callback is invoked without a null check.
 */
using System.Linq;

namespace DAX2
{
    /// <summary>
    /// Audio endpoint form factors, in the order of the audio endpoint API.
    /// </summary>
    public enum EndpointFormFactor
    {
        /// <summary>
        /// The members take the default values 0 to 10 in declaration order, so inserting or
        /// reordering one shifts every later value and any stored number meant to match it.
        /// </summary>
        RemoteNetworkDevice,
        Speakers,
        LineLevel,
        Headphones,
        Microphone,
        Headset,
        Handset,
        UnknownDigitalPassthrough,
        SPDIF,
        DigitalAudioDisplayDevice,
        UnknownFormFactor
    }

    /// <summary>
    /// The whole tuning that is handed to an audio driver (the APO's property store or the HiFi DSP).
    /// </summary>
    public class DAPParameters
    {
        /// <summary>
        /// These are plain public fields, not properties. CopyFields copies them by reflection with
        /// GetFields, which returns fields only, so a value turned into a property would drop out
        /// of SetValue and out of the snapshot UpdateCache takes.
        /// </summary>
        public int SystemGain, CalibrationBoost, VolmaxBoost, Pregain, Postgain, VolumeModelerCalibration;
        public int VolumeLevelerOutTarget, VolumeLevelerInTarget, VolumeModelerEnable, IeqEnable;
        public int VolumeLevelerEnable, VolumeLevelerAmount, IeqAmount;
        /// <summary>
        /// Each band group keeps its count beside its arrays. Nothing here checks that the count
        /// equals an array's length. UpdateCache compares the count and each array separately and
        /// reports the whole group when any one of them differs.
        /// </summary>
        public uint IeqBandsCount;
        public uint[] IeqBandsCenters;
        public int[] IeqBandsTargets;
        public int BassEnhancerEnable, BassEnhancerBoost, BassEnhancerWidth;
        public uint BassEnhancerCutoffFrequency;
        public uint AudioOptimizerBandsCount;
        public uint[] AudioOptimizerBandsFreq;
        /// <summary>
        /// Starts as ten null sets. UpdateCache reads indexes 0 through 9 of this array and of the
        /// snapshot, so it must keep at least ten entries. Null entries compare equal to null and
        /// are passed to the callback as null.
        /// </summary>
        public int[][] AudioOptimizerBandsGains = new int[10][];
        public int AudioOptimizerEnable, GraphicEqualizerEnable;
        public uint GraphicEqualizerBandsCount;
        public uint[] GraphicEqualizerBandsFreq;
        public int[] GraphicEqualizerBandsGains;
        public uint RegulatorTuningBandsCount;
        public uint[] RegulatorTuningBandCenters;
        public int[] RegulatorTuningLowThresholds, RegulatorTuningHighThresholds, RegulatorTuningIsolatedBands;
        public int RegulatorEnable, RegulatorSpeakerDistortionEnable, RegulatorRelaxationAmount, RegulatorTimbrePreservation, RegulatorOverdrive;
        public int VirtualizerHeadphoneReverbGain;
        public uint VirtualizerSpeakerAngle, VirtualizerSpeakerStartFreq;
        public int Mi2ieqSteeringEnable, Mi2dvLevelerSteeringEnable, Mi2dialogEnhancerSteeringEnable, Mi2surroundCompressorSteeringEnable;
        public int SurroundDecoderEnable, SurroundBoost, DeDucking, DeAmount, DeEnable, VirtualizerEnable, OutputMode;
        public int VirtualBassMode, VirtualBassSrcFreqsLow, VirtualBassSrcFreqsHigh, VirtualBassOverallGain, VirtualBassSlopeGain;
        /// <summary>
        /// Unlike the other counts this one is an int, matching the int size parameter of
        /// OnChangeVirtualBassSubgains.
        /// </summary>
        public int VirtualBassSubgainsCount;
        public int[] VirtualBassSubgains;
        public int VirtualBassMixFreqsLow, VirtualBassMixFreqsHigh, Mi2dvsqSteeringEnable;
        public int BassExtractionEnable, HeightFilterMode, ProcessOptimizerEnable;
        public uint BassExtractionCutoffFrequency;
        public uint ProcessOptimizerBandsCount;
        public uint[] ProcessOptimizerBandsFreq;
        public int[] ProcessOptimizerBandsGains;
        public uint TuningPartialOutputModeChannels;
        public int[] TuningPartialOutputModeMatrix;
        public uint VirtualizerFrontSpeakerAngle, VirtualizerHeightSpeakerAngle, VirtualizerSurroundSpeakerAngle;
    }

    /// <summary>
    /// Receives each parameter (or group of band parameters) that changed.
    /// </summary>
    public interface IDAPEvents
    {
        void OnChangeSystemGain(int value);
        void OnChangeCalibrationBoost(int value);
        void OnChangeVolmaxBoost(int value);
        void OnChangePregain(int value);
        void OnChangePostgain(int value);
        void OnChangeVolumeModelerCalibration(int value);
        void OnChangeVolumeLevelerOutTarget(int value);
        void OnChangeVolumeLevelerInTarget(int value);
        void OnChangeVolumeModelerEnable(int value);
        void OnChangeIeqEnable(int value);
        void OnChangeVolumeLevelerEnable(int value);
        void OnChangeVolumeLevelerAmount(int value);
        void OnChangeIeqAmount(int value);
        /// <summary>
        /// A band group is reported as one call carrying the count and all arrays, so a change to
        /// any single value resends the whole group.
        /// </summary>
        void OnChangeIeqBands(uint bands, uint[] centers, int[] targets);
        void OnChangeBassEnhancerEnable(int value);
        void OnChangeBassEnhancerBoost(int value);
        void OnChangeBassEnhancerCutoffFrequency(uint value);
        void OnChangeBassEnhancerWidth(int value);
        /// <summary>
        /// Receives the ten AudioOptimizerBandsGains sets as separate arguments, in index order 0
        /// to 9.
        /// </summary>
        void OnChangeAudioOptimizerBands(uint bands, uint[] freq, int[] gains0, int[] gains1, int[] gains2, int[] gains3, int[] gains4, int[] gains5, int[] gains6, int[] gains7, int[] gains8, int[] gains9);
        void OnChangeAudioOptimizerEnable(int value);
        void OnChangeGraphicEqualizerEnable(int value);
        void OnChangeGraphicEqualizerBands(uint bands, uint[] freq, int[] gains);
        void OnChangeRegulatorTuning(uint bands, uint[] bandCenters, int[] lowThresholds, int[] highThresholds, int[] isolatedBands);
        void OnChangeRegulatorEnable(int value);
        void OnChangeRegulatorSpeakerDistortionEnable(int value);
        void OnChangeRegulatorRelaxationAmount(int value);
        void OnChangeRegulatorTimbrePreservation(int value);
        void OnChangeRegulatorOverdrive(int value);
        void OnChangeVirtualizerHeadphoneReverbGain(int value);
        void OnChangeVirtualizerSpeakerAngle(uint value);
        void OnChangeVirtualizerSpeakerStartFreq(uint value);
        void OnChangeMi2ieqSteeringEnable(int value);
        void OnChangeMi2dvLevelerSteeringEnable(int value);
        void OnChangeMi2dialogEnhancerSteeringEnable(int value);
        void OnChangeMi2surroundCompressorSteeringEnable(int value);
        void OnChangeSurroundDecoderEnable(int value);
        void OnChangeSurroundBoost(int value);
        void OnChangeDeDucking(int value);
        void OnChangeDeAmount(int value);
        void OnChangeDeEnable(int value);
        void OnChangeVirtualizerEnable(int value);
        void OnChangeOutputMode(int value);
        void OnChangeVirtualBassMode(int value);
        /// <summary>
        /// Paired values are reported together: a change to either the low or the high value calls
        /// this with both.
        /// </summary>
        void OnChangeVirtualBassSrcFreqs(int lowSrcFreq, int highSrcFreq);
        void OnChangeVirtualBassOverallGain(int value);
        void OnChangeVirtualBassSlopeGain(int value);
        void OnChangeVirtualBassSubgains(int size, int[] subgains);
        void OnChangeVirtualBassMixFreqs(int lowMixFreq, int highMixFreq);
        void OnChangeMi2dvsqSteeringEnable(int value);
        void OnChangeBassExtractionEnable(int value);
        void OnChangeBassExtractionCutoffFrequency(uint value);
        void OnChangeHeightFilterMode(int value);
        void OnChangeProcessOptimizerEnable(int value);
        void OnChangeProcessOptimizerBands(uint bands, uint[] freq, int[] gains);
        void OnChangeTuningPartialOutputMode(uint nb_out_channels, int[] matrix);
        void OnChangeVirtualizerFrontSpeakerAngle(uint value);
        void OnChangeVirtualizerHeightSpeakerAngle(uint value);
        void OnChangeVirtualizerSurroundSpeakerAngle(uint value);
    }

    /// <summary>
    /// The parameters to apply, with <see cref="op"/> holding what was applied last: UpdateCache
    /// reports each difference to the callback and then caches the new values.
    /// </summary>
    public class DAPParametersWithCallback : DAPParameters
    {
        /// <summary>
        /// Null until the first UpdateCache, which then reports every parameter. Afterwards it
        /// holds a plain DAPParameters copy of the values last reported. Setting it back to null
        /// forces a full resend on the next UpdateCache.
        /// </summary>
        public DAPParameters op;
        /// <summary>
        /// Private and declared on the derived class, so CopyFields never copies it and SetValue
        /// leaves it untouched.
        /// </summary>
        IDAPEvents callback;

        public void SetCallback(IDAPEvents callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Makes a shallow copy. typeof(DAPParameters).GetFields() lists only the public fields of
        /// the base class, so op and callback are skipped. Array fields are copied as references,
        /// so source and target end up sharing the same arrays.
        /// </summary>
        static void CopyFields(DAPParameters from, DAPParameters to)
        {
            foreach (var field in typeof(DAPParameters).GetFields())
                field.SetValue(to, field.GetValue(from));
        }

        public void SetValue(DAPParameters value)
        {
            // Replaces every tuning value but leaves op alone, so the next UpdateCache reports
            // exactly the values that differ from what was last reported.
            CopyFields(value, this);
        }

        /// <summary>
        /// Only sets OutputMode; the new value reaches the callback on the next UpdateCache.
        /// </summary>
        public void ResolveOutputMode(EndpointFormFactor formFactor, uint channels)
        {
            // Headphones and Headset get mode 0 whatever the channel count. Any other form factor
            // gets 2 above two channels and 1 otherwise. For example, Speakers with 6 channels
            // gives 2, Speakers with 2 gives 1, and Headset with 8 gives 0.
            if (formFactor == EndpointFormFactor.Headphones || formFactor == EndpointFormFactor.Headset)
                OutputMode = 0;
            else
                OutputMode = channels > 2 ? 2 : 1;
        }

        static bool Same<T>(T[] a, T[] b)
        {
            // Two nulls are equal, but a null and a non-null array are not, even an empty one.
            // Otherwise arrays match when their lengths and elements agree in order. So
            // Same(new[]{1,2}, new[]{1,2}) is true although they are different objects.
            return a == null || b == null ? a == b : a.SequenceEqual(b);
        }

        public void UpdateCache()
        {
            // Reads op and callback once into locals. With no snapshot yet, all is true and every
            // condition short-circuits before touching o, so the null snapshot is never
            // dereferenced.
            DAPParameters o = op;
            bool all = (o == null);
            IDAPEvents e = callback;

            // Callbacks fire in this fixed statement order, one per changed value or group. A
            // receiver that needs one setting to arrive before another depends on this order.
            if (all || SystemGain != o.SystemGain) e.OnChangeSystemGain(SystemGain);
            if (all || CalibrationBoost != o.CalibrationBoost) e.OnChangeCalibrationBoost(CalibrationBoost);
            if (all || VolmaxBoost != o.VolmaxBoost) e.OnChangeVolmaxBoost(VolmaxBoost);
            if (all || Pregain != o.Pregain) e.OnChangePregain(Pregain);
            if (all || Postgain != o.Postgain) e.OnChangePostgain(Postgain);
            if (all || VolumeModelerCalibration != o.VolumeModelerCalibration) e.OnChangeVolumeModelerCalibration(VolumeModelerCalibration);
            if (all || VolumeLevelerOutTarget != o.VolumeLevelerOutTarget) e.OnChangeVolumeLevelerOutTarget(VolumeLevelerOutTarget);
            if (all || VolumeLevelerInTarget != o.VolumeLevelerInTarget) e.OnChangeVolumeLevelerInTarget(VolumeLevelerInTarget);
            if (all || VolumeModelerEnable != o.VolumeModelerEnable) e.OnChangeVolumeModelerEnable(VolumeModelerEnable);
            if (all || IeqEnable != o.IeqEnable) e.OnChangeIeqEnable(IeqEnable);
            if (all || VolumeLevelerEnable != o.VolumeLevelerEnable) e.OnChangeVolumeLevelerEnable(VolumeLevelerEnable);
            if (all || VolumeLevelerAmount != o.VolumeLevelerAmount) e.OnChangeVolumeLevelerAmount(VolumeLevelerAmount);
            if (all || IeqAmount != o.IeqAmount) e.OnChangeIeqAmount(IeqAmount);
            // Example: if the count and centers stay the same but one target moves from 3 to 4,
            // SequenceEqual fails on the targets. OnChangeIeqBands then receives the count and
            // both full arrays.
            if (all || IeqBandsCount != o.IeqBandsCount || !Same(IeqBandsCenters, o.IeqBandsCenters) || !Same(IeqBandsTargets, o.IeqBandsTargets))
                e.OnChangeIeqBands(IeqBandsCount, IeqBandsCenters, IeqBandsTargets);
            if (all || BassEnhancerEnable != o.BassEnhancerEnable) e.OnChangeBassEnhancerEnable(BassEnhancerEnable);
            if (all || BassEnhancerBoost != o.BassEnhancerBoost) e.OnChangeBassEnhancerBoost(BassEnhancerBoost);
            if (all || BassEnhancerCutoffFrequency != o.BassEnhancerCutoffFrequency) e.OnChangeBassEnhancerCutoffFrequency(BassEnhancerCutoffFrequency);
            if (all || BassEnhancerWidth != o.BassEnhancerWidth) e.OnChangeBassEnhancerWidth(BassEnhancerWidth);
            // Compares the ten gain sets one by one, and Any stops at the first set that differs.
            // The snapshot's outer array is a clone, so replacing g[i] with a new array counts as
            // a change.
            int[][] g = AudioOptimizerBandsGains;
            if (all || AudioOptimizerBandsCount != o.AudioOptimizerBandsCount || !Same(AudioOptimizerBandsFreq, o.AudioOptimizerBandsFreq)
                || Enumerable.Range(0, 10).Any(i => !Same(g[i], o.AudioOptimizerBandsGains[i])))
                e.OnChangeAudioOptimizerBands(AudioOptimizerBandsCount, AudioOptimizerBandsFreq, g[0], g[1], g[2], g[3], g[4], g[5], g[6], g[7], g[8], g[9]);
            if (all || AudioOptimizerEnable != o.AudioOptimizerEnable) e.OnChangeAudioOptimizerEnable(AudioOptimizerEnable);
            if (all || GraphicEqualizerEnable != o.GraphicEqualizerEnable) e.OnChangeGraphicEqualizerEnable(GraphicEqualizerEnable);
            if (all || GraphicEqualizerBandsCount != o.GraphicEqualizerBandsCount || !Same(GraphicEqualizerBandsFreq, o.GraphicEqualizerBandsFreq) || !Same(GraphicEqualizerBandsGains, o.GraphicEqualizerBandsGains))
                e.OnChangeGraphicEqualizerBands(GraphicEqualizerBandsCount, GraphicEqualizerBandsFreq, GraphicEqualizerBandsGains);
            if (all || RegulatorTuningBandsCount != o.RegulatorTuningBandsCount || !Same(RegulatorTuningBandCenters, o.RegulatorTuningBandCenters)
                || !Same(RegulatorTuningLowThresholds, o.RegulatorTuningLowThresholds) || !Same(RegulatorTuningHighThresholds, o.RegulatorTuningHighThresholds)
                || !Same(RegulatorTuningIsolatedBands, o.RegulatorTuningIsolatedBands))
                e.OnChangeRegulatorTuning(RegulatorTuningBandsCount, RegulatorTuningBandCenters, RegulatorTuningLowThresholds, RegulatorTuningHighThresholds, RegulatorTuningIsolatedBands);
            if (all || RegulatorEnable != o.RegulatorEnable) e.OnChangeRegulatorEnable(RegulatorEnable);
            if (all || RegulatorSpeakerDistortionEnable != o.RegulatorSpeakerDistortionEnable) e.OnChangeRegulatorSpeakerDistortionEnable(RegulatorSpeakerDistortionEnable);
            if (all || RegulatorRelaxationAmount != o.RegulatorRelaxationAmount) e.OnChangeRegulatorRelaxationAmount(RegulatorRelaxationAmount);
            if (all || RegulatorTimbrePreservation != o.RegulatorTimbrePreservation) e.OnChangeRegulatorTimbrePreservation(RegulatorTimbrePreservation);
            if (all || RegulatorOverdrive != o.RegulatorOverdrive) e.OnChangeRegulatorOverdrive(RegulatorOverdrive);
            if (all || VirtualizerHeadphoneReverbGain != o.VirtualizerHeadphoneReverbGain) e.OnChangeVirtualizerHeadphoneReverbGain(VirtualizerHeadphoneReverbGain);
            if (all || VirtualizerSpeakerAngle != o.VirtualizerSpeakerAngle) e.OnChangeVirtualizerSpeakerAngle(VirtualizerSpeakerAngle);
            if (all || VirtualizerSpeakerStartFreq != o.VirtualizerSpeakerStartFreq) e.OnChangeVirtualizerSpeakerStartFreq(VirtualizerSpeakerStartFreq);
            if (all || Mi2ieqSteeringEnable != o.Mi2ieqSteeringEnable) e.OnChangeMi2ieqSteeringEnable(Mi2ieqSteeringEnable);
            if (all || Mi2dvLevelerSteeringEnable != o.Mi2dvLevelerSteeringEnable) e.OnChangeMi2dvLevelerSteeringEnable(Mi2dvLevelerSteeringEnable);
            if (all || Mi2dialogEnhancerSteeringEnable != o.Mi2dialogEnhancerSteeringEnable) e.OnChangeMi2dialogEnhancerSteeringEnable(Mi2dialogEnhancerSteeringEnable);
            if (all || Mi2surroundCompressorSteeringEnable != o.Mi2surroundCompressorSteeringEnable) e.OnChangeMi2surroundCompressorSteeringEnable(Mi2surroundCompressorSteeringEnable);
            if (all || SurroundDecoderEnable != o.SurroundDecoderEnable) e.OnChangeSurroundDecoderEnable(SurroundDecoderEnable);
            if (all || SurroundBoost != o.SurroundBoost) e.OnChangeSurroundBoost(SurroundBoost);
            if (all || DeDucking != o.DeDucking) e.OnChangeDeDucking(DeDucking);
            if (all || DeAmount != o.DeAmount) e.OnChangeDeAmount(DeAmount);
            if (all || DeEnable != o.DeEnable) e.OnChangeDeEnable(DeEnable);
            if (all || VirtualizerEnable != o.VirtualizerEnable) e.OnChangeVirtualizerEnable(VirtualizerEnable);
            // OutputMode may have been set by ResolveOutputMode, so calling that method before
            // UpdateCache is what carries an endpoint change to the callback.
            if (all || OutputMode != o.OutputMode) e.OnChangeOutputMode(OutputMode);
            if (all || VirtualBassMode != o.VirtualBassMode) e.OnChangeVirtualBassMode(VirtualBassMode);
            if (all || VirtualBassSrcFreqsLow != o.VirtualBassSrcFreqsLow || VirtualBassSrcFreqsHigh != o.VirtualBassSrcFreqsHigh)
                e.OnChangeVirtualBassSrcFreqs(VirtualBassSrcFreqsLow, VirtualBassSrcFreqsHigh);
            if (all || VirtualBassOverallGain != o.VirtualBassOverallGain) e.OnChangeVirtualBassOverallGain(VirtualBassOverallGain);
            if (all || VirtualBassSlopeGain != o.VirtualBassSlopeGain) e.OnChangeVirtualBassSlopeGain(VirtualBassSlopeGain);
            if (all || VirtualBassSubgainsCount != o.VirtualBassSubgainsCount || !Same(VirtualBassSubgains, o.VirtualBassSubgains))
                e.OnChangeVirtualBassSubgains(VirtualBassSubgainsCount, VirtualBassSubgains);
            if (all || VirtualBassMixFreqsLow != o.VirtualBassMixFreqsLow || VirtualBassMixFreqsHigh != o.VirtualBassMixFreqsHigh)
                e.OnChangeVirtualBassMixFreqs(VirtualBassMixFreqsLow, VirtualBassMixFreqsHigh);
            if (all || Mi2dvsqSteeringEnable != o.Mi2dvsqSteeringEnable) e.OnChangeMi2dvsqSteeringEnable(Mi2dvsqSteeringEnable);
            if (all || BassExtractionEnable != o.BassExtractionEnable) e.OnChangeBassExtractionEnable(BassExtractionEnable);
            if (all || BassExtractionCutoffFrequency != o.BassExtractionCutoffFrequency) e.OnChangeBassExtractionCutoffFrequency(BassExtractionCutoffFrequency);
            if (all || HeightFilterMode != o.HeightFilterMode) e.OnChangeHeightFilterMode(HeightFilterMode);
            if (all || ProcessOptimizerEnable != o.ProcessOptimizerEnable) e.OnChangeProcessOptimizerEnable(ProcessOptimizerEnable);
            if (all || ProcessOptimizerBandsCount != o.ProcessOptimizerBandsCount || !Same(ProcessOptimizerBandsFreq, o.ProcessOptimizerBandsFreq) || !Same(ProcessOptimizerBandsGains, o.ProcessOptimizerBandsGains))
                e.OnChangeProcessOptimizerBands(ProcessOptimizerBandsCount, ProcessOptimizerBandsFreq, ProcessOptimizerBandsGains);
            if (all || TuningPartialOutputModeChannels != o.TuningPartialOutputModeChannels || !Same(TuningPartialOutputModeMatrix, o.TuningPartialOutputModeMatrix))
                e.OnChangeTuningPartialOutputMode(TuningPartialOutputModeChannels, TuningPartialOutputModeMatrix);
            if (all || VirtualizerFrontSpeakerAngle != o.VirtualizerFrontSpeakerAngle) e.OnChangeVirtualizerFrontSpeakerAngle(VirtualizerFrontSpeakerAngle);
            if (all || VirtualizerHeightSpeakerAngle != o.VirtualizerHeightSpeakerAngle) e.OnChangeVirtualizerHeightSpeakerAngle(VirtualizerHeightSpeakerAngle);
            if (all || VirtualizerSurroundSpeakerAngle != o.VirtualizerSurroundSpeakerAngle) e.OnChangeVirtualizerSurroundSpeakerAngle(VirtualizerSurroundSpeakerAngle);

            // The snapshot is taken only after all callbacks return. If one throws, op keeps the
            // previous values, and the next call reports those differences again, including any
            // already delivered.
            DAPParameters cached = new DAPParameters();
            CopyFields(this, cached);
            // Gives the snapshot its own outer array, so later assignments to
            // AudioOptimizerBandsGains[i] do not also change op. The inner arrays, like every
            // other array field, stay shared. Editing an array in place therefore also edits the
            // snapshot, and Same sees no difference. A change is only detected when a field
            // receives a different array with different contents.
            cached.AudioOptimizerBandsGains = (int[][])AudioOptimizerBandsGains.Clone();
            op = cached;
        }
    }
}
