/*
 * Starts a local sign-in service, runs each library job once against it or on local data, and
 * prints one console line per result. Start has to come first, because BaseUrl stays null until
 * Start picks a port, and every request below builds on that URL. The jobs run in this order:
 * sign-in and sign-out, a form request and a download, a TripleDES round trip and MD5, a
 * parent-process lookup, number parsing, a WMI property read, formatted entries and Normalize.
 * Stop runs last.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;

/// <summary>
/// Runs each job of the library once, against the sign-in stand-in, and prints a line for it.
/// </summary>
public sealed class Program
{
    /// <summary>
    /// Signs in as USER with PASSWORD (a default pair when none is given), then runs the other jobs.
    /// </summary>
    public static void Main(string[] args)
    {
        // The first argument is the user and the second the password, and each one falls back to
        // its default when it is missing.
        string user = args.Length > 0 ? args[0] : "player";
        string password = args.Length > 1 ? args[1] : "secret";
        // The method text from table id 905003544 goes to both SendRequest and DownloadFile.
        string post = EncodedStringTable.ResolveString(905003544);

        SignInService service = new SignInService();
        service.Start();

        AuthSession session = new AuthSession();
        session.ServerUrl(service.BaseUrl());
        session.Login(user, password, null);
        // The session key is printed on success, and otherwise the Ticket, which the tests show
        // holds the failure text.
        Console.WriteLine("Signed in: {0} ({1})", session.IsLoggedIn(), session.IsLoggedIn() ? session.SessionKey() : session.Ticket());
        session.Logout();
        Console.WriteLine("Signed in after sign-out: {0}", session.IsLoggedIn());

        WebRequestClient client = new WebRequestClient();
        // "form" matches neither sign-in path in SignInService.Reply, so the service echoes the
        // method, path and body back.
        client.Url(service.BaseUrl() + "form");
        client.parameters.Add("user", user);
        Console.WriteLine("Form request's reply: {0}", client.SendRequest(post).TrimEnd());
        string file = Path.Combine(Path.GetTempPath(), "example-download.txt");
        Console.WriteLine("Downloaded to {0}: {1} bytes", file, client.DownloadFile(post, file));

        // The key is 24 ASCII characters, so 24 bytes, and the tests show that a shorter key
        // throws.
        string key = "an example key: 24 bytes";
        string cipher = TripleDesCrypto.Encrypt(password, key);
        Console.WriteLine("TripleDES: {0}, decrypted: {1}", cipher, TripleDesCrypto.Decrypt(cipher, key));
        Console.WriteLine("MD5: {0}", Utils.ComputeMd5(password));

        // This needs a sleep executable on PATH, and the child's parent is this process.
        Process child = Process.Start("sleep", "5");
        Console.WriteLine("Parent of {0}: {1} ({2})", child.Id, ProcessQuery.GetProcessName(child.Id), ProcessQuery.GetProcessId(child.Id));
        child.Kill();

        Console.WriteLine("ToInt and ToDecimal of \"42\": {0}, {1}", Utils.ToInt("42"), Utils.ToDecimal("42"));

        ManagementObject system = new ManagementObject();
        system.Properties.Add("Caption", "Example system");
        Console.WriteLine("WMI Caption: {0}", Utils.GetWmiProperty(system, "Caption"));

        Console.WriteLine("Formatted entries: {0}", string.Join(", ", Utils.GetFormattedEntries()));
        Console.WriteLine("Normalize(\"Some TEXT\"): {0}", Utils.Normalize("Some TEXT"));

        // Closing the listener makes the serving thread's GetContext throw, which ends its loop.
        service.Stop();
    }
}
