// Does the desktop client's part: creates KNmBases, connects, logs in and makes a few calls.
// Usage: dotnet run --project example -- <host:port> <path> <user> <password>
namespace Example
{
    using System;

    using KNmBasesBD;

    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmBases bases = new KNmBases();
            bases.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            // Login takes user and password as a two-element array; 0 means success, and any other
            // result comes with the reason in error.
            int login = bases.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login != 0)
            {
                // Disposed on this early exit too, so the session it opened is closed.
                bases.Dispose();
                return;
            }

            int errorCount;
            // The same ownerData is passed by reference to every provider call below.
            object ownerData = "";
            foreach (string delta in new[] { "Ana", "Luis" })
            {
                // Each name goes to provider clientes as one delta, so two records are added in
                // this order.
                object applied = bases.AS_ApplyUpdates("clientes", delta, 0, out errorCount, ref ownerData);
                // A null answer from the server comes back as DBNull, so it is printed by name.
                Console.WriteLine("AS_ApplyUpdates " + delta + ": " + (applied is DBNull ? "DBNull" : applied) + ", errors " + errorCount);
            }

            int recsOut;
            object prms = DBNull.Value;
            // A count of -1 asks for every record kept.
            object records = bases.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref prms, ref ownerData);
            // Records come back as one string with a line each, so Ana\nLuis prints as Ana, Luis.
            Console.WriteLine("AS_GetRecords: " + recsOut + " records: " + records.ToString().Replace("\n", ", "));

            Console.WriteLine("BuscarFechaServidor: " + bases.BuscarFechaServidor());

            int sql = bases.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + sql + " " + string.Join(", ", (object[])dataOut));

            bases.Dispose();
        }
    }
}
