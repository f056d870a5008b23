// Stand-in for SchoolApp's outside servers, on 127.0.0.1:443 (stubs/run sends their names here):
// the PHP back end of homepage.example, the Discord webhook, and static files (plans, password hashes, updates).
// Arguments: certificate and key (PEM). Environment: SCHOOLAPP_WWW (served folder), SCHOOLAPP_RECORDS (what arrived).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

string www = Environment.GetEnvironmentVariable("SCHOOLAPP_WWW");
string records = Environment.GetEnvironmentVariable("SCHOOLAPP_RECORDS");
var users = new ConcurrentDictionary<string, User>();
string[] addFields = { "id", "signedup", "lastonline", "username", "permission", "os" };

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(X509Certificate2.CreateFromPemFile(args[0], args[1]))));
var app = builder.Build();

app.Run(async context =>
{
	HttpRequest request = context.Request;
	string host = request.Host.Host, path = request.Path.Value;
	string body = await new StreamReader(request.Body).ReadToEndAsync();

	if (host == "homepage.example" && path == "/Request/ModifyUser.php")
	{
		await context.Response.WriteAsync(ModifyUser(request.Query));
	} else if (host == "homepage.example" && path == "/Request/ExceptionHandler.php" && request.Method == "POST")
	{
		Record("exceptions.txt", body.StartsWith("e=") ? body.Substring(2) : body);
		await context.Response.WriteAsync("true<br>Report received");
	} else if (host == "discord.com" && path.StartsWith("/api/webhooks/") && path.Count(c => c == '/') == 4 && request.Method == "POST")
	{
		try
		{
			// Any webhook id and token are accepted here, and any well-formed JSON is recorded.
			// Discord itself rejects unknown webhooks and messages that have no content, embeds or
			// files.
			Record("discord.jsonl", JsonSerializer.Serialize(JsonDocument.Parse(body).RootElement));
			context.Response.StatusCode = 204;
		} catch (JsonException)
		{
			context.Response.StatusCode = 400;
		}
	} else if (request.Method == "GET" && !path.Contains("..") && File.Exists(Path.Combine(www, host + path)))
	{
		await context.Response.SendFileAsync(Path.Combine(www, host + path));
	} else
	{
		context.Response.StatusCode = 404;
	}
});
app.Run();

string ModifyUser (IQueryCollection query)
{
	string method = query["method"], id = query["id"];
	string missing = (method == "addUser" ? addFields : new[] { "id" }).FirstOrDefault(f => string.IsNullOrEmpty(query[f]));
	if (missing != null) return "false<br>Missing parameter: " + missing;
	if (method == "addUser")
	{
		users[id] = new User { id = id, signedup = query["signedup"] };
		method = "modifyUser";
	}
	if (!users.TryGetValue(id, out User user)) return "false<br>Unknown id: " + id;
	lock (user)
	{
		if (method == "getUserByID") return "true<br>" + JsonSerializer.Serialize(user, new JsonSerializerOptions { IncludeFields = true });
		if (method != "modifyUser") return "false<br>Unknown method: " + method;
		if (query.ContainsKey("username")) user.username = query["username"];
		if (query.ContainsKey("lastonline")) user.lastonline = query["lastonline"];
		if (query.ContainsKey("permission")) user.permission = int.Parse(query["permission"]);
		if (query.ContainsKey("os")) user.os = query["os"];
		return "true<br>" + id;
	}
}

void Record (string file, string line)
{
	lock (users) File.AppendAllText(Path.Combine(records, file), line + "\n");
}

class User
{
	public string id, username, signedup, lastonline, os;
	public int permission;
}
