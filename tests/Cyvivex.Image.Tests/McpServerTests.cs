/*
 * Runs serveMcpAsync in memory over two pipes and speaks JSON-RPC to it one line per message.
 * Requests get increasing ids, and replies are matched by id. Each test performs the initialize
 * handshake first, then lists or calls tools, whose arguments are the CLI words in an "args"
 * array. Disposal closes the server's input and waits for its task to end.
 */
using System;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Cyvivex.Image.Tests
{
    /// <summary>
    /// Drives the server over a pair of pipes as a client does over stdio: one JSON-RPC message a
    /// line each way.
    /// </summary>
    public class McpServerTests : IAsyncDisposable
    {
        readonly Pipe toServer = new(), fromServer = new();
        readonly StreamWriter writer;
        readonly StreamReader reader;
        readonly Task server;
        int nextId;

        public McpServerTests()
        {
            // The server starts in the constructor, before the writer and reader exist, and keeps
            // running until toServer's writer is completed in DisposeAsync.
            server = Program.serveMcpAsync(toServer.Reader.AsStream(), fromServer.Writer.AsStream(), Program.mcpTools(), CancellationToken.None);
            // AutoFlush sends each line at once. Without it, a request could sit in the buffer
            // while the test waits for the reply.
            writer = new StreamWriter(toServer.Writer.AsStream()) { AutoFlush = true, NewLine = "\n" };
            reader = new StreamReader(fromServer.Reader.AsStream());
        }

        async Task<JsonElement> Request(string method, JsonObject parameters)
        {
            int id = ++nextId;
            await writer.WriteLineAsync(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method, ["params"] = parameters }.ToJsonString());
            while (true)
            {
                // Messages without a matching id, such as notifications, are skipped. The
                // 60-second wait makes a silent server fail the test instead of hanging it.
                JsonElement message = JsonDocument.Parse(await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(60))).RootElement;
                if (message.TryGetProperty("id", out JsonElement got) && got.GetInt32() == id)
                    return message;
            }
        }

        async Task Initialize()
        {
            // The handshake needs this order: the initialize request and its reply, then the
            // initialized notification. The notification has no id, so no reply is awaited for it.
            await Request("initialize", new JsonObject { ["protocolVersion"] = "2025-06-18", ["capabilities"] = new JsonObject(), ["clientInfo"] = new JsonObject { ["name"] = "tests", ["version"] = "1.0" } });
            await writer.WriteLineAsync("{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}");
        }

        async Task<(bool IsError, string Text)> Call(string tool, params string[] args)
        {
            // The tool arguments are the same words the CLI would get, sent as one JSON array. All
            // text parts of the result are joined into one string.
            JsonElement result = (await Request("tools/call", new JsonObject { ["name"] = tool, ["arguments"] = new JsonObject { ["args"] = new JsonArray(args.Select(a => (JsonNode)a).ToArray()) } })).GetProperty("result");
            return (result.TryGetProperty("isError", out JsonElement e) && e.GetBoolean(), string.Concat(result.GetProperty("content").EnumerateArray().Select(c => c.GetProperty("text").GetString())));
        }

        public async ValueTask DisposeAsync()
        {
            // Completing the pipe ends the server's input, which should let its task finish within
            // 30 seconds.
            await toServer.Writer.CompleteAsync();
            await server.WaitAsync(TimeSpan.FromSeconds(30));
        }

        [Fact]
        public async Task ListsTheSevenToolsAndRunsOne()
        {
            await Initialize();
            JsonElement[] tools = (await Request("tools/list", new JsonObject())).GetProperty("result").GetProperty("tools").EnumerateArray().ToArray();
            // There are seven tools, compared after sorting by name. The info command is not among
            // them.
            Assert.Equal(new[] { "caption", "img2img", "img2video", "scratch", "txt2img", "txt2video", "vid2vid" }, tools.Select(t => t.GetProperty("name").GetString()).OrderBy(n => n));
            Assert.All(tools, t => Assert.Equal("array", t.GetProperty("inputSchema").GetProperty("properties").GetProperty("args").GetProperty("type").GetString()));

            string dir = Cli.Workspace();
            var (isError, text) = await Call("txt2img", "--model", Path.Combine(dir, "m.gguf"), "--prompt", "a fox", "--width", "64", "--height", "64", "--steps", "2", "--output", dir);
            Assert.False(isError, text);
            Assert.Contains("Image saved: " + dir, text);
            Assert.Single(Directory.GetFiles(dir, "txt2img_*.png"));
        }

        [Fact]
        public async Task AFailingCommandIsAnErrorResultAndTheServerStaysUp()
        {
            TextWriter consoleOut = Console.Out;
            await Initialize();
            var (isError, text) = await Call("txt2img", "--model", "missing.gguf", "--prompt", "x");
            Assert.True(isError);
            Assert.StartsWith("Error: Model not found at 'missing.gguf'", text);
            // Console.Out is the same object after a failed tool call, so the server puts back
            // whatever console writer it used during the call.
            Assert.Same(consoleOut, Console.Out);
            // A second call after the failure still gets an answer, so the failed call did not
            // stop the server.
            Assert.True((await Call("caption", "--model", "missing.gguf")).IsError);
        }
    }
}
