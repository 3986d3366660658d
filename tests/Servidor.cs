/*
 * Runs the KAcMrenoWCF server under mono as a child process. The constructor reserves a port and
 * starts it; Iniciar and Detener restart it on that port and database file, and Dispose kills it
 * and deletes the file. Standard output lines collect in salida under a lock, since they arrive on
 * another thread, and Imprimio polls them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace KAcMrenoBD.Tests
{
    //--- Levanta el servidor stand-in bajo mono, en un puerto libre y con una base nueva ---
    public class Servidor : IDisposable
    {
        public String Puerto;
        /// <summary>
        /// GetTempFileName creates an empty file, which SQLite opens as a new, empty database.
        /// </summary>
        public String Base = Path.GetTempFileName();
        private List<String> salida = new List<String>();
        private Process proceso;

        public Servidor()
        {
            // Binding to port 0 lets the system pick a free port, which is read back and then
            // released for the server.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            // Clearing first keeps a restart from matching the escuchando line of the previous
            // process.
            lock (salida)
                salida.Clear();
            String raiz = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "KAcMrenoBD.slnx")))
                raiz = Path.GetDirectoryName(raiz);
            String exe = Path.Combine(raiz, "stubs", "KAcMrenoWCF", "bin", "Debug", "net48", "KAcMrenoWCF.exe");
            ProcessStartInfo inicio = new ProcessStartInfo("mono", new[] { exe, Puerto, Base, "ana", "secreto" });
            inicio.RedirectStandardOutput = true;
            inicio.WorkingDirectory = Path.GetDirectoryName(Base);
            proceso = Process.Start(inicio);
            proceso.OutputDataReceived += (sender, e) => { lock (salida) if (e.Data != null) salida.Add(e.Data); };
            proceso.BeginOutputReadLine();
            Assert.True(Imprimio("escuchando"), "el servidor no empezo a escuchar");
        }

        // El servidor imprime antes de responder, pero su salida llega aparte
        public bool Imprimio(String texto)
        {
            // 300 tries, 100 ms apart, wait about 30 seconds before giving up.
            for (int i = 0; i < 300; i++, Thread.Sleep(100))
                lock (salida)
                    if (salida.Exists(linea => linea.Contains(texto)))
                        return true;
            return false;
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Detener();
            File.Delete(Base);
        }
    }
}
