/*
 * Dials numbers on a telephone in the GameScene by calling TelephoneManager's private event
 * methods through reflection, then reads the dialog the game started. A known number starts its
 * own dialog and is saved to the phonebook. An unknown number with a working modem gets its lines
 * from a local phonetalk server run as a separate dotnet process, and gets a random dialog once
 * that server is gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

public class TelephoneTests : GameTest
{
    static Dialog CurrentDialog()
    {
        return (Dialog)typeof(DialogManager).GetField("_curDialog", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    /// <summary>Calls one of TelephoneManager's event methods, as the delegate it hands out would.</summary>
    static void Call(string method, params object[] args)
    {
        typeof(TelephoneManager).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
    }

    /// <summary>The game scene with a telephone in it, picked up and dialled through its panel.</summary>
    static GameHandler Dial(string number, bool modem)
    {
        Telephone phone = null;
        GameHandler h = Game(beforeActivate: (b, g) =>
        {
            g.ModemManager.IsWorking = modem;
            phone = b.Add<Telephone>();
        });
        TelephoneManager.ShowTelephoneUI(phone);
        // Each digit character becomes its integer, e.g. '4' - '0' = 4, passed as the pressed
        // number.
        foreach (char digit in number) Call("OnNumberPressed", digit - '0');
        Call("OnCallNumber");
        Run(3f);
        // A call through the modem waits for the server's answer, which comes in real time.
        Stopwatch wait = Stopwatch.StartNew();
        while (!Get<bool>(h, "_isDialog") && wait.Elapsed.TotalSeconds < 10) Run(0.1f);
        // If no dialog starts within ten real seconds, the handler is returned anyway and the
        // assertions fail.
        return h;
    }

    [Fact]
    public void DiallingAKnownNumberStartsItsDialogAndSavesItInThePhonebook()
    {
        GameHandler h = Dial("4626", false);

        Assert.Equal("Grandma Mila", Get<string>(h, "_dialogName"));
        Assert.Equal((int)DialogTypes.TELEPHONE_4626, CurrentDialog().type_id);
        Assert.True(DataManager.CheckIfPhonebookNumberFound(4));
        Assert.Contains("4", SavedFile("progress"));
    }

    [Fact]
    public void AnUnknownNumberGetsItsLinesFromThePhonetalkServerOrRandomLinesWhenItIsDown()
    {
        int port = FreePort();
        Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://stream.example:8082=http://127.0.0.1:" + port);
        using (Process server = StartServer(port))
        {
            GameHandler h = Dial("2468", true);
            Assert.Equal("Caller One", Get<string>(h, "_dialogName"));
            Assert.Equal("Hello.", CurrentDialog().lines[0].text);
            server.Kill();
            server.WaitForExit();
        }

        // Relaunch resets the game's statics but not the URL map variable, so the second dial
        // still targets the port whose server was just killed.
        Relaunch();
        GameHandler down = Dial("2468", true);
        Assert.Equal("...", Get<string>(down, "_dialogName"));
        Assert.Equal((int)DialogTypes.TELEPHONE_RANDOM, CurrentDialog().type_id);
    }

    static int FreePort()
    {
        // Port 0 lets the system pick a free loopback port, which is read back and released for
        // the server to bind.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Builds the phonetalk stand-in server (once) and starts it on the port, waiting until it answers.</summary>
    static Process StartServer(int port, [System.Runtime.CompilerServices.CallerFilePath] string here = "")
    {
        // CallerFilePath gives this source file's path; the phonetalk project is found from the
        // directory two levels above it.
        string root = Path.GetDirectoryName(Path.GetDirectoryName(here));
        string output = Path.Combine(Path.GetTempPath(), "phonetalk-test-build");
        string dll = Path.Combine(output, "phonetalk.dll");
        if (!File.Exists(dll))
        {
            Process build = Process.Start(new ProcessStartInfo("dotnet", "build \"" + Path.Combine(root, "stubs", "phonetalk") + "\" -o \"" + output + "\"") { RedirectStandardOutput = true });
            // The redirected output is read to its end before waiting, so a full pipe cannot block
            // the build.
            build.StandardOutput.ReadToEnd();
            build.WaitForExit();
        }
        Process server = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port) { RedirectStandardOutput = true });
        // The server's first output line is taken as the sign that it is listening.
        server.StandardOutput.ReadLine();
        return server;
    }
}
