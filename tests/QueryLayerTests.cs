using System.IO;
using System.Linq;
using DAX2;
using Xunit;

/// <summary>
/// DBQueryUtility's queries and copy helpers on a database made from the shipped schema, with rows
/// that each test adds.
/// </summary>
public class QueryLayerTests
{
    /// <summary>
    /// Each call makes a new randomly named database file, so no test sees another's rows. The
    /// schema is the DAX2.sql resource in DBContext's assembly.
    /// </summary>
    static DBContext NewDatabase()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var con = new SqlEngine.SqlEngineConnection(file);
        con.Open();
        using (var schema = new StreamReader(typeof(DBContext).Assembly.GetManifestResourceStream("DAX2.sql")))
        using (var cmd = con.CreateCommand())
        {
            cmd.CommandText = schema.ReadToEnd();
            cmd.ExecuteNonQuery();
        }
        var ctx = new DBContext(con);
        // Two devices on different System_IDs let each query show it filters to one system.
        ctx.Device_Info.InsertOnSubmit(new Device_Info { Device_ID = 7, System_ID = "sys-a", SKU_Name = "sku-a" });
        ctx.Device_Info.InsertOnSubmit(new Device_Info { Device_ID = 8, System_ID = "sys-b", SKU_Name = "sku-b" });
        ctx.SubmitChanges();
        return ctx;
    }

    [Fact]
    public void JoinQueryKeepsOnlyTheSystemsRowsOfTheProfileAndType()
    {
        DBContext ctx = NewDatabase();
        ctx.Profile_EndpointType.InsertOnSubmit(new Profile_EndpointType { Device_ID = 7, Profile = "music", Endpoint_Type = "speaker", Surround_boost = 11 });
        ctx.Profile_EndpointType.InsertOnSubmit(new Profile_EndpointType { Device_ID = 7, Profile = "music", Endpoint_Type = "headphone", Surround_boost = 12 });
        ctx.Profile_EndpointType.InsertOnSubmit(new Profile_EndpointType { Device_ID = 7, Profile = "movie", Endpoint_Type = "speaker", Surround_boost = 13 });
        // This row matches profile and type but belongs to sys-b. The single result therefore
        // proves the join keeps only sys-a's device.
        ctx.Profile_EndpointType.InsertOnSubmit(new Profile_EndpointType { Device_ID = 8, Profile = "music", Endpoint_Type = "speaker", Surround_boost = 14 });
        ctx.SubmitChanges();

        var one = DBQueryUtility.m_getProfileEndpointTypeFunc(ctx, "sys-a", "music", "speaker").ToList();
        Assert.Equal(11, Assert.Single(one).Surround_boost);

        var all = DBQueryUtility.m_getProfileEndpointTypesFunc(ctx, "sys-a", "music").Select(p => p.Surround_boost).ToList();
        // Row order is not asserted, so the values are sorted before comparing.
        Assert.Equal(new int?[] { 11, 12 }, all.OrderBy(v => v));
    }

    [Fact]
    public void FirstOrDefaultQueriesGiveTheRowOrNull()
    {
        DBContext ctx = NewDatabase();
        ctx.ACCESSRULES.InsertOnSubmit(new ACCESSRULES { UserName = "someone", CanChangeProfile = 1 });
        ctx.SubmitChanges();

        Assert.Equal(1, DBQueryUtility.m_getAccessRulesFunc(ctx, "someone").CanChangeProfile);
        // An unknown user name gives null rather than throwing.
        Assert.Null(DBQueryUtility.m_getAccessRulesFunc(ctx, "nobody"));
        Assert.Equal(8, DBQueryUtility.m_getDeviceInfoIDFunc(ctx, "sys-b").Device_ID);
        Assert.Null(DBQueryUtility.m_getDeviceInfoIDFunc(ctx, "sys-c"));
    }

    [Fact]
    public void EndpointCopyKeepsTheDefaultForZeroNullAndEmpty()
    {
        DBContext ctx = NewDatabase();
        // Gain 0, a null launch volume, an empty Mode and null Notes each check that the copy
        // holds 0 or an empty string.
        ctx.Device_Endpoints.InsertOnSubmit(new Device_Endpoints
        {
            Endpoint_ID = 1, Device_ID = 7, Endpoint_Port = "port", Mode = "", Description = "desk",
            Endpoint_Gain = 0, Endpoint_Launch_Volume = null, DSP_Delay = 5, Notes = null
        });
        ctx.SubmitChanges();

        Device_Endpoints copy = DBQueryUtility.IQueryableToDeviceEndpoint(DBQueryUtility.m_getDeviceEndpointsBySSIDFunc(ctx, "sys-a", "port").ToList().AsQueryable());

        Assert.Equal(7, copy.Device_ID);
        Assert.Equal(5, copy.DSP_Delay);
        Assert.Equal("desk", copy.Description);
        Assert.Equal(0, copy.Endpoint_Gain);
        Assert.Equal(0, copy.Endpoint_Launch_Volume);
        Assert.Equal("", copy.Mode);
        Assert.Equal("", copy.Notes);
    }
}
