// Stand-in for the listener base classes of Brarovo.VideoUtils: handler chain, parameters, temp upload clean-up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using log4net;

namespace Brarovo.VideoUtils
{
    public class ProcessedRequestResult
    {
        public static readonly ProcessedRequestResult Unprocessed = new ProcessedRequestResult(false);
        public static readonly ProcessedRequestResult ProcessedAndClose = new ProcessedRequestResult(true);

        private ProcessedRequestResult(bool closeStream)
        {
            CloseStream = closeStream;
        }

        public bool CloseStream { get; private set; }
    }

    public abstract class BaseListnerHandler
    {
        public abstract ProcessedRequestResult OnCommand(IServer sender, string httpMethod, string command, object context);

        /// <summary>Parses "a=b&amp;c=d" (URL-encoded values).</summary>
        protected static Dictionary<string, string> GetParams(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = pair.IndexOf('=');
                var name = WebUtility.UrlDecode(pos < 0 ? pair : pair.Substring(0, pos));
                result[name] = pos < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(pos + 1));
            }
            return result;
        }
    }

    public abstract class TcpBaseListner
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TcpBaseListner));
        private readonly List<BaseListnerHandler> handlers = new List<BaseListnerHandler>();

        public void AddHandler(BaseListnerHandler handler)
        {
            handlers.Add(handler);
        }

        protected ProcessedRequestResult ProcessCommand(IServer sender, string httpMethod, string uri, object context)
        {
            Log.InfoFormat("{0} {1}", httpMethod, uri);
            foreach (var handler in handlers)
            {
                var result = handler.OnCommand(sender, httpMethod, uri, context);
                if (result != ProcessedRequestResult.Unprocessed)
                    return result;
            }
            Log.Warn("Unknown command: " + uri);
            sender.SendString(context, "Unknown command", true);
            return ProcessedRequestResult.ProcessedAndClose;
        }

        /// <summary>Uploaded files are temporary copies: remove them after sending.</summary>
        protected void CheckDeleteUploadFile(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                    File.Delete(fileName);
            }
            catch (Exception e)
            {
                Log.Error("Failed delete " + fileName, e);
            }
        }
    }
}
