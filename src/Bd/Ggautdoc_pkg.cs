using System.Collections.Generic;
using System.Data;
using Dalrazo.Bd.Llamadas.Funcion;

namespace Dalrazo.Bd.Paquetes {
	/// <summary>
	/// Funciones del paquete GGAUTDOC_PKG de la base de datos del ERP, que asigna las plantillas de los documentos.
	/// </summary>
	public static class Ggautdoc_pkg {
		/// <summary>
		/// Obtiene la plantilla de un documento con GGAUTDOC_PKG.PLANTILLA.
		/// </summary>
		/// <param name="p_transaccion">La transacción</param>
		/// <param name="p_empgrupo_cod">Empresa Grupo</param>
		/// <param name="p_emp_cod">Código de la empresa</param>
		/// <param name="p_documento">Tipo de documento (ALBARANES, PEDIDOS...).</param>
		/// <param name="p_serie">Serie del documento.</param>
		/// <param name="p_opcion">La plantilla lógica.</param>
		/// <returns>Nombre de la plantilla.</returns>
		public static string PLANTILLA(IDbTransaction p_transaccion, string p_empgrupo_cod, string p_emp_cod, string p_documento, string p_serie, string p_opcion) {
			return (string)LlamadaFuncion.Ejecuta(p_transaccion, "GGAUTDOC_PKG.PLANTILLA", new Dictionary<string, object> {
				{"p_empgrupo_cod", p_empgrupo_cod},
				{"p_emp_cod", p_emp_cod},
				{"p_documento", p_documento},
				{"p_serie", p_serie},
				{"p_opcion", p_opcion},
			});
		}

		/// <summary>
		/// Obtiene la plantilla de un documento de venta o compra con GGAUTDOC_PKG.DAME_PLANTILLA.
		/// </summary>
		/// <param name="p_transaccion">La transacción</param>
		/// <param name="p_empgrupo_cod">Empresa Grupo</param>
		/// <param name="p_emp_cod">Código de la empresa</param>
		/// <param name="p_documento">Tipo de documento (FACTURAS, OFERTAS...).</param>
		/// <param name="p_serie">Serie del documento.</param>
		/// <param name="p_opcion">La plantilla lógica.</param>
		/// <param name="p_tip_vc">Código Venta/Compra</param>
		/// <returns>Nombre de la plantilla.</returns>
		public static string DAME_PLANTILLA(IDbTransaction p_transaccion, string p_empgrupo_cod, string p_emp_cod, string p_documento, string p_serie, string p_opcion,
			string p_tip_vc) {
			return (string)LlamadaFuncion.Ejecuta(p_transaccion, "GGAUTDOC_PKG.DAME_PLANTILLA", new Dictionary<string, object> {
				{"p_empgrupo_cod", p_empgrupo_cod},
				{"p_emp_cod", p_emp_cod},
				{"p_documento", p_documento},
				{"p_serie", p_serie},
				{"p_opcion", p_opcion},
				{"p_tip_vc", p_tip_vc},
			});
		}
	}
}
