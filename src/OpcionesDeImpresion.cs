/*
 * Plain container of three settable strings; each stays null until assigned.
 */
namespace Dalrazo.Impresion
{
    public class OpcionesDeImpresion
    {
        public string Url { get; set; }
        public string ServidorReports { get; set; }
        public string Uid { get; set; }
    }
}
