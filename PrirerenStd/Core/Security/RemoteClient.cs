namespace PrirerenStd.Security.Transaction.RemoteClient
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Text;

    using Newtonsoft.Json;

    using PrirerenStd.Security.Transaction.Interfaces;

    /// <summary>
    /// Posts the arguments of a call, as JSON inside a signed transaction made by the registered
    /// <see cref="ITransactionSecurityProvider"/>, to the base URL plus the route, and reads the JSON answer.
    /// A refused call (an HTTP status other than success) throws <see cref="HttpRequestException"/>.
    /// </summary>
    public abstract class TransactionApiRemoteClient
    {
        private static readonly HttpMessageHandler Handler = new SocketsHttpHandler();

        private readonly HttpClient _httpClient;

        protected TransactionApiRemoteClient(string baseUrl, int timeoutMillisecond)
        {
            this._httpClient = new HttpClient(Handler, false)
            {
                BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromMilliseconds(timeoutMillisecond),
            };
        }

        protected static ITransactionSecurityProvider TransactionSecurityProvider =>
            SecurityProviderFactory.Instance.GetProvider<ITransactionSecurityProvider>()
            ?? throw new InvalidOperationException("No transaction security provider is registered.");

        /// <summary>
        /// The signed transaction that carries the arguments.
        /// </summary>
        protected abstract object MakeTransaction(object args);

        protected T RequestPost<T>(string route, object args)
        {
            return JsonConvert.DeserializeObject<T>(this.Post(route, args))!;
        }

        protected void RequestPost(string route, object args)
        {
            this.Post(route, args);
        }

        private string Post(string route, object args)
        {
            string body = JsonConvert.SerializeObject(this.MakeTransaction(args));
            using var request = new HttpRequestMessage(HttpMethod.Post, route.TrimStart('/'))
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json"),
            };
            using HttpResponseMessage response = this._httpClient.Send(request);
            string answer = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"{route}: {(int)response.StatusCode} {response.ReasonPhrase} {answer}".TrimEnd(), null, response.StatusCode);
            }

            return answer;
        }
    }

    /// <summary>
    /// A client whose calls are signed with the public transaction key, for callers that have no terminal yet.
    /// </summary>
    public abstract class PublicTransactionApiRemoteClient : TransactionApiRemoteClient
    {
        protected PublicTransactionApiRemoteClient(string baseUrl, int timeoutMillisecond) : base(baseUrl, timeoutMillisecond)
        {
        }

        protected override object MakeTransaction(object args)
        {
            return TransactionSecurityProvider.GeneratePublicTransaction(args);
        }
    }

    /// <summary>
    /// A client whose calls are signed with the transaction key of a registered terminal.
    /// </summary>
    public abstract class TerminalTransactionApiRemoteClient : TransactionApiRemoteClient
    {
        private readonly string _terminalId;

        protected TerminalTransactionApiRemoteClient(string baseUrl, string terminalId, int timeoutMillisecond) : base(baseUrl, timeoutMillisecond)
        {
            this._terminalId = terminalId;
        }

        protected override object MakeTransaction(object args)
        {
            return TransactionSecurityProvider.GenerateTerminalTransaction(args, this._terminalId);
        }
    }
}
