using System;
using System.Collections.Generic;

namespace Dalrazo.Impresion {
	/// <summary>
	/// Destino de la impresión.
	/// </summary>
	/// <typeparam name="T">Objeto devuelto por el Imprime</typeparam>
	public abstract class DestinoImpresion<T> {
		/// <summary>
		/// Obtiene los parámetros necesarios para imprimir en el
		/// o tros lugares.
		/// </summary>
		internal abstract IDictionary<string, object> Parametros { get; }
		/// <summary>
		/// Procesa el resultado del Destino
		/// </summary>
		/// <param name="p_resultado">Valor que necesita el destino para procesarse</param>
		/// <returns>Objeto valor de resultado</returns>
		internal abstract T ProcesarResultado(object p_resultado);
	}

	/// <summary>
	/// Destino de la impresión.
	/// </summary>
	public abstract class DestinoImpresion {
		/// <summary>
		/// Obtiene los parámetros necesarios para imprimir en el
		/// o tros lugares.
		/// </summary>
		internal abstract IDictionary<string, object> Parametros { get; }
		/// <summary>
		/// Procesa el resultado del Destino
		/// </summary>
		/// <param name="p_resultado">Valor que necesita el destino para procesarse</param>
		internal abstract void ProcesarResultado(object p_resultado);
	}

	/// <summary>
	/// Printing happens on the server, so there is nothing to process from the response.
	/// </summary>
	internal class DestinoImpresora : DestinoImpresion {
		public DestinoImpresora(string p_nombreImpresora) {
			NombreImpresora = p_nombreImpresora;
		}

		public string NombreImpresora { get; private set; }

		/// <summary>
		/// A new dictionary is built on every read, so changing the printer name is not possible;
		/// the setter is private.
		/// </summary>
		internal override IDictionary<string, object> Parametros => new Dictionary<string, object> {
		   {"destype", "printer"},
		   {"desname", NombreImpresora},
		};
		internal override void ProcesarResultado(object p_resultado) {

		}
	}

	internal class DestinoPdf : DestinoImpresion<FicheroPdf> {
		public DestinoPdf(string p_nombreFichero) {
			NombreFichero = p_nombreFichero;
		}

		public string NombreFichero { get; set; }

		/// <summary>
		/// desname reflects NombreFichero when the request is built, because the setter is public.
		/// </summary>
		internal override IDictionary<string, object> Parametros => new Dictionary<string, object> {
		   {"destype", "file"},
		   {"desname", NombreFichero},
		   {"desformat", "pdf"},
		};

		internal override FicheroPdf ProcesarResultado(object p_resultado) {
			return new FicheroPdf(p_resultado, NombreFichero);
		}
	}

	/// <summary>
	/// localfile asks the server to stream the PDF back in the HTTP response instead of saving it
	/// on the server.
	/// </summary>
	internal class DestinoPdfMemoria : DestinoImpresion<PdfEnMemoria> {
		internal override IDictionary<string, object> Parametros => new Dictionary<string, object> {
		   {"destype", "localfile"},
		   {"desformat", "pdf"},
		};

		internal override PdfEnMemoria ProcesarResultado(object p_resultado) {
			var contenido = p_resultado as string;
			if(contenido == null)
				throw new ArgumentException("No es un resultado válido", nameof(p_resultado));
			var documento = new HtmlAgilityPack.HtmlDocument();
			documento.LoadHtml(contenido);
			// A document that has both html/head and html/body is treated as a server error page.
			// Any other content is taken as the PDF.
			var cabecera = documento.DocumentNode.SelectSingleNode("html/head");
			var cuerpo = documento.DocumentNode.SelectSingleNode("html/body");
			if(cabecera == null || cuerpo == null)
				return new PdfEnMemoria(contenido);
			else {
				// The server's error detail is expected inside a pre element. Its inner HTML
				// becomes the exception message.
				var informacionError = documento.DocumentNode.SelectSingleNode("//*/pre");
				if(informacionError != null)
					throw new Exception(informacionError.InnerHtml);
				// An HTML page with no pre element still counts as a failure, but without any
				// detail.
				throw new InvalidOperationException();
			}
		}
	}

	/// <summary>
	/// Lugar de destino de la impresión.
	/// </summary>
	public static class DestinosImpresion {
		/// <summary>
		/// Crea un destino para darnos el PDF en memoria.
		/// </summary>
		/// <returns>Información para imprimir un report.</returns>
		public static DestinoImpresion<PdfEnMemoria> Pdf() => new DestinoPdfMemoria();

		/// <summary>
		/// Crea un destino para guardar en un fichero.
		/// </summary>
		/// <param name="p_fichero">La ruta del fichero.</param>
		/// <returns>Información para imprimir un report.</returns>
		public static DestinoImpresion<FicheroPdf> Pdf(string p_fichero) => new DestinoPdf(p_fichero);

		/// <summary>
		/// Crea un destino de impresión de una impresora.
		/// </summary>
		/// <param name="p_impresora">El nombre de la impresora.</param>
		/// <returns>Información para imprimir un report.</returns>
		public static DestinoImpresion Impresora(string p_impresora) => new DestinoImpresora(p_impresora);
	}

	/// <summary>
	/// Holds the raw response together with the file name requested from the server.
	/// </summary>
	public class FicheroPdf {
		private readonly object objeto;
		private readonly string nombreDeFichero;

		public FicheroPdf(object p_objeto, string p_nombreDeFichero) {
			this.objeto = p_objeto;
			this.nombreDeFichero = p_nombreDeFichero;
		}
	}
	public class PdfEnMemoria {
		/// <summary>
		/// Codificación del texto del PDF: ISO-8859-1, un carácter por cada byte.
		/// </summary>
		internal static readonly System.Text.Encoding Codificacion = System.Text.Encoding.GetEncoding("ISO-8859-1");

		private readonly string contenido;

		public PdfEnMemoria(string p_contenido) {
			this.contenido = p_contenido;
		}

		public System.IO.Stream Stream() {
			return new System.IO.MemoryStream(Codificacion.GetBytes(contenido));
		}

		public void Guarda(string p_ruta) {
			System.IO.File.WriteAllText(p_ruta, contenido, Codificacion);
		}
	}
}
