/*
 * Copies a list of files from StreamingAssets into a target folder, loading up to
 * MAX_COPYING_COUNT of them at once in coroutines. CopyStreamingAssetsFile starts one batch on the
 * shared instance and launches the first loads. Each finished load updates fileCopiedCount and
 * fileCopyingCount. Update starts more loads as slots free up and, once every file is counted,
 * clears isCopying and reports success. A save failure stops the whole batch and reports false,
 * and a new batch is refused while one is running.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using Fenleno.Utils;

namespace Fenleno.IO
{
    public class StreamingAssetFileCopyer : Singleton<StreamingAssetFileCopyer>
    {
        /// <summary>
        /// Receives true when a batch ends normally or the list was empty, and false when a batch
        /// is refused or a save fails.
        /// </summary>
        public delegate void CopyStreamingAssetsFileFinishDelegate(bool bSuc);

        private static readonly int MAX_COPYING_COUNT = 50;

        private string[] copyFileNames = null;
        private bool isCopying = false;
        private int fileCopiedCount = 0;
        private int fileIndex = 0;
        private int fileCopyingCount = 0;
        private long copyStartTimestamp = 0;
        private string copyTargetPath = null;

        private CopyStreamingAssetsFileFinishDelegate m_copyFinishDelegate;

        public static bool CopyStreamingAssetsFile(string[] fileNames, string targetPath,
            CopyStreamingAssetsFileFinishDelegate del)
        {
            return Instance.InternalCopyStreamingAssetsFile(fileNames, targetPath, del);
        }

        /// <summary>
        /// Counts finished files, including loads that ended with a www error, so it can be
        /// compared with the list length as progress.
        /// </summary>
        public int FileCopiedCount
        {
            get { return fileCopiedCount; }
        }

        void Update()
        {
            if (isCopying && this.copyFileNames != null)
            {
                if (fileCopyingCount < MAX_COPYING_COUNT && fileIndex < copyFileNames.Length)
                {
                    CopyNextFiles();
                }

                // Completion is detected here rather than in the coroutine, so the delegate runs
                // in the Update after the last file is counted.
                if (fileCopiedCount >= copyFileNames.Length)
                {
                    isCopying = false;
                    if (this.m_copyFinishDelegate != null)
                    {
                        this.m_copyFinishDelegate(true);
                    }

                    Debug.Log("[FileTool] Copy Finish! cost time:" + (TimeTool.GetTimestampMS() - copyStartTimestamp) +
                              "(ms)");
                }
            }
        }

        bool InternalCopyStreamingAssetsFile(string[] fileNames, string targetPath,
            CopyStreamingAssetsFileFinishDelegate del)
        {
            // A second request while busy is rejected with false and is not queued.
            if (isCopying)
            {
                Debug.LogError("[FileTool] CopyStreamingAssetsFile in progress, please call it latter");

                if (del != null)
                {
                    del(false);
                }

                return false;
            }

            if (fileNames != null && fileNames.Length > 0)
            {
                this.copyFileNames = fileNames;
                this.copyTargetPath = targetPath;
                this.m_copyFinishDelegate = del;
                this.isCopying = true;
                this.fileCopiedCount = 0;
                this.fileCopyingCount = 0;
                this.fileIndex = 0;
                this.copyStartTimestamp = TimeTool.GetTimestampMS();

                this.CopyNextFiles();
            }
            else
            {
                // An empty or null list reports success at once and leaves isCopying false.
                Debug.LogWarning("[FileTool] CopyStreamingAssetsFile, fileNames is null or empty");
                if (del != null)
                {
                    del(true);
                }
            }

            return true;
        }

        void CopyNextFiles()
        {
            if (!isCopying)
            {
                return;
            }

            if (copyFileNames == null || fileCopiedCount >= copyFileNames.Length || fileIndex >= copyFileNames.Length)
            {
                return;
            }

            // Fills free slots up to 50 loads. With 120 files the first call starts indexes 0 to
            // 49, and after three loads finish the next Update starts 50 to 52.
            while (fileCopyingCount < MAX_COPYING_COUNT)
            {
                fileCopyingCount++;
                StartCoroutine(InternalCopyStreamingAssetsFile(copyFileNames[fileIndex], copyTargetPath));
                fileIndex++;

                if (fileIndex >= copyFileNames.Length)
                {
                    break;
                }
            }
        }


        IEnumerator InternalCopyStreamingAssetsFile(string fileName, string targetPath)
        {
            string targetFilePathUrl = FileTool.GetStreamingAssetsPathUrl(fileName);
            var www = new WWW(targetFilePathUrl);
            // The load is awaited outside the try block because C# does not allow yield return
            // inside a try that has a catch.
            yield return www;
            try
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    // The file keeps its relative name under targetPath. A file that cannot be
                    // saved fails the batch below.
                    if (!FileTool.SaveDataToFile(www.bytes, Path.Combine(targetPath, fileName)))
                    {
                        throw new IOException("Can not save " + fileName);
                    }
                }
                else
                {
                    // A load error is only logged; the file still counts as copied, so the batch
                    // can still end with true.
                    Debug.LogError(www.error);
                }

                fileCopiedCount++;
                fileCopyingCount--;
            }
            catch (System.Exception e)
            {
                // The other copies of the failed batch stop here, so they neither report again nor
                // count toward a later batch.
                StopAllCoroutines();
                // fileCopiedCount and fileCopyingCount are left as they are here; the next batch
                // resets them before starting.
                isCopying = false;
                if (this.m_copyFinishDelegate != null)
                {
                    this.m_copyFinishDelegate(false);
                }

                Debug.LogError("[FileTool] CopyStreamingAssetsFile Error : " + e.Message);
            }
        }
    }
}
