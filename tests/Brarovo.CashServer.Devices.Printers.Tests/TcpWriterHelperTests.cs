/*
 * Tests TcpWriterHelper.WriteToPort against a TcpListener on loopback that plays a network
 * printer. Port 0 lets the system pick a free port, which is read back from LocalEndpoint. A
 * background task accepts the single connection, reads the job and writes the reply. Each test
 * stops the listener in finally so the port is released even when an assertion fails.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Brarovo.CashServer.Devices.Printers.Tests
{
  public class TcpWriterHelperTests
  {
    [Fact]
    public async Task NetworkPrinterGetsTheJobAndReplies()
    {
      // Each byte is set to its index truncated to a byte (0..255, repeating), so a lost or
      // reordered chunk makes the final comparison fail.
      var job = new byte[3000];
      for (var i = 0; i < job.Length; i++)
        job[i] = (byte)i;
      var printer = new TcpListener(IPAddress.Loopback, 0);
      printer.Start();
      try
      {
        var received = Task.Run(() =>
        {
          using (var client = printer.AcceptTcpClient())
          using (var stream = client.GetStream())
          {
            var data = new byte[job.Length];
            // Read may return fewer bytes than requested, so the loop keeps reading until all 3000
            // bytes have arrived.
            for (var n = 0; n < data.Length; )
              n += stream.Read(data, n, data.Length - n);
            // The reply is sent only after the whole job has been read, so ST can only arrive
            // after the write is complete.
            stream.Write(Encoding.ASCII.GetBytes("ST"), 0, 2);
            return data;
          }
        });

        var result = TcpWriterHelper.WriteToPort("127.0.0.1", ((IPEndPoint)printer.LocalEndpoint).Port, job, 0, 0, 4, 3000);

        Assert.True(result.Success, result.ErrMsg);
        Assert.Equal("ST", Encoding.ASCII.GetString(result.ResponseData));
        Assert.Equal(job, await received);
      }
      finally
      {
        printer.Stop();
      }
    }

    [Fact]
    public void ReplyArrivingInPiecesComesBackWhole()
    {
      var printer = new TcpListener(IPAddress.Loopback, 0);
      printer.Start();
      try
      {
        // This task is not awaited; the test only inspects the reply that the helper assembles.
        Task.Run(() =>
        {
          using (var client = printer.AcceptTcpClient())
          using (var stream = client.GetStream())
          {
            // Reading one byte makes the reply wait for the one-byte job. The two halves then
            // arrive 300 ms apart before the connection closes.
            stream.ReadByte();
            stream.Write(Encoding.ASCII.GetBytes("AB"), 0, 2);
            Thread.Sleep(300);
            stream.Write(Encoding.ASCII.GetBytes("CD"), 0, 2);
          }
        });

        var result = TcpWriterHelper.WriteToPort("127.0.0.1", ((IPEndPoint)printer.LocalEndpoint).Port, new byte[] { 1 }, 0, 0, 4, 3000);

        Assert.True(result.Success, result.ErrMsg);
        Assert.Equal("ABCD", Encoding.ASCII.GetString(result.ResponseData));
      }
      finally
      {
        printer.Stop();
      }
    }

    [Fact]
    public void RefusedConnectionFails()
    {
      // Starting and then stopping a listener yields a port that nothing listens on, so the
      // connection is refused.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();

      var result = TcpWriterHelper.WriteToPort("127.0.0.1", port, new byte[] { 1 }, 0, 0, 0, 1000);

      Assert.False(result.Success);
      Assert.NotEmpty(result.ErrMsg);
    }
  }
}
