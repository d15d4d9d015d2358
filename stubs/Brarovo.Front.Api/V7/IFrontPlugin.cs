// Stand-in for Brarovo.Front.Api.V7.IFrontPlugin of the Front plugin SDK: a plugin class built against API V7.
using System;

namespace Brarovo.Front.Api.V7
{
    public interface IFrontPlugin : IDisposable
    {
    }
}
