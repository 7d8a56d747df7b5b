// STAND-IN for the fiscal register driver (ECRDriver) and the register it drives, which can't be
// had here. The register's journal is a text file, Giornale.txt, under TicketsPath: documents and
// closures are numbered from it and every answer is computed from what it holds. Esito -1 means
// success. It accepts no licence key: every command answers a licence error unless a test's own
// call sets ECRDriver.Licensed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace ECRDriver
{
    public class ECRDriver
    {
        public const int ESITO_OK = -1;
        public const int ESITO_LICENZA = 1;
        public const int ESITO_DOCUMENTO_NON_TROVATO = 2;
        public const string MATRICOLA = "99STANDIN01";
        internal const string LICENCE_ERROR = "Licenza ECRDriver non valida.";

        /// <summary>Only a test's own call may set it.</summary>
        public static bool Licensed;

        public enum ECRType { Casta161SO, Casta2805, FP600, FlowerRCD4, ModelloGenerico, ModelloTest, VX675, VX820 }

        public enum ConnectionType { None, SerialPort, Socket, USB }

        public struct ECRStructure
        {
            public string Key;
            public ConnectionType Connessione;
            public ECRType Tipo;
            public int RT;
            public Handshake HadShaking;
            public string IPAddress;
            public int SocketPort;
            public string PortaSeriale;
            public int BaudaRate;
            public int DataBits;
            public StopBits StopBits;
            public Parity Parity;
            public string DriverPath;
            public string TicketsPath;
            public string Options;
        }

        public struct ErroriECRStru
        {
            public int Esito;
            public string Dati;
            public string Matricola;
            public string Chiusura;
            public string nDocumento;
        }

        public struct StatoRTStru
        {
            public int Esito;
            public string Matricola;
            public int FilesPendenti;
            public int IDStato;
            public int OccupazioneDGFE;
            public string Stato;
        }

        public struct ContoStru
        {
            public double Tipo;
            public double Aliquota;
            public string Descrizione;
            public double Importo;
            public int NoIva;
            public double Prezzo;
            public double Quantita;
            public int RepartoCassa;
        }

        private ECRStructure _ecr;

        public void Inizializza(ECRStructure ecr)
        {
            _ecr = ecr;
        }

        public string Versione()
        {
            return Licensed ? "ECRDriver stand-in 1.0" : LICENCE_ERROR;
        }

        public ErroriECRStru StampaScontrino(ref ContoStru[] conto, string rt, string info1, string info2)
        {
            return Documento("VENDITA", Totale(conto), conto, $"{info1} {info2}".Trim());
        }

        public ErroriECRStru StampaScontrinoStringa(string rt, string info1, string info2, string info3)
        {
            return Documento("VENDITA", 0, new ContoStru[0], $"{rt} {info1} {info2} {info3}".Trim());
        }

        public ErroriECRStru AnnullaScontrino(string rt, DateTime data, int nDocumento, int nChiusura)
        {
            var originale = TrovaDocumento(data, nDocumento, nChiusura);
            if (originale == null)
                return Errore(ESITO_DOCUMENTO_NON_TROVATO, $"Documento {nChiusura}-{nDocumento} del {data:dd/MM/yyyy} non trovato.");
            return Documento("ANNULLO", -Numero(originale[4]), new ContoStru[0], $"ANNULLO {nChiusura}-{nDocumento}");
        }

        public ErroriECRStru AnnullaScontrinoManuale(string rt, DateTime data, int nDocumento, int nChiusura, ref ContoStru[] conto)
        {
            return AnnullaScontrinoManuale(rt, data.ToString("dd/MM/yyyy"), nDocumento, nChiusura, ref conto);
        }

        public ErroriECRStru AnnullaScontrinoManuale(string rt, string data, int nDocumento, int nChiusura, ref ContoStru[] conto)
        {
            return Documento("ANNULLO", -Totale(conto), conto, $"ANNULLO {nChiusura}-{nDocumento} del {data}");
        }

        public ErroriECRStru AnnullaScontrinoManualeStringa(string rt, DateTime data, int nDocumento, int nChiusura, string info1)
        {
            return AnnullaScontrino(rt, data, nDocumento, nChiusura);
        }

        public ErroriECRStru ResoScontrino(ref ContoStru[] conto, string rt, DateTime data, int nDocumento, int nChiusura)
        {
            if (TrovaDocumento(data, nDocumento, nChiusura) == null)
                return Errore(ESITO_DOCUMENTO_NON_TROVATO, $"Documento {nChiusura}-{nDocumento} del {data:dd/MM/yyyy} non trovato.");
            return Documento("RESO", -Totale(conto), conto, $"RESO {nChiusura}-{nDocumento}");
        }

        public ErroriECRStru ApriCassetto()
        {
            return Registra("COMANDO", "APRI CASSETTO");
        }

        public ErroriECRStru StampaComandoLibero(string comando)
        {
            return Registra("COMANDO", comando);
        }

        public ErroriECRStru StampaNONFiscale(ref string inputRiga, string info1, string info2)
        {
            return Registra("NONFISCALE", $"{inputRiga} {info1} {info2}".Trim());
        }

        public ErroriECRStru ScriviDisplay(string riga1, string riga2)
        {
            return Licensed ? Esito($"{riga1}\n{riga2}") : Errore(ESITO_LICENZA, LICENCE_ERROR);
        }

        public ErroriECRStru LeggiDataOraCassa()
        {
            return Licensed ? Esito(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")) : Errore(ESITO_LICENZA, LICENCE_ERROR);
        }

        /// <summary>Reading of the open day: its documents and total, without closing it.</summary>
        public ErroriECRStru LetturaFiscale(short chiusura)
        {
            if (!Licensed)
                return Errore(ESITO_LICENZA, LICENCE_ERROR);
            var giornale = Giornale();
            var documenti = DocumentiAperti(giornale);
            return Esito(TotaleGiorno(documenti), Chiusure(giornale) + 1, documenti.Count);
        }

        /// <summary>Closes the day: one closure record with the day's documents and total.</summary>
        public ErroriECRStru ChiusuraFiscale(short chiusura)
        {
            if (!Licensed)
                return Errore(ESITO_LICENZA, LICENCE_ERROR);
            var giornale = Giornale();
            var documenti = DocumentiAperti(giornale);
            int numero = Chiusure(giornale) + 1;
            var totale = TotaleGiorno(documenti);
            Scrivi($"CHIUSURA\t{numero}\t\t{Adesso()}\t{totale}\t{documenti.Count}");
            return Esito(totale, numero, documenti.Count);
        }

        public StatoRTStru GetStatoCassa()
        {
            if (!Licensed)
                return new StatoRTStru { Esito = ESITO_LICENZA, Stato = LICENCE_ERROR };
            var giornale = Giornale();
            var documenti = DocumentiAperti(giornale);
            return new StatoRTStru
            {
                Esito = ESITO_OK,
                Matricola = MATRICOLA,
                IDStato = documenti.Count == 0 ? 0 : 1,
                Stato = $"Chiusura {Chiusure(giornale) + 1}, {documenti.Count} documenti, totale {TotaleGiorno(documenti)}",
                OccupazioneDGFE = giornale.Count,
                FilesPendenti = Chiusure(giornale)
            };
        }

        public ErroriECRStru StampaGiornaleDiFondo(DateTime dataInizio, DateTime dataFine)
        {
            return Stampa(dataInizio, dataFine, null);
        }

        public ErroriECRStru StampaMemoriaFiscale(DateTime dataInizio, DateTime dataFine)
        {
            return Stampa(dataInizio, dataFine, "CHIUSURA");
        }

        private ErroriECRStru Stampa(DateTime dataInizio, DateTime dataFine, string tipo)
        {
            if (!Licensed)
                return Errore(ESITO_LICENZA, LICENCE_ERROR);
            // RIGA records belong to the document above them.
            var righe = new List<string>();
            bool compresa = false;
            foreach (var r in Giornale())
            {
                if (r[0] != "RIGA")
                    compresa = (tipo == null || r[0] == tipo) && DateTime.TryParseExact(r[3], FORMATO_DATA, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                        && d.Date >= dataInizio.Date && d.Date <= dataFine.Date;
                if (compresa)
                    righe.Add(string.Join("\t", r));
            }
            return Esito(string.Join("\n", righe));
        }

        private ErroriECRStru Documento(string tipo, double totale, ContoStru[] conto, string testo)
        {
            if (!Licensed)
                return Errore(ESITO_LICENZA, LICENCE_ERROR);
            var giornale = Giornale();
            int chiusura = Chiusure(giornale) + 1;
            int numero = DocumentiAperti(giornale).Count + 1;
            var righe = new List<string> { $"DOC\t{chiusura}\t{numero}\t{Adesso()}\t{Importo(totale)}\t{tipo}\t{testo}" };
            righe.AddRange(conto.Select(c => $"RIGA\t{c.Descrizione}\t{Importo(c.Quantita)}\t{Importo(c.Prezzo)}\t{Importo(Valore(c))}\t{Importo(c.Aliquota)}"));
            Scrivi(string.Join(Environment.NewLine, righe));
            return Esito(Importo(totale), chiusura, numero);
        }

        private ErroriECRStru Registra(string tipo, string testo)
        {
            if (!Licensed)
                return Errore(ESITO_LICENZA, LICENCE_ERROR);
            Scrivi($"{tipo}\t\t\t{Adesso()}\t{testo}");
            return Esito(testo);
        }

        private string[] TrovaDocumento(DateTime data, int nDocumento, int nChiusura)
        {
            return Giornale().FirstOrDefault(r => r[0] == "DOC" && r[1] == nChiusura.ToString() && r[2] == nDocumento.ToString()
                && r[3].StartsWith(data.ToString("yyyy-MM-dd")));
        }

        private static double Totale(ContoStru[] conto) => conto.Sum(Valore);

        private static double Valore(ContoStru riga) => riga.Importo != 0 ? riga.Importo : riga.Prezzo * riga.Quantita;

        private List<string[]> Giornale()
        {
            var file = PercorsoGiornale();
            return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToList() : new List<string[]>();
        }

        private static int Chiusure(List<string[]> giornale) => giornale.Count(r => r[0] == "CHIUSURA");

        private static List<string[]> DocumentiAperti(List<string[]> giornale)
        {
            int ultimaChiusura = giornale.FindLastIndex(r => r[0] == "CHIUSURA");
            return giornale.Skip(ultimaChiusura + 1).Where(r => r[0] == "DOC").ToList();
        }

        private static string TotaleGiorno(List<string[]> documenti) => Importo(documenti.Sum(d => Numero(d[4])));

        private void Scrivi(string righe)
        {
            Directory.CreateDirectory(_ecr.TicketsPath);
            File.AppendAllText(PercorsoGiornale(), righe + Environment.NewLine);
        }

        private string PercorsoGiornale() => Path.Combine(_ecr.TicketsPath, "Giornale.txt");

        private const string FORMATO_DATA = "yyyy-MM-ddTHH:mm:ss";

        private static string Adesso() => DateTime.Now.ToString(FORMATO_DATA, CultureInfo.InvariantCulture);

        internal static string Importo(double valore) => valore.ToString("0.00", CultureInfo.InvariantCulture);

        private static double Numero(string testo) => double.Parse(testo, CultureInfo.InvariantCulture);

        private static ErroriECRStru Esito(string dati, int chiusura = 0, int nDocumento = 0)
        {
            return new ErroriECRStru { Esito = ESITO_OK, Dati = dati, Matricola = MATRICOLA, Chiusura = chiusura.ToString(), nDocumento = nDocumento.ToString() };
        }

        private static ErroriECRStru Errore(int esito, string messaggio)
        {
            return new ErroriECRStru { Esito = esito, Dati = messaggio, Matricola = MATRICOLA };
        }
    }
}
