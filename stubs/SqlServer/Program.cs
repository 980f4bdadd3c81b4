// SQL Server stand-in: a small TDS server on 127.0.0.1 that takes the place of Microsoft SQL Server,
// which can't be had here. SolbeRio and CallaTo reach it as they reach SQL Server: SqlClient directly,
// ODBC through unixODBC and FreeTDS. Each login opens the PostgreSQL database of the same name, and
// each statement is handed to PostgreSQL, which does the real work; see Sql.cs for the few T-SQL forms
// that are rewritten on the way. No encryption, no authentication.
//
//   dotnet SqlServerStandIn.dll [port] [postgres connection string without Database]
//   environment STANDIN_LOG=1: print each statement
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

int port = args.Length > 0 ? int.Parse(args[0]) : 11433;
string postgres = args.Length > 1 ? args[1] : "Host=127.0.0.1;Port=55432;Username=postgres;Maximum Pool Size=200;Include Error Detail=true";

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    new Thread(() => new Session(client, postgres).Run()) { IsBackground = true }.Start();
}
