// Stand-in for the cloud storage service (filled in by the cloud stand-ins' work).
var app = WebApplication.CreateBuilder(args).Build();
app.Run();
