/*
 * Static helpers for Unity file work: mapping between project paths and absolute paths, building
 * per-platform StreamingAssets URLs, listing, copying and clearing directories, zipping and
 * unzipping, hashing files and loading images. Reads go through TryGetFileBytes, which resolves a
 * name against persistentDataPath, dataPath and StreamingAssets in turn. GetFileBytes, UnZipFile,
 * the MD5 helpers and the image loaders all build on it. Several helpers turn backslashes into
 * forward slashes before comparing, so their comparisons line up with Unity's forward-slash paths.
 * No state is kept between calls beyond two read-only string constants.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace Fenleno.IO
{
   public class FileTool
   {
      /**
       * 资源目录的名称
       */
      public static readonly string ASSETS_FILE_NAME = "Assets";
      /// <summary>
      /// Used by GetFileName to trim one leading slash after a root prefix has been cut off.
      /// </summary>
      public static readonly string SEPARATOR = "/";

      #region 路径

      /// <summary>
      /// Maps a project path to disk. For "Assets/Textures/a.png" the leading "Assets" is cut to
      /// "/Textures/a.png" and appended to Application.dataPath, which already ends in the Assets
      /// folder. That gives ".../Assets/Textures/a.png". A path that does not start with "Assets"
      /// is appended as is, so it needs its own leading slash.
      /// </summary>
      public static string ConvertAssetPathToSystemPath(string assetPath)
      {
         if (assetPath.StartsWith(ASSETS_FILE_NAME))
         {
            assetPath = assetPath.Substring(ASSETS_FILE_NAME.Length);
         }
         return NormalizePath(Application.dataPath + assetPath);
      }

      public static string ConvertSystemPathToAssetPath(string sysPath)
      {
         // Both sides are normalized before the replace so a backslash path still matches
         // dataPath. The dataPath prefix becomes "Assets", e.g. "C:\proj\Assets\a.png" becomes
         // "Assets/a.png". A path outside dataPath comes back only normalized.
         return NormalizePath(sysPath).Replace(NormalizePath(Application.dataPath), ASSETS_FILE_NAME);
      }

      /**
       * 目录标准化， 统一用 / 
       */
      public static string NormalizePath(string path)
      {
         return path.Replace('\\', '/');
      }

      /**
       * 路径对后缀进行过滤
       */
      public static bool IsFileMatchFilterExtNames(string path, string[] filterExtNames)
      {
         // A null filter list accepts every file. An empty array accepts none, because the loop in
         // IsExtMatchFilterExtNames finds nothing to match.
         if (filterExtNames == null)
         {
            return true;
         }
         // The dot is removed, so "a.PNG" yields "PNG" to compare against entries like "png". A
         // file without an extension yields "".
         string ext = Path.GetExtension(path).Replace(".", "");
         return IsExtMatchFilterExtNames(ext, filterExtNames);
      }

      /**
       * 后缀对过滤名称的列表匹配，不区分大小写
       */
      public static bool IsExtMatchFilterExtNames(string ext, string[] filterExtNames)
      {
         // Both sides are lowered before comparing. Filter entries must be given without a leading
         // dot to match anything.
         ext = ext.ToLower();
         foreach (var e in filterExtNames)
         {
            if (e.ToLower() == ext)
            {
               return true;
            }
         }
         return false;
      }
      /**
      * 传绝对路径
      * 有些路径会带 \ ， 这种情况需要替换成/
      * 返回相对路径
      */
      public static string GetFileName(string filePath)
      {
         string name = filePath;
         // Each root is checked in turn, and everything up to and including its first occurrence
         // is cut. For example, persistentDataPath + "/cfg/a.json" becomes "/cfg/a.json", and the
         // check below trims it to "cfg/a.json". A path under neither root is returned as given,
         // minus one leading slash.
         string[] pathKeys = { Application.dataPath, Application.persistentDataPath };
         foreach (var p in pathKeys)
         {
            if (name.Contains(p))
            {
               name = name.Substring(name.IndexOf(p) + p.Length);
            }
         }
         if (name.StartsWith(FileTool.SEPARATOR))
         {
            name = name.Substring(FileTool.SEPARATOR.Length);
         }
         return name;
      }

      /**
       * 获取StreamingAssets路径Url。sAPU = streamingAssetsPathUrl
       */
      public static string GetStreamingAssetsPathUrl(string fileName)
      {
         string filePath = "";
         if (Application.platform == RuntimePlatform.Android)
         {
            filePath = "jar:file://" + Application.dataPath + "!/assets/" + fileName;
         }
         else if (Application.platform == RuntimePlatform.IPhonePlayer)
         {
            filePath = "file://" + Application.dataPath + "/Raw/" + fileName;
         }
         else
         {
            filePath = "file://" + Application.streamingAssetsPath + "/" + fileName;
         }
         return filePath;
      }

      /**
       * 判断path是否是读取StreamingAssets目录的地址
       */
      public static bool IsStreamingAssetsPath(string path)
      {
         // On Android only strings starting with "jar", such as the URL form from
         // GetStreamingAssetsPathUrl, return true. Every other platform tests for the plain
         // streamingAssetsPath prefix.
         switch (Application.platform)
         {
            case RuntimePlatform.Android:
               return path.StartsWith("jar");
            case RuntimePlatform.IPhonePlayer:
               return path.StartsWith(Application.streamingAssetsPath);
         }
         return path.StartsWith(Application.streamingAssetsPath);
      }
      #endregion

      #region 文件和路径操作

      /**
       * 列出指定目录符合过滤器的文件的绝对路径，递归获取子目录下的文件
       */
      public static string[] ListFiles(string dirPath, string[] filterExtNames)
      {
         List<string> outFilePaths = new List<string>();
         ListFiles(dirPath, filterExtNames, outFilePaths);
         return outFilePaths.ToArray();
      }

      /**
       * 列出指定目录符合过滤器的文件的绝对路径，递归获取子目录下的文件
       */
      public static void ListFiles(string dirPath, string[] filterExtNames, List<string> outList)
      {
         // Walks depth-first. A directory's matching files are added before recursing into its
         // subdirectories, and paths are stored absolute with forward slashes. Results are
         // appended to outList, so a reused list accumulates across calls. A missing start
         // directory throws instead of producing an empty list.
         DirectoryInfo dir = new DirectoryInfo(dirPath);
         if (!dir.Exists)
         {
            throw new System.Exception("ListFiles Exception, Directory not exists:" + dirPath);
         }
         FileInfo[] files = dir.GetFiles();
         for (int i = 0; i < files.Length; i++)
         {
            // The filter is applied to the file name only, never to directory names, so every
            // subdirectory is still searched.
            if (IsFileMatchFilterExtNames(files[i].Name, filterExtNames))
            {
               outList.Add(NormalizePath(files[i].FullName));
            }
         }
         DirectoryInfo[] childrendDirs = dir.GetDirectories();
         for (int i = 0; i < childrendDirs.Length; i++)
         {
            ListFiles(childrendDirs[i].FullName, filterExtNames, outList);
         }
      }

      /**
       * 递归创建目录，目录路径是基于assetPath的
       */
      public static bool CreateDirRecusrvelyByAssetPath(string assetPath)
      {
         // Returns true only when the directory had to be created; Directory.CreateDirectory also
         // creates any missing parents. An existing directory returns false and nothing changes.
         assetPath = NormalizePath(assetPath);
         string dirPath = ConvertAssetPathToSystemPath(assetPath);
         if (!Directory.Exists(dirPath))
         {
            Directory.CreateDirectory(dirPath);
            return true;
         }
         return false;
      }

      /**
       * 删除指定目录，连同该目录下所有内容一起删除
       */
      public static void CleanupDirectory(string dirPath)
      {
         // Deletes recursively. Any failure, such as a locked file, is only logged, so the
         // directory may be left partly deleted with no signal to the caller.
         try
         {
            if (Directory.Exists(dirPath))
            {
               Directory.Delete(dirPath, true);
            }
         }
         catch (System.Exception ex)
         {
            Debug.LogError(ex.Message);
         }
      }

      /**
       * 清空指定目录下的文件，排除.git  .svn目录（这两个目录存在才包含版本控制信息）
       */
      public static void CleanupDirectoryWithoutVCS(string dirPath)
      {
         // Removes only the top-level files and subdirectories of dirPath, keeping dirPath itself
         // and any direct child named .git or .svn. Such folders nested deeper are deleted along
         // with their parent. A missing directory does nothing, and the first failure stops the
         // whole pass and is logged.
         if (Directory.Exists(dirPath))
         {
            try
            {
               DirectoryInfo dir = new DirectoryInfo(dirPath);
               {
                  FileInfo[] files = dir.GetFiles();
                  for (int i = 0; i < files.Length; i++)
                  {
                     files[i].Delete();
                  }
               }
               {
                  DirectoryInfo[] dirs = dir.GetDirectories();
                  for (int i = 0; i < dirs.Length; i++)
                  {
                     DirectoryInfo item = dirs[i];
                     if (item.Name == ".git" || item.Name == ".svn")
                     {
                        continue;
                     }
                     item.Delete(true);
                  }
               }
            }
            catch (System.Exception ex)
            {
               Debug.LogError("ClearDirectory Exception:" + ex.Message + "\n" + ex.StackTrace);
            }
         }
      }

      /**
       * 拷贝目录，含子目录下的文件拷贝
       * 
       * 目标是子目录
       * 拷贝目录的目标，中间并不强制创建子目录
       */
      public static int CopyDirectory(string srcPath, string dstPath, bool isClearDst = false)
      {
         // Returns the number of files copied. The destination is created if missing and is
         // cleared (keeping .git and .svn) only when isClearDst is set; otherwise files absent
         // from the source stay in place. Errors are logged, and the count reached so far is
         // returned.
         int count = 0;
         try
         {
            if (Directory.Exists(srcPath))
            {
               if (Directory.Exists(dstPath))
               {
                  if (isClearDst)
                  {
                     CleanupDirectoryWithoutVCS(dstPath);
                  }
               }
               else
               {
                  Directory.CreateDirectory(dstPath);
               }
               string[] files = Directory.GetFiles(srcPath, "*", System.IO.SearchOption.AllDirectories);
               for (int i = 0; i < files.Length; i++)
               {
                  string file = files[i];
                  string ext = Path.GetExtension(file);
                  // Skips Unity .meta files and macOS .DS_Store files; Path.GetExtension returns
                  // the whole name ".DS_Store" for the latter.
                  if (ext == ".meta" || ext == ".DS_Store")
                  {
                     continue;
                  }
                  // srcPath must not end with a separator. For srcPath "/a/b" and file
                  // "/a/b/c/d.txt", the +1 skips the slash and leaves "c/d.txt".
                  string subPath = file.Substring(srcPath.Length + 1);
                  string dFile = Path.Combine(dstPath, subPath);
                  string dFileDirPath = Path.GetDirectoryName(dFile);
                  if (!Directory.Exists(dFileDirPath))
                  {
                     //创建子目录
                     Directory.CreateDirectory(dFileDirPath);
                  }
                  if (File.Exists(dFile))
                  {
                     // Clearing attributes first lets a read-only target be deleted. File.Copy
                     // without overwrite would throw on an existing file.
                     File.SetAttributes(dFile, FileAttributes.Normal);
                     File.Delete(dFile);
                  }

                  File.Copy(file, dFile);
                  count++;
               }
            }
         }
         catch (System.Exception ex)
         {
            Debug.LogError(ex);
         }
         return count;
      }

      /**
       * 获取文件字节数组
       * 先尝试从fileName同名的本地文件读取文件的二进制，如果不成功，尝试从Application.streamingAssetsPath获取指定文件名的二进制数组，再遇到不成功返回null
       */
      public static byte[] GetFileBytes(string filePath, bool isCopyStreamingAssetsToDownloadDir = true)
      {
         // Same lookup as TryGetFileBytes, but failure gives null instead of an empty array.
         if (TryGetFileBytes(filePath, out byte[] bytes, isCopyStreamingAssetsToDownloadDir))
         {
            return bytes;
         }
         return null;
      }
      /**
       * 尝试获取文件字节数组
       */
      public static bool TryGetFileBytes(string filePath, out byte[] bytes, bool isCopyStreamingAssetsToDownloadDir = true)
      {
         // Only the part after dataPath or persistentDataPath is kept. So an absolute path under
         // either root and a bare relative name both resolve against the three roots below.
         string fileName = GetFileName(filePath);
         string path = "";
         bool exists = false;
         if (!exists)
         {
            // The lookup order is persistentDataPath first, then dataPath, then
            // streamingAssetsPath. The first existing file wins.
            path = Path.Combine(Application.persistentDataPath, fileName);
            exists = File.Exists(path);
         }
         if (!exists)
         {
            path = Path.Combine(Application.dataPath, fileName);
            exists = File.Exists(path);
         }
         if (!exists)
         {
            path = Path.Combine(Application.streamingAssetsPath, fileName);
            exists = File.Exists(path);
         }

         if (exists)
         {
            bytes = File.ReadAllBytes(path);
            return true;
         }
         if (Application.platform == RuntimePlatform.Android)
         {
            path = GetStreamingAssetsPathUrl(fileName);
            try
            {
               WWW www = new WWW(path);
               // Spins until the request finishes, so the calling thread is blocked for the whole
               // download.
               do
               {
               } while (!www.isDone);
               byte[] utf8Bytes = new byte[] { };
               if (www.bytesDownloaded > 0)
               {
                  utf8Bytes = www.bytes;
               }
               // An empty download counts as failure, so a zero-length StreamingAssets file also
               // returns false.
               if (utf8Bytes.Length != 0)
               {
                  bytes = utf8Bytes;
                  return true;
               }
               bytes = new byte[0];
               return false;
            }
            catch (System.Exception ex)
            {
               Debug.LogError("[FileTool] TryGetFileBytes Error : " + ex.Message);
               bytes = new byte[0];
               return false;
            }

         }
         // Every false return sets bytes to an empty array, never null. Exceptions from
         // File.ReadAllBytes above are not caught.
         bytes = new byte[0];
         return false;
      }

      /**
       * 读取文件完整文本
       */
      public static string ReadFileText(string path)
      {
         // Throws if the file is missing. Text is decoded as UTF-8.
         return File.ReadAllText(path, Encoding.UTF8);
      }

      /**
       * 写文件完整文本
       */
      public static void WriteFileText(string path, string contents)
      {
         // Deleting and writing are separate try blocks, so a failed delete is logged and the
         // write is still tried. The parent directory is created when missing, and nothing is
         // reported to the caller.
         try
         {
            if (File.Exists(path))
            {
               File.Delete(path);
            }
         }
         catch (System.Exception ex)
         {
            Debug.LogError(ex);
         }
         try
         {
            string dirPath = Path.GetDirectoryName(path);
            if (!Directory.Exists(dirPath))
            {
               Directory.CreateDirectory(dirPath);
            }
            File.WriteAllText(path, contents, Encoding.UTF8);
         }
         catch (System.Exception ex)
         {
            Debug.LogError(ex);
         }
      }

      /// <summary>
      /// Same delete, create-parent, write sequence as WriteFileText but for bytes. Success returns
      /// true; any exception is logged and yields false.
      /// </summary>
      public static bool SaveDataToFile(byte[] data, string filePath)
      {
         try
         {
            FileInfo vsFileInfo = new FileInfo(filePath);
            if (vsFileInfo.Exists)
            {
               vsFileInfo.Delete();
            }
            string directoryPath = vsFileInfo.Directory.ToString();
            if (!Directory.Exists(directoryPath))
            {
               Directory.CreateDirectory(directoryPath);
            }
            File.WriteAllBytes(filePath, data);
            return true;
         }
         catch (System.Exception ex)
         {
            Debug.LogError(ex.Message);
         }
         return false;
      }
      #endregion

      #region 文件压缩和解压

      /**
       * 拷贝文件到指定目录
       * files 全部的文件绝对地址
       * dstPath 目标目录
       * srcPath 原目录，用于裁剪目标文件相对目标目录的路径
       */
      public static void CopyFiles(string[] files, string dstPath, string srcPath = null)
      {
         // srcPath is normalized to forward slashes with no trailing slash, so the prefix test
         // below compares like with like.
         if (srcPath != null)
         {
            srcPath = srcPath.Replace("\\", "/");
            if (srcPath.EndsWith("/"))
            {
               srcPath = srcPath.Substring(0, srcPath.Length - 1);
            }
         }

         for (int i = 0; i < files.Length; i++)
         {
            string file = files[i];
            string ext = Path.GetExtension(file);
            if (ext == ".meta" || ext == ".DS_Store")
            {
               continue;
            }
            string subPath;
            if (srcPath != null)
            {
               subPath = file.Replace("\\", "/");
               if (subPath.StartsWith(srcPath + "/"))
               {
                  subPath = file.Substring(srcPath.Length + 1);
               }
               else
               {
                  // A file outside srcPath goes to dstPath by its name, as without srcPath.
                  subPath = Path.GetFileName(file);
               }
            }
            else
            {
               subPath = Path.GetFileName(file);
            }

            string dFile = Path.Combine(dstPath, subPath);
            string dFileDirPath = Path.GetDirectoryName(dFile);
            if (!Directory.Exists(dFileDirPath))
            {
               Directory.CreateDirectory(dFileDirPath);
            }
            if (File.Exists(dFile))
            {
               File.SetAttributes(dFile, FileAttributes.Normal);
               File.Delete(dFile);
            }
            File.Copy(file, dFile);
         }
      }

      /**
       * 压缩空文件
       */
      public static void ZipEmpty(string entryName, string dstPath)
      {
         // Writes a new archive holding one empty entry named entryName. A failed delete of an old
         // archive is only logged, but FileMode.CreateNew then throws because the file still
         // exists.
         try
         {
            if (File.Exists(dstPath))
            {
               File.Delete(dstPath);
            }
         }
         catch (System.Exception ex)
         {
            UnityEngine.Debug.LogError(ex.StackTrace);
         }
         using (FileStream fileStream = new FileStream(dstPath, FileMode.CreateNew))
         {
            using (var zipArchive = new ZipArchive(fileStream, ZipArchiveMode.Update))
            {
               ZipArchiveEntry entry = zipArchive.CreateEntry(entryName);
               // A fixed timestamp keeps the entry date independent of when the archive was built.
               entry.LastWriteTime = DateTimeOffset.Parse("1980/01/01 00:00:00 +0:00");
               return;
            }
         }
      }

      /**
       * 压缩文件
       * files 被压缩的文件
       * dstPath 压缩文件存储的路径
       * srcPath 作为文件压缩后的相对路径
       * 
       * srcPath为null时，只保留压缩的文件名，无文件路径
       * 
       */
      public static void ZipFiles(string[] files, string dstPath, string srcPath = null)
      {
         // Each file is read fully into memory and written as a new entry. With srcPath, entry
         // names are what follows srcPath plus one separator, so every file must lie under srcPath
         // and srcPath must not end with a separator. Without srcPath only file names are kept, so
         // two files with the same name become two entries with the same name.
         try
         {
            if (File.Exists(dstPath))
            {
               File.Delete(dstPath);
            }
         }
         catch (System.Exception ex)
         {
            Debug.LogError(ex.StackTrace);
         }
         using (FileStream fileStream = new FileStream(dstPath, FileMode.CreateNew))
         {
            using (ZipArchive zipStorer = new ZipArchive(fileStream, ZipArchiveMode.Update))
            {
               for (int i = 0; i < files.Length; i++)
               {
                  string fPath = files[i];
                  byte[] fdata = File.ReadAllBytes(fPath);
                  string entryName = srcPath != null
                     ? fPath.Substring(srcPath.Length + 1)
                     : Path.GetFileName(fPath);
                  var entry = zipStorer.CreateEntry(entryName);
                  entry.LastWriteTime = DateTimeOffset.Parse("1980/01/01 00:00:00 +0:00");
                  using (BinaryWriter writer = new BinaryWriter(entry.Open()))
                  {
                     writer.Write(fdata);
                  }
               }
            }
         }
      }

      /**
       * 压缩目录文件
       */
      public static void ZipDir(string srcDirPath, string dstPath)
      {
         // Normalizing first matters here. The "/" added below and the normalized file paths must
         // share one separator for Replace to turn "dir/sub/a.txt" into "sub/a.txt".
         srcDirPath = srcDirPath.Replace("\\", "/");
         if (!Directory.Exists(srcDirPath))
         {
            UnityEngine.Debug.LogError("ZipDir Error, Dir Not Exists:" + srcDirPath);
            return;
         }
         try
         {
            if (File.Exists(dstPath))
            {
               File.Delete(dstPath);
            }
            // Creates the archive's parent directory so the FileStream below can open it.
            string dir = Path.GetDirectoryName(dstPath);
            if (!Directory.Exists(dir))
            {
               Directory.CreateDirectory(dir);
            }
         }
         catch (System.Exception ex)
         {
            UnityEngine.Debug.LogError(ex.StackTrace);
         }

         string[] files = Directory.GetFiles(srcDirPath, "*", SearchOption.AllDirectories);
         srcDirPath += "/";
         // OpenOrCreate does not throw if an old archive survived the delete above. In Update mode
         // its existing entries would then stay alongside the new ones.
         using (FileStream fileStream = new FileStream(dstPath, FileMode.OpenOrCreate))
         {
            using (var zipArchive = new ZipArchive(fileStream, ZipArchiveMode.Update))
            {
               for (int i = 0; i < files.Length; i++)
               {
                  string fPath = files[i].Replace("\\", "/");
                  byte[] fdata = File.ReadAllBytes(fPath);
                  string entryName = fPath.Replace(srcDirPath, "");
                  var entry = zipArchive.CreateEntry(entryName);
                  entry.LastWriteTime = DateTimeOffset.Parse("1980/01/01 00:00:00 +0:00");
                  using (BinaryWriter writer = new BinaryWriter(entry.Open()))
                  {
                     writer.Write(fdata);
                  }
               }
            }
         }
      }

      /**
       * 读取zip包内的文件文本
       */
      public static string ReadZipFileText(string zipPath, string entryName)
      {
         // Returns null when the entry is absent. A missing zip file throws from the FileStream.
         string text = null;
         using (FileStream zipToOpen = new FileStream(zipPath, FileMode.Open))
         {
            using (var zipArchive = new ZipArchive(zipToOpen, ZipArchiveMode.Read))
            {
               var entry = zipArchive.GetEntry(entryName);
               if (entry != null)
               {
                  using (var reader = new System.IO.StreamReader(entry.Open(), Encoding.UTF8))
                  {
                     text = reader.ReadToEnd();
                  }
               }
            }
         }
         return text;
      }

      /**
       * 解压zip包到指定目录
       */
      public static IEnumerator UnZipDir(string zipPath, string dirPath, System.Action<float, string> progressCallback, bool isClearOrignDir)
      {
         // A coroutine, to be run with StartCoroutine. It yields a frame only when a progress
         // callback is given, so without one the whole archive is extracted in one step. A missing
         // zip is logged and ends the coroutine without any callback.
         if (!File.Exists(zipPath))
         {
            Debug.LogError("UnZipDir Error, Zip File Not Exists:" + zipPath);
            yield break;
         }
         long timestamp = Fenleno.Utils.TimeTool.GetTimestampMS();
         if (progressCallback != null)
         {
            progressCallback(0.0f, "清除目标目录");
            yield return new WaitForEndOfFrame();
         }
         //清除原目录
         if (isClearOrignDir && Directory.Exists(dirPath))
         {
            // With isClearOrignDir the whole target directory is removed first, not just the paths
            // the archive contains.
            Directory.Delete(dirPath, true);
         }

         if (!Directory.Exists(dirPath))
         {
            Directory.CreateDirectory(dirPath);
         }

         // Using the full path with a trailing separator makes the containment check below match
         // whole directory names, so "/out" does not accept "/outside/x".
         string rootPath = Path.GetFullPath(dirPath);
         if (!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
         {
            rootPath += Path.DirectorySeparatorChar;
         }

         using (FileStream zipToOpen = new FileStream(zipPath, FileMode.Open))
         {
            using (var zipArchive = new ZipArchive(zipToOpen, ZipArchiveMode.Read))
            {
               ReadOnlyCollection<ZipArchiveEntry> viewList = zipArchive.Entries;
               float count = 0.0f;
               int totalCount = viewList.Count;
               foreach (var viewEntry in viewList)
               {
                  string filePath = Path.Combine(dirPath, viewEntry.FullName);
                  // Entries whose resolved path leaves the target, such as "../x", are logged and
                  // skipped but still counted toward progress.
                  if (!Path.GetFullPath(filePath).StartsWith(rootPath, StringComparison.Ordinal))
                  {
                     Debug.LogError("UnZipDir Error, Entry Outside Dir:" + viewEntry.FullName);
                     count++;
                     continue;
                  }
                  string fileDir = Path.GetDirectoryName(filePath);
                  if (!Directory.Exists(fileDir))
                  {
                     Directory.CreateDirectory(fileDir);
                  }
                  // Entries with an empty Name are directories, so only their folder is created.
                  // File entries overwrite existing files through FileMode.Create.
                  if (!string.IsNullOrEmpty(viewEntry.Name))
                  {
                     using (Stream entryStream = viewEntry.Open())
                     {
                        using (FileStream outStream = new FileStream(filePath, FileMode.Create))
                        {
                           entryStream.CopyTo(outStream);
                        }
                     }
                  }
                  if (progressCallback != null)
                  {
                     long currentTimestamp = Fenleno.Utils.TimeTool.GetTimestampMS();
                     //显示进度
                     if (currentTimestamp - timestamp >= 100)
                     {
                        timestamp = currentTimestamp;
                        float progress = Mathf.Clamp01(count / totalCount);
                        progressCallback(progress, filePath);
                        yield return new WaitForEndOfFrame();
                     }
                  }

                  count++;
               }
            }
         }
         if (progressCallback != null)
         {
            // A final 1.0 with an empty path always follows the loop when a callback is given.
            progressCallback(1.0f, "");
         }
      }
      /**
       * gzip格式的内容
       */
      public static byte[] UnZipBytes(byte[] bytes)
      {
         // Null or empty input returns an empty array without creating a stream.
         if (bytes == null || bytes.Length == 0)
         {
            return new byte[] { };
         }
         Stream gzipStream = null;
         // iOS uses the framework GZipStream; other platforms use SharpZipLib's GZipInputStream.
         // Both decompress gzip data, copied out by DataTool.CopyTo into a MemoryStream.
         if (Application.platform == RuntimePlatform.IPhonePlayer)
         {
            gzipStream = new GZipStream(new System.IO.MemoryStream(bytes), CompressionMode.Decompress);
         }
         else
         {//overridden method not supported, canWrite not supported, canSeek not supported
            gzipStream = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(new System.IO.MemoryStream(bytes));
         }
             
         var memorystream = new System.IO.MemoryStream();
         Fenleno.Utils.DataTool.CopyTo(gzipStream, memorystream);
         gzipStream.Close();
         return memorystream.ToArray();
      }

      /**
       * 解压zip格式的内容
       */
      public static byte[] UnZipFile(string fileName, bool isCopyStreamingAssetsToDownloadDir = true)
      {
         byte[] fileBytes = null;
         // The bytes are decoded as gzip by UnZipBytes, not as a zip archive. When TryGetFileBytes
         // finds nothing, the method returns null.
         if (TryGetFileBytes(fileName, out fileBytes, isCopyStreamingAssetsToDownloadDir))
         {
            return UnZipBytes(fileBytes);
         }

         return null;
      }
      #endregion

      #region md5

      /**
       * 获取文件的md5字符串
       * isAbsolutePath为true，指定的filePath必须是绝对路径
       */
      public static string GetMd5StringOfFile(string filePath, bool isAbsolutePath)
      {
         // With isAbsolutePath the file is read directly, and a missing file or read error gives
         // "". Otherwise the path goes through GetFileBytes and its three lookup roots.
         if (isAbsolutePath)
         {
            try
            {
               if (!File.Exists(filePath))
               {
                  return "";
               }
               FileStream fileStream = File.Open(filePath, FileMode.Open);
               byte[] md5Bytes = new byte[fileStream.Length];
               fileStream.Read(md5Bytes, 0, (int)fileStream.Length);
               fileStream.Close();
               return Fenleno.Utils.DataTool.GetMd5String(md5Bytes);
            }
            catch (System.Exception ex)
            {
               Debug.LogError("GetMd5StringOfFile error. file:" + filePath + " msg:" + ex.Message);
            }
            return "";
         }
         else
         {
            return Fenleno.Utils.DataTool.GetMd5String(GetFileBytes(filePath));
         }
      }

      /**
       * 获取文件的MD5字节数组
       */
      public static byte[] GetMd5BytesOfFile(string filePath, bool isAbsolutePath)
      {
         // Unlike the string variant, a missing absolute file gives null and read errors are not
         // caught.
         if (isAbsolutePath)
         {
            if (!File.Exists(filePath))
            {
               return null;
            }
            FileStream fileStream = File.Open(filePath, FileMode.Open);
            byte[] md5Bytes = new byte[fileStream.Length];
            fileStream.Read(md5Bytes, 0, (int)fileStream.Length);
            fileStream.Close();
            return Fenleno.Utils.DataTool.GetMd5Bytes(md5Bytes);
         }
         else
         {
            return Fenleno.Utils.DataTool.GetMd5Bytes(GetFileBytes(filePath));
         }
      }
      #endregion

      #region IO操作

      /**
       * 从二进制的工具文件里读图片二进制
       */
      public static byte[] GetImageFileBytes(string filePath)
      {
         if (!TryGetFileBytes(filePath, out byte[] sourceBytes))
         {
            return null;
         }
         // The extension is taken from the last dot. A ".p" file is rebuilt as Png and a ",j" file
         // as Jpg. Any other file is returned as read, and a file that is not found gives null.
         int dotIndex = filePath.LastIndexOf(".");
         if (dotIndex >= 0)
         {
            string ext = filePath.Substring(dotIndex);
            if (ext.Equals(".p"))
            {
               return DecryptImageData(sourceBytes, ImageFileType.Png);
            }
            else if (ext.Equals(",j"))
            {
               return DecryptImageData(sourceBytes, ImageFileType.Jpg);
            }
         }
         return sourceBytes;
      }

      /**
       * 获取图片的文件的Texture2D数据
       */
      public static Texture2D GetImageTexture2D(string filePath)
      {
         byte[] bytes = GetImageFileBytes(filePath);
         if (bytes != null)
         {
            // The 1x1 size is only initial; LoadImage resizes the texture to the decoded image.
            Texture2D texture2D = new Texture2D(1, 1);
            texture2D.LoadImage(bytes);
            return texture2D;
         }
         return null;
      }
      /// <summary>
      /// Selects which fixed header and trailer byte tables DecryptImageData wraps around the body.
      /// </summary>
      public enum ImageFileType
      {
         Png,
         Jpg,
      }
      /**
       * 获取解密的图片二进制  ,p  PNG图片  ,j JPG图片
       */
      private static byte[] DecryptImageData(byte[] bytes, ImageFileType type)
      {
         // The output is built as the prefix table, then length body bytes, then the suffix table,
         // for the chosen type. Null or empty input gives null.
         if (bytes == null || bytes.Length == 0)
         {
            return null;
         }
         byte[] prefixBytes = null;
         byte[] suffixBytes = null;
         if (type == ImageFileType.Png)
         {
            prefixBytes = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 };
            suffixBytes = new byte[] { (byte)0, (byte)0, (byte)0, (byte)0, (byte)73, (byte)69, (byte)78, (byte)68, (byte)174, (byte)66, (byte)96, (byte)130 };
         }
         else if (type == ImageFileType.Jpg)
         {
            prefixBytes = new byte[] { (byte)255, (byte)216 };
            suffixBytes = new byte[] { (byte)255, (byte)217 };
         }
         StreamReader reader = null;
         if (reader == null)
         {
            return null;
         }
         int length = reader.ReadInt();
         short step = reader.ReadShort();
         reader.Close();
         //准备工作
         int byteStartIndex = 6;//已经读取的长度
         byte[] destBytes = new byte[length + prefixBytes.Length + suffixBytes.Length]; //解压后的字节数量加上图头和图尾的长度
         // The body is stored in step-sized chunks in reverse order, with the remainder chunk
         // first. For length 10 and step 4: readCount is 2 and fristLen is 2. The 2 remainder
         // bytes land at prefix+8, then chunks go to prefix+4 and prefix+0. A step of 0 throws
         // DivideByZeroException.
         int readCount = length / step;
         int fristLen = length % step;
         // Starts at the end of the body region; each copy moves it backwards so later stored
         // chunks fill earlier positions.
         int byteCopyIndex = prefixBytes.Length + length;
         //解压
         System.Array.ConstrainedCopy(prefixBytes, 0, destBytes, 0, prefixBytes.Length);//拷贝头字节数组
         System.Array.ConstrainedCopy(suffixBytes, 0, destBytes, prefixBytes.Length + length, suffixBytes.Length);//拷贝尾字节数组
         if (fristLen != 0)//先读取前段的长度
         {
            byteCopyIndex -= fristLen;
            System.Array.ConstrainedCopy(bytes, byteStartIndex, destBytes, byteCopyIndex, fristLen);
            byteStartIndex += fristLen;
         }


         for (int indez = 0; indez < readCount; indez++)
         {//循环读取并复制
            byteCopyIndex -= step;
            System.Array.ConstrainedCopy(bytes, byteStartIndex, destBytes, byteCopyIndex, (int)step);
            byteStartIndex += step;
         }
         return destBytes;
      }
      #endregion
   }
}
