using System;
using System.Collections.Generic;
using System.Data;
using Dalrazo.Bd.Paquetes;

namespace Dalrazo.Impresion.Documentos {
	/// <summary>
	/// Fachada para impresión pensada para llamar desde el forms.
	/// </summary>
	public static class UtilidadesImpresion {
		/// <summary>
		/// Impresión de una del Albarán
		/// </summary>
		/// <param name="p_controlador">El controlador de impresión</param>
		/// <param name="p_transaccion">La transacción</param>
		/// <param name="p_opcion">La plantilla lógica a imprimir.</param>
		/// <param name="p_empgrupo_cod">Empresa Grupo</param>
		/// <param name="p_emp_cod">Código de la empresa</param>
		/// <param name="p_tip_vc">Código Venta/Compra</param>
		/// <param name="p_ggalbtip_cod">Código Albarárn</param>
		/// <param name="p_n_albaran">Nº de albaran.</param>
		/// <param name="p_destino">El destino de impresión.</param>
		/// <typeparam name="T">Resultado devuelto por la impresión.</typeparam>
		public static T ImprimeAlbaran<T>(this IControladorImpresion p_controlador, IDbTransaction p_transaccion, string p_opcion,
			string p_empgrupo_cod, string p_emp_cod, string p_tip_vc, string p_ggalbtip_cod, int? p_n_albaran,
			DestinoImpresion<T> p_destino) {
			// Unvalued variant: P_VALORADO_SN is left out so the report uses its own default.
			return ImprimeAlbaran(p_controlador, p_transaccion, p_opcion, p_empgrupo_cod, p_emp_cod, p_tip_vc, p_ggalbtip_cod, p_n_albaran, null, p_destino);
		}

		/// <summary>
		/// Impresión de una del Albarán
		/// </summary>
		/// <param name="p_controlador">El controlador de impresión</param>
		/// <param name="p_transaccion">La transacción</param>
		/// <param name="p_opcion">La plantilla lógica a imprimir.</param>
		/// <param name="p_empgrupo_cod">Empresa Grupo</param>
		/// <param name="p_emp_cod">Código de la empresa</param>
		/// <param name="p_tip_vc">Código Venta/Compra</param>
		/// <param name="p_ggalbtip_cod">Código Albarárn</param>
		/// <param name="p_n_albaran">Nº de albaran.</param>
		/// <param name="p_valorado">Si es S se indica en el report que el albarán se imprime como valorado.</param>
		/// <param name="p_destino">El destino de impresión.</param>
		/// <typeparam name="T">Resultado devuelto por la impresión.</typeparam>
		public static T ImprimeAlbaran<T>(this IControladorImpresion p_controlador, IDbTransaction p_transaccion, string p_opcion,
			string p_empgrupo_cod, string p_emp_cod, string p_tip_vc, string p_ggalbtip_cod, int? p_n_albaran,
			bool? p_valorado, DestinoImpresion<T> p_destino) {
			// Null copies means only the single copy fixed in the URL.
			return ImprimeAlbaran(p_controlador, p_transaccion, p_opcion, p_empgrupo_cod, p_emp_cod, p_tip_vc, p_ggalbtip_cod, p_n_albaran, p_valorado, null, p_destino);
		}

