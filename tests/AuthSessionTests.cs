/*
 * Tests AuthSession against a SignInService that each test's constructor starts and Dispose stops;
 * xUnit creates a new instance per test, so every test gets its own free port. It covers sign-in
 * and sign-out with event counts, refusal of empty credentials, a reply that is not XML, an
 * unreachable server, and a failed sign-out.
 */
using System;
using Xunit;

public sealed class AuthSessionTests : IDisposable
{
    private readonly SignInService service = new SignInService();

    public AuthSessionTests()
    {
        service.Start();
    }

    public void Dispose()
    {
        service.Stop();
    }

    [Fact]
    public void LoginKeepsTheServedKeyAndLogoutClearsIt()
    {
        AuthSession session = new AuthSession();
        session.ServerUrl(service.BaseUrl());
        int loggedIn = 0, loggedOut = 0;
        session.AddLoggedIn((sender, e) => loggedIn++);
        session.AddLoggedOut((sender, e) => loggedOut++);

        // The service answers with an XML element whose attribute is a new Guid, which is why the
        // key must parse as a Guid.
        session.Login("player", "secret", null);

        Assert.True(session.IsLoggedIn());
        Assert.Equal("player", session.UserName());
        Assert.True(Guid.TryParse(session.SessionKey(), out _));
        Assert.Null(session.Ticket());
        Assert.Equal(1, loggedIn);

        session.Logout();

        Assert.False(session.IsLoggedIn());
        Assert.Null(session.UserName());
        Assert.Null(session.SessionKey());
        Assert.Equal(1, loggedOut);
    }

    [Fact]
    public void LoginWithoutUserOrSecretIsRefusedBeforeAnyRequest()
    {
        AuthSession session = new AuthSession();

        // On refusal, Ticket holds the failure text; it is cleared before the second case so that
        // the leftover value cannot pass its assert.
        session.Login(string.Empty, "secret", null);
        Assert.False(session.IsLoggedIn());
        Assert.Equal(EncodedStringTable.ResolveString(905007531), session.Ticket());

        session.Ticket(null);
        session.Login("player", null, string.Empty);
        Assert.False(session.IsLoggedIn());
        Assert.Equal(EncodedStringTable.ResolveString(905007531), session.Ticket());
    }

    [Fact]
    public void LoginReportsAnUnreachableServerAndAReplyThatIsNotXml()
    {
        AuthSession session = new AuthSession();

        // Under "echo/" the service echoes plain text, so parsing the reply as XML fails.
        session.ServerUrl(service.BaseUrl() + "echo/");
        session.Login("player", "secret", null);
        Assert.False(session.IsLoggedIn());
        Assert.Equal(EncodedStringTable.ResolveString(905007469), session.Ticket());

        // BaseUrl keeps its old value, but nothing listens on that port any more, so the
        // connection fails.
        service.Stop();
        session.ServerUrl(service.BaseUrl());
        session.Login("player", "secret", null);
        Assert.False(session.IsLoggedIn());
        Assert.Equal(EncodedStringTable.ResolveString(905007439), session.Ticket());
    }

    [Fact]
    public void LogoutWithTheServerGoneKeepsTheSession()
    {
        AuthSession session = new AuthSession();
        session.ServerUrl(service.BaseUrl());
        // The test expects that giving a key without a password signs in, since the session is
        // still signed in after the failed sign-out.
        session.Login("player", null, "earlier-key");

        service.Stop();
        session.Logout();

        Assert.True(session.IsLoggedIn());
        Assert.Equal(EncodedStringTable.ResolveString(905007398), session.Ticket());
    }
}
