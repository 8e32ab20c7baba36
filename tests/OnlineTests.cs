/*
 * Starts the stub game server in-process on a free loopback port, loads scenes against it, and
 * runs frames until the server's replies show up in texts and PlayerPrefs. The server starts once,
 * through the static url field, and keeps its accounts in memory for all tests, so each test uses
 * fresh logins from NewLogin. Two scenes on one server act as two players for the online count and
 * the chat.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using static GameTests;

// Сцены подключаются к настоящей заглушке сервера, запущенной на 127.0.0.1.
public class OnlineTests
{
    static readonly string url = StartServer();

    public OnlineTests() { Engine.Clear(); PlayerPrefs.DeleteAll(); }

    /// <summary>
    /// Binding to port 0 makes the OS pick a free port; the listener is stopped so the server can
    /// take that port. The server's entry point runs on a background thread. Then a connect is
    /// tried up to 100 times, 100 ms apart, so the wait is at most about 10 s. The address is
    /// returned even if no connect succeeded.
    /// </summary>
    static string StartServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var main = Assembly.Load("Server").EntryPoint;
        new Thread(() => main.Invoke(null, new object[] { new[] { "--urls", address } })) { IsBackground = true }.Start();
        for (var i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", new Uri(address).Port).Dispose(); break; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        return address;
    }

    // Кадры идут, пока не придут ответы сервера.
    static void Until(Scene s, Func<bool> done)
    {
        // Replies arrive on other threads and are applied in frames, so each of at most 400 frames
        // is followed by 10 ms of sleep. The assert fails the test if the condition never holds.
        for (var i = 0; i < 400 && !done(); i++)
        {
            s.Wait(1 / 60f);
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    /// <summary>
    /// OnClikReg is the script's own method name, so it is spelled exactly that way.
    /// </summary>
    static void Register(Scene s, string fullName, string login, string password)
    {
        s.Do("set RegFullName " + fullName);
        s.Do("set RegLogin " + login);
        s.Do("set RegPassword " + password);
        s.Do("OnClikReg");
    }

    /// <summary>
    /// "N" gives 32 hex digits with no dashes; the leading "p" makes the login start with a letter.
    /// </summary>
    static string NewLogin() => "p" + Guid.NewGuid().ToString("N");

    [Fact]
    public void OnlineCountGrowsWithAnotherConnectedPlayer()
    {
        var a = Load(url);
        Load(url);
        // Both scenes connect, and after about 10 s of frames the count must reach at least 2.
        a.Wait(10.1f);
        Until(a, () => int.TryParse(Text(a, "OnlineText"), out var n) && n >= 2);
    }

    [Fact]
    public void OnlineStatisticsWithoutInternetShowsErrorForFourSeconds()
    {
        // Loaded without a URL, so the error screen shows and hides itself after 4 s.
        var s = Load();
        s.Do("OnClickStat");
        s.Do("OnClickStatOnline");
        Assert.True(Active(s, "CanvasErorr"));
        Assert.Equal("Нет интернета", Text(s, "ErorrText"));
        s.Wait(4.1f);
        Assert.False(Active(s, "CanvasErorr"));
    }

    [Fact]
    public void RegistrationChecksFieldsAndLoginThenLoadsTable()
    {
        var s = Load(url);
        // The record is stored after Load but before registering, and the top table must then show
        // "Иван 300".
        PlayerPrefs.SetInt("RecordScore", 300);
        var login = NewLogin();
        s.Do("OnClickStat");
        s.Do("OnClickStatOnline");
        Assert.True(Active(s, "CanvasVhod"));
        Assert.False(Active(s, "CanvasOnlineStat") || Active(s, "CanvasStat"));
        s.Do("OnClikVhodReg");
        s.Do("OnClikReg");
        Assert.Equal("Ни одно из полей, не должно быть пустым!", Text(s, "ConsolReg"));
        Register(s, "Иван", login, "123");
        Until(s, () => Text(s, "TopScore").Contains("Иван 300"));
        Assert.Equal(login, PlayerPrefs.GetString("PlayerLogin"));
        Assert.True(Active(s, "CanvasOnlineStat"));
        Assert.False(Active(s, "CanvasReg"));
        Assert.Matches(@"^Зарегистрировано:\[\d+\]$", Text(s, "OnlineTextTop"));
        Assert.Equal("Name:Иван Score 300 Game: 0 Всего очков 0 Time 1 Help 0", Text(s, "OnlineTextMyStat"));

        s.Do("OnClikOnlineEixt");
        s.Do("OnClickStatOnline");
        s.Do("OnClikVhodReg");
        Register(s, "Другой", login, "456");
        // The same login a second time gets the "already exists" message.
        Until(s, () => Text(s, "ConsolReg") == "Сожалеем, но аккаунт с таким логином, уже существует..");
    }

    [Fact]
    public void LoginChecksFieldsPasswordAndAccount()
    {
        var s = Load(url);
        var login = NewLogin();
        var anna = NewLogin();
        Register(s, "Анна", anna, "pa");
        Until(s, () => Text(s, "OnlineTextMyStat").StartsWith("Name:Анна"));
        s.Do("OnClikOnlineEixt");
        s.Do("OnClickStatOnline");
        s.Do("OnClikVhodReg");
        Register(s, "Пётр", login, "pw");
        Until(s, () => Text(s, "OnlineTextMyStat").StartsWith("Name:Пётр"));
        s.Do("OnClikOnlineEixt");
        // Leaving online stats stores the literal string "null" as PlayerLogin.
        Assert.Equal("null", PlayerPrefs.GetString("PlayerLogin"));
        Assert.True(Active(s, "CanvasMenu"));
        Assert.False(Active(s, "CanvasOnlineStat"));

        s.Do("OnClickStatOnline");
        s.Do("OnClikVhod");
        Assert.Equal("Вы не ввели логин или пароль!", Text(s, "ConsolVhod"));
        s.Do("set Login " + login);
        s.Do("set Password bad");
        s.Do("OnClikVhod");
        Until(s, () => Text(s, "ConsolVhod") == "Не правильный пароль!");
        s.Do("set Login " + NewLogin());
        s.Do("OnClikVhod");
        Until(s, () => Text(s, "ConsolVhod") == "Аккаунта не существует!");
        s.Do("set Login " + login);
        s.Do("set Password pw");
        s.Do("OnClikVhod");
        Until(s, () => Active(s, "CanvasOnlineStat") && !Active(s, "CanvasVhod"));
        Assert.Equal(login, PlayerPrefs.GetString("PlayerLogin"));
        s.Do("OnClikRegOnlineMenu");
        Assert.True(Active(s, "CanvasMenu"));
        Assert.False(Active(s, "CanvasOnlineStat"));
        s.Do("OnClickStatOnline");
        Assert.True(Active(s, "CanvasOnlineStat"));

        // Вход в другой аккаунт берёт полное имя с сервера, а не из формы регистрации.
        s.Do("OnClikOnlineEixt");
        s.Do("OnClickStatOnline");
        s.Do("set Login " + anna);
        s.Do("set Password pa");
        s.Do("OnClikVhod");
        Until(s, () => PlayerPrefs.GetString("PlayerLogin") == anna && Text(s, "OnlineTextMyStat").StartsWith("Name:Анна"));
        Assert.Equal("Анна", PlayerPrefs.GetString("PlayerFullName"));
    }

    [Fact]
    public void ChatMessageReachesOtherPlayer()
    {
        // Set before both loads, so messages from b are signed Анна.
        PlayerPrefs.SetString("PlayerFullName", "Анна");
        var a = Load(url);
        var b = Load(url);
        b.Do("set Message привет");
        b.Do("OnClikSendMessage");
        // The input is emptied as soon as the message is sent.
        Assert.Equal(string.Empty, b.objects["Message"].GetComponent<UnityEngine.UI.InputField>().text);
        Until(a, () => Text(a, "OnlineChat") == "Анна:привет" + Environment.NewLine);

        // Два ответа за один кадр оба доходят.
        b.Do("set Message раз");
        b.Do("OnClikSendMessage");
        b.Do("set Message два");
        b.Do("OnClikSendMessage");
        // The pause lets both replies arrive before a runs a frame, so one frame has to handle two
        // messages.
        Thread.Sleep(500);
        Until(a, () => Text(a, "OnlineChat").EndsWith("Анна:раз" + Environment.NewLine + "Анна:два" + Environment.NewLine));
    }

    [Fact]
    public void NavigationBackFromLoginAndRegistration()
    {
        var s = Load(url);
        s.Do("OnClickStat");
        s.Do("OnClickStatOnline");
        s.Do("OnClikVhodMenu");
        Assert.True(Active(s, "CanvasMenu"));
        Assert.False(Active(s, "CanvasVhod"));
        s.Do("OnClickStat");
        s.Do("OnClickStatOnline");
        s.Do("OnClikVhodReg");
        Assert.True(Active(s, "CanvasReg"));
        s.Do("OnClikRegMenu");
        Assert.True(Active(s, "CanvasMenu"));
        Assert.False(Active(s, "CanvasReg"));
    }
}
