// Stand-in for the game's server: `dotnet run --project stubs/GameServer -- 8040` serves on 127.0.0.1:8040.
using System;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        var server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 8040);
        server.Start();
        Console.WriteLine("GameServer stand-in listening on " + server.BaseUrl);
        Thread.Sleep(Timeout.Infinite);
    }
}
