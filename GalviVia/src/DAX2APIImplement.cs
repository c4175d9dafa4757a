/*
 * Runs one process-wide service that lets logged-in client apps read and change audio effect
 * settings, keeps them in a database through DBHelper, and pushes the resulting tuning to
 * registered render endpoints. Each endpoint gets an APOControl that writes its property store
 * and, when it reports DAP version "2.0.1", a HiFiControl that calls a COM DSP object. A change
 * goes into the database, then NotifyDAPs rebuilds DAPParameters for the default endpoints while
 * FireCallback tells other clients on worker threads. The client and endpoint lists are locked on
 * themselves, and enable and profile state is mirrored to the registry under the registry
 * monitor's lock.
 */
using DAX2;
using HiFiDAX2APILib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace GalviVia
{
    /// <summary>
    /// Single instance reached through GetInstance; as INotificationClient it is registered with
    /// the device enumerator, so the On... device methods arrive on system threads and must never
    /// let an exception escape.
    /// </summary>
    class DAX2APIImplement : IDisposable, INotificationClient
    {
        /// <summary>
        /// Login compares the auth code with this value to start demo mode: a second demo login
        /// logs the first one out, and while the flag is on, AssertAuthorization rejects every
        /// other non-null client.
        /// </summary>
        public const string STR_FENTETIA_USER_DEMO = "{5B54DBBC-1F9B-41FC-9AA1-E99CEFE52D32}";
        public const string STR_FENTETIA_USER_3RDPARTY = "{B94BA572-658F-40E6-861D-DFB7BB4001A8}";
        /// <summary>
        /// Login never creates a per-client custom profile record for this auth code, even when the
        /// database grants it CanChangeTechnology.
        /// </summary>
        public const string STR_FENTETIA_USER_EVRITRA = "{3E9E420C-B11C-4092-9BE2-CAF6BAD7DBD5}";

        /// <summary>
        /// Guards lazy creation in GetInstance and also serializes TriggerSpatialAudioStatusChange,
        /// so a spatial check running on a worker thread can briefly hold up GetInstance.
        /// </summary>
        private static object singleObjLock = new object();
        /// <summary>
        /// Demo flag kept as 0 or 1 and touched only through Interlocked; Login sets it for the
        /// demo auth code and Logout clears it when that client leaves.
        /// </summary>
        private static Int64 _isDemoLockOn = 0;
        /// <summary>
        /// Shared with the registry monitor, so database writes and the matching registry writes
        /// for enable and profile happen under the same lock the monitor uses.
        /// </summary>
        private static object m_dbAndRegisterLocker = RegMonitor.RegistryLock;
        /// <summary>
        /// Last spatial bitmask reported to clients; TriggerSpatialAudioStatusChange fires a
        /// spatial callback only when a fresh reading differs from this value.
        /// </summary>
        private static UInt32 _lastSpatialAudioStatus = 0;
        /// <summary>
        /// Counts timer-driven re-enumerations; the endpoint check timer stops once this exceeds 10
        /// or an endpoint is found.
        /// </summary>
        private uint m_retryToEnumEndpointTimes = 0;

        /// <summary>
        /// Used for enumeration, default-device lookup, device lookup by id and registering this
        /// object for endpoint notifications.
        /// </summary>
        IDeviceEnumeration deviceEnumerator = new DAX2.DeviceEnumeration() as IDeviceEnumeration;
        /// <summary>
        /// Logged-in clients keyed by the id returned from Login; every read and write happens
        /// inside lock(clientList), and callback dispatch works on a copied snapshot.
        /// </summary>
        Dictionary<uint, ClientInfo> clientList = new Dictionary<uint, ClientInfo>();
        /// <summary>
        /// Starts at 1 and only increases, so 0 is never a client id and 0xFFFFFFFF is used
        /// elsewhere as "no client" for internal calls and callback senders.
        /// </summary>
        uint nextClientId = 1;
        /// <summary>
        /// Timestamp of the last GEQ analytics event; SetGEQLevels reports at most one change per
        /// two seconds.
        /// </summary>
        DateTime _lastTrackSetGEQ = DateTime.Now;

        /// <summary>
        /// Two monitors, one per registry key read by GetDeviceMode; both raise
        /// RegKeyChangeEventHandler, which re-reads mode, enable and profile together.
        /// </summary>
        RegMonitor regMonitorForEvritraMoccaMode = new RegMonitor();
        RegMonitor regMonitorForFentetia = new RegMonitor();
        DBHelper m_dbHelper = new DBHelper();
        /// <summary>
        /// Last device mode pushed to the database; -1 means none yet, so the first valid reading
        /// always counts as a change in RefreshDeviceMode.
        /// </summary>
        int previousMode = -1;

        /// <summary>
        /// Per-login record; Login fills it, the Register/Unregister methods swap its callbacks and
        /// FireCallback reads it from a snapshot outside the lock.
        /// </summary>
        class ClientInfo
        {
            /// <summary>
            /// The auth code given to Login; DBHelper access checks and the demo test compare
            /// against it.
            /// </summary>
            public string loginName;
            public UInt32 id;
            /// <summary>
            /// Endpoint id the client selected, or -1 for none; FireCallback treats -1 as
            /// "interested in every endpoint".
            /// </summary>
            public int endpoint;
            public IGalviViaEvent callback;
            public IGalviViaEvent_Spatial callback_Spatial;
            public IGalviViaVisualizationEvent callbackVisualization;
            public int processID;
            public DateTime lastActiveTime;
            /// <summary>
            /// Set only when Login creates a per-client record; a non-null value suppresses GEQ
            /// change callbacks and makes Logout remove the record.
            /// </summary>
            public string customProfileName;
        }

        /// <summary>
        /// Pushes tuning to an endpoint through its property store: parameters holds the cached
        /// values and calls back into the OnChange handlers below, each of which writes one
        /// property key.
        /// </summary>
        class APOControl: IDAPEvents
        {
            /// <summary>
            /// May be null; every reader and writer checks it first and then does nothing, so a
            /// control without a store keeps only its cache.
            /// </summary>
            IPropertyStoreProxy props;
            DAPParametersWithCallback parameters = new DAPParametersWithCallback();
            
            /// <summary>
            /// The callback is registered before the first read so the cache and its handler are
            /// wired up before parameters.op is filled from the store.
            /// </summary>
            public APOControl(IPropertyStoreProxy props)
            {
                this.props = props;
                parameters.SetCallback(this);
                QueryCurrentParameters();
            }

            /// <summary>
            /// Fills a fresh DAPParameters from the store and assigns it only at the end; if
            /// SystemGain cannot be read as VT_I4 it returns early and the cache keeps its previous
            /// contents. Any later key that is missing or of another type simply leaves that field
            /// at its DAPParameters default.
            /// </summary>
            void QueryCurrentParameters()
            {
                if (props == null)
                    return;

                DAPParameters op = new DAPParameters();
                PropVariant value;
                int offset = 0;

                {
                    // Device tuning
                    if (!GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_SystemGain, ref op.SystemGain))
                        return;
                    // Only the SystemGain read above is a gate; these reads ignore their results,
                    // so a missing key leaves the field as constructed.
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_CalibrationBoost, ref op.CalibrationBoost);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolmaxBoost, ref op.VolmaxBoost);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Pregain, ref op.Pregain);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Postgain, ref op.Postgain);

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeModelerCalibration, ref op.VolumeModelerCalibration);

                    // Profile tuning
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeLevelerOutTarget, ref op.VolumeLevelerOutTarget);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeLevelerInTarget, ref op.VolumeLevelerInTarget);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeModelerEnable, ref op.VolumeModelerEnable);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_IeqEnable, ref op.IeqEnable);

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeLevelerEnable, ref op.VolumeLevelerEnable);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeLevelerAmount, ref op.VolumeLevelerAmount);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_IeqAmount, ref op.IeqAmount);

                    // Band blobs share one layout: a uint band count, then each array as an int32
                    // length followed by that many int32 values. For 20 centers and 20 targets
                    // that is 4 + (4 + 80) + (4 + 80) = 172 bytes, the size OnChangeIeqBands
                    // writes. The offset is reset for every blob because each one starts at byte
                    // 0.
                    if (props.GetValue(ref PropertyKeys.PKEY_FentetiaAPO_IeqBands, out value) == 0 && value.vt == VarEnum.VT_BLOB)
                    {
                        offset = 0;
                        ParseBlobUInt(value.blob, ref op.IeqBandsCount, ref offset);
                        ParseBlobUIntArray(value.blob, ref op.IeqBandsCenters, ref offset);
                        ParseBlobIntArray(value.blob, ref op.IeqBandsTargets, ref offset);
                    }

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_BassEnhancerEnable, ref op.BassEnhancerEnable);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_BassEnhancerBoost, ref op.BassEnhancerBoost);
                    GetPropertyStoreUInt(ref PropertyKeys.PKEY_FentetiaAPO_BassEnhancerCutoffFrequency, ref op.BassEnhancerCutoffFrequency);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_BassEnhancerWidth, ref op.BassEnhancerWidth);

                    // Reads the second optimizer key, which OnChangeAudioOptimizerBands writes
                    // with the same buffer as the first; after the frequency array come ten
                    // length-prefixed gain arrays in index order.
                    if (props.GetValue(ref PropertyKeys.PKEY_FentetiaAPO_AudioOptimizerBands2, out value) == 0 && value.vt == VarEnum.VT_BLOB)
                    {
                        offset = 0;
                        ParseBlobUInt(value.blob, ref op.AudioOptimizerBandsCount, ref offset);
                        ParseBlobUIntArray(value.blob, ref op.AudioOptimizerBandsFreq, ref offset);
                        ParseBlobIntArray(value.blob, ref op.AudioOptimizerBandsGains[0], ref offset);
                        ParseBlobIntArray(value.blob, ref op.AudioOptimizerBandsGains[1], ref offset);
                        ParseBlobIntArray(value.blob, ref op.AudioOptimizerBandsGains[2], ref offset);
                        ParseBlobIntArray(value.blob, ref op.AudioOptimizerBandsGains[3], ref offset);
                        ParseBlobIntArray(value.blob, ref op.AudioOptimizerBandsGains[4], ref offset);
                        ParseBlobIntArray(value.blob, ref op.AudioOptimizerBandsGains[5], ref offset);
                        ParseBlobIntArray(value.blob, ref op.AudioOptimizerBandsGains[6], ref offset);
                        ParseBlobIntArray(value.blob, ref op.AudioOptimizerBandsGains[7], ref offset);
                        ParseBlobIntArray(value.blob, ref op.AudioOptimizerBandsGains[8], ref offset);
                        ParseBlobIntArray(value.blob, ref op.AudioOptimizerBandsGains[9], ref offset);
                    }

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_AudioOptimizerEnable, ref op.AudioOptimizerEnable);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_GraphicEqualizerEnable, ref op.GraphicEqualizerEnable);

                    // Same count-then-arrays layout as the IEQ blob, with a frequency array and a
                    // gain array.
                    if (props.GetValue(ref PropertyKeys.PKEY_FentetiaAPO_GraphicEqualizerBands, out value) == 0 && value.vt == VarEnum.VT_BLOB)
                    {
                        offset = 0;
                        ParseBlobUInt(value.blob, ref op.GraphicEqualizerBandsCount, ref offset);
                        ParseBlobUIntArray(value.blob, ref op.GraphicEqualizerBandsFreq, ref offset);
                        ParseBlobIntArray(value.blob, ref op.GraphicEqualizerBandsGains, ref offset);
                    }

                    // Four length-prefixed arrays follow the band count; a blob shorter than
                    // expected stops parsing at the first array that does not fit.
                    if (props.GetValue(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorTuning, out value) == 0 && value.vt == VarEnum.VT_BLOB)
                    {
                        offset = 0;
                        ParseBlobUInt(value.blob, ref op.RegulatorTuningBandsCount, ref offset);
                        ParseBlobUIntArray(value.blob, ref op.RegulatorTuningBandCenters, ref offset);
                        ParseBlobIntArray(value.blob, ref op.RegulatorTuningLowThresholds, ref offset);
                        ParseBlobIntArray(value.blob, ref op.RegulatorTuningHighThresholds, ref offset);
                        ParseBlobIntArray(value.blob, ref op.RegulatorTuningIsolatedBands, ref offset);
                    }

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorEnable, ref op.RegulatorEnable);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorSpeakerDistortionEnable, ref op.RegulatorSpeakerDistortionEnable);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorRelaxationAmount, ref op.RegulatorRelaxationAmount);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorTimbrePreservation, ref op.RegulatorTimbrePreservation);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorOverdrive, ref op.RegulatorOverdrive);

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerHeadphoneReverbGain, ref op.VirtualizerHeadphoneReverbGain);
                    GetPropertyStoreUInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerSpeakerAngle, ref op.VirtualizerSpeakerAngle);
                    GetPropertyStoreUInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerSpeakerStartFreq, ref op.VirtualizerSpeakerStartFreq);

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Mi2ieqSteeringEnable, ref op.Mi2ieqSteeringEnable);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Mi2dvLevelerSteeringEnable, ref op.Mi2dvLevelerSteeringEnable);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Mi2dialogEnhancerSteeringEnable, ref op.Mi2dialogEnhancerSteeringEnable);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Mi2surroundCompressorSteeringEnable, ref op.Mi2surroundCompressorSteeringEnable);

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_SurroundDecoderEnable, ref op.SurroundDecoderEnable);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_SurroundBoost, ref op.SurroundBoost);

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_DeDucking, ref op.DeDucking);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_DeAmount, ref op.DeAmount);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_DeEnable, ref op.DeEnable);

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerEnable, ref op.VirtualizerEnable);

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassMode, ref op.VirtualBassMode);
                    // This blob has no count or length prefix: just two int32 values, low then
                    // high, eight bytes in all.
                    if (props.GetValue(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassSrcFreqs, out value) == 0 && value.vt == VarEnum.VT_BLOB)
                    {
                        offset = 0;
                        ParseBlobInt(value.blob, ref op.VirtualBassSrcFreqsLow, ref offset);
                        ParseBlobInt(value.blob, ref op.VirtualBassSrcFreqsHigh, ref offset);
                    }
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassOverallGain, ref op.VirtualBassOverallGain);
                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassSlopeGain, ref op.VirtualBassSlopeGain);
                    // Here the leading count is read as a signed int, followed by one
                    // length-prefixed array of sub-gains.
                    if (props.GetValue(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassSubgains, out value) == 0 && value.vt == VarEnum.VT_BLOB)
                    {
                        offset = 0;
                        ParseBlobInt(value.blob, ref op.VirtualBassSubgainsCount, ref offset);
                        ParseBlobIntArray(value.blob, ref op.VirtualBassSubgains, ref offset);
                    }
                    // Two bare int32 values, low then high, like the source frequency blob.
                    if (props.GetValue(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassMixFreqs, out value) == 0 && value.vt == VarEnum.VT_BLOB)
                    {
                        offset = 0;
                        ParseBlobInt(value.blob, ref op.VirtualBassMixFreqsLow, ref offset);
                        ParseBlobInt(value.blob, ref op.VirtualBassMixFreqsHigh, ref offset);
                    }

                    // No store key is read for this field; it mirrors the surround-compressor
                    // steering flag read just above.
                    op.Mi2dvsqSteeringEnable = op.Mi2surroundCompressorSteeringEnable;

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_BassExtractionEnable, ref op.BassExtractionEnable);
                    GetPropertyStoreUInt(ref PropertyKeys.PKEY_FentetiaAPO_BassExtractionCutoffFrequency, ref op.BassExtractionCutoffFrequency);

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_HeightFilterMode, ref op.HeightFilterMode);

                    GetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_ProcessOptimizerEnable, ref op.ProcessOptimizerEnable);

                    // Count, then a frequency array and a gain array, each length-prefixed.
                    if (props.GetValue(ref PropertyKeys.PKEY_FentetiaAPO_ProcessOptimizerBands, out value) == 0 && value.vt == VarEnum.VT_BLOB)
                    {
                        offset = 0;
                        ParseBlobUInt(value.blob, ref op.ProcessOptimizerBandsCount, ref offset);
                        ParseBlobUIntArray(value.blob, ref op.ProcessOptimizerBandsFreq, ref offset);
                        ParseBlobIntArray(value.blob, ref op.ProcessOptimizerBandsGains, ref offset);
                    }

                    // A uint channel count followed by one length-prefixed matrix array.
                    if (props.GetValue(ref PropertyKeys.PKEY_FentetiaAPO_TuningPartialOutputMode, out value) == 0 && value.vt == VarEnum.VT_BLOB)
                    {
                        offset = 0;
                        ParseBlobUInt(value.blob, ref op.TuningPartialOutputModeChannels, ref offset);
                        ParseBlobIntArray(value.blob, ref op.TuningPartialOutputModeMatrix, ref offset);
                    }

                    GetPropertyStoreUInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerFrontSpeakerAngle, ref op.VirtualizerFrontSpeakerAngle);
                    GetPropertyStoreUInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerHeightSpeakerAngle, ref op.VirtualizerHeightSpeakerAngle);
                    GetPropertyStoreUInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerSurroundSpeakerAngle, ref op.VirtualizerSurroundSpeakerAngle);
                }

                // Assigned only after every read so the cache never holds a half-filled parameter
                // set.
                parameters.op = op;
            }

            /// <summary>
            /// Lets callers take the cached parameter object as DAPParameters without reaching into
            /// the control.
            /// </summary>
            public static explicit operator DAPParameters(APOControl control)
            {
                return control.parameters;
            }

            /// <summary>
            /// SetValue loads the new values and UpdateCache runs afterwards; any
            /// parameter-specific step has to sit between the two, as HiFiControl.Update does for
            /// output mode.
            /// </summary>
            public void Update(DAPParameters param)
            {
                parameters.SetValue(param);
                parameters.UpdateCache();
            }

            /// <summary>
            /// Accepts only a VT_I4 value with a zero HRESULT; on any other type or failure it
            /// returns false and leaves value untouched, which is why callers pre-fill defaults.
            /// </summary>
            bool GetPropertyStoreInt(ref PropertyKey key, ref int value)
            {
                if (props == null)
                    return false;
                
                PropVariant object_value;
                int hr = props.GetValue(ref key, out object_value);

                if (hr == 0 && object_value.vt == VarEnum.VT_I4)
                {
                    value = object_value.lValue;
                    return true;
                }
                return false;
            }
            
            /// <summary>
            /// Reuses the int reader and reinterprets the bits, so a stored -1 comes back as
            /// 4294967295.
            /// </summary>
            bool GetPropertyStoreUInt(ref PropertyKey key, ref uint value)
            {
                int n = 0;
                bool rtn = false;
                if (GetPropertyStoreInt(ref key, ref n))
                {
                    value = (uint)n;
                    rtn = true;
                }
                return rtn;
            }

            /// <summary>
            /// Writes the value as VT_I4; unsigned callers cast to int first, so large uints are
            /// stored as negative numbers.
            /// </summary>
            void SetPropertyStoreInt(ref PropertyKey key, int value)
            {
                if (props == null)
                    return;

                PropVariant object_value = new PropVariant {vt = VarEnum.VT_I4, lValue = value};
                props.SetValue(ref key, ref object_value);
            }

            /// <summary>
            /// The blob only points at the caller's buffer; every caller frees that buffer right
            /// after this returns.
            /// </summary>
            void SetPropertyStoreBlob(ref PropertyKey key, IntPtr data, int size)
            {
                if (props == null)
                    return;
                
                PropVariant object_value = new PropVariant { vt = VarEnum.VT_BLOB, blob = { cbSize=(uint)size, pBlobData=data } };
                props.SetValue(ref key, ref object_value);
            }

            /// <summary>
            /// Writes a length prefix, then pins the array and copies 4 bytes per element after it;
            /// returns the address just past the data. A null array writes a zero length and
            /// advances 4 bytes, while 20 elements advance 84.
            /// </summary>
            IntPtr CopyUintArray(uint[] src, IntPtr dst)
            {
                Marshal.WriteInt32(dst, src == null ? 0 : src.Length);
                if (src != null)
                {
                    var arrayPtr = GCHandle.Alloc(src, GCHandleType.Pinned);
                    var addr = arrayPtr.AddrOfPinnedObject();
                    NativeMethods.CopyMemory(dst + 4, addr, src.Length * 4);
                    arrayPtr.Free();
                }
                return dst + 4 + (src == null ? 0 : src.Length * 4);
            }

            /// <summary>
            /// Same layout as the uint version; Marshal.Copy accepts an int array directly, so no
            /// pinning is needed.
            /// </summary>
            IntPtr CopyIntArray(int[] src, IntPtr dst)
            {
                Marshal.WriteInt32(dst, src == null ? 0 : src.Length);
                if (src != null)
                {
                    Marshal.Copy(src, 0, dst + 4, src.Length);
                }
                return dst + 4 + (src == null ? 0 : src.Length * 4);
            }

            /// <summary>
            /// Writes the raw bits of value with no length prefix and advances 4 bytes.
            /// </summary>
            IntPtr CopyUint(uint value, IntPtr dst)
            {
                Marshal.WriteInt32(dst, (int)value);
                return dst + 4;
            }

            /// <summary>
            /// Reads one int32 only when four bytes remain at offset; on success offset moves 4, on
            /// failure both value and offset are unchanged.
            /// </summary>
            bool ParseBlobInt(Blob blob, ref int value, ref int offset)
            {
                bool rtn = false;
                if (blob.cbSize >= offset + 4)
                {
                    value = Marshal.ReadInt32((IntPtr)blob.pBlobData + offset);
                    offset += 4;
                    rtn = true;
                }
                return rtn;
            }

            bool ParseBlobUInt(Blob blob, ref uint value, ref int offset)
            {
                int n = 0;
                bool rtn = false;
                if (ParseBlobInt(blob, ref n, ref offset))
                {
                    value = (uint)n;
                    rtn = true;
                }
                return rtn;
            }

            /// <summary>
            /// Reads a length, then copies that many int32 values if they fit in the blob. A length
            /// of 0 yields null and still returns true. If the data does not fit it returns false,
            /// with offset already past the length prefix.
            /// </summary>
            bool ParseBlobIntArray(Blob blob, ref int[] value, ref int offset)
            {
                bool rtn = false;
                int size = 0;
                if (ParseBlobInt(blob, ref size, ref offset))
                {
                    if (blob.cbSize >= offset + size * 4)
                    {
                        if (size > 0)
                        {
                            value = new int[size];
                            Marshal.Copy((IntPtr)blob.pBlobData + offset, value, 0, size);
                            offset += size * 4;
                        }
                        else
                        {
                            value = null;
                        }
                        rtn = true;
                    }
                }
                return rtn;
            }

            /// <summary>
            /// Returns false for an empty array as well as for a parse failure, leaving value
            /// unchanged; BlockCopy reinterprets the int bits as uint.
            /// </summary>
            bool ParseBlobUIntArray(Blob blob, ref uint[] value, ref int offset)
            {
                bool rtn = false;
                int[] n = null;
                if (ParseBlobIntArray(blob, ref n, ref offset))
                {
                    if (n != null)
                    {
                        value = new uint[n.Length];
                        Buffer.BlockCopy(n, 0, value, 0, n.Length * 4);
                        rtn = true;
                    }
                }
                return rtn;
            }
            
            /// <summary>
            /// Each scalar handler writes one VT_I4 key; they run whenever parameters reports a
            /// change for that field.
            /// </summary>
            public void OnChangeSystemGain(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_SystemGain, value);
            }

            public void OnChangeCalibrationBoost(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_CalibrationBoost, value);
            }

            public void OnChangeVolmaxBoost(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolmaxBoost, value);
            }

            public void OnChangePregain(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Pregain, value);
            }

            public void OnChangePostgain(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Postgain, value);
            }

            public void OnChangeVolumeModelerCalibration(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeModelerCalibration, value);
            }

            public void OnChangeVolumeLevelerOutTarget(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeLevelerOutTarget, value);
            }

            public void OnChangeVolumeLevelerInTarget(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeLevelerInTarget, value);
            }

            public void OnChangeVolumeModelerEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeModelerEnable, value);
            }

            public void OnChangeIeqEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_IeqEnable, value);
            }

            public void OnChangeVolumeLevelerEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeLevelerEnable, value);
            }

            public void OnChangeVolumeLevelerAmount(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VolumeLevelerAmount, value);
            }

            public void OnChangeIeqAmount(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_IeqAmount, value);
            }

            /// <summary>
            /// Header size 12 covers the band count and two length prefixes, each 4 bytes; centers
            /// and targets must be non-null because their lengths are used directly. The unmanaged
            /// buffer is freed right after the store write.
            /// </summary>
            public void OnChangeIeqBands(uint bands, uint[] centers, int[] targets)
            {
                if (props == null)
                    return;

                int dataSize = 12 + 4 * centers.Length + 4 * targets.Length;
                IntPtr buffer = Marshal.AllocHGlobal(dataSize);
                IntPtr ptr = buffer;
                ptr = CopyUint(bands, ptr);
                ptr = CopyUintArray(centers, ptr);
                ptr = CopyIntArray(targets, ptr);

                SetPropertyStoreBlob(ref PropertyKeys.PKEY_FentetiaAPO_IeqBands, buffer, dataSize);
                Marshal.FreeHGlobal(buffer);
            }

            public void OnChangeBassEnhancerEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_BassEnhancerEnable, value);
            }

            public void OnChangeBassEnhancerBoost(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_BassEnhancerBoost, value);
            }

            public void OnChangeBassEnhancerCutoffFrequency(uint value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_BassEnhancerCutoffFrequency, (int)value);
            }

            public void OnChangeBassEnhancerWidth(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_BassEnhancerWidth, value);
            }

            public void OnChangeAudioOptimizerBands(uint bands, uint[] freq, int[] gains0, int[] gains1, int[] gains2, int[] gains3, int[] gains4, int[] gains5, int[] gains6, int[] gains7, int[] gains8, int[] gains9)
            {
                if (props == null)
                    return;

                // 48 bytes cover the band count, the frequency prefix and ten gain prefixes. freq
                // and gains0 to gains7 must be non-null, while gains8 and gains9 may be null and
                // then cost only their prefix. Twenty values in each of the eleven arrays give 48
                // + 11 * 80 = 928 bytes.
                int dataSize = 48 + 4 * freq.Length + 4 * gains0.Length + 4 * gains1.Length + 4 * gains2.Length + 4 * gains3.Length + 4 * gains4.Length + 4 * gains5.Length + 4 * gains6.Length + 4 * gains7.Length + 4 * (gains8 == null ? 0 : gains8.Length) + 4 * (gains9 == null ? 0 : gains9.Length);
                IntPtr buffer = Marshal.AllocHGlobal(dataSize);
                IntPtr ptr = buffer;
                ptr = CopyUint(bands, ptr);
                ptr = CopyUintArray(freq, ptr);
                ptr = CopyIntArray(gains0, ptr);
                ptr = CopyIntArray(gains1, ptr);
                ptr = CopyIntArray(gains2, ptr);
                ptr = CopyIntArray(gains3, ptr);
                ptr = CopyIntArray(gains4, ptr);
                ptr = CopyIntArray(gains5, ptr);
                ptr = CopyIntArray(gains6, ptr);
                ptr = CopyIntArray(gains7, ptr);
                ptr = CopyIntArray(gains8, ptr);
                ptr = CopyIntArray(gains9, ptr);

                // The same buffer goes to both optimizer keys; QueryCurrentParameters reads back
                // only the second one.
                SetPropertyStoreBlob(ref PropertyKeys.PKEY_FentetiaAPO_AudioOptimizerBands, buffer, dataSize);
                SetPropertyStoreBlob(ref PropertyKeys.PKEY_FentetiaAPO_AudioOptimizerBands2, buffer, dataSize);
                Marshal.FreeHGlobal(buffer);
            }

            public void OnChangeAudioOptimizerEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_AudioOptimizerEnable, value);
            }

            public void OnChangeGraphicEqualizerEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_GraphicEqualizerEnable, value);
            }

            public void OnChangeGraphicEqualizerBands(uint bands, uint[] freq, int[] gains)
            {
                if (props == null)
                    return;

                // Band count plus two length prefixes, followed by the frequency and gain arrays.
                int dataSize = 12 + 4 * freq.Length + 4 * gains.Length;
                IntPtr buffer = Marshal.AllocHGlobal(dataSize);
                IntPtr ptr = buffer;
                ptr = CopyUint(bands, ptr);
                ptr = CopyUintArray(freq, ptr);
                ptr = CopyIntArray(gains, ptr);

                SetPropertyStoreBlob(ref PropertyKeys.PKEY_FentetiaAPO_GraphicEqualizerBands, buffer, dataSize);
                Marshal.FreeHGlobal(buffer);
            }

            public void OnChangeRegulatorTuning(uint bands, uint[] bandCenters, int[] lowThresholds, int[] highThresholds, int[] isolatedBands)
            {
                if (props == null)
                    return;

                // 20 bytes are the band count and four length prefixes; all four arrays must be
                // non-null.
                int dataSize = 20 + 4 * bandCenters.Length + 4 * lowThresholds.Length + 4 * highThresholds.Length + 4 * isolatedBands.Length;
                IntPtr buffer = Marshal.AllocHGlobal(dataSize);
                IntPtr ptr = buffer;
                ptr = CopyUint(bands, ptr);
                ptr = CopyUintArray(bandCenters, ptr);
                ptr = CopyIntArray(lowThresholds, ptr);
                ptr = CopyIntArray(highThresholds, ptr);
                ptr = CopyIntArray(isolatedBands, ptr);

                SetPropertyStoreBlob(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorTuning, buffer, dataSize);
                Marshal.FreeHGlobal(buffer);
            }

            public void OnChangeRegulatorEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorEnable, value);
            }

            public void OnChangeRegulatorSpeakerDistortionEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorSpeakerDistortionEnable, value);
            }

            public void OnChangeRegulatorRelaxationAmount(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorRelaxationAmount, value);
            }

            public void OnChangeRegulatorTimbrePreservation(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorTimbrePreservation, value);
            }

            public void OnChangeRegulatorOverdrive(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_RegulatorOverdrive, value);
            }

            public void OnChangeVirtualizerHeadphoneReverbGain(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerHeadphoneReverbGain, value);
            }

            public void OnChangeVirtualizerSpeakerAngle(uint value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerSpeakerAngle, (int)value);
            }

            public void OnChangeVirtualizerSpeakerStartFreq(uint value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerSpeakerStartFreq, (int)value);
            }

            public void OnChangeMi2ieqSteeringEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Mi2ieqSteeringEnable, value);
            }

            public void OnChangeMi2dvLevelerSteeringEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Mi2dvLevelerSteeringEnable, value);
            }

            public void OnChangeMi2dialogEnhancerSteeringEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Mi2dialogEnhancerSteeringEnable, value);
            }

            public void OnChangeMi2surroundCompressorSteeringEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Mi2surroundCompressorSteeringEnable, value);
            }

            public void OnChangeSurroundDecoderEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_SurroundDecoderEnable, value);
            }

            public void OnChangeSurroundBoost(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_SurroundBoost, value);
            }

            public void OnChangeDeDucking(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_DeDucking, value);
            }

            public void OnChangeDeAmount(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_DeAmount, value);
            }

            public void OnChangeDeEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_DeEnable, value);
            }

            public void OnChangeVirtualizerEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerEnable, value);
            }

            /// <summary>
            /// Output mode has no store key here, so the change is ignored for property-store
            /// endpoints.
            /// </summary>
            public void OnChangeOutputMode(int value)
            {
            }

            public void OnChangeVirtualBassMode(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassMode, value);
            }

            public void OnChangeVirtualBassSrcFreqs(int lowSrcFreq, int highSrcFreq)
            {
                if (props == null)
                    return;

                // Two bare int32 values and no prefix, matching how the reader parses this key.
                int dataSize = 8;
                IntPtr buffer = Marshal.AllocHGlobal(dataSize);
                IntPtr ptr = buffer;
                ptr = CopyUint((uint)lowSrcFreq, ptr);
                ptr = CopyUint((uint)highSrcFreq, ptr);

                SetPropertyStoreBlob(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassSrcFreqs, buffer, dataSize);
                Marshal.FreeHGlobal(buffer);
            }

            public void OnChangeVirtualBassOverallGain(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassOverallGain, value);
            }

            public void OnChangeVirtualBassSlopeGain(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassSlopeGain, value);
            }

            public void OnChangeVirtualBassSubgains(int size, int[] subgains)
            {
                if (props == null)
                    return;

                // 8 bytes are the size value plus the array length prefix; subgains must be
                // non-null.
                int dataSize = 8 + 4 * subgains.Length;
                IntPtr buffer = Marshal.AllocHGlobal(dataSize);
                IntPtr ptr = buffer;
                ptr = CopyUint((uint)size, ptr);
                ptr = CopyIntArray(subgains, ptr);

                SetPropertyStoreBlob(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassSubgains, buffer, dataSize);
                Marshal.FreeHGlobal(buffer);
            }

            public void OnChangeVirtualBassMixFreqs(int lowMixFreq, int highMixFreq)
            {
                if (props == null)
                    return;

                int dataSize = 8;
                IntPtr buffer = Marshal.AllocHGlobal(dataSize);
                IntPtr ptr = buffer;
                ptr = CopyUint((uint)lowMixFreq, ptr);
                ptr = CopyUint((uint)highMixFreq, ptr);

                SetPropertyStoreBlob(ref PropertyKeys.PKEY_FentetiaAPO_VirtualBassMixFreqs, buffer, dataSize);
                Marshal.FreeHGlobal(buffer);
            }

            public void OnChangeMi2dvsqSteeringEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_Mi2dvsqSteeringEnable, value);
            }

            public void OnChangeBassExtractionEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_BassExtractionEnable, value);
            }

            public void OnChangeBassExtractionCutoffFrequency(uint value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_BassExtractionCutoffFrequency, (int)value);    
            }

            public void OnChangeHeightFilterMode(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_HeightFilterMode, value);
            }

            public void OnChangeProcessOptimizerEnable(int value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_ProcessOptimizerEnable, value);
            }

            public void OnChangeProcessOptimizerBands(uint bands, uint[] freq, int[] gains)
            {
                if (props == null)
                    return;

                int dataSize = 12 + 4 * freq.Length + 4 * gains.Length;
                IntPtr buffer = Marshal.AllocHGlobal(dataSize);
                IntPtr ptr = buffer;
                ptr = CopyUint(bands, ptr);
                ptr = CopyUintArray(freq, ptr);
                ptr = CopyIntArray(gains, ptr);

                SetPropertyStoreBlob(ref PropertyKeys.PKEY_FentetiaAPO_ProcessOptimizerBands, buffer, dataSize);
                Marshal.FreeHGlobal(buffer);
            }

            public void OnChangeTuningPartialOutputMode(uint nb_out_channels, int[] matrix)
            {
                if (props == null)
                    return;

                // Unlike the other blob writers, a null matrix is allowed and yields only the
                // channel count and a zero length.
                int dataSize = 8 + (matrix == null ? 0 : 4 * matrix.Length);
                IntPtr buffer = Marshal.AllocHGlobal(dataSize);
                IntPtr ptr = buffer;
                ptr = CopyUint(nb_out_channels, ptr);
                ptr = CopyIntArray(matrix, ptr);

                SetPropertyStoreBlob(ref PropertyKeys.PKEY_FentetiaAPO_TuningPartialOutputMode, buffer, dataSize);
                Marshal.FreeHGlobal(buffer);
            }

            public void OnChangeVirtualizerFrontSpeakerAngle(uint value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerFrontSpeakerAngle, (int)value);
            }

            public void OnChangeVirtualizerHeightSpeakerAngle(uint value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerHeightSpeakerAngle, (int)value);
            }

            public void OnChangeVirtualizerSurroundSpeakerAngle(uint value)
            {
                SetPropertyStoreInt(ref PropertyKeys.PKEY_FentetiaAPO_VirtualizerSurroundSpeakerAngle, (int)value);
            }
        }

        /// <summary>
        /// Pushes tuning to a COM DSP module selected in GetHiFiControl instead of a property
        /// store; several effects have no DSP setter and their handlers are empty.
        /// </summary>
        class HiFiControl: IDAPEvents
        {
            /// <summary>
            /// Defaults of speaker form factor and 2 channels are set before the first read;
            /// RegisterDAXInstalledEndpoints overwrites them with the endpoint's real values.
            /// </summary>
            public HiFiControl(IHiFiDAX2API dsp)
            {
                FormFactor = (uint)EndpointFormFactor.Speakers;
                ChannelNumber = 2;
                this.dsp = dsp;
                parameters.SetCallback(this);
                QueryCurrentParameters();
            }

            IHiFiDAX2API dsp;
            DAPParametersWithCallback parameters = new DAPParametersWithCallback();

            /// <summary>
            /// Any exception from a DSP getter abandons the whole read, and parameters.op keeps its
            /// previous contents.
            /// </summary>
            void QueryCurrentParameters()
            {
                if (dsp == null)
                    return;

                DAPParameters op = new DAPParameters();
                try
                {
                    // Device tuning
                    dsp.GetSystemGain(out op.SystemGain);
                    dsp.GetCalibrationBoost(out op.CalibrationBoost);
                    dsp.GetVolmaxBoost(out op.VolmaxBoost);
                    dsp.GetPregain(out op.Pregain);
                    dsp.GetPostgain(out op.Postgain);
                    dsp.GetVolumeModelerCalibration(out op.VolumeModelerCalibration);

                    // Profile tuning
                    dsp.GetVolumeLevelerOutTarget(out op.VolumeLevelerOutTarget);
                    dsp.GetVolumeLevelerInTarget(out op.VolumeLevelerInTarget);
                    dsp.GetVolumeModelerEnable(out op.VolumeModelerEnable);
                    dsp.GetIeqEnable(out op.IeqEnable);

                    dsp.GetVolumeLevelerEnable(out op.VolumeLevelerEnable);
                    dsp.GetVolumeLevelerAmount(out op.VolumeLevelerAmount);
                    dsp.GetIeqAmount(out op.IeqAmount);

                    dsp.GetIeqBands(out op.IeqBandsCount, out op.IeqBandsCenters, out op.IeqBandsTargets);

                    dsp.GetBassEnhancerEnable(out op.BassEnhancerEnable);
                    dsp.GetBassEnhancerBoost(out op.BassEnhancerBoost);
                    dsp.GetBassEnhancerCutoffFrequency(out op.BassEnhancerCutoffFrequency);
                    dsp.GetBassEnhancerWidth(out op.BassEnhancerWidth);

                    // Only eight optimizer gain arrays are read from the DSP; slots 8 and 9 keep
                    // their DAPParameters defaults.
                    dsp.GetAudioOptimizerBands(out op.AudioOptimizerBandsCount, out op.AudioOptimizerBandsFreq, out op.AudioOptimizerBandsGains[0], out op.AudioOptimizerBandsGains[1], out op.AudioOptimizerBandsGains[2], out op.AudioOptimizerBandsGains[3], out op.AudioOptimizerBandsGains[4], out op.AudioOptimizerBandsGains[5], out op.AudioOptimizerBandsGains[6], out op.AudioOptimizerBandsGains[7]);
                    dsp.GetAudioOptimizerEnable(out op.AudioOptimizerEnable);

                    dsp.GetGraphicEqualizerEnable(out op.GraphicEqualizerEnable);
                    dsp.GetGraphicEqualizerBands(out op.GraphicEqualizerBandsCount, out op.GraphicEqualizerBandsFreq, out op.GraphicEqualizerBandsGains);

                    dsp.GetRegulatorTuning(out op.RegulatorTuningBandsCount, out op.RegulatorTuningBandCenters, out op.RegulatorTuningLowThresholds, out op.RegulatorTuningHighThresholds, out op.RegulatorTuningIsolatedBands);
                    dsp.GetRegulatorEnable(out op.RegulatorEnable);
                    dsp.GetRegulatorSpeakerDistortionEnable(out op.RegulatorSpeakerDistortionEnable);
                    dsp.GetRegulatorRelaxationAmount(out op.RegulatorRelaxationAmount);
                    dsp.GetRegulatorTimbrePreservation(out op.RegulatorTimbrePreservation);
                    dsp.GetRegulatorOverdrive(out op.RegulatorOverdrive);

                    dsp.GetVirtualizerHeadphoneReverbGain(out op.VirtualizerHeadphoneReverbGain);
                    dsp.GetVirtualizerSpeakerAngle(out op.VirtualizerSpeakerAngle);
                    dsp.GetVirtualizerSpeakerStartFreq(out op.VirtualizerSpeakerStartFreq);

                    dsp.GetSurroundDecoderEnable(out op.SurroundDecoderEnable);
                    dsp.GetSurroundBoost(out op.SurroundBoost);

                    dsp.GetOutputMode(out op.OutputMode);
                    
                    parameters.op = op;
                }
                catch (Exception)
                {
                }
            }

            public static explicit operator DAPParameters(HiFiControl control)
            {
                return control.parameters;
            }

            /// <summary>
            /// ResolveOutputMode runs after the new values are loaded and before UpdateCache, using
            /// the endpoint's form factor and channel count.
            /// </summary>
            public void Update(DAPParameters param)
            {
                parameters.SetValue(param);
                parameters.ResolveOutputMode((EndpointFormFactor)FormFactor, ChannelNumber);
                parameters.UpdateCache();
            }

            /// <summary>
            /// Channel count taken from the endpoint's device format; RegisterDAXInstalledEndpoints
            /// sets it after construction.
            /// </summary>
            public uint ChannelNumber { get; set; }
            /// <summary>
            /// Endpoint form factor, possibly replaced by the override property;
            /// OnPropertyValueChanged updates it when the override changes.
            /// </summary>
            public uint FormFactor { get; set; }

            public void OnChangeSystemGain(int value)
            {
                if (dsp != null)
                    dsp.SetSystemGain(value);
            }

            public void OnChangeCalibrationBoost(int value)
            {
                if (dsp != null)
                    dsp.SetCalibrationBoost(value);
            }

            public void OnChangeVolmaxBoost(int value)
            {
                if (dsp != null)
                    dsp.SetVolmaxBoost(value);
            }

            public void OnChangePregain(int value)
            {
                if (dsp != null)
                    dsp.SetPregain(value);
            }

            public void OnChangePostgain(int value)
            {
                if (dsp != null)
                    dsp.SetPostgain(value);
            }

            public void OnChangeVolumeModelerCalibration(int value)
            {
                if (dsp != null)
                    dsp.SetVolumeModelerCalibration(value);
            }

            public void OnChangeVolumeLevelerOutTarget(int value)
            {
                if (dsp != null)
                    dsp.SetVolumeLevelerOutTarget(value);
            }

            public void OnChangeVolumeLevelerInTarget(int value)
            {
                if (dsp != null)
                    dsp.SetVolumeLevelerInTarget(value);
            }

            public void OnChangeVolumeModelerEnable(int value)
            {
                if (dsp != null)
                    dsp.SetVolumeModelerEnable(value);
            }

            public void OnChangeIeqEnable(int value)
            {
                if (dsp != null)
                    dsp.SetIeqEnable(value);
            }

            public void OnChangeVolumeLevelerEnable(int value)
            {
                if (dsp != null)
                    dsp.SetVolumeLevelerEnable(value);
            }

            public void OnChangeVolumeLevelerAmount(int value)
            {
                if (dsp != null)
                    dsp.SetVolumeLevelerAmount(value);
            }

            public void OnChangeIeqAmount(int value)
            {
                if (dsp != null)
                    dsp.SetIeqAmount(value);
            }

            public void OnChangeIeqBands(uint bands, uint[] centers, int[] targets)
            {
                if (dsp != null)
                    dsp.SetIeqBands(bands, centers, targets);
            }

            public void OnChangeBassEnhancerEnable(int value)
            {
                if (dsp != null)
                    dsp.SetBassEnhancerEnable(value);
            }

            public void OnChangeBassEnhancerBoost(int value)
            {
                if (dsp != null)
                    dsp.SetBassEnhancerBoost(value);
            }

            public void OnChangeBassEnhancerCutoffFrequency(uint value)
            {
                if (dsp != null)
                    dsp.SetBassEnhancerCutoffFrequency(value);
            }

            public void OnChangeBassEnhancerWidth(int value)
            {
                if (dsp != null)
                    dsp.SetBassEnhancerWidth(value);
            }

            /// <summary>
            /// Only gains0 to gains7 are passed to the DSP; gains8 and gains9 are dropped.
            /// </summary>
            public void OnChangeAudioOptimizerBands(uint bands, uint[] freq, int[] gains0, int[] gains1, int[] gains2, int[] gains3, int[] gains4, int[] gains5, int[] gains6, int[] gains7, int[] gains8, int[] gains9)
            {
                if (dsp != null)
                    dsp.SetAudioOptimizerBands(bands, freq, gains0, gains1, gains2, gains3, gains4, gains5, gains6, gains7);
            }

            public void OnChangeAudioOptimizerEnable(int value)
            {
                if (dsp != null)
                    dsp.SetAudioOptimizerEnable(value);
            }

            public void OnChangeGraphicEqualizerEnable(int value)
            {
                if (dsp != null)
                    dsp.SetGraphicEqualizerEnable(value);
            }

            public void OnChangeGraphicEqualizerBands(uint bands, uint[] freq, int[] gains)
            {
                if (dsp != null)
                    dsp.SetGraphicEqualizerBands(bands, freq, gains);
            }

            public void OnChangeRegulatorTuning(uint bands, uint[] bandCenters, int[] lowThresholds, int[] highThresholds, int[] isolatedBands)
            {
                if (dsp != null)
                    dsp.SetRegulatorTuning(bands, bandCenters, lowThresholds, highThresholds, isolatedBands);
            }

            public void OnChangeRegulatorEnable(int value)
            {
                if (dsp != null)
                    dsp.SetRegulatorEnable(value);
            }

            public void OnChangeRegulatorSpeakerDistortionEnable(int value)
            {
                if (dsp != null)
                    dsp.SetRegulatorSpeakerDistortionEnable(value);
            }

            public void OnChangeRegulatorRelaxationAmount(int value)
            {
                if (dsp != null)
                    dsp.SetRegulatorRelaxationAmount(value);
            }

            public void OnChangeRegulatorTimbrePreservation(int value)
            {
                if (dsp != null)
                    dsp.SetRegulatorTimbrePreservation(value);
            }

            public void OnChangeRegulatorOverdrive(int value)
            {
                if (dsp != null)
                    dsp.SetRegulatorOverdrive(value);
            }

            public void OnChangeVirtualizerHeadphoneReverbGain(int value)
            {
                if (dsp != null)
                    dsp.SetVirtualizerHeadphoneReverbGain(value);
            }

            public void OnChangeVirtualizerSpeakerAngle(uint value)
            {
                if (dsp != null)
                    dsp.SetVirtualizerSpeakerAngle(value);
            }

            public void OnChangeVirtualizerSpeakerStartFreq(uint value)
            {
                if (dsp != null)
                    dsp.SetVirtualizerSpeakerStartFreq(value);
            }

            public void OnChangeMi2ieqSteeringEnable(int value)
            {
                // not applicable on HiFi devices
            }

            public void OnChangeMi2dvLevelerSteeringEnable(int value)
            {
                // not applicable on HiFi devices
            }

            public void OnChangeMi2dialogEnhancerSteeringEnable(int value)
            {
                // not applicable on HiFi devices
            }

            public void OnChangeMi2surroundCompressorSteeringEnable(int value)
            {
                // not applicable on HiFi devices
            }

            public void OnChangeSurroundDecoderEnable(int value)
            {
                if (dsp != null)
                    dsp.SetSurroundDecoderEnable(value);
            }

            public void OnChangeSurroundBoost(int value)
            {
                if (dsp != null)
                    dsp.SetSurroundBoost(value);
            }

            /// <summary>
            /// These effects have no DSP setter, so the change is not forwarded for this control
            /// type.
            /// </summary>
            public void OnChangeDeDucking(int value)
            {
            }

            public void OnChangeDeAmount(int value)
            {
            }

            public void OnChangeDeEnable(int value)
            {
            }

            public void OnChangeVirtualizerEnable(int value)
            {
            }

            public void OnChangeOutputMode(int value)
            {
                if (dsp != null)
                    dsp.SetOutputMode(value);
            }

            public void OnChangeVirtualBassMode(int value)
            {
            }

            public void OnChangeVirtualBassSrcFreqs(int lowSrcFreq, int highSrcFreq)
            {
            }

            public void OnChangeVirtualBassOverallGain(int value)
            {
            }

            public void OnChangeVirtualBassSlopeGain(int value)
            {
            }

            public void OnChangeVirtualBassSubgains(int size, int[] subgains)
            {
            }

            public void OnChangeVirtualBassMixFreqs(int lowMixFreq, int highMixFreq)
            {
            }

            public void OnChangeMi2dvsqSteeringEnable(int value)
            {
            }

            public void OnChangeBassExtractionEnable(int value)
            {
            }

            public void OnChangeBassExtractionCutoffFrequency(uint value)
            {
            }

            public void OnChangeHeightFilterMode(int value)
            {
            }

            public void OnChangeProcessOptimizerEnable(int value)
            {
            }

            public void OnChangeProcessOptimizerBands(uint bands, uint[] freq, int[] gains)
            {
            }

            public void OnChangeTuningPartialOutputMode(uint nb_out_channels, int[] matrix)
            {
            }

            public void OnChangeVirtualizerFrontSpeakerAngle(uint value)
            {
            }

            public void OnChangeVirtualizerHeightSpeakerAngle(uint value)
            {
            }

            public void OnChangeVirtualizerSurroundSpeakerAngle(uint value)
            {
            }
        }

        /// <summary>
        /// One registered render endpoint; its position in driverInstalledEndpoints is the endpoint
        /// index that clients pass and receive.
        /// </summary>
        class ActiveEndpoint
        {
            /// <summary>
            /// Database endpoint id from CheckEndpoint; entries in the list never hold -1.
            /// </summary>
            public int endpointId = -1;
            /// <summary>
            /// dap_version becomes "dsp" for version "2.0.1" endpoints and the SKU name from device
            /// info otherwise.
            /// </summary>
            public string endpointGuid = "", deviceId = "", dap_version = "hdac";
            public APOControl apoControl = null;
            public HiFiControl dspControl = null;
            /// <summary>
            /// When set, NotifyDAPs replaces Postgain with this endpoint's master volume.
            /// </summary>
            public IAudioEndpointVolume volumeControl = null;
            public AudioEndpointVolumeCallback volumeCallback = null;
            /// <summary>
            /// Maintained by MarkDefaultDevice; an endpoint counts as default if any one of the
            /// three roles points at it.
            /// </summary>
            public bool defaultConsole = false, defaultMultimedia = false, defaultCommunications = false;
            /// <summary>
            /// Non-zero when the endpoint sets the form factor override property; it is appended to
            /// the GUID as "_n" to form the database endpoint name.
            /// </summary>
            public uint formFactorOverride = 0;
        }

        /// <summary>
        /// Order matters because clients address endpoints by index; OnDeviceStateChanged reinserts
        /// a re-registered device at its old position.
        /// </summary>
        List<ActiveEndpoint> driverInstalledEndpoints = new List<ActiveEndpoint>();
        /// <summary>
        /// Created only when the first enumeration found no endpoints; it retries enumeration once
        /// per second.
        /// </summary>
        private System.Timers.Timer _endpointCheckTimer;

        #region Singleton

        /// <summary>
        /// Creates the instance on first use under singleObjLock; if the constructor throws,
        /// singleObj stays null and the next call tries again.
        /// </summary>
        public static DAX2APIImplement GetInstance()
        {
            lock (singleObjLock)
            {
                if (singleObj == null)
                    singleObj = new DAX2APIImplement();
                
                return singleObj;
            }
        }
        /// <summary>
        /// Order matters: the database must be ready before anything else reads it, notifications
        /// are registered before enumeration, and the registry is written before the monitor starts
        /// so its first read finds consistent values.
        /// </summary>
        private DAX2APIImplement()
        {
            try
            {
                m_dbHelper.Initialize(false);
                m_dbHelper.SystemID = getSystemId();
                // Each database update pushes tuning to the affected endpoint through NotifyDAPs.
                m_dbHelper.DatabaseUpdatedEvent += OnDatabaseUpdatedEvent;

                // Registered before enumeration, so device callbacks may already arrive while the
                // list is being built; both paths take the list lock.
                initDeviceDetect(); 
                EnumerateActiveEndpoints();

                // With no endpoints yet, enumeration is retried on a timer rather than failing the
                // constructor.
                if (driverInstalledEndpoints.Count == 0)
                {
                    //Set timer to read endpoints, if dax driver is in the middle of installation
                    _endpointCheckTimer = new System.Timers.Timer(1000);
                    _endpointCheckTimer.Elapsed += EndpointCheckTimer_Elapsed;
                    _endpointCheckTimer.Start();
                }

                WriteInstallOptionsToRegistry();
                // uint.MaxValue is the same 0xFFFFFFFF "no client" id, so no client lookup takes
                // place.
                WriteFentetiaEnableToRegistry(GetFentetiaEnable(uint.MaxValue));
                WriteActiveProfileToRegistry(GetActiveProfile());

                // Subscribes to both registry keys and does an initial read that pulls any
                // registry values differing from the database into it.
                StartRegMonitor();
                // -1 pushes the current tuning to every default endpoint.
                NotifyDAPs(-1);
                TrackCurrentProfile();
                TrackCurrentPeripheral();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Runs on a timer thread. With an empty list it enumerates on ticks while the retry count
        /// is 0 through 10, so at most 11 extra attempts, about 11 seconds; the next tick stops the
        /// timer. Enumeration errors are swallowed so a failing attempt does not end the retries.
        /// </summary>
        private void EndpointCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if ((driverInstalledEndpoints.Count > 0) || (m_retryToEnumEndpointTimes > 10))
            {
                _endpointCheckTimer.Stop();
            }
            else
            {
                m_retryToEnumEndpointTimes++;
                try
                {
                    EnumerateActiveEndpoints();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Pushes fresh tuning only to the endpoint named in the event, or to all default endpoints
        /// if it carries -1.
        /// </summary>
        private void OnDatabaseUpdatedEvent(object sender, DatabaseUpdatedEventArgs args)
        {
            NotifyDAPs(args.EndpointID);
        }

        static DAX2APIImplement singleObj;
        #endregion

        #region IDispose Pattern
        private bool m_disposed = false;

        /// <summary>
        /// Finalizer path: the database helper is not disposed here, but notifications and registry
        /// monitors are still torn down.
        /// </summary>
        ~DAX2APIImplement()
        {
            Dispose(false);
        }

        /// <summary>
        /// The database helper is disposed only on an explicit Dispose, yet the reference is
        /// dropped in both paths. The flag makes a second call a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_dbHelper != null)
                    {
                        m_dbHelper.Dispose();
                    }
                }
                m_dbHelper = null;

                m_disposed = true;

                deinitDeviceDetect();
                StopRegMonitor();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion

        #region Process/Client/Callbacks

        /// <summary>
        /// Returns a new client id. A demo auth code first logs out any existing demo client and
        /// then sets the demo flag; the order matters because that Logout clears the flag. Nested
        /// locking of clientList on the same thread is allowed by Monitor.
        /// </summary>
        public UInt32 Login(string authCode)
        {
            if (authCode == STR_FENTETIA_USER_DEMO)
            {
                // Only one demo client at a time: log out the previous one
                lock (clientList)
                {
                    ClientInfo demoClient = clientList.Values.FirstOrDefault(t => t.loginName == STR_FENTETIA_USER_DEMO);
                    if (demoClient != null)
                        Logout(demoClient.id);
                }

                // Set after the previous demo client's Logout, which would otherwise reset it to
                // 0.
                Interlocked.Exchange(ref _isDemoLockOn, 1);
            }
            ClientInfo client = new ClientInfo();
            client.loginName = authCode;
            client.id = 0;
            client.endpoint = -1;
            client.callback = null;
            client.callbackVisualization = null;

            // A per-client custom profile record is created only for clients that may change
            // technology, are not the app itself, and are neither the demo nor the Evritra auth
            // code.
            if (m_dbHelper.IsValidAccess(client.loginName, "CanChangeTechnology")
                && !m_dbHelper.IsValidAccess(client.loginName, "IsFentetiaApp")
                && authCode != STR_FENTETIA_USER_DEMO
                && authCode != STR_FENTETIA_USER_EVRITRA)
            {
                client.customProfileName = m_dbHelper.AddRecordForCustomer(client.id);
            }

            // Id assignment and insertion happen under one lock so two concurrent logins cannot
            // share an id.
            lock (clientList)
            {
                client.id = nextClientId;
                nextClientId++;
                clientList.Add(client.id, client);
            }

            return client.id;
        }

        /// <summary>
        /// Clears the demo flag if the demo client leaves, removes the client, and then drops its
        /// custom profile record outside the lock. An unknown non-zero id is logged through the
        /// indexer's exception and otherwise ignored.
        /// </summary>
        public void Logout(UInt32 id)
        {
            string customProfileName = null;

            lock (clientList)
            {
                ClientInfo client = null;
                if (clientList.TryGetValue(id, out client))
                {
                    if (client.loginName == STR_FENTETIA_USER_DEMO)
                    {
                        Interlocked.Exchange(ref _isDemoLockOn, 0);
                    }
                }

                // Client ids start at 1, so id 0 skips the lookup; an unknown id throws
                // KeyNotFoundException, which is logged.
                if (id != 0)
                {
                    try
                    {
                        client = clientList[id];
                        customProfileName = client.customProfileName;
                    }
                    catch (Exception ex)
                    {
                        TLog.E(ex, "Logout");
                    }
                }
                
                clientList.Remove(id);
            }

            // Database cleanup runs outside the client lock so a slow removal does not block other
            // client calls.
            if (customProfileName != null)
                m_dbHelper.RemoveRecordForCustomer(customProfileName);
        }

        /// <summary>
        /// Asks the native helper for the system id using a 201-character buffer; a zero return or
        /// any exception yields "default", and the result becomes the database SystemID.
        /// </summary>
        public string getSystemId()
        {
            try
            {
                StringBuilder sb = new StringBuilder(201);
                int rtn = NativeMethods.GetSSID(sb, sb.Capacity);
                if (rtn != 0)
                {
                    return sb.ToString();
                }
            }
            catch (Exception )
            {
            }
            return "default";
        }

        #endregion

        #region Fentetia Capabilities

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown id, so the null check only
        /// catches a stored null entry.
        /// </summary>
        public bool IsFentetiaApp(UInt32 id)
        {
            ClientInfo client = null;
            lock (clientList)
            {
                client = clientList[id];
            }

            if (client == null)
                return false;

            return IsFentetiaApp(client);
        }

        bool IsFentetiaApp(ClientInfo client)
        {
            return m_dbHelper.IsValidAccess(client.loginName, "IsFentetiaApp");
        }

        #endregion

        #region Fentetia Status
        /// <summary>
        /// A real client id only serves as a validity check through the indexer; 0xFFFFFFFF skips
        /// it. Only a stored value of exactly 1 counts as enabled.
        /// </summary>
        public bool GetFentetiaEnable(uint id)
        {
            if (id != 0xFFFFFFFF)
            {
                lock (clientList)
                {
                    ClientInfo client = clientList[id];
                }
            }

            int isEnabled = m_dbHelper.GetDeviceStatus().IsFentetiaEnabled;
            if (isEnabled == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Internal callers pass 0xFFFFFFFF, giving a null client; AssertAuthorization then skips
        /// the demo and access checks, and this property bypasses the off-state check, so those
        /// calls always proceed.
        /// </summary>
        public void SetFentetiaEnable(uint id, bool value, bool writeRegistry=true)
        {
            ClientInfo client = null;
            if (id != 0xFFFFFFFF)
            {
                lock (clientList)
                {
                    client = clientList[id];
                }
            }

            AssertAuthorization(client, "CanTurnFentetiaOff");

            int endpoint = client != null ? client.endpoint : -1;
            string customProfileName = client != null ? client.customProfileName : null;

            // The same lock as the registry monitor, so the monitor never reads the registry
            // between the database write and its mirror; writeRegistry is false when the change
            // came from the registry.
            lock (m_dbAndRegisterLocker)
            {
                m_dbHelper.SetFentetiaEnabled(Convert.ToInt32(value));

                if (writeRegistry)
                    WriteFentetiaEnableToRegistry(value);
            }

            // The caller's id is the sender, so the client that made the change does not receive
            // its own callback.
            FireCallback(endpoint, id, e => e.OnFentetiaEnableChanged(value));
            TrackCurrentProfile();
            if (value)
            {
                Analysis.TrackFeature("FentetiaAudio.ChangedTo.ON");
            }
            else
            {
                Analysis.TrackFeature("FentetiaAudio.ChangedTo.OFF");
            }
        }

        /// <summary>
        /// Report profile name and DAX2 enable status to Analytics
        /// </summary>
        void TrackCurrentProfile()
        {
            // Reports "Profile.Off" whenever the enable flag is off, regardless of the stored
            // profile name.
            if (GetFentetiaEnable(uint.MaxValue))
            {
                string activeProfile = m_dbHelper.GetCurrentProfile();
                Analysis.TrackExclusiveFeature("Profile", "Profile." + activeProfile);
            }
            else
            {
                Analysis.TrackExclusiveFeature("Profile", "Profile.Off");
            }
        }

        /// <summary>
        /// Maps the stored profile name back to its index; Single throws if the name matches no
        /// entry or more than one.
        /// </summary>
        public int GetActiveProfile()
        {
            var value = m_dbHelper.GetCurrentProfile();
            return DBMappings.ProfileMapping.Single(s => s.Value == value).Key;
        }

        public int GetSelectedProfile()
        {
            var value = m_dbHelper.GetSelectedProfile();
            return DBMappings.ProfileMapping.Single(s => s.Value == value).Key;
        }

        /// <summary>
        /// Checks authorization, then range [0,5], then returns early if the profile is already
        /// active; switching to the dynamic profile needs the media_intelligence capability.
        /// Internal calls use 0xFFFFFFFF and writeRegistry false when syncing from the registry.
        /// </summary>
        public void SetActiveProfile(uint id, int value, bool writeRegistry = true)
        {
            ClientInfo client = null;
            if (id != 0xFFFFFFFF)
            {
                lock (clientList)
                {
                    client = clientList[id];
                }
            }

            AssertAuthorization(client, "CanChangeProfile");

            if (value < 0 || value > 5)
                throw new ArgumentOutOfRangeException("ActiveProfile", "Valid range [0,5]");

            int endpoint = client != null ? client.endpoint : -1;

            // Returning here skips the database write, registry mirror, callbacks and analytics
            // when nothing changes.
            if (GetActiveProfile() == value)
                return;

            if (value == (int)ProfileIndex.Dynamic)
            {
                AssertCapabilities("media_intelligence");
            }

            lock (m_dbAndRegisterLocker)
            {
                m_dbHelper.SetActiveProfile(DBMappings.ProfileMapping[value]);

                if (writeRegistry)
                    WriteActiveProfileToRegistry(value);
            }

            FireCallback(endpoint, id, e => e.OnActiveProfileChanged(value));

            string valueName = m_dbHelper.GetCurrentProfile();
            Analysis.TrackFeature("Profile.ChangedTo." + valueName);
            Analysis.TrackExclusiveFeature("Profile", "Profile." + valueName);
        }

        #endregion

        #region User Controls
        /// <summary>
        /// Fetches the client and runs the authorization checks, then requires the personalize
        /// profile; any other profile throws a COMException with the 0x88999998 code.
        /// </summary>
        private ClientInfo CheckPermission(UInt32 id)
        {
            ClientInfo client = null;
            lock (clientList)
            {
                client = clientList[id];
            }

            AssertAuthorization(client, "CanChangeTechnology");

            if (m_dbHelper.GetCurrentProfile() != DBMappings.ProfileMapping[(int)ProfileIndex.User1])
            {
                throw new COMException("Cannot set Values when Fentetia is not in Personalize Profile", unchecked((int)0x88999998));
            }
            return client;
        }

        /// <summary>
        /// The id lookup only validates the client. In the personalize profile only the
        /// profile-level flag is returned; otherwise device and profile flags are ANDed.
        /// </summary>
        public int GetSurroundVirtualizerEnable(uint id)
        {
            AssertCapabilities("surround_virtualizer");

            // not used
            lock (clientList)
            {
                ClientInfo client = clientList[id];
            }

            bool state = m_dbHelper.GetCurrentProfile() == DBMappings.ProfileMapping[(int)ProfileIndex.User1];
            return GetVirtualizerEnable(id, state);
        }

        public void SetSurroundVirtualizerEnable(uint id, int value)
        {
            if (value != 0 && value != 1)
                throw new ArgumentException("Only 0 and 1 are allowed");

            ClientInfo client = CheckPermission(id);
            AssertCapabilities("surround_virtualizer");

            bool state = m_dbHelper.GetCurrentProfile() == DBMappings.ProfileMapping[(int)ProfileIndex.User1];
            // CheckPermission has just required the personalize profile, so state is normally true
            // and only the profile-level flags are written, leaving device tuning alone.
            SetVirtualizerEnable(client.id, value, state);

            // update all registered apps about the change
            FireCallback(client.endpoint, id, e => e.OnSurroundVirtualizerEnableChanged(value));
            Analysis.TrackFeature("Personalize.SV." + (value == 1 ? "ON" : "OFF"));
        }

        /// <summary>
        /// For DAP version "2.0.1" the dialog enhancer state is read from the IEQ enable flag;
        /// other versions use the dialog enhancer enable field.
        /// </summary>
        public int GetDialogEnhancerEnable(uint id)
        {
            // not used - we just return the current DB state
            int enable = 0;
            lock (clientList)
            {
                ClientInfo client = clientList[id];
            }
            AssertCapabilities("dialog_enhancer");

            // BGO#7196 - DAX front end crash on clicking dialog enhancer while playing media
            // We need to check the actual method instead of calling IEQ.
            if (m_dbHelper.GetDAPVersion() == "2.0.1")
            {
                enable = GetIeqEnable(id);
            }
            else
            {
                enable = GetDeEnable(id);
            }
            return enable;
        }
        /// <summary>
        /// Rejects values other than 0 and 1 before checking permission, then writes either the IEQ
        /// flag or the dialog enhancer flag according to DAP version, mirroring
        /// GetDialogEnhancerEnable.
        /// </summary>
        public void SetDialogEnhancerEnable(uint id, int value)
        {
            if (value != 0 && value != 1)
                throw new ArgumentException("Only 0 and 1 are allowed");

            ClientInfo client = CheckPermission(id);
            AssertCapabilities("dialog_enhancer");

            // BGO#7196 - DAX front end crash on clicking dialog enhancer while playing media
            if (m_dbHelper.GetDAPVersion() == "2.0.1")
            {
                SetIeqEnable(id, value);
            }
            else
            {
                SetDeEnable(id, value);
            }

            // update all registered apps about the change
            FireCallback(client.endpoint, id, e => e.OnDialogEnhancerEnableChanged(value));
            Analysis.TrackFeature("Personalize.DE." + (value == 1 ? "ON" : "OFF"));
        }

        public int GetVolumeLevelerEnable(uint id)
        {
            // not used
            lock (clientList)
            {
                ClientInfo client = clientList[id];
            }
            AssertCapabilities("volume_leveler");

            return GetVolumeLevelerEnableLowLevel(id);
        }
        /// <summary>
        /// Validates 0 or 1, checks permission and capability, writes the endpoint-type flag, then
        /// notifies other clients on the same endpoint or with no endpoint selected.
        /// </summary>
        public void SetVolumeLevelerEnable(uint id, int value)
        {
            if (value != 0 && value != 1)
                throw new ArgumentException("Only 0 and 1 are allowed");
            ClientInfo client = CheckPermission(id);
            AssertCapabilities("volume_leveler");

            // update and signal driver
            SetVolumeLevelerEnableLowLevel(id, value);

            // update all registered apps about the change
            FireCallback(client.endpoint, id, e => e.OnVolumeLevelerEnableChanged(value));
            Analysis.TrackFeature("Personalize.VL." + (value == 1 ? "ON" : "OFF"));
        }

        public int GetBassEnhancerEnable(uint id)
        {
            // not used
            lock (clientList)
            {
                ClientInfo client = clientList[id];
            }
            AssertCapabilities("bass_enhancer");

            return GetBassEnhancerEnableLowLevel(id);
        }
        /// <summary>
        /// Writes both device and profile bass enhancer flags through the low-level setter, because
        /// the getter ANDs them.
        /// </summary>
        public void SetBassEnhancerEnable(uint id, int value)
        {
            if (value != 0 && value != 1)
                throw new ArgumentException("Only 0 and 1 are allowed");
            ClientInfo client = CheckPermission(id);
            AssertCapabilities("bass_enhancer");

            SetBassEnhancerEnableLowLevel(id, value);

            // update all registered apps about the change
            FireCallback(client.endpoint, id, e => e.OnBassEnhancerEnableChanged(value));
            Analysis.TrackFeature("Personalize.BE." + (value == 1 ? "ON" : "OFF"));

        }

        /// <summary>
        /// Returns only the gains from the GEQ data; the centers are read and discarded.
        /// </summary>
        public int[] GetGEQLevels(UInt32 id)
        {
            int[] Gains;
            uint[] Centers;
            lock (clientList)
            {
                ClientInfo client = clientList[id];
            }
            AssertCapabilities("graphic_equalizer");
            GetGEQLowLevels(id, out Centers, out Gains);

            return Gains;
        }
        /// <summary>
        /// Requires exactly 20 gains in [-192, 192]; the checks run before permission, so a bad
        /// array fails even for an unauthorized client. Clients with their own custom profile
        /// record get no change callback broadcast. Analytics fires only when more than two seconds
        /// have passed since the last report.
        /// </summary>
        public void SetGEQLevels(UInt32 id, int[] value)
        {
            if (value.Count() != 20)
                throw new ArgumentException("Only 20 band gains accepted");
            if (value.Any(p => p < -192 || p > 192))
                throw new ArgumentOutOfRangeException("GEQLevels", "Gains range [-192, 192]");

            ClientInfo client = CheckPermission(id);
            AssertCapabilities("graphic_equalizer");
            AssertAuthorization(client, "CanChangeEQ");

            // Null is passed for the centers; only gains are given here.
            m_dbHelper.SetGEQLevels(null, value);

            if (client.customProfileName == null)
                FireCallback(client.endpoint, id, e => e.OnGEQLevelsChanged(value));

            if ((DateTime.Now - _lastTrackSetGEQ).TotalSeconds > 2f)
            {
                _lastTrackSetGEQ = DateTime.Now;
                Analysis.TrackFeature("Personalize.GEQLevel.Changed");
            }
        }
        /// <summary>
        /// Authorization is checked before the profile, so an unauthorized client gets the access
        /// error even outside the personalize profile; the database then receives 20 zero gains.
        /// </summary>
        public void ResetGEQ(UInt32 id)
        {
            ClientInfo client = null;
            lock (clientList)
            {
                client = clientList[id];
            }

            AssertCapabilities("graphic_equalizer");

            AssertAuthorization(client, "CanChangeEQ");

            int[] levels = new int[20]; // 0 is assigned by default for each item
            //Do not touch database when Fentetia is in Off status or not in Personalize Profile
            if (m_dbHelper.GetCurrentProfile() != DBMappings.ProfileMapping[(int)ProfileIndex.User1])
            {
                throw new COMException("Cannot set Values when Fentetia is in Off state or not in Personalize Profile", unchecked((int)0x88999998));
            }

            m_dbHelper.SetGEQLevels(null, levels);

            if (client.customProfileName == null)
                FireCallback(client.endpoint, id, e => e.OnGEQLevelsChanged(levels));

            Analysis.TrackFeature("Personalize.GEQLevel.Reset");
        }

        public string GetDAPVersion(uint id)
        {
            lock (clientList)
            {
                ClientInfo client = clientList[id];
            }

            return m_dbHelper.GetDAPVersion();
        }
        
        /// <summary>
        /// The "hdac_core" SKU has no device modes and always returns -1. Otherwise the Evritra
        /// MoccaMode key wins, and the DAX key is consulted only when the first yields -1.
        /// </summary>
        public int GetDeviceMode(uint id)
        {
            if (m_dbHelper.GetDeviceInfo().SKU_Name == "hdac_core")
                return -1;

            int result = GetDeviceModeFromEvritraKey();
            if (result == -1)
            {
                result = GetDeviceModeFromFentetiaKey();
            }
            return result;
        }

        /// <summary>
        /// Maps raw values 1 to 4 onto laptop, tablet, stand and tent; a missing key or value reads
        /// as 0 and, like any other unmapped value, returns -1. A value that is not a DWORD makes
        /// the int cast throw.
        /// </summary>
        int GetDeviceModeFromEvritraKey()
        {
            int result = -1;
            Operation_Mode mode = Operation_Mode.normal;

            int rawData = 0;
            using (var modeKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\MoccaMode"))
            {
                if (modeKey != null)
                {
                    var val = modeKey.GetValue("Mode");
                    if (val != null)
                        rawData = (int)val;
                }
            }

            switch (rawData)
            {
                case 1:
                    mode = Operation_Mode.laptop;
                    break;
                case 2:
                    mode = Operation_Mode.tablet;
                    break;
                case 3:
                    mode = Operation_Mode.stand;
                    break;
                case 4:
                    mode = Operation_Mode.tent;
                    break;
                default:
                    return -1;
            }
            result = Convert.ToInt32(mode);

            return result;
        }

        /// <summary>
        /// This key uses five modes and inserts lay_flat at 2, so the same raw number means
        /// different modes in the two keys: 2 is tablet above but lay_flat here.
        /// </summary>
        int GetDeviceModeFromFentetiaKey()
        {
            int result = -1;
            Operation_Mode mode = Operation_Mode.normal;

            int rawData = 0;
            using (var modeKey = Registry.LocalMachine.OpenSubKey("Software\\Fentetia\\DAX"))
            {
                if (modeKey != null)
                {
                    object val = modeKey.GetValue("MultimodeFormFactor");
                    if (val != null)
                        rawData = (int)val;
                }
            }

            switch (rawData)
            {
                case 1:
                    mode = Operation_Mode.laptop;
                    break;
                case 2:
                    mode = Operation_Mode.lay_flat;
                    break;
                case 3:
                    mode = Operation_Mode.tablet;
                    break;
                case 4:
                    mode = Operation_Mode.stand;
                    break;
                case 5:
                    mode = Operation_Mode.tent;
                    break;
                default:
                    return -1;
            }
            result = Convert.ToInt32(mode);

            return result;
        }

        public int GetDeviceModeCount(uint id)
        {
            return m_dbHelper.GetModeList().Count;
        }
        /// <summary>
        /// Index into the database mode list; an out-of-range index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetDeviceModeName(UInt32 id, int index)
        {
            List<string> devices = m_dbHelper.GetModeList();
            return devices[index];
        }
        public string GetDeviceModeIcon(UInt32 id, int index)
        {
            return m_dbHelper.GetDeviceModeIcon(index);
        }
        public string GetOpearatorInfo(UInt32 id)
        {
            return m_dbHelper.GetOperatorLogo();
        }

        /// <summary>
        /// Every flag is overwritten from the database capability table, whose indexer throws if a
        /// key is missing. The surround_virtualizer value is split into two flags: 1 speaker only,
        /// 2 headphone only, 3 both, anything else neither.
        /// </summary>
        public void GetSystemCapabilities(UInt32 id,
            out Int16 MediaIntelligenceEnabled,
            out Int16 VolumeLevelerEnabled,
            out Int16 DialogEnchancerEnabled,
            out Int16 VirtualBassEnabled,
            out Int16 BassEnchancerEnabled,
            out Int16 SpeakerVirtualizerEnabled,
            out Int16 HeadphoneVirtualizerEnabled,
            out Int16 GEQEnabled,
            out Int16 IEQEnabled,//Intelligent EQ:MIEQ
            out Int16 AudioOptimizerEnabled,
            out Int16 AudioRegulatorEnabled,
            out Int16 SurroundDecoderEnabled,
            out Int16 VolumeMaximizerEnabled)
        {
            MediaIntelligenceEnabled = 1;
            VolumeLevelerEnabled = 1;
            DialogEnchancerEnabled = 1;
            VirtualBassEnabled = 1;
            BassEnchancerEnabled = 1;
            SpeakerVirtualizerEnabled = 1;//Speaker
            HeadphoneVirtualizerEnabled = 1;//Headphone
            GEQEnabled = 1;
            IEQEnabled = 1;
            AudioOptimizerEnabled = 1;
            AudioRegulatorEnabled = 1;
            SurroundDecoderEnabled = 1;
            VolumeMaximizerEnabled = 1;

            Int16 surroundVirtualizerEnabled = 0;

            Dictionary<string, int> availableCaps = m_dbHelper.GetCapabilites();

            MediaIntelligenceEnabled = (Int16)availableCaps["media_intelligence"];
            VolumeLevelerEnabled = (Int16)availableCaps["volume_leveler"];
            DialogEnchancerEnabled = (Int16)availableCaps["dialog_enhancer"];
            VirtualBassEnabled = (Int16)availableCaps["virtual_bass"];
            BassEnchancerEnabled = (Int16)availableCaps["bass_enhancer"];
            surroundVirtualizerEnabled = (Int16)availableCaps["surround_virtualizer"];
            GEQEnabled = (Int16)availableCaps["graphic_equalizer"];
            IEQEnabled = (Int16)availableCaps["intelligent_equalizer"];
            AudioOptimizerEnabled = (Int16)availableCaps["audio_optimizer"];
            AudioRegulatorEnabled = (Int16)availableCaps["audio_regulator"];
            SurroundDecoderEnabled = (Int16)availableCaps["surround_decoder"];
            VolumeMaximizerEnabled = (Int16)availableCaps["volume_maximizer"];

            switch (surroundVirtualizerEnabled)
            {
                case 1:
                    SpeakerVirtualizerEnabled = 1;
                    HeadphoneVirtualizerEnabled = 0;
                    break;
                case 2:
                    SpeakerVirtualizerEnabled = 0;
                    HeadphoneVirtualizerEnabled = 1;
                    break;
                case 3:
                    SpeakerVirtualizerEnabled = 1;
                    HeadphoneVirtualizerEnabled = 1;
                    break;
                default:
                    SpeakerVirtualizerEnabled = 0;
                    HeadphoneVirtualizerEnabled = 0;
                    break;
            }
        }

        /// <summary>
        /// Validates the client through the indexer and always returns null arrays.
        /// </summary>
        public void GetVisualizationData(uint id, out float[] gain, out float[] excitation)
        {
            lock (clientList)
            {
                ClientInfo client = clientList[id];
            }

            gain = null;
            excitation = null;
        }
        #endregion

        #region Callback

        /// <summary>
        /// Unlike most methods, an unknown id is silently ignored instead of throwing; the same
        /// holds for the other callback register and unregister methods.
        /// </summary>
        public void RegisterCallback(uint id, IGalviViaEvent callback)
        {
            lock (clientList)
            {
                ClientInfo client = null;
                if (clientList.TryGetValue(id, out client))
                {
                    client.callback = callback;
                }
            }
        }

        public void UnregisterCallback(uint id)
        {
            lock (clientList)
            {
                ClientInfo client = null;
                if (clientList.TryGetValue(id, out client))
                {
                    client.callback = null;
                }
            }
        }

        public void RegisterVisualizationCallback(uint id, IGalviViaVisualizationEvent callback)
        {
            lock (clientList)
            {
                ClientInfo client = null;
                if (clientList.TryGetValue(id, out client))
                {
                    client.callbackVisualization = callback;
                }
            }
        }

        public void UnregisterVisualizationCallback(uint id)
        {
            lock (clientList)
            {
                ClientInfo client = null;
                if (clientList.TryGetValue(id, out client))
                {
                    client.callbackVisualization = null;
                }
            }
        }

        #endregion
        
        public void RegisterCallback_Spatial(uint id, IGalviViaEvent_Spatial callback)
        {
            lock (clientList)
            {
                ClientInfo client = null;
                if (clientList.TryGetValue(id, out client))
                {
                    client.callback_Spatial = callback;
                }
            }
        }

        public void UnregisterCallback_Spatial(uint id)
        {
            lock (clientList)
            {
                ClientInfo client = null;
                if (clientList.TryGetValue(id, out client))
                {
                    client.callback_Spatial = null;
                }
            }
        }

        /// <summary>
        /// The id is not checked; the answer is for the default multimedia render device, or any
        /// render device if there is no default.
        /// </summary>
        public bool IsSpatialAudioSupported(uint id)
        {
            return IsDevSupportSpatialAudio();
        }

        /// <summary>
        /// Returns the bitmask from GetDevSpatialAudioStatus: 1 stream available, 2 system stream
        /// available, 4 virtual surround mode on.
        /// </summary>
        public int GetSpatialAudioStatus(uint id)
        {
            return (int)GetDevSpatialAudioStatus();
        }

        public int GetAPIProcessID(uint id)
        {
            return Process.GetCurrentProcess().Id;
        }

        /// <summary>
        /// Accepts the call and records nothing.
        /// </summary>
        public void SetClientActive(uint id, int clientPID)
        {
        }

        #region Effect Settings

        /// <summary>
        /// Inclusive range check; the column name becomes the parameter name of the exception.
        /// </summary>
        void ValidateValue(string columnName, int value, int min, int max)
        {
            if (value < min || value > max)
                throw new ArgumentOutOfRangeException(columnName, "Valid range: [" + min + ", " + max + "]");
        }

        // drc tab
        public int GetSystemGain(uint id)
        {
            // Always reports 0; SetSystemGain below accepts and discards values.
            return 0;
        }

        public void SetSystemGain(UInt32 id, int value)
        {
        }

        /// <summary>
        /// Reads from the current profile's endpoint-type record; a null database value reads as 0,
        /// the pattern used by all the getters that follow.
        /// </summary>
        public int GetCalibrationBoost(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileEndpointType().Calibration_boost;
            if (val.HasValue)
                return val.Value;
            return 0;
        }

        /// <summary>
        /// Range [0, 192]. Like every setter below, it writes the field on the record returned by
        /// DBHelper and then calls UpdateDatabase to persist it, which can raise the update event
        /// that pushes tuning to endpoints.
        /// </summary>
        public void SetCalibrationBoost(UInt32 id, int value)
        {
            ValidateValue("calibration_boost", value, 0, 192);

            m_dbHelper.GetCurrentProfileEndpointType().Calibration_boost = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetVolmaxBoost(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileEndpointType().Volmax_boost;
            if (val.HasValue)
                return val.Value;
            return 0;
        }

        public void SetVolmaxBoost(UInt32 id, int value)
        {
            ValidateValue("volmax_boost", value, 0, 192);

            m_dbHelper.GetCurrentProfileEndpointType().Volmax_boost = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetPregain(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().PreGain;
            if (val.HasValue)
                return val.Value;
            return 0;
        }

        /// <summary>
        /// Sets the pregain value.
        /// </summary>
        /// <param name="id">The id of the client.</param>
        /// <param name="value">The value to set, in 4.8f format. Range [-2080, 480].</param>
        public void SetPregain(UInt32 id, int value)
        {
            // Pregain lives in the current device tuning record, not in a profile.
            ValidateValue("Pregain", value, -2080, 480);

            m_dbHelper.GetCurrentDeviceTuning().PreGain = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetPostgain(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().PostGain;
            if (val.HasValue)
                return val.Value;
            return 0;
        }

        /// <summary>
        /// Sets the postgain value.
        /// </summary>
        /// <param name="id">The id of the client.</param>
        /// <param name="value">The value to set, in 4.8f format. Range [-2080, 480].</param>
        public void SetPostgain(UInt32 id, int value)
        {
            ValidateValue("Pregain", value, -2080, 480);

            m_dbHelper.GetCurrentDeviceTuning().PostGain = value;
            m_dbHelper.UpdateDatabase();
        }


        public int GetVolumeModelerCalibration(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Volume_modeler_calibration;
            if (val.HasValue)
                return val.Value;
            return 0;
        }

        /// <summary>
        /// Sets the calibration value.
        /// </summary>
        /// <param name="id">The id of the client.</param>
        /// <param name="value">The value to set, in 4.8f format. Range [-320, 320].</param>
        public void SetVolumeModelerCalibration(UInt32 id, int value)
        {
            // Range [-320, 320], written to the device tuning record.
            ValidateValue("volume_modeler_calibration", value, -320, 320);

            m_dbHelper.GetCurrentDeviceTuning().Volume_modeler_calibration = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetVolumeLevelerOutTarget(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileEndpointPort().Volume_Leveler_Out_Target;
            if (val.HasValue)
                return val.Value;
            return 0;
        }

        /// <summary>
        /// Sets the output target value.
        /// </summary>
        /// <param name="id">The id of the client.</param>
        /// <param name="value">The value to set, in 4.8f format. Range [-640, 0].</param>
        public void SetVolumeLevelerOutTarget(UInt32 id, int value)
        {
            // Output and input targets both live on the profile's endpoint-port record and share
            // the range [-640, 0].
            ValidateValue("volume_leveler_out_target", value, -640, 0);

            m_dbHelper.GetCurrentProfileEndpointPort().Volume_Leveler_Out_Target = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetVolumeLevelerInTarget(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileEndpointPort().Volume_Leveler_In_Target;
            if (val.HasValue)
                return val.Value;
            return 0;
        }

        /// <summary>
        /// Sets the input target value.
        /// </summary>
        /// <param name="id">The id of the client.</param>
        /// <param name="value">The value to set, in 4.8f format. Range [-640, 0].</param>
        public void SetVolumeLevelerInTarget(UInt32 id, int value)
        {
            ValidateValue("volume_leveler_in_target", value, -640, 0);

            m_dbHelper.GetCurrentProfileEndpointPort().Volume_Leveler_In_Target = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// The effective flag is device tuning ANDed with profile tuning, so 1 and 0 give 0, and a
        /// null on either side gives 0. With isIgnoreDeviceTuning only the profile value is
        /// returned.
        /// </summary>
        public int GetVolumeModelerEnable(UInt32 id, bool isIgnoreDeviceTuning = false)
        {
            if (isIgnoreDeviceTuning)
            {
                int? val = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_volume_modeler_enable;
                if (val.HasValue)
                    return val.Value;
                else
                    return 0;
            }

            int? deviceTuning = m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_volume_modeler_enable;
            int? profileTuning = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_volume_modeler_enable;

            if (deviceTuning.HasValue && profileTuning.HasValue)
                return (deviceTuning.Value & profileTuning.Value);
            else
                return 0;
        }

        /// <summary>
        /// Writes the device flag too unless told to ignore it; writing both to 1 is what makes the
        /// ANDed getter report 1.
        /// </summary>
        public void SetVolumeModelerEnable(UInt32 id, int value, bool isIgnoreDeviceTuning = false)
        {
            ValidateValue("volume_modeler_enable", value, 0, 1);
            if (!isIgnoreDeviceTuning)
                m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_volume_modeler_enable = value;

            m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_volume_modeler_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// IEQ enable and amount live on the profile tuning record.
        /// </summary>
        public int GetIeqEnable(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileTuning().Ieq_enable;
            if (val.HasValue)
                return val.Value;
            return 0;
        }

        public void SetIeqEnable(UInt32 id, int value)
        {
            ValidateValue("ieq_enable", value, 0, 1);

            m_dbHelper.GetCurrentProfileTuning().Ieq_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// The indexer only validates the client; the levels come from the database.
        /// </summary>
        public void GetIEQLevels(UInt32 id, out uint[] centers, out int[] targets)
        {
            lock (clientList)
            {
                ClientInfo client = clientList[id];
            }

            m_dbHelper.GetIEQLevels(out centers, out targets);
        }

        /// <summary>
        /// Validates 20 strictly increasing centers in [20, 20000] and 20 targets in [-480, 480]
        /// before looking up the client, so bad arrays fail even for an unknown id; only the app
        /// itself is authorized to write.
        /// </summary>
        public void SetIEQLevels(UInt32 id, uint[] centers, int[] targets)
        {
            CheckFreqArray("IEQ Centers", centers, 20, 20, 20000);
            CheckIntArray("IEQ Targets", targets, 20, -480, 480, false);

            ClientInfo client = null;
            lock (clientList)
            {
                client = clientList[id];
            }

            AssertAuthorization(client, "IsFentetiaApp");

            m_dbHelper.SetIEQLevels(centers, targets);
        }

        //Gain +/-576
        public void GetGEQLowLevels(UInt32 id, out uint[] centers, out int[] Gains)
        {
            // No client validation here; centers and gains come straight from the database.
            m_dbHelper.GetGEQLevels(out centers, out Gains);
        }

        /// <summary>
        /// Wider gain range [-576, 576] than the client-facing SetGEQLevels, and the centers are
        /// written too; limited to the app itself.
        /// </summary>
        public void SetGEQLowLevels(UInt32 id, uint[] centers, int[] gains)
        {
            CheckFreqArray("GEQ Centers", centers, 20, 20, 20000);
            CheckIntArray("GEQ Gains", gains, 20, -576, 576, false);

            ClientInfo client = null;

            lock (clientList)
            {
                client = clientList[id];
            }

            AssertAuthorization(client, "IsFentetiaApp");

            m_dbHelper.SetGEQLevels(centers, gains);
        }

        /// <summary>
        /// Reads only the endpoint-type flag, with no device-tuning AND unlike the other enable
        /// getters.
        /// </summary>
        public int GetVolumeLevelerEnableLowLevel(uint id)
        {
            int? val =  m_dbHelper.GetCurrentProfileEndpointType().Volume_leveler_enable;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetVolumeLevelerEnableLowLevel(UInt32 id, int value)
        {
            ValidateValue("volume_leveler_enable", value, 0, 1);

            m_dbHelper.GetCurrentProfileEndpointType().Volume_leveler_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetVolumeLevelerAmount(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileEndpointType().Volume_leveler_amount;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetVolumeLevelerAmount(UInt32 id, int value)
        {
            // Range [0, 10] on the endpoint-type record.
            ValidateValue("volume_leveler_amount", value, 0, 10);

            m_dbHelper.GetCurrentProfileEndpointType().Volume_leveler_amount = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetIeqAmount(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileTuning().Ieq_amount;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetIeqAmount(UInt32 id, int value)
        {
            // Range [0, 16] on the profile tuning record.
            ValidateValue("ieq_amount", value, 0, 16);
            m_dbHelper.GetCurrentProfileTuning().Ieq_amount = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// Same device-AND-profile rule as the volume modeler: both must be 1 for the effect to
        /// read as enabled.
        /// </summary>
        public int GetBassEnhancerEnableLowLevel(uint id, bool isIgnoreDeviceTuning = false)
        {
            if (isIgnoreDeviceTuning)
            {
                int? val = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_bass_enhancer_enable;
                if (val.HasValue)
                    return val.Value;
                else
                    return 0;
            }

            int? deviceTuning = m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_bass_enhancer_enable;
            int? profileTuning = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_bass_enhancer_enable;

            if (deviceTuning.HasValue && profileTuning.HasValue)
                return (deviceTuning.Value & profileTuning.Value);
            else
                return 0;
        }

        public void SetBassEnhancerEnableLowLevel(UInt32 id, int value, bool isIgnoreDeviceTuning = false)
        {
            ValidateValue("bass_enhancer_enable", value, 0, 1);
            if (!isIgnoreDeviceTuning)
                m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_bass_enhancer_enable = value;

            m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_bass_enhancer_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetBassEnhancerBoost(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Bass_enhancer_boost;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetBassEnhancerBoost(UInt32 id, int value)
        {
            // Boost, cutoff and width are device tuning values shared by every profile.
            ValidateValue("bass_enhancer_boost", value, 0, 384);

            m_dbHelper.GetCurrentDeviceTuning().Bass_enhancer_boost = value;
            m_dbHelper.UpdateDatabase();
        }

        public UInt32 GetBassEnhancerCutoffFrequency(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Bass_enhancer_cutoff_frequency;
            if (val.HasValue)
                return (UInt32)val.Value;
            else
                return 0;
        }

        public void SetBassEnhancerCutoffFrequency(UInt32 id, UInt32 value)
        {
            // Inclusive [20, 2000]; the uint is cast to int before the check, so very large values
            // turn negative and fail it.
            ValidateValue("bass_enhancer_cutoff_frequency", (int)value, 20, 2000);

            m_dbHelper.GetCurrentDeviceTuning().Bass_enhancer_cutoff_frequency = (int)value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetBassEnhancerWidth(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Bass_enhancer_width;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetBassEnhancerWidth(UInt32 id, int value)
        {
            ValidateValue("bass_enhancer_width", value, 2, 64);

            m_dbHelper.GetCurrentDeviceTuning().Bass_enhancer_width = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// Device and profile flags are ANDed; isIgnoreDeviceTuning returns the profile flag alone.
        /// </summary>
        public int GetBassExtractionEnable(uint id, bool isIgnoreDeviceTuning = false)
        {
            if (isIgnoreDeviceTuning)
            {
                int? val = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_bass_extraction_enable;
                if (val.HasValue)
                    return val.Value;
                else
                    return 0;
            }

            int? deviceTuning = m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_bass_extraction_enable;
            int? profileTuning = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_bass_extraction_enable;

            if (deviceTuning.HasValue && profileTuning.HasValue)
                return (deviceTuning.Value & profileTuning.Value);
            else
                return 0;
        }

        public void SetBassExtractionEnable(UInt32 id, int value, bool isIgnoreDeviceTuning = false)
        {
            ValidateValue("bass_extraction_enable", value, 0, 1);
            if (!isIgnoreDeviceTuning)
                m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_bass_extraction_enable = value;

            m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_bass_extraction_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        public UInt32 GetBassExtractionCutoffFrequency(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Bass_extraction_cutoff_frequency;
            if (val.HasValue)
                return (UInt32)val.Value;
            else
                return 0;
        }

        public void SetBassExtractionCutoffFrequency(UInt32 id, UInt32 value)
        {
            // Stored without a range check; the uint is cast to int, so values above int.MaxValue
            // become negative.
            m_dbHelper.GetCurrentDeviceTuning().Bass_extraction_cutoff_frequency = (int)value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetHeightFilterMode(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Height_filter_mode;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetHeightFilterMode(UInt32 id, int value)
        {
            // Stored without a range check.
            m_dbHelper.GetCurrentDeviceTuning().Height_filter_mode = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// Process optimizer enable follows the same device-AND-profile rule.
        /// </summary>
        public int GetProcessOptimizerEnable(uint id, bool isIgnoreDeviceTuning = false)
        {
            if (isIgnoreDeviceTuning)
            {
                int? val = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_process_optimizer_enable;
                if (val.HasValue)
                    return val.Value;
                else
                    return 0;
            }

            int? deviceTuning = m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_process_optimizer_enable;
            int? profileTuning = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_process_optimizer_enable;

            if (deviceTuning.HasValue && profileTuning.HasValue)
                return (deviceTuning.Value & profileTuning.Value);
            else
                return 0;
        }

        public void SetProcessOptimizerEnable(UInt32 id, int value, bool isIgnoreDeviceTuning = false)
        {
            ValidateValue("process_optimizer_enable", value, 0, 1);
            if (!isIgnoreDeviceTuning)
                m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_process_optimizer_enable = value;

            m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_process_optimizer_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// Audio optimizer enable follows the same device-AND-profile rule.
        /// </summary>
        public int GetAudioOptimizerEnable(uint id, bool isIgnoreDeviceTuning = false)
        {
            if (isIgnoreDeviceTuning)
            {
                int? val = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_audio_optimizer_enable;
                if (val.HasValue)
                    return val.Value;
                else
                    return 0;
            }

            int? deviceTuning = m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_audio_optimizer_enable;
            int? profileTuning = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_audio_optimizer_enable;

            if (deviceTuning.HasValue && profileTuning.HasValue)
                return (deviceTuning.Value & profileTuning.Value);
            else
                return 0;
        }

        public void SetAudioOptimizerEnable(UInt32 id, int value, bool isIgnoreDeviceTuning = false)
        {
            ValidateValue("audio_optimizer_enable", value, 0, 1);
            if (!isIgnoreDeviceTuning)
                m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_audio_optimizer_enable = value;

            m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_audio_optimizer_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// Graphic EQ enable has only a profile-level flag.
        /// </summary>
        public int GetGraphicEqualizerEnable(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileTuning().Graphic_equalizer_enable;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetGraphicEqualizerEnable(UInt32 id, int value)
        {
            ValidateValue("graphic_equalizer_enable", value, 0, 1);

            m_dbHelper.GetCurrentProfileTuning().Graphic_equalizer_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// Regulator enable follows the same device-AND-profile rule.
        /// </summary>
        public int GetRegulatorEnable(uint id, bool isIgnoreDeviceTuning = false)
        {
            if (isIgnoreDeviceTuning)
            {
                int? val = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_regulator_enable;
                if (val.HasValue)
                    return val.Value;
                else
                    return 0;
            }

            int? deviceTuning = m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_regulator_enable;
            int? profileTuning = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_regulator_enable;

            if (deviceTuning.HasValue && profileTuning.HasValue)
                return (deviceTuning.Value & profileTuning.Value);
            else
                return 0;
        }

        public void SetRegulatorEnable(UInt32 id, int value, bool isIgnoreDeviceTuning = false)
        {
            ValidateValue("regulator_enable", value, 0, 1);
            if (!isIgnoreDeviceTuning)
                m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_regulator_enable = value;

            m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_regulator_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// Speaker distortion enable follows the same device-AND-profile rule.
        /// </summary>
        public int GetRegulatorSpeakerDistortionEnable(uint id, bool isIgnoreDeviceTuning = false)
        {
            if (isIgnoreDeviceTuning)
            {
                int? val = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_regulator_speaker_dist_enable;
                if (val.HasValue)
                    return val.Value;
                else
                    return 0;
            }

            int? deviceTuning = m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_regulator_speaker_dist_enable;
            int? profileTuning = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_regulator_speaker_dist_enable;

            if (deviceTuning.HasValue && profileTuning.HasValue)
                return (deviceTuning.Value & profileTuning.Value);
            else
                return 0;
        }

        public void SetRegulatorSpeakerDistortionEnable(UInt32 id, int value, bool isIgnoreDeviceTuning = false)
        {
            ValidateValue("regulator_speaker_dist_enable", value, 0, 1);
            if (!isIgnoreDeviceTuning)
                m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_regulator_speaker_dist_enable = value;

            m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_regulator_speaker_dist_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetRegulatorRelaxationAmount(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Regulator_relaxation_amount;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetRegulatorRelaxationAmount(UInt32 id, int value)
        {
            // Range [0, 144] on the device tuning record.
            ValidateValue("regulator_relaxation_amount", value, 0, 144);
            m_dbHelper.GetCurrentDeviceTuning().Regulator_relaxation_amount = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetRegulatorTimbrePreservation(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Regulator_timbre_preservation;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetRegulatorTimbrePreservation(UInt32 id, int value)
        {
            // Range [0, 16] on the device tuning record.
            ValidateValue("regulator_timbre_preservation", value, 0, 16);
            m_dbHelper.GetCurrentDeviceTuning().Regulator_timbre_preservation = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetRegulatorOverdrive(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Regulator_overdrive;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetRegulatorOverdrive(UInt32 id, int value)
        {
            // Range [0, 192] on the device tuning record.
            ValidateValue("regulator_overdrive", value, 0, 192);
            m_dbHelper.GetCurrentDeviceTuning().Regulator_overdrive = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// The profile side comes from the current endpoint-type record, unlike the other ANDed
        /// flags, which use profile tuning.
        /// </summary>
        public int GetVirtualizerEnable(uint id, bool isIgnoreDeviceTuning = false)
        {
            if (isIgnoreDeviceTuning)
            {
                int? val = m_dbHelper.GetCurrentProfileEndpointType().Intermediate_profile_partial_virtualizer_enable;
                if (val.HasValue)
                    return val.Value;
                else
                    return 0;
            }

            int? deviceTuning = m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_partial_virtualizer_enable;
            int? profileTuning = m_dbHelper.GetCurrentProfileEndpointType().Intermediate_profile_partial_virtualizer_enable;

            if (deviceTuning.HasValue && profileTuning.HasValue)
                return (deviceTuning.Value & profileTuning.Value);
            else
                return 0;
        }

        /// <summary>
        /// Writes the flag to every endpoint-type record of the current profile, while the getter
        /// reads only the current one, so all endpoint types stay in step.
        /// </summary>
        public void SetVirtualizerEnable(UInt32 id, int value, bool isIgnoreDeviceTuning = false)
        {
            ValidateValue("virtualizer_enable", value, 0, 1);
            if (!isIgnoreDeviceTuning)
                m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_partial_virtualizer_enable = value;

            Dictionary<string, Profile_EndpointType> currentepts = m_dbHelper.GetCurrentProfileEndpointTypes();
            foreach (KeyValuePair<string, Profile_EndpointType> entry in currentepts)
            {
                entry.Value.Intermediate_profile_partial_virtualizer_enable = value;
            }

            m_dbHelper.UpdateDatabase();
        }

        public int GetVirtualizerHeadphoneReverbGain(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileTuning().Virtualizer_headphone_reverb_gain;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        /// <summary>
        /// Sets the virtualizer effects gain.
        /// </summary>
        /// <param name="id">The id of the client.</param>
        /// <param name="value">The value to set, in 4.8f format. Range [-2080, 192].</param>
        public void SetVirtualizerHeadphoneReverbGain(UInt32 id, int value)
        {
            // Range [-2080, 192] on the profile tuning record.
            ValidateValue("virtualizer_headphone_reverb_gain", value, -2080, 192);
            m_dbHelper.GetCurrentProfileTuning().Virtualizer_headphone_reverb_gain = value;
            m_dbHelper.UpdateDatabase();
        }

        public UInt32 GetVirtualizerSpeakerAngle(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Virtualizer_speaker_angle;
            if (val.HasValue)
                return (UInt32)val.Value;
            else
                return 0;
        }

        public void SetVirtualizerSpeakerAngle(UInt32 id, UInt32 value)
        {
            // Inclusive [5, 30]; the three per-channel angle setters below allow [1, 30].
            ValidateValue("virtualizer_speaker_angle", (int)value, 5, 30);

            m_dbHelper.GetCurrentDeviceTuning().Virtualizer_speaker_angle = (int)value;
            m_dbHelper.UpdateDatabase();
        }

        public UInt32 GetVirtualizerSpeakerStartFreq(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Virtualizer_speaker_start_freq;
            if (val.HasValue)
                return (UInt32)val.Value;
            else
                return 0;
        }

        public void SetVirtualizerSpeakerStartFreq(UInt32 id, UInt32 value)
        {
            // Inclusive [20, 20000].
            ValidateValue("virtualizer_speaker_start_freq", (int)value, 20, 20000);
            m_dbHelper.GetCurrentDeviceTuning().Virtualizer_speaker_start_freq = (int)value;
            m_dbHelper.UpdateDatabase();
        }

        public UInt32 GetVirtualizerFrontSpeakerAngle(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Virtualizer_front_speaker_angle;
            if (val.HasValue)
                return (UInt32)val.Value;
            else
                return 0;
        }

        public void SetVirtualizerFrontSpeakerAngle(UInt32 id, UInt32 value)
        {
            ValidateValue("virtualizer_front_speaker_angle", (int)value, 1, 30);

            m_dbHelper.GetCurrentDeviceTuning().Virtualizer_front_speaker_angle = (int)value;
            m_dbHelper.UpdateDatabase();
        }

        public UInt32 GetVirtualizerHeightSpeakerAngle(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Virtualizer_height_speaker_angle;
            if (val.HasValue)
                return (UInt32)val.Value;
            else
                return 0;
        }

        public void SetVirtualizerHeightSpeakerAngle(UInt32 id, UInt32 value)
        {
            ValidateValue("virtualizer_height_speaker_angle", (int)value, 1, 30);
            m_dbHelper.GetCurrentDeviceTuning().Virtualizer_height_speaker_angle = (int)value;
            m_dbHelper.UpdateDatabase();
        }

        public UInt32 GetVirtualizerSurroundSpeakerAngle(uint id)
        {
            int? val = m_dbHelper.GetCurrentDeviceTuning().Virtualizer_surround_speaker_angle;
            if (val.HasValue)
                return (UInt32)val.Value;
            else
                return 0;
        }

        public void SetVirtualizerSurroundSpeakerAngle(UInt32 id, UInt32 value)
        {
            ValidateValue("virtualizer_surround_speaker_angle", (int)value, 1, 30);
            m_dbHelper.GetCurrentDeviceTuning().Virtualizer_surround_speaker_angle = (int)value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// The steering flags are profile tuning values, each limited to 0 or 1 by its setter.
        /// </summary>
        public int GetMi2ieqSteeringEnable(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileTuning().Mi_ieq_steering_enable;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetMi2ieqSteeringEnable(UInt32 id, int value)
        {
            ValidateValue("mi_ieq_steering_enable", value, 0, 1);
            m_dbHelper.GetCurrentProfileTuning().Mi_ieq_steering_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetMi2dvLevelerSteeringEnable(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileTuning().Mi_dv_leveler_steering_enable;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetMi2dvLevelerSteeringEnable(UInt32 id, int value)
        {
            ValidateValue("mi_dv_leveler_steering_enable", value, 0, 1);
            m_dbHelper.GetCurrentProfileTuning().Mi_dv_leveler_steering_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetMi2dialogEnhancerSteeringEnable(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileTuning().Mi_dialog_enhancer_steering_enable;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetMi2dialogEnhancerSteeringEnable(UInt32 id, int value)
        {
            ValidateValue("mi_dialog_enhancer_steering_enable", value, 0, 1);
            m_dbHelper.GetCurrentProfileTuning().Mi_dialog_enhancer_steering_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetMi2surroundCompressorSteeringEnable(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileTuning().Mi_surround_compressor_steering_enable;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetMi2surroundCompressorSteeringEnable(UInt32 id, int value)
        {
            ValidateValue("mi_surround_compressor_steering_enable", value, 0, 1);
            m_dbHelper.GetCurrentProfileTuning().Mi_surround_compressor_steering_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// Surround decoder enable follows the same device-AND-profile rule.
        /// </summary>
        public int GetSurroundDecoderEnable(uint id, bool isIgnoreDeviceTuning = false)
        {
            if (isIgnoreDeviceTuning)
            {
                int? val = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_surround_decoder_enable;
                if (val.HasValue)
                    return val.Value;
                else
                    return 0;
            }

            int? deviceTuning = m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_surround_decoder_enable;
            int? profileTuning = m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_surround_decoder_enable;

            if (deviceTuning.HasValue && profileTuning.HasValue)
                return (deviceTuning.Value & profileTuning.Value);
            else
                return 0;
        }

        public void SetSurroundDecoderEnable(UInt32 id, int value, bool isIgnoreDeviceTuning = false)
        {
            ValidateValue("surround_decoder_enable", value, 0, 1);
            if (!isIgnoreDeviceTuning)
                m_dbHelper.GetCurrentDeviceTuning().Intermediate_tuning_surround_decoder_enable = value;

            m_dbHelper.GetCurrentProfileTuning().Intermediate_profile_surround_decoder_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetSurroundBoost(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileEndpointType().Surround_boost;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetSurroundBoost(UInt32 id, int value)
        {
            // Range [0, 96] on the endpoint-type record.
            ValidateValue("surround_boost", value, 0, 96);
            m_dbHelper.GetCurrentProfileEndpointType().Surround_boost = value;
            m_dbHelper.UpdateDatabase();
        }

        /// <summary>
        /// Dialog enhancer ducking, amount and enable live on the current endpoint-type record.
        /// </summary>
        public int GetDeDucking(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileEndpointType().Dialog_enhancer_ducking;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetDeDucking(UInt32 id, int value)
        {
            ValidateValue("dialog_enhancer_ducking", value, 0, 16);
            m_dbHelper.GetCurrentProfileEndpointType().Dialog_enhancer_ducking = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetDeAmount(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileEndpointType().Dialog_enhancer_amount;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetDeAmount(UInt32 id, int value)
        {
            ValidateValue("dialog_enhancer_amount", value, 0, 16);
            m_dbHelper.GetCurrentProfileEndpointType().Dialog_enhancer_amount = value;
            m_dbHelper.UpdateDatabase();
        }

        public int GetDeEnable(uint id)
        {
            int? val = m_dbHelper.GetCurrentProfileEndpointType().Dialog_enhancer_enable;
            if (val.HasValue)
                return val.Value;
            else
                return 0;
        }

        public void SetDeEnable(UInt32 id, int value)
        {
            ValidateValue("dialog_enhancer_enable", value, 0, 1);
            m_dbHelper.GetCurrentProfileEndpointType().Dialog_enhancer_enable = value;
            m_dbHelper.UpdateDatabase();
        }

        void CheckUIntValue(string propertyName, UInt32 value, UInt32 min, UInt32 max)
        {
            if (value < min || value > max)
                throw new ArgumentOutOfRangeException(propertyName, "Valid range: [" + min + ", " + max + "]");
        }

        /// <summary>
        /// Rejects null unless nullable, then requires exactly desiredSize elements, each within
        /// [min, max] inclusive; the first offending element throws.
        /// </summary>
        void CheckIntArray(string propertyName, Int32[] value, UInt32 desiredSize, Int32 min, Int32 max, bool nullable)
        {
            if (value == null && !nullable)
                throw new ArgumentException("Array cannot be null", propertyName);

            if (value != null)
            {
                if (value.Count() != desiredSize)
                    throw new ArgumentException("Array size should be " + desiredSize, propertyName);

                foreach (int n in value)
                {
                    if (n < min || n > max)
                        throw new ArgumentOutOfRangeException(propertyName, "Valid range: [" + min + ", " + max + "]");
                }
            }
        }

        /// <summary>
        /// Requires a non-null array of exactly desiredSize values in range that strictly increase;
        /// for example 20, 25, ... passes while 20, 20, ... fails at the second element.
        /// </summary>
        void CheckFreqArray(string propertyName, UInt32[] value, UInt32 desiredSize, UInt32 min, UInt32 max)
        {
            if (value == null)
                throw new ArgumentException("Array cannot be null", propertyName);

            if (value.Count() != desiredSize)
                throw new ArgumentException("Array size should be " + desiredSize, propertyName);

            UInt32? previousValue = null;
            foreach (UInt32 u in value)
            {
                if (u < min || u > max)
                    throw new ArgumentOutOfRangeException(propertyName, "Valid range: [" + min + ", " + max + "]");
                if (previousValue != null && u <= previousValue.Value)
                    throw new ArgumentException("Array values must increase through the array", propertyName);
                previousValue = u;
            }
        }

        /// <summary>
        /// Authorization comes before validation here. Thresholds must be 20 values in [-2080, 0]
        /// with each low not above its high: low -100 with high -200 throws. Isolated bands must be
        /// 20 zeros or ones.
        /// </summary>
        public void SetRegulatorTuning(UInt32 id, UInt32[] bandCenters, Int32[] lowThresholds, Int32[] highThresholds, Int32[] isolatedBands)
        {
            ClientInfo client = null;
            lock (clientList)
            {
                client = clientList[id];
            }

            AssertAuthorization(client, "IsFentetiaApp");

            CheckIntArray("Regulator tuning low thresholds", lowThresholds, 20, -2080, 0, false);
            CheckIntArray("Regulator tuning high thresholds", highThresholds, 20, -2080, 0, false);
            CheckFreqArray("bandCenters", bandCenters, 20, 20, 20000);

            // Safe to index 0 to 19 because both arrays were just checked to have exactly 20
            // elements.
            for (UInt32 i = 0; i < 20; ++i)
                if (lowThresholds[i] > highThresholds[i])
                    throw new ArgumentException("Any values of the p_low_thresholds array should not be greater than the corresponding element of p_high_thresholds");

            CheckIntArray("Regulator tuning isolated bands", isolatedBands, 20, 0, 1, false);

            m_dbHelper.SetRegulatorTuning(bandCenters, lowThresholds, highThresholds, isolatedBands);
        }

        public void GetRegulatorTuning(uint id, out UInt32[] bandCenters, out Int32[] lowThresholds, out Int32[] highThresholds, out Int32[] isolatedBands)
        {
            m_dbHelper.GetRegulatorTuning(out bandCenters, out lowThresholds, out highThresholds, out isolatedBands);
        }

        /// <summary>
        /// freq and gains0 to gains7 are required; gains8 and gains9 may be null and are validated
        /// only when given.
        /// </summary>
        public void SetAudioOptimizerBands(UInt32 id, UInt32[] freq, Int32[] gains0, Int32[] gains1, Int32[] gains2, Int32[] gains3, Int32[] gains4, Int32[] gains5, Int32[] gains6, Int32[] gains7, Int32[] gains8, Int32[] gains9)
        {
            ClientInfo client = null;
            lock (clientList)
            {
                client = clientList[id];
            }

            AssertAuthorization(client, "IsFentetiaApp");

            CheckFreqArray("Audio optimizer freq", freq, 20, 20, 20000);
            CheckIntArray("Audio optimizer gains", gains0, 20, -480, 480, false);
            CheckIntArray("Audio optimizer gains", gains1, 20, -480, 480, false);
            CheckIntArray("Audio optimizer gains", gains2, 20, -480, 480, false);
            CheckIntArray("Audio optimizer gains", gains3, 20, -480, 480, false);
            CheckIntArray("Audio optimizer gains", gains4, 20, -480, 480, false);
            CheckIntArray("Audio optimizer gains", gains5, 20, -480, 480, false);
            CheckIntArray("Audio optimizer gains", gains6, 20, -480, 480, false);
            CheckIntArray("Audio optimizer gains", gains7, 20, -480, 480, false);
            if (gains8 != null)
                CheckIntArray("Audio optimizer gains", gains8, 20, -480, 480, false);
            if (gains9 != null)
                CheckIntArray("Audio optimizer gains", gains9, 20, -480, 480, false);

            m_dbHelper.SetAudioOptimizerBands(freq, gains0, gains1, gains2, gains3, gains4, gains5, gains6, gains7, gains8, gains9);
        }

        public void GetAudioOptimizerBands(uint id, out UInt32[] freq, out Int32[] gains0, out Int32[] gains1, out Int32[] gains2, out Int32[] gains3, out Int32[] gains4, out Int32[] gains5, out Int32[] gains6, out Int32[] gains7, out Int32[] gains8, out Int32[] gains9)
        {
            m_dbHelper.GetAudioOptimizerBands(out freq, out gains0, out gains1, out gains2, out gains3, out gains4, out gains5, out gains6, out gains7, out gains8, out gains9);
        }

        public void SetProcessOptimizerBands(UInt32 id, UInt32[] freq, Int32[] gains)
        {
            ClientInfo client = null;
            lock (clientList)
            {
                client = clientList[id];
            }

            AssertAuthorization(client, "IsFentetiaApp");

            CheckFreqArray("bandCenters", freq, 20, 20, 20000);
            // Gains must hold exactly 200 values in [-480, 480] while freq has 20.
            CheckIntArray("Audio optimizer gains", gains, 200, -480, 480, false);

            m_dbHelper.SetProcessOptimizerBands(freq, gains);
        }

        public void GetProcessOptimizerBands(uint id, out UInt32[] freq, out Int32[] gains)
        {
            m_dbHelper.GetProcessOptimizerBands(out freq, out gains);
        }

        public void SetTuningPartialOutputMode(UInt32 id, UInt32 channels, int[] matrix)
        {
            ClientInfo client = null;
            lock (clientList)
            {
                client = clientList[id];
            }

            AssertAuthorization(client, "IsFentetiaApp");
            // Channels and matrix are stored without validation.
            m_dbHelper.SetTuningPartialOutputMode(channels, matrix);
        }
        public void GetTuningPartialOutputMode(UInt32 id, out UInt32 channels, out int[] matrix)
        {
            m_dbHelper.GetTuningPartialOutputMode(out channels, out matrix);
        }
        #endregion

        #region Endpoint management

        /// <summary>
        /// Falls back to 192 when device info has no value, the same bound SetGEQLevels enforces.
        /// </summary>
        public int GetGEQMaximumRange(UInt32 id)
        {
            int? val = m_dbHelper.GetDeviceInfo().Geq_maximum_range;
            if (val.HasValue)
                return val.Value;
            return 192;
        }

        /// <summary>
        /// Counts registered endpoints, which is the valid index range for the endpoint methods.
        /// </summary>
        public int GetEndpointCount(UInt32 id)
        {
            lock (driverInstalledEndpoints)
            {
                return driverInstalledEndpoints.Count;
            }
        }

        /// <summary>
        /// Lists render endpoints in every state, not only active ones, and registers each; any
        /// failing HRESULT throws. Default flags are then set for all three roles, and each match
        /// repoints the database and notifies that endpoint.
        /// </summary>
        void EnumerateActiveEndpoints()
        {
            // Enumerate Endpoint with IMMDeviceEnumerator
            IMMDeviceCollection devices;
            Marshal.ThrowExceptionForHR(deviceEnumerator.EnumAudioEndpoints(DataFlow.eRender, DeviceState.DEVICE_STATEMASK_ALL, out devices));

            int count = 0;
            Marshal.ThrowExceptionForHR(devices.GetCount(out count));
            for (int i = 0; i < count; ++i)
            {
                IMMDevice device;
                Marshal.ThrowExceptionForHR(devices.Item(i, out device));

                RegisterDAXInstalledEndpoints(device);
            }

            CheckDefaultDevice(Role.eConsole);
            CheckDefaultDevice(Role.eMultimedia);
            CheckDefaultDevice(Role.eCommunications);
        }

        /// <summary>
        /// Reads the device's properties, looks up or creates its database endpoint and adds a new
        /// ActiveEndpoint unless one with that id exists. index -1 appends, otherwise it inserts at
        /// that position. Returns the endpoint id, or -1 for devices without a DAP version string
        /// or on any exception.
        /// </summary>
        int RegisterDAXInstalledEndpoints(IMMDevice device, int index = -1)
        {
            try
            {
                string deviceId = "";
                HiFiControl dsp = null;

                Marshal.ThrowExceptionForHR(device.GetId(out deviceId));

                IPropertyStore properties;
                device.OpenPropertyStore(0, out properties);

                PropVariant value;

                Marshal.ThrowExceptionForHR(properties.GetValue(ref PropertyKeys.PKEY_AudioEndpoint_GUID, out value));
                // GUIDs are uppercased here and wherever they are compared, so comparisons are
                // case-consistent.
                string endpointGuid = ((string)value.unionValue).ToUpper();

                Marshal.ThrowExceptionForHR(properties.GetValue(ref PropertyKeys.PKEY_AudioEndpoint_FormFactor, out value));
                uint formFactor = (uint)value.unionValue;

                Marshal.ThrowExceptionForHR(properties.GetValue(ref PropertyKeys.PKEY_Device_FriendlyName, out value));
                string friendlyName = (string)value.unionValue;

                Marshal.ThrowExceptionForHR(properties.GetValue(ref PropertyKeys.PKEY_AudioEngine_DeviceFormat, out value));
                // Defaults to 2 channels when the device format property is empty.
                WaveFormatEx pwfx = new WaveFormatEx();
                pwfx.nChannels = 2; // stereo
                if (value.unionValue != null)
                    pwfx = WaveFormatEx.FromBlob((Blob)value.unionValue);

                uint formFactorOverride = 0;
                if (properties.GetValue(ref PropertyKeys.PKEY_DAX2_FormFactorOverride, out value) == 0 && value.vt != 0)  // VT_EMPTY does not appear to be 0
                {
                    formFactorOverride = value.ulValue;
                }

                // A missing jack subtype property throws and makes the whole registration return
                // -1.
                Marshal.ThrowExceptionForHR(properties.GetValue(ref PropertyKeys.PKEY_AudioEndpoint_JackSubType, out value));
                string sJackSeenByFentetiaDSP = (string)value.unionValue;
                getPinFromJack(sJackSeenByFentetiaDSP);

                string DAP_version = null;//HDAC-HDAC_DSP-HiFi_DSP
                string strDAPV = null;

                // The HRESULT is not checked; an empty variant leaves DAP_version null.
                properties.GetValue(ref PropertyKeys.PKEY_DAX2_EP_DAPV2_Version_String, out value);
                if (value.vt != VarEnum.VT_EMPTY)
                {
                      DAP_version = (string)value.unionValue;
                }

                // Version "2.0.1" marks a DSP endpoint and also gets a HiFiControl; any other
                // non-empty version uses the SKU name.
                if (DAP_version == "2.0.1")
                {
                    strDAPV = "dsp";
                }
                else
                {
                    strDAPV = m_dbHelper.GetDeviceInfo().SKU_Name;
                }

                if (DAP_version == "2.0.1")
                {
                    dsp = GetHiFiControl(endpointGuid);
                }


                // Devices without the version property are not registered at all.
                if (String.IsNullOrEmpty(DAP_version))
                {
                    return -1;
                }

                int endpointId = -1;
                string endpointNameFromTable = endpointGuid;
                // With override 3 an endpoint "{G}" is stored as "{G}_3" and uses 3 as its form
                // factor, so each override gets its own database endpoint.
                if (formFactorOverride != 0)
                {
                    endpointNameFromTable = endpointGuid + "_" + formFactorOverride;
                    formFactor = formFactorOverride;
                }
                endpointId = m_dbHelper.CheckEndpoint(endpointNameFromTable, (int)formFactor, friendlyName);

                // Set DSP parameter controller
                // NOTE: data flow direction is not taken into account
                if (dsp != null)
                {
                    // Set only after the form factor override is applied, so the DSP resolves
                    // output mode with the effective form factor.
                    dsp.ChannelNumber = pwfx.nChannels;
                    dsp.FormFactor = formFactor;
                }

                // push the DAP controller into the list
                if (endpointId != -1)
                {
                    lock (driverInstalledEndpoints)
                    {
                        // An endpoint already in the list is left as it is, but its id is still
                        // returned.
                        if (driverInstalledEndpoints.Count(n => n.endpointId == endpointId) == 0)
                        {
                            // The property store proxy is opened by device id, and the APOControl
                            // reads its first values from it right away.
                            IPropertyStoreProxy propProxy = new PropertyStoreProxy(deviceId);
                            ActiveEndpoint ep = new ActiveEndpoint();
                            ep.endpointId = endpointId;
                            ep.apoControl = new APOControl(propProxy);
                            ep.dspControl = dsp;
                            ep.endpointGuid = endpointGuid;
                            ep.deviceId = deviceId;
                            ep.formFactorOverride = formFactorOverride;
                            ep.dap_version = strDAPV;
                            
                            if (index != -1)
                                driverInstalledEndpoints.Insert(index, ep);
                            else
                                driverInstalledEndpoints.Add(ep);
                        }
                    }
                }


                return endpointId;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        int getPinFromJack(string EndpointJackType)
        {
            return 0;
        }

        /// <summary>
        /// No default device for the role is ignored, but a missing GUID property on an existing
        /// default throws.
        /// </summary>
        void CheckDefaultDevice(Role role)
        {
            string sGuid = null;
            IMMDevice device;
            int hr = deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.eRender, role, out device);
            if (hr == 0)
            {
                IPropertyStore properties;
                device.OpenPropertyStore(0, out properties);
                PropVariant value;
                Marshal.ThrowExceptionForHR(properties.GetValue(ref PropertyKeys.PKEY_AudioEndpoint_GUID, out value));
                sGuid = ((string)value.unionValue).ToUpper();

                MarkDefaultDevice(role, sGuid);
            }
        }
        /// <summary>
        /// Sets the role flag on every endpoint, true only where the GUID matches, so a null GUID
        /// clears the role everywhere. On a match the database default becomes the GUID plus any
        /// "_n" override suffix, and that endpoint gets fresh tuning.
        /// </summary>
        void MarkDefaultDevice(Role role, string endpointGuid)
        {
            int index = -1;
            lock (driverInstalledEndpoints)
            {
                foreach (var endpoint in driverInstalledEndpoints)
                {
                    if (role == Role.eConsole)
                        endpoint.defaultConsole = (endpoint.endpointGuid == endpointGuid);
                    else if (role == Role.eMultimedia)
                        endpoint.defaultMultimedia = (endpoint.endpointGuid == endpointGuid);
                    else if (role == Role.eCommunications)
                        endpoint.defaultCommunications = (endpoint.endpointGuid == endpointGuid);

                    if (endpoint.endpointGuid == endpointGuid)
                    {
                        index = endpoint.endpointId;

                        if (endpoint.formFactorOverride != 0)
                        {
                            endpointGuid = endpointGuid + "_" + endpoint.formFactorOverride;
                        }
                    }
                }
            }

            if (index != -1)
            {
                m_dbHelper.EndpointGUID = endpointGuid;
                NotifyDAPs(index);
            }
        }

        /// <summary>
        /// Creates the DSP COM object and scans its modules for one whose GUID, formatted as braced
        /// uppercase, equals the endpoint GUID; that module is selected and wrapped. No match or
        /// any exception returns null, and the endpoint then has no DSP control.
        /// </summary>
        HiFiControl GetHiFiControl(string endpointGuid)
        {
            try
            {
                IHiFiDAX2API dsp = (IHiFiDAX2API)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("ADFC2A09-C233-440C-822F-716E9966961F")));
                int n = dsp.GetModuleCount();
                for (int i = 0; i < n; ++i)
                {
                    Guid guid;
                    uint index, nb_in_channels;
                    string name;
                    dsp.GetModuleInfo((uint)i, out guid, out index, out name, out nb_in_channels);
                    if (guid.ToString("B").ToUpper() == endpointGuid)
                    {
                        dsp.SelectModule(i);
                        return new HiFiControl(dsp);
                    }
                }
            }
            catch (Exception ){ }

            return null;
        }

        /// <summary>
        /// Out-of-range indexes give -1 instead of throwing.
        /// </summary>
        int GetEndpointIdFromIndex(int index)
        {
            int endpointId = -1;
            lock (driverInstalledEndpoints)
            {
                if (index >= 0 && index < driverInstalledEndpoints.Count())
                {
                    endpointId = driverInstalledEndpoints[index].endpointId; 
                }
            }
            return endpointId;
        }
        /// <summary>
        /// Returns the database endpoint name, the GUID plus "_n" when overridden, or null for a
        /// bad index.
        /// </summary>
        string GetEndpointDeviceIdFromIndex(int index)
        {
            string deviceId = null;
            lock (driverInstalledEndpoints)
            {
                if (index >= 0 && index < driverInstalledEndpoints.Count())
                {
                    deviceId = driverInstalledEndpoints[index].endpointGuid;
                    if (driverInstalledEndpoints[index].formFactorOverride != 0)
                    {
                        deviceId = deviceId + "_" + driverInstalledEndpoints[index].formFactorOverride;
                    }
                }
            }
            return deviceId;
        }

        /// <summary>
        /// The index is not range-checked, so a bad one throws ArgumentOutOfRangeException. Name
        /// and form factor come from the database, not the device; offloaded means a DSP control
        /// exists.
        /// </summary>
        public void GetEndpointInfo(UInt32 id, int index, out int endpointId, out string friendlyName, out uint formFactor, out bool offloaded, out bool defaultDevice)
        {
            friendlyName = null;
            formFactor = 0;
            endpointId = -1;
            offloaded = false;
            defaultDevice = false;
            lock (driverInstalledEndpoints)
            {
                ActiveEndpoint ep = driverInstalledEndpoints[index];
                endpointId = ep.endpointId;
                offloaded = (ep.dspControl != null);
                defaultDevice = (ep.defaultConsole || ep.defaultMultimedia || ep.defaultCommunications);
            }
            m_dbHelper.getEndpointInfo(endpointId, out friendlyName, out formFactor);
        }

        /// <summary>
        /// An out-of-range index stores -1, which makes FireCallback send the client events for
        /// every endpoint.
        /// </summary>
        public void SetSelectedEndpoint(UInt32 id, int index)
        {
            ClientInfo client = null;
            lock (clientList)
            {
                client = clientList[id];
            }
            client.endpoint = GetEndpointIdFromIndex(index);
        }
        /// <summary>
        /// Maps the stored endpoint id back to its current list position, or -1 if it is not
        /// registered.
        /// </summary>
        public int GetSelectedEndpoint(UInt32 id)
        {
            ClientInfo client = null;
            lock (clientList)
            {
                client = clientList[id];
            }
            lock (driverInstalledEndpoints)
            {
                return driverInstalledEndpoints.FindIndex(t => t.endpointId == client.endpoint);
            }
        }
        #endregion

        #region Peripheral management

        /// <summary>
        /// Reports the headphone accessory of the default console endpoint to analytics; no default
        /// console endpoint, a non-headphone form factor or an unknown peripheral stops or skips
        /// the report.
        /// </summary>
        void TrackCurrentPeripheral(bool isSelectChanged = false)
        {
            int maxActiveEndpointIndex = -1;
            lock (driverInstalledEndpoints)
            {
                // Get default console endpoint
                maxActiveEndpointIndex = driverInstalledEndpoints.FindIndex(t => t.defaultConsole);
            }
            if (maxActiveEndpointIndex < 0)
            {
                // No default console endpoint exists
                Analysis.TrackExclusiveStop("Accessory");
                return;
            }

            int endpointId = -1;
            String friendlyName = null;
            uint formFactor = (uint)EndpointFormFactor.Headphones;
            bool offloaded = false;
            bool defaultDevice = false;
            // The client id is not used by GetEndpointInfo, so 0xFFFFFFFF works here.
            GetEndpointInfo(0xFFFFFFFF, maxActiveEndpointIndex, out endpointId, out friendlyName, out formFactor, out offloaded, out defaultDevice);
            if (formFactor != (uint)EndpointFormFactor.Headphones)
            {
                // Current endpoint is not a headphone
                Analysis.TrackExclusiveStop("Accessory");
                return;
            }

            // Headphone endpoint
            int peripheralIndexInDevRegistry = GetSelectedPeripheral(0xFFFFFFFF, maxActiveEndpointIndex);
            int peripheralId = 0;
            string brand = null, model = null;
            byte[] deviceBitmap = null;
            try
            {
                GetPeripheralData(0xFFFFFFFF, peripheralIndexInDevRegistry, out peripheralId, out brand, out model, out deviceBitmap);
            }
            catch(Exception)
            {
                // Unrecognized peripheralId
                return;
            }

            // Only a peripheral with both brand and model is reported; "ChangedTo" is logged only
            // for explicit selections.
            if (!string.IsNullOrEmpty(brand) && !string.IsNullOrEmpty(model))
            {
                if (isSelectChanged)
                {
                    Analysis.TrackFeature("Accessory.ChangedTo." + brand + "." + model);
                }
                Analysis.TrackExclusiveFeature("Accessory", string.Format("Accessory.{0}.{1}", brand, model));
            }
        }

        public int GetPeripheralCount(UInt32 id)
        {
            return m_dbHelper.GetPeripheralCount();
        }

        int GetPeripheralIdFromIndex(int index)
        {
            return m_dbHelper.GetPeripheralId(index);
        }

        /// <summary>
        /// Throws when the database has no data for the peripheral at that index.
        /// </summary>
        public void GetPeripheralData(UInt32 id, int index, out int peripheralId, out string brand, out string model, out byte[] deviceBitmap)
        {
            PeripheralData peripheral = null;
            peripheralId = GetPeripheralIdFromIndex(index);
            peripheral = m_dbHelper.GetPeripheralData(peripheralId);

            if (peripheral != null)
            {
                brand = peripheral.brand;
                model = peripheral.model;
                deviceBitmap = peripheral.deviceBitmap;
            }
            else
                throw new Exception("Peripheral not found");
        }
        /// <summary>
        /// The indexer validates the client; an invalid endpoint index skips the selection
        /// silently.
        /// </summary>
        public void SelectPeripheral(UInt32 id, int endpointIndex, int periferalIndex)
        {
            lock (clientList)
            {
                // Validate client
                ClientInfo client = clientList[id];
            }

            string deviceId = GetEndpointDeviceIdFromIndex(endpointIndex);
            if (deviceId != null)
            {
                int peripheralId = GetPeripheralIdFromIndex(periferalIndex);
                m_dbHelper.SelectPeripheral(deviceId, peripheralId);
                TrackCurrentPeripheral(true);
            }
        }

        /// <summary>
        /// Peripheral index for the endpoint's database name, or -1 for a bad endpoint index.
        /// </summary>
        public int GetSelectedPeripheral(UInt32 id, int endpointIndex)
        {
            string deviceId = GetEndpointDeviceIdFromIndex(endpointIndex);
            if (deviceId != null)
            {
                return m_dbHelper.GetPeripheralIndex(deviceId);
            }
            else
                return -1;
        }

        public void SelectPeripheral(UInt32 id, int periferalIndex)
        {
            lock (clientList)
            {
                // Validate client
                ClientInfo client = clientList[id];
            }
            int peripheralId = GetPeripheralIdFromIndex(periferalIndex);
        }

        #endregion
        #region DeviceDetection

        /// <summary>
        /// Re-registers the device on any state change: a matching entry, by GUID or device id, is
        /// removed and the device registered again at the same position with fresh controls.
        /// Clients get the old position, or -1 for a new entry, plus whether the new state is
        /// active. Errors are logged because this runs on a system callback.
        /// </summary>
        public void OnDeviceStateChanged([MarshalAs(UnmanagedType.LPWStr)] String pDeviceId, [MarshalAs(UnmanagedType.I4)] DeviceState pNewState)
        {
            try
            {
                int index = -1;
                int changedEndpointIndex = -1;

                bool addToActiveList = (pNewState == DeviceState.DEVICE_STATE_ACTIVE);

                string endpointGuid = null;
                IMMDevice dev = null;
                if (deviceEnumerator.GetDevice(pDeviceId, out dev) == 0)
                {
                    IPropertyStore props;
                    if (dev.OpenPropertyStore(0, out props) == 0)
                    {
                        PropVariant value;
                        if (props.GetValue(ref PropertyKeys.PKEY_AudioEndpoint_GUID, out value) == 0)
                        {
                            endpointGuid = ((string)value.unionValue).ToUpper();
                        }
                    }                   
                }

                ActiveEndpoint ep;
                lock (driverInstalledEndpoints)
                {
                    int n = -1;
                    // Matching on either field covers a device whose GUID could not be read.
                    ep = driverInstalledEndpoints.FirstOrDefault(p => p.endpointGuid == endpointGuid || p.deviceId == pDeviceId);

                    if (ep != null)
                    {
                        n = driverInstalledEndpoints.IndexOf(ep);
                        driverInstalledEndpoints.Remove(ep);
                    }

                    // If the device lookup failed, dev is null and registration returns -1, so the
                    // removed entry is not replaced and no callback fires.
                    index = RegisterDAXInstalledEndpoints(dev, n);
                    changedEndpointIndex = n;
                }

                if (index != -1)
                {
                    FireCallback(index, 0xFFFFFFFF, e => e.OnActiveEndpointChanged(changedEndpointIndex, addToActiveList));
                }
            }
            catch (Exception ex)
            {
                TLog.E(ex.ToString(), "OnDeviceStateChanged");
            }

            // WINDOWS OS DRIVER CALLBACK COULD NOT THROW EXCEPTION!!!
            // DO NOT PUT ANY VOID CALL WITHOUT SURROUNDING IT WITH TRY/CATCH BLOCK.
        }

        public void OnDeviceAdded([MarshalAs(UnmanagedType.LPWStr)] String pDeviceId){ }

        public void OnDeviceRemoved([MarshalAs(UnmanagedType.LPWStr)] String pDeviceId){ }

        /// <summary>
        /// Handles only render devices: registers the device if needed, finds its list position and
        /// GUID, updates the role flags, and tells clients the new default index. A multimedia
        /// change also starts a spatial status check on a worker thread.
        /// </summary>
        public void OnDefaultDeviceChanged([MarshalAs(UnmanagedType.I4)] DataFlow pFlow, [MarshalAs(UnmanagedType.I4)] Role pRole, [MarshalAs(UnmanagedType.LPWStr)] String pDeviceId)
        {
            try
            {
                if (pFlow != DataFlow.eRender)
                    return;

                int index = -1;
                int endpointIndex = -1;

                string observedGuid = null;

                IMMDevice device;
                if (deviceEnumerator.GetDevice(pDeviceId, out device) == 0)
                {
                    // Holds the endpoint id, not a list index, and becomes the endpoint filter for
                    // the callback below.
                    index = RegisterDAXInstalledEndpoints(device);

                    lock (driverInstalledEndpoints)
                    {
                        for (int i = 0; i < driverInstalledEndpoints.Count(); ++i)
                        {
                            if (driverInstalledEndpoints[i].endpointId == index)
                            {
                                endpointIndex = i;
                                observedGuid = driverInstalledEndpoints[i].endpointGuid;
                            }
                        }
                    }
                }


                // observedGuid stays null for an unregistered device, which clears this role's
                // flag on every endpoint.
                MarkDefaultDevice(pRole, observedGuid);
                FireCallback(index, 0xFFFFFFFF, e => e.OnDefaultEndpointChanged(endpointIndex));
                TrackCurrentPeripheral();

                if (pRole == Role.eMultimedia)
                {
                    new Action(TriggerSpatialAudioStatusChange).BeginInvoke(null, null);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An override change gives the endpoint a new database id "GUID_n" in place, and if it is
        /// a default device the database default is repointed and clients notified. A cleared
        /// override of 0 changes nothing. Changes to the spatial key's property set only trigger an
        /// async status check.
        /// </summary>
        public void OnPropertyValueChanged([MarshalAs(UnmanagedType.LPWStr)] String pDeviceId, [MarshalAs(UnmanagedType.Struct)] PropertyKey key)
        {
            try
            {
                int index = -1;
                int endpointIndex = -1;

                if (key.fmtid == PropertyKeys.PKEY_DAX2_FormFactorOverride.fmtid && key.pid == PropertyKeys.PKEY_DAX2_FormFactorOverride.pid)
                {
                    ActiveEndpoint ep = null;
                    {
                        uint formFactorOverride = 0;
                        string endpointGuid = null;
                        IMMDevice dev = null;
                        if (deviceEnumerator.GetDevice(pDeviceId, out dev) == 0)
                        {
                            IPropertyStore props;
                            dev.OpenPropertyStore(0, out props);

                            PropVariant value;
                            Marshal.ThrowExceptionForHR(props.GetValue(ref PropertyKeys.PKEY_AudioEndpoint_GUID, out value));
                            endpointGuid = ((string)value.unionValue).ToUpper();

                            if (props.GetValue(ref PropertyKeys.PKEY_DAX2_FormFactorOverride, out value) == 0 && value.vt != 0)  // VT_EMPTY does not appear to be 0
                            {
                                formFactorOverride = value.ulValue;
                            }
                        }
                        bool isCurrentEndpoint = false;

                        lock (driverInstalledEndpoints)
                        {
                            foreach (ActiveEndpoint activeEp in driverInstalledEndpoints)
                            {
                                // Counts list positions so the callback can report where the
                                // matching endpoint sits.
                                endpointIndex = endpointIndex + 1;
                                if (activeEp.endpointGuid == endpointGuid|| activeEp.deviceId == pDeviceId)
                                {
                                    ep = activeEp;
                                    isCurrentEndpoint = (ep.defaultCommunications || ep.defaultConsole || ep.defaultMultimedia);
                                    break;
                                }
                            }
                        }

                        if (ep != null && formFactorOverride != 0)
                        {
                            string newEndpointName = null;

                            // new form factor override is valid, determine new physical endpoint id
                            newEndpointName = endpointGuid + "_" + formFactorOverride;
                            // Creates or finds the database endpoint for the new name, using the
                            // override as its form factor.
                            index = m_dbHelper.CheckEndpoint(newEndpointName, (int)formFactorOverride, "OverRidden Device");

                            ep.endpointId = index;
                            ep.formFactorOverride = formFactorOverride;

                            if (ep.dspControl != null)
                            {
                                ep.dspControl.FormFactor = formFactorOverride;
                            }

                            if (isCurrentEndpoint)
                            {
                                // re-assign the database default endpoint
                                m_dbHelper.EndpointGUID = newEndpointName;

                                NotifyDAPs(ep.endpointId);
                                FireCallback(ep.endpointId, 0xFFFFFFFF, e => e.OnDefaultEndpointChanged(endpointIndex));
                                TrackCurrentPeripheral();
                            }
                        }
                    }
                }
                else if (key.fmtid == PropertyKeys.PKEY_SpatialAudioEndpoint_VirtualSurroundEffectMode.fmtid)
                {
                    new Action(TriggerSpatialAudioStatusChange).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                TLog.E(ex.ToString(), "OnPropertyValueChanged");
            }
        }

        /// <summary>
        /// Runs on a worker thread; the lock keeps checks from overlapping. It waits 100 ms before
        /// reading and fires the spatial callback only when the bitmask differs from the last one
        /// reported.
        /// </summary>
        private void TriggerSpatialAudioStatusChange()
        {
            lock (singleObjLock)
            {
                Thread.Sleep(100);
                UInt32 status = GetDevSpatialAudioStatus();
                if (status != _lastSpatialAudioStatus)
                {
                    _lastSpatialAudioStatus = status;
                    FireCallback_Spatial(-1, 0xFFFFFFFF, e => e.OnSpatialAudioStatusChanged((Int32)_lastSpatialAudioStatus));
                }
            }
        }

        /// <summary>
        /// Returns true at the first render device, in any state, that can activate a spatial audio
        /// client.
        /// </summary>
        private Boolean IsAnyDevSupportSpatialAudio()
        {
            IMMDeviceCollection devices;
            Marshal.ThrowExceptionForHR(deviceEnumerator.EnumAudioEndpoints(DataFlow.eRender, DeviceState.DEVICE_STATEMASK_ALL, out devices));

            int count = 0;
            Marshal.ThrowExceptionForHR(devices.GetCount(out count));
            for (int i = 0; i < count; ++i)
            {
                IMMDevice theDevice;
                Marshal.ThrowExceptionForHR(devices.Item(i, out theDevice));

                if (IsDevSupportSpatialAudio(theDevice))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Without a device it uses the default multimedia render device, falling back to scanning
        /// all devices when none is returned. Support means Activate succeeds and yields an
        /// ISpatialAudioClient.
        /// </summary>
        private bool IsDevSupportSpatialAudio(IMMDevice dev = null)
        {
            if (dev == null)
            {
                IMMDevice theDevice;
                deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.eRender, Role.eMultimedia, out theDevice);
                if (theDevice == null)
                {
                    return IsAnyDevSupportSpatialAudio();
                }

                dev = theDevice;
            }

            Object interfacePtr;
            Guid iid = typeof(ISpatialAudioClient).GUID;
            int hr = dev.Activate(ref iid, 1, IntPtr.Zero, out interfacePtr);

            bool isSupportSa = (hr == 0 && interfacePtr as ISpatialAudioClient != null);

            return isSupportSa;
        }

        /// <summary>
        /// Builds a bitmask for the default multimedia device or the given one: 1 when the first
        /// stream class is available, 2 when instead the system stream with the given subtype is,
        /// and 4 when the virtual surround mode property is VT_UI4 1. No default device or no
        /// spatial client gives 0. For example, system stream plus mode on gives 2 | 4 = 6.
        /// </summary>
        private UInt32 GetDevSpatialAudioStatus(IMMDevice dev = null)
        {
            if (dev == null)
            {
                IMMDevice theDevice;
                int defaultHr = deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.eRender, Role.eMultimedia, out theDevice);
                if (defaultHr != 0)
                    return 0;

                dev = theDevice;
            }

            Object interfacePtr;
            Guid iid = typeof(ISpatialAudioClient).GUID;
            dev.Activate(ref iid, 1, IntPtr.Zero, out interfacePtr);

            if (!(interfacePtr is ISpatialAudioClient))
            {
                return 0;
            }
            ISpatialAudioClient spatialAudioClient = interfacePtr as ISpatialAudioClient;

            UInt32 supportStatus = 0;
            UInt32 onStatus = 0;
            UInt32 systemFlagAsDEE = 0;
            Guid CLSID_Fentetia = new Guid("E08DEEF9-5363-406E-9FDC-080EE247BBE0");
            int hr = spatialAudioClient.IsSpatialAudioStreamAvailable(ref CLSID_Fentetia, IntPtr.Zero);
            if (hr != 0)
            {
                // Fentetia stream is not available, check if system stream is available
                Guid subType = new Guid("917AB90B-0018-4073-A019-31A6191A56F8");

                // The subtype is passed as a VT_CLSID variant pointing at unmanaged copies; both
                // allocations are freed once the call returns.
                var propVariant = new PropVariant();
                propVariant.vt = VarEnum.VT_CLSID;
                var subTypePtr = Marshal.AllocCoTaskMem(200);
                Marshal.StructureToPtr(subType, subTypePtr, false);

                propVariant.pointerValue = subTypePtr;
                var propVariantPtr = Marshal.AllocCoTaskMem(300);
                Marshal.StructureToPtr(propVariant, propVariantPtr, false);

                Guid SPAUDIOSTREAM_SUPPORTEDSTREAM_SYSTEM = new Guid("BBC9C907-48D5-4A2E-A0C7-F7F0D67C1FB1");
                hr = spatialAudioClient.IsSpatialAudioStreamAvailable(ref SPAUDIOSTREAM_SUPPORTEDSTREAM_SYSTEM, propVariantPtr);
                if (hr == 0)
                {
                    systemFlagAsDEE = 2;
                }

                Marshal.FreeCoTaskMem(subTypePtr);
                Marshal.FreeCoTaskMem(propVariantPtr);
            }
            else
            {
                supportStatus = 1;
            }

            IPropertyStore pPropertyStore;
            hr = dev.OpenPropertyStore(0, out pPropertyStore);

            PropVariant propvariant = new PropVariant();

            hr = pPropertyStore.GetValue(ref PropertyKeys.PKEY_SpatialAudioEndpoint_VirtualSurroundEffectMode, out propvariant);

            if (hr == 0 && propvariant.vt == VarEnum.VT_UI4 && propvariant.ulValue == 1)
            {
                onStatus = 4;
            }

            return supportStatus | systemFlagAsDEE | onStatus;
        }

        /// <summary>
        /// After this the enumerator calls this object's notification methods.
        /// </summary>
        public void initDeviceDetect()
        {
            deviceEnumerator.RegisterEndpointNotificationCallback(this);
        }

        public void deinitDeviceDetect()
        {
            deviceEnumerator.UnregisterEndpointNotificationCallback(this);
        }

        #endregion

        #region Misc Methods

        /// <summary>
        /// Subscribes both monitors to one handler, starts watching both keys, then calls the
        /// handler once with a null sender so the initial state is read and not logged as a user
        /// change.
        /// </summary>
        private void StartRegMonitor()
        {
            regMonitorForEvritraMoccaMode.RegKeyChanged +=  new EventHandler(RegKeyChangeEventHandler);
            regMonitorForFentetia.RegKeyChanged += new EventHandler(RegKeyChangeEventHandler);

            regMonitorForEvritraMoccaMode.SpawnRegMonitor(Registry.LocalMachine, "SOFTWARE\\Evritra\\MoccaMode");
            regMonitorForFentetia.SpawnRegMonitor(Registry.LocalMachine, "Software\\Fentetia\\DAX");

            RegKeyChangeEventHandler(null, null);
        }

        private void StopRegMonitor()
        {
            regMonitorForEvritraMoccaMode.Dispose();
            regMonitorForFentetia.Dispose();
        }

        /// <summary>
        /// A null sender marks the initial read. Mode, enable and profile are refreshed in that
        /// order, each only acting when the registry differs from current state.
        /// </summary>
        private void RegKeyChangeEventHandler(object sender, EventArgs args)
        {
            bool isInitRead = (sender == null);

            RefreshDeviceMode(isInitRead);
            RefreshFentetiaEnableFromRegistry();
            RefreshActiveProfileFromRegistry();
            Analysis.UpdateAnalysisStatus();
        }

        /// <summary>
        /// Interlocked.Exchange stores the new mode and returns the old one, so work happens only
        /// on a real change; for example -1 to 2 sets the database mode, pushes tuning to all
        /// endpoints and notifies clients. A reading of -1 is ignored and keeps the previous mode.
        /// </summary>
        private bool RefreshDeviceMode(bool isInitRead = false)
        {
            int mode = GetDeviceMode(uint.MaxValue);
            if (mode != -1)
            {
                if (Interlocked.Exchange(ref previousMode, mode) != mode)
                {
                    string valueName = ((Operation_Mode)mode).ToString();

                    m_dbHelper.Mode = valueName;
                    NotifyDAPs(-1);
                    FireCallback(-1, 0xFFFFFFFF, e => e.OnDeviceModeChanged(mode));
                    if (!isInitRead)
                    {
                        Analysis.TrackFeature("SpeakerMode.ChangedTo." + valueName);
                    }
                    Analysis.TrackExclusiveFeature("SpeakerMode", "SpeakerMode." + valueName);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies a registry enable value that differs from the database into it, passing false so
        /// the value is not written back. SetFentetiaEnable takes the same lock again, which
        /// Monitor allows on the same thread.
        /// </summary>
        private bool RefreshFentetiaEnableFromRegistry()
        {
            bool isEnabled;
            bool isChanged = false;

            lock (m_dbAndRegisterLocker)
            {
                if (GetFentetiaEnableFromRegistry(out isEnabled))
                {
                    bool isEnabledInDB = GetFentetiaEnable(0xFFFFFFFF);
                    if (isEnabled != isEnabledInDB)
                    {
                        SetFentetiaEnable(0xFFFFFFFF, isEnabled, false);
                        isChanged = true;
                    }
                }
            }
            return isChanged;
        }

        /// <summary>
        /// Applies a differing registry profile through SetActiveProfile; if that throws, for
        /// example on a missing capability, the old profile is written back to the registry.
        /// </summary>
        private bool RefreshActiveProfileFromRegistry()
        {
            int activeProfile;
            bool isChanged = false;

            lock (m_dbAndRegisterLocker)
            {
                if (GetActiveProfileFromRegistry(out activeProfile))
                {
                    int oldProfile = GetActiveProfile();
                    if (oldProfile != activeProfile)
                    {
                        try
                        {
                            SetActiveProfile(0xFFFFFFFF, activeProfile, false);
                            isChanged = true;
                        }
                        catch (Exception)
                        {
                            // Restore to original value if a disallowed change is read from registry
                            WriteActiveProfileToRegistry(oldProfile);
                        }
                    }
                }
            }
            return isChanged;
        }

        /// <summary>
        /// Exports the comma-separated "Name=Value" install options once, as DWORD values under the
        /// DAX key, then sets InstallationOptionsExported to 1 so later starts skip it. The default
        /// string gives four values such as DesktopIcon=1. An entry without "=" or with a
        /// non-numeric value throws.
        /// </summary>
        private void WriteInstallOptionsToRegistry()
        {
            string options = m_dbHelper.GetInstallOptions();

            if (String.IsNullOrEmpty(options))
            {
                options = "DesktopIcon=1,TrayIcon=1,HelpImprove=2,ToastNotification=1";
            }

            string[] choices = options.Split(new char[] { ',' });

            using (RegistryKey hklm = Registry.LocalMachine.CreateSubKey("Software\\Fentetia\\DAX"))
            {
                if (hklm == null)
                {
                    return;
                }

                object val = hklm.GetValue("InstallationOptionsExported");
                if (val != null)
                {
                    // Already exported
                    if ((int)val == 1)
                    {
                        return;
                    }
                }

                foreach (string choice in choices)
                {
                    string[] keyValue = choice.Split(new char[] { '=' });
                    hklm.SetValue(keyValue[0], Convert.ToInt32(keyValue[1]));
                }
                hklm.SetValue("InstallationOptionsExported", 1);
            }
        }
        /// <summary>
        /// Any non-zero DWORD means enabled; false is returned when the key or value is missing,
        /// and the caller then leaves the database alone.
        /// </summary>
        private bool GetFentetiaEnableFromRegistry(out bool enabled)
        {
            enabled = false;
            using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software\\Fentetia\\DAX"))
            {
                if (hklm != null)
                {
                    object val = hklm.GetValue("FentetiaEnable");
                    if (val != null)
                    {
                        enabled = ((int)val == 0) ? false : true;
                        return true;
                    }
                }
            }
            return false;
        }

        private bool WriteFentetiaEnableToRegistry(bool enabled)
        {
            using (RegistryKey hklm = Registry.LocalMachine.CreateSubKey("Software\\Fentetia\\DAX"))
            {
                if (hklm != null)
                {
                    hklm.SetValue("FentetiaEnable", enabled ? 1 : 0);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both values must exist; an enable value of 0 forces the Off profile whatever
        /// ActiveProfile holds, so FentetiaEnable=0 with ActiveProfile=3 yields Off.
        /// </summary>
        private bool GetActiveProfileFromRegistry(out int profile)
        {
            profile = 0;
            using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software\\Fentetia\\DAX"))
            {
                if (hklm != null)
                {
                    object valProfile = hklm.GetValue("ActiveProfile");
                    object valEnable = hklm.GetValue("FentetiaEnable");
                    if ( (valProfile != null) && (valEnable != null) )
                    {
                        profile = ((int)valEnable == 0) ? (int)ProfileIndex.Off : (int)valProfile;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same [0, 5] range SetActiveProfile enforces; out-of-range values are not written.
        /// </summary>
        private bool WriteActiveProfileToRegistry(int profile)
        {
            if ( (profile < 0) || (profile > 5) )
            {
                return false;
            }
            using (RegistryKey hklm = Registry.LocalMachine.CreateSubKey("Software\\Fentetia\\DAX"))
            {
                if (hklm != null)
                {
                    hklm.SetValue("ActiveProfile", profile);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Three checks in order: demo mode rejects other clients with 0x88999999; the off profile
        /// rejects every property except enable and profile changes with 0x88999998 unless the demo
        /// runs; the database then checks the client's access. A null client passes the first and
        /// last checks.
        /// </summary>
        void AssertAuthorization(ClientInfo client, string prop)
        {
            if (Interlocked.Read(ref _isDemoLockOn) != 0 && client != null && client.loginName != STR_FENTETIA_USER_DEMO)
            {
                throw new COMException("The interface not valid when the Fentetia demo is running.", unchecked((int)0x88999999));
            }

            if ((m_dbHelper.GetCurrentProfile() == "off") && (Interlocked.Read(ref _isDemoLockOn) == 0) && (prop != "CanTurnFentetiaOff") && (prop != "CanChangeProfile"))
            {
                throw new COMException("Cannot set Values when Fentetia is in Off state.", unchecked((int)0x88999998));
            }

            if (client != null && !m_dbHelper.IsValidAccess(client.loginName, prop))
            {
                throw new UnauthorizedAccessException("Access Denied");
            }
        }

        /// <summary>
        /// Capability names are the keys used by the database capability table; unknown or disabled
        /// ones throw.
        /// </summary>
        void AssertCapabilities(string prop)
        {
            if (!m_dbHelper.IsAvailableCapability(prop))
            {
                throw new COMException("This Capability is not Available for this SKU");
            }
        }

        /// <summary>
        /// Copies the client list under the lock, then starts one asynchronous call per client that
        /// has a callback, is not the sender, and matches the endpoint; -1 on either side matches
        /// all. Each call swallows its errors, but an RPC-unavailable error removes that client
        /// from the list.
        /// </summary>
        void FireCallback(int endpoint, UInt32 sender, Action<IGalviViaEvent> action)
        {
            List<ClientInfo> list = null;
            lock (clientList)
            {
                list = clientList.Values.ToList();
            }

            Action<Action<IGalviViaEvent>, ClientInfo> fireCallback = null;
            foreach (ClientInfo client in list)
            {
                if (client.callback != null && sender != client.id)
                {
                    if (endpoint == -1 || client.endpoint == -1 || endpoint == client.endpoint)
                    {
                        if (fireCallback == null)
                            fireCallback = (t, c) =>
                            {
                                try
                                {
                                    t(c.callback);
                                }
                                catch (Exception ex)
                                {
                                    if (ex is COMException && ex.HResult == unchecked((int)0x800706BA)) // RPC server unavailable
                                    {
                                        lock (clientList)
                                        {
                                            clientList.Remove(c.id);
                                        }
                                    }
                                }
                            };
                        fireCallback.BeginInvoke(action, client, null, null);
                    }
                }
            }
        }

        void FireCallback_Spatial(int endpoint, UInt32 sender, Action<IGalviViaEvent_Spatial> action)
        {
            List<ClientInfo> list = null;
            lock (clientList)
            {
                list = clientList.Values.ToList();
            }

            Action<Action<IGalviViaEvent_Spatial>, ClientInfo> fireCallback_Spatial = null;
            foreach (ClientInfo client in list)
            {
                if (client.callback_Spatial != null && sender != client.id)
                {
                    if (endpoint == -1 || client.endpoint == -1 || endpoint == client.endpoint)
                    {
                        if (fireCallback_Spatial == null)
                            fireCallback_Spatial = (t, c) =>
                            {
                                try
                                {
                                    t(c.callback_Spatial);
                                }
                                catch (Exception ex)
                                {
                                    if (ex is COMException && ex.HResult == unchecked((int)0x800706BA)) // RPC server unavailable
                                    {
                                        lock (clientList)
                                        {
                                            clientList.Remove(c.id);
                                        }
                                    }
                                }
                            };
                        fireCallback_Spatial.BeginInvoke(action, client, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches asynchronously while holding the client lock, passing each client's selected
        /// endpoint; dispatch errors are ignored.
        /// </summary>
        void FireVisualizationCallback(Action<Int32,IGalviViaVisualizationEvent> action)
        {
            lock (clientList)
            {
                foreach (var client in clientList)
                {
                    try
                    {
                        if (client.Value.callbackVisualization != null)
                        {
                            action.BeginInvoke(client.Value.endpoint, client.Value.callbackVisualization, null, null);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Converts to 4 fractional bits, rounding halves away from zero: -3.2 becomes -51.2, then
        /// -51.7, and truncation gives -51.
        /// </summary>
        Int16 Frac4bitRounded(float value)
        {
            value *= (1 << 4);
            value += value < 0 ? -0.5f : 0.5f;
            return (Int16)value;
        }


        /// <summary>
        /// Loads tuning once and pushes it to every default endpoint when endpoint is -1, or only
        /// to the default endpoint with that id. Non-default endpoints never receive tuning here,
        /// so a new default gets it when MarkDefaultDevice calls back in.
        /// </summary>
        void NotifyDAPs(int endpoint)
        {
            DAPParameters op = new DAPParameters();
            m_dbHelper.GetTuningData(ref op);

            lock (driverInstalledEndpoints)
            {
                foreach (var ep in driverInstalledEndpoints)
                {
                    var isDefault = ep.defaultCommunications || ep.defaultConsole || ep.defaultMultimedia;

                    if (isDefault && (endpoint == -1 || ep.endpointId == endpoint))
                    {

                        if (ep.volumeControl != null)
                        {
                            float masterVolume;
                            if (ep.volumeControl.GetMasterVolumeLevel(out masterVolume) == 0)
                            {
                                // The master volume level replaces Postgain in 4-bit fixed point
                                // before the controls are updated.
                                op.Postgain = Frac4bitRounded(masterVolume);
                            }
                        }

                        if (ep.apoControl != null)
                        {
                            ep.apoControl.Update(op);
                        }
                        if (ep.dspControl != null)
                        {
                            ep.dspControl.Update(op);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
