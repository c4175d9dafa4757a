using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using GalviVia;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The service as its clients reach it: GalviViaManager on the shipped database, in a temporary
/// registry and database folder, with the endpoint stand-in's endpoints.txt.
/// </summary>
static class Service
{
    public const string Demo = "{5B54DBBC-1F9B-41FC-9AA1-E99CEFE52D32}";
    public const string ThirdParty = "{B94BA572-658F-40E6-861D-DFB7BB4001A8}";
    public const string Evritra = "{3E9E420C-B11C-4092-9BE2-CAF6BAD7DBD5}";
    public const string ZentaTor = "ZentaTor";
    public const string Speakers = "{0.0.0.00000000}.{7770ccb7-9ba8-4b78-aa3f-bc2f912ce1f3}";
    public const string Headphones = "{0.0.0.00000000}.{94c241b6-f665-4816-aafb-b1ffce94711b}";

    /// <summary>
    /// This runs before the first Connect, SetDax, GetDax or Eventually call. Reading a const does
    /// not trigger it, because consts are inlined. MONO_REGISTRY_PATH sends Mono's file registry
    /// into the temporary folder, and DAX2_DB puts the database there too.
    /// </summary>
    static Service()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
        Environment.SetEnvironmentVariable("DAX2_DB", Path.Combine(folder, "DAX2.db"));
    }

    public static GalviViaManager Connect(string userName)
    {
        var client = new GalviViaManager();
        // A false result from Initialize fails the test here instead of at a later call on the
        // client.
        Assert.True(client.Initialize(userName));
        return client;
    }

    // Under the service's registry lock, as another writer of Mono's file registry must be.
    public static void SetDax(string name, int value)
    {
        lock (RegMonitor.RegistryLock)
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Fentetia\\DAX"))
                key.SetValue(name, value);
    }

    public static object GetDax(string name)
    {
        lock (RegMonitor.RegistryLock)
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Fentetia\\DAX"))
                return key.GetValue(name);
    }

    /// <summary>Waits up to five seconds for the condition.</summary>
    public static bool Eventually(Func<bool> condition)
    {
        // 100 checks 50 ms apart make the five seconds. The final check after the loop lets a
        // success during the last sleep still count.
        for (int i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(50);
        return condition();
    }
}

/// <summary>Records the events that the service sends to a client.</summary>
class EventSink : IGalviViaEvent, IGalviViaEvent_Spatial
{
    public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

    public bool Saw(string text)
    {
        string e;
        // Events taken before the match are dropped, so a later Saw for one of them fails. The
        // five-second wait applies to each take, not to the whole search.
        while (Events.TryTake(out e, 5000))
            if (e == text)
                return true;
        return false;
    }

    public void OnFentetiaEnableChanged(bool newValue) { Events.Add("Enable " + newValue); }
    public void OnActiveProfileChanged(int newValue) { Events.Add("Profile " + newValue); }
    public void OnSurroundVirtualizerEnableChanged(int newValue) { Events.Add("SV " + newValue); }
    public void OnDialogEnhancerEnableChanged(int newValue) { Events.Add("DE " + newValue); }
    public void OnVolumeLevelerEnableChanged(int newValue) { Events.Add("VL " + newValue); }
    public void OnBassEnhancerEnableChanged(int newValue) { Events.Add("BE " + newValue); }
    /// <summary>
    /// For example, levels {1, 2} are recorded as "GEQ 1,2".
    /// </summary>
    public void OnGEQLevelsChanged(int[] newValue) { Events.Add("GEQ " + string.Join(",", newValue)); }
    public void OnActiveEndpointChanged(int endpointIndex, bool add) { Events.Add("Active " + endpointIndex + " " + add); }
    public void OnDefaultEndpointChanged(int endpointIndex) { Events.Add("Default " + endpointIndex); }
    public void OnDeviceModeChanged(int newValue) { Events.Add("Mode " + newValue); }
    public void OnSpatialAudioStatusChanged(int newValue) { Events.Add("Spatial " + newValue); }
}
