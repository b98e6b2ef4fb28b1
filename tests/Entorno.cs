using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Npgsql;
using Xunit;

namespace Dalrazo.Impresion.Tests {
	/// <summary>
	/// El servidor de reports de pruebas (stubs/ReportsServer) en un puerto libre y la base de datos que prepara .ci/run.
	/// </summary>
	public class Entorno : IDisposable {
		public const string Servidor = "REPSRV";
		public const string Uid = "erp/secreto@ERP";
		private static readonly string cadenaConexion = Environment.GetEnvironmentVariable("DALRAZO_PG")
			?? "Host=127.0.0.1;Username=dalrazo;Password=dalrazo;Database=dalrazo";
		private readonly Process servidor;

		public Entorno() {
			Carpeta = Directory.CreateTempSubdirectory("dalrazo-impresion").FullName;
			int puerto = PuertoLibre();
			Url = "http://127.0.0.1:" + puerto;
			servidor = Process.Start("dotnet", new[] { typeof(ServidorReports.Programa).Assembly.Location, Url, Servidor, Trabajos });
			for(int intento = 0; ; intento++) {
				try {
					using(new TcpClient("127.0.0.1", puerto))
						break;
				} catch(SocketException) when(intento < 100) {
					Thread.Sleep(100);
				}
			}
		}

		public string Url { get; }
		public string Carpeta { get; }
		public string Trabajos => Path.Combine(Carpeta, "trabajos");

		/// <summary>
		/// El controlador tal como lo obtiene el llamante.
		/// </summary>
		public IControladorImpresion Controlador() => ControladorImpresion.Obtener(Uid, Url, Servidor);

		public static int PuertoLibre() {
			var escuchador = new TcpListener(IPAddress.Loopback, 0);
			escuchador.Start();
			int puerto = ((IPEndPoint)escuchador.LocalEndpoint).Port;
			escuchador.Stop();
			return puerto;
		}

		/// <summary>
		/// Ejecuta la acción en una transacción que luego se deshace, como la que tiene abierta el llamante.
		/// </summary>
		public static T EnTransaccion<T>(Func<IDbTransaction, T> p_accion) {
			using(var conexion = new NpgsqlConnection(cadenaConexion)) {
				conexion.Open();
				using(var transaccion = conexion.BeginTransaction())
					return p_accion(transaccion);
			}
		}

		/// <summary>
		/// Lo que escribe en la traza la acción indicada.
		/// </summary>
		public static string Traza(Action p_accion) {
			var escritor = new StringWriter();
			var oyente = new TextWriterTraceListener(escritor);
			Trace.Listeners.Add(oyente);
			try {
				p_accion();
			} finally {
				Trace.Listeners.Remove(oyente);
			}
			return escritor.ToString();
		}

		/// <summary>
		/// El texto del PDF, leído con pdftotext.
		/// </summary>
		public static string TextoPdf(string p_ruta) {
			var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", new[] { p_ruta, "-" }) { RedirectStandardOutput = true });
			string texto = pdftotext.StandardOutput.ReadToEnd();
			pdftotext.WaitForExit();
			Assert.Equal(0, pdftotext.ExitCode);
			return texto;
		}

		public string TextoPdf(PdfEnMemoria p_pdf) {
			string ruta = Path.Combine(Carpeta, Guid.NewGuid() + ".pdf");
			p_pdf.Guarda(ruta);
			return TextoPdf(ruta);
		}

		public void Dispose() {
			servidor.Kill();
			servidor.WaitForExit();
			Directory.Delete(Carpeta, true);
		}
	}

	[CollectionDefinition("Entorno")]
	public class ColeccionEntorno : ICollectionFixture<Entorno> {
	}
}
