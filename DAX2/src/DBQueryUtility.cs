/*
 * Holds compiled LINQ to SQL queries, each kept as a public static delegate that takes a DBContext
 * and filter values and returns matching rows, plus helpers that copy the first row of such a
 * result into a new entity. Most queries start from a system identifier, keep the Device_Info rows
 * with that System_ID, and join to a related table through Device_ID, SKU_Name or Opp_logo_id. A
 * caller runs a query with its own context and then may pass the sequence to the matching
 * IQueryableTo helper to get a copy built with new. The only shared state is the static delegate
 * fields, which are built once when the class initializes.
 */
using System;
using System.Linq;
using System.Data.Linq;
using System.Linq.Expressions;


namespace DAX2
{
    public static partial class DBQueryUtility
    {
        #region Profile_Tuning Queries

        /// <summary>
        /// CompiledQuery.Compile translates the expression once, and every later call reuses that
        /// translation with whatever context is passed in. This query returns Profile_Tuning rows
        /// for each device whose System_ID equals systemID. The two from clauses, together with the
        /// Device_ID equality, act as an inner join.
        /// </summary>
        public static Func<DBContext, string, IQueryable<Profile_Tuning>> m_getProfileTuningFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID) =>
                from d in ctx.Device_Info
                from p in ctx.Profile_Tuning
                where d.System_ID == systemID
                where d.Device_ID == p.Device_ID
                select p);

        /// <summary>
        /// Uses the same device join but narrows it to one profile and one endpoint port, and all
        /// three string filters must match. IQueryableToEndpointPort reads the first row of this
        /// result.
        /// </summary>
        public static Func<DBContext, string, string, string, IQueryable<Profile_EndpointPort>> m_getProfileEndpointPortFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID, string profile, string port) =>
                from d in ctx.Device_Info
                from p in ctx.Profile_EndpointPort
                where d.System_ID == systemID
                where p.Profile == profile
                where p.Endpoint_Port == port
                where d.Device_ID == p.Device_ID
                select p);

        /// <summary>
        /// Has the same shape as the port lookup but filters on Endpoint_Type instead of
        /// Endpoint_Port. Its result suits IQueryableToProfileEndpointType.
        /// </summary>
        public static Func<DBContext, string, string, string, IQueryable<Profile_EndpointType>> m_getProfileEndpointTypeFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID, string profile, string type) =>
                from d in ctx.Device_Info
                from p in ctx.Profile_EndpointType
                where d.System_ID == systemID
                where d.Device_ID == p.Device_ID
                where p.Profile == profile
                where p.Endpoint_Type == type
                select p);

        /// <summary>
        /// Drops the type filter, so it returns every endpoint-type row of the profile across the
        /// system's devices.
        /// </summary>
        public static Func<DBContext, string, string, IQueryable<Profile_EndpointType>> m_getProfileEndpointTypesFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID, string profile) =>
                from d in ctx.Device_Info
                from p in ctx.Profile_EndpointType
                where d.System_ID == systemID
                where d.Device_ID == p.Device_ID
                where p.Profile == profile
                select p);

        /// <summary>
        /// Is the port counterpart of the query above: it returns all endpoint-port rows of a
        /// profile rather than a single port.
        /// </summary>
        public static Func<DBContext, string, string, IQueryable<Profile_EndpointPort>> m_getProfileEndpointPortsFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID, string profile) =>
                from d in ctx.Device_Info
                from p in ctx.Profile_EndpointPort
                where d.System_ID == systemID
                where d.Device_ID == p.Device_ID
                where p.Profile == profile
                select p);


        #endregion

        #region GEQ_Bands Queries

        /// <summary>
        /// Compares bandName with the Id column of GEQ_Bands, so a device can hold several named
        /// band sets and this query picks one by name. IQueryableToGEQBands copies its first match.
        /// </summary>
        public static Func<DBContext, string, string, IQueryable<GEQ_Bands>> m_getGEQBandsFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID, string bandName) =>
                from d in ctx.Device_Info
                from g in ctx.GEQ_Bands
                where d.System_ID == systemID
                where d.Device_ID == g.Device_ID
                where g.Id == bandName
                select g);

        /// <summary>
        /// Runs the same name lookup against IEQ_Bands and feeds IQueryableToIEQBands.
        /// </summary>
        public static Func<DBContext, string, string, IQueryable<IEQ_Bands>> m_getIEQBandsFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID, string bandName) =>
                from d in ctx.Device_Info
                from g in ctx.IEQ_Bands
                where d.System_ID == systemID
                where d.Device_ID == g.Device_ID
                where g.Id == bandName
                select g);

        #endregion

        #region Endpoints Queries

        /// <summary>
        /// Returns the endpoint rows of every device that has this System_ID. If several
        /// Device_Info rows share the System_ID, the endpoints of all of them appear in the result.
        /// </summary>
        public static Func<DBContext, string, IQueryable<Device_Endpoints>> m_getDeviceAllEndpointsFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID) =>
                from d in ctx.Device_Info
                from e in ctx.Device_Endpoints
                where d.System_ID == systemID
                where d.Device_ID == e.Device_ID
                select e);

        /// <summary>
        /// Uses the same join but keeps only rows whose Endpoint_Port equals the given value.
        /// </summary>
        public static Func<DBContext, string, string, IQueryable<Device_Endpoints>> m_getDeviceEndpointsBySSIDFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID, string endpointPort) =>
                from d in ctx.Device_Info
                from e in ctx.Device_Endpoints
                where d.System_ID == systemID
                where e.Endpoint_Port == endpointPort
                where d.Device_ID == e.Device_ID
                select e);

        /// <summary>
        /// Keys directly on a numeric Device_ID, with no join to Device_Info. The chained Where
        /// calls combine as AND, so a row must match the device, port, mode and description all at
        /// once.
        /// </summary>
        public static Func<DBContext, int, string, string, string, IQueryable<Device_Endpoints>> m_getDeviceEndpointsFunc = CompiledQuery.Compile(
            (DBContext ctx, int deviceID, string endpointPort, string mode, string description) => ctx.Device_Endpoints
                .Where(d => d.Device_ID == deviceID)
                .Where(d => d.Endpoint_Port == endpointPort)
                .Where(d => d.Mode == mode)
                .Where(d => d.Description == description));

        #endregion

        #region Device_Tuning Queries

        /// <summary>
        /// Returns every tuning row of one device, filtered by Device_ID alone.
        /// </summary>
        public static Func<DBContext, int, IQueryable<Device_Tuning>> m_getDeviceTuningsFunc = CompiledQuery.Compile(
            (DBContext ctx, int deviceID) => ctx.Device_Tuning
                .Where(s => s.Device_ID == deviceID));

        /// <summary>
        /// Returns one named tuning of a device, and both Device_ID and Name must match.
        /// </summary>
        public static Func<DBContext, int, string, IQueryable<Device_Tuning>> m_getDeviceTuningFunc = CompiledQuery.Compile(
            (DBContext ctx, int deviceID, string tuningName) => ctx.Device_Tuning
                .Where(s => s.Device_ID == deviceID && s.Name == tuningName));

        #endregion

        #region Capabilities Queries

        /// <summary>
        /// Links capabilities to the device by SKU name instead of Device_ID. A CAPABILITIES row
        /// matches when its Device column equals the SKU_Name of a device with this System_ID.
        /// </summary>
        public static Func<DBContext, string, IQueryable<CAPABILITIES>> m_getCapabilitesFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID) =>
                from d in ctx.Device_Info
                from c in ctx.CAPABILITIES
                where d.System_ID == systemID
                where d.SKU_Name == c.Device
                select c);

        #endregion

        #region AccessRules Queries

        /// <summary>
        /// Returns a single entity rather than a sequence, and returns null when no row has this
        /// UserName. If several rows match, the first one the database returns is used.
        /// </summary>
        public static Func<DBContext, string, ACCESSRULES> m_getAccessRulesFunc = CompiledQuery.Compile(
            (DBContext ctx, string userName) => ctx.ACCESSRULES
                .FirstOrDefault(s => s.UserName == userName));

        #endregion

        #region DeviceData Queries

        /// <summary>
        /// Looks up by the string Id column and returns null when nothing matches.
        /// </summary>
        public static Func<DBContext, string, DEVICEDATA> m_getDeviceDataFunc = CompiledQuery.Compile(
            (DBContext ctx, string id) => ctx.DEVICEDATA
                .FirstOrDefault(s => s.Id == id));

        /// <summary>
        /// Looks up the same table by the integer Dev_id column instead, so a caller can use
        /// whichever key it holds.
        /// </summary>
        public static Func<DBContext, int, DEVICEDATA> m_getDeviceDataByIDFunc = CompiledQuery.Compile(
            (DBContext ctx, int id) => ctx.DEVICEDATA
                .FirstOrDefault(s => s.Dev_id == id));

        #endregion

        #region OperatorLogo Queries

        /// <summary>
        /// Selects only the Operator_Logo column, found by matching OPERATORLOGO.Id with the
        /// device's Opp_logo_id. The rows come back as System.Data.Linq.Binary values, not as whole
        /// OPERATORLOGO entities.
        /// </summary>
        public static Func<DBContext, string, IQueryable<Binary>> m_getOperatorLogoFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID) =>
                from d in ctx.Device_Info
                from o in ctx.OPERATORLOGO
                where d.System_ID == systemID
                where o.Id == d.Opp_logo_id
                select o.Operator_Logo);

        /// <summary>
        /// The identity Select applies no filter, so the query returns every OPERATORLOGO row.
        /// </summary>
        public static Func<DBContext, IQueryable<OPERATORLOGO>> m_getOperatorsFunc = CompiledQuery.Compile(
            (DBContext ctx) => ctx.OPERATORLOGO
                .Select(o => o));

        #endregion

        #region DeviceModeIcons Queries

        /// <summary>
        /// Links mode images to the device's Opp_logo_id rather than to its Device_ID, so
        /// Mode_Info.Operator_ID must equal that value and Operation_Mode_Name must equal modeName.
        /// The result holds the Mode_Image binaries.
        /// </summary>
        public static Func<DBContext, string, string, IQueryable<Binary>> m_getDeviceModeIconFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID, string modeName) =>
                from d in ctx.Device_Info
                from m in ctx.Mode_Info
                where d.System_ID == systemID
                where m.Operation_Mode_Name == modeName
                where m.Operator_ID == d.Opp_logo_id
                select m.Mode_Image);

        /// <summary>
        /// Follows the same Opp_logo_id link as the icon query but returns only the mode names.
        /// This gives the set of names that the icon query can be called with.
        /// </summary>
        public static Func<DBContext, string, IQueryable<string>> m_getDeviceModeListFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID) =>
                from d in ctx.Device_Info
                from m in ctx.Mode_Info
                where d.System_ID == systemID
                where m.Operator_ID == d.Opp_logo_id
                select m.Operation_Mode_Name);
                    

        #endregion

        #region DeviceInfo Queries

        /// <summary>
        /// Returns the first Device_Info row with this System_ID, or null when there is none. The
        /// other system-based queries do this lookup inside their own joins instead.
        /// </summary>
        public static Func<DBContext, string, Device_Info> m_getDeviceInfoIDFunc = CompiledQuery.Compile(
            (DBContext ctx, string systemID) => ctx.Device_Info.FirstOrDefault(s => s.System_ID == systemID));

        #endregion

        #region Helper methods

        /// <summary>
        /// Builds a new Profile_EndpointPort from the first row of data. Only Device_ID, Profile
        /// and Endpoint_Port are copied, and any further rows in data are ignored.
        /// </summary>
        public static Profile_EndpointPort IQueryableToEndpointPort(IQueryable<Profile_EndpointPort> data)
        {
            // Only a null reference returns null here. A non-null but empty sequence still reaches
            // ElementAt(0), which requires at least one element.
            if (data == null)
            {
                return null;
            }

            // The returned object is created with new, so it is a separate instance from the
            // entity the query produced.
            Profile_EndpointPort ep = new Profile_EndpointPort();
            
            ep.Device_ID = data.ElementAt(0).Device_ID;
            ep.Profile = data.ElementAt(0).Profile;
            ep.Endpoint_Port = data.ElementAt(0).Endpoint_Port;

            return ep;
        }

        /// <summary>
        /// Copies ten columns of the first row, from Device_ID through User_Name, straight across.
        /// Unlike the endpoint and band helpers below, it does no zero-or-null substitution, so
        /// every source value lands unchanged in the copy.
        /// </summary>
        public static Profile_Tuning IQueryableToProfileTuning(IQueryable<Profile_Tuning> data)
        {
            // Follows the same rule as the other helpers: a null reference gives null, and an
            // empty sequence still needs an element at index 0.
            if (data == null)
            {
                return null;
            }

            Profile_Tuning endpoint = new Profile_Tuning();

            // Each column is read from the first row, so only the first matching tuning
            // contributes.
            endpoint.Device_ID = data.ElementAt(0).Device_ID;
            endpoint.Bass = data.ElementAt(0).Bass;
            endpoint.Treble = data.ElementAt(0).Treble;
            endpoint.Loudness = data.ElementAt(0).Loudness;
            endpoint.Stereo_Balance = data.ElementAt(0).Stereo_Balance;
            endpoint.Preamp_Attenuator = data.ElementAt(0).Preamp_Attenuator;
            endpoint.Fader = data.ElementAt(0).Fader;
            endpoint.Digital_Delay = data.ElementAt(0).Digital_Delay;
            endpoint.Mic_Input = data.ElementAt(0).Mic_Input;
            endpoint.User_Name = data.ElementAt(0).User_Name;
            return endpoint;
        }

        /// <summary>
        /// Copies only Device_ID and Endpoint_Type from the first row, and any other column of the
        /// new object stays at its default.
        /// </summary>
        public static Profile_EndpointType IQueryableToProfileEndpointType(IQueryable<Profile_EndpointType> data)
        {
            // Returns null only for a null reference; the caller must supply a sequence with at
            // least one row.
            if (data == null)
            {
                return null;
            }

            Profile_EndpointType endpoint = new Profile_EndpointType();

            endpoint.Device_ID = data.ElementAt(0).Device_ID;
            endpoint.Endpoint_Type = data.ElementAt(0).Endpoint_Type;
            return endpoint;
        }

        /// <summary>
        /// Builds a Device_Endpoints copy in two passes. First it sets every field to 0 or the
        /// empty string, then it overwrites each field from the first row when the source value is
        /// neither null nor zero or empty. The net effect is that null becomes 0 or "" and any
        /// other value passes through unchanged. For example, a source Mode of null yields "" and
        /// an Endpoint_Gain of 5 yields 5.
        /// </summary>
        public static Device_Endpoints IQueryableToDeviceEndpoint(IQueryable<Device_Endpoints> data)
        {
            // Returns null only for a null reference; an empty sequence still reaches
            // ElementAt(0).
            if (data == null)
            {
                return null;
            }

            Device_Endpoints endpoint = new Device_Endpoints();

            // Sets the defaults first so that any field skipped by the checks below ends up as 0
            // or "" instead of null.
            endpoint.Device_ID = 0;
            endpoint.Endpoint_Port = "";
            endpoint.Mode = "";
            endpoint.Endpoint_Gain = 0;
            endpoint.Endpoint_Launch_Volume = 0;
            endpoint.Endpoint_Mode_Pass_Through = 0;
            endpoint.Active = 0;
            endpoint.Static_Mute = 0;
            endpoint.Temp_Mute = 0;
            endpoint.DSP_SPL_Degradation_Level = 0;
            endpoint.DSP_Delay = 0;
            endpoint.DIP_Switch_Address = 0;
            endpoint.DIP_Switch_Address_2 = 0;
            endpoint.DIP_Switch_Address_3 = 0;
            endpoint.Notes = "";
            endpoint.Description = "";

            // Comparing with null implies nullable column types. A source value of 0 is skipped,
            // but since the default is already 0 the result is the same as copying it.
            if (data.ElementAt(0).Device_ID != 0 && data.ElementAt(0).Device_ID != null)
            {
                endpoint.Device_ID = data.ElementAt(0).Device_ID;
            }

            // For string columns, both null and "" leave the default "" in place.
            if (data.ElementAt(0).Endpoint_Port != "" && data.ElementAt(0).Endpoint_Port != null)
            {
                endpoint.Endpoint_Port = data.ElementAt(0).Endpoint_Port;
            }

            if (data.ElementAt(0).Mode != "" && data.ElementAt(0).Mode != null)
            {
                endpoint.Mode = data.ElementAt(0).Mode;
            }

            // Numeric fields such as the gain follow the same rule: for example, null becomes 0, 0
            // stays 0 and 3 is copied as 3.
            if (data.ElementAt(0).Endpoint_Gain != 0 && data.ElementAt(0).Endpoint_Gain != null) 
            {
                endpoint.Endpoint_Gain = data.ElementAt(0).Endpoint_Gain;
            }

            if (data.ElementAt(0).Endpoint_Launch_Volume != 0 && data.ElementAt(0).Endpoint_Launch_Volume != null)
            {
                endpoint.Endpoint_Launch_Volume = data.ElementAt(0).Endpoint_Launch_Volume;
            }
            
            if (data.ElementAt(0).Endpoint_Mode_Pass_Through != 0 && data.ElementAt(0).Endpoint_Mode_Pass_Through != null)
            {
                endpoint.Endpoint_Mode_Pass_Through = data.ElementAt(0).Endpoint_Mode_Pass_Through;
            }

            if (data.ElementAt(0).Active != 0 && data.ElementAt(0).Active != null)
            {
                endpoint.Active = data.ElementAt(0).Active;
            }

            if (data.ElementAt(0).Static_Mute != 0 && data.ElementAt(0).Static_Mute != null)
            {
                endpoint.Static_Mute = data.ElementAt(0).Static_Mute;
            }

            if (data.ElementAt(0).Temp_Mute != 0 && data.ElementAt(0).Temp_Mute != null)
            {
                endpoint.Temp_Mute = data.ElementAt(0).Temp_Mute;
            }

            if (data.ElementAt(0).DSP_SPL_Degradation_Level != 0 && data.ElementAt(0).DSP_SPL_Degradation_Level != null)
            {
                endpoint.DSP_SPL_Degradation_Level = data.ElementAt(0).DSP_SPL_Degradation_Level;
            }

            if (data.ElementAt(0).DSP_Delay != 0 && data.ElementAt(0).DSP_Delay != null)
            {
                endpoint.DSP_Delay = data.ElementAt(0).DSP_Delay;
            }

            // Each of the three DIP switch address fields is checked on its own, so one null
            // address does not affect the other two.
            if (data.ElementAt(0).DIP_Switch_Address != 0 && data.ElementAt(0).DIP_Switch_Address != null)
            {
                endpoint.DIP_Switch_Address = data.ElementAt(0).DIP_Switch_Address;
            }

            if (data.ElementAt(0).DIP_Switch_Address_2 != 0 && data.ElementAt(0).DIP_Switch_Address_2 != null)
            {
                endpoint.DIP_Switch_Address_2 = data.ElementAt(0).DIP_Switch_Address_2;
            }

            if (data.ElementAt(0).DIP_Switch_Address_3 != 0 && data.ElementAt(0).DIP_Switch_Address_3 != null)
            {
                endpoint.DIP_Switch_Address_3 = data.ElementAt(0).DIP_Switch_Address_3;
            }
            
            // Notes and Description use the same text rule, so non-empty text is copied and
            // anything else becomes "".
            if (data.ElementAt(0).Notes != "" && data.ElementAt(0).Notes != null)
            {
                endpoint.Notes = data.ElementAt(0).Notes;
            }

            if (data.ElementAt(0).Description != "" && data.ElementAt(0).Description != null)
            {
                endpoint.Description = data.ElementAt(0).Description;
            }

            // Every field of the returned object is non-null, because each one was either set to a
            // default or copied from a value that passed a non-null check.
            return endpoint;
        }

        /// <summary>
        /// Uses the same two-pass scheme as IQueryableToDeviceEndpoint for Device_ID, Id and
        /// fifteen band columns. A null band therefore reads as 0 in the copy. For example, a
        /// source _400 of null gives 0 and a value of 2 gives 2.
        /// </summary>
        public static GEQ_Bands IQueryableToGEQBands(IQueryable<GEQ_Bands> data)
        {
            // A null reference gives null, while an empty sequence still needs an element at index
            // 0.
            if (data == null)
            {
                return null;
            }

            GEQ_Bands bands = new GEQ_Bands();

            // Sets the defaults before any copying, so fields the checks skip still hold 0 or "".
            bands.Device_ID = 0;
            bands.Id = "";
            bands._100 = 0;
            bands._160 = 0;
            bands._200 = 0;
            bands._315 = 0;
            bands._400 = 0;
            bands._630 = 0;
            bands._800 = 0;
            bands._1k25 = 0;
            bands._1k6 = 0;
            bands._2k5 = 0;
            bands._3k15 = 0;
            bands._5k = 0;
            bands._6k3 = 0;
            bands._8k = 0;
            bands._10k = 0;

            // Skips a Device_ID of 0 or null and keeps the default 0; any other value is copied.
            if (data.ElementAt(0).Device_ID != 0 && data.ElementAt(0).Device_ID != null)
            {
                bands.Device_ID = data.ElementAt(0).Device_ID;
            }

            // An empty or null Id leaves the default "" in place.
            if (data.ElementAt(0).Id != "" && data.ElementAt(0).Id != null)
            {
                bands.Id = data.ElementAt(0).Id;
            }

            // Each band column is copied only when it is non-null and non-zero, and otherwise it
            // keeps 0.
            if (data.ElementAt(0)._100 != 0 && data.ElementAt(0)._100 != null)
            {
                bands._100 = data.ElementAt(0)._100;
            }

            if (data.ElementAt(0)._160 != 0 && data.ElementAt(0)._160 != null)
            {
                bands._160 = data.ElementAt(0)._160;
            }

            if (data.ElementAt(0)._200 != 0 && data.ElementAt(0)._200 != null)
            {
                bands._200 = data.ElementAt(0)._200;
            }

            if (data.ElementAt(0)._315 != 0 && data.ElementAt(0)._315 != null)
            {
                bands._315 = data.ElementAt(0)._315;
            }

            if (data.ElementAt(0)._400 != 0 && data.ElementAt(0)._400 != null)
            {
                bands._400 = data.ElementAt(0)._400;
            }

            if (data.ElementAt(0)._630 != 0 && data.ElementAt(0)._630 != null)
            {
                bands._630 = data.ElementAt(0)._630;
            }

            if (data.ElementAt(0)._800 != 0 && data.ElementAt(0)._800 != null)
            {
                bands._800 = data.ElementAt(0)._800;
            }

            if (data.ElementAt(0)._1k25 != 0 && data.ElementAt(0)._1k25 != null)
            {
                bands._1k25 = data.ElementAt(0)._1k25;
            }

            if (data.ElementAt(0)._1k6 != 0 && data.ElementAt(0)._1k6 != null)
            {
                bands._1k6 = data.ElementAt(0)._1k6;
            }

            if (data.ElementAt(0)._2k5 != 0 && data.ElementAt(0)._2k5 != null)
            {
                bands._2k5 = data.ElementAt(0)._2k5;
            }

            if (data.ElementAt(0)._3k15 != 0 && data.ElementAt(0)._3k15 != null)
            {
                bands._3k15 = data.ElementAt(0)._3k15;
            }

            if (data.ElementAt(0)._5k != 0 && data.ElementAt(0)._5k != null)
            {
                bands._5k = data.ElementAt(0)._5k;
            }

            if (data.ElementAt(0)._6k3 != 0 && data.ElementAt(0)._6k3 != null)
            {
                bands._6k3 = data.ElementAt(0)._6k3;
            }

            if (data.ElementAt(0)._8k != 0 && data.ElementAt(0)._8k != null)
            {
                bands._8k = data.ElementAt(0)._8k;
            }
            
            // The last band follows the same rule, so after this step every band field of the copy
            // holds a number.
            if (data.ElementAt(0)._10k != 0 && data.ElementAt(0)._10k != null)
            {
                bands._10k = data.ElementAt(0)._10k;
            }

            return bands;
        }

        /// <summary>
        /// Applies the same two-pass scheme as IQueryableToGEQBands to Device_ID, Id and
        /// twenty-nine band columns. Only the first row of data is read, and a null in any band
        /// becomes 0.
        /// </summary>
        public static IEQ_Bands IQueryableToIEQBands(IQueryable<IEQ_Bands> data)
        {
            // A null reference gives null; a non-null sequence must hold at least one row for
            // ElementAt(0).
            if (data == null)
            {
                return null;
            }

            IEQ_Bands bands = new IEQ_Bands();

            // Sets every field to 0 or "" so that bands skipped below are never null in the
            // result.
            bands.Device_ID = 0;
            bands.Id = "";
            bands._31_5Hz = 0;
            bands._40Hz = 0;
            bands._50Hz = 0;
            bands._63Hz = 0;
            bands._80Hz = 0;
            bands._100Hz = 0;
            bands._125Hz = 0;
            bands._160Hz = 0;
            bands._200Hz = 0;
            bands._250Hz = 0;
            bands._315Hz = 0;
            bands._400Hz = 0;
            bands._500Hz = 0;
            bands._630Hz = 0;
            bands._800Hz = 0;
            bands._1kHz = 0;
            bands._1k25Hz = 0;
            bands._1k6Hz = 0;
            bands._2kHz = 0;
            bands._2k5Hz = 0;
            bands._3k15Hz = 0;
            bands._4kHz = 0;
            bands._5kHz = 0;
            bands._6k3Hz = 0;
            bands._8kHz = 0;
            bands._10kHz = 0;
            bands._12k5Hz = 0;
            bands._16kHz = 0;
            bands._20kHz = 0;

            // Skips a Device_ID of 0 or null and keeps the default; any other value replaces it.
            if (data.ElementAt(0).Device_ID != 0 && data.ElementAt(0).Device_ID != null)
            {
                bands.Device_ID = data.ElementAt(0).Device_ID;
            }

            // An empty or null Id keeps the default "".
            if (data.ElementAt(0).Id != "" && data.ElementAt(0).Id != null)
            {
                bands.Id = data.ElementAt(0).Id;
            }

            // From here on each band column is copied only when it is non-null and non-zero. For
            // example, a source _63Hz of null leaves 0 and a value of 4 copies as 4.
            if (data.ElementAt(0)._31_5Hz != 0 && data.ElementAt(0)._31_5Hz != null)
            {
                bands._31_5Hz = data.ElementAt(0)._31_5Hz;
            }

            if (data.ElementAt(0)._40Hz != 0 && data.ElementAt(0)._40Hz != null)
            {
                bands._40Hz = data.ElementAt(0)._40Hz;
            }

            if (data.ElementAt(0)._50Hz != 0 && data.ElementAt(0)._50Hz != null)
            {
                bands._50Hz = data.ElementAt(0)._50Hz;
            }

            if (data.ElementAt(0)._63Hz != 0 && data.ElementAt(0)._63Hz != null)
            {
                bands._63Hz = data.ElementAt(0)._63Hz;
            }

            if (data.ElementAt(0)._80Hz != 0 && data.ElementAt(0)._80Hz != null)
            {
                bands._80Hz = data.ElementAt(0)._80Hz;
            }
            
            if (data.ElementAt(0)._100Hz != 0 && data.ElementAt(0)._100Hz != null)
            {
                bands._100Hz = data.ElementAt(0)._100Hz;
            }

            if (data.ElementAt(0)._125Hz != 0 && data.ElementAt(0)._125Hz != null)
            {
                bands._125Hz = data.ElementAt(0)._125Hz;
            }

            if (data.ElementAt(0)._160Hz != 0 && data.ElementAt(0)._160Hz != null)
            {
                bands._160Hz = data.ElementAt(0)._160Hz;
            }

            if (data.ElementAt(0)._200Hz != 0 && data.ElementAt(0)._200Hz != null)
            {
                bands._200Hz = data.ElementAt(0)._200Hz;
            }

            if (data.ElementAt(0)._250Hz != 0 && data.ElementAt(0)._250Hz != null)
            {
                bands._250Hz = data.ElementAt(0)._250Hz;
            }

            if (data.ElementAt(0)._315Hz != 0 && data.ElementAt(0)._315Hz != null)
            {
                bands._315Hz = data.ElementAt(0)._315Hz;
            }

            if (data.ElementAt(0)._400Hz != 0 && data.ElementAt(0)._400Hz != null)
            {
                bands._400Hz = data.ElementAt(0)._400Hz;
            }

            if (data.ElementAt(0)._500Hz != 0 && data.ElementAt(0)._500Hz != null)
            {
                bands._500Hz = data.ElementAt(0)._500Hz;
            }

            if (data.ElementAt(0)._630Hz != 0 && data.ElementAt(0)._630Hz != null)
            {
                bands._630Hz = data.ElementAt(0)._630Hz;
            }

            if (data.ElementAt(0)._800Hz != 0 && data.ElementAt(0)._800Hz != null)
            {
                bands._800Hz = data.ElementAt(0)._800Hz;
            }

            if (data.ElementAt(0)._1kHz != 0 && data.ElementAt(0)._1kHz != null)
            {
                bands._1kHz = data.ElementAt(0)._1kHz;
            }

            if (data.ElementAt(0)._1k25Hz != 0 && data.ElementAt(0)._1k25Hz != null)
            {
                bands._1k25Hz = data.ElementAt(0)._1k25Hz;
            }

            if (data.ElementAt(0)._1k6Hz != 0 && data.ElementAt(0)._1k6Hz != null)
            {
                bands._1k6Hz = data.ElementAt(0)._1k6Hz;
            }

            if (data.ElementAt(0)._2kHz != 0 && data.ElementAt(0)._2kHz != null)
            {
                bands._2kHz = data.ElementAt(0)._2kHz;
            }

            if (data.ElementAt(0)._2k5Hz != 0 && data.ElementAt(0)._2k5Hz != null)
            {
                bands._2k5Hz = data.ElementAt(0)._2k5Hz;
            }

            if (data.ElementAt(0)._3k15Hz != 0 && data.ElementAt(0)._3k15Hz != null)
            {
                bands._3k15Hz = data.ElementAt(0)._3k15Hz;
            }

            if (data.ElementAt(0)._4kHz != 0 && data.ElementAt(0)._4kHz != null)
            {
                bands._4kHz = data.ElementAt(0)._4kHz;
            }

            if (data.ElementAt(0)._5kHz != 0 && data.ElementAt(0)._5kHz != null)
            {
                bands._5kHz = data.ElementAt(0)._5kHz;
            }

            if (data.ElementAt(0)._6k3Hz != 0 && data.ElementAt(0)._6k3Hz != null)
            {
                bands._6k3Hz = data.ElementAt(0)._6k3Hz;
            }

            if (data.ElementAt(0)._8kHz != 0 && data.ElementAt(0)._8kHz != null)
            {
                bands._8kHz = data.ElementAt(0)._8kHz;
            }

            if (data.ElementAt(0)._10kHz != 0 && data.ElementAt(0)._10kHz != null)
            {
                bands._10kHz = data.ElementAt(0)._10kHz;
            }

            if (data.ElementAt(0)._12k5Hz != 0 && data.ElementAt(0)._12k5Hz != null)
            {
                bands._12k5Hz = data.ElementAt(0)._12k5Hz;
            }

            if (data.ElementAt(0)._16kHz != 0 && data.ElementAt(0)._16kHz != null)
            {
                bands._16kHz = data.ElementAt(0)._16kHz;
            }

            // The last band completes the copy, so every one of the twenty-nine band fields is
            // set.
            if (data.ElementAt(0)._20kHz != 0 && data.ElementAt(0)._20kHz != null)
            {
                bands._20kHz = data.ElementAt(0)._20kHz;
            }

            // The returned object is a new instance and holds no null fields.
            return bands;
        }

        #endregion
    }
}
