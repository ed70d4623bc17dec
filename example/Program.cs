/*
 * Reads the crane mode from the first argument, then registers and loads the tower scene. A
 * background thread feeds console lines into a queue. Each frame the main loop takes at most one
 * line from it, runs a fixed step, and sleeps until that frame's scheduled time.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

using UnityEngine;
using VALRINIA.BlockTower;

// The host's part: builds the scene, runs 60 frames a second and turns typed lines into taps.
CraneMode mode = args.Length > 0 && args[0] == "Slide" ? CraneMode.Slide : CraneMode.Swing;

PlayerLoop.RegisterScene(TowerScene.Name, () => TowerScene.Build(mode));
PlayerLoop.LoadScene(TowerScene.Name);
Console.WriteLine("BlockTower, " + mode + " mode. Enter drops the block, r restarts, q quits.");

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
        lines.Add(line);
    // End of input counts as q, so closing the console's input stops the game loop.
    lines.Add("q");
}) { IsBackground = true }.Start();

const float frameTime = 1f / 60;
Stopwatch clock = Stopwatch.StartNew();

for (long frame = 1; ; frame++)
{
    bool tap = false;
    if (lines.TryTake(out string line))
    {
        if (line.Trim() == "q")
            break;
        // Any other line counts as a tap, including the empty line from a bare Enter.
        if (line.Trim() == "r")
            GameManager.instance.ResetGame();
        else
            tap = true;
    }

    PlayerLoop.RunFrame(frameTime, tap);

    // The wait is measured against the absolute schedule of frame times 1/60. A slow frame
    // therefore gets no sleep, and later frames catch up instead of drifting.
    TimeSpan wait = TimeSpan.FromSeconds(frame * frameTime) - clock.Elapsed;
    if (wait > TimeSpan.Zero)
        Thread.Sleep(wait);
}
