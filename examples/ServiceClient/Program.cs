/*
 * Finds the app message type whose name was given, builds it from the JSON argument and sends it
 * as a query, printing either the reply or the error. Types are resolved by reflection, and the
 * generic Subscribe and Send helpers are closed over them with MakeGenericMethod. The app-pipe
 * host keeps running until the wait after the reply or error has passed, and then it is cancelled
 * and awaited. The exit code is 2 for bad usage or a bad name, 1 when building or sending fails,
 * and 0 otherwise.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Encryption;
using BrareVan.Communication.Pipes.PubSub;
using BrareVan.Communication.Pipes.Server;
using BrareVan.Communication.Pipes.Client;
using CalsaTra.ServiceContracts.Messaging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CalsaTra.Examples.ServiceClient
{
    /// <summary>
    /// Sends one command or query to the service the way the app does, while serving the app pipe
    /// so the service's events arrive here. Usage: ServiceClient &lt;MessageName&gt; '&lt;json&gt;' [--wait &lt;seconds&gt;]
    /// </summary>
    public static class Program
    {
        private static readonly PipePublicName ServicePipe = new("CalsaTraService");
        private static readonly PipePublicName AppPipe = new("CalsaTraApp");
        private static readonly TimeSpan QueryTimeout = TimeSpan.FromMinutes(3);
        private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };
        private static readonly Assembly Contracts = typeof(IAppMessage).Assembly;

        public static async Task<int> Main(string[] args)
        {
            // Without --wait, events are printed for 5 seconds after the reply; a non-numeric
            // value makes int.Parse throw before anything is sent.
            var wait = Array.IndexOf(args, "--wait") is var i and >= 0 ? int.Parse(args[i + 1]) : 5;
            // Drops --wait and the value after it, so the arguments Foo '{}' --wait 10 leave Foo
            // and '{}'.
            var positional = args.Where((a, n) => a != "--wait" && (n == 0 || args[n - 1] != "--wait")).ToArray();
            if (positional.Length < 1)
            {
                Console.Error.WriteLine("usage: ServiceClient <MessageName> ['<json>'] [--wait <seconds>]");
                return 2;
            }

            // A name matches the simple type name or a dotted suffix of the full name, so Ns.Foo
            // matches X.Ns.Foo.
            var candidates = Contracts.GetTypes()
                .Where(t => typeof(IAppMessage).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Where(t => t.Name == positional[0] || t.FullName!.EndsWith("." + positional[0], StringComparison.Ordinal))
                .ToArray();
            if (candidates.Length != 1)
            {
                Console.Error.WriteLine(candidates.Length == 0
                    ? $"No app message named {positional[0]}."
                    : $"Ambiguous name, use one of: {string.Join(", ", candidates.Select(t => t.FullName))}");
                return 2;
            }

            var type = candidates[0];
            var keys = new KeyStorage();
            var cipher = new MessageCipher();
            var pool = new ClientStreamPool(keys, NullLoggerFactory.Instance);
            var endpoint = new PipeEndpoint(new[] { ServicePipe }, pool, NullLoggerFactory.Instance);
            foreach (var eventType in Contracts.GetTypes().Where(t => typeof(IServiceMessage).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
            {
                typeof(Program).GetMethod(nameof(Subscribe), BindingFlags.NonPublic | BindingFlags.Static)!.MakeGenericMethod(eventType).Invoke(null, new object[] { endpoint });
            }

            using var cts = new CancellationTokenSource();
            // Started before sending, so events published while the query runs are already
            // received.
            var host = new PipeHost(new NamedPipeServer(AppPipe), endpoint, keys, NullLoggerFactory.Instance).ExecuteAsync(cts.Token);

            var exitCode = 0;
            try
            {
                // With no JSON argument, an empty object gives the message its default values;
                // JSON that is not an object throws, which ends as exit code 1.
                var json = JsonNode.Parse(positional.Length > 1 ? positional[1] : "{}")!.AsObject();
                ProtectSecrets(json, type, pool, keys, cipher);
                var message = json.Deserialize(type, JsonOptions);
                // A command replies with Void, and a query replies with the T of its
                // IAppQueryRequest<T>; a type that is neither makes First throw.
                var reply = typeof(IAppCommand).IsAssignableFrom(type) ? typeof(DalnoTro.Utils.Void)
                    : type.GetInterfaces().First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IAppQueryRequest<>)).GetGenericArguments()[0];
                // int.MaxValue milliseconds is about 24.8 days, so a message that waits for the
                // user effectively has no timeout.
                var options = new QueryOptions(message is IWaitsForUserInteraction ? TimeSpan.FromMilliseconds(int.MaxValue) : QueryTimeout);
                var send = typeof(Program).GetMethod(nameof(Send), BindingFlags.NonPublic | BindingFlags.Static)!.MakeGenericMethod(type, reply);
                // Send is async, so its failures arrive through the task with their own exception
                // type rather than wrapped by Invoke.
                var result = await (Task<object>)send.Invoke(null, new[] { endpoint, message, options, cts.Token })!;
                Console.WriteLine($"reply {reply.Name} {JsonSerializer.Serialize(result, reply)}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"error {e.GetType().Name}: {e.Message}");
                exitCode = 1;
            }

            // The wait runs after success and failure alike, so late events are still printed.
            await Task.Delay(TimeSpan.FromSeconds(wait));
            cts.Cancel();
            await host;
            return exitCode;
        }

        /// <summary>
        /// A plain field X (for example Password) of a message that carries ProtectedXBytes or
        /// XProtected is encrypted with the key shared with the service process, as the app does.
        /// </summary>
        private static void ProtectSecrets(JsonObject json, Type type, IClientStreamPool pool, IKeyStorage keys, IMessageCipher cipher)
        {
            // Loops over a snapshot because entries are removed and added inside the loop.
            foreach (var (name, value) in json.ToArray())
            {
                // For a JSON key such as password, the target is a byte[] property named
                // ProtectedPasswordBytes or PasswordProtected in any letter case; keys without one
                // are left as they are.
                var target = type.GetProperties().FirstOrDefault(p => p.PropertyType == typeof(byte[]) &&
                    (p.Name.Equals($"Protected{name}Bytes", StringComparison.OrdinalIgnoreCase) || p.Name.Equals($"{name}Protected", StringComparison.OrdinalIgnoreCase)));
                if (target is null)
                {
                    continue;
                }

                // Takes a lease on the service pipe for each secret and throws when the pool has
                // none.
                using var lease = pool.TryEnter(ServicePipe) ?? throw new InvalidOperationException($"Pipe {ServicePipe} is not available.");
                var plain = Encoding.UTF8.GetBytes(value!.GetValue<string>());
                // The key is chosen by the process id at the other end of the connected pipe.
                var protectedBytes = keys.WithSharedKey(lease.PipeConnected.Stream.ForeignProcessId!.Value, key => cipher.Encrypt(plain, key));
                json.Remove(name);
                // Base64 is the form System.Text.Json reads into a byte[] property.
                json[target.Name] = Convert.ToBase64String(protectedBytes);
            }
        }

        private static async Task<object> Send<TReq, TRes>(IQuery query, TReq message, QueryOptions options, CancellationToken ct) =>
            await query.Query<TReq, TRes>(message, options, ct);

        private static void Subscribe<T>(IEventTarget target) => target.Subscribe<T>(message =>
        {
            Console.WriteLine($"event {typeof(T).Name} {JsonSerializer.Serialize(message)}");
            return Task.CompletedTask;
        });
    }
}
