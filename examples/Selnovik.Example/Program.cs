// Uses the adapter's Context as a caller would: finds the attached units and runs a few commands
// on each. On Linux it runs against the stand-in units of stubs/hidapi.
using System;
using Selnovik.TeleshakeAcUsb.Adapter;

var context = new Context();
context.Setup();

Console.WriteLine($"{context.Devices.Count} unit(s), {context.CommandMap.Count} commands known.");

foreach (var device in context.Devices)
{
    Console.WriteLine($"Unit {device.ShortName} ({device.Name}) at {device.Path}");

    foreach (var (command, parameters) in new[] { ("RFV", ""), ("RAN", ""), ("RHV", ""), ("STT", "37.5"), ("RAT", "0"), ("RCS", ""), ("REC", "") })
    {
        var response = context.ExecuteCommand(device, command, parameters);
        Console.WriteLine($"  {command} {parameters,-5} => {context.MessageTransformationService.BeautifyResponse(response, true)}");
    }
}
