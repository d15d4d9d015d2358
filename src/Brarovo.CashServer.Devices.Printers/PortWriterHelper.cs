/*
 * Sends a byte buffer to a printer over a serial or parallel port and, if asked, reads a
 * fixed-length reply, turning the failures it recognizes into a failed PortWriterResult with a
 * localized message. WriteToPort picks the path from the port type. The serial path configures a
 * SerialPort and, with hardware handshaking, watches the handshake pins through an Rx observable
 * that cancels the write via a shared CancellationTokenSource; it may run a wake-up exchange, then
 * writes and reads through the SerialPortExtensions helpers. The parallel path opens the device
 * for overlapped Win32 I/O and waits on events with timeouts, cancelling and draining pending I/O
 * before it unpins its buffers. Each call opens and closes its own port, so calls share no state.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using log4net;
using Microsoft.Win32.SafeHandles;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.Serialization;
using Brarovo.Framework.Common.Text;
using Brarovo.Framework.Reactive;
using Brarovo.Framework.Windows;
using Brarovo.Front.Localization;
using Brarovo.Front.Localization.Resources;

namespace Brarovo.CashServer.Devices.Printers
{
  public sealed class PortWriterHelper
  {
    private static readonly ILog Log = LogFactory.Instance.GetLogger(typeof(PortWriterHelper));
    /// <summary>
    /// Millisecond values: the floor for estimated write timeouts, the longest allowed gap between
    /// handshake pin changes for normal drivers and for SlowPrinters drivers, and the fixed wait
    /// for a parallel-port write.
    /// </summary>
    private const int MinWriteTimeout = 10000;
    private const int PinChangeTimeoutNormal = 10000;
    private const int PinChangeTimeoutSlow = 60000;
    private const int ParallelPortWriteTimeout = 120000;
    /// <summary>
    /// How long the pins may stay silent before their current level is checked; the timer starts at
    /// subscription, which happens before the port is opened.
    /// </summary>
    private static readonly TimeSpan PinInitTimeout = TimeSpan.FromMilliseconds(2500);

    /// <summary>
    /// Wake-up exchange settings: number of attempts, the write timeout used for the request, the
    /// inclusive range of status bytes accepted as ready, and the interval used both as the reply
    /// wait and as the pause between attempts.
    /// </summary>
    private const int StarSmWakeUpAttempsNumber = 10;
    private const int StarSmWakeUpResponseTimeout = 500;
    private const byte StarSmStatusOkMin = 48;
    private const byte StarSmStatusOkMax = 55;
    private static readonly TimeSpan StarSmWakeUpRetryInverval = TimeSpan.FromMilliseconds(500);
    private static readonly byte[] StarSmWakeUpRequest = {16, 4, 4};

    private const string PortTypeCom = "COM";
    private const string PortTypeLpt = "LPT";

    /// <summary>
    /// Drivers that get PinChangeTimeoutSlow; WriteToSerialPort matches them by exact,
    /// case-sensitive name through Array.IndexOf.
    /// </summary>
    private static readonly string[] SlowPrinters =
    {
      "SP298Driver",
      "EpsonTMU295Driver",
      "EpsonTMU220Driver",
    };
    /// <summary>
    /// HARDWARE maps to RTS/CTS handshaking and NONE to no handshaking; any other value throws.
    /// </summary>
    private static Handshake GetHandshake(SerialPortFlowControl serialPortFlowControl)
    {
      switch (serialPortFlowControl._Value)
      {
        case "NONE":
          return Handshake.None;
        case "HARDWARE":
          return Handshake.RequestToSend;
      }

      throw new InvalidOperationException("Undefined enum constant:" + serialPortFlowControl._Value);
    }

    /// <summary>
    /// Milliseconds needed to send size bytes at 8 bits each, doubled for margin, with the rate
    /// capped at 19200 and the result floored at MinWriteTimeout. For 24000 bytes at 9600 baud:
    /// 2*24000*8*1000/9600 = 40000 ms; for 2400 bytes the 4000 ms result is raised to 10000. The 2L
    /// keeps the product in long so large buffers do not overflow int.
    /// </summary>
    private static int EstimateWriteTimeout(int size, int baudRate)
    {
      return (int)Math.Max(MinWriteTimeout, 2L * size * 8 * 1000 / Math.Min(19200, baudRate));
    }

    /// <summary>
    /// Runs the wake-up exchange for the single driver name checked here, blocking on First until
    /// an accepted status arrives or an exception ends the retries. The exchange sets its own short
    /// WriteTimeout, so the previous value is saved and restored for the data write that follows;
    /// if the exchange throws, the restore is skipped and the exception goes to the caller's catch.
    /// </summary>
    private static void PrepareSerialDevice(SerialPort port, DeviceSettings settings, CancellationToken token)
    {
      if (settings.JavaDriver == "SMxxxDriver")
      {
        var writeTimeout = port.WriteTimeout;
        // ReSharper disable once AccessToDisposedClosure
        var status = GetStarSmWakeupStatusObservable(port, token).First();
        port.WriteTimeout = writeTimeout;
        Log.Info($"Device waked up with status {status}");
      }
    }

    /// <summary>
    /// Opens the COM port, writes data and, when waitResponse is set, reads exactly minLength
    /// bytes, with each read waiting at most timeout ms. The disposer owns both the port and the
    /// pin-watch subscription, so leaving the using block closes the port and detaches the
    /// PinChanged handler on every return or throw.
    /// </summary>
    private static PortWriterResult WriteToSerialPort(PortWriterDriverSettings settings, byte[] data, bool waitResponse, uint minLength, uint timeout)
    {
      Log.Info($"WriteToSerialPort: baudRate={settings.BaudRate}, handshake={settings.FlowControl._Value}");
      var cts = new CancellationTokenSource();
      // Holds the first error raised by the pin watcher on another thread; the catch block prefers
      // it over whatever exception the cancelled write surfaced.
      Exception asyncException = null;
      var port = new SerialPort();
      // Set once the write finishes, so a later timeout or I/O error is reported as a read failure
      // rather than a write failure.
      var isWriteSucceeded = false;
      using (var disposer = new CompositeDisposable(port))
      {
        try
        {
          var writeTimeout = EstimateWriteTimeout(data.Length, settings.BaudRate);
          port.PortName = settings.PortType + settings.PortNumber;
          port.BaudRate = settings.BaudRate;
          port.Handshake = GetHandshake(settings.FlowControl);

          // In this branch WriteTimeout keeps its default, and the pin watcher bounds the wait
          // instead. The allowed gap between pin changes is the estimated write time, but at least
          // 10 s, or at least 60 s for slow drivers.
          if (port.Handshake == Handshake.RequestToSend)
          {
            var isSlowDriver = Array.IndexOf(SlowPrinters, settings.JavaDriver) > -1;
            var pinChangeTimeout = TimeSpan.FromMilliseconds(Math.Max(writeTimeout, isSlowDriver ? PinChangeTimeoutSlow : PinChangeTimeoutNormal));
            // The observable never yields values; its first error is kept, logged and turned into
            // a cancel, which runs the DiscardOutBuffer registered by the Write extension.
            disposer.Add(GetFlowControlErrorObservable(port, PinInitTimeout, pinChangeTimeout).Subscribe(_ => { },
              exception =>
              {
                Interlocked.CompareExchange(ref asyncException, exception, null);
                Log.Info("Cancelling write operation with error: " + asyncException.Message);
                cts.Cancel();
              }));
            Log.Debug($"Pin change timeout: {pinChangeTimeout.TotalMilliseconds}");
          }
          else
            port.WriteTimeout = writeTimeout;

          try
          {
            port.Open();
          }
          catch (Exception ex)
          {
            // Open failures of these three kinds become a PortOpenError result naming the port;
            // any other exception goes on to the outer catch.
            if (ex is UnauthorizedAccessException || ex is IOException || ex is ArgumentException)
            {
              Log.Error("Failed to open port " + port.PortName + " with error: " + ex.Message);
              return PortWriterResult.HandleErrorFormat(DevicesLocalResources.PortOpenError, port.PortName, ex.Message);
            }

            throw;
          }

          // The wake-up runs after Open and before the data write, and shares the token, so a
          // pin-watch cancellation also reaches its request write.
          PrepareSerialDevice(port, settings, cts.Token);

          port.Write(data, cts.Token);
          Log.Info($"WriteToSerialPort completed: {data.Length} bytes written");
          isWriteSucceeded = true;

          if (!waitResponse)
            return PortWriterResult.StatusOk;

          // The read is reached only after a successful write, so a TimeoutException from here is
          // reported as a read timeout.
          var responseData = port.Read(minLength, timeout);
          Log.Info($"WriteToSerialPort {responseData?.Length ?? 0} bytes read");
          return new PortWriterResult(true, "", responseData);
        }
        catch (Exception ex)
        {
          // Mapping: a BrarovoException (pins offline, device not ready) carries its own message;
          // TimeoutException, UnauthorizedAccessException and IOException get write or read
          // messages depending on isWriteSucceeded; anything else is rethrown.
          var e = asyncException ?? ex;
          if (e is BrarovoException)
          {
            Log.Error(e.Message);
            return PortWriterResult.HandleError(e.Message);
          }
          if (e is TimeoutException)
          {
            Log.Error("Write to port timed out");
            return PortWriterResult.HandleError(isWriteSucceeded ? DevicesLocalResources.PortReadTimeoutOut : DevicesLocalResources.PortWriteTimedOutError);
          }
          if (e is UnauthorizedAccessException || e is IOException)
          {
            Log.Error("Failed to write to port with error: " + e.Message);
            return PortWriterResult.HandleErrorFormat(
              isWriteSucceeded ? DevicesLocalResources.PortReadError : DevicesLocalResources.PortWriteError,
              e.Message);
          }
          throw;
        }
      }
    }

    /// <summary>
    /// Errors when the handshake pins look dead or stall, and produces no values otherwise. Amb
    /// races two sources and keeps whichever signals first. One is the pin-change stream, whose
    /// per-element Timeout starts only after the first CTS or DSR change and errors if the next
    /// change takes longer than pinChangeTimeout. The other is the init check. A pin change
    /// arriving first drops the init check; if pinInitTimeout passes first with neither DSR nor CTS
    /// held, DeviceOfflineError wins.
    /// </summary>
    private static IObservable<Unit> GetFlowControlErrorObservable(SerialPort port, TimeSpan pinInitTimeout, TimeSpan pinChangeTimeout)
    {
      // оповещаем об ошибке в случае, если за время pinInitTimeout пины не активны
      IObservable<Unit> pinInitTimeoutObservable = Observable.Never<Unit>()
        .Timeout(pinInitTimeout)
        .Catch<Unit, TimeoutException>(_ =>
        {
          Log.Debug("Checking init timeout");

          // Pins held active count as alive: returning Never keeps this source silent, so the
          // pin-change stream stays in the race.
          if(port.DsrHolding || port.CtsHolding)
          {
            return Observable.Never<Unit>();
          }
          
          Log.Debug("Pins are inactive");
          throw new BrarovoException(DevicesLocalResources.DeviceOfflineError);
        });

      // If after a pin change no next pin change happens within pinChangeTimeout - notify about error
      var pinChangeTimeoutObservable = Observable.Timer(pinChangeTimeout)
        .Do(_ => Log.Debug("Pin Change timeout!")).Select(_ => Unit.Default);
      // pinChangeTimeoutObservable is cold, so each pin change subscribes to a fresh Timer and
      // restarts the countdown; IgnoreElements leaves only the error for the subscriber.
      return Observable
        .Amb(Observable.FromEventPattern<SerialPinChangedEventHandler, SerialPinChangedEventArgs>(
          handler => port.PinChanged += handler,
          handler => port.PinChanged -= handler)
        .Where(args => args.EventArgs.EventType.In(SerialPinChange.CtsChanged, SerialPinChange.DsrChanged))
        .Do(args => Log.Debug($"Pin changed: {args.EventArgs.EventType}"))
        .Select(_ => Unit.Default)
        .Timeout(_ => pinChangeTimeoutObservable),
        pinInitTimeoutObservable)
        .IgnoreElements();
    }

    /// <summary>
    /// Yields the first byte the device sends, reading at most one byte per DataReceived event;
    /// events with nothing to read yield nothing. Silence longer than the retry interval becomes
    /// DeviceOfflineError.
    /// </summary>
    private static IObservable<byte> GetStarSmResponseObservable(SerialPort port)
    {
      return Observable.FromEventPattern<SerialDataReceivedEventHandler, SerialDataReceivedEventArgs>(
          handler => port.DataReceived += handler,
          handler => port.DataReceived -= handler)
        .SelectMany(_ => port.ReadExistingByte())
        .FirstAsync()
        .Do(value => Log.Info($"status received: {value}"))
        .Timeout(StarSmWakeUpRetryInverval)
        .Catch<byte, TimeoutException>(_ =>
        {
          throw new BrarovoException(DevicesLocalResources.DeviceOfflineError);
        });
    }

    /// <summary>
    /// Sends the wake-up request and yields the first accepted status byte. The Using resource
    /// factory connects a Replay(1) listener before writing, so a reply arriving during or right
    /// after the write is buffered for the subscriber rather than lost. Each retry resubscribes to
    /// Using, which builds a new listener and sends the request again; disposing the resource
    /// detaches the previous attempt's DataReceived handler.
    /// </summary>
    private static IObservable<byte> GetStarSmWakeupStatusObservable(SerialPort port, CancellationToken token)
    {
      IConnectableObservable<byte> starSmWakeupStatusObservable = null;
      return Observable.Using(() =>
      {
        starSmWakeupStatusObservable = GetStarSmResponseObservable(port).Replay(1);
        var disposable = starSmWakeupStatusObservable.Connect();
        try
        {
          Log.Info("Writing wakeup request..");
          port.WriteTimeout = StarSmWakeUpResponseTimeout;
          port.Write(StarSmWakeUpRequest, token);
        }
        catch (Exception e)
        {
          // A failed request write disconnects the listener before the exception passes on to the
          // retry.
          disposable.Dispose();
          Log.Error("Failed to write WakeUp Request: " + e.Message);
          throw;
        }
        return disposable;
      }, _ => starSmWakeupStatusObservable)
        .Do(status =>
        {
          // Statuses outside 48..55 throw DeviceNotReadyError, which reaches RetryWithDelay like
          // any other error, together with the attempt count, delay and token passed below.
          if (status < StarSmStatusOkMin || status > StarSmStatusOkMax)
          {
            Log.Warn($"Device not ready, status: {status}");
            throw new BrarovoException(DevicesLocalResources.DeviceNotReadyError);
          }
        })
        .RetryWithDelay<byte, Exception>(StarSmWakeUpAttempsNumber, StarSmWakeUpRetryInverval, token)
        .FirstAsync();
    }

    /// <summary>
    /// Writes through the Win32 device path for the LPT port, opened for overlapped I/O, then
    /// optionally reads up to minLength bytes. Each operation completes on its own manual-reset
    /// event; the write wait is bounded by ParallelPortWriteTimeout ms and the read wait by timeout
    /// ms.
    /// </summary>
    private static PortWriterResult WriteToParallelPort(PortWriterDriverSettings settings, byte[] data, bool waitResponse, uint minLength, uint timeout)
    {
      var portName = settings.PortType + settings.PortNumber;
      var portFilename = "\\\\.\\" + portName;

      using (var hPort = WinApi.CreateFile(
        portFilename,
        FileAccess.ReadWrite,
        FileShare.None,
        IntPtr.Zero,
        FileMode.Open,
        WinApi.FILE_FLAG_OVERLAPPED,
        IntPtr.Zero))
      {
        // These flags mark a timed-out or failed wait, so the finally block cancels the operation
        // before the buffers are released.
        var isConnectionBroken = false;
        var isResponseBroken = false;
        if (hPort.IsInvalid)
        {
          Log.Error($"Failed to open port with error: ({Marshal.GetLastWin32Error()}) {WinApi.GetLastErrorMessage()}");
          return PortWriterResult.HandleErrorFormat(DevicesLocalResources.PortOpenError, portName, WinApi.GetLastErrorMessage());
        }

        var writeOverlapped = new NativeOverlapped();
        var readOverlapped = new NativeOverlapped();
        var isReadPending = false;
        var responseData = new byte[minLength];
        // Both buffers stay pinned for the whole call because a pending operation keeps using them
        // after WriteFile or ReadFile returns.
        var hData = GCHandle.Alloc(data, GCHandleType.Pinned);
        var hResponseData = GCHandle.Alloc(responseData, GCHandleType.Pinned);
        try
        {
          writeOverlapped = new NativeOverlapped { EventHandle = WinApi.CreateEvent(IntPtr.Zero, true, false, null) };
          if (writeOverlapped.EventHandle == IntPtr.Zero)
          {
            Log.Error($"Failed to create event with error: ({Marshal.GetLastWin32Error()}) {WinApi.GetLastErrorMessage()}");
            return PortWriterResult.HandleErrorFormat(DevicesLocalResources.PortInitError, WinApi.GetLastErrorMessage());
          }

          uint bytes = 0;
          // A true return means the write finished synchronously and bytes is already filled;
          // false with ERROR_IO_PENDING means it completes in the background and signals the
          // event.
          if (!WinApi.WriteFile(hPort, data, (uint)data.Length, ref bytes, ref writeOverlapped))
          {
            if (Marshal.GetLastWin32Error() != WinApi.ERROR_IO_PENDING)
            {
              Log.Error($"Failed to write to port with error: ({Marshal.GetLastWin32Error()}) {WinApi.GetLastErrorMessage()}");
              return PortWriterResult.HandleErrorFormat(DevicesLocalResources.PortWriteError, WinApi.GetLastErrorMessage());
            }

            var result = WinApi.WaitForSingleObject(writeOverlapped.EventHandle, ParallelPortWriteTimeout);
            if (result != WinApi.WAIT_OBJECT_0)
            {
              if (result == WinApi.WAIT_TIMEOUT)
              {
                isConnectionBroken = true;
                Log.Error("Write to port timed out");
                return PortWriterResult.HandleError(DevicesLocalResources.PortWriteTimedOutError);
              }

              isConnectionBroken = true;
              Log.Error($"Unknown write error: ({Marshal.GetLastWin32Error()}) {WinApi.GetLastErrorMessage()}");
              return PortWriterResult.HandleErrorFormat(DevicesLocalResources.PortWriteError, WinApi.GetLastErrorMessage());
            }

            // The wait flag is false because the event has already fired; bytes becomes the count
            // actually written.
            if (!WinApi.GetOverlappedResult(hPort, ref writeOverlapped, out bytes, false))
            {
              Log.Error($"Failed to write to port with error: ({Marshal.GetLastWin32Error()}) {WinApi.GetLastErrorMessage()}");
              return PortWriterResult.HandleErrorFormat(DevicesLocalResources.PortWriteError, WinApi.GetLastErrorMessage());
            }
          }

          Log.Info($"WriteToParallelPort() - bytes written: {bytes}");

          if (!waitResponse)
            return PortWriterResult.StatusOk;

          readOverlapped = new NativeOverlapped { EventHandle = WinApi.CreateEvent(IntPtr.Zero, true, false, null) };
          // isReadPending records whether a background read exists that must be drained after a
          // timeout.
          isReadPending = !WinApi.ReadFile(hPort, responseData, minLength, ref bytes, ref readOverlapped) && Marshal.GetLastWin32Error() == WinApi.ERROR_IO_PENDING;
          var res = WinApi.WaitForSingleObject(readOverlapped.EventHandle, timeout);
          if (res != WinApi.WAIT_OBJECT_0)
          {
            if (res == WinApi.WAIT_TIMEOUT)
            {
              isResponseBroken = true;
              Log.Error("WriteToParallelPort() - read timed out");
              return PortWriterResult.HandleErrorFormat(DevicesLocalResources.PortReadTimeoutOut);
            }
            
            isResponseBroken = true;
            Log.Error($"Unknown write error: ({Marshal.GetLastWin32Error()}) {WinApi.GetLastErrorMessage()}");
            return PortWriterResult.HandleErrorFormat(DevicesLocalResources.PortReadError, WinApi.GetLastErrorMessage());
          }

          if (!WinApi.GetOverlappedResult(hPort, ref readOverlapped, out bytes, false))
          {
            Log.Error($"Failed to read from port with error: ({Marshal.GetLastWin32Error()}) {WinApi.GetLastErrorMessage()}");
            return PortWriterResult.HandleErrorFormat(DevicesLocalResources.PortReadError, WinApi.GetLastErrorMessage());
          }

          // The reply is cut to the bytes actually read: with minLength 8 and 5 bytes transferred,
          // 5 bytes are returned.
          return new PortWriterResult(true, "", responseData.Take((int)bytes).ToArray());
        }
        finally
        {
          // This block also runs on every early return. Cancelled operations are waited out before
          // the event handles are closed and the buffers unpinned.
          if (isConnectionBroken || isResponseBroken)
            WinApi.CancelIo(hPort);
          // a cancelled I/O still writes to its overlapped and buffer until it completes
          if (isConnectionBroken)
            WinApi.GetOverlappedResult(hPort, ref writeOverlapped, out _, true);
          if (isResponseBroken && isReadPending)
            WinApi.GetOverlappedResult(hPort, ref readOverlapped, out _, true);
          WinApi.CloseHandle(writeOverlapped.EventHandle);
          WinApi.CloseHandle(readOverlapped.EventHandle);
          hData.Free();
          hResponseData.Free();
        }
      }
    }

    /// <summary>
    /// PortType must equal COM or LPT exactly (a case-sensitive switch), and it is joined with
    /// PortNumber to form the port name; COM with 3 gives COM3. Any other type throws
    /// InvalidOperationException.
    /// </summary>
    public static PortWriterResult WriteToPort(PortWriterDriverSettings settings, byte[] data, bool waitResponse, uint minLength, uint timeout)
    {
      Log.Info($"WriteToPort: portName={settings.PortType}{settings.PortNumber}");
      switch (settings.PortType)
      {
        case PortTypeCom:
          return WriteToSerialPort(settings, data, waitResponse, minLength, timeout);
        case PortTypeLpt:
          return WriteToParallelPort(settings, data, waitResponse, minLength, timeout);
      }

      throw new InvalidOperationException("Unsupported port type: " + settings.PortType);
    }

    /// <summary>
    /// When EncodingsManager returns null for codePage, ASCII is used, which replaces characters it
    /// cannot encode with '?'.
    /// </summary>
    public static byte[] WideCharToBytes(string source, string codePage)
    {
      var enc = EncodingsManager.GetEncoding(codePage) ?? Encoding.ASCII;
      return enc.GetBytes(source);
    }
  }
}
