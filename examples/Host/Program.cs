// Plays the COM host's part: Host.exe HOST PORT USER PASSWORD
using System;
using KNmNcrteBD;

class Program
{
    static void Main(string[] args)
    {
        var server = new KNmNcrte();
        // Host and port come straight from the command line, as Set_Appserver takes them both as
        // strings.
        server.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        // A result of 1 means the login failed and error holds the reason, so nothing else is
        // attempted.
        if (server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
        {
            Console.WriteLine(error);
            return;
        }
        server.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS clientes (codigo TEXT, nombre TEXT)" }, out dataOut, out error);
        int errorCount, recsOut;
        object ownerData = null, parameters = DBNull.Value;
        // The delta carries one row per '\n' with its fields joined by '|'; -1 is passed as
        // MaxErrors.
        server.AS_ApplyUpdates("clientes", "1|Ana\n2|Luis", -1, out errorCount, ref ownerData);
        // An empty command text and DBNull parameters ask for the whole table, and a count of -1
        // puts no limit on the rows.
        Console.WriteLine(server.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        Console.WriteLine(server.BuscarFechaServidor());
        server.Dispose();
    }
}
