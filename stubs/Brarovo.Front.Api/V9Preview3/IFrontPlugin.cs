// Stand-in for Brarovo.Front.Api.V9Preview3.IFrontPlugin of the Front plugin SDK: a plugin class built against API V9Preview3.
using System;

namespace Brarovo.Front.Api.V9Preview3
{
    public interface IFrontPlugin : IDisposable
    {
    }
}
