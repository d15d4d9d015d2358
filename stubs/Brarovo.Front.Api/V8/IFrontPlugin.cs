// Stand-in for Brarovo.Front.Api.V8.IFrontPlugin of the Front plugin SDK: a plugin class built against API V8.
using System;

namespace Brarovo.Front.Api.V8
{
    public interface IFrontPlugin : IDisposable
    {
    }
}
