using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal
{
    /// <summary>
    /// The unit's terminal: a command is one line, "name arg1 arg2" ended by CR LF; the unit answers
    /// with lines ended by CR LF and closes every reply with a line holding only the prompt "&gt;".
    /// </summary>
    public partial class TerminalService : ITerminalService
    {
        private const int POLL_INTERVAL_MS = 10;

        [GeneratedRegex(@"(^|\n)>[ \t]*(\r?\n)?$")]
        private static partial Regex PromptPattern();

        public Task WriteCommand(SerialPort serialPort, ITerminalCommand command, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            serialPort.Write(string.Join(' ', [command.CommandName, .. command.Args]) + "\r\n");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads until the prompt line and returns the lines before it; waits until the token is
        /// cancelled if no prompt comes.
        /// </summary>
        public async Task<string> ReadCommandOutput(SerialPort serialPort, CancellationToken cancellationToken)
        {
            var output = new StringBuilder();
            while (true)
            {
                if (serialPort.BytesToRead > 0)
                {
                    output.Append(serialPort.ReadExisting());
                    Match prompt = PromptPattern().Match(output.ToString());
                    if (prompt.Success)
                        return output.ToString(0, prompt.Index + prompt.Groups[1].Length);
                }
                else
                {
                    await Task.Delay(POLL_INTERVAL_MS, cancellationToken);
                }
            }
        }
    }
}
