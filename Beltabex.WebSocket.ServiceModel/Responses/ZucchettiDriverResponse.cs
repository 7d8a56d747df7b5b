/*
 * Extends ParserResponse for driver calls with a StatoRT block and an Errori block, both null
 * until assigned. Inside them, every int defaults to 0 and every string to null.
 */
namespace Beltabex.WebSocket.ServiceModel.Responses
{
    public class ZucchettiECRStatoRT
    {
        public string Matricola { get; set; }
        public int OccupazioneDGFE { get; set; }
        public int IDStato { get; set; }
        public string Stato { get; set; }
        public int FilesPendenti { get; set; }
        public int Esito { get; set; }
    }
    public class ZucchettiECRErrori
    {
        /// <summary>
        /// Esito exists in both blocks as a separate int, and each is 0 until set.
        /// </summary>
        public int Esito { get; set; }
        public string Dati { get; set; }
        public string Matricola { get; set; }
        public string Chiusura { get; set; }
        public string NDocumento { get; set; }
    }

    public class ZucchettiDriverResponse : ParserResponse
    {
        public ZucchettiECRStatoRT StatoRT { get; set; }
        public ZucchettiECRErrori Errori { get; set; }
    }
}