		/// <summary>
		/// Impresión de una del Albarán
		/// </summary>
		/// <param name="p_controlador">El controlador de impresión</param>
		/// <param name="p_transaccion">La transacción</param>
		/// <param name="p_opcion">La plantilla lógica a imprimir.</param>
		/// <param name="p_empgrupo_cod">Empresa Grupo</param>
		/// <param name="p_emp_cod">Código de la empresa</param>
		/// <param name="p_tip_vc">Código Venta/Compra</param>
		/// <param name="p_ggalbtip_cod">Código Albarárn</param>
		/// <param name="p_n_albaran">Nº de albaran.</param>
		/// <param name="p_valorado">Si es S se indica en el report que el albarán se imprime como valorado.</param>
		/// <param name="p_copias">Número de copias a generar.</param>
		/// <param name="p_destino">El destino de impresión.</param>
		/// <typeparam name="T">Resultado devuelto por la impresión.</typeparam>
		public static T ImprimeAlbaran<T>(this IControladorImpresion p_controlador, IDbTransaction p_transaccion, 
			string p_opcion, string p_empgrupo_cod, string p_emp_cod, string p_tip_vc, string p_ggalbtip_cod, 
			int? p_n_albaran, bool? p_valorado, int? p_copias, DestinoImpresion<T> p_destino) {
			string plantilla;
			try {
				// The template is resolved from the database by document type "ALBARANES",
				// delivery-note series and logical option.
				plantilla = Ggautdoc_pkg.PLANTILLA(p_transaccion, p_empgrupo_cod, p_emp_cod, "ALBARANES", p_ggalbtip_cod, p_opcion);
			} catch(Exception ex) {
				throw new Exception(string.Format("Error al obtener la plantilla para imprimir albarán:\n{0}", ex.Message), ex);
			}

			// The des/has pairs receive the same value, so the report's range selects exactly one
			// delivery note.
			var parametros = new Dictionary<string, object> {
				{"p_empgrupo_cod", p_empgrupo_cod },
				{"p_emp_cod", p_emp_cod },
				{"p_tip_vc", p_tip_vc },
				{"p_ggalbtip_cod_des", p_ggalbtip_cod},
				{"p_ggalbtip_cod_has", p_ggalbtip_cod},
				{"p_n_albaran_des", p_n_albaran},
				{"p_n_albaran_has", p_n_albaran},
				{"p_impreso_sn", "N"},
				{"paramform", "NO"},
				{"p_plantilla", p_opcion},
			};
			// The flag is added only when a value is given, as "S" or "N".
			if(p_valorado.HasValue)
				parametros.Add("P_VALORADO_SN", p_valorado.Value ? "S" : "N");
			// P_COPIAS is added only for more than one copy. For example, null or 1 add nothing,
			// while 3 adds P_COPIAS=3.
			if(p_copias.GetValueOrDefault(1) > 1)
				parametros.Add("P_COPIAS", p_copias.Value);
			try {
				return p_controlador.Imprime(plantilla, parametros, p_destino);
			} catch(Exception ex) {
				throw new Exception(string.Format("Error al imprimir albarán:\n{0}", ex.Message), ex);
			}
		}

		/// <summary>
		/// Impresión de etiqueta de una del Albarán
		/// </summary>
		/// <param name="p_controlador">El controlador de impresión</param>
		/// <param name="p_transaccion">La transacción</param>
		/// <param name="p_opcion">La plantilla lógica a imprimir.</param>
		/// <param name="p_empgrupo_cod">Empresa Grupo</param>
		/// <param name="p_emp_cod">Código de la empresa</param>
		/// <param name="p_ggalbtip_cod">Código Albarárn</param>
		/// <param name="p_n_albaran">Nº de albaran.</param>
		/// <param name="p_destino">El destino de impresión.</param>
		/// <typeparam name="T">Resultado devuelto por la impresión.</typeparam>
		public static T ImprimeEtiqueta<T>(this IControladorImpresion p_controlador, IDbTransaction p_transaccion, 
			string p_opcion, string p_empgrupo_cod, string p_emp_cod, string p_ggalbtip_cod, int? p_n_albaran,
			DestinoImpresion<T> p_destino) {
			// This overload always uses sales ("V") as the sale/purchase type.
			return ImprimeEtiqueta(p_controlador, p_transaccion, p_opcion, p_empgrupo_cod, p_emp_cod, "V", p_ggalbtip_cod, p_n_albaran, p_destino);
		}

		/// <summary>
		/// Impresión de etiqueta de una del Albarán
		/// </summary>
		/// <param name="p_controlador">El controlador de impresión</param>
		/// <param name="p_transaccion">La transacción</param>
		/// <param name="p_opcion">La plantilla lógica a imprimir.</param>
		/// <param name="p_empgrupo_cod">Empresa Grupo</param>
		/// <param name="p_emp_cod">Código de la empresa</param>
		/// <param name="p_tip_vc">Código Venta/Compra</param>
		/// <param name="p_ggalbtip_cod">Código Albarárn</param>
		/// <param name="p_n_albaran">Nº de albaran.</param>
		/// <param name="p_destino">El destino de impresión.</param>
		/// <typeparam name="T">Resultado devuelto por la impresión.</typeparam>
		public static T ImprimeEtiqueta<T>(this IControladorImpresion p_controlador, IDbTransaction p_transaccion,
			string p_opcion, string p_empgrupo_cod, string p_emp_cod, string p_tip_vc, string p_ggalbtip_cod, int? p_n_albaran,
			DestinoImpresion<T> p_destino) {
			string plantilla;
			try {
				// Labels look the template up under "ALBETIQ" with type and series joined. For
				// example, "V" + "01" gives "V01".
				plantilla = Ggautdoc_pkg.PLANTILLA(p_transaccion, p_empgrupo_cod, p_emp_cod, "ALBETIQ", p_tip_vc + p_ggalbtip_cod, p_opcion);
			} catch(Exception ex) {
				throw new Exception(string.Format("Error al obtener la plantilla para imprimir etiqueta:\n{0}", ex.Message), ex);
			}

			var parametros = new Dictionary<string, object> {
				{"p_empgrupo_cod", p_empgrupo_cod },
				{"p_emp_cod", p_emp_cod },
				{"p_tip_vc", p_tip_vc },
				{"p_ggalbtip_cod_des", p_ggalbtip_cod},
				{"p_ggalbtip_cod_has", p_ggalbtip_cod},
				{"p_n_albaran_des", p_n_albaran},
				{"p_n_albaran_has", p_n_albaran},
				{"p_impreso_sn", "N"},
				{"paramform", "NO"},
			};
			try {
				return p_controlador.Imprime(plantilla, parametros, p_destino);
			} catch(Exception ex) {
				throw new Exception(string.Format("Error al imprimir etiqueta:\n{0}", ex.Message), ex);
			}
		}

