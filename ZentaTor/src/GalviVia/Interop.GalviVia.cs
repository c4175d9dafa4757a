/*
 * Declares the COM contracts through which managed code talks to a native audio engine and
 * receives its notifications. Commands and queries go out through the manager, advanced,
 * low-level, endpoint and tracking interfaces. Results come back as return and out values, or
 * through event and visualization interfaces that the caller implements and hands to a Register
 * method. Every interface except IGalviViaManager uses IUnknown-only vtable binding, so each
 * member's position is its slot number. Reordering, inserting or removing a member, or changing a
 * signature, breaks calls against the native object.
 */
namespace GalviVia {
  using System;
  using System.Runtime.InteropServices;
  using System.Runtime.InteropServices.ComTypes;


  /// <summary>
  /// The callback objects handed to the Register methods are managed implementations of
  /// IGalviViaEvent and IGalviViaVisualizationEvent; those interfaces are ComVisible, so the
  /// runtime can wrap the objects for native code to call into.
  /// </summary>
  [ComVisible(true), Guid("F8087644-3078-4BD0-877A-FBDAF19F6560"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGalviViaAdvanced {
    void RegisterCallback(IGalviViaEvent callback);
    void UnregisterCallback();
    /// <summary>
    /// Both arrays come back as SAFEARRAYs allocated on the callee side and converted into new
    /// managed float arrays, so their lengths are set by the engine, not the caller.
    /// </summary>
    void GetVisualizationData([Out] [MarshalAs(UnmanagedType.SafeArray)] out float[] gain, [Out] [MarshalAs(UnmanagedType.SafeArray)] out float[] excitation);
    void RegisterVisualizationCallback(IGalviViaVisualizationEvent callback);
    void UnregisterVisualizationCallback();
    int GetAPIProcessID();
    void SetClientActive(int clientProcessID);
  }

  /// <summary>
  /// Derives only from IUnknown, so it is obtained by casting the engine object, not by inheriting
  /// from IGalviViaAdvanced.
  /// </summary>
  [ComVisible(true), Guid("3B2586F2-E04C-438D-84FF-05DE5A6D13DE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGalviViaAdvanced_Spatial {
    /// <summary>
    /// Without PreserveSig, the native method returns an HRESULT and this bool travels through a
    /// trailing retval parameter; a failing HRESULT surfaces in managed code as an exception, as it
    /// does for every member in this file.
    /// </summary>
    bool IsSpatialAudioSupported();
    int GetSpatialAudioStatus();
    void RegisterCallback_Spatial(IGalviViaEvent_Spatial callback);
    void UnregisterCallback_Spatial();
  }

  [ComVisible(true), Guid("BE962196-7577-4A3F-A3EF-501222DF752C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGalviViaDataTrackInterface {
    /// <summary>
    /// Strings are marshaled as BSTRs by default on these COM interfaces; TrackFeatureTimeStop
    /// takes only the group, matching the first argument of TrackFeatureTime.
    /// </summary>
    void TrackFeatureChange(string featureName);
    void TrackFeatureTime(string featureGroup, string featureName);
    void TrackFeatureTimeStop(string featureGroup);
    int GetTrackState();
    void SetTrackState(int state);
  }

  [ComVisible(true), Guid("81042F98-ED3F-4210-832E-28BB56A98EEB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGalviViaEndpointIntelligence {
        /// <summary>
        /// Properties take vtable slots in declaration order, getter before setter, so
        /// SelectedEndpoint occupies two slots and each read-only count occupies one.
        /// </summary>
        int  EndpointCount                { get; }
        /// <summary>
        /// The callee writes all four values; the name arrives as a BSTR and is converted to a
        /// managed string.
        /// </summary>
        void GetEndpointData(int nIndex, out string friendlyName, out uint formFactor, out bool offloaded, out bool defaultDevice);
        int  SelectedEndpoint             { get; set; }
        int  PeripheralCount              { get; }
        /// <summary>
        /// deviceBitmap has no MarshalAs attribute, so default array marshaling for COM interfaces
        /// applies here, unlike the explicitly SafeArray-marshaled arrays elsewhere in the file.
        /// </summary>
        void GetPeripheralData(int index, out string brand, out string model, out byte[] deviceBitmap);
        void SelectPeripheral(int endpointIndex, int periferalIndex);
        int  GetSelectedPeripheral(int endpointIndex);
        /// <summary>
        /// COM has no overloading: this one-argument SelectPeripheral and the two-argument form
        /// above are separate slots, told apart only by position.
        /// </summary>
        void SelectPeripheral(int peripheralIndex);

    }

  /// <summary>
  /// Implemented on the managed side and passed to IGalviViaAdvanced.RegisterCallback; the engine
  /// calls these methods through the vtable, so their order must match the native definition as
  /// well.
  /// </summary>
  [ComVisible(true), Guid("A2408C8E-3EF2-4D51-B09B-4E8FAD3CC6BA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGalviViaEvent {
    void OnFentetiaEnableChanged(bool newValue);
    void OnActiveProfileChanged(int newValue);
    /// <summary>
    /// Unlike OnFentetiaEnableChanged, these enable notifications pass int, matching the int
    /// properties on IGalviViaManager.
    /// </summary>
    void OnSurroundVirtualizerEnableChanged(int newValue);
    void OnDialogEnhancerEnableChanged(int newValue);
    void OnVolumeLevelerEnableChanged(int newValue);
    void OnBassEnhancerEnableChanged(int newValue);
    /// <summary>
    /// The array has no MarshalAs attribute, so default marshaling applies; its element type
    /// matches the GEQLevels property.
    /// </summary>
    void OnGEQLevelsChanged(int[] newValue);
    void OnActiveEndpointChanged(int endpointIndex, bool add);
    void OnDefaultEndpointChanged(int endpointIndex);
    void OnDeviceModeChanged(int newValue);
  }

  /// <summary>
  /// Passed to RegisterCallback_Spatial; its single argument has the same int type that
  /// GetSpatialAudioStatus returns.
  /// </summary>
  [ComVisible(true), Guid("F8523452-A501-4A43-959C-25A9A30CA563"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGalviViaEvent_Spatial {
    void OnSpatialAudioStatusChanged(int newValue);
  }


  /// <summary>
  /// Exposes individual processing parameters as int or uint properties, plus paired Set and Get
  /// band methods; each Get method returns the same arrays, in the same order, that its Set
  /// counterpart takes.
  /// </summary>
  [ComVisible(true), Guid("E486A7EF-7289-4779-9CAE-91097FF6D676"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGalviViaLowLevel {
    /// <summary>
    /// Each property below takes two slots, get then set, so inserting one shifts every later
    /// member, including those declared on IGalviViaLowLevel2.
    /// </summary>
    int CalibrationBoost { get; set; }
    int VolmaxBoost { get; set; }
    int VolumeModelerCalibration { get; set; }
    int VolumeLevelerOutTarget { get; set; }
    int VolumeLevelerInTarget { get; set; }
    int VolumeModelerEnable { get; set; }
    int IeqEnable { get; set; }
    int VolumeLevelerEnableLowLevel { get; set; }
    int VolumeLevelerAmount { get; set; }
    int IeqAmount { get; set; }
    int BassEnhancerEnableLowLevel { get; set; }
    int BassEnhancerBoost { get; set; }
    /// <summary>
    /// The cutoff, angle and start-frequency properties are uint while most others are int; the
    /// declared type decides how the 32-bit value's sign is read on the managed side.
    /// </summary>
    uint BassEnhancerCutoffFrequency { get; set; }
    int BassEnhancerWidth { get; set; }
    int AudioOptimizerEnable { get; set; }
    int GraphicEqualizerEnable { get; set; }
    int RegulatorEnable { get; set; }
    int RegulatorSpeakerDistortionEnable { get; set; }
    int RegulatorRelaxationAmount { get; set; }
    int RegulatorTimbrePreservation { get; set; }
    int RegulatorOverdrive { get; set; }
    int VirtualizerEnable { get; set; }
    int VirtualizerHeadphoneReverbGain { get; set; }
    uint VirtualizerSpeakerAngle { get; set; }
    uint VirtualizerSpeakerStartFreq { get; set; }
    int Mi2ieqSteeringEnable { get; set; }
    int Mi2dvLevelerSteeringEnable { get; set; }
    int Mi2dialogEnhancerSteeringEnable { get; set; }
    int Mi2surroundCompressorSteeringEnable { get; set; }
    int SurroundDecoderEnable { get; set; }
    int SurroundBoost { get; set; }
    int DeDucking { get; set; }
    int DeAmount { get; set; }
    int DeEnable { get; set; }
    /// <summary>
    /// The two arrays are passed as separate SAFEARRAYs, and nothing in this declaration ties their
    /// lengths together.
    /// </summary>
    void SetIeqBands([In] [MarshalAs(UnmanagedType.SafeArray)] uint[] centers, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] targets);
    void GetIeqBands([Out] [MarshalAs(UnmanagedType.SafeArray)] out uint[] centers, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] targets);
    void SetGraphicEqualizerBands([In] [MarshalAs(UnmanagedType.SafeArray)] uint[] centers, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] Gains);
    void GetGraphicEqualizerBands([Out] [MarshalAs(UnmanagedType.SafeArray)] out uint[] centers, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] Gains);
    /// <summary>
    /// Takes one frequency array and exactly eight gain arrays, gains0 through gains7; the count is
    /// fixed by the signature, and IGalviViaLowLevel2 adds a form with ten.
    /// </summary>
    void SetAudioOptimizerBands([In] [MarshalAs(UnmanagedType.SafeArray)] uint[] freq, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains0, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains1, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains2,
                                              [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains3, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains4, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains5, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains6,
                                              [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains7);
    void GetAudioOptimizerBands([Out] [MarshalAs(UnmanagedType.SafeArray)] out uint[] freq, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains0, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains1, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains2,
                                              [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains3, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains4, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains5, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains6,
                                              [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains7);
    /// <summary>
    /// Four arrays: band centers as uint, then low thresholds, high thresholds and isolated bands
    /// as int; GetRegulatorTuning returns them in the same order.
    /// </summary>
    void SetRegulatorTuning([In] [MarshalAs(UnmanagedType.SafeArray)] uint[] bandCenters, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] lowThresholds, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] highThresholds,
                                          [In] [MarshalAs(UnmanagedType.SafeArray)] int[] isolatedBands);
    void GetRegulatorTuning([Out] [MarshalAs(UnmanagedType.SafeArray)] out uint[] bandCenters, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] lowThresholds, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] highThresholds,
                                          [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] isolatedBands);
  }

  /// <summary>
  /// Extends IGalviViaLowLevel, so its own slots follow all the base members; the base interface
  /// must stay unchanged for these to line up.
  /// </summary>
  [ComVisible(true), Guid("82EAF38D-3293-412F-B977-1220F4912940"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGalviViaLowLevel2 : IGalviViaLowLevel {
    /// <summary>
    /// Same shape as SetAudioOptimizerBands, but with ten gain arrays, gains0 through gains9.
    /// </summary>
    void SetAudioOptimizerBands2([In] [MarshalAs(UnmanagedType.SafeArray)] uint[] freq, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains0, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains1, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains2,
                                                [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains3, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains4, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains5, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains6,
                                                [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains7, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains8, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains9);
    void GetAudioOptimizerBands2([Out] [MarshalAs(UnmanagedType.SafeArray)] out uint[] freq, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains0, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains1,
                                                [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains2, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains3, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains4, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains5,
                                                [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains6, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains7, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains8, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains9);
    int BassExtractionEnable { get; set; }
    uint BassExtractionCutoffFrequency { get; set; }
    int HeightFilterMode { get; set; }
    int ProcessOptimizerEnable { get; set; }
    void SetProcessOptimizerBands([In] [MarshalAs(UnmanagedType.SafeArray)] uint[] freq, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] gains);
    void GetProcessOptimizerBands([Out] [MarshalAs(UnmanagedType.SafeArray)] out uint[] freq, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] gains);
    /// <summary>
    /// channels is a plain uint passed beside the SAFEARRAY matrix; the getter returns both through
    /// out parameters.
    /// </summary>
    void SetTuningPartialOutputMode(uint channels, [In] [MarshalAs(UnmanagedType.SafeArray)] int[] matrix);
    void GetTuningPartialOutputMode(out uint channels, [Out] [MarshalAs(UnmanagedType.SafeArray)] out int[] matrix);
    uint VirtualizerFrontSpeakerAngle { get; set; }
    uint VirtualizerHeightSpeakerAngle { get; set; }
    uint VirtualizerSurroundSpeakerAngle { get; set; }
  }

  /// <summary>
  /// InterfaceIsDual exposes these members through both the vtable and IDispatch, so late-bound
  /// callers can reach them too; vtable callers still depend on the slot order.
  /// </summary>
  [ComVisible(true), Guid("07A0A475-115A-46F7-A018-C7FFBBC87E7F"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IGalviViaManager {
    /// <summary>
    /// A false result and a failing HRESULT are distinct outcomes: the first comes back as the
    /// return value, the second raises an exception.
    /// </summary>
    bool Initialize(string userName);
    bool FentetiaEnable { get; set; }
    int ActiveProfile { get; set; }
    int SurroundVirtualizerEnable { get; set; }
    int DialogEnhancerEnable { get; set; }
    int VolumeLevelerEnable { get; set; }
    int BassEnhancerEnable { get; set; }
    /// <summary>
    /// Getting this property yields a new managed array marshaled from the engine, so changing its
    /// elements does not write back; assign a whole array to set it.
    /// </summary>
    int[] GEQLevels { get; set; }
    void ResetGEQ();
    string DAPVersion { get; }

    /// <summary>
    /// Read-only here; this interface declares no setter for DeviceMode, while DeviceModeCount,
    /// GetDeviceModeName and GetDeviceModeIcon describe the modes by index.
    /// </summary>
    int DeviceMode { get; }
    int DeviceModeCount { get; }
    string GetDeviceModeName(int index);
    string GetDeviceModeIcon(int index);
    string OperatorInfo { get; }

    
    /// <summary>
    /// Reports thirteen capability flags as 16-bit integers through out parameters; they are
    /// matched by position, so their order must follow the native signature exactly.
    /// </summary>
    void GetSystemCapabilities(
      out Int16 MediaIntelligenceEnabled,
      out Int16 VolumeLevelerEnabled,
      out Int16 DialogEnchancerEnabled,
      out Int16 VirtualBassEnabled,
      out Int16 BassEnchancerEnabled,
      out Int16 SpeakerVirtualizerEnabled,
      out Int16 HeadphoneVirtualizerEnabled,
      out Int16 GEQEnabled,
      out Int16 IEQEnabled,
      out Int16 AudioOptimizerEnabled,
      out Int16 AudioRegulatorEnabled,
      out Int16 SurroundDecoderEnabled,
      out Int16 VolumeMaximizerEnabled
    );
    
  }

  /// <summary>
  /// Holds one method apart from IGalviViaManager; reaching it needs a QueryInterface, such as a
  /// cast, on an object that implements it.
  /// </summary>
  [ComVisible(true), Guid("7A8BB09D-29A5-4235-B6D3-3C2A30A5F132"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGalviViaManager2 {
    int GetGEQMaximumRange();
  }

  [ComVisible(true), Guid("156AB8DE-D8FD-406E-910B-7ABC935F2E28"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGalviViaVisualizationEvent {
    /// <summary>
    /// Receives the same pair of gain and excitation arrays that GetVisualizationData returns,
    /// converted from SAFEARRAYs to managed float arrays for the call.
    /// </summary>
    void OnVisualizationChanged([In] [MarshalAs(UnmanagedType.SafeArray)] float[] gains, [In] [MarshalAs(UnmanagedType.SafeArray)] float[] excitations);
  }

}
