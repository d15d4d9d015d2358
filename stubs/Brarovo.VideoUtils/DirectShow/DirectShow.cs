// COM stand-in for the DirectShow interop types of Brarovo.VideoUtils.DirectShow (as in DirectShowLib):
// only the members WMEDevice calls. Methods return HRESULTs; there is no DirectShow here, so the COM objects
// are never created (WMEDevice fails before, at the system device enumerator).
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Brarovo.VideoUtils.DirectShow
{
    public enum PinDirection { Input, Output }

    public enum PinCategory { Unknown, Capture, Preview, AnalogVideoIn }

    public enum PhysicalConnectorType { Video_Tuner = 1, Video_Composite, Video_SVideo, Video_VideoDecoder = 0x1002 }

    public enum AnalogVideoStandard { None = 0, NTSC_M = 0x1, PAL_B = 0x10 }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PinInfo
    {
        public IBaseFilter filter;
        public PinDirection dir;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string name;
    }

    /// <summary>
    /// DirectShowLib declares this and the other interfaces here as COM interfaces with ComImport,
    /// Guid and InterfaceType attributes; without them no COM object can be cast to them.
    /// </summary>
    public interface IBaseFilter
    {
        int EnumPins(out IEnumPins enumPins);
    }

    public interface IEnumPins
    {
        int Next(int count, IPin[] pins, IntPtr fetched);
    }

    public interface IPin
    {
        int QueryPinInfo(ref PinInfo info);
    }

    public interface IKsPropertySet
    {
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter filter, string name);
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder graph);
        int FindInterface(DsGuid category, DsGuid type, IBaseFilter filter, Guid riid, ref object found);
    }

    public interface IAMCrossbar
    {
        int get_PinCounts(ref int outputPinCount, ref int inputPinCount);
        int get_CrossbarPinInfo(bool isInputPin, int pinIndex, ref int pinIndexRelated, ref PhysicalConnectorType physicalType);
        int get_IsRoutedTo(int outputPinIndex, ref int inputPinIndex);
        int Route(int outputPinIndex, int inputPinIndex);
    }

    public interface IAMAnalogVideoDecoder
    {
        int put_TVFormat(AnalogVideoStandard standard);
    }

    public interface ICreateDevEnum
    {
        int CreateClassEnumerator(Guid category, ref IEnumMoniker enumMoniker, int flags);
    }

    /// <summary>
    /// DirectShowLib makes this a ComImport class whose new creates the COM object; here new gives
    /// a plain empty object.
    /// </summary>
    public class CaptureGraphBuilder2
    {
    }

    public class FilterGraph
    {
    }

    public class DsGuid
    {
        private readonly Guid guid;

        public DsGuid(Guid guid)
        {
            this.guid = guid;
        }

        public override string ToString()
        {
            return guid.ToString();
        }
    }

    public static class FindDirection
    {
        public static readonly Guid UpstreamOnly = new Guid("ac798be0-98e3-11d1-b3f1-00aa003761c5");
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
        }
    }

    public static class DsUtils
    {
        public static PinCategory GetPinCategory(IPin pin)
        {
            throw new NotSupportedException("DirectShow is not available");
        }
    }

    public static class VideoInputDevice
    {
        public static string ReadFriendlyNameFromMoniker(IMoniker moniker)
        {
            string name;
            moniker.GetDisplayName(null, null, out name);
            return name;
        }
    }
}
