namespace IXRORA.DeviceClient.Tests;
public class Scratch(UnitFixture unit) : IClassFixture<UnitFixture>
{
    [Fact]
    public async Task Modbus()
    {
        var client = await unit.Connect();
        var c = await client.UpdateSystemAsync("General", "Modbus", "Addr", 7L);
        Assert.Equal(7L, c.GetApiParameter("General.Modbus.Addr")?.Value);
    }
}
