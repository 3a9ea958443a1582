using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// Starts the game as Unity would: loads the "bootstrap" scene and runs its frames in real time, printing the
/// game's log, until the game quits (or, with a number as argument, for that many frames).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
        BootstrapScene.Register();
        Engine.LoadScene(BootstrapScene.Name);
        var clock = Stopwatch.StartNew();
        for (int frame = 1; frame <= frames && !Engine.HasQuit; frame++)
        {
            Engine.Step();
            int ahead = (int)(frame * Engine.FixedStep * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
        if (!Engine.HasQuit)
        {
            Engine.SendApplicationQuit();
        }
    }
}
