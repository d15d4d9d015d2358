/*
 * Sends a buffer to a network printer over TCP and optionally reads a reply; any exception is
 * reported as a failed PortWriterResult carrying its message.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using log4net;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.Serialization;

namespace Brarovo.CashServer.Devices.Printers
{
  public sealed class TcpWriterHelper
  {
    private static readonly ILog Log = LogFactory.Instance.GetLogger(typeof(PortWriterHelper));

    /// <summary>
    /// Timings are in milliseconds: waitPriorSend is a pause after connecting, and waitWhileSend a
    /// pause after each chunk. Data goes out in chunks of at most 1024 bytes, so 2500 bytes are
    /// sent as 1024, 1024 and 452.
    /// </summary>
    public static PortWriterResult WriteToPort(string address, int tcpPortNumber, byte[] data, int waitPriorSend, int waitWhileSend, int responseLength, int timeout)
    {
      Log.Info($"WriteToPort: address={address}:{tcpPortNumber}");
      try
      {
        using (var client = new TcpClient())
        {
          client.Connect(address, tcpPortNumber);
          if (waitPriorSend > 0)
          {
            Thread.Sleep(waitPriorSend);
          }
          using (var networkStream = client.GetStream())
          {
            byte[] recv;
            int cntRecv; 
            var offset = 0;
            while (offset < data.Length)
            {
              var len = Math.Min(data.Length - offset, 1024);
              networkStream.Write(data, offset, len);
              offset += len;
              if (waitWhileSend > 0)
              {
                Thread.Sleep(waitWhileSend);
              }
            }
            // A responseLength of zero or less means no reply is expected.
            if (responseLength <= 0)
            {
              return new PortWriterResult(true);
            }
            recv = new byte[responseLength];
            networkStream.ReadTimeout = timeout;
            cntRecv = 0;
            // Reads until responseLength bytes arrive or the peer closes the stream (Read returns
            // 0), so the reply can be shorter than requested. A stall longer than timeout throws
            // and becomes a failed result.
            for (int n; cntRecv < recv.Length && (n = networkStream.Read(recv, cntRecv, recv.Length - cntRecv)) > 0; )
              cntRecv += n;
            return new PortWriterResult(true, "", recv.Take(cntRecv).ToArray());
          }
        }
      }
      catch(Exception ex)
      {
        return PortWriterResult.HandleError(ex.Message);
      }
    }
  }
}
