using System;

namespace AppStore.NetWork
{
    /// <summary>
    /// Uploads a file (the avatar) and reports its URL. Placeholder: the upload lands with issue #6.
    /// </summary>
    public class UploadNet
    {
        public delegate void UploadFileCompleted(string tag, string url);

        private readonly string tag;

        private readonly UploadFileCompleted completed;

        public UploadNet(string tag, UploadFileCompleted completed)
        {
            this.tag = tag;
            this.completed = completed;
        }

        public void Upload(string path, string name, string type)
        {
            throw new NotImplementedException("UploadNet.Upload: issue #6");
        }
    }
}
