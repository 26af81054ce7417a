/*
 * Sends one HTTP request built from a URL and a set of form parameters. SendRequest returns the
 * reply as text and DownloadFile saves it to a file. Set the URL and parameters first. Both
 * methods encode the parameters into a query string, which goes in the URL for one accepted method
 * and in the request body for the other, and then read the reply in chunks. The cookie container,
 * cancel event, byte limit and progress handlers are shared by every request made through one
 * instance, so cookies set by one reply are sent with the next.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Specialized;

/// <summary>
/// httpPost操作管理
/// </summary>
public sealed class WebRequestClient
{
    /// <summary>
    /// Receives the URL and the running count read so far: bytes in DownloadFile, characters in
    /// SendRequest.
    /// </summary>
    public delegate void ProgressHandler(string url, int received);

    /// <summary>
    /// 源地址
    /// </summary>
    protected string url = null;

    /// <summary>
    /// 表单值
    /// </summary>
    public NameValueCollection parameters;

    /// <summary>
    /// httpPost对象
    /// </summary>
    protected HttpWebRequest currentRequest = null;

    /// <summary>
    /// cookieVal
    /// </summary>
    protected CookieContainer cookies;

    /// <summary>
    /// 取消事件
    /// </summary>
    public ManualResetEvent cancelEvent;

    /// <summary>
    /// 下载大小限制
    /// </summary>
    public int maxBytes = 0;

    /// <summary>
    /// SendRequest copies this onto each request; DownloadFile does not use it.
    /// </summary>
    public string userAgent = null;

    /// <summary>
    /// 响应触发
    /// </summary>
    private ProgressHandler progress;

    public WebRequestClient()
    {
        // A fresh client therefore starts with an empty parameter set, no cookies and an
        // unsignaled cancel event.
        parameters = new NameValueCollection();
        cookies = new CookieContainer();
        cancelEvent = new ManualResetEvent(false);
    }

    /// <summary>
    /// 响应触发增加
    /// </summary>
    public void AddProgress(ProgressHandler handler)
    {
        // Same compare-and-swap loop as the handler methods in AuthSession: it retries until the
        // field still holds the delegate that was combined.
        ProgressHandler current = progress;
        ProgressHandler previous;
        do
        {
            previous = current;
            ProgressHandler combined = (ProgressHandler)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref progress, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// 响应触发移除
    /// </summary>
    public void RemoveProgress(ProgressHandler handler)
    {
        ProgressHandler current = progress;
        ProgressHandler previous;
        do
        {
            previous = current;
            ProgressHandler combined = (ProgressHandler)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref progress, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// 获取源地址
    /// </summary>
    /// <returns>源地址</returns>
    public string Url()
    {
        return url;
    }

    /// <summary>
    /// 设置源地址
    /// </summary>
    /// <param name="value">源地址</param>
    public void Url(string value)
    {
        url = value;
    }

    /// <summary>
    /// 获取 cookieVal
    /// </summary>
    /// <returns>cookieVal</returns>
    public CookieContainer GetCookies()
    {
        return cookies;
    }

    /// <summary>
    /// 获取form数据
    /// </summary>
    /// <param name="name">名称</param>
    /// <returns>值</returns>
    public string GetParameter(string name)
    {
        return parameters[name];
    }

    /// <summary>
    /// 设置form数据
    /// </summary>
    /// <param name="name">名称</param>
    /// <param name="value">值</param>
    public void SetParameter(string name, string value)
    {
        parameters[name] = value;
    }

    /// <summary>
    /// 清空form数据
    /// </summary>
    public void ClearParameters()
    {
        parameters.Clear();
    }

    /// <summary>
    /// 插入form数据
    /// </summary>
    /// <param name="values">form数据</param>
    public void SetParameters(NameValueCollection values)
    {
        ClearParameters();

        // Each key is copied with the indexer's value, which joins several values for one key with
        // commas into a single value.
        foreach (string key in values.Keys)
        {
            parameters.Add(key, values[key]);
        }
    }

    /// <summary>
    /// 下载执行
    /// </summary>
    /// <param name="method">POST=httpPost/GET=httpGet</param>
    /// <param name="filePath">目标文件</param>
    public int DownloadFile(string method, string filePath)
    {
        HttpWebResponse response = null;
        FileStream fileStream = null;

        if (Url() == null)
        {
            // A missing URL is rejected before anything is sent.
            throw new ArgumentNullException(EncodedStringTable.ResolveString(905007171), EncodedStringTable.ResolveString(905007161));
        }

        // The name is uppercased first, so it is matched without regard to case.
        method = method.ToUpper();
        if (method != EncodedStringTable.ResolveString(905011900) && method != EncodedStringTable.ResolveString(905003544))
        {
            throw new Exception(EncodedStringTable.ResolveString(905007137));
        }

        StringBuilder query = new StringBuilder();
        string encoded;

        foreach (string key in parameters.Keys)
        {
            // Only values are URL-encoded, using the system default encoding; keys are written as
            // given. For the body method, the encoded value also has one resolved string replaced
            // by another.
            encoded = System.Web.HttpUtility.UrlEncode(parameters[key], System.Text.Encoding.Default);
            query.AppendFormat(EncodedStringTable.ResolveString(905007186), key, method == EncodedStringTable.ResolveString(905011900) ? encoded :
                System.Text.Encoding.Default.GetString(System.Text.Encoding.Default.GetBytes(encoded)).Replace(EncodedStringTable.ResolveString(905017645), EncodedStringTable.ResolveString(905007111)));
        }

        if (query.Length > 0)
        {
            // Drops the last character of the joined pairs. An empty parameter set leaves the
            // query empty.
            query.Length--;
        }

        int totalBytes = 0;

        try
        {
            string requestUrl;
            byte[] data;

            if (method == EncodedStringTable.ResolveString(905011900))
            {
                // The query is joined onto the URL only when it is non-empty, so an empty set
                // requests the bare URL.
                if (query.Length > 0)
                {
                    requestUrl = string.Format(EncodedStringTable.ResolveString(905009151), Url(), query.ToString());
                }
                else
                {
                    requestUrl = Url();
                }

                currentRequest = (HttpWebRequest)HttpWebRequest.Create(requestUrl);
                currentRequest.CookieContainer = cookies;
            }
            else
            {
                currentRequest = (HttpWebRequest)HttpWebRequest.Create(Url());
                currentRequest.CookieContainer = cookies;
            }

            currentRequest.Method = method;
            currentRequest.ContentType = EncodedStringTable.ResolveString(905009129);
            // The timeout is in milliseconds, so the response must start within 30 seconds.
            currentRequest.Timeout = 30000;

            if (method == EncodedStringTable.ResolveString(905003544))
            {
                // The body is the query in the default encoding. ContentLength must be set to its
                // byte count before the request stream is opened.
                data = System.Text.Encoding.Default.GetBytes(query.ToString());
                currentRequest.ContentLength = data.Length;

                System.IO.Stream requestStream = currentRequest.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();
            }

            response = (HttpWebResponse)currentRequest.GetResponse();

            // The buffer is 16384 bytes unless a smaller positive limit is set. For example,
            // maxBytes 0 or 20000 gives 16384, and maxBytes 5000 gives 5000.
            int bufferSize = maxBytes == 0 || maxBytes > 16384 ? 16384 : maxBytes;
            System.IO.Stream responseStream = response.GetResponseStream();
            byte[] buffer = new byte[bufferSize];

            // The first read comes before the file is created, so an error while getting or
            // starting the reply returns -1 with no file made. An empty reply still creates an
            // empty file.
            int bytesRead = responseStream.Read(buffer, 0, bufferSize);

            fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

            while (bytesRead > 0)
            {
                if (cancelEvent != null)
                {
                    lock (cancelEvent)
                    {
                        // Waits at most one millisecond. A signaled event ends the download with
                        // -1, and the finally block then deletes the partial file. The class never
                        // resets the event, so once it is signaled, later downloads on this
                        // instance also stop at their first chunk.
                        if (cancelEvent.WaitOne(1, false))
                        {
                            return -1;
                        }
                    }
                }

                fileStream.Write(buffer, 0, bytesRead);                           // 写源文件
                totalBytes += bytesRead;
                // The next chunk is read before progress is reported, so handlers receive the
                // total already written.
                bytesRead = responseStream.Read(buffer, 0, bufferSize);           // 读源文件

                if (progress != null)
                {
                    progress(Url(), totalBytes);                                  // 触发状态事件
                }

                // Whole chunks are written before this check, so the file can exceed the limit.
                // With maxBytes 20000 and full 16384-byte reads, the loop stops after 32768 bytes.
                if (maxBytes > 0 && totalBytes >= maxBytes)
                {
                    break;
                }
            }

            fileStream.Close();
            // Cleared so the finally block does not close the stream a second time.
            fileStream = null;
        }
        catch (System.Exception)
        {
            return -1;
        }
        finally
        {
            if (response != null)
            {
                response.Close();
            }

            if (fileStream != null)
            {
                fileStream.Close();
            }

            // The file stream is closed above this point because an open handle would block the
            // delete. Deletion is tried up to five times, 100 ms apart, and the file stays if
            // every attempt fails.
            if (cancelEvent != null)
            {
                if (cancelEvent.WaitOne(0, false))
                {
                    for (int retries = 5; retries > 0; retries--)
                    {
                        try
                        {
                            File.Delete(filePath);
                            break;
                        }
                        catch
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
            }
        }

        // Returns the number of bytes written. A result of -1 means cancelled or failed, and 0
        // means an empty reply.
        return totalBytes;
    }

    /// <summary>
    /// POST/GET方式提交
    /// </summary>
    /// <param name="method">POST=httpPost/GET=httpGet</param>
    /// <returns>返回数据</returns>
    public string SendRequest(string method)
    {
        HttpWebResponse response = null;

        if (Url() == null)
        {
            throw new ArgumentNullException(EncodedStringTable.ResolveString(905007171), EncodedStringTable.ResolveString(905007161));
        }

        method = method.ToUpper();
        if (method != EncodedStringTable.ResolveString(905011900) && method != EncodedStringTable.ResolveString(905003544))
        {
            throw new Exception(EncodedStringTable.ResolveString(905007137));
        }

        StringBuilder builder = new StringBuilder();
        string encoded;

        foreach (string key in parameters.Keys)
        {
            encoded = System.Web.HttpUtility.UrlEncode(parameters[key], System.Text.Encoding.Default);
            builder.AppendFormat(EncodedStringTable.ResolveString(905007186), key, method == EncodedStringTable.ResolveString(905011900) ? encoded :
                System.Text.Encoding.Default.GetString(System.Text.Encoding.Default.GetBytes(encoded)).Replace(EncodedStringTable.ResolveString(905017645), EncodedStringTable.ResolveString(905007111)));
        }

        if (builder.Length > 0)
        {
            builder.Length--;
        }

        try
        {
            string requestUrl;
            byte[] data;

            if (method == EncodedStringTable.ResolveString(905011900))
            {
                if (builder.Length > 0)
                {
                    requestUrl = string.Format(EncodedStringTable.ResolveString(905009151), Url(), builder.ToString());
                }
                else
                {
                    requestUrl = Url();
                }

                currentRequest = (HttpWebRequest)HttpWebRequest.Create(requestUrl);
                currentRequest.CookieContainer = cookies;
            }
            else
            {
                currentRequest = (HttpWebRequest)HttpWebRequest.Create(Url());
                currentRequest.CookieContainer = cookies;
            }

            currentRequest.UserAgent = userAgent;
            currentRequest.Method = method;
            currentRequest.ContentType = EncodedStringTable.ResolveString(905009129);
            currentRequest.Timeout = 30000;

            if (method == EncodedStringTable.ResolveString(905003544))
            {
                data = System.Text.Encoding.Default.GetBytes(builder.ToString());
                currentRequest.ContentLength = data.Length;

                Stream requestStream = currentRequest.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();
            }

            response = (HttpWebResponse)currentRequest.GetResponse();

            // Decodes with the system default encoding, not with a charset taken from the response
            // headers.
            Stream responseStream = response.GetResponseStream();
            Encoding encoding = System.Text.Encoding.Default;

            StreamReader reader = new StreamReader(responseStream, encoding);
            char[] buffer = new char[8192];
            int charsRead = reader.Read(buffer, 0, 8192);
            int totalChars = 0;

            // The builder that held the query is reused to collect the reply, so it must be
            // emptied first.
            builder.Length = 0;

            while (charsRead > 0)
            {
                string chunk = new string(buffer, 0, charsRead);
                builder.Append(chunk);
                totalChars += charsRead;
                charsRead = reader.Read(buffer, 0, 8192);

                if (progress != null)
                {
                    progress(Url(), totalChars);
                }

                // Counts characters, not bytes, against maxBytes, and stops only after the chunk
                // that reaches the limit. With maxBytes 10000 and full 8192-character reads, it
                // returns 16384 characters.
                if (maxBytes > 0 && totalChars >= maxBytes)
                {
                    break;
                }
            }
        }
        catch (System.Exception ex)
        {
            // Any failure reaches the caller, and the finally block still closes the response.
            throw ex;
        }
        finally
        {
            if (response != null)
            {
                response.Close();
            }
        }

        return builder.ToString();
    }
}
