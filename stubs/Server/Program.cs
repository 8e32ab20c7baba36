// Заглушка игрового сервера: приложение ASP.NET Core с хабом SignalR NetWorkGame, аккаунты хранятся в памяти.
// Слушает адрес из --urls (127.0.0.1). Каждый ответ — сообщение "otvet" с массивом значений, первое — код.
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
var app = builder.Build();
app.MapHub<NetWorkGame>("/NetWorkGame");
app.Run();

class Player
{
    public string FullName = "", Password = "";
    public int Record, Games, TotalScore, GameTime, Help;
}

class NetWorkGame : Hub
{
    static readonly Dictionary<string, Player> players = new();

    static Task Otvet(IClientProxy to, params object[] values) => to.SendAsync("otvet", values);

    public Task RegistrationNewPerson(string fullName, string login, string password)
    {
        lock (players)
        {
            if (players.ContainsKey(login)) return Otvet(Clients.Caller, "1");
            players[login] = new Player { FullName = fullName, Password = password };
        }
        return Otvet(Clients.Caller, "2");
    }

    public Task AutrizationPerson(string login, string password)
    {
        lock (players)
        {
            if (!players.TryGetValue(login, out var player)) return Otvet(Clients.Caller, "5");
            return Otvet(Clients.Caller, player.Password == password ? "3" : "4");
        }
    }

    public Task CountTable()
    {
        lock (players) return Otvet(Clients.Caller, "6", players.Count);
    }

    public Task NewPersonStat(string fullName, string login, int record, int games, int totalScore, int gameTime, int help)
    {
        lock (players)
            if (players.TryGetValue(login, out var p))
                (p.Record, p.Games, p.TotalScore, p.GameTime, p.Help) = (record, games, totalScore, gameTime, help);
        return Otvet(Clients.Caller, "7");
    }

    public Task PersonStat(string login)
    {
        lock (players)
        {
            var p = players.GetValueOrDefault(login) ?? new Player();
            return Otvet(Clients.Caller, "8", p.FullName, p.Record, p.Games, p.TotalScore, p.GameTime, p.Help);
        }
    }

    public Task TopScore()
    {
        lock (players)
        {
            var lines = players.Values.OrderByDescending(p => p.Record).Select((p, i) => $"{i + 1}. {p.FullName} {p.Record}");
            return Otvet(Clients.Caller, "9", string.Join(Environment.NewLine, lines));
        }
    }

    public Task OnlinePerson(string login) => Otvet(Clients.Others, "47", login);

    public Task IamOnline(string login) => Otvet(Clients.All, "48", login);

    public Task NewMessagePerson(string fullName, string text) => Otvet(Clients.All, "80", fullName, text);
}
