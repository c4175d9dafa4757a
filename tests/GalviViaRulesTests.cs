using System;
using System.Linq;
using System.Runtime.InteropServices;
using GalviVia;
using Xunit;

/// <summary>
/// The rules that the service rests on: who may change what, when, and within which ranges.
/// </summary>
public class GalviViaRulesTests
{
    const int DemoRunning = unchecked((int)0x88999999);
    const int NotNow = unchecked((int)0x88999998);

    [Fact]
    public void DemoLockOffStateAndAccessRules()
    {
        using (GalviViaManager client = Service.Connect(Service.Evritra))
        using (GalviViaManager zentaTor = Service.Connect(Service.ZentaTor))
        {
            client.FentetiaEnable = true;
            client.ActiveProfile = 4;

            using (GalviViaManager demo = Service.Connect(Service.Demo))
            {
                Assert.Equal(DemoRunning, Assert.Throws<COMException>(() => client.ActiveProfile = 1).ErrorCode);
                demo.ActiveProfile = 4;
            }
            client.BassEnhancerEnable = 1;

            Assert.Throws<UnauthorizedAccessException>(() => zentaTor.BassEnhancerEnable = 1);

            zentaTor.FentetiaEnable = false;
            try
            {
                Assert.Equal(NotNow, Assert.Throws<COMException>(() => client.BassEnhancerEnable = 1).ErrorCode);
                zentaTor.ActiveProfile = 1;
                Assert.Equal(6, zentaTor.ActiveProfile);
            }
            finally
            {
                zentaTor.FentetiaEnable = true;
            }
            Assert.Equal(1, zentaTor.ActiveProfile);
        }
    }

    [Fact]
    public void PersonalizeSettersRefuseOtherProfiles()
    {
        using (GalviViaManager client = Service.Connect(Service.Evritra))
        {
            client.FentetiaEnable = true;
            client.ActiveProfile = 0;
            Assert.Equal(NotNow, Assert.Throws<COMException>(() => client.VolumeLevelerEnable = 1).ErrorCode);
            Assert.Equal(NotNow, Assert.Throws<COMException>(() => client.GEQLevels = new int[20]).ErrorCode);
            Assert.Equal(NotNow, Assert.Throws<COMException>(() => client.ResetGEQ()).ErrorCode);
        }
    }

    [Fact]
    public void RangeAndArrayChecks()
    {
        using (GalviViaManager client = Service.Connect(Service.Evritra))
        {
            client.FentetiaEnable = true;
            client.ActiveProfile = 4;
            uint[] centers = Enumerable.Range(1, 20).Select(i => (uint)i * 100).ToArray();

            Assert.Throws<ArgumentOutOfRangeException>(() => client.ActiveProfile = 6);
            Assert.Throws<ArgumentException>(() => client.BassEnhancerEnable = 2);
            Assert.Throws<ArgumentOutOfRangeException>(() => client.VolumeLevelerAmount = 11);
            Assert.Throws<ArgumentException>(() => client.GEQLevels = new int[19]);
            Assert.Throws<ArgumentOutOfRangeException>(() => client.GEQLevels = Enumerable.Repeat(193, 20).ToArray());

            uint[] unordered = (uint[])centers.Clone();
            unordered[5] = unordered[4];
            Assert.Throws<ArgumentException>(() => client.SetIeqBands(unordered, new int[20]));
            Assert.Throws<ArgumentOutOfRangeException>(() => client.SetIeqBands(centers, Enumerable.Repeat(481, 20).ToArray()));
            Assert.Throws<ArgumentException>(() => client.SetIeqBands(centers, null));
            Assert.Throws<ArgumentException>(() => client.SetRegulatorTuning(centers, Enumerable.Repeat(-10, 20).ToArray(), Enumerable.Repeat(-20, 20).ToArray(), new int[20]));
        }
    }
}
