/*
 * Captures screen regions to JPG files, rescales textures by point sampling, loads sprites from
 * URLs, and downloads and caches portrait images, checking the image format from its leading
 * bytes. The static entry points start their coroutines on the singleton Instance. Each such call
 * returns before the work is done, and results arrive only through files, the target Image or
 * callbacks. The portrait cache keeps state across calls: a file under PORTRAIT_DIR_PATH plus two
 * PlayerPrefs entries per tag, the last URL seen and a CRC-checked flag. The cached file is read
 * back only once that flag is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Fenleno.IO;

namespace Fenleno.Utils
{
    /// <summary>
    /// 类名：Texture2D工具类
    /// </summary>
    public class TextureTool : Singleton<TextureTool>
    {
        /// <summary>
        /// Rebuilt from persistentDataPath on each access; the trailing slash does no harm because
        /// GetPortraitFullPath only appends a relative path to it with Path.Combine.
        /// </summary>
        public static string PORTRAIT_DIR_PATH => Path.Combine(Application.persistentDataPath, "portrait/");
        /// <summary>
        /// 截图
        /// </summary>
        /// <param name="pixelRect">截图区域</param>
        /// <param name="isHaveWriteExternalPermission">是否有外部存储写入权限</param>
        /// <param name="saveName">图片存储名字</param>
        public static void CaptureScreenshot(Rect pixelRect, bool isHaveWriteExternalPermission, string saveName = "Screenshot.jpg")
        {
            // Returns at once; the coroutine writes the file later, once the current frame has
            // rendered.
            Instance.StartCoroutine(CaptureScreenshotInternal(pixelRect, isHaveWriteExternalPermission, saveName));
        }

        public static IEnumerator CaptureScreenshotInternal(Rect pixelRect, bool isHaveWriteExternalPermission, string saveName = "Screenshot.jpg")
        {
            // Defaults to persistentDataPath. On Android with write permission it becomes the part
            // of that path before the first "Android", plus "/DCIM/Camera"; if "Android" is
            // absent, IndexOf gives -1 and Substring throws.
            string savePath = Application.persistentDataPath ?? "";
            if (Application.platform == RuntimePlatform.Android && isHaveWriteExternalPermission)
            {
                savePath = Application.persistentDataPath.Substring(0, Application.persistentDataPath.IndexOf("Android", StringComparison.Ordinal)) + "/DCIM/Camera";
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }
            }
            string fileName = savePath + "/" + saveName;

            // ReadPixels copies from the active render target, so waiting for the end of the frame
            // reads a fully drawn frame.
            yield return new WaitForEndOfFrame();
            Texture2D screenShot = new Texture2D((int)pixelRect.width, (int)pixelRect.height, TextureFormat.RGB24, true);
            // pixelRect.x and y are offsets from a rectangle centred on the screen: an 800x600
            // rect at (0,0) on a 1920x1080 screen starts reading at (560,240).
            float superStartX = pixelRect.x + (Screen.width - pixelRect.width) / 2;
            float superStartY = pixelRect.y + (Screen.height - pixelRect.height) / 2;
            Rect captureRect = new Rect(superStartX, superStartY, pixelRect.width, pixelRect.height);
            screenShot.ReadPixels(captureRect, 0, 0, true);
            screenShot.Apply();

            //图片转换成byte[]
            byte[] bytes = screenShot.EncodeToJPG();

            // The same JPG goes to the chosen folder and to persistentDataPath; off Android these
            // are one path, so the file is simply written twice.
            File.WriteAllBytes(fileName, bytes);
            File.WriteAllBytes(Application.persistentDataPath + "/" + saveName, bytes);
        }

        /// <summary>
        /// Nearest-neighbour rescale of each side by ratio into a new RGB24 texture without
        /// mipmaps: ratio 0.8 on 100x50 gives 80x40, and target pixel (j, i) reads source
        /// ((int)(j*1.25), (int)(i*1.25)). Null returns null, and a ratio at or below zero returns
        /// the input texture itself.
        /// </summary>
        public static Texture2D TextureCut(Texture2D tex, float ratio = 0.8f)
        {
            if (tex == null)
            {
                return null;
            }
            if (ratio <= 0)
            {
                return tex;
            }
            int newWidth = (int)(tex.width * ratio);
            int newHeight = (int)(tex.height * ratio);
            Texture2D ttp = new Texture2D(newWidth, newHeight, TextureFormat.RGB24, false);
            Color f;
            for (int i = 0; i < ttp.height; i++)
            {
                for (int j = 0; j < ttp.width; j++)
                {
                    //从输入的贴图中获取颜色
                    f = tex.GetPixel((int)(j * (1 / ratio)), (int)(i * (1 / ratio)));
                    //将获取的颜色赋值给新的贴图
                    ttp.SetPixel(j, i, f);
                }
            }
            ttp.Apply();
            return ttp;
        }

        /// <summary>
        /// 压缩 Texture2D  宽，高 变为原来的一半
        /// </summary>
        /// <param name="tex"></param>
        /// <returns></returns>
        public static Texture2D GetHalfRectTexture2D(Texture2D tex)
        {
            // Halves the size by keeping only pixels at even x and y, with no averaging; i walks x
            // across the width and j walks y across the height, and the result is RGB24 with no
            // alpha.
            int width = tex.width;
            int height = tex.height;

            Color f = UnityEngine.Color.white;
            Texture2D ttp = new Texture2D(tex.width / 2, tex.height / 2, TextureFormat.RGB24, false);
            for (int i = 0; i < width; i += 2)
            {
                for (int j = 0; j < height; j += 2)
                {
                    f = tex.GetPixel(i, j);
                    ttp.SetPixel(i / 2, j / 2, f);
                }
            }
            ttp.Apply();
            return ttp;
        }

        /// <summary>
        /// Uses the same folder rule as CaptureScreenshotInternal but has no permission flag, so on
        /// Android it points at DCIM/Camera and creates that folder as a side effect.
        /// </summary>
        public static string GetScreenshotFilePath(string saveName = "Screenshot.jpg")
        {
            string fileName;
            string savePath = Application.persistentDataPath ?? "";
            if (Application.platform == RuntimePlatform.Android)
            {
                savePath = Application.persistentDataPath.Substring(0, Application.persistentDataPath.IndexOf("Android", StringComparison.Ordinal)) + "/DCIM/Camera";
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }
            }
            fileName = savePath + "/" + saveName;
            return fileName;
        }

        public static T[] SubArray<T>(T[] data, int index, int length)
        {
            // Array.Copy throws when index plus length runs past the end of data; a length of 0
            // gives an empty array.
            T[] result = new T[length];
            System.Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// 通过url链接获取图片
        /// </summary>
        /// <param name="image"></param>
        /// <param name="url"></param>
        public static void LoadImageByUrl(Image image, string url, float width = -1, float height = -1, CallBack<Sprite> callBack = null)
        {
            // width and height reach GetImage only as the starting texture size; completion is
            // reported through the Image and callBack.
            Instance.StartCoroutine(GetImage(image, url, width, height, callBack));
        }


        /// <summary>
        /// The Image is set to Simple before the download so the new sprite is drawn unsliced. The
        /// width and height only size the first texture, since LoadImage replaces its size with the
        /// decoded image's size; the default -1 starts it at 1x1.
        /// </summary>
        public static IEnumerator GetImage(Image image, string url, float width, float height, CallBack<Sprite> callBack)
        {
            image.type = Image.Type.Simple;
            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                // Yields until the request finishes; the downloaded bytes are then decoded into a
                // new RGBA32 texture.
                yield return www.Send();
                byte[] result = www.downloadHandler.data;
                Texture2D texture = new Texture2D(Math.Max((int)width, 1), Math.Max((int)height, 1), TextureFormat.RGBA32, false);
                texture.LoadImage(result);//载入刚下载的图片
                yield return new WaitForSeconds(0.01f);
                // The sprite covers the whole decoded texture with a centre pivot, and the
                // callback receives it only after it is already on the Image.
                Sprite s = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                image.sprite = s;
                callBack?.Invoke(s);
            }
        }

        //获取玩家头像 ，只有第一次需要考虑能否下载、是否有效  （由于玩家头像鉴权找不到生成tag的地方所以直接把Tag 设置成鉴权的UID）
        public static void GetPlayerHeadIconTexture(string uid, string iconUrl, DownloadPictureDelegate onFinishCallback)
        {
            // A null or empty URL returns without calling onFinishCallback.
            if (string.IsNullOrEmpty(iconUrl))
            {
                return;
            }
            string dir = null, fileName = null;

            dir = "platform";
            // The uid also serves as the tag, so the cached file and both PlayerPrefs keys
            // (HeadUrl and Crc, each followed by the uid) are separate for each player; the file
            // is saved as portrait/platform/PORTRAIT_ plus the uid and .png.
            fileName = "PORTRAIT_" + uid;
            GetPictureTexture(iconUrl, dir, fileName, onFinishCallback, uid, 128, 128, ImageFormat.Png);
        }
        /// <summary>
        /// 下载和读取用户信息图
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dir"></param>
        /// <param name="fileName"></param>
        /// <param name="_del"></param>
        /// <param name="tag"></param>
        public static void GetPictureTexture(string url, string dir, string fileName, DownloadPictureDelegate _del, string tag, int _width = 128, int _high = 128, ImageFormat _format = ImageFormat.Png)
        {
            // When the cached file is used, the coroutine reaches no yield, so StartCoroutine runs
            // it to the end and the delegate fires before this call returns; when a download is
            // needed, it fires in a later frame.
            Instance.StartCoroutine(Instance.GetPictureCoroutine(url, dir, fileName, _del, tag, _width, _high, _format));
        }

        /// <summary>
        /// 比较string value
        /// </summary>
        public static bool LocalStringCompare(string key, string newValue)
        {
            // A missing key is read as the empty string passed as the default, and the comparison
            // is exact and case-sensitive.
            var value = DataTool.LoadLocalStringData(key, "");
            return string.Equals(value, newValue);
        }

        /// <summary>
        /// Cache state for each tag is the URL saved under HeadUrl+tag, the flag under Crc+tag and
        /// the file from GetPortraitFullPath. With a new URL, the first call downloads and saves
        /// without setting the flag. The second call downloads again, compares the CRC32 of the
        /// file before and after saving, and sets the flag if they match. Only calls after that
        /// read the file without a request.
        /// </summary>
        IEnumerator GetPictureCoroutine(string url, string dir, string fileName, DownloadPictureDelegate _del, string tag, int _width, int _high, ImageFormat _format)
        {
            bool isDebug = false;
            if (isDebug) Debug.LogError("GetPictureCoroutine Start! url:" + url + " tag:" + tag);

            string crcCheckedKey = "Crc" + tag;
            bool isCrcChecked = PlayerPrefs.GetInt(crcCheckedKey, 0) != 0;          // 确保本地图片已经CRC校验过

            string fullPath = GetPortraitFullPath(dir, fileName, _format);
            bool isExists = File.Exists(fullPath);
            string urlKey = "HeadUrl" + tag;
            bool isUrlChange = !LocalStringCompare(urlKey, url);
            // A changed URL is stored before downloading and clears both the flag and the
            // existence check, so the old file is neither read nor used as the CRC baseline.
            if (isUrlChange)
            {
                DataTool.SaveLocalStringData(urlKey, url);
                isCrcChecked = false;
                PlayerPrefs.SetInt(crcCheckedKey, 0);
                isExists = false;
            }

            Texture2D tex = null;
            if (isDebug) Debug.LogError($"GetPictureCoroutine isUrlChange:{isUrlChange}  isExists:{isExists}  isCrcChecked:{isCrcChecked}");
            //如果文件存在，且没发生头像变化
            if (isExists && !isUrlChange && isCrcChecked)                          // 本地头像已校验过CRC通过可使用
            {
                byte[] fileBytes = File.ReadAllBytes(fullPath);
                // The size passed here is only a starting value; LoadImage replaces it with the
                // decoded file's size.
                tex = new Texture2D(_width, _high, TextureFormat.ARGB4444, false);
                tex.LoadImage(fileBytes);   //把读到的数据加载到tex里
                if (isDebug) Debug.LogError("GetPictureCoroutine 读取本地头像  url:" + url + "  tag:" + tag);
            }
            else
            {
                // Only spaces are escaped; every other character in the URL is passed on as given.
                if (url.Contains(" "))
                {
                    url = url.Replace(" ", "%20");
                }
                using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url))
                {
                    yield return uwr.SendWebRequest();

                    // On failure tex stays null, and the delegate at the end still receives null.
                    if (uwr.isNetworkError || uwr.isHttpError)
                    {
                        Debug.Log(uwr.error);
                    }
                    else
                    {
                        tex = ((DownloadHandlerTexture)uwr.downloadHandler).texture;

                        // For formats that GetImageType recognises, the LoadImage calls below
                        // replace this size and the pixels with the decoded image.
                        tex.Resize(_width, _high, TextureFormat.ARGB4444, false);

                        ImageFormat format = GetImageType(uwr.downloadHandler.data);

                        // Texture2D.LoadImage decodes only PNG and JPG, so a GIF is decoded by
                        // UniGif, and only its first frame is re-encoded in the requested format
                        // and loaded.
                        if (format == ImageFormat.Gif)
                        {
                            int width = 0; int height = 0; int loopCount = 0;

                            List<UniGif.GifTexture> gifTextureList = UniGif.GetTextureList(uwr.downloadHandler.data, out width, out height, out loopCount, FilterMode.Bilinear, TextureWrapMode.Clamp, false);
                            if (gifTextureList != null && gifTextureList.Count > 0)
                            {
                                if (_format == ImageFormat.Jpg)
                                {
                                    tex.LoadImage(gifTextureList[0].texture2d.EncodeToJPG());
                                }
                                else
                                {
                                    tex.LoadImage(gifTextureList[0].texture2d.EncodeToPNG());
                                }
                            }
                        }
                        else if (format != ImageFormat.Unknown)
                        {
                            tex.LoadImage(uwr.downloadHandler.data);
                        }

                        // The previous file's checksum is taken before the file is overwritten so
                        // that the two versions can be compared.
                        long oldCrc = 0;
                        if (isExists) // 本地文件存在时获取CRC
                        {
                            oldCrc = DataTool.GetCrc32(File.ReadAllBytes(fullPath));
                            if (isDebug) Debug.LogError($"GetPictureCoroutine 本地文件CRC:{oldCrc}");
                        }

                        //NOTE< 保存头像和背景. 头像和背景需要时，去本地文件加载图片比较快，而不是每次都重新缩放WWW的贴图较慢>
                        if (_format == ImageFormat.Jpg)
                            FileTool.SaveDataToFile(tex.EncodeToJPG(), fullPath);
                        else
                            FileTool.SaveDataToFile(tex.EncodeToPNG(), fullPath);

                        if (isExists) // 如果存在
                        {
                            long newCrc = DataTool.GetCrc32(File.ReadAllBytes(fullPath)) ;
                            bool isSame = oldCrc == newCrc;
                            if (isDebug) Debug.LogError($"GetPictureCoroutine 新文件CRC:{newCrc} 是否一致：{isSame}");
                            // The flag is set only when a previously existing file and the newly
                            // saved one have the same CRC32, so a first download never sets it.
                            PlayerPrefs.SetInt(crcCheckedKey, isSame ? 1 : 0);
                        }
                    }
                }
            }
            // Reached on every path, with the cached texture, the downloaded one or null.
            if (_del != null) _del(tex, tag, fileName);
        }

        /// <summary>
        /// Leading-byte signatures that GetImageType tries at offset 0 in the order JPG, PNG, GIF,
        /// TIFF; the first match wins.
        /// </summary>
        private static readonly byte[] JPG_HEAD_BYTES = new byte[] { 255, 216, 255 };
        private static readonly byte[] PNG_HEAD_BYTES = new byte[] { 137, 80, 78, 71 };
        private static readonly byte[] GIF_HEAD_BYTES = new byte[] { 71, 73, 70, 56 };
        private static readonly byte[] TIFF_HEAD_BYTES = new byte[] { 73, 73, 42, 0 };

        public static ImageFormat GetImageType(byte[] bytes)
        {
            // With fewer than three bytes nothing can match; with exactly three only the JPG
            // signature fits, because the others need four bytes and ByteArrayMatchesAt rejects
            // them by length.
            if (bytes == null || bytes.Length < 3)
                return ImageFormat.Unknown;

            if (ByteArrayMatchesAt(bytes, JPG_HEAD_BYTES))
                return ImageFormat.Jpg;

            if (ByteArrayMatchesAt(bytes, PNG_HEAD_BYTES))
                return ImageFormat.Png;

            if (ByteArrayMatchesAt(bytes, GIF_HEAD_BYTES))
                return ImageFormat.Gif;

            if (ByteArrayMatchesAt(bytes, TIFF_HEAD_BYTES))
                return ImageFormat.Tiff;

            return ImageFormat.Unknown;
        }

        /// <summary>
        /// Tests only for a match starting at startIndex, not anywhere in container.
        /// </summary>
        public static bool ByteArrayMatchesAt(byte[] container, byte[] content, int startIndex = 0)
        {
            // The length check keeps the loop inside container; an empty content array returns
            // true whenever startIndex is within range.
            if (container == null || content == null || container.Length < startIndex + content.Length)
                return false;

            for (int i = 0; i < content.Length; i++)
            {
                if (container[startIndex + i] != content[i])
                    return false;
            }

            return true;
        }

        //获得文件的完整路径
        public static string GetPortraitFullPath(string dir, string fileName, ImageFormat _format = ImageFormat.Png)
        {
            // With dir "platform", fileName "PORTRAIT_42" and Png, the relative path is
            // "platform/PORTRAIT_42.png" under PORTRAIT_DIR_PATH. An empty dir adds no slash, and
            // every format except Jpg, Gif included, gets .png.
            var relativePath = dir;
            if (!string.IsNullOrEmpty(relativePath))
            {
                relativePath += "/";
            }
            if (_format == ImageFormat.Jpg)
            {
                relativePath = relativePath + fileName + ".jpg";
            }
            else
            {
                relativePath = relativePath + fileName + ".png";
            }
            return Path.Combine(PORTRAIT_DIR_PATH, relativePath);
        }


        /// <summary>
        /// Unknown is the zero value, so a default ImageFormat counts as unknown.
        /// </summary>
        public enum ImageFormat
        {
            Unknown,
            Png,
            Jpg,
            Gif,
            Tiff,
        }

        //下载图片的委托
        public delegate void DownloadPictureDelegate(Texture2D tex, string tag, string fileName);
    }
}
