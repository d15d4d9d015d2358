/*
 * Extension methods that add cancellation, exact-length reads and single-byte reads to SerialPort
 * for the printer writers. Cancelling the token during a write discards the output buffer. A
 * failed write discards it too, so unsent bytes do not reach the device later.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using Brarovo.Framework.Common;

namespace Brarovo.CashServer.Devices.Printers
{
  internal static class SerialPortExtensions
  {
    public static void Write(this SerialPort port, byte[] data, CancellationToken token)
    {
      token.ThrowIfCancellationRequested();
      using (token.Register(port.DiscardOutBuffer))
      {
        try
        {
          port.Write(data, 0, data.Length);
        }
        catch
        {
          port.DiscardOutBuffer();
          throw;
        }
      }
    }

    public static byte[] Read(this SerialPort port, uint minLength, uint timeout)
    {
      try
      {
        var responseData = new byte[minLength];
        port.ReadTimeout = (int) timeout;
        // SerialPort.Read can return fewer bytes than requested, so the loop reads into the
        // remaining slice until minLength bytes are in; a pause longer than ReadTimeout throws
        // TimeoutException.
        for (var n = 0; n < minLength; )
          n += port.Read(responseData, n, (int)minLength - n);
        return responseData;
      }
      finally
      {
        // Extra bytes beyond minLength, or partial data left by a timeout, are dropped so they do
        // not leak into the next exchange.
        port.DiscardInBuffer();
      }
    }

    /// <summary>
    /// Returns one byte, or none when the input buffer is empty, so SelectMany callers can treat an
    /// empty event as no value.
    /// </summary>
    public static IEnumerable<byte> ReadExistingByte(this SerialPort port)
    {
      if (port.BytesToRead <= 0)
      {
        return Enumerable.Empty<byte>();
      }
      var value = port.ReadByte();
      return value < 0 ? Enumerable.Empty<byte>() : new[] { (byte) value };
    }

    public static IDisposable WriteAndSubscribe(this SerialPort port, byte[] data, Action<byte[]> dataReceivedHandler, CancellationToken cancellationToken)
    {
      if (dataReceivedHandler == null)
      {
        throw new ArgumentNullException(nameof(dataReceivedHandler));
      }
      cancellationToken.ThrowIfCancellationRequested();
      // The handler is attached before the write so an immediate reply still reaches it. The
      // returned disposable detaches it, and a failed write detaches it before rethrowing.
      SerialDataReceivedEventHandler handler = (sender, args) =>
      {
        var inBuffer = new byte[port.BytesToRead];
        port.Read(inBuffer, 0, inBuffer.Length);
        dataReceivedHandler(inBuffer);
      };

      var disposable = Disposable.Create(() => { port.DataReceived -= handler; });

      using (cancellationToken.Register(port.DiscardOutBuffer))
      {
        port.DataReceived += handler;
        try
        {    
          port.Write(data, 0, data.Length);
        }
        catch
        {
          port.DiscardOutBuffer();
          disposable.Dispose();
          throw;
        }
      }

      return disposable;
    }
  }
}
