/*
 * Maps the tuning database onto C# classes through LINQ to SQL attributes. DBContext wraps a
 * connection supplied by the caller and exposes one Table<T> per entity class. Queries written
 * against those properties are translated to SQL, run on that connection, and return rows as
 * instances of the classes below. Each class names its table in Table(Name = ...) and marks its
 * columns with Column, and the columns marked IsPrimaryKey together form the key the context uses
 * to track rows and target updates and deletes. Nullable int? columns may hold NULL, while plain
 * int columns must have a value in every row read.
 */
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace DAX2
{
    /// <summary>
    /// The DAX2 tuning database: one mapped entity class per table. db/DAX2.sql is its schema.
    /// </summary>
    public class DBContext : DataContext
    {
        // One mapping source for every context: the compiled queries in DBQueryUtility are bound to it.
        static readonly MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Queries run over the connection passed in. The mapping comes from the shared static
        /// source, not from the connection, so any IDbConnection to a database with this schema can
        /// be used.
        /// </summary>
        public DBContext(IDbConnection connection) : base(connection, mappingSource) { }

        /// <summary>
        /// Each property calls GetTable on every access. The returned Table&lt;T&gt; is only a
        /// query source, and nothing touches the database until a query over it is enumerated.
        /// </summary>
        public Table<Device_Info> Device_Info { get { return GetTable<Device_Info>(); } }
        public Table<Device_Status> Device_Status { get { return GetTable<Device_Status>(); } }
        public Table<Profile_Tuning> Profile_Tuning { get { return GetTable<Profile_Tuning>(); } }
        public Table<Profile_EndpointPort> Profile_EndpointPort { get { return GetTable<Profile_EndpointPort>(); } }
        public Table<Profile_EndpointType> Profile_EndpointType { get { return GetTable<Profile_EndpointType>(); } }
        public Table<GEQ_Bands> GEQ_Bands { get { return GetTable<GEQ_Bands>(); } }
        public Table<IEQ_Bands> IEQ_Bands { get { return GetTable<IEQ_Bands>(); } }
        public Table<Device_Endpoints> Device_Endpoints { get { return GetTable<Device_Endpoints>(); } }
        public Table<Device_Tuning> Device_Tuning { get { return GetTable<Device_Tuning>(); } }
        public Table<CAPABILITIES> CAPABILITIES { get { return GetTable<CAPABILITIES>(); } }
        public Table<ACCESSRULES> ACCESSRULES { get { return GetTable<ACCESSRULES>(); } }
        public Table<DEVICEDATA> DEVICEDATA { get { return GetTable<DEVICEDATA>(); } }
        public Table<OPERATORLOGO> OPERATORLOGO { get { return GetTable<OPERATORLOGO>(); } }
        public Table<Mode_Info> Mode_Info { get { return GetTable<Mode_Info>(); } }
    }

    /// <summary>
    /// Keyed by Device_ID alone, so there is one row per device. The remaining columns are nullable
    /// ints or strings that may be NULL.
    /// </summary>
    [Table(Name = "Device_Info")]
    public class Device_Info
    {
        /// <summary>
        /// A Column with no Name maps to a database column named like the property. Renaming any
        /// property in these classes therefore changes the column it reads, unless a Name is added
        /// to keep the old one.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int Device_ID { get; set; }
        [Column] public string System_ID { get; set; }
        [Column] public string SKU_Name { get; set; }
        [Column] public int? Opp_logo_id { get; set; }
        [Column] public int? Geq_maximum_range { get; set; }
        [Column] public string DAP_Version { get; set; }
        [Column] public string Install_Options { get; set; }
    }

    /// <summary>
    /// The device's on/off state and the stored (selected) profile.
    /// </summary>
    [Table(Name = "Device_Status")]
    public class Device_Status
    {
        [Column(IsPrimaryKey = true)] public int Device_ID { get; set; }
        /// <summary>
        /// Plain int, so a NULL in this column makes reading the row fail. The string
        /// Active_Profile may still be null.
        /// </summary>
        [Column] public int IsFentetiaEnabled { get; set; }
        [Column] public string Active_Profile { get; set; }
    }

    [Table(Name = "Profile_Tuning")]
    public class Profile_Tuning
    {
        /// <summary>
        /// Device_ID and Profile together form the key, giving one row per profile of each device.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int Device_ID { get; set; }
        [Column(IsPrimaryKey = true)] public string Profile { get; set; }
        [Column] public int? Bass { get; set; }
        [Column] public int? Treble { get; set; }
        [Column] public int? Loudness { get; set; }
        [Column] public int? Stereo_Balance { get; set; }
        [Column] public int? Preamp_Attenuator { get; set; }
        [Column] public int? Fader { get; set; }
        [Column] public int? Digital_Delay { get; set; }
        [Column] public int? Mic_Input { get; set; }
        [Column] public string User_Name { get; set; }
        [Column] public int? Graphic_equalizer_enable { get; set; }
        [Column] public int? Ieq_enable { get; set; }
        [Column] public int? Ieq_amount { get; set; }
        [Column] public int? Intermediate_profile_volume_modeler_enable { get; set; }
        [Column] public int? Intermediate_profile_bass_enhancer_enable { get; set; }
        [Column] public int? Intermediate_profile_bass_extraction_enable { get; set; }
        [Column] public int? Intermediate_profile_process_optimizer_enable { get; set; }
        [Column] public int? Intermediate_profile_audio_optimizer_enable { get; set; }
        [Column] public int? Intermediate_profile_regulator_enable { get; set; }
        [Column] public int? Intermediate_profile_regulator_speaker_dist_enable { get; set; }
        [Column] public int? Intermediate_profile_surround_decoder_enable { get; set; }
        [Column] public int? Mi_ieq_steering_enable { get; set; }
        [Column] public int? Mi_dv_leveler_steering_enable { get; set; }
        [Column] public int? Mi_dialog_enhancer_steering_enable { get; set; }
        [Column] public int? Mi_surround_compressor_steering_enable { get; set; }
        [Column] public int? Virtualizer_headphone_reverb_gain { get; set; }
        /// <summary>
        /// These four columns stay raw strings. Nothing in this class converts them into the uint[]
        /// and int[] arrays that DAPParameters holds.
        /// </summary>
        [Column] public string Geq_centers { get; set; }
        [Column] public string Geq_gains { get; set; }
        [Column] public string Ieq_centers { get; set; }
        [Column] public string Ieq_targets { get; set; }
    }

    [Table(Name = "Profile_EndpointPort")]
    public class Profile_EndpointPort
    {
        /// <summary>
        /// Three-part key: one row per device, profile and endpoint port, holding the leveler
        /// targets for that combination.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int Device_ID { get; set; }
        [Column(IsPrimaryKey = true)] public string Profile { get; set; }
        [Column(IsPrimaryKey = true)] public string Endpoint_Port { get; set; }
        [Column] public int? Volume_Leveler_In_Target { get; set; }
        [Column] public int? Volume_Leveler_Out_Target { get; set; }
    }

    [Table(Name = "Profile_EndpointType")]
    public class Profile_EndpointType
    {
        /// <summary>
        /// Three-part key like Profile_EndpointPort, but keyed by endpoint type instead of port.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int Device_ID { get; set; }
        [Column(IsPrimaryKey = true)] public string Profile { get; set; }
        [Column(IsPrimaryKey = true)] public string Endpoint_Type { get; set; }
        [Column] public int? Calibration_boost { get; set; }
        [Column] public int? Volmax_boost { get; set; }
        [Column] public int? Volume_leveler_enable { get; set; }
        [Column] public int? Volume_leveler_amount { get; set; }
        [Column] public int? Dialog_enhancer_enable { get; set; }
        [Column] public int? Dialog_enhancer_amount { get; set; }
        [Column] public int? Dialog_enhancer_ducking { get; set; }
        [Column] public int? Surround_boost { get; set; }
        [Column] public int? Intermediate_profile_partial_virtualizer_enable { get; set; }
    }

    [Table(Name = "GEQ_Bands")]
    public class GEQ_Bands
    {
        /// <summary>
        /// The key is Device_ID plus the string Id. Here Device_ID is declared int?, unlike the int
        /// key in most other tables.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int? Device_ID { get; set; }
        [Column(IsPrimaryKey = true)] public string Id { get; set; }
        /// <summary>
        /// The property names start with an underscore because a C# identifier cannot start with a
        /// digit. Since the attributes give no Name, the database columns must carry the same
        /// underscored names. This table has fifteen such band columns.
        /// </summary>
        [Column] public int? _100 { get; set; }
        [Column] public int? _160 { get; set; }
        [Column] public int? _200 { get; set; }
        [Column] public int? _315 { get; set; }
        [Column] public int? _400 { get; set; }
        [Column] public int? _630 { get; set; }
        [Column] public int? _800 { get; set; }
        [Column] public int? _1k25 { get; set; }
        [Column] public int? _1k6 { get; set; }
        [Column] public int? _2k5 { get; set; }
        [Column] public int? _3k15 { get; set; }
        [Column] public int? _5k { get; set; }
        [Column] public int? _6k3 { get; set; }
        [Column] public int? _8k { get; set; }
        [Column] public int? _10k { get; set; }
    }

    [Table(Name = "IEQ_Bands")]
    public class IEQ_Bands
    {
        /// <summary>
        /// Same key shape as GEQ_Bands, followed by twenty-nine band columns named in the same
        /// underscored way.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int? Device_ID { get; set; }
        [Column(IsPrimaryKey = true)] public string Id { get; set; }
        [Column] public int? _31_5Hz { get; set; }
        [Column] public int? _40Hz { get; set; }
        [Column] public int? _50Hz { get; set; }
        [Column] public int? _63Hz { get; set; }
        [Column] public int? _80Hz { get; set; }
        [Column] public int? _100Hz { get; set; }
        [Column] public int? _125Hz { get; set; }
        [Column] public int? _160Hz { get; set; }
        [Column] public int? _200Hz { get; set; }
        [Column] public int? _250Hz { get; set; }
        [Column] public int? _315Hz { get; set; }
        [Column] public int? _400Hz { get; set; }
        [Column] public int? _500Hz { get; set; }
        [Column] public int? _630Hz { get; set; }
        [Column] public int? _800Hz { get; set; }
        [Column] public int? _1kHz { get; set; }
        [Column] public int? _1k25Hz { get; set; }
        [Column] public int? _1k6Hz { get; set; }
        [Column] public int? _2kHz { get; set; }
        [Column] public int? _2k5Hz { get; set; }
        [Column] public int? _3k15Hz { get; set; }
        [Column] public int? _4kHz { get; set; }
        [Column] public int? _5kHz { get; set; }
        [Column] public int? _6k3Hz { get; set; }
        [Column] public int? _8kHz { get; set; }
        [Column] public int? _10kHz { get; set; }
        [Column] public int? _12k5Hz { get; set; }
        [Column] public int? _16kHz { get; set; }
        [Column] public int? _20kHz { get; set; }
    }

    /// <summary>
    /// One row per audio endpoint seen: Endpoint_Port holds its name, Description its friendly name.
    /// </summary>
    [Table(Name = "Device_Endpoints")]
    public class Device_Endpoints
    {
        /// <summary>
        /// Endpoint_ID alone is the key. Device_ID is an ordinary nullable column, so an endpoint
        /// row can exist without a device.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int Endpoint_ID { get; set; }
        [Column] public int? Device_ID { get; set; }
        [Column] public string Endpoint_Port { get; set; }
        [Column] public string Mode { get; set; }
        [Column] public int? Endpoint_Gain { get; set; }
        [Column] public int? Endpoint_Launch_Volume { get; set; }
        [Column] public int? Endpoint_Mode_Pass_Through { get; set; }
        [Column] public int? Active { get; set; }
        [Column] public int? Static_Mute { get; set; }
        [Column] public int? Temp_Mute { get; set; }
        [Column] public int? DSP_SPL_Degradation_Level { get; set; }
        [Column] public int? DSP_Delay { get; set; }
        [Column] public int? DIP_Switch_Address { get; set; }
        [Column] public int? DIP_Switch_Address_2 { get; set; }
        [Column] public int? DIP_Switch_Address_3 { get; set; }
        [Column] public string Notes { get; set; }
        [Column] public string Description { get; set; }
        [Column] public int? Form_Factor { get; set; }
        [Column] public int? Peripheral_ID { get; set; }
    }

    /// <summary>
    /// Device tuning, one row per Operation_Mode name plus the "default" row. The array columns hold
    /// comma-separated values; Audio_optimizer_gains separates its ten sets with ';'.
    /// </summary>
    [Table(Name = "Device_Tuning")]
    public class Device_Tuning
    {
        /// <summary>
        /// Device_ID and Name form the key, so each mode name, and the default row, appears at most
        /// once per device.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int Device_ID { get; set; }
        [Column(IsPrimaryKey = true)] public string Name { get; set; }
        [Column] public int? System_gain { get; set; }
        [Column] public int? PreGain { get; set; }
        [Column] public int? PostGain { get; set; }
        [Column] public int? Volume_modeler_calibration { get; set; }
        [Column] public int? Bass_enhancer_boost { get; set; }
        /// <summary>
        /// DAPParameters declares its frequency and angle fields, such as
        /// BassEnhancerCutoffFrequency, as uint, while these columns are int?. Moving a value
        /// between them needs a cast and a default for NULL.
        /// </summary>
        [Column] public int? Bass_enhancer_cutoff_frequency { get; set; }
        [Column] public int? Bass_enhancer_width { get; set; }
        [Column] public int? Bass_extraction_cutoff_frequency { get; set; }
        [Column] public int? Height_filter_mode { get; set; }
        [Column] public int? Regulator_overdrive { get; set; }
        [Column] public int? Regulator_relaxation_amount { get; set; }
        [Column] public int? Regulator_timbre_preservation { get; set; }
        [Column] public int? Virtualizer_speaker_angle { get; set; }
        [Column] public int? Virtualizer_speaker_start_freq { get; set; }
        [Column] public int? Virtualizer_front_speaker_angle { get; set; }
        [Column] public int? Virtualizer_height_speaker_angle { get; set; }
        [Column] public int? Virtualizer_surround_speaker_angle { get; set; }
        [Column] public int? Intermediate_tuning_volume_modeler_enable { get; set; }
        [Column] public int? Intermediate_tuning_bass_enhancer_enable { get; set; }
        [Column] public int? Intermediate_tuning_bass_extraction_enable { get; set; }
        [Column] public int? Intermediate_tuning_process_optimizer_enable { get; set; }
        [Column] public int? Intermediate_tuning_audio_optimizer_enable { get; set; }
        [Column] public int? Intermediate_tuning_regulator_enable { get; set; }
        [Column] public int? Intermediate_tuning_regulator_speaker_dist_enable { get; set; }
        [Column] public int? Intermediate_tuning_surround_decoder_enable { get; set; }
        [Column] public int? Intermediate_tuning_partial_virtualizer_enable { get; set; }
        [Column] public int? Virtual_bass_mode { get; set; }
        [Column] public int? Virtual_bass_src_freq_low { get; set; }
        [Column] public int? Virtual_bass_src_freq_high { get; set; }
        [Column] public int? Virtual_bass_overall_gain { get; set; }
        [Column] public int? Virtual_bass_slope_gain { get; set; }
        [Column] public string Virtual_bass_subgains { get; set; }
        [Column] public int? Virtual_bass_mix_freq_low { get; set; }
        [Column] public int? Virtual_bass_mix_freq_high { get; set; }
        [Column] public string Regulator_band_centers { get; set; }
        [Column] public string Regulator_low_thresholds { get; set; }
        [Column] public string Regulator_high_thresholds { get; set; }
        [Column] public string Regulator_isolated_bands { get; set; }
        [Column] public string Audio_optimizer_freq { get; set; }
        /// <summary>
        /// Its ten sets match in count the ten entries of DAPParameters.AudioOptimizerBandsGains,
        /// which UpdateCache requires.
        /// </summary>
        [Column] public string Audio_optimizer_gains { get; set; }
        [Column] public string Process_optimizer_freq { get; set; }
        [Column] public string Process_optimizer_gains { get; set; }
        [Column] public int? Partial_output_channels { get; set; }
        [Column] public string Partial_output_matrix { get; set; }
    }

    /// <summary>
    /// One row per capability of a SKU; Device holds the SKU name.
    /// </summary>
    [Table(Name = "CAPABILITIES")]
    public class CAPABILITIES
    {
        /// <summary>
        /// Device and Capability form the key, so each SKU lists a capability at most once. Value
        /// is a plain int and must not be NULL.
        /// </summary>
        [Column(IsPrimaryKey = true)] public string Device { get; set; }
        [Column(IsPrimaryKey = true)] public string Capability { get; set; }
        [Column] public int Value { get; set; }
    }

    /// <summary>
    /// What a login name may do; each permission column holds 1 when it is allowed.
    /// </summary>
    [Table(Name = "ACCESSRULES")]
    public class ACCESSRULES
    {
        /// <summary>
        /// UserName is the whole key, giving one row per login. The permission columns are int?, so
        /// a NULL differs from both 0 and 1 and the reader has to decide how to treat it.
        /// </summary>
        [Column(IsPrimaryKey = true)] public string UserName { get; set; }
        [Column] public int? IsFentetiaApp { get; set; }
        [Column] public int? CanChangeTechnology { get; set; }
        [Column] public int? CanChangeProfile { get; set; }
        [Column] public int? CanTurnFentetiaOff { get; set; }
        [Column] public int? CanChangeEQ { get; set; }
    }

    /// <summary>
    /// The peripherals (headphone models) that can be chosen for an endpoint.
    /// </summary>
    [Table(Name = "DEVICEDATA")]
    public class DEVICEDATA
    {
        /// <summary>
        /// Dev_id is the key. The string Id is an ordinary column, and this mapping does not
        /// enforce its uniqueness.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int Dev_id { get; set; }
        [Column] public string Id { get; set; }
        [Column] public string Brand { get; set; }
        [Column] public string Model { get; set; }
        /// <summary>
        /// System.Data.Linq.Binary wraps the bytes and cannot be changed in place. ToArray returns
        /// a copy, and changing the stored image means assigning a new Binary.
        /// </summary>
        [Column] public Binary Device_Bitmap { get; set; }
    }

    [Table(Name = "OPERATORLOGO")]
    public class OPERATORLOGO
    {
        [Column(IsPrimaryKey = true)] public int Id { get; set; }
        /// <summary>
        /// Handled the same way as Device_Bitmap: read through ToArray and replace with a new
        /// Binary to change it.
        /// </summary>
        [Column] public Binary Operator_Logo { get; set; }
    }

    /// <summary>
    /// An operator's device modes; Mode_ID keeps them in the order of Operation_Mode.
    /// </summary>
    [Table(Name = "Mode_Info")]
    public class Mode_Info
    {
        /// <summary>
        /// Mode_ID alone is the key, and Operator_ID is an ordinary nullable column. Modes of
        /// different operators therefore share one key space.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int Mode_ID { get; set; }
        [Column] public int? Operator_ID { get; set; }
        [Column] public string Operation_Mode_Name { get; set; }
        [Column] public Binary Mode_Image { get; set; }
    }
}
