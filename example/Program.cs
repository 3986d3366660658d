// Ejemplo: hace la parte del cliente COM, que crea KAcMreno y lo llama.
// Uso: dotnet run --project example -- <servidor> <puerto> <usuario> <clave>
using System;
using KAcMrenoBD;

KAcMreno proxy = new KAcMreno();
// args must hold the server, port, user and password, in that order.
proxy.Set_Appserver(args[0], args[1]);
Object datos;
String error;
int login = proxy.ProgramLogin(new Object[] { args[2], args[3] }, out datos, out error);
Console.WriteLine("ProgramLogin: " + login + " " + error);
// Later calls need a logged-in session, so a nonzero result ends the program here.
if (login != 0)
    return;

proxy.EjecutarSQL(new Object[] { "CREATE TABLE IF NOT EXISTS clientes (codigo INTEGER, nombre TEXT)" }, out datos, out error);
// The values after the SQL text fill its ? marks in order.
proxy.EjecutarSQL(new Object[] { "INSERT INTO clientes VALUES (?, ?)", 1, "Ana" }, out datos, out error);
proxy.EjecutarSQL(new Object[] { "SELECT codigo, nombre FROM clientes" }, out datos, out error);
Imprimir("EjecutarSQL", datos);
Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
Object parametros = DBNull.Value;
Object owner = null;
int registros;
// Count -1 asks for every row, and the empty CommandText reads the whole clientes table.
Imprimir("AS_GetRecords", proxy.AS_GetRecords("clientes", -1, out registros, 0, "", ref parametros, ref owner));
proxy.Dispose();

static void Imprimir(String llamada, Object filas)
{
    foreach (Object[] fila in (Object[])filas)
        Console.WriteLine(llamada + ": " + String.Join(", ", fila));
}
