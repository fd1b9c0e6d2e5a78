// Stand-in of the Docker engine (no daemon runs here). This file holds the small HTTP/1.1 server
// side the engine's clients talk to over the unix socket: request line, headers, bodies with
// Content-Length or chunked transfer encoding, and responses with a Content-Length.
using System.Text;

namespace DockerEngine
{
    /// <summary>One HTTP request as read from the socket.</summary>
    internal sealed class HttpRequest
    {
        public string Method { get; init; } = "";

        /// <summary>The path without its query, percent-decoded.</summary>
        public string Path { get; init; } = "";

        /// <summary>The request target as sent: path and query.</summary>
        public string Target { get; init; } = "";

        public Dictionary<string, string> Query { get; } = new();

        public Dictionary<string, string> Headers { get; } = new(StringComparer.OrdinalIgnoreCase);

        public string Body { get; set; } = "";
    }

    /// <summary>Reads requests from and writes responses to one connection, in turn.</summary>
    internal sealed class HttpConnection(Stream stream)
    {
        private readonly byte[] _buffer = new byte[8192];
        private int _start, _end;

        /// <summary>Reads the next request; null when the client has closed the connection.</summary>
        public async Task<HttpRequest?> ReadRequestAsync()
        {
            string? line;
            do {
                line = await ReadLineAsync();
                if (line == null)
                    return null;
            } while (line.Length == 0);

            var parts = line.Split(' ');
            if (parts.Length != 3)
                throw new InvalidDataException("Bad request line: " + line);
            var target = parts[1];
            var queryAt = target.IndexOf('?');
            var request = new HttpRequest {
                Method = parts[0],
                Target = target,
                Path = Uri.UnescapeDataString(queryAt < 0 ? target : target[..queryAt])
            };
            if (queryAt >= 0) {
                foreach (var pair in target[(queryAt + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries)) {
                    var eq = pair.IndexOf('=');
                    string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
                    request.Query[Decode(eq < 0 ? pair : pair[..eq])] = eq < 0 ? "" : Decode(pair[(eq + 1)..]);
                }
            }

            while (!string.IsNullOrEmpty(line = await ReadLineAsync())) {
                var colon = line.IndexOf(':');
                if (colon > 0)
                    request.Headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
            }

            if (request.Headers.TryGetValue("Transfer-Encoding", out var encoding) && encoding.Contains("chunked", StringComparison.OrdinalIgnoreCase)) {
                var body = new MemoryStream();
                while (true) {
                    var sizeLine = await ReadLineAsync() ?? throw new EndOfStreamException();
                    var size = Convert.ToInt32(sizeLine.Split(';')[0].Trim(), 16);
                    if (size == 0)
                        break;
                    body.Write(await ReadBytesAsync(size));
                    await ReadLineAsync(); // the CRLF that ends the chunk
                }
                while (!string.IsNullOrEmpty(await ReadLineAsync())) { } // trailers
                request.Body = Encoding.UTF8.GetString(body.ToArray());
            }
            else if (request.Headers.TryGetValue("Content-Length", out var length) && int.Parse(length) > 0) {
                request.Body = Encoding.UTF8.GetString(await ReadBytesAsync(int.Parse(length)));
            }
            return request;
        }

        /// <summary>Writes a whole response; 204 and 304 go without a body.</summary>
        public async Task WriteResponseAsync(int status, string contentType, string body)
        {
            byte[] bytes = status is 204 or 304 ? [] : Encoding.UTF8.GetBytes(body);
            var head = new StringBuilder()
                .Append($"HTTP/1.1 {status} {Reason(status)}\r\n")
                .Append("Api-Version: 1.45\r\n")
                .Append("Server: Docker/stand-in (linux)\r\n")
                .Append($"Date: {DateTime.UtcNow:R}\r\n");
            if (bytes.Length > 0)
                head.Append($"Content-Type: {contentType}\r\n");
            if (status is not (204 or 304))
                head.Append($"Content-Length: {bytes.Length}\r\n");
            head.Append("\r\n");
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head.ToString()));
            await stream.WriteAsync(bytes);
            await stream.FlushAsync();
        }

        private static string Reason(int status) => status switch {
            200 => "OK",
            201 => "Created",
            204 => "No Content",
            304 => "Not Modified",
            400 => "Bad Request",
            403 => "Forbidden",
            404 => "Not Found",
            409 => "Conflict",
            _ => "Internal Server Error"
        };

        /// <summary>Refills the buffer when it is empty; false at the end of the stream.</summary>
        private async Task<bool> FillAsync()
        {
            if (_start < _end)
                return true;
            _start = 0;
            _end = await stream.ReadAsync(_buffer);
            return _end > 0;
        }

        /// <summary>One line without its CRLF; null at the end of the stream.</summary>
        private async Task<string?> ReadLineAsync()
        {
            var line = new List<byte>();
            while (true) {
                if (!await FillAsync())
                    return line.Count == 0 ? null : throw new EndOfStreamException();
                var b = _buffer[_start++];
                if (b == '\n')
                    return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
                line.Add(b);
            }
        }

        private async Task<byte[]> ReadBytesAsync(int count)
        {
            var result = new byte[count];
            for (var done = 0; done < count;) {
                if (!await FillAsync())
                    throw new EndOfStreamException();
                var n = Math.Min(count - done, _end - _start);
                Array.Copy(_buffer, _start, result, done, n);
                _start += n;
                done += n;
            }
            return result;
        }
    }
}
