/*
 * Runs a second copy of this test assembly as a server process and joins it as a client over
 * loopback TCP. It checks three things: the server's settings replace the client's, local edits
 * then send nothing, and leaving the session restores the local values. A second test feeds a
 * settings package with a wrong count straight to ModConfig.ApplyFromServer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CookingPerks.Example;
using Xunit;

namespace CookingPerks.Tests;

public class ConfigSyncTests : GameTest
{
    [Fact]
    public void TheServersSettingsRuleTheClientUntilItLeaves()
    {
        // Binding port 0 lets the system pick a free port, and the listener is stopped so the
        // server process can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ZNet.m_port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The server's game folder is a fresh temporary folder whose config file sets
        // LevelsPerTier to 10, so its value differs from the client's.
        var dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "BepInEx/config"));
        File.WriteAllText(Path.Combine(dir, "BepInEx/config/com.cookingperks.valheim.cfg"), "[2 - Perks]\nLevelsPerTier = 10\n");
        var start = new ProcessStartInfo("dotnet", $"\"{typeof(Game).Assembly.Location}\" server {ZNet.m_port}")
            { WorkingDirectory = dir, RedirectStandardOutput = true };
        using var server = Process.Start(start);
        try
        {
            // Waits for the server's line starting with Hosting, so the connect in ZNet.Awake
            // finds a listener.
            while (server.StandardOutput.ReadLine() is { } line && !line.StartsWith("Hosting")) { }
            // As a client, ZNet.Awake connects to m_port at once and sends its peer info.
            ZNet.m_isServer = false;
            var net = Game.Spawn("_NetworkManager");
            net.AddComponent<ZNet>();
            // Until drives frames in real time for up to 10 seconds until the server's value shows
            // on the client.
            Assert.True(Game.Until(() => ModConfig.LevelsPerTier.Value == 10f, 10f));

            var rpc = ZNet.instance.GetPeers()[0].m_rpc;
            int sent = rpc.m_sentPackages;
            Set("CalorieBonusPerTier", 0.1);
            Set("CalorieBonusPerTier", 0.05);
            // Local edits while joined must send no call to the server.
            Assert.Equal(sent, rpc.m_sentPackages);

            // Destroy sends OnDestroy to ZNet, which closes the connection.
            UnityEngine.Object.Destroy(net);
            Assert.Equal(25f, ModConfig.LevelsPerTier.Value);
        }
        finally
        {
            server.Kill();
        }
    }

    [Fact]
    public void APackageWithAnotherCountOfSettingsIsRefusedWithTheWarning()
    {
        var pkg = new ZPackage();
        pkg.Write("9.9.9");
        pkg.Write(1);
        pkg.Write(10f);
        var output = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(output);
        // The package is rebuilt from its bytes because a written ZPackage stands at its end, and
        // the console is swapped because the log source writes there.
        ModConfig.ApplyFromServer(new ZPackage(pkg.GetArray()));
        Console.SetOut(stdout);
        Assert.Contains("[Warning:CookingPerks] Server runs CookingPerks 9.9.9 with 1 settings, client 1.2.0 has 15.", output.ToString());
        Assert.Equal(25f, ModConfig.LevelsPerTier.Value);
    }
}
