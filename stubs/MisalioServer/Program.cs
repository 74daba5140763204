// Starts the Misalio web API stand-in: dotnet run --project stubs/MisalioServer -- http://127.0.0.1:5080
MisalioServer.Server.Create(args.FirstOrDefault() ?? "http://127.0.0.1:5080").Run();
