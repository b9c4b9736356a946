// Plays the part of a COM client (a Delphi program): logs in, asks the server's date, runs one SQL
// line and stores and reads back a data packet of a client dataset.
// Usage: mono Example.exe SERVER PORT USER PASSWORD SQL
using System;
using KNmRticoBD;

public static class Example
{
    public static int Main(string[] args)
    {
        KNmRtico rtico = new KNmRtico();
        rtico.Set_Appserver(args[0], args[1]);

        int res = rtico.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
        Console.WriteLine("ProgramLogin: " + res + " " + Texto(dataOut) + " " + error);
        if (res != 0)
            return 1;

        Console.WriteLine("BuscarFechaServidor: " + rtico.BuscarFechaServidor());

        res = rtico.EjecutarSQL(new object[] { args[4] }, out dataOut, out error);
        Console.WriteLine("EjecutarSQL: " + res + " " + Texto(dataOut) + " " + error);

        object ownerData = null;
        object parametros = DBNull.Value;
        rtico.AS_ApplyUpdates("clientes", new byte[] { 1, 2, 3 }, 0, out int errores, ref ownerData);
        object paquete = rtico.AS_GetRecords("clientes", -1, out int registros, 0, "", ref parametros, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + Texto(paquete));

        rtico.Dispose();
        return 0;
    }

    private static string Texto(object valor)
    {
        if (valor is byte[] bytes)
            return BitConverter.ToString(bytes);
        return valor is object[] lista ? "[" + string.Join(", ", lista) + "]" : Convert.ToString(valor);
    }
}
