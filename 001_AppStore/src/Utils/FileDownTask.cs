using System;

namespace AppStore.Utils
{
    /// <summary>
    /// One file download with progress, pause and resume. Placeholder: the download lands with
    /// issue #7.
    /// </summary>
    public class FileDownTask
    {
        public delegate void DownloadComplete(string tag, string filePath);

        public delegate void DownloadProgress(string tag, long size, int precent, long peace);

        public string tag;

        public FileDownTask(string tag, string url, string path, DownloadComplete complete, DownloadProgress progress)
        {
            this.tag = tag;
        }

        public string GetTheTaskTag()
        {
            return tag;
        }

        public void DownloadFile(bool resume, bool progress)
        {
            throw new NotImplementedException("FileDownTask.DownloadFile: issue #7");
        }

        public void PauseDownload()
        {
            throw new NotImplementedException("FileDownTask.PauseDownload: issue #7");
        }

        public void DeleteDownload()
        {
            throw new NotImplementedException("FileDownTask.DeleteDownload: issue #7");
        }

        public bool IsRun()
        {
            throw new NotImplementedException("FileDownTask.IsRun: issue #7");
        }

        public void ResetTheDownInfo(string url, string path)
        {
            throw new NotImplementedException("FileDownTask.ResetTheDownInfo: issue #7");
        }

        public long SetFileSizeIf(long size)
        {
            throw new NotImplementedException("FileDownTask.SetFileSizeIf: issue #7");
        }

        public static bool CheckTaskAllDead()
        {
            throw new NotImplementedException("FileDownTask.CheckTaskAllDead: issue #7");
        }

        public static void AbortAllDownTask()
        {
            throw new NotImplementedException("FileDownTask.AbortAllDownTask: issue #7");
        }

        public static string GetTheTargetRealType(string url)
        {
            throw new NotImplementedException("FileDownTask.GetTheTargetRealType: issue #7");
        }

        public static string GetTheTargetRealName(string url)
        {
            throw new NotImplementedException("FileDownTask.GetTheTargetRealName: issue #7");
        }
    }
}
