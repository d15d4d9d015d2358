using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Brarovo.CashServer.Devices.Printers.Tests
{
  /// <summary>A printer on a pty named like a port (COM3, LPT1) in the working folder: socat runs a shell
  /// script as the device, which receives the job on its standard input and answers on its output.</summary>
  internal sealed class SocatPrinter : IDisposable
  {
    private readonly Process process;

    public SocatPrinter(string portName, string script)
    {
      // The pty is raw with echo off, so the job reaches the script unchanged and is not sent back
      // as a reply. link= creates the port name in the working folder.
      process = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={portName} \"SYSTEM:{script}\"")
      {
        UseShellExecute = false,
        WorkingDirectory = Environment.CurrentDirectory,
      });
      // Waits up to 100 × 50 ms = 5 s for socat to create the link.
      for (var i = 0; i < 100 && !File.Exists(portName); i++)
        Thread.Sleep(50);
      Assert.True(File.Exists(portName), "socat did not create " + portName);
    }

    /// <summary>Waits for the device script to have written <paramref name="length"/> bytes to the file.</summary>
    public static byte[] Received(string fileName, int length)
    {
      // Same 5 s bound. A short file is still returned so the assertion shows the difference, and
      // a missing file gives an empty array.
      for (var i = 0; i < 100 && (!File.Exists(fileName) || new FileInfo(fileName).Length < length); i++)
        Thread.Sleep(50);
      return File.Exists(fileName) ? File.ReadAllBytes(fileName) : new byte[0];
    }

    public void Dispose()
    {
      // SIGTERM, which socat passes on to the device script
      if (!process.HasExited)
        Process.Start("kill", process.Id.ToString()).WaitForExit();
      // Waits at most 5 s for socat to exit after the kill.
      process.WaitForExit(5000);
      process.Dispose();
    }
  }
}
