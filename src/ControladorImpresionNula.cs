/*
 * Implements IControladorImpresion without contacting any server: both Imprime overloads build one
 * readable line from the template, its parameters and the destination parameters, and write it to
 * the trace.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.Impresion {
	public class ControladorImpresionNula : IControladorImpresion {
		public void Imprime(string p_plantilla, IDictionary<string, object> p_parametros, DestinoImpresion p_destino) {
			string parametros = DameArgumentos(p_plantilla, p_parametros, p_destino.Parametros);
			System.Diagnostics.Trace.WriteLine(string.Format("Impresión nula: {0}", parametros));
		}

		public T Imprime<T>(string p_plantilla, IDictionary<string, object> p_parametros, DestinoImpresion<T> p_destino) {
			string parametros = DameArgumentos(p_plantilla, p_parametros, p_destino.Parametros);
			System.Diagnostics.Trace.WriteLine(string.Format("Impresión nula: {0}", parametros));
			// FicheroPdf and PdfEnMemoria are classes, so for those destinations default(T) is
			// null and callers receive no document.
			return default(T);
		}

		private static string DameArgumentos(string p_plantilla, IDictionary<string, object> p_parametros, IDictionary<string, object> p_parametrosDestino) {
			string formato = "{0} {1} {2}";
			// Values are quoted but not escaped, since this text is only written to the trace. As
			// in the real controller, a template may take no parameters.
			string parametros = string.Join(" ", p_parametros.Select(p => string.Format("{0}='{1}'", p.Key, p.Value)));
			// Aggregate without a seed throws on an empty sequence; every destination in
			// Destinos.cs supplies at least destype, so there is always one entry.
			string parametrosDestino = p_parametrosDestino.Select(p => string.Format("{0}={1}", p.Key, p.Value)).Aggregate((anterior, siguiente) => anterior + " " + siguiente);
			return string.Format(formato, p_plantilla, parametros, parametrosDestino);
		}
	}
}