		/// <summary>
		/// Imprime una factura
		/// </summary>
		/// <param name="p_controlador">El controlador de impresión</param>
		/// <param name="p_transaccion">La transacción</param>
		/// <param name="p_opcion">La plantilla lógica a imprimir.</param>
		/// <param name="p_empgrupo_cod">Empresa Grupo</param>
		/// <param name="p_emp_cod">Código de la empresa</param>
		/// <param name="p_tip_vc">Código Venta/Compra</param>
		/// <param name="p_factutipo_cod">código serie de factura.</param>
		/// <param name="p_n_factura">Nº de factura.</param>
		/// <param name="p_destino">El destino de impresión.</param>
		/// <typeparam name="T">Resultado devuelto por la impresión.</typeparam>
		public static T ImprimeFactura<T>(this IControladorImpresion p_controlador, IDbTransaction p_transaccion, string p_opcion,
			string p_empgrupo_cod, string p_emp_cod, string p_tip_vc, string p_factutipo_cod, int? p_n_factura, DestinoImpresion<T> p_destino) {
			string plantilla;
			try {
				// Invoices use DAME_PLANTILLA, which also takes the sale/purchase type. Unlike
				// delivery notes, no paramform or p_plantilla is sent.
				plantilla = Ggautdoc_pkg.DAME_PLANTILLA(p_transaccion, p_empgrupo_cod, p_emp_cod, "FACTURAS", p_factutipo_cod, p_opcion,
					p_tip_vc);
			} catch(Exception ex) {
				throw new Exception(string.Format("Error al obtener la plantilla para imprimir factura:\n{0}", ex.Message), ex);
			}

			var parametros = new Dictionary<string, object> {
				{"p_empgrupo_cod", p_empgrupo_cod },
				{"p_emp_cod", p_emp_cod },
				{"p_tip_vc", p_tip_vc },
				{"p_factutipo_cod_des", p_factutipo_cod},
				{"p_factutipo_cod_has", p_factutipo_cod},
				{"p_n_factura_des", p_n_factura},
				{"p_n_factura_has", p_n_factura},
				{"p_impreso_sn", "N"},
			};
			try {
				return p_controlador.Imprime(plantilla, parametros, p_destino);
			} catch(Exception ex) {
				throw new Exception(string.Format("Error al imprimir factura:\n{0}", ex.Message), ex);
			}
		}

