using System;
using System.Net;
using System.Text;
using AppStore.Utils;

namespace AppStore.NetWork
{
    /// <summary>
    /// Uploads a file (the avatar) to the store server with the signed headers and reports its URL.
    /// WebClient raises the completion on the thread that called Upload, so a UI caller gets its
    /// callback on the UI thread.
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

        /// <summary>
        /// Posts the file as multipart form data (the part is named after the file, so name and type are not
        /// sent).
        /// </summary>
        public void Upload(string path, string name, string type)
        {
            WebClient client = new WebClient();
            NetWorks.SetTheHeader(null, client);
            client.UploadFileCompleted += (sender, e) =>
            {
                client.Dispose();
                MessageRes<string> res = null;
                if (e.Error == null && !e.Cancelled)
                {
                    res = (MessageRes<string>)NetWorks.JsonToObject(Encoding.UTF8.GetString(e.Result), new MessageRes<string>());
                }
                if (res == null)
                {
                    Files.Log("上传文件异常=====>" + e.Error?.Message);
                    MessageUtils.ShowToast("网络或服务器异常");
                }
                else if (res.code == -201)
                {
                    MessageUtils.ShowErrTimeWindow();
                }
                else if (res.code != 0 || string.IsNullOrEmpty(res.data))
                {
                    MessageUtils.ShowToast(res.msg);
                }
                else
                {
                    completed?.Invoke(tag, res.data);
                }
            };
            client.UploadFileAsync(new Uri(NetWorks.BaseUrl + "/as-service/as1.0/app/upload/image"), "POST", path);
        }
    }
}
