// Stand-in for Brarovo.Front.Api.V9.IFrontPlugin of the Front plugin SDK: a plugin class built against API V9.
using System;

namespace Brarovo.Front.Api.V9
{
    public interface IFrontPlugin : IDisposable
    {
    }
}
