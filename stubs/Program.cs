// `dotnet run --project stubs`: serves the SmartGate2 stand-in on a new pseudo-terminal, whose path it prints,
// until it is ended. The same device answers on the virtual CAN bus of the CANlib stand-in in this process.
using SmartGate2Stub;

var terminal = new PseudoTerminal(SmartGate2Device.Instance);
Console.WriteLine(terminal.Path);
Thread.Sleep(Timeout.Infinite);
