// Replacement for the maker's named-pipe library: only the members this repository calls.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BrareVan.Communication.Pipes.Encryption;

namespace BrareVan.Communication.Pipes
{
    /// <summary>One frame: a handshake (Pid, Key), a query or event (Type, Body), or an answer.</summary>
    internal sealed record Envelope(string Kind, string Type = null, JsonElement? Body = null, int Pid = 0, byte[] Key = null);

    /// <summary>A frame is a 4-byte little-endian length and the UTF-8 JSON of an envelope.</summary>
    internal static class Wire
    {
        internal const string Hello = "hello", Query = "query", Event = "event", Reply = "reply", Error = "error", NoHandler = "nohandler";
        internal static readonly JsonSerializerOptions Options = new();

        /// <summary>Full name and assembly name, so both processes name a shared type alike.</summary>
        internal static string TypeName(Type type) => $"{type.FullName}, {type.Assembly.GetName().Name}";

        internal static JsonElement ToBody(object value, Type type) => JsonSerializer.SerializeToElement(value, type, Options);

        internal static async Task WriteAsync(Stream stream, Envelope envelope, CancellationToken ct)
        {
            var json = JsonSerializer.SerializeToUtf8Bytes(envelope, Options);
            var frame = new byte[4 + json.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, json.Length);
            json.CopyTo(frame, 4);
            await stream.WriteAsync(frame, ct);
            await stream.FlushAsync(ct);
        }

        /// <summary>Null when the other side closed the pipe between frames.</summary>
        internal static async Task<Envelope> ReadAsync(Stream stream, CancellationToken ct)
        {
            var header = new byte[4];
            if (await stream.ReadAtLeastAsync(header, 4, false, ct) < 4)
            {
                return null;
            }

            var json = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
            await stream.ReadExactlyAsync(json, ct);
            return JsonSerializer.Deserialize<Envelope>(json, Options);
        }
    }

    /// <summary>
    /// A connected pipe stream. On connecting, both sides send their process id and public key,
    /// which gives the key storage the key shared with the other process.
    /// </summary>
    public sealed class PipeConnection(PipeStream pipe) : IDisposable
    {
        internal PipeStream Pipe { get; } = pipe;

        public int? ForeignProcessId { get; private set; }

        internal async Task HandshakeAsync(KeyStorage keyStorage, bool isClient, CancellationToken ct)
        {
            var own = new Envelope(Wire.Hello, Pid: Environment.ProcessId, Key: keyStorage.PublicKey);
            if (isClient)
            {
                await Wire.WriteAsync(Pipe, own, ct);
            }

            var foreign = await Wire.ReadAsync(Pipe, ct);
            if (foreign?.Kind != Wire.Hello)
            {
                throw new IOException("The pipe closed during the handshake.");
            }

            if (!isClient)
            {
                await Wire.WriteAsync(Pipe, own, ct);
            }

            keyStorage.Agree(foreign.Pid, foreign.Key);
            ForeignProcessId = foreign.Pid;
        }

        internal async Task<Envelope> ExchangeAsync(Envelope request, CancellationToken ct)
        {
            await Wire.WriteAsync(Pipe, request, ct);
            return await Wire.ReadAsync(Pipe, ct) ?? throw new IOException("The pipe closed before the reply.");
        }

        public void Dispose() => Pipe.Dispose();
    }
}
