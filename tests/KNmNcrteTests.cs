using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using AppServer;
using KNmNcrteBD;
using Xunit;

/// <summary>Drives KNmNcrte as the COM host does, against the stand-in hosted on a free localhost port.</summary>
public class KNmNcrteTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor, so the port is chosen before the host is
    /// started on it.
    /// </summary>
    readonly int port = FreePort();
    ServiceHost host;
    readonly KNmNcrte server = new KNmNcrte();
    object dataOut, owner;
    string error;
    int count;

    public KNmNcrteTests()
    {
        host = KNmNcrteService.Start(port);
        server.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        host.Abort();
    }

    static int FreePort()
    {
        // Port 0 makes the system pick an unused port. The listener is stopped before returning so
        // the service can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int free = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return free;
    }

    int Login(string user)
    {
        return server.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
    }

    object[] Sql(params object[] sqlAndParams)
    {
        // Asserting success here stops a test at the statement that failed rather than at a later
        // check.
        Assert.Equal(0, server.EjecutarSQL(sqlAndParams, out dataOut, out error));
        return (object[])dataOut;
    }

    /// <summary>Logs in and makes a table (a, b) holding the rows 1|Ana and 2|Luis.</summary>
    void LoginWithTable(string table)
    {
        Assert.Equal(0, Login("ana"));
        Sql("CREATE TABLE " + table + " (a TEXT, b TEXT)");
        Sql("INSERT INTO " + table + " VALUES ('1', 'Ana'), ('2', 'Luis')");
    }

    object Records(string table, string commandText, object parameters, int max = -1)
    {
        return server.AS_GetRecords(table, max, out count, 0, commandText, ref parameters, ref owner);
    }

    void RestartServer()
    {
        // A new host means a new server session, which has no logged-in user. The static database,
        // and so every table, survives.
        host.Close();
        host = KNmNcrteService.Start(port);
    }

    /// <summary>
    /// Keeps the stand-in's database busy for a second while call runs with a short timeout, so
    /// the call times out before the server has done its work, and the server does it later.
    /// </summary>
    void TimesOutWhileServerBusy(Action call)
    {
        var db = typeof(KNmNcrteService).GetField("db", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // The field named com is cast to IContextChannel so that its OperationTimeout can be
        // shortened.
        var channel = (IContextChannel)typeof(KNmNcrte).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
        // 300 ms is well below the 1000 ms the lock is held, so the call must time out before the
        // server can run it.
        channel.OperationTimeout = TimeSpan.FromMilliseconds(300);
        var locked = new ManualResetEventSlim();
        var busy = Task.Run(() => { lock (db) { locked.Set(); Thread.Sleep(1000); } });
        // Waiting until the lock is really taken keeps the call from finishing before the database
        // is busy.
        locked.Wait();
        Assert.Contains("tiempo de inactividad", Assert.Throws<COMException>(call).Message);
        // The lock is released here, so the server's delayed work can run before the test checks
        // its effect.
        busy.Wait();
    }

    string Printed(Action call)
    {
        var printed = new StringWriter();
        var console = Console.Out;
        Console.SetOut(printed);
        try { call(); } finally { Console.SetOut(console); }
        return printed.ToString();
    }

    [Fact]
    public void ProgramLogin_ReturnsUserOrStandInError()
    {
        Assert.Equal(0, Login("ana"));
        Assert.Equal(new object[] { "ana" }, dataOut);
        Assert.Equal(1, Login(""));
        Assert.Equal("Falta el usuario", error);
    }

    [Fact]
    public void ProgramLogin_LostConnection_ReturnsOneWithErrorText()
    {
        Assert.Equal(0, Login("ana"));
        host.Close();
        // With the host closed, ProgramLogin reports failure through its return value and error
        // text instead of throwing.
        Assert.Equal(1, Login("ana"));
        Assert.False(string.IsNullOrEmpty(error));
    }

    [Fact]
    public void AS_GetRecords_ParamsDBNullAndCount()
    {
        LoginWithTable("registros");
        object parameters = "2";
        // The '?' is bound to "2", so only the row 2|Luis matches and count is 1.
        Assert.Equal("2|Luis", server.AS_GetRecords("registros", -1, out count, 0, "SELECT * FROM registros WHERE a = ?", ref parameters, ref owner));
        Assert.Equal(1, count);
        // The ref argument comes back as an empty string.
        Assert.Equal("", parameters);
        Assert.Equal("1|Ana\n2|Luis", Records("registros", "", DBNull.Value));
        // max = 1 keeps only the first row.
        Assert.Equal("1|Ana", Records("registros", "", DBNull.Value, 1));
    }

    [Fact]
    public void AS_ApplyUpdates_InsertsRowsAndCountsErrors()
    {
        Assert.Equal(0, Login("ana"));
        Sql("CREATE TABLE cambios (a TEXT, b TEXT)");
        int errors;
        // Success comes back as DBNull.Value.
        Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("cambios", "1|Ana\n2|Luis", -1, out errors, ref owner));
        Assert.Equal(0, errors);
        Assert.Equal("1|Ana\n2|Luis", Records("cambios", "", DBNull.Value));
        // Three fields into a two-column table make SQLite reject the row; the message is returned
        // and counted in errors.
        Assert.Contains("3 values", (string)server.AS_ApplyUpdates("cambios", "3|Eva|sobra", -1, out errors, ref owner));
        Assert.Equal(1, errors);
        TimesOutWhileServerBusy(() => server.AS_ApplyUpdates("cambios", "4|Eva", -1, out errors, ref owner));
        // Row 4|Eva is present even though its call timed out, because the server inserted it once
        // the lock was freed.
        Assert.Equal("1|Ana\n2|Luis\n4|Eva", Records("cambios", "", DBNull.Value));
    }

    [Fact]
    public void ProviderInformation()
    {
        LoginWithTable("proveedor");
        // The check uses Contains because the shared database also holds tables made by other
        // tests.
        Assert.Contains("proveedor", ((string)server.AS_GetProviderNames()).Split('|'));
        Assert.Equal("a|b", server.AS_GetParams("proveedor", ref owner));
        // Gives the row count, 2, as an integer.
        Assert.Equal(2, server.AS_DataRequest("proveedor", DBNull.Value));
        // The row is found by matching its first field against "2".
        Assert.Equal("2|Luis", server.AS_RowRequest("proveedor", "2", 0, ref owner));
    }

    [Fact]
    public void AS_Execute_DeletesRow()
    {
        LoginWithTable("borrar");
        object parameters = "1";
        server.AS_Execute("borrar", "DELETE FROM borrar WHERE a = ?", ref parameters, ref owner);
        Assert.Equal("2|Luis", Records("borrar", "", DBNull.Value));
    }

    [Fact]
    public void Generic_HandsItemsBack()
    {
        Assert.Equal(0, Login("ana"));
        Assert.Equal(2, server.Generic(new object[] { "x", "y" }, out dataOut));
        Assert.Equal(new object[] { "x", "y" }, dataOut);
        Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
    }

    [Fact]
    public void BuscarFechaServidor_GivesServerClock()
    {
        Assert.Equal(0, Login("ana"));
        // A one-minute window on each side allows for call latency; both clocks are the same
        // machine's here.
        Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_ReachesServer()
    {
        Assert.Equal(0, Login("ana"));
        Assert.Contains("PRG01", Printed(() => server.ActualizarSalidas("PRG01")));
    }

    [Fact]
    public void BuscarPathProgramaArreglo_GivesOnePathPerCode()
    {
        Assert.Equal(0, Login("ana"));
        server.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "-e 1", "A", "ana", out dataOut);
        // Each code gets ".exe" and then the parameters after a space.
        Assert.Equal(new object[] { "NM01.exe -e 1", "NM02.exe -e 1" }, dataOut);
    }

    [Fact]
    public void GenerarRMT_CountsItems()
    {
        Assert.Equal(0, Login("ana"));
        Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void AsignaEmpresa_ReachesServer()
    {
        Assert.Equal(0, Login("ana"));
        Assert.Contains("EMP1|2026", Printed(() => server.AsignaEmpresa(new object[] { "EMP1", "2026" })));
    }

    [Fact]
    public void EjecutarSQL_RowsOrSQLiteError()
    {
        LoginWithTable("consulta");
        Assert.Equal(new object[] { "1|Ana" }, Sql("SELECT * FROM consulta WHERE b = ?", "Ana"));
        // A bad statement gives 1 and the SQLite message in error rather than an exception.
        Assert.Equal(1, server.EjecutarSQL(new object[] { "SELEC nada" }, out dataOut, out error));
        Assert.Contains("syntax error", error);
        TimesOutWhileServerBusy(() => server.EjecutarSQL(new object[] { "INSERT INTO consulta VALUES ('3', 'Eva')" }, out dataOut, out error));
        // The timed-out insert still landed, because the server ran it after the lock was
        // released.
        Assert.Equal(new object[] { "3|Eva" }, Sql("SELECT * FROM consulta WHERE b = ?", "Eva"));
    }

    [Fact]
    public void LostSession_ReconnectsAndReplaysLogin()
    {
        LoginWithTable("recuperar");
        RestartServer();
        Assert.Equal("1|Ana\n2|Luis", Records("recuperar", "", DBNull.Value));
        RestartServer();
        // Under Mono the lost connection shows as a timeout: the statement is not sent again,
        // but the next one runs on the new session.
        Assert.Throws<COMException>(() => Sql("SELECT * FROM recuperar WHERE a = ?", "2"));
        // The statement that timed out is not re-sent, but this next one runs on the new session.
        Assert.Equal(new object[] { "2|Luis" }, Sql("SELECT * FROM recuperar WHERE a = ?", "2"));
        Assert.Equal(1, Login(""));
        RestartServer();
        Assert.Equal("Falta el usuario", Assert.Throws<COMException>(() => Records("recuperar", "", DBNull.Value)).Message);
    }

    [Fact]
    public void ServerErrors_BecomeCOMException()
    {
        Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => server.AS_GetProviderNames()).Message);
        Assert.Equal(0, Login("ana"));
        // SQLite's "no such table" error becomes a server fault and then a COMException.
        Assert.Contains("no such table", Assert.Throws<COMException>(() => Records("no_existe", "", DBNull.Value)).Message);
    }

    [Fact]
    public void Dispose_ReleasesChannel()
    {
        Assert.Equal(0, Login("ana"));
        server.Dispose();
        // Once disposed, the client can no longer reach the server, so any call throws
        // COMException.
        Assert.Throws<COMException>(() => server.BuscarFechaServidor());
    }
}
