using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dalrazo.Impresion {
	/// <summary>
	/// Controlador de impresión para Oracle Reports 11g llamando al servlet: /reports/rwservlet directamente
	/// </summary>
	public class ControladorImpresion11gDirecta : IControladorImpresion {
		private readonly string url;
		private readonly string servidorReports;
		private readonly string uid;

		/// <summary>
		/// Crea un nuevo controlador de impresión.
		/// </summary>
		/// <param name="p_url">Url del servlet de reports.</param>
		/// <param name="p_servidorReports">Nombre del servidor de REPORTS.</param>
		/// <param name="p_uid">Uid de conexión a la base de datos.</param>
		public ControladorImpresion11gDirecta(string p_url, string p_servidorReports, string p_uid) {
			url = p_url;
			servidorReports = p_servidorReports;
			uid = p_uid;
		}

		/// <summary>
		/// Imprime la plantilla indicada
		/// </summary>
		/// <param name="p_plantilla">Nombre de la plantilla</param>
		/// <param name="p_parametros">Parámetros pasados a la plantilla</param>
		/// <param name="p_destino">Salida del report.</param>
		/// <typeparam name="T">Valor devuelto en funcion del destino</typeparam>
		/// <returns>El PDF generado</returns>
		public T Imprime<T>(string p_plantilla, IDictionary<string, object> p_parametros, DestinoImpresion<T> p_destino) {
			// Only the PDF-file and in-memory-PDF kinds of generic destination are accepted. Any
			// other DestinoImpresion<T> is rejected before a request is built.
			if(!(p_destino is DestinoImpresion<FicheroPdf>) && !(p_destino is DestinoImpresion<PdfEnMemoria>))
				throw new ArgumentException("Destino no soportado.");

			string parametros = DameArgumentos(p_plantilla, p_parametros, p_destino.Parametros);
			// The full query string carries the database uid, so it is masked before being traced.
			System.Diagnostics.Trace.WriteLine(string.Format("Imprimiendo: {0}", OcultaUid(parametros)));

			string urlReport = string.Format("{0}{1}", url, parametros);
			string resultado;
			try {
				// The converter passes the raw body through unchanged. Interpreting it is left to
				// the destination, so a conversion failure here can only come from the response
				// content type.
				resultado = Invoca("GET", urlReport, null, null, null, p_resultado => p_resultado, servidorReports);
			} catch(Exception ex) {
				string mensaje = string.Format("Error al invocar el servidor de reports: {0}\n\n{1}", ex.Message, OcultaUid(parametros));
				System.Diagnostics.Trace.WriteLine(mensaje);
				// The rethrown message repeats the masked parameters, so the request can be
				// identified without exposing the uid.
				throw new Exception(mensaje, ex);
			}

			T procesado;
			try {
				procesado = p_destino.ProcesarResultado(resultado);
			} catch(Exception ex) {
				string mensaje = string.Format("Error al procesar la respuesta: {0}\n\n{1}", ex.Message, OcultaUid(parametros));
				System.Diagnostics.Trace.WriteLine(mensaje);
				throw new Exception(mensaje, ex);
			}
			return procesado;
		}

		/// <summary>
		/// Imprime la plantilla indicada
		/// </summary>
		/// <param name="p_plantilla">Nombre de la plantilla</param>
		/// <param name="p_parametros">Parámetros pasados a la plantilla</param>
		/// <param name="p_destino">Salida del report.</param>
		public void Imprime(string p_plantilla, IDictionary<string, object> p_parametros, DestinoImpresion p_destino) {
			// The non-generic overload accepts any destination type and only refuses null.
			if(p_destino == null)
				throw new ArgumentException("Destino no soportado.");

			string parametros = DameArgumentos(p_plantilla, p_parametros, p_destino.Parametros);
			System.Diagnostics.Trace.WriteLine(string.Format("Imprimiendo: {0}", OcultaUid(parametros)));

			string urlReport = string.Format("{0}{1}", url, parametros);
			string resultado;
			try {
				resultado = Invoca("GET", urlReport, null, null, null, p_resultado => p_resultado, servidorReports);
			} catch(Exception ex) {
				string mensaje = string.Format("Error al invocar el servidor de reports: {0}\n\n{1}", ex.Message, OcultaUid(parametros));
				System.Diagnostics.Trace.WriteLine(mensaje);
				throw new Exception(mensaje, ex);
			}

			try {
				// The return value is ignored. For the printer destination, success means the
				// server answered with PDF or HTML.
				p_destino.ProcesarResultado(resultado);
			} catch(Exception ex) {
				string mensaje = string.Format("Error al procesar la respuesta: {0}\n\n{1}", ex.Message, OcultaUid(parametros));
				System.Diagnostics.Trace.WriteLine(mensaje);
				throw new Exception(mensaje, ex);
			}
		}

		private string DameArgumentos(string p_plantilla, IDictionary<string, object> p_parametros, IDictionary<string, object> p_parametrosDestino) {
			// Example: server "rep", template "alb", parameters {a=1} and destination
			// {destype=printer, desname=P1} give
			// /reports/rwservlet?server=rep&report=alb&userid=...&a=1&destype=printer&desname=P1&copies=1.
			string formato = "/reports/rwservlet?server={0}&report={1}&userid={2}&{3}&{4}&copies=1";
			// A template may take no parameters, so they are joined with string.Join. The destination
			// parameters always hold destype, so Aggregate without a seed has an entry to start from.
			string parametros = string.Join("&", p_parametros.Select(p => string.Format("{0}={1}", CodificaParametro(p.Key), CodificaParametro(p.Value))));
			string parametrosDestino = p_parametrosDestino.Select(p => string.Format("{0}={1}", CodificaParametro(p.Key), CodificaParametro(p.Value))).Aggregate((anterior, siguiente) => anterior + "&" + siguiente);
			return string.Format(formato, CodificaParametro(servidorReports), CodificaParametro(p_plantilla), CodificaParametro(uid), parametros, parametrosDestino);
		}

		/// <summary>
		/// The URL holds the escaped uid, so the search uses the escaped form. Masking the raw uid
		/// would miss any uid containing characters that need escaping.
		/// </summary>
		private string OcultaUid(string p_texto) {
			string uidCodificado = CodificaParametro(uid);
			if(string.IsNullOrEmpty(p_texto) || string.IsNullOrEmpty(uidCodificado))
				return p_texto;
			return p_texto.Replace("userid=" + uidCodificado, "userid=***");
		}

		/// <summary>
		/// Only strings are URL-escaped. Other values use Convert.ToString with the current
		/// culture, and null becomes an empty string, so an int? without a value is sent as
		/// "p_n_albaran_des=".
		/// </summary>
		internal static string CodificaParametro(object p_parametro) {
			string cadena = p_parametro as string;
			if(cadena != null)
				return Uri.EscapeDataString(cadena);
			return Convert.ToString(p_parametro);
		}

		[Serializable]
		public class ConversionRespuestaException : Exception {
			public string Respuesta { get; private set; }

			public ConversionRespuestaException() {
			}

			public ConversionRespuestaException(string message, string p_respuesta) : base(message) {
				Respuesta = p_respuesta;
			}

			public ConversionRespuestaException(string message, string p_respuesta, Exception inner) : base(message, inner) {
				Respuesta = p_respuesta;
			}

			protected ConversionRespuestaException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context) {
			}
		}

		/// <summary>
		/// Función de invocación
		/// </summary>
		/// <param name="p_metodo">Método HTTP(POST, GET...).</param>
		/// <param name="p_uri">Uri del formulario.</param>
		/// <param name="p_cabecera">La cabecera de la petición.</param>
		/// <param name="p_datos">Datos a postear.</param>
		/// <param name="p_certificado">El certificado para usar la petición.</param>
		/// <param name="p_conversor">El conversor de la respuesta.</param>
		/// <param name="p_servidorReports">El servidor de reports a utilizar</param>
		/// <typeparam name="T">Tipo de resultado.</typeparam>
		/// <returns>Objeto con la respuesta del servicio invocado.</returns>
		private static T Invoca<T>(string p_metodo, string p_uri, IDictionary<string, string> p_cabecera, string p_datos, X509Certificate2 p_certificado,
			Func<string, T> p_conversor, string p_servidorReports) {
			var peticion = (HttpWebRequest)WebRequest.Create(p_uri);
			if(p_certificado != null)
				peticion.ClientCertificates.Add(p_certificado);
			peticion.Method = p_metodo;
			// The form content type is set only for methods other than GET. GET requests here
			// never send a body.
			if(!p_metodo.Equals("get", StringComparison.OrdinalIgnoreCase))
				peticion.ContentType = "application/x-www-form-urlencoded";

			if(p_cabecera != null) {
				foreach(var cabecera in p_cabecera) {
					peticion.Headers.Add(cabecera.Key, cabecera.Value);
				}
			}

			if(!string.IsNullOrEmpty(p_datos)) {
				// ContentLength must be set before the request stream is opened.
				peticion.ContentLength = Encoding.UTF8.GetByteCount(p_datos);
				using(var escritor = new StreamWriter(peticion.GetRequestStream())) {
					escritor.Write(p_datos);
					escritor.Flush();
					escritor.Close();
				}
			}

			using(var respuesta = peticion.GetResponse()) {
				string tipoContenido = "";
				string datosContentType = respuesta.ContentType;
				if(datosContentType != null) {
					// Media-type parameters are dropped before comparing. For example, "text/html;
					// charset=UTF-8" becomes "text/html".
					tipoContenido = datosContentType.Split(';')[0];
				}

				// A PDF body is read with PdfEnMemoria's encoding, one char per byte, so it can give back
				// the same bytes. Any other body is read as UTF-8 text.
				using(var lector = new StreamReader(respuesta.GetResponseStream(), tipoContenido == "application/pdf" ? PdfEnMemoria.Codificacion : Encoding.UTF8)) {
					string datosrespuesta = lector.ReadToEnd();
					if(tipoContenido == "application/pdf") {
						try {
							return p_conversor(datosrespuesta);
						} catch(Exception conversionError) {
							throw new ConversionRespuestaException("Error en el tratamiento de la respuesta.", datosrespuesta, conversionError);
						}
					} else if(tipoContenido == "text/html") {
						try {
							return p_conversor(datosrespuesta);
						} catch(Exception conversionError) {
							throw new ConversionRespuestaException("Error en el tratamiento de la respuesta.", datosrespuesta, conversionError);
						}
					} else {
						int indiceServlet = p_uri.IndexOf("/reports/rwservlet", StringComparison.Ordinal);
						string urlBase = indiceServlet >= 0 ? p_uri.Substring(0, indiceServlet) : p_uri;
						System.Diagnostics.Trace.WriteLine(string.Format("La impresión no ha generado un PDF. Ver la cola en: {0}/reports/rwservlet/showjobs?server={1}", urlBase, p_servidorReports));
						throw new Exception(string.Format("La impresión no ha generado un PDF. Verifique la cola del servidor de Oracle Reports para obtener mas detalles:\n{0}/reports/rwservlet/showjobs?server={1}", urlBase, p_servidorReports));
					}
				}
			}
		}
	}
}
