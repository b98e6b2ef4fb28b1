using System;

namespace Dalrazo.Impresion {
	/// <summary>
	/// Obtiene <see cref="IControladorImpresion"/>
	/// </summary>
	public static class ControladorImpresion {
		/// <summary>
		/// Función que crea el controlador de impresión por defecto.
		/// </summary>
		public static Func<System.Data.IDbTransaction, IControladorImpresion> Predeterminado { get; set; }

		/// <summary>
		/// Obtiene el controlador de impresión.
		/// </summary>
		/// <param name="p_uid">Uid de la base de datos</param>
		/// <param name="p_url">Url del servlet de reports.</param>
		/// <param name="p_servidorReports">Nombre del servidor de REPORTS.</param>
		/// <returns>Controlador de impresión.</returns>
		public static IControladorImpresion Obtener(string p_uid, string p_url, string p_servidorReports) {
			IControladorImpresion controlador;
			// Both the servlet URL and the REPORTS server name must be non-empty. If either one is
			// missing, printing falls back to the do-nothing controller instead of failing.
			if(!string.IsNullOrEmpty(p_url) && !string.IsNullOrEmpty(p_servidorReports))
				controlador = new ControladorImpresion11gDirecta(p_url, p_servidorReports, p_uid);
			else {
				System.Diagnostics.Trace.WriteLine("Advertencia: No se han indicado unos parametros de impresión válidos. No se imprimirá");
				// This controller only traces the call. Generic calls then return default(T), so
				// callers expecting a PDF receive null rather than an exception.
				controlador = new ControladorImpresionNula();
			}
			return controlador;
		}
	}
}
