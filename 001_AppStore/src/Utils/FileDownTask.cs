/*
 * Downloads one URL into a ".tmp" file beside the target path on a background thread, resuming
 * with an HTTP Range request, retrying network faults and renaming the file once it is complete.
 * DownloadFile starts a run; PauseDownload and DeleteDownload cancel it through StopSource, and
 * the thread reports how it ended through the progress codes and then the complete callback. Every
 * running task sits in the static RunTaskList, which also serves as the lock, so CheckTaskAllDead
 * and AbortAllDownTask can act on all tasks. SetFileSizeIf may set FileSize in advance, and the
 * percent is computed from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace AppStore.Utils
{
    /// <summary>
    /// One file download on its own thread into path + ".tmp", renamed to path when complete.
    /// Progress: size >= 0 with percent and KB/s; -99 starting, -98 retrying, -77 paused, -100
    /// failure (percent -100).
    /// </summary>
    public class FileDownTask
    {
        public delegate void DownloadComplete(string tag, string filePath);

        public delegate void DownloadProgress(string tag, long size, int precent, long peace);

        /// <summary>
        /// One client is shared by every task. Its own timeout is turned off because each request
        /// carries a cancellation token that enforces READ_TIMEOUT.
        /// </summary>
        private static readonly HttpClient TheClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        /// <summary>
        /// Holds the tasks whose thread has not finished. It is the lock for starting a thread and
        /// for a finishing thread taking itself off the list.
        /// </summary>
        private static readonly List<FileDownTask> RunTaskList = new List<FileDownTask>();
        /// <summary>
        /// The number of retries after the first failure, so a run makes at most four attempts.
        /// </summary>
        private const int RETRY_COUNT = 3;
        /// <summary>
        /// Milliseconds. For HEAD and header probes this is the limit for the whole request. For a
        /// download it limits the wait for headers and for each read, because the timer restarts
        /// after every chunk.
        /// </summary>
        private const int READ_TIMEOUT = 30000;

        public string tag;
        private string url;
        private string path;
        private readonly DownloadComplete CompleteCallBack;
        private readonly DownloadProgress ProgressCallBack;
        private Thread DownThread;
        private CancellationTokenSource StopSource;
        /// <summary>
        /// Set on the caller's thread and read by the download thread once its loop ends, so it is
        /// volatile.
        /// </summary>
        private volatile bool DeleteFlag;
        /// <summary>
        /// Comes from SetFileSizeIf, from the response length or from the finished file. While it
        /// is 0 or less the percent stays 0.
        /// </summary>
        private long FileSize;
        /// <summary>
        /// The last percent reported. It reaches 100 only in FinishFile, which is how the end of a
        /// run tells a complete download from a paused one.
        /// </summary>
        private int Precent;

        public FileDownTask(string tag, string url, string path, DownloadComplete complete, DownloadProgress progress)
        {
            this.tag = tag;
            this.url = url;
            this.path = path;
            CompleteCallBack = complete;
            ProgressCallBack = progress;
        }

        public string GetTheTaskTag()
        {
            return tag;
        }

        /// <summary>
        /// Starts the download on its own thread and returns at once; resume goes on from the .tmp
        /// file left by a pause, progress reports progress to the callback.
        /// </summary>
        public void DownloadFile(bool resume, bool progress)
        {
            // The lock keeps two calls from both passing IsRun and starting two threads on the
            // same .tmp file.
            lock (RunTaskList)
            {
                // IsRun is already false for a thread that was asked to stop, so pause followed by
                // resume starts a new thread even while the old one is still closing.
                if (IsRun())
                    return;
                // A paused thread may still be closing its file: the new one waits for it.
                Thread previous = DownThread;
                // Each run gets its own token, so the old thread keeps seeing its cancelled token
                // after StopSource is replaced.
                StopSource = new CancellationTokenSource();
                CancellationToken token = StopSource.Token;
                DownThread = new Thread(() =>
                {
                    previous?.Join();
                    // The flag is cleared only after the Join, so the previous thread still sees a
                    // delete that was requested for it.
                    DeleteFlag = false;
                    RunDownload(resume, progress, token);
                })
                { Name = "FileDownTask=>" + tag, IsBackground = true };
                // A paused thread still closing keeps this task listed; it is listed once.
                if (!RunTaskList.Contains(this))
                    RunTaskList.Add(this);
                DownThread.Start();
            }
        }

        public void PauseDownload()
        {
            // Only requests the stop. The thread notices at its next read or retry wait, and then
            // reports -77 with the percent it had reached.
            StopSource?.Cancel();
        }

        public void DeleteDownload()
        {
            // The flag is set before Cancel so that the thread's end-of-run check is sure to see
            // it.
            DeleteFlag = true;
            StopSource?.Cancel();
            // A running thread deletes the .tmp file itself once it has closed it.
            if (DownThread?.IsAlive != true)
                DeleteTmp();
        }

        public bool IsRun()
        {
            // StopSource is set in the same locked step as DownThread, so it is never null when
            // DownThread is.
            return DownThread != null && DownThread.IsAlive && !StopSource.IsCancellationRequested;
        }

        /// <summary>
        /// The fields are read at each attempt, so a change during a run takes effect at the next
        /// retry or run.
        /// </summary>
        public void ResetTheDownInfo(string url, string path)
        {
            this.url = url;
            this.path = path;
        }

        /// <summary>
        /// Returns the known size, or when it is not known (0 or less) asks the server for it.
        /// </summary>
        public long SetFileSizeIf(long size)
        {
            // When the HEAD request fails or the response has no Content-Length, the value
            // returned stays 0 or less and FileSize keeps it.
            if (size <= 0)
            {
                try
                {
                    using (var response = TheClient.Send(new HttpRequestMessage(HttpMethod.Head, url), new CancellationTokenSource(READ_TIMEOUT).Token))
                    {
                        if (response.IsSuccessStatusCode)
                            size = response.Content.Headers.ContentLength ?? 0;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("SetFileSizeIf " + tag + " " + ex.Message);
                }
            }
            FileSize = size;
            return size;
        }

        public static bool CheckTaskAllDead()
        {
            lock (RunTaskList)
            {
                return RunTaskList.Count == 0;
            }
        }

        public static void AbortAllDownTask()
        {
            lock (RunTaskList)
            {
                foreach (var task in RunTaskList)
                    task.PauseDownload();
            }
        }

        /// <summary>The file's extension after redirects, "exe" when it has none.</summary>
        public static string GetTheTargetRealType(string url)
        {
            string name = (GetTheTargetRealName(url) ?? "").Split('?')[0];
            name = name.Substring(name.LastIndexOf('/') + 1);
            int index = name.LastIndexOf('.');
            return index < 0 || index == name.Length - 1 ? "exe" : name.Substring(index + 1);
        }

        /// <summary>
        /// The URL the download really comes from (after redirects), with the file name the server
        /// gives in Content-Disposition as its last segment; the URL itself when it cannot be asked.
        /// </summary>
        public static string GetTheTargetRealName(string url)
        {
            try
            {
                // Only the headers are read, so the body is not downloaded. After redirects,
                // RequestMessage holds the final request.
                using (var response = TheClient.Send(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead, new CancellationTokenSource(READ_TIMEOUT).Token))
                {
                    Uri real = response.RequestMessage.RequestUri;
                    // GetLeftPart drops the query and the fragment.
                    string realUrl = real.GetLeftPart(UriPartial.Path);
                    string name = response.Content.Headers.ContentDisposition?.FileNameStar ?? response.Content.Headers.ContentDisposition?.FileName;
                    if (!string.IsNullOrEmpty(name))
                        realUrl = realUrl.Substring(0, realUrl.LastIndexOf('/') + 1) + name.Trim('"');
                    return realUrl;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetTheTargetRealName " + ex.Message);
            }
            return url;
        }

        /// <summary>
        /// An exception from the callback is logged instead of ending the download thread. When
        /// progress is false, nothing is sent.
        /// </summary>
        private void SendProgress(bool progress, long size, int precent, long peace)
        {
            try
            {
                if (progress && ProgressCallBack != null)
                    ProgressCallBack(tag, size, precent, peace);
            }
            catch (Exception ex)
            {
                Console.WriteLine("FileDownTask progress " + tag + " " + ex);
            }
        }

        /// <summary>
        /// Deleting a file that does not exist is not an error. Any other error is ignored, so
        /// cleanup never stops a run from ending.
        /// </summary>
        private void DeleteTmp()
        {
            try
            {
                File.Delete(path + ".tmp");
            }
            catch { }
        }

        private void RunDownload(bool resume, bool progress, CancellationToken token)
        {
            int retry = 0;
            bool failed = false;
            Precent = 0;
            // A fresh start throws away any partial file. A resume keeps it, and its length
            // becomes the Range offset.
            if (!resume)
                DeleteTmp();
            SendProgress(progress, -99, 0, -100);
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A false result means the server refused the request with a client error.
                    // That is a failure with no retry.
                    failed = !DownloadOnce(path + ".tmp", progress, token);
                    break;
                }
                catch (Exception ex) when (!token.IsCancellationRequested && (ex is IOException || ex is HttpRequestException || ex is OperationCanceledException))
                {
                    Console.WriteLine("FileDownTask " + tag + " " + ex.Message);
                    // Failures one to three are retried. The fourth makes retry equal 4, which is
                    // greater than 3, and the run fails.
                    if (++retry > RETRY_COUNT)
                    {
                        failed = true;
                        break;
                    }
                    SendProgress(progress, -98, -100, -100);
                    // Waits 2 seconds before retrying, but a pause wakes it at once and ends the
                    // loop.
                    token.WaitHandle.WaitOne(2000);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("FileDownTask " + tag + " " + ex.Message);
                    // Any other error is a failure. A cancellation caught here counts as a pause,
                    // not as a failure.
                    failed = !token.IsCancellationRequested;
                    break;
                }
            }
            lock (RunTaskList)
            {
                // A thread that has been replaced by a newer run leaves the listing to that run.
                if (DownThread == Thread.CurrentThread)
                    RunTaskList.Remove(this);
            }
            // The order decides the report. A delete wins over a failure, a failure over a pause
            // (Precent below 100), and a pause over completion.
            if (DeleteFlag)
                DeleteTmp();
            else if (failed)
                SendProgress(progress, -100, -100, -100);
            else if (Precent < 100)
                SendProgress(progress, -77, Precent, -100);
            else
            {
                SendProgress(progress, FileSize, 100, 0);
                // The complete callback runs on the download thread, after the final progress
                // report.
                CompleteCallBack?.Invoke(tag, path);
            }
        }

        /// <summary>
        /// One request for the rest of the file; true when the file is complete and renamed,
        /// false when the server refuses it.
        /// </summary>
        private bool DownloadOnce(string tmp, bool progress, CancellationToken token)
        {
            // The resume offset is the length of the partial file.
            long done = File.Exists(tmp) ? new FileInfo(tmp).Length : 0;
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (done > 0)
                request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(done, null);
            using (var readSource = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                // The timer covers the wait for the response headers. After each chunk it starts
                // again.
                readSource.CancelAfter(READ_TIMEOUT);
                using (var response = TheClient.Send(request, HttpCompletionOption.ResponseHeadersRead, readSource.Token))
                {
                    // A 416 status means the server has no bytes past the offset. When the total
                    // it reports equals the offset, the partial file is already whole. Otherwise
                    // it is deleted, and the IOException leads to a retry from zero.
                    if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && done > 0)
                    {
                        if (done == response.Content.Headers.ContentRange?.Length)
                            return FinishFile(tmp, done);
                        File.Delete(tmp);
                        throw new IOException("the file on the server has changed");
                    }
                    // Server errors are thrown as HttpRequestException, so they are retried.
                    if ((int)response.StatusCode >= 500)
                        throw new HttpRequestException(response.StatusCode.ToString());
                    // Any other status that is not a success ends the run as failed, with no
                    // retry.
                    if (!response.IsSuccessStatusCode)
                        return false;
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                        done = 0;
                    // For example, an offset of 1000 and a Content-Length of 9000 give 10000.
                    // Without a length the total is done - 1, which is not greater than done, so
                    // FileSize is kept.
                    long total = done + (response.Content.Headers.ContentLength ?? -1);
                    if (total > done)
                        FileSize = total;
                    using (var input = response.Content.ReadAsStream(readSource.Token))
                    using (var output = new FileStream(tmp, done > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        byte[] buffer = new byte[65536];
                        long lastTicks = DateTime.Now.Ticks;
                        long lastDone = done;
                        int read;
                        // Waits synchronously on the async read so that the timeout token can end
                        // a read that is blocked.
                        while ((read = input.ReadAsync(buffer, 0, buffer.Length, readSource.Token).GetAwaiter().GetResult()) > 0)
                        {
                            readSource.CancelAfter(READ_TIMEOUT);
                            output.Write(buffer, 0, read);
                            done += read;
                            long ticks = DateTime.Now.Ticks;
                            // 5,000,000 ticks of 100 ns each is half a second, so progress is
                            // reported at most twice a second.
                            if (ticks - lastTicks >= 5000000L)
                            {
                                // Capped at 99 so that 100 appears only after the rename. For
                                // example, 5,000,000 of 10,000,000 bytes gives 50.
                                Precent = FileSize > 0 ? (int)Math.Min(done * 100 / FileSize, 99) : 0;
                                // Gives KB/s. For example, 1,048,576 bytes in 5,000,000 ticks
                                // gives 1,048,576 × 10,000,000 / 5,000,000 / 1024 = 2048.
                                SendProgress(progress, done, Precent, (done - lastDone) * 10000000L / (ticks - lastTicks) / 1024);
                                lastTicks = ticks;
                                lastDone = done;
                            }
                        }
                    }
                    // Keeps a paused run from renaming a partial file when a cancelled read has
                    // ended the stream.
                    token.ThrowIfCancellationRequested();
                    // A body that stops short is retried, and the retry resumes from the bytes
                    // already written.
                    if (FileSize > 0 && done < FileSize)
                        throw new IOException("connection closed at " + done + " of " + FileSize);
                    return FinishFile(tmp, done);
                }
            }
        }

        private bool FinishFile(string tmp, long done)
        {
            // Overwrites any file already at the target path.
            File.Move(tmp, path, true);
            FileSize = done;
            Precent = 100;
            return true;
        }
    }
}
