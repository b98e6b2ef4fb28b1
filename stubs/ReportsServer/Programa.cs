// Plain stand-in for the Oracle Reports 11g servlet (/reports/rwservlet), for the tests and the
// example: it runs no report. It answers as the library expects: a one-page PDF that lists the
// report name and its parameters (text in WinAnsi bytes, as a PDF writer puts it), a success page
// for server files and printers, and an error page with a pre element otherwise.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Dalrazo.Impresion.ServidorReports {
	/// <summary>
	/// Servidor de reports de pruebas: <c>ReportsServer url-base servidor carpeta-de-trabajos</c>.
	/// </summary>
	public static class Programa {
		private static readonly string[] parametrosSistema = { "server", "report", "userid", "destype", "desname", "desformat", "copies", "paramform" };
		private static int trabajos;

		public static int Main(string[] p_argumentos) {
			if(p_argumentos.Length != 3) {
				Console.Error.WriteLine("Uso: ReportsServer <url base> <servidor de reports> <carpeta de trabajos>");
				return 2;
			}
			Directory.CreateDirectory(p_argumentos[2]);
			var escuchador = new HttpListener();
			escuchador.Prefixes.Add(p_argumentos[0].TrimEnd('/') + "/");
			escuchador.Start();
			Console.WriteLine("Escuchando en {0}/reports/rwservlet como {1}", p_argumentos[0].TrimEnd('/'), p_argumentos[1]);
			while(true) {
				HttpListenerContext contexto = escuchador.GetContext();
				Atiende(contexto, p_argumentos[1], p_argumentos[2]);
				Console.WriteLine("{0} {1} -> {2} {3}", contexto.Request.HttpMethod, Regex.Replace(contexto.Request.RawUrl, "userid=[^&]*", "userid=***"),
					contexto.Response.StatusCode, contexto.Response.ContentType);
			}
		}

		/// <summary>
		/// Atiende una petición del servlet.
		/// </summary>
		private static void Atiende(HttpListenerContext p_contexto, string p_servidor, string p_carpeta) {
			HttpListenerResponse respuesta = p_contexto.Response;
			if(p_contexto.Request.HttpMethod != "GET" || p_contexto.Request.Url.AbsolutePath != "/reports/rwservlet") {
				respuesta.StatusCode = 404;
				respuesta.Close();
				return;
			}
			NameValueCollection consulta = p_contexto.Request.QueryString;
			string report = consulta["report"];
			string destino = consulta["destype"];
			try {
				if(consulta["server"] != p_servidor)
					Responde(respuesta, "text/html", PaginaError(string.Format("REP-51002: No se ha podido conectar con el servidor de reports {0}", consulta["server"])));
				else if(string.IsNullOrEmpty(report))
					Responde(respuesta, "text/html", PaginaError("REP-0503: No se ha indicado el nombre del report."));
				else if(destino == "localfile")
					Responde(respuesta, "application/pdf", Pdf(report, consulta));
				else if(destino == "file") {
					File.WriteAllText(consulta["desname"], Pdf(report, consulta), Encoding.Latin1);
					Responde(respuesta, "text/html", PaginaExito(report, consulta["desname"]));
				} else if(destino == "printer") {
					// Unlike a real Reports server, which sends a printer job to the named
					// printer, this stub only writes the PDF to the jobs folder as desname-N.pdf,
					// numbering the jobs with one counter shared by all requests.
					string fichero = Path.Combine(p_carpeta, string.Format("{0}-{1}.pdf", consulta["desname"], ++trabajos));
					File.WriteAllText(fichero, Pdf(report, consulta), Encoding.Latin1);
					Responde(respuesta, "text/html", PaginaExito(report, fichero));
				} else
					Responde(respuesta, "text/html", PaginaError(string.Format("REP-0159: Destino no soportado: {0}", destino)));
			} catch(Exception ex) {
				Responde(respuesta, "text/html", PaginaError(string.Format("REP-0069: Error interno: {0}", ex.Message)));
			}
		}

		private static void Responde(HttpListenerResponse p_respuesta, string p_tipo, string p_cuerpo) {
			byte[] bytes = (p_tipo == "application/pdf" ? Encoding.Latin1 : Encoding.UTF8).GetBytes(p_cuerpo);
			p_respuesta.ContentType = p_tipo == "text/html" ? "text/html; charset=UTF-8" : p_tipo;
			p_respuesta.ContentLength64 = bytes.Length;
			p_respuesta.OutputStream.Write(bytes, 0, bytes.Length);
			p_respuesta.Close();
		}

		private static string PaginaError(string p_mensaje) {
			return string.Format("<html><head><title>Error</title></head><body><pre>{0}</pre></body></html>", WebUtility.HtmlEncode(p_mensaje));
		}

		private static string PaginaExito(string p_report, string p_fichero) {
			return string.Format("<html><head><title>Report</title></head><body><p>El report {0} se ha ejecutado correctamente: {1}</p></body></html>",
				WebUtility.HtmlEncode(p_report), WebUtility.HtmlEncode(p_fichero));
		}

		/// <summary>
		/// PDF de una página, con el texto en Latin-1 (WinAnsi), con el nombre del report y sus parámetros.
		/// </summary>
		private static string Pdf(string p_report, NameValueCollection p_consulta) {
			var lineas = new List<string> { "Report: " + p_report };
			// The stub drops desformat, copies and userid here and never checks them, so its
			// output is always a one-page PDF with no database login; a real Reports server uses
			// them for the output format, the number of copies and the connection.
			foreach(string clave in p_consulta.AllKeys.Where(p => p != null && !parametrosSistema.Contains(p.ToLowerInvariant())))
				lineas.Add(clave + "=" + p_consulta[clave]);
			var contenido = new StringBuilder("BT /F1 11 Tf 14 TL 50 800 Td\n");
			foreach(string linea in lineas)
				contenido.Append('(').Append(EscapaTexto(linea)).Append(") Tj T*\n");
			contenido.Append("ET");
			string[] objetos = {
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
				string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", contenido.Length, contenido),
			};
			var pdf = new StringBuilder("%PDF-1.4\n");
			var posiciones = new List<int>();
			for(int i = 0; i < objetos.Length; i++) {
				posiciones.Add(pdf.Length);
				pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objetos[i]);
			}
			int inicioXref = pdf.Length;
			pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objetos.Length + 1);
			foreach(int posicion in posiciones)
				pdf.AppendFormat("{0:D10} 00000 n \n", posicion);
			pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objetos.Length + 1, inicioXref);
			return pdf.ToString();
		}

		private static string EscapaTexto(string p_texto) {
			var texto = new StringBuilder();
			foreach(char caracter in p_texto) {
				if(caracter == '\\' || caracter == '(' || caracter == ')')
					texto.Append('\\');
				texto.Append(caracter < 32 || caracter > 255 ? '?' : caracter);
			}
			return texto.ToString();
		}
	}
}
