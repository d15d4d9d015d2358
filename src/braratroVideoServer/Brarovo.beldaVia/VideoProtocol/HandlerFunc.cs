/*
 * Signature of a request handler taking parsed parameters, server and context.
 */
using System.Collections.Generic;
using Brarovo.VideoUtils;

namespace Brarovo.beldaVia.VideoProtocol
{
    internal delegate bool HandlerFunc(Dictionary<string, string> paramValues, IServer sender, object context);
}
