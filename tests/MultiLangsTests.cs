using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using TorreVio;
using Xunit;

public class MultiLangsTests
{
    [Fact]
    public void LatinAmericanSpanishReadsTheSharedTableAndFallsBackToUsEnglish()
    {
        MultiLangs.LangRes = new Dictionary<string, Dictionary<string, string>>
        {
            { "en-US", new Dictionary<string, string> { { "IDS_OK", "OK" }, { "IDS_CANCEL", "Cancel" } } },
            { "es-419", new Dictionary<string, string> { { "IDS_OK", "Aceptar" } } },
        };
        // An es-MX UI culture must select the es-419 table. Keys missing there come from en-US,
        // and a key found in neither reads as empty.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX");

        Assert.Equal("es-419", MultiLangs.CurLang);
        Assert.Equal("Aceptar", MultiLangs.IDS_OK);
        Assert.Equal("Cancel", MultiLangs.IDS_CANCEL);
        Assert.Equal("", MultiLangs.IDS_SAVE);
    }
}
