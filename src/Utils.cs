/*
 * Stateless static helpers: number conversions that fall back to zero using a fixed culture,
 * decimal min/max, a WMI property reader, opening a target with a browser fallback, reading
 * embedded resources, formatting item sizes, string normalization and MD5 hex digests. Login
 * relies on ComputeMd5 for the password it sends. The only shared state is the static culture.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Globalization;
using System.Management;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Text;

/// <summary>
/// 共通函数
/// </summary>
public sealed class Utils
{
    /// <summary>
    /// Created once, when the class is first used. ToInt and ToDecimal parse with it, so their
    /// results do not follow the machine's current culture.
    /// </summary>
    private static System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture(EncodedStringTable.ResolveString(905015659));

    public Utils()
    {
    }

    /// <summary>
    /// 安全转换成整形
    /// </summary>
    /// <param name="value">转换类型</param>
    /// <returns>整形值</returns>
    public static int ToInt(object value)
    {
        // Any failure gives 0. ToInt("abc") throws FormatException and ToInt("99999999999") throws
        // OverflowException, and both return 0, the same as ToInt("0") or ToInt(null). Fractional
        // numbers round to even, so 2.5 gives 2 and 3.5 gives 4.
        try
        {
            return System.Convert.ToInt32(value, culture);
        }
        catch (Exception)
        {
        }

        return 0;
    }

    /// <summary>
    /// 安全转换成Decimal
    /// </summary>
    /// <param name="value">转换类型</param>
    /// <returns>Decimal值</returns>
    public static decimal ToDecimal(object value)
    {
        // As in ToInt, a format or overflow failure returns 0, so a 0 result cannot tell a bad
        // value from a real zero.
        try
        {
            return System.Convert.ToDecimal(value, culture);
        }
        catch (Exception)
        {
        }

        return 0;
    }

    /// <summary>
    /// 比较Decimal返回最小
    /// </summary>
    /// <param name="first">比较值1</param>
    /// <param name="second">比较值2</param>
    /// <returns>Decimal低值</returns>
    public static decimal Min(decimal first, decimal second)
    {
        if (first < second)
        {
            return first;
        }

        return second;
    }

    /// <summary>
    /// 比较Decimal返回最大
    /// </summary>
    /// <param name="first">比较值1</param>
    /// <param name="second">比较值2</param>
    /// <returns>Decimal高值</returns>
    public static decimal Max(decimal first, decimal second)
    {
        if (first > second)
        {
            return first;
        }

        return second;
    }

    /// <summary>
    /// 安全获取WMI对象
    /// </summary>
    /// <param name="managementObject">对象</param>
    /// <param name="propertyName">属性</param>
    /// <returns>object值</returns>
    public static object GetWmiProperty(System.Management.ManagementObject managementObject, string propertyName)
    {
        object value = null;

        try
        {
            value = managementObject.Properties[propertyName].Value;
        }
        catch (System.Exception ex)
        {
            // Any lookup failure, such as a property the object lacks, is rethrown as a plain
            // Exception. Its message is built from the property name and the caught exception's
            // message, and the caught exception itself is not attached.
            throw new System.Exception(string.Format(EncodedStringTable.ResolveString(905009089), propertyName, ex.Message));
        }

        return value;
    }

    /// <summary>
    /// 调用浏览器
    /// </summary>
    /// <param name="target">ULR地址</param>
    public static void Launch(string target)
    {
        try
        {
            // First lets the shell open the target. A browser is started directly only if this
            // throws.
            System.Diagnostics.Process.Start(target);
        }
        catch (Exception)
        {
            try
            {
                string browserPath = GetDefaultBrowserPath();
                // The fallback runs only when a browser path was found and it does not start with
                // the resolved prefix. Otherwise a new exception is thrown, and any failure here
                // reaches the caller.
                if (!string.IsNullOrEmpty(browserPath) && !browserPath.StartsWith(EncodedStringTable.ResolveString(905009056), StringComparison.InvariantCultureIgnoreCase))
                {
                    System.Diagnostics.Process process = new Process();
                    process.StartInfo.FileName = browserPath;
                    process.StartInfo.Arguments = target;
                    process.Start();
                }
                else
                {
                    throw new Exception(EncodedStringTable.ResolveString(905009052));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// 获取默认安装的浏览器路径
    /// </summary>
    /// <returns>浏览器路径</returns>
    internal static string GetDefaultBrowserPath()
    {
        string path = string.Empty;
        Microsoft.Win32.RegistryKey key = null;

        try
        {
            // Opened read-only. A missing key or default value makes the next line throw, and the
            // catch turns that into an empty path.
            key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(EncodedStringTable.ResolveString(905009030), false);
            path = key.GetValue(null).ToString().ToLower().Replace("\"", string.Empty);

            // A path that does not already end with the resolved suffix but contains the resolved
            // marker is cut to end four characters after the start of the marker's last
            // occurrence. Anything after that point is dropped.
            if (!path.EndsWith(EncodedStringTable.ResolveString(905008992)) && path.LastIndexOf(EncodedStringTable.ResolveString(905008990)) >= 0)
            {
                path = path.Substring(0, path.LastIndexOf(EncodedStringTable.ResolveString(905008990)) + 4);
            }
        }
        catch (Exception)
        {
            path = string.Empty;
        }
        finally
        {
            if (key != null)
            {
                key.Close();
            }
        }

        return path;
    }

    /// <summary>
    /// 获取资源文件数据
    /// </summary>
    /// <param name="resourceName">文件路径</param>
    /// <returns>文件流</returns>
    public static System.IO.Stream GetEmbeddedResource(string resourceName)
    {
        try
        {
            string fullName;

            // IndexOf equals LastIndexOf when the separator occurs once or not at all (both return
            // -1 when it is absent). Such names get the resolved prefix, while names with two or
            // more separators are used as given.
            if (resourceName.IndexOf(EncodedStringTable.ResolveString(905013968)) == resourceName.LastIndexOf(EncodedStringTable.ResolveString(905013968)))
            {
                fullName = EncodedStringTable.ResolveString(905008971) + resourceName;
            }
            else
            {
                fullName = resourceName;
            }

            System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(fullName);

            if (stream == null)
            {
                // A null stream means there is no resource by that name, so an exception naming
                // the full name is thrown instead of returning null.
                throw new System.Exception(EncodedStringTable.ResolveString(905008964) + fullName + EncodedStringTable.ResolveString(905008913));
            }

            return stream;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// 获取格式化后的条目列表
    /// </summary>
    public static List<String> GetFormattedEntries()
    {
        List<String> entries = new List<string>();
        ItemProvider provider = new ItemProvider();

        foreach (ProviderItem item in provider.GetItems())
        {
            // Produces one formatted string per item, in the order GetItems yields them. An empty
            // provider gives an empty list.
            string entry = string.Format(EncodedStringTable.ResolveString(905017952), item.width, item.height);
            entries.Add(entry);
        }

        return entries;
    }

    /// <summary>
    /// 移除HTML标记
    /// </summary>
    /// <param name="text">标记所在字串</param>
    /// <returns>结果值</returns>
    public static string Normalize(string text)
    {
        // Replaces one resolved string with another, removes two others, then lowercases the
        // result, in that order. A null text throws.
        return text.Replace(EncodedStringTable.ResolveString(905017645), EncodedStringTable.ResolveString(905017368)).Replace(EncodedStringTable.ResolveString(905008905), string.Empty).Replace(EncodedStringTable.ResolveString(905008897), string.Empty).ToLower();
    }

    /// <summary>
    /// Returns an MD5 hash for the UTF-8 encoded input string.
    /// </summary>
    /// <returns>MD5 hashed string.</returns>
    public static string ComputeMd5(string input)
    {
        using MD5 md5 = System.Security.Cryptography.MD5.Create();
        // The UTF-8 bytes are hashed, so the same text gives the same digest on any machine. MD5
        // yields 16 bytes, and each is appended using the resolved format string.
        byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
        byte[] hash = md5.ComputeHash(inputBytes);
        StringBuilder builder = new StringBuilder();

        for (int i = 0; i < hash.Length; i++)
        {
            builder.Append(hash[i].ToString(EncodedStringTable.ResolveString(905008889)));
        }

        return builder.ToString();
    }
}
