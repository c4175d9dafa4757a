// STAND-IN for Windows' audio endpoint service (the multimedia device enumerator), which this
// machine lacks. Its render endpoints and their property stores come from endpoints.txt (the file
// named by GALVIVIA_ENDPOINTS, else the one beside this assembly). The static members drive the
// events that the real service raises: an endpoint added, its state changed, the default changed
// and a property changed; each calls the registered notification clients. The APO's settings
// land in the endpoint's property store here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GalviVia;

namespace DAX2
{
    public class DeviceEnumeration : IDeviceEnumeration
    {
        const int E_NOTFOUND = unchecked((int)0x80070490);
        const int E_NOINTERFACE = unchecked((int)0x80004002);
        const int AUDCLNT_E_UNSUPPORTED_FORMAT = unchecked((int)0x88890008);

        static readonly object sync = new object();
        static readonly List<INotificationClient> clients = new List<INotificationClient>();
        static List<Endpoint> endpoints;
        static string defaultId;

        static string FilePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("GALVIVIA_ENDPOINTS")
                    ?? Path.Combine(Path.GetDirectoryName(typeof(DeviceEnumeration).Assembly.Location), "endpoints.txt");
            }
        }

        static List<Endpoint> Endpoints
        {
            get
            {
                lock (sync)
                {
                    if (endpoints == null)
                    {
                        endpoints = new List<Endpoint>();
                        foreach (string line in File.ReadAllLines(FilePath).Where(l => l.Trim() != "" && !l.StartsWith("#")))
                            Add(line);
                    }
                    return endpoints;
                }
            }
        }

        static Endpoint Add(string line)
        {
            string[] f = line.Split('|').Select(s => s.Trim()).ToArray();
            var ep = new Endpoint { Id = f[0], Spatial = f[8] };
            ushort channels = ushort.Parse(f[4]);
            var format = new WaveFormatEx { wFormatTag = 1, nChannels = channels, nSamplesPerSec = 48000, wBitsPerSample = 16 };
            format.nBlockAlign = (ushort)(channels * 2);
            format.nAvgBytesPerSec = 48000u * format.nBlockAlign;
            byte[] formatBytes = new byte[Marshal.SizeOf(typeof(WaveFormatEx))];
            GCHandle pin = GCHandle.Alloc(formatBytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(format, pin.AddrOfPinnedObject(), false);
            pin.Free();

            ep.Store.Put(PropertyKeys.PKEY_Device_FriendlyName, f[1]);
            ep.Store.Put(PropertyKeys.PKEY_AudioEndpoint_GUID, f[2]);
            ep.Store.Put(PropertyKeys.PKEY_AudioEndpoint_FormFactor, uint.Parse(f[3]));
            ep.Store.Put(PropertyKeys.PKEY_AudioEngine_DeviceFormat, formatBytes);
            ep.Store.Put(PropertyKeys.PKEY_AudioEndpoint_JackSubType, f[5]);
            if (f[6] != "")
                ep.Store.Put(PropertyKeys.PKEY_DAX2_EP_DAPV2_Version_String, f[6]);
            if (f[7] != "0")
                ep.Store.Put(PropertyKeys.PKEY_DAX2_FormFactorOverride, uint.Parse(f[7]));

            lock (sync)
            {
                endpoints.RemoveAll(e => e.Id == ep.Id);
                endpoints.Add(ep);
                if (f[9] == "1")
                    defaultId = ep.Id;
            }
            return ep;
        }

        static Endpoint Find(string id)
        {
            lock (sync)
                return Endpoints.FirstOrDefault(e => e.Id == id);
        }

        static void Notify(Action<INotificationClient> action)
        {
            List<INotificationClient> list;
            lock (sync)
                list = clients.ToList();
            foreach (INotificationClient client in list)
                action(client);
        }

        /// <summary>
        /// Adds (or replaces) an endpoint given as a line of endpoints.txt, and reports it as added
        /// and active; one marked default becomes the default endpoint.
        /// </summary>
        public static void AddEndpoint(string line)
        {
            Endpoint ep;
            lock (sync)
            {
                Endpoints.Count();  // loads endpoints.txt first
                ep = Add(line);
            }
            Notify(c => c.OnDeviceAdded(ep.Id));
            Notify(c => c.OnDeviceStateChanged(ep.Id, ep.State));
            if (defaultId == ep.Id)
                SetDefault(ep.Id);
        }

        public static void SetState(string id, DeviceState state)
        {
            Find(id).State = state;
            Notify(c => c.OnDeviceStateChanged(id, state));
        }

        /// <summary>
        /// Makes the endpoint the default render endpoint of every role.
        /// </summary>
        public static void SetDefault(string id)
        {
            lock (sync)
                defaultId = id;
            foreach (Role role in new[] { Role.eConsole, Role.eMultimedia, Role.eCommunications })
                Notify(c => c.OnDefaultDeviceChanged(DataFlow.eRender, role, id));
        }

        /// <summary>
        /// Sets a property of the endpoint (a string, int, uint or byte[] blob) and reports it.
        /// </summary>
        public static void SetProperty(string id, PropertyKey key, object value)
        {
            Find(id).Store.Put(key, value);
            Notify(c => c.OnPropertyValueChanged(id, key));
        }

        public int EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask, out IMMDeviceCollection devices)
        {
            lock (sync)
                devices = new Collection(Endpoints.Where(e => dataFlow != DataFlow.eCapture && (e.State & stateMask) != 0).ToList());
            return 0;
        }

        public int GetDefaultAudioEndpoint(DataFlow dataFlow, Role role, out IMMDevice endpoint)
        {
            // Role is ignored and one default serves every role, whereas Windows keeps a separate
            // default for each role.
            lock (sync)
                endpoint = dataFlow == DataFlow.eCapture || defaultId == null ? null : Find(defaultId);
            return endpoint == null ? E_NOTFOUND : 0;
        }

        public int GetDevice(string id, out IMMDevice device)
        {
            device = Find(id);
            return device == null ? E_NOTFOUND : 0;
        }

        public int RegisterEndpointNotificationCallback(INotificationClient client)
        {
            lock (sync)
                clients.Add(client);
            return 0;
        }

        public int UnregisterEndpointNotificationCallback(INotificationClient client)
        {
            lock (sync)
                clients.Remove(client);
            return 0;
        }

        class Collection : IMMDeviceCollection
        {
            readonly List<Endpoint> items;

            public Collection(List<Endpoint> items)
            {
                this.items = items;
            }

            public int GetCount(out int count)
            {
                count = items.Count;
                return 0;
            }

            public int Item(int index, out IMMDevice device)
            {
                // An index out of range throws here, whereas the real collection returns
                // E_INVALIDARG.
                device = items[index];
                return 0;
            }
        }

        class Endpoint : IMMDevice
        {
            public string Id;
            public string Spatial;
            public DeviceState State = DeviceState.DEVICE_STATE_ACTIVE;
            public readonly PropertyStore Store = new PropertyStore();

            public int Activate(ref Guid iid, int clsCtx, IntPtr activationParams, out object interfacePointer)
            {
                // Only ISpatialAudioClient can be activated, and clsCtx and activationParams are
                // ignored. The real device also activates IAudioClient, IAudioEndpointVolume and
                // others.
                interfacePointer = iid == typeof(ISpatialAudioClient).GUID && Spatial != "none" ? new SpatialClient { Spatial = Spatial } : null;
                return interfacePointer == null ? E_NOINTERFACE : 0;
            }

            public int OpenPropertyStore(int stgmAccess, out IPropertyStore properties)
            {
                // stgmAccess is ignored, so a store opened for reading still accepts SetValue,
                // unlike the real one.
                properties = Store;
                return 0;
            }

            public int GetId(out string id)
            {
                id = Id;
                return 0;
            }
        }

        /// <summary>
        /// "stream": the endpoint offers every spatial stream; "system": only the system's stream,
        /// asked for with the audio subtype as auxiliary information.
        /// </summary>
        class SpatialClient : ISpatialAudioClient
        {
            public string Spatial;

            public int IsSpatialAudioStreamAvailable(ref Guid streamUuid, IntPtr auxiliaryInfo)
            {
                bool available = Spatial == "stream" || (Spatial == "system" && auxiliaryInfo != IntPtr.Zero);
                return available ? 0 : AUDCLNT_E_UNSUPPORTED_FORMAT;
            }
        }

        /// <summary>
        /// Keeps its own copy of every string and blob it is given; a missing key reads as empty.
        /// </summary>
        class PropertyStore : IPropertyStore
        {
            readonly Dictionary<PropertyKey, PropVariant> values = new Dictionary<PropertyKey, PropVariant>();

            public int GetValue(ref PropertyKey key, out PropVariant value)
            {
                lock (values)
                    values.TryGetValue(key, out value);
                return 0;
            }

            public int SetValue(ref PropertyKey key, ref PropVariant value)
            {
                PropVariant copy = value;
                if (value.vt == VarEnum.VT_LPWSTR)
                    copy.pointerValue = Marshal.StringToCoTaskMemUni(Marshal.PtrToStringUni(value.pointerValue));
                if (value.vt == VarEnum.VT_BLOB)
                {
                    byte[] bytes = new byte[value.blob.cbSize];
                    Marshal.Copy(value.blob.pBlobData, bytes, 0, bytes.Length);
                    copy.blob.pBlobData = Marshal.AllocCoTaskMem(bytes.Length);
                    Marshal.Copy(bytes, 0, copy.blob.pBlobData, bytes.Length);
                }
                lock (values)
                {
                    PropVariant old;
                    if (values.TryGetValue(key, out old) && (old.vt == VarEnum.VT_LPWSTR || old.vt == VarEnum.VT_BLOB))
                        Marshal.FreeCoTaskMem(old.vt == VarEnum.VT_BLOB ? old.blob.pBlobData : old.pointerValue);
                    values[key] = copy;
                }
                return 0;
            }

            public void Put(PropertyKey key, object value)
            {
                PropVariant v = new PropVariant();
                IntPtr temp = IntPtr.Zero;
                if (value is string)
                {
                    v.vt = VarEnum.VT_LPWSTR;
                    v.pointerValue = temp = Marshal.StringToCoTaskMemUni((string)value);
                }
                else if (value is uint)
                {
                    v.vt = VarEnum.VT_UI4;
                    v.ulValue = (uint)value;
                }
                else if (value is int)
                {
                    v.vt = VarEnum.VT_I4;
                    v.lValue = (int)value;
                }
                else if (value is byte[])
                {
                    byte[] bytes = (byte[])value;
                    v.vt = VarEnum.VT_BLOB;
                    v.blob.cbSize = (uint)bytes.Length;
                    v.blob.pBlobData = temp = Marshal.AllocCoTaskMem(bytes.Length);
                    Marshal.Copy(bytes, 0, temp, bytes.Length);
                }
                SetValue(ref key, ref v);
                if (temp != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(temp);
            }
        }
    }
}
