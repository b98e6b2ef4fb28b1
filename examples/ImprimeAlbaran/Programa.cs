/*
 * Opens a PostgreSQL connection and a transaction from the first of eleven arguments, and gets a
 * print controller for the reports URL, server and uid. It asks that controller for one albarán
 * PDF with the fixed NORMAL template and saves the PDF to the last argument; a null PDF only
 * prints a notice and exits 0.
 */
using System;
using System.Diagnostics;
using Dalrazo.Impresion.Configuraciones;
using Dalrazo.Impresion.Documentos;
using Npgsql;

namespace Dalrazo.Impresion.Ejemplos {
	/// <summary>
	/// Ejemplo: imprime un albarán en un PDF en memoria y lo guarda.
	/// </summary>
	public static class Programa {
		/// <summary>
		/// La plantilla lógica que se imprime.
		/// </summary>
		private const string Opcion = "NORMAL";

		public static int Main(string[] p_argumentos) {
			if(p_argumentos.Length != 11) {
				Console.Error.WriteLine("Uso: ImprimeAlbaran <conexión> <url> <servidor de reports> <uid> <grupo> <empresa> <venta/compra> <serie> <número> <valorado S/N> <fichero pdf>");
				return 2;
			}
			// Shows on the console whatever the print call writes to Trace.
			Trace.Listeners.Add(new ConsoleTraceListener());
			var opciones = new OpcionesDeImpresion { Url = p_argumentos[1], ServidorReports = p_argumentos[2], Uid = p_argumentos[3] };
			using(var conexion = new NpgsqlConnection(p_argumentos[0])) {
				conexion.Open();
				using(var transaccion = conexion.BeginTransaction()) {
					IControladorImpresion controlador = ControladorImpresion.Obtener(opciones.Uid, opciones.Url, opciones.ServidorReports);
					// int.Parse throws when the number argument is not numeric; valorado is true
					// only for exactly S, so s or SI give false.
					PdfEnMemoria pdf = controlador.ImprimeAlbaran(transaccion, Opcion, p_argumentos[4], p_argumentos[5], p_argumentos[6], p_argumentos[7],
						int.Parse(p_argumentos[8]), p_argumentos[9] == "S", DestinosImpresion.Pdf());
					if(pdf == null) {
						Console.WriteLine("No se ha generado el PDF: no hay servidor de reports.");
						return 0;
					}
					pdf.Guarda(p_argumentos[10]);
					Console.WriteLine("Albarán guardado en {0}", p_argumentos[10]);
				}
			}
			return 0;
		}
	}
}
