// Замена клиента uSignalR (uSignalR.Hubs) по его вызовам из src/: передаёт работу пакету Microsoft.AspNetCore.SignalR.Client.
// Хаб живёт по адресу url + имя хаба; сервер шлёт значения каждого сообщения одним массивом.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Client = Microsoft.AspNetCore.SignalR.Client.HubConnection;

namespace uSignalR.Hubs
{
    public class HubConnection
    {
        readonly string url;
        readonly List<Client> clients = new List<Client>();

        public HubConnection(string url) { this.url = url; }

        public IHubProxy CreateProxy(string hubName)
        {
            var client = new HubConnectionBuilder().WithUrl(url.TrimEnd('/') + "/" + hubName).Build();
            clients.Add(client);
            return new HubProxy(client);
        }

        public void Start() => clients.ForEach(c => c.StartAsync().GetAwaiter().GetResult());
    }

    public interface IHubProxy
    {
        Subscription Subscribe(string eventName);
        Task Invoke(string method, params object[] args);
    }

    public class Subscription
    {
        public event Action<object[]> Data;
        internal void Raise(object[] values) => Data?.Invoke(values);
    }

    class HubProxy : IHubProxy
    {
        readonly Client client;

        public HubProxy(Client client) { this.client = client; }

        public Subscription Subscribe(string eventName)
        {
            var subscription = new Subscription();
            client.On(eventName, new[] { typeof(object[]) }, (args, _) => { subscription.Raise((object[])args[0]); return Task.CompletedTask; }, null);
            return subscription;
        }

        public Task Invoke(string method, params object[] args) => client.SendCoreAsync(method, args);
    }
}
