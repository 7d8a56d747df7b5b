// STAND-IN for the takings-file part of the fiscal register driver: CreaFileCorrispettivi writes
// the takings file as XML in the folder Percorso, from the entries it is given. Same licence rule
// as ECRDriver. TransformXML and ShellAnteprima (a preview for a person) are not acted on.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ECRDriver
{
    public struct ElencoCorrispettiviStru
    {
        public double Aliquota;
        public double Data;
        public double ImponibileImporto;
        public double Imposta;
        public string Natura;
        public string Numero;
        public int TipoRiga;
    }

    public struct ResultCorrispettiviStru
    {
        public bool Esito;
        public string NomeFile;
        public string Messaggio;
    }

    public class Corrispettivi
    {
        public ResultCorrispettiviStru CreaFileCorrispettivi(string percorso, ref ElencoCorrispettiviStru[] elenco, string partitaIVA, string codiceFiscale,
            string progressivoInvio, string progressivoFile, bool transformXML, bool shellAnteprima)
        {
            if (!ECRDriver.Licensed)
                return new ResultCorrispettiviStru { Esito = false, Messaggio = ECRDriver.LICENCE_ERROR };

            var voci = elenco.Select(v => new XElement("Riepilogo",
                new XAttribute("Data", DateTime.FromOADate(v.Data).ToString("yyyy-MM-dd")),
                new XAttribute("Numero", v.Numero ?? ""),
                new XAttribute("TipoRiga", v.TipoRiga),
                new XAttribute("Aliquota", ECRDriver.Importo(v.Aliquota)),
                new XAttribute("Natura", v.Natura ?? ""),
                new XAttribute("ImponibileImporto", ECRDriver.Importo(v.ImponibileImporto)),
                new XAttribute("Imposta", ECRDriver.Importo(v.Imposta))));
            var documento = new XDocument(new XElement("Corrispettivi",
                new XAttribute("PartitaIVA", partitaIVA ?? ""),
                new XAttribute("CodiceFiscale", codiceFiscale ?? ""),
                new XAttribute("ProgressivoInvio", progressivoInvio ?? ""),
                new XAttribute("ProgressivoFile", progressivoFile ?? ""),
                voci,
                new XElement("Totale",
                    new XAttribute("ImponibileImporto", ECRDriver.Importo(elenco.Sum(v => v.ImponibileImporto))),
                    new XAttribute("Imposta", ECRDriver.Importo(elenco.Sum(v => v.Imposta))))));

            Directory.CreateDirectory(percorso);
            var nomeFile = Path.Combine(percorso, $"IT{partitaIVA}_{progressivoInvio}{progressivoFile}.xml");
            documento.Save(nomeFile);
            return new ResultCorrispettiviStru { Esito = true, NomeFile = nomeFile };
        }
    }
}
