/*
 * Tests PortWriterHelper.WriteToPort against serial and parallel ports played by SocatPrinter
 * devices, plus the code-page conversion in WideCharToBytes. Each device test starts socat with a
 * shell script that copies the first Job.Length bytes it receives into a .bin file and may then
 * reply. The test then writes through the port and checks Success or ErrMsg, the ResponseData and
 * the captured bytes. The port links and .bin files are created in the temporary working folder
 * that PortsCollection sets up and later deletes. Every test in the collection runs inside that
 * folder.
 */
using System;
using System.IO;
using System.Text;
using Brarovo.Data;
using Brarovo.Front.Localization.Resources;
using Xunit;

namespace Brarovo.CashServer.Devices.Printers.Tests
{
  /// <summary>The ports are named relative to the working folder (COM3, LPT1), so these tests run one at a
  /// time in a temporary working folder.</summary>
  [CollectionDefinition(Name)]
  public sealed class PortsCollection : ICollectionFixture<PortsCollection>, IDisposable
  {
    public const string Name = "ports";
    private readonly string previousDirectory = Environment.CurrentDirectory;
    /// <summary>
    /// A new Guid per fixture keeps the folder unique, so files from an earlier run cannot satisfy
    /// a test's capture check.
    /// </summary>
    private readonly string directory = Path.Combine(Path.GetTempPath(), "printers-" + Guid.NewGuid().ToString("N"));

    public PortsCollection()
    {
      Directory.CreateDirectory(directory);
      // Environment.CurrentDirectory is process-wide, so the relative port names (COM3, com3.bin)
      // resolve here until Dispose restores the previous folder.
      Environment.CurrentDirectory = directory;
    }

    public void Dispose()
    {
      Environment.CurrentDirectory = previousDirectory;
      // The recursive delete also removes the .bin captures and the port links that socat left
      // behind.
      Directory.Delete(directory, true);
    }
  }

  [Collection(PortsCollection.Name)]
  public class PortWriterHelperTests
  {
    private static readonly byte[] Job = { 0x1B, 0x40, 0x97, 0xA5, 0xAA, 0x0A };

    /// <summary>
    /// Only the string "HARDWARE" selects hardware flow control; any other value gives NONE. The
    /// baud rate is always 9600.
    /// </summary>
    private static PortWriterDriverSettings Port(string type, int number, string flowControl = "NONE")
    {
      return new PortWriterDriverSettings
      {
        PortType = type,
        PortNumber = number,
        BaudRate = 9600,
        FlowControl = flowControl == "HARDWARE" ? SerialPortFlowControl.HARDWARE : SerialPortFlowControl.NONE,
        JavaDriver = "EpsonTMU220Driver",
      };
    }

    [Theory]
    [InlineData(1, "NONE")]
    [InlineData(2, "HARDWARE")]
    public void SerialPrinterGetsTheJob(int number, string flowControl)
    {
      // head copies exactly Job.Length bytes into com{number}.bin, and cat keeps reading
      // afterwards so the device does not stop while data is still arriving.
      using (new SocatPrinter("COM" + number, $"head -c {Job.Length} >com{number}.bin; cat >/dev/null"))
      {
        var result = PortWriterHelper.WriteToPort(Port("COM", number, flowControl), Job, false, 0, 0);

        Assert.True(result.Success, result.ErrMsg);
        // Received polls for up to 100 × 50 ms until the capture file holds Job.Length bytes, then
        // returns the whole file.
        Assert.Equal(Job, SocatPrinter.Received($"com{number}.bin", Job.Length));
      }
    }

    [Fact]
    public void SerialPrinterReplyArrivingInPiecesComesBackWhole()
    {
      // The reply comes in two pieces 300 ms apart. The arguments true, 4, 3000 go with the
      // four-byte ABCD reply, and the test expects both pieces to be joined into one result.
      using (new SocatPrinter("COM3", $"head -c {Job.Length} >com3.bin; printf AB; sleep 0.3; printf CD; cat >/dev/null"))
      {
        var result = PortWriterHelper.WriteToPort(Port("COM", 3), Job, true, 4, 3000);

        Assert.True(result.Success, result.ErrMsg);
        Assert.Equal("ABCD", Encoding.ASCII.GetString(result.ResponseData));
        Assert.Equal(Job, SocatPrinter.Received("com3.bin", Job.Length));
      }
    }

    [Fact]
    public void LongSerialJobOutlastsTenSecondPrinterPause()
    {
      // The script reads nothing for 12 seconds, so writing the 1 << 20 = 1,048,576-byte job must
      // block for longer than ten seconds and still report success.
      using (new SocatPrinter("COM5", "sleep 12; cat >/dev/null"))
      {
        var result = PortWriterHelper.WriteToPort(Port("COM", 5), new byte[1 << 20], false, 0, 0);

        Assert.True(result.Success, result.ErrMsg);
      }
    }

    [Fact]
    public void ParallelPrinterGetsTheJobAndReplies()
    {
      using (new SocatPrinter("LPT1", $"head -c {Job.Length} >lpt1.bin; printf ST; cat >/dev/null"))
      {
        var result = PortWriterHelper.WriteToPort(Port("LPT", 1), Job, true, 2, 3000);

        Assert.True(result.Success, result.ErrMsg);
        Assert.Equal("ST", Encoding.ASCII.GetString(result.ResponseData));
        Assert.Equal(Job, SocatPrinter.Received("lpt1.bin", Job.Length));
      }
    }

    [Theory]
    [InlineData("COM", 4)]
    [InlineData("LPT", 4)]
    public void SilentPrinterGivesReadTimeout(string type, int number)
    {
      // The device reads the job but never answers, so waiting 300 ms for a two-byte reply is
      // expected to fail with the read-timeout message.
      using (new SocatPrinter(type + number, "cat >/dev/null"))
      {
        var result = PortWriterHelper.WriteToPort(Port(type, number), Job, true, 2, 300);

        Assert.False(result.Success);
        Assert.Equal(DevicesLocalResources.PortReadTimeoutOut, result.ErrMsg);
      }
    }

    [Theory]
    [InlineData("COM")]
    [InlineData("LPT")]
    public void MissingPortGivesPortOpenError(string type)
    {
      // No SocatPrinter creates COM9 or LPT9, so opening the port fails.
      var result = PortWriterHelper.WriteToPort(Port(type, 9), Job, false, 0, 0);

      Assert.False(result.Success);
      // The message is formatted with an empty detail argument and compared only as a prefix, so
      // the detail text that the real error carries is not checked.
      Assert.StartsWith(string.Format(DevicesLocalResources.PortOpenError, type + 9, ""), result.ErrMsg);
    }

    [Theory]
    [InlineData("Cp866", new byte[] { 0x97, 0xA5, 0xAA })]
    [InlineData("no-such-code-page", new byte[] { 0x3F, 0x3F, 0x3F })]
    public void TextIsEncodedForThePrinterCodePage(string codePage, byte[] expected)
    {
      // An unknown code page is expected to give one 0x3F byte per character instead of throwing.
      Assert.Equal(expected, PortWriterHelper.WideCharToBytes("Чек", codePage));
    }
  }
}
