// Stand-in for the application server, another program that can't be had here: it serves
// IKNmNcrteWCF over net.tcp from one in-memory SQLite database shared by all sessions.
// A row travels as one string with its fields joined by '|'; several rows are joined by '\n'.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KNmNcrteBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmNcrteService : IKNmNcrteWCF
    {
        static readonly SqliteConnection db = Open();
        string user;

        static SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        public static ServiceHost Start(int port)
        {
            var host = new ServiceHost(typeof(KNmNcrteService));
            host.AddServiceEndpoint(typeof(IKNmNcrteWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmNcrteWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("AppServer escuchando en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Runs sql with its parameters and gives one '|'-joined string per row.</summary>
        static List<string> Query(string sql, IEnumerable<object> parameters)
        {
            lock (db)
            {
                using (var command = new SqliteCommand(sql, db))
                {
                    foreach (var value in parameters ?? new object[0]) { command.Parameters.Add(new SqliteParameter { Value = value }); }
                    var rows = new List<string>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
                        }
                    }
                    return rows;
                }
            }
        }

        /// <summary>Query for the operations that report errors as faults.</summary>
        List<string> Fetch(string sql, IEnumerable<object> parameters)
        {
            CheckLogin();
            try { return Query(sql, parameters); }
            catch (SqliteException ex) { throw new FaultException(ex.Message); }
        }

        void CheckLogin()
        {
            if (user == null) { throw new FaultException("Debe iniciar sesión con ProgramLogin antes de usar el servidor"); }
        }

        void Print(string operation, IEnumerable<object> received)
        {
            CheckLogin();
            Console.WriteLine(operation + " " + user + ": " + string.Join("|", received));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Falta el usuario";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = new object[0];
            pStError = "";
            try { pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>(); }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
            return 0;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = Fetch(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count >= 0) { rows = rows.Take(Count).ToList(); }
            RecsOut = rows.Count;
            return string.Join("\n", rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            var errors = new List<string>();
            foreach (var row in ((string)Delta).Split('\n'))
            {
                var fields = row.Split('|');
                try { Query("INSERT INTO " + ProviderName + " VALUES (" + string.Join(",", fields.Select(f => "?")) + ")", fields); }
                catch (SqliteException ex) { errors.Add(ex.Message); }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Fetch(CommandText, Params == null ? null : new[] { Params });
        }

        public object AS_GetProviderNames()
        {
            return string.Join("|", Fetch("SELECT name FROM sqlite_master WHERE type = 'table'", null));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join("|", Fetch("SELECT name FROM pragma_table_info(?)", new object[] { ProviderName }));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return int.Parse(Fetch("SELECT COUNT(*) FROM " + ProviderName, null)[0]);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Fetch("SELECT * FROM " + ProviderName, null).FirstOrDefault(row => row.Split('|')[0] == Convert.ToString(Row));
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Print("ActualizarSalidas", new object[] { pStCodProg });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Print("AsignaEmpresa", pDataIN);
        }
    }
}