		/// <summary>
		/// Impresión de una oferta
		/// </summary>
		/// <param name="p_controlador">El controlador de impresión</param>
		/// <param name="p_transaccion">La transacción</param>
		/// <param name="p_opcion">La plantilla lógica a imprimir</param>
		/// <param name="p_empgrupo_cod">Empresa Grupo</param>
		/// <param name="p_emp_cod">Código de la empresa</param>
		/// <param name="p_tip_vc">Código Venta/Compra</param>
		/// <param name="p_ggofetip_cod">Oferta serie de oferta.</param>
		/// <param name="p_n_ofe">Nº de oferta.</param>
		/// <param name="p_destino">El destino de impresión.</param>
		/// <typeparam name="T">Resultado devuelto por la impresión.</typeparam>
		public static T ImprimeOferta<T>(this IControladorImpresion p_controlador, IDbTransaction p_transaccion, string p_opcion,
			string p_empgrupo_cod, string p_emp_cod, string p_tip_vc, string p_ggofetip_cod, int? p_n_ofe, DestinoImpresion<T> p_destino) {
			string plantilla;
			try {
				// Quotes always look the template up as sales, whatever p_tip_vc is.
				plantilla = Ggautdoc_pkg.DAME_PLANTILLA(p_transaccion, p_empgrupo_cod, p_emp_cod, "OFERTAS", p_ggofetip_cod, p_opcion,
					"V");
			} catch(Exception ex) {
				throw new Exception(string.Format("Error al obtener la plantilla para imprimir oferta:\n{0}", ex.Message), ex);
			}

			// The quote report uses different parameter names (p_grupo, p_emp, p_oferta_*,
			// p_ofe_*) and fixes type V, history S and language CAS.
			var parametros = new Dictionary<string, object> {
				{"p_grupo", p_empgrupo_cod },
				{"p_emp", p_emp_cod },
				{"p_tip_vc", p_tip_vc },
				{"p_oferta_des", p_ggofetip_cod},
				{"p_oferta_has", p_ggofetip_cod},
				{"p_ofe_des", p_n_ofe},
				{"p_ofe_has", p_n_ofe},
				{"p_tipo", "V" },
				{"p_HISTORICO", "S" },
				{"p_idioma", "CAS"},
				{"p_impreso_sn", "N"},
				{"paramform", "NO"},
				{"p_plantilla", p_opcion},
			};
			try {
				return p_controlador.Imprime(plantilla, parametros, p_destino);
			} catch(Exception ex) {
				throw new Exception(string.Format("Error al imprimir oferta:\n{0}", ex.Message), ex);
			}
		}

		/// <summary>
		/// Imprime un pedido
		/// </summary>
		/// <param name="p_controlador">El controlador de impresión</param>
		/// <param name="p_opcion">La opción del pedido</param>
		/// <param name="p_plantilla">La plantilla a utilizar</param>
		/// <param name="p_empgrupo_cod">Empresa Grupo</param>
		/// <param name="p_emp_cod">Código de la empresa</param>
		/// <param name="p_tip_vc">Código Venta/Compra</param>
		/// <param name="p_ggpedtip_cod">Código serie de pedido.</param>
		/// <param name="p_n_pedido">Nº de pedido.</param>
		/// <param name="p_destino">El destino de impresión.</param>
		/// <typeparam name="T">Resultado devuelto por la impresión.</typeparam>
		public static T ImprimePedido<T>(this IControladorImpresion p_controlador, string p_opcion, string p_plantilla, 
			string p_empgrupo_cod, string p_emp_cod, string p_tip_vc, string p_ggpedtip_cod, int? p_n_pedido, DestinoImpresion<T> p_destino) {
			// This overload needs no transaction, because the caller supplies the template name
			// directly.
			var parametros = new Dictionary<string, object> {
				{"p_empgrupo_cod", p_empgrupo_cod },
				{"p_emp_cod", p_emp_cod },
				{"p_tip_vc", p_tip_vc },
				{"p_ggpedtip_cod_des", p_ggpedtip_cod},
				{"p_ggpedtip_cod_has", p_ggpedtip_cod},
				{"p_n_pedido_des", p_n_pedido},
				{"p_n_pedido_has", p_n_pedido},
				{"p_impreso_sn", "N"},
				{"paramform", "NO"},
				{"p_plantilla", p_opcion},
			};
			try {
				return p_controlador.Imprime(p_plantilla, parametros, p_destino);
			} catch(Exception ex) {
				throw new Exception(string.Format("Error al imprimir pedido:\n{0}", ex.Message), ex);
			}
		}

		public static T ImprimePedido<T>(this IControladorImpresion p_controlador, IDbTransaction p_transaccion,
			string p_opcion, string p_empgrupo_cod, string p_emp_cod, string p_tip_vc, string p_ggpedtip_cod, 
			int? p_n_pedido, DestinoImpresion<T> p_destino) {
			string plantilla;
			try {
				// The template is resolved here, and the actual printing is delegated to the
				// overload above.
				plantilla = Ggautdoc_pkg.PLANTILLA(p_transaccion, p_empgrupo_cod, p_emp_cod, "PEDIDOS", p_ggpedtip_cod, p_opcion);
			} catch(Exception ex) {
				throw new Exception(string.Format("Error al obtener la plantilla para imprimir pedido:\n{0}", ex.Message), ex);
			}
			return ImprimePedido(p_controlador, p_opcion, plantilla, p_empgrupo_cod, p_emp_cod, p_tip_vc, p_ggpedtip_cod, p_n_pedido, p_destino);
		}
	}
}
