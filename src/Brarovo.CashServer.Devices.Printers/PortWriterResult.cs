/*
 * Outcome of a port or TCP write: a success flag, an error message (empty on success) and the
 * reply bytes. ResponseData is never null, because a missing reply becomes an empty array.
 * StatusOk is one shared instance for plain successful writes, and the HandleError helpers build
 * failures, HandleErrorFormat through string.Format.
 */
using Brarovo.Framework.Common.Serialization;

namespace Brarovo.CashServer.Devices.Printers
{
  public sealed class PortWriterResult
  {
    public static readonly PortWriterResult StatusOk = new PortWriterResult(true);
    public bool Success { get; private set; }
    public string ErrMsg { get; private set; }
    public byte[] ResponseData { get; private set; }
    public PortWriterResult(bool success, string errMsg = "", byte[] responseData = null)
    {
      Success = success;
      ErrMsg = errMsg;
      ResponseData = responseData ?? new byte[0];
    }

    public static PortWriterResult HandleError(string message)
    {
      return new PortWriterResult(false, message);
    }

    public static PortWriterResult HandleErrorFormat(string messageFormat, params object[] args)
    {
      return new PortWriterResult(false, string.Format(messageFormat, args));
    }
  }
}
