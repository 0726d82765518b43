// Stand-in for the WeChat Work server API (qyapi.weixin.qq.com), which can't be reached from here.
// It serves one corp (Corp:Id, Corp:Secret), keeps its state in memory, answers only the routes the
// plug-in calls with HTTP 200 and the platform's {"errcode":…,"errmsg":…} JSON, and prints each
// accepted chat and message. stubs/start.sh starts it.
using System.Collections.Concurrent;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
string corpId = app.Configuration["Corp:Id"], corpSecret = app.Configuration["Corp:Secret"];
var tokens = new ConcurrentDictionary<string, DateTime>();
var chats = new ConcurrentDictionary<string, Chat>();

IResult Answer(int errcode, string errmsg, params (string Name, object Value)[] fields)
{
    var body = new Dictionary<string, object> { ["errcode"] = errcode, ["errmsg"] = errmsg };
    foreach (var field in fields) body[field.Name] = field.Value;
    return Results.Json(body);
}

string NewId() => Guid.NewGuid().ToString("N");

var readable = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
void Show(string what, JsonNode body) => Console.WriteLine($"{what}: {body.ToJsonString(readable)}");

// Every route but gettoken first checks the access_token, then reads the JSON body where there is one.
void Route(string path, Func<HttpRequest, JsonNode, IResult> handle) => app.MapPost(path, async (HttpRequest request) =>
{
    if (!tokens.TryGetValue(request.Query["access_token"].ToString(), out var expiry)) return Answer(40014, "invalid access_token");
    if (expiry < DateTime.UtcNow) return Answer(42001, "access_token expired");
    JsonNode body;
    try { body = request.ContentLength > 0 ? await JsonNode.ParseAsync(request.Body) : null; }
    catch (JsonException) { return Answer(47001, "data format error"); }
    return handle(request, body);
});

app.MapPost("/cgi-bin/gettoken", (HttpRequest request) =>
{
    if (request.Query["corpid"] != corpId) return Answer(40013, "invalid corpid");
    if (request.Query["corpsecret"] != corpSecret) return Answer(40001, "invalid credential");
    // Each call issues a new token and leaves earlier ones valid, whereas the WeChat Work server
    // returns the same token again while it is still valid.
    string token = NewId();
    tokens[token] = DateTime.UtcNow.AddSeconds(7200);
    return Answer(0, "ok", ("access_token", token), ("expires_in", 7200));
});

Route("/cgi-bin/get_jsapi_ticket", (request, body) => Answer(0, "ok", ("ticket", NewId()), ("expires_in", 7200)));

Route("/cgi-bin/ticket/get", (request, body) => request.Query["type"] == "agent_config"
    ? Answer(0, "ok", ("ticket", NewId()), ("expires_in", 7200))
    : Answer(40004, "invalid ticket type"));

Route("/cgi-bin/appchat/create", (request, body) =>
{
    var users = Names(body?["userlist"]);
    string owner = (string)body?["owner"], chatid = (string)body?["chatid"];
    if (users.Count < 2) return Answer(86006, "a chat needs at least 2 members");
    // An empty owner becomes the first member here, whereas the WeChat Work server picks a random
    // member of userlist.
    if (string.IsNullOrEmpty(owner)) owner = users[0];
    else if (!users.Contains(owner)) return Answer(86005, "owner is not a member");
    if (string.IsNullOrEmpty(chatid)) chatid = NewId();
    var chat = new Chat { Name = (string)body["name"], Owner = owner, Users = users };
    if (!chats.TryAdd(chatid, chat)) return Answer(86215, "chatid already exists");
    Show($"chat {chatid} created", body);
    return Answer(0, "ok", ("chatid", chatid));
});

Route("/cgi-bin/appchat/update", (request, body) =>
{
    if (!chats.TryGetValue((string)body?["chatid"] ?? "", out var chat)) return Answer(86003, "chat does not exist");
    chat.Name = (string)body["name"] ?? chat.Name;
    chat.Owner = (string)body["owner"] ?? chat.Owner;
    chat.Users = chat.Users.Union(Names(body["add_user_list"])).Except(Names(body["del_user_list"])).ToList();
    Show($"chat {body["chatid"]} updated", body);
    return Answer(0, "ok");
});

Route("/cgi-bin/appchat/send", (request, body) =>
{
    if (!chats.TryGetValue((string)body?["chatid"] ?? "", out var chat)) return Answer(86003, "chat does not exist");
    string[] required = (string)body["msgtype"] switch
    {
        "text" => new[] { "content" },
        "textcard" => new[] { "title", "description", "url" },
        _ => null
    };
    if (required == null) return Answer(40008, "invalid message type");
    var message = body[(string)body["msgtype"]];
    if (required.Any(name => string.IsNullOrEmpty((string)message?[name]))) return Answer(44004, "empty content");
    chat.Messages.Add(body.ToJsonString());
    Show($"message to {body["chatid"]}", body);
    return Answer(0, "ok");
});

app.Run();

static List<string> Names(JsonNode list) => list?.AsArray().Select(name => (string)name).ToList() ?? new List<string>();

class Chat
{
    public string Name, Owner;
    public List<string> Users;
    public ConcurrentBag<string> Messages = new();
}
