// Stand-in for the camera driver contracts of Brarovo.VideoUtils (interfaces, events, arguments).
using System;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
    public interface ICameraDriver : IDisposable
    {
        double GetEncodingTime(string fileName);
        string StartSaveFile(string path, string fileName);
        void StopSaveFile();
        void Close();
        bool IsCameraStopped();
        event ErrorEventHandler ErrorEvent;
        event NewFileEventHandler NewFileEvent;
    }

    public interface IIPCamera : ICameraDriver
    {
        void Init(IPCameraSettings settings);
    }

    public interface IAnalogCamera : ICameraDriver
    {
        bool Init(VideoDriverSettings settings);
    }

    /// <summary>Camera-side services: reboot and clock.</summary>
    public interface ICameraUtils
    {
        string Restart();
        void SynchronizeTime(int accuracySec);
    }

    public class ErrorArg : EventArgs
    {
        public enum ErrorActionEnum { Nothing, Stop, WaitForRestart, Restart, ReStart = Restart }

        public ErrorArg(string description, ErrorActionEnum errorAction = ErrorActionEnum.Nothing)
        {
            Description = description;
            ErrorAction = errorAction;
        }

        public string Description { get; private set; }
        public ErrorActionEnum ErrorAction { get; private set; }
    }

    public delegate void ErrorEventHandler(Guid senderId, ErrorArg e);

    public class NewFileArg : EventArgs
    {
        public NewFileArg(string fileName)
        {
            FileName = fileName;
            StartTime = DateTime.Now;
        }

        public string FileName { get; private set; }
        public DateTime StartTime { get; private set; }
    }

    public delegate void NewFileEventHandler(Guid senderId, NewFileArg e);

    /// <summary>The D-Link DCS-2121 driver of the product; here only its type is tested against.</summary>
    public class DLink2121
    {
    }
}
