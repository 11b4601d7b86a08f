// Plays the COM client's part: Example.exe HOST PORT USER PASSWORD
using KFdPargeBD;
using System;
using System.Text;

class Program
{
    static void Main(string[] args)
    {
        KFdParge server = new KFdParge();
        // Host and port come from the command line, in that order, before the user and password.
        server.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        // pDataOUT is printed as a comma-joined list when it is an object array and as it stands
        // otherwise.
        Console.WriteLine("ProgramLogin: " + result + ", pDataOUT: " + (dataOut is object[] user ? string.Join(", ", user) : dataOut) + ", error: " + error);
        if (result == 0)
        {
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            string providers = (string)server.AS_GetProviderNames();
            Console.WriteLine("AS_GetProviderNames: " + providers);
            // DBNull.Value for the parameters and an empty string for the owner data are how a COM
            // caller passes neither.
            object parameters = DBNull.Value, ownerData = "";
            int recsOut;
            // Takes the first name in the comma-separated list; an empty list gives Split a single
            // empty name.
            object records = server.AS_GetRecords(providers.Split(',')[0], -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])records) + ", RecsOut: " + recsOut);
        }
        server.Dispose();
    }
}
