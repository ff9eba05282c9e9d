// Does the TwinCAT HMI Server's part: loads the extension, hands it one request a line of standard input,
// "<Mapping>" or "<Mapping> <JSON write value>", prints "<ErrorValue> <ReadValue>" and the command's
// ResultString, and shuts the extension down at the end of input.
using System;
using System.Text.Json.Nodes;

using TcHmiSrv;
using TcHmiSrv.Management;

var server = new Server(Console.Out);
server.Load(new ADSCommunicationExtension.ADSCommunicationExtension());

string line;
while ((line = Console.ReadLine()) != null)
{
    // Split at the first space only, so a JSON write value may itself contain spaces.
    var parts = line.Split(' ', 2);
    var command = new Command(parts[0]);
    if (parts.Length > 1)
        command.WriteValue = new Value(JsonNode.Parse(parts[1]));

    var error = server.Request(new CommandGroup { command });
    // TrimEnd drops the trailing space left when ResultString is null or empty.
    Console.WriteLine($"{error} {command.ReadValue?.ToString() ?? "null"} {command.ResultString}".TrimEnd());
}

server.Shutdown();
