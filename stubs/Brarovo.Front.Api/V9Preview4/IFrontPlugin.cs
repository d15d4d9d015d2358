// Stand-in for Brarovo.Front.Api.V9Preview4.IFrontPlugin of the Front plugin SDK: a plugin class built against API V9Preview4.
using System;

namespace Brarovo.Front.Api.V9Preview4
{
    public interface IFrontPlugin : IDisposable
    {
    }
}
