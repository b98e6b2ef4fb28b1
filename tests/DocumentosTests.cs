/*
 * Tests for the methods that print albaranes, facturas, etiquetas, ofertas and pedidos; these
 * methods get the template name from the database and print it through the stub reports server of
 * the shared Entorno fixture. Each call runs inside Entorno.EnTransaccion, whose transaction is
 * disposed uncommitted, and the result is read back with pdftotext or from the trace.
 */
using System;
using Dalrazo.Impresion.Documentos;
using Xunit;

namespace Dalrazo.Impresion.Tests {
	/// <summary>
	/// Los documentos de <see cref="UtilidadesImpresion"/>, con la plantilla que da la base de datos.
	/// </summary>
	[Collection("Entorno")]
	public class DocumentosTests {
		private readonly Entorno entorno;

		public DocumentosTests(Entorno p_entorno) {
			entorno = p_entorno;
		}

		[Fact]
		public void AlbaranConControladorNulo_TrazaLaPlantillaSinValoradoNiCopias() {
			// An empty URL is expected to give a controller that only traces and returns null.
			IControladorImpresion controlador = ControladorImpresion.Obtener(Entorno.Uid, "", Entorno.Servidor);
			// A non-null start value means Assert.Null proves that the call itself returned null.
			PdfEnMemoria pdf = new PdfEnMemoria("");
			string traza = Entorno.Traza(() => pdf = Entorno.EnTransaccion(t => controlador.ImprimeAlbaran(t, "NORMAL", "01", "001", "V", "A1", 7, DestinosImpresion.Pdf())));
			Assert.Null(pdf);
			Assert.Contains("Impresión nula: ALBARAN_NORMAL ", traza);
			Assert.Contains("p_n_albaran_des='7'", traza);
			// This overload has no valorado or copies and must leave those parameters out instead
			// of sending defaults.
			Assert.DoesNotContain("P_VALORADO_SN", traza);
			Assert.DoesNotContain("P_COPIAS", traza);
		}

		[Fact]
		public void FacturaConControladorNulo_TrazaLaPlantillaDelTipoVentaCompra() {
			IControladorImpresion controlador = ControladorImpresion.Obtener(Entorno.Uid, "", Entorno.Servidor);
			string traza = Entorno.Traza(() => Entorno.EnTransaccion(t => controlador.ImprimeFactura(t, "NORMAL", "01", "001", "C", "F1", 12, DestinosImpresion.Pdf())));
			// Type C must select FACTURA_COMPRA, whereas V in Factura gives FACTURA_VENTA.
			Assert.Contains("Impresión nula: FACTURA_COMPRA ", traza);
		}

		[Fact]
		public void SerieSinPlantilla_DevuelveElErrorDeLaBaseDeDatos() {
			// Series ZZ has no template, so the database message is expected after a fixed first
			// line that ends in a newline.
			var error = Assert.Throws<Exception>(() => Entorno.EnTransaccion(t => entorno.Controlador().ImprimeAlbaran(t, "NORMAL", "01", "001", "V", "ZZ", 7, DestinosImpresion.Pdf())));
			Assert.StartsWith("Error al obtener la plantilla para imprimir albarán:\n", error.Message);
			Assert.Contains("No hay plantilla para el documento ALBARANES de la serie ZZ", error.Message);
		}

		[Fact]
		public void AlbaranValoradoConCopias() {
			string texto = entorno.TextoPdf(Entorno.EnTransaccion(t => entorno.Controlador().ImprimeAlbaran(t, "NORMAL", "01", "001", "V", "A1", 7, true, 3, DestinosImpresion.Pdf())));
			Assert.Contains("Report: ALBARAN_NORMAL", texto);
			Assert.Contains("p_ggalbtip_cod_des=A1", texto);
			Assert.Contains("p_n_albaran_has=7", texto);
			Assert.Contains("P_VALORADO_SN=S", texto);
			Assert.Contains("P_COPIAS=3", texto);
		}

		[Fact]
		public void EtiquetaDeVenta() {
			// No sale or purchase code is passed here, yet the report is expected to receive
			// p_tip_vc=V.
			string texto = entorno.TextoPdf(Entorno.EnTransaccion(t => entorno.Controlador().ImprimeEtiqueta(t, "NORMAL", "01", "001", "A1", 7, DestinosImpresion.Pdf())));
			Assert.Contains("Report: ETIQUETA_ALBARAN", texto);
			Assert.Contains("p_tip_vc=V", texto);
			Assert.Contains("p_n_albaran_des=7", texto);
		}

		[Fact]
		public void Factura() {
			string texto = entorno.TextoPdf(Entorno.EnTransaccion(t => entorno.Controlador().ImprimeFactura(t, "NORMAL", "01", "001", "V", "F1", 12, DestinosImpresion.Pdf())));
			Assert.Contains("Report: FACTURA_VENTA", texto);
			Assert.Contains("p_factutipo_cod_des=F1", texto);
			Assert.Contains("p_n_factura_has=12", texto);
		}

		[Fact]
		public void Oferta_SiempreConLaPlantillaDeVenta() {
			// Even with type C the template is OFERTA_VENTA, while p_tip_vc still carries the C
			// passed in.
			string texto = entorno.TextoPdf(Entorno.EnTransaccion(t => entorno.Controlador().ImprimeOferta(t, "NORMAL", "01", "001", "C", "O1", 5, DestinosImpresion.Pdf())));
			Assert.Contains("Report: OFERTA_VENTA", texto);
			Assert.Contains("p_oferta_des=O1", texto);
			Assert.Contains("p_ofe_has=5", texto);
			Assert.Contains("p_tip_vc=C", texto);
		}

		[Fact]
		public void Pedido_ConPlantillaDadaYDeLaBaseDeDatos() {
			// This overload takes the template name itself and no transaction; the second call
			// gets PEDIDO_NORMAL from the database for the same order.
			string texto = entorno.TextoPdf(entorno.Controlador().ImprimePedido("NORMAL", "PEDIDO_MANUAL", "01", "001", "V", "P1", 3, DestinosImpresion.Pdf()));
			Assert.Contains("Report: PEDIDO_MANUAL", texto);
			Assert.Contains("p_n_pedido_des=3", texto);
			texto = entorno.TextoPdf(Entorno.EnTransaccion(t => entorno.Controlador().ImprimePedido(t, "NORMAL", "01", "001", "V", "P1", 3, DestinosImpresion.Pdf())));
			Assert.Contains("Report: PEDIDO_NORMAL", texto);
			Assert.Contains("p_ggpedtip_cod_has=P1", texto);
		}
	}
}
