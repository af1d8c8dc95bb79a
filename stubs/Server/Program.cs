// Starts the backend stand-in (ShopServer) on loopback: --port N (0 or none: a free port), --seed FILE.
// Prints its address, then runs until standard input closes or the process is stopped.
using System;
using System.Threading.Tasks;
using LanviVio.Server;

var port = 0;
string seed = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    if (args[i] == "--seed") seed = args[i + 1];
}
var server = await ShopServer.StartAsync(port, seed);
Console.WriteLine($"LANVIVIO_SERVICE_URL={server.ServiceUrl}");
Console.WriteLine($"LANVIVIO_WECHAT_API={server.WeChatApiUrl}");
await Task.Run(() => { while (Console.In.ReadLine() != null) { } });
await server.StopAsync();
