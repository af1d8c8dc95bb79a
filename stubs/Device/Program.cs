// The phone's start: LanviVio.Device [--server] [LINK]. With --server it first starts the backend
// stand-in on a free loopback port and points the app at it (and stops it when the phone quits).
// Then it starts the app, prints the screen, and runs one command per line from standard input.
using System;
using System.Linq;
using LanviVio.Device;
using LanviVio.Server;

var server = args.Contains("--server") ? await ShopServer.StartAsync() : null;
if (server != null)
{
    Environment.SetEnvironmentVariable("LANVIVIO_SERVICE_URL", server.ServiceUrl);
    Environment.SetEnvironmentVariable("LANVIVIO_WECHAT_API", server.WeChatApiUrl);
}
var output = Console.Out;
var phone = Launcher.Start(args.FirstOrDefault(a => a != "--server"));
output.Write(phone.Screen());
string line;
while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
{
    output.WriteLine("$ " + line);
    output.Write(phone.Do(line));
}
phone.Quit();
if (server != null)
    await server.StopAsync();
