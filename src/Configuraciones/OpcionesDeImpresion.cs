/*
 * Groups three settable string properties, Url, ServidorReports and Uid, with no validation.
 */
namespace Dalrazo.Impresion.Configuraciones {
	public class OpcionesDeImpresion {
		public string Url { get; set; }
		public string ServidorReports { get; set; }
		public string Uid { get; set; }
	}
}
