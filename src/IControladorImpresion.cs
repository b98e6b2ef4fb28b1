using System.Collections.Generic;

namespace Dalrazo.Impresion {
	/// <summary>
	/// Controlador de impresión.
	/// </summary>
	public interface IControladorImpresion {
		/// <summary>
		/// Imprime la plantilla indicada
		/// </summary>
		/// <param name="p_plantilla">Nombre de la plantilla</param>
		/// <param name="p_parametros">Parámetros pasados a la plantilla</param>
		/// <param name="p_destino">Salida del report.</param>
		/// <typeparam name="T">Valor devuelto en funcion del destino</typeparam>
		/// <returns>El PDF generado</returns>
		T Imprime<T>(string p_plantilla, IDictionary<string, object> p_parametros, DestinoImpresion<T> p_destino);

		/// <summary>
		/// Imprime la plantilla indicada
		/// </summary>
		/// <param name="p_plantilla">Nombre de la plantilla</param>
		/// <param name="p_parametros">Parámetros pasados a la plantilla</param>
		/// <param name="p_destino">Salida del report.</param>
		void Imprime(string p_plantilla, IDictionary<string, object> p_parametros, DestinoImpresion p_destino);
	}
}
