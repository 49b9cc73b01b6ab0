/*
 * Runs TerminalCommandService against a PtyUnit pseudo-terminal that answers each written line.
 * Each test connects through Connect and sends commands with ProcessCommandAsync. It then checks
 * the parsed parameters or the exact text the unit received. The tests cover line framing, retries
 * after garbled or error replies, cancellation when the unit stays silent, and the cache answering
 * repeated command lines.
 */
using IXRORA.Terminal.Commands;
using IXRORA.Terminal.Factories;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Tests;

public class TerminalCommandServiceTests
{
    private static TerminalCommandService Connect(PtyUnit unit, ICacheManager cache)
    {
        var service = new TerminalCommandService(new SerialPortFactory(), new TerminalService(), cache);
        // Blocks until the port is open, because ProcessCommandAsync needs an open connection.
        service.OpenDeviceConnectionAsync(unit.PortName).Wait();
        return service;
    }

    [Fact]
    public async Task Command_IsWrittenAsOneLine_AndTheReplyUpToThePromptIsParsed()
    {
        using var unit = new PtyUnit(line => line == "swversion" ? "SW version : 17000.2.5.1" : "Done");
        using var service = Connect(unit, new TerminalCommandCacheManager());

        // The int argument counts retries: 0 means a single attempt.
        var parameters = await service.ProcessCommandAsync(new SwVersionCommand(), 0, new CancellationTokenSource(5000));
        await service.ProcessCommandAsync(new ModbusParaSetCommand([7, 1]), 0, new CancellationTokenSource(5000));

        // The product id comes from the first dotted field of the version, 17000 in "17000.2.5.1".
        Assert.Equal(17000, parameters.Single(p => p.Name == "General.Board.ProductIdBox").Value);
        // Arguments are joined by spaces, and each command ends with "\r\n".
        Assert.Equal("swversion\r\nmodbusparaset 7 1\r\n", unit.Received.ToString());
    }

    [Fact]
    public async Task GarbledReply_IsAskedAgain_UntilTheRetriesRunOut()
    {
        int calls = 0;
        // The first reply is garbled and the second is "Done", so one retry gives exactly two
        // lines sent.
        using var unit = new PtyUnit(_ => ++calls == 1 ? "#~garbled" : "Done");
        using var service = Connect(unit, new TerminalCommandCacheManager());

        await service.ProcessCommandAsync(new ModbusParaSetCommand([1, 0]), 1, new CancellationTokenSource(5000));
        Assert.Equal(2, calls);

        using var refusing = new PtyUnit(_ => "Error");
        using var refused = Connect(refusing, new TerminalCommandCacheManager());
        // Every reply is "Error", so two retries send three lines before InvalidOperationException
        // is thrown.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            refused.ProcessCommandAsync(new ModbusParaSetCommand([1, 0]), 2, new CancellationTokenSource(5000)));
        Assert.Equal(3, refusing.Received.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Length);
    }

    [Fact]
    public async Task SilentUnit_EndsWithOperationCanceled_CarryingTheCallersToken()
    {
        using var unit = new PtyUnit(_ => null);
        using var service = Connect(unit, new TerminalCommandCacheManager());
        using var cts = new CancellationTokenSource(300);

        // The unit never answers, so the 300 ms token ends the wait before any retry and only one
        // line is sent.
        var ex = await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.ProcessCommandAsync(new BoardInfoCommand(), 3, cts));

        // The exception must carry the caller's token, not a token created inside the service.
        Assert.Equal(cts.Token, ex.CancellationToken);
        Assert.Equal("boardinfo\r\n", unit.Received.ToString());
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 2)]
    public async Task Cache_AnswersARepeatedCommandLine_OnlyWhileEnabled(bool enabled, int linesSent)
    {
        using var unit = new PtyUnit(_ => "Remaining lifetime : 120");
        var cache = new TerminalCommandCacheManager();
        // The cache starts disabled, so it answers nothing until EnableCache is called.
        if (enabled) cache.EnableCache();
        using var service = Connect(unit, cache);

        for (int i = 0; i < 2; i++)
            Assert.Equal(120L, (await service.ProcessCommandAsync(new FilterInfoCommand(), 0, new CancellationTokenSource(5000))).Single().Value);

        // With the cache enabled, the second call is answered from the cache and only one line
        // reaches the unit; without it, two lines do.
        Assert.Equal(linesSent, unit.Received.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Length);
    }
}
