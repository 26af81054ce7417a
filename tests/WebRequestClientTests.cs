/*
 * Tests WebRequestClient against a SignInService that each test starts; its echo replies with the
 * method, path and query, a newline, then the body. GetTempFileName creates the target file, and
 * Dispose deletes it. The tests cover the reply and progress, refusals, truncation at maxBytes,
 * and -1 on cancel or an unreachable server.
 */
using System;
using System.IO;
using Xunit;

public sealed class WebRequestClientTests : IDisposable
{
    private readonly SignInService service = new SignInService();

    private readonly string post = EncodedStringTable.ResolveString(905003544);

    private readonly string file = Path.GetTempFileName();

    public WebRequestClientTests()
    {
        service.Start();
    }

    public void Dispose()
    {
        service.Stop();
        File.Delete(file);
    }

    [Fact]
    public void SendRequestReturnsTheReplyAndReportsProgress()
    {
        WebRequestClient client = new WebRequestClient();
        client.Url(service.BaseUrl() + "echo?page=1");
        string progressUrl = null;
        int progressCount = 0;
        client.AddProgress((url, count) => { progressUrl = url; progressCount = count; });

        string reply = client.SendRequest(post);

        // The body after the newline is empty, so the request sends no body.
        Assert.Equal(post + " /echo?page=1\n", reply);
        Assert.Equal(client.Url(), progressUrl);
        // The reply is ASCII, so its character count equals the byte count reported to progress.
        Assert.Equal(reply.Length, progressCount);
    }

    [Fact]
    public void SendRequestRefusesNoUrlAndAnUnknownMethod()
    {
        WebRequestClient client = new WebRequestClient();
        // Url was never set, so the call has no address.
        Assert.Throws<ArgumentNullException>(() => client.SendRequest(post));

        client.Url(service.BaseUrl());
        // Only the exact base Exception type matches here.
        Assert.Throws<Exception>(() => client.SendRequest("PUT"));
    }

    [Fact]
    public void DownloadFileWritesTheReplyUpToMaxBytes()
    {
        WebRequestClient client = new WebRequestClient();
        client.Url(service.BaseUrl() + "echo");
        string expected = post + " /echo\n";

        // The returned count is the number of bytes written, which equals Length for ASCII text.
        Assert.Equal(expected.Length, client.DownloadFile(post, file));
        Assert.Equal(expected, File.ReadAllText(file));

        // With a limit of 4, the download overwrites the file with just the first four characters.
        client.maxBytes = 4;
        Assert.Equal(4, client.DownloadFile(post, file));
        Assert.Equal(expected.Substring(0, 4), File.ReadAllText(file));
    }

    [Fact]
    public void DownloadFileGivesMinusOneWhenCancelledOrUnreachable()
    {
        WebRequestClient client = new WebRequestClient();
        client.Url(service.BaseUrl() + "echo");
        // Setting the cancel event beforehand makes the call return -1, and the file that
        // GetTempFileName created is gone afterwards.
        client.cancelEvent.Set();

        Assert.Equal(-1, client.DownloadFile(post, file));
        Assert.False(File.Exists(file));

        client.cancelEvent.Reset();
        // Once the server stops, the connection fails, which also gives -1.
        service.Stop();
        Assert.Equal(-1, client.DownloadFile(post, file));
    }
}
