/*
 * xUnit tests that share one Entorno fixture, a stub reports server on a free port with its work
 * folder, through the Entorno collection. They print the PRUEBA template to an in-memory PDF, a
 * file and a printer and read the text back with pdftotext. They check that a controller with no
 * server name only traces the call, and they cover the failures: a wrong server name, an
 * unreachable port, a null destination and answers the stub never gives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Dalrazo.Impresion.Tests {
	/// <summary>
	/// Los destinos de impresión y los errores del servidor de reports.
	/// </summary>
	[Collection("Entorno")]
	public class ControladorTests {
		/// <summary>
		/// The slash and the ñ check that such text reaches the report unchanged, and the int 7
		/// checks that non-string values arrive as text.
		/// </summary>
		private static readonly Dictionary<string, object> parametros = new Dictionary<string, object> { { "p_codigo", "A/1 ñ" }, { "p_numero", 7 } };
		private readonly Entorno entorno;

		public ControladorTests(Entorno p_entorno) {
			entorno = p_entorno;
		}

		[Fact]
		public void PdfEnMemoria_SeLeeYSeGuarda() {
			PdfEnMemoria pdf = entorno.Controlador().Imprime("PRUEBA", parametros, DestinosImpresion.Pdf());
			string ruta = Path.Combine(entorno.Carpeta, "memoria.pdf");
			pdf.Guarda(ruta);
			string texto = Entorno.TextoPdf(ruta);
			Assert.Contains("Report: PRUEBA", texto);
			Assert.Contains("p_codigo=A/1 ñ", texto);
			Assert.Contains("p_numero=7", texto);
			// Stream() is expected to yield exactly the bytes Guarda wrote.
			var leido = new MemoryStream();
			pdf.Stream().CopyTo(leido);
			Assert.Equal(File.ReadAllBytes(ruta), leido.ToArray());
		}

		[Fact]
		public void PlantillaSinParametros() {
			var sinParametros = new Dictionary<string, object>();
			Assert.Contains("Report: PRUEBA", entorno.TextoPdf(entorno.Controlador().Imprime("PRUEBA", sinParametros, DestinosImpresion.Pdf())));
			string traza = Entorno.Traza(() => ControladorImpresion.Obtener(Entorno.Uid, entorno.Url, null).Imprime("PRUEBA", sinParametros, DestinosImpresion.Impresora("IMPRESORA3")));
			// The double space after PRUEBA is the empty parameter list; with parameters the line
			// reads PRUEBA p_codigo=... destype, as in ControladorNulo_ImpresoraSoloTraza.
			Assert.Contains("Impresión nula: PRUEBA  destype=printer desname=IMPRESORA3", traza);
		}

		[Fact]
		public void PdfEnFicheroDelServidor() {
			string ruta = Path.Combine(entorno.Carpeta, "servidor.pdf");
			Assert.NotNull(entorno.Controlador().Imprime("PRUEBA", parametros, DestinosImpresion.Pdf(ruta)));
			Assert.Contains("Report: PRUEBA", Entorno.TextoPdf(ruta));
		}

		[Fact]
		public void Impresora() {
			entorno.Controlador().Imprime("PRUEBA", parametros, DestinosImpresion.Impresora("IMPRESORA1"));
			// Single fails on zero or several jobs; ServidorInalcanzable also names IMPRESORA1 but
			// never reaches the stub, so only this test leaves a file there.
			string trabajo = Directory.GetFiles(entorno.Trabajos, "IMPRESORA1-*.pdf").Single();
			Assert.Contains("p_numero=7", Entorno.TextoPdf(trabajo));
		}

		[Fact]
		public void ControladorNulo_ImpresoraSoloTraza() {
			string traza = Entorno.Traza(() => ControladorImpresion.Obtener(Entorno.Uid, entorno.Url, null).Imprime("PRUEBA", parametros, DestinosImpresion.Impresora("IMPRESORA2")));
			Assert.Contains("Impresión nula: PRUEBA p_codigo='A/1 ñ' p_numero='7' destype=printer desname=IMPRESORA2", traza);
			Assert.Empty(Directory.GetFiles(entorno.Trabajos, "IMPRESORA2-*"));
		}

		[Fact]
		public void ErrorDelServidor_LlegaAlLlamanteSinElUid() {
			// OTRO differs from REPSRV, the name the stub was started with, so the stub answers
			// with its REP-51002 error page.
			IControladorImpresion controlador = ControladorImpresion.Obtener(Entorno.Uid, entorno.Url, "OTRO");
			Exception error = null;
			string traza = Entorno.Traza(() => error = Assert.Throws<Exception>(() => controlador.Imprime("PRUEBA", parametros, DestinosImpresion.Pdf())));
			Assert.StartsWith("Error al procesar la respuesta: REP-51002: No se ha podido conectar con el servidor de reports OTRO", error.Message);
			// Entorno.Uid carries the password secreto, so the message and the trace must show
			// userid masked as *** and never that password.
			Assert.Contains("&userid=***&", error.Message);
			Assert.Contains("&userid=***&", traza);
			Assert.DoesNotContain("secreto", error.Message + traza);
		}

		[Fact]
		public void ServidorInalcanzable() {
			// PuertoLibre frees the port it found, so nothing listens there and the call fails
			// before any answer.
			IControladorImpresion controlador = ControladorImpresion.Obtener(Entorno.Uid, "http://127.0.0.1:" + Entorno.PuertoLibre(), Entorno.Servidor);
			var error = Assert.Throws<Exception>(() => controlador.Imprime("PRUEBA", parametros, DestinosImpresion.Impresora("IMPRESORA1")));
			Assert.StartsWith("Error al invocar el servidor de reports: ", error.Message);
			Assert.Contains("&userid=***&", error.Message);
		}

		[Fact]
		public void DestinoGenericoNoSoportado() {
			Assert.Throws<ArgumentException>(() => entorno.Controlador().Imprime<string>("PRUEBA", parametros, null));
		}

		/// <summary>
		/// Respuestas que el servidor de pruebas no da: una página sin pre y un tipo que no es PDF ni HTML.
		/// </summary>
		[Theory]
		[InlineData("text/html", "<html><head></head><body><p>Hecho</p></body></html>", "Error al procesar la respuesta: ")]
		[InlineData("text/plain", "Hecho", "Error al invocar el servidor de reports: La impresión no ha generado un PDF.")]
		public async Task RespuestaInesperada(string p_tipo, string p_cuerpo, string p_mensaje) {
			string url = "http://127.0.0.1:" + Entorno.PuertoLibre();
			var escuchador = new HttpListener();
			escuchador.Prefixes.Add(url + "/");
			escuchador.Start();
			// The listener answers only the first request, with the given type and body, on
			// another thread while Imprime blocks the test.
			Task respuesta = escuchador.GetContextAsync().ContinueWith(p_contexto => {
				byte[] cuerpo = Encoding.UTF8.GetBytes(p_cuerpo);
				p_contexto.Result.Response.ContentType = p_tipo;
				p_contexto.Result.Response.OutputStream.Write(cuerpo, 0, cuerpo.Length);
				p_contexto.Result.Response.Close();
			});
			var error = Assert.Throws<Exception>(() => ControladorImpresion.Obtener(Entorno.Uid, url, Entorno.Servidor).Imprime("PRUEBA", parametros, DestinosImpresion.Pdf()));
			// Waiting for the handler before Stop keeps the listener from closing while a response
			// is still being written.
			await respuesta;
			escuchador.Stop();
			Assert.StartsWith(p_mensaje, error.Message);
			if(p_tipo == "text/html")
				Assert.IsType<InvalidOperationException>(error.InnerException);
			else
				Assert.Contains(url + "/reports/rwservlet/showjobs?server=REPSRV", error.Message);
		}
	}
}
