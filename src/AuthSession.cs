/*
 * Holds one user's login state against a web service and changes it through two network calls.
 * Login builds a WebRequestClient aimed at ServerUrl plus a resolved path. It sends the user name
 * with an MD5 hash of the password and/or an existing session key, then reads the new session key
 * from an attribute of the XML reply. Logout sends the stored user name and session key back and
 * clears them when the reply starts with a resolved prefix. ServerUrl must be set before either
 * call. Each outcome either raises the logged-in or logged-out handlers or leaves a status message
 * in Ticket.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;

public sealed class AuthSession
{
    private EventHandler loggedInHandler;

    private EventHandler loggedOutHandler;

    private bool isLoggedIn;

    /// <summary>
    /// Holds the last status message. Each failure path sets it to a resolved message, a successful
    /// Login sets it to null, and a successful Logout leaves it unchanged.
    /// </summary>
    private string ticket;

    private string userName;

    private string sessionKey;

    private string serverUrl;

    public AuthSession()
    {
    }

    /// <summary>
    /// Is User Authenticated. 登陆验证标识
    /// </summary>
    public bool IsLoggedIn()
    {
        return isLoggedIn;
    }

    /// <summary>
    /// Is User Authenticated. 登陆验证标识
    /// </summary>
    public void IsLoggedIn(bool value)
    {
        isLoggedIn = value;
    }

    /// <summary>
    /// The status message from the service. 验证结果
    /// </summary>
    public string Ticket()
    {
        return ticket;
    }

    /// <summary>
    /// The status message from the service. 验证结果
    /// </summary>
    public void Ticket(string value)
    {
        ticket = value;
    }

    /// <summary>
    /// Name of the logged in user. 用户名
    /// </summary>
    public string UserName()
    {
        return userName;
    }

    /// <summary>
    /// Name of the logged in user. 用户名
    /// </summary>
    public void UserName(string value)
    {
        userName = value;
    }

    /// <summary>
    /// Session Id. 验证值
    /// </summary>
    public string SessionKey()
    {
        return sessionKey;
    }

    /// <summary>
    /// Session Id. 验证值
    /// </summary>
    public void SessionKey(string value)
    {
        sessionKey = value;
    }

    /// <summary>
    /// Webservice URL. 登陆接口
    /// </summary>
    public string ServerUrl()
    {
        return serverUrl;
    }

    /// <summary>
    /// Webservice URL. 登陆接口
    /// </summary>
    public void ServerUrl(string value)
    {
        serverUrl = value;
    }

    /// <summary>
    /// Adds a handler to the login event. 登陆验证成功事件
    /// </summary>
    public void AddLoggedIn(EventHandler handler)
    {
        // Lock-free add: reads the current delegate, combines the handler into a new one, and
        // swaps it in only if the field still holds the value read. If another thread changed the
        // field meanwhile, CompareExchange returns that newer value and the loop retries with it,
        // so no concurrent add or remove is lost. The other three add/remove methods follow the
        // same pattern.
        EventHandler current = loggedInHandler;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref loggedInHandler, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Removes a handler from the login event. 登陆验证成功事件
    /// </summary>
    public void RemoveLoggedIn(EventHandler handler)
    {
        EventHandler current = loggedInHandler;
        EventHandler previous;
        do
        {
            previous = current;
            // Removing a handler that was never added returns the list unchanged, so the swap
            // succeeds and the loop ends.
            EventHandler combined = (EventHandler)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref loggedInHandler, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Adds a handler to the logout event. 验证失效
    /// </summary>
    public void AddLoggedOut(EventHandler handler)
    {
        EventHandler current = loggedOutHandler;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref loggedOutHandler, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Removes a handler from the logout event. 验证失效
    /// </summary>
    public void RemoveLoggedOut(EventHandler handler)
    {
        EventHandler current = loggedOutHandler;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref loggedOutHandler, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Authenticates the user with the service. The session key is
    /// available through SessionKey() upon successful login.
    /// 登陆验证
    /// </summary>
    public void Login(string userName, string password, string sessionKey)
    {
        // Because && binds tighter than ||, this rejects a null or empty user name, or any user
        // name when both password and session key are empty. A session key alone is enough to
        // attempt a login.
        if (string.IsNullOrEmpty(userName) || !string.IsNullOrEmpty(userName) 
            && string.IsNullOrEmpty(password) && string.IsNullOrEmpty(sessionKey))
        {
            IsLoggedIn(false);
            Ticket(EncodedStringTable.ResolveString(905007531));
            return;
        }

        WebRequestClient client = new WebRequestClient();
        client.Url(ServerUrl() + EncodedStringTable.ResolveString(905007506));

        client.parameters.Add(EncodedStringTable.ResolveString(905007490), userName);

        if (!string.IsNullOrEmpty(password))
        {
            // Only the MD5 hex digest of the password is sent, not the password text.
            client.parameters.Add(EncodedStringTable.ResolveString(905007482), Utils.ComputeMd5(password));
        }

        if (!string.IsNullOrEmpty(sessionKey))
        {
            client.parameters.Add(EncodedStringTable.ResolveString(905003552), sessionKey);
        }

        try
        {
            // Exceptions from the request itself reach the outer catch, while those from reading
            // the reply reach the inner one, so each case leaves its own Ticket message.
            string response = client.SendRequest(EncodedStringTable.ResolveString(905003544));

            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(response);

                XmlNode node = document.SelectSingleNode(EncodedStringTable.ResolveString(905007474));
                // Success needs the node, the attribute and a non-empty attribute value. The
                // attribute name is the same resolved string used as the session key parameter
                // name.
                if (node != null && node.Attributes[EncodedStringTable.ResolveString(905003552)] != null &&
                    !string.IsNullOrEmpty(node.Attributes[EncodedStringTable.ResolveString(905003552)].Value))
                {
                    // State is stored before the event is raised, so handlers already see
                    // IsLoggedIn true and the new SessionKey.
                    UserName(userName);
                    SessionKey(node.Attributes[EncodedStringTable.ResolveString(905003552)].Value);
                    IsLoggedIn(true);
                    Ticket(null);

                    // A handler that throws is caught by the inner catch below, which sets
                    // IsLoggedIn back to false and replaces Ticket even though the key was stored.
                    if (loggedInHandler != null)
                    {
                        loggedInHandler(this, EventArgs.Empty);
                    }
                }
                else
                {
                    IsLoggedIn(false);
                    Ticket(EncodedStringTable.ResolveString(905004765));
                }
            }
            catch (Exception)
            {
                IsLoggedIn(false);
                Ticket(EncodedStringTable.ResolveString(905007469));
            }
        }
        catch (Exception)
        {
            IsLoggedIn(false);
            Ticket(EncodedStringTable.ResolveString(905007439));
        }
    }

    /// <summary>
    /// Ends the session with the service. 终止验证
    /// </summary>
    public void Logout()
    {
        // With no login there is nothing to end, so no request is sent and no event is raised.
        if (!IsLoggedIn())
        {
            return;
        }

        WebRequestClient client = new WebRequestClient();
        client.Url(ServerUrl() + EncodedStringTable.ResolveString(905007415));

        client.parameters.Add(EncodedStringTable.ResolveString(905007490), UserName());
        client.parameters.Add(EncodedStringTable.ResolveString(905003552), SessionKey());

        try
        {
            string response = client.SendRequest(EncodedStringTable.ResolveString(905003544));

            // Success is judged only by the reply's prefix. Any other reply leaves the user logged
            // in, with no Ticket change and no event.
            if (response.StartsWith(EncodedStringTable.ResolveString(905015352)))
            {
                IsLoggedIn(false);
                UserName(null);
                SessionKey(null);

                if (loggedOutHandler != null)
                {
                    loggedOutHandler(this, EventArgs.Empty);
                }
            }
        }
        catch (System.Exception)
        {
            // A failed request keeps IsLoggedIn, UserName and SessionKey as they were, so Logout
            // can be called again.
            Ticket(EncodedStringTable.ResolveString(905007398));
        }
    }
}
