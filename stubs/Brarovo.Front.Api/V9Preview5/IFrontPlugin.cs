// Stand-in for Brarovo.Front.Api.V9Preview5.IFrontPlugin of the Front plugin SDK: a plugin class built against API V9Preview5.
using System;

namespace Brarovo.Front.Api.V9Preview5
{
    public interface IFrontPlugin : IDisposable
    {
    }
}
