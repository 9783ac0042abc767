// Stand-in for the game's HTTP API server: builds one app with its own fresh in-memory state.
namespace GameServer;

/// <summary>
/// Entry for the program and for tests: <c>GameServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" })</c>,
/// then <c>await app.StartAsync()</c> and read the bound address from <c>app.Urls</c>.
/// Options (command line): <c>--TurnSeconds N</c> (default 60), <c>--BotDelayMs N</c> (default 1000).
/// </summary>
public static class GameServerApp
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var state = new State(
            Catalogue.Load(Path.Combine(AppContext.BaseDirectory, "Seed")),
            app.Configuration.GetValue("TurnSeconds", 60),
            app.Configuration.GetValue("BotDelayMs", 1000));
        Routes.Map(app, state);
        return app;
    }
}
