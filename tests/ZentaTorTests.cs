using System;
using System.IO;
using GalviVia;
using Xunit;

public class ZentaTorTests
{
    static void Run(string input)
    {
        TextReader stdin = Console.In;
        // Main reads its commands from Console.In. The real input is restored even when Main
        // throws.
        Console.SetIn(new StringReader(input));
        try
        {
            ZentaTor.Program.Main();
        }
        finally
        {
            Console.SetIn(stdin);
        }
    }

    [Fact]
    public void TypedLinesSetTheProfileAndTheEffect()
    {
        // The last line, despite its trailing space, must still set profile 3.
        Run("SetFentetiaEnable1\nSetActiveProfile1\nSetActiveProfile1x2\nSetActiveProfile3 \n");
        using (GalviViaManager api = Service.Connect(Service.ZentaTor))
        {
            Assert.True(api.FentetiaEnable);
            Assert.Equal(3, api.ActiveProfile);
        }

        Run("SetActiveProfile1\nSetFentetiaEnable0\n");
        using (GalviViaManager api = Service.Connect(Service.ZentaTor))
        {
            Assert.False(api.FentetiaEnable);
            // With the effect off, the profile set by the second run must already be in the
            // registry. Re-enabling must keep it.
            Assert.Equal(1, Service.GetDax("ActiveProfile"));
            api.FentetiaEnable = true;
            Assert.Equal(1, api.ActiveProfile);
        }
    }
}
