using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using DreadHunger.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ZXing;
using ZXing.QrCode;
using ZXing.SkiaSharp.Rendering;

namespace DreadHunger.Utilities
{
    public static class UtilityTools
    {
        public static bool IsPossibleImageUrl(String url)
        {
            string[] imageExtensions = new string[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tiff", ".svg" };

            var uri = new Uri(url);
            string extension = Path.GetExtension(uri.LocalPath.Split('/').LastOrDefault() ?? string.Empty).ToLower();
            return imageExtensions.Contains(extension);
        }

        public static bool IsLink(String Content,out List<String> Link,out String ContentWithOutLink)
        {
            string pattern = @"(https?:\/\/[^\s]+)";
            var links = Regex.Matches(Content, pattern);
            //提取链接和移除链接内容
            Link = new List<string>();
            ContentWithOutLink = Content;
            foreach (Match match in links)
            {
                Link.Add(match.Value);
                ContentWithOutLink = ContentWithOutLink.Replace(match.Value, "").Trim();
            }
            if (Link.Count > 0)
            {
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// 检测613是否启动
        /// </summary>
        /// <returns>启动为true</returns>
        public static bool GetShippingProcess()
        {
            Process? hypergryph_Res = Process.GetProcessesByName("DreadHunger-Win64-Shipping").FirstOrDefault();
            if (hypergryph_Res is not null)
                return true;
            else return false;
        }

        /// <summary>
        /// 检测613是否启动
        /// </summary>
        /// <param name="Shipping">获取的Process</param>
        /// <returns>启动为true</returns>
        public static bool GetShippingProcess(out Process Shipping)
        {
            // Shipping is null whenever this returns false.
            Process? hypergryph_Res = Process.GetProcessesByName("DreadHunger-Win64-Shipping").FirstOrDefault();
            Shipping = hypergryph_Res;
            if (hypergryph_Res is not null)
                return true;
            else return false;
        }

        public static bool IsQQNumber(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            // Five to twelve digits with no leading zero: "10001" matches and "01234" does not.
            string pattern = @"^[1-9][0-9]{4,11}$";
            // 使用正则表达式匹配QQ号  
            return Regex.IsMatch(text, pattern);
        }
        public static bool IsChinesePhoneNumber(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            // Exactly eleven digits, where the first is 1 and the second is 3 to 9.
            string pattern = @"^(13[0-9]|14[0-9]|15[0-9]|16[0-9]|17[0-9]|18[0-9]|19[0-9])\d{8}$";
            // 使用正则表达式匹配电话号码  
            return Regex.IsMatch(text, pattern);
        }

        /// <summary>
        /// The caller owns and disposes the returned PNG stream. Margin 1 and level L keep the
        /// symbol small. DisableECI leaves the character set out of the symbol.
        /// </summary>
        private static Stream CreateQRCode(string sContent, int width, int height, string encoding = "UTF-8")
        {
            var renderer = new SKBitmapRenderer();
            renderer.Background = SkiaSharp.SKColors.White;
            renderer.Foreground = SkiaSharp.SKColors.Black;
            var writer = new ZXing.BarcodeWriter<SkiaSharp.SKBitmap>
            {
                Renderer = renderer,
                Format = ZXing.BarcodeFormat.QR_CODE
            };

            writer.Options = new QrCodeEncodingOptions
            {
                CharacterSet = encoding,
                Margin = 1,
                DisableECI = true,
                Height = height,
                Width = width,
                ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L
            };
            using var bitmap = writer.Write(sContent);
            using var image = SkiaSharp.SKImage.FromBitmap(bitmap);
            // AsStream(true) gives the encoded data to the stream, so it can still be read after
            // bitmap and image are disposed at the end of this method.
            return image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).AsStream(true);
        }

        /// <summary>
        /// Any exception, for example empty text or an unusable size, returns false and leaves
        /// bitmap null.
        /// </summary>
        public static bool GetQrCodeBitmap(string text, int width, int height, out Bitmap bitmap)
        {
            bitmap = null;
            try
            {
                using Stream stream = CreateQRCode(text, width, height, "UTF-8");
                bitmap = new Bitmap(stream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 将以秒为单位的时间转时间字符串
        /// </summary>
        /// <param name="totalSeconds">以秒为单位的时间</param>
        /// <returns>返回00小时00分00秒格式的字符串</returns>
        public static string ConvertSecondsToTimeString(int totalSeconds)
        {
            // Example: 3725 gives 01小时02分05秒. Hours over 99 take more digits, and negative input
            // puts a minus sign on each part.
            int hours = totalSeconds / 3600;
            int minutes = (totalSeconds % 3600) / 60;
            int seconds = totalSeconds % 60;
            return $"{hours:D2}小时{minutes:D2}分{seconds:D2}秒";
        }

        /// <summary>
        /// The callbacks come from WebClient events. Progress is a percentage, and completion
        /// reports true only when there was no cancel and no error. An exception while starting,
        /// such as a malformed Url, reports false at once.
        /// </summary>
        public static void Download(String Url, String FileFullName, Action<int> progressCallback, Action<bool> completionCallback)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    Uri uri = new Uri(Url);

                    // Handle download progress
                    webClient.DownloadProgressChanged += (sender, e) =>
                    {
                        progressCallback?.Invoke(e.ProgressPercentage);
                    };
                    // Handle download completion
                    webClient.DownloadFileCompleted += (sender, e) =>
                    {
                        completionCallback?.Invoke(!e.Cancelled && e.Error is null);
                    };
                    // Start downloading the file
                    webClient.DownloadFileAsync(uri, FileFullName);
                }
            }
            catch (Exception)
            {
                completionCallback?.Invoke(false);
            }
        }

        /// <summary>
        /// Uses the default Aes mode and padding with a fixed key and IV, so equal input always
        /// gives equal Base64 output. Key and IV must encode to a valid AES key length and to 16
        /// bytes. Changing either makes earlier output unreadable by DecryptString.
        /// </summary>
        public static string EncryptString(this string plainText)
        {
            using (Aes aesAlg = Aes.Create())
            {
                // 设置密钥和初始化向量（IV）
                aesAlg.Key = Encoding.UTF8.GetBytes("YOUR_32_BYTE_AES_KEY_PLACEHOLDER"); // 密钥

                aesAlg.IV = Encoding.UTF8.GetBytes("YOUR_16_BYTE_IV_"); // 初始化向量

                // 创建加密器
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // 将字符串转换为字节数组
                byte[] bytes = Encoding.UTF8.GetBytes(plainText);

                // 创建内存流
                using (MemoryStream ms = new MemoryStream())
                {
                    // 使用加密流进行加密
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(bytes, 0, bytes.Length);
                        // The final padded block is written only when the CryptoStream closes, so
                        // this must happen before ms.ToArray().
                        cs.Close();
                    }
                    // 将加密后的数据转换为Base64字符串
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Throws FormatException for input that is not Base64, and CryptographicException for
        /// ciphertext not made with the same key and IV.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            using (Aes aesAlg = Aes.Create())
            {
                // 设置密钥和 IV
                aesAlg.Key = Encoding.UTF8.GetBytes("YOUR_32_BYTE_AES_KEY_PLACEHOLDER");
                aesAlg.IV = Encoding.UTF8.GetBytes("YOUR_16_BYTE_IV_");

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(cipherText)))
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        #region 联机
        /// <summary>
        /// Either file missing triggers a download and extraction of the dhc bundle. A failed
        /// download falls through to the check below, which then reports the install failure.
        /// </summary>
        public static bool JoinGame(ConfigManager configManager, String ipAndPort, out String result)
        {
            #region 安装
            if (!File.Exists(configManager.GetConfig().DhcFile) || !File.Exists(configManager.GetConfig().DhcDllFile))
            {
                if (HttpService.GetBytesByUrl(UrlService.GetUrlByChannelName("dhc", configManager.GetConfig().Owner), out var bytes))
                {
                    String filePath = Path.Combine(configManager.GetConfig().DirectoryPath, "dhc.zip");
                    try
                    {
                        File.WriteAllBytes(filePath, bytes);
                        ExtractWithOverwrite(filePath, configManager.GetConfig().DirectoryPath);
                        Thread.Sleep(1000);
                        File.Delete(filePath);
                    }
                    catch (Exception) { result = "组件解压失败 请关闭杀毒重试 或 点燃锅炉 向前开船进入游戏"; return false; }
                }
            }
            #endregion
            // This is checked again because the download or extraction may not have produced both
            // files.
            if (File.Exists(configManager.GetConfig().DhcFile) && File.Exists(configManager.GetConfig().DhcDllFile))
            {
                try
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo = new ProcessStartInfo
                        {
                            FileName = configManager.GetConfig().DhcFile,
                            UseShellExecute = false,
                            RedirectStandardInput = true,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            CreateNoWindow = true
                        };

                        // 启动进程
                        process.Start();

                        // 等待一会儿，确保进程启动
                        Thread.Sleep(500);

                        // 向标准输入写入内容
                        process.StandardInput.WriteLine(ipAndPort);
                        // Flush sends the address to the child now. Stdout is then read to the end
                        // before WaitForExit, so a full output pipe cannot block the child.
                        process.StandardInput.Flush();
                        // 读取标准输出
                        string output = process.StandardOutput.ReadToEnd();
                        // 等待进程结束
                        process.WaitForExit();
                        // The whole stdout is compared, so a trailing newline or any extra text
                        // lands in the default case.
                        switch (output)
                        {
                            case "0":
                                {
                                    result = "IP及端口格式错误";
                                    return false;
                                }
                            case "1":
                                {
                                    result = "游戏未运行 或未识别到游戏 请关闭杀毒重试 或 点燃锅炉 向前开船进入游戏";
                                    return false;
                                }
                            case "2":
                                {
                                    result = "通信连接失败 请关闭杀毒重试 或 点燃锅炉 向前开船进入游戏";
                                    return false;
                                }
                            case "3":
                                {
                                    result = "数据写入失败 请关闭杀毒重试 或 点燃锅炉 向前开船进入游戏";
                                    return false;
                                }
                            case "4":
                                {
                                    result = "进入成功";
                                    return true;
                                }
                            default:
                                {
                                    result = "未定义错误 请关闭杀毒重试 或 点燃锅炉 向前开船进入游戏";
                                    return false;
                                }
                        }
                    }
                }
                catch (Exception ex)
                { result = ex.Message; return false; }
            }
            else { result = "组件安装失败 请关闭杀毒重试 或 点燃锅炉 向前开船进入游戏"; return false; }
        }
        #endregion

        #region 解压覆盖文件
        /// <summary>
        /// Entries that resolve outside destinationDirectory are skipped. A file that cannot be
        /// deleted or written keeps its old content, and the loop moves on without reporting it.
        /// </summary>
        public static void ExtractWithOverwrite(string zipFilePath, string destinationDirectory)
        {
            // 确保目标目录存在
            Directory.CreateDirectory(destinationDirectory);
            // The trailing separator stops "C:\game" from accepting "C:\game2\x" through
            // StartsWith.
            string destinationRoot = Path.GetFullPath(destinationDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string destinationPath = Path.GetFullPath(Path.Combine(destinationDirectory, entry.FullName));

                    // 跳过目标目录之外的条目
                    if (!destinationPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // 检查文件是否存在并删除
                    if (File.Exists(destinationPath))
                    {
                        try
                        {
                            File.Delete(destinationPath); // 删除已存在的文件
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // 解压当前条目
                    try
                    {
                        // A directory entry, whose name ends in '/', only creates the folder here.
                        // ExtractToFile then throws, and the empty catch absorbs it.
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
                        entry.ExtractToFile(destinationPath, true); // 使用 `true` 允许覆盖
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        #endregion

        #region 替换字符串中间1/3
        /// <summary>
        /// Masks UTF-16 chars from length/3 up to length-length/3. "abcdef" becomes "ab**ef" and
        /// "abcd" becomes "a**d". Lengths 1 and 2 are fully masked. Null or empty input is returned
        /// unchanged.
        /// </summary>
        public static string ReplaceMiddleThird(this string input)
        {
            // 检查输入是否为空
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // 将字符串转换为字符数组以便修改
            char[] chars = input.ToCharArray();
            int length = chars.Length;

            // 计算中间的三分之一部分的开始位置
            int startIndex = length / 3;

            // 将中间的三分之一替换为星号
            for (int i = startIndex; i < length - startIndex; i++)
            {
                chars[i] = '*';
            }
            // 返回处理后的字符串
            return new string(chars);
        }
        #endregion

        #region Steam id

        /// <summary>
        /// Steam must be running, because loginusers.vdf is found next to its executable. Each line
        /// adds at most its first 17-digit run, and duplicates are kept. Returns true only when at
        /// least one id was found. A MainModule access failure lands in the outer catch.
        /// </summary>
        public static bool GetSteamIdList(out List<String> SteamIdList)
        {
            SteamIdList = new List<string>();
            try
            {
                Process steam = Process.GetProcessesByName("steam").FirstOrDefault();
                String pattern = @"\d{17}";

                if (steam is not null)
                {
                    var loginUsersPath = Path.Combine(Path.GetDirectoryName(steam.MainModule.FileName), "config", "loginusers.vdf");
                    if (File.Exists(loginUsersPath))
                    {
                        try
                        {
                            // 打开文件
                            using (FileStream fileStream = new FileStream(loginUsersPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            using (StreamReader reader = new StreamReader(fileStream))
                            {
                                string line;
                                // 逐行读取文件内容
                                while ((line = reader.ReadLine()) != null)
                                {
                                    // 检查是否匹配正则表达式
                                    Match match = Regex.Match(line, pattern);
                                    if (match.Success)
                                    {
                                        // 如果匹配，添加到列表中
                                        SteamIdList.Add(match.Value);
                                    }
                                }
                            }
                            if (SteamIdList.Count > 0)
                                return true;
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }
        #endregion

        #region 通过传入的主路径获取Shipping路径
        /// <summary>
        /// True only when Win64 holds the shipping exe and Content/Paks exists under
        /// MainPath/DreadHunger. ShippingPath stays set even when the result is false.
        /// </summary>
        public static bool GetShippingByMainPath(String MainPath, out String ShippingPath)
        {
            ShippingPath = string.Empty;
            String modPath = string.Empty;
            try
            {
                //如果是发行版Shipping在Binaries/Win64/
                ShippingPath = Path.Combine(MainPath, "DreadHunger", "Binaries", "Win64");
                //如果是发行版这里总存在
                modPath = Path.Combine(MainPath, "DreadHunger", "Content", "Paks");

                string execPath= Path.Combine(ShippingPath, "DreadHunger-Win64-Shipping.exe");
                if(Directory.Exists(ShippingPath) && File.Exists(execPath) && Directory.Exists(modPath))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception)
            {
                return false;
            }
        }

        #endregion

        #region 通过Mod路径返回Shipping路径
        /// <summary>
        /// 通过Mod路径返回Shipping路径
        /// </summary>
        public static bool GetShippingPathByModPath(String ModPath, out String ShippingPath)
        {
            ShippingPath = String.Empty;
            try
            {
                //如果是发行版Shipping在Binaries/Win64/
                ShippingPath = Path.Combine(Directory.GetParent(ModPath).Parent.FullName,"Binaries", "Win64");
                string execPath = Path.Combine(ShippingPath, "DreadHunger-Win64-Shipping.exe");
                if (Directory.Exists(ShippingPath) && File.Exists(execPath))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region 计算Md5
        /// <summary>
        /// Returns 32 lowercase hex chars. Any failure, such as a missing or locked file, returns
        /// an empty string instead of throwing.
        /// </summary>
        public static string CalculateMD5Checksum(this string filePath)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        var hashBytes = md5.ComputeHash(stream);
                        var stringBuilder = new StringBuilder(hashBytes.Length * 2);

                        foreach (var b in hashBytes)
                        {
                            stringBuilder.Append(b.ToString("x2"));
                        }
                        return stringBuilder.ToString();
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion

    }
}
