// Stand-in for Brarovo.VideoUtils.IServer: the server side of the video protocol as the handlers see it.
namespace Brarovo.VideoUtils
{
    public interface IServer
    {
        void Init(int port);
        bool Start();
        void Stop();
        void SendString(object context, string str, bool error = false);
        void SendData(object context, byte[] buffer, string contentType, bool closeStream);
        void SaveBufferToFile(object context, string path);
        string ReadBuffer(object context);
        void UploadFile(object context, string fileName, bool deleteAfterUpload);
    }
}
