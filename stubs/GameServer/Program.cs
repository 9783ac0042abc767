// Stand-in for the game's HTTP API server: `dotnet run --project stubs/GameServer -- --urls http://127.0.0.1:5080`.
GameServer.GameServerApp.Create(args).Run();
