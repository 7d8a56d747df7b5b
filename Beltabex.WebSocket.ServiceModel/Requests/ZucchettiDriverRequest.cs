/*
 * Models one driver call as a flat set of optional fields: device type and connection kind, serial
 * and socket settings, paths and options, a Command, generic nullable int, string and date
 * parameters, and two structured payloads, a Conto sequence and a Corrispettivo with its own entry
 * list. Nothing in these types checks values or ties a parameter to a command, so any field may
 * stay at its default.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Beltabex.WebSocket.ServiceModel.Requests
{
    /// <summary>
    /// Members are numbered from 0 in declaration order, so an unset connection holds Serial, and
    /// inserting a member shifts the numbers after it.
    /// </summary>
    public enum ZucchettiECRConnection
    {
        Serial, Ethernet, File, EthernetUDP
    }

    /// <summary>
    /// The same numbering rule applies: an unset Type holds XonXoff.
    /// </summary>
    public enum ZucchettiECRType
    {
        XonXoff,
        CustomKR,
        CustomSR,
        EpsonFP,
        RCHPrintF,
        TreiFast_Easy,
        Ditron_WinECRCom,
        AxonFP
    }

    /// <summary>
    /// AnnullaScontrino, member 0, is what Command holds when it is never set.
    /// </summary>
    public enum ZucchettiECRDriverCommand
    {
        AnnullaScontrino,
        AnnullaScontrinoManuale,
        AnnullaScontrinoManualeStringa,
        ApriCassetto,
        ChiusuraFiscale,
        CreaFileCorrispettivi,
        GetStatoCassa,
        LeggiDataOraCassa,
        LetturaFiscale,
        ResoScontrino,
        ScriviDisplay,
        StampaComandoLibero,
        StampaGiornaleDiFondo,
        StampaMemoriaFiscale,
        StampaNonFiscale,
        StampaScontrino,
        StampaScontrinoStringa,
        Versione
    }

    public class ZucchettiECRConto
    {
        public double Aliquota { get; set; }
        public string Descrizione { get; set; }
        public double Prezzo { get; set; }
        public double Quantita { get; set; }
        public int RepartoCassa { get; set; }
        public double Tipo { get; set; }
        public double Importo { get; set; }
        public int NoIva { get; set; }
        /// <summary>
        /// Leaves every number at 0 and Descrizione null.
        /// </summary>
        public ZucchettiECRConto()
        {
        }
        /// <summary>
        /// Sets only Tipo and Descrizione, and the other six properties stay 0, so new
        /// ZucchettiECRConto(1, "x") yields Tipo 1.0 and Prezzo 0.
        /// </summary>
        public ZucchettiECRConto(double tipo, string descrizione)
        {
            Tipo = tipo;
            Descrizione = descrizione;
        }
    }

    public class ZucchettiECRVoceCorrispettivo
    {
        public double Aliquota { get; set; }
        public double Data { get; set; }
        public double ImponibileImporto { get; set; }
        public double Imposta { get; set; }
        public string Natura { get; set; }
        public string Numero { get; set; }
        public int TipoRiga { get; set; }
    }
    public class ZucchettiECRCorrispettivo
    {
        public string Percorso { get; set; }
        public IEnumerable<ZucchettiECRVoceCorrispettivo> Elenco { get; set; }
        public string PartitaIVA { get; set; }
        public string CodiceFiscale { get; set; }
        public string ProgressivoInvio { get; set; }
        public string ProgressivoFile { get; set; }
        public bool TransformXML { get; set; }
        public bool ShellAnteprima { get; set; }
    }

    /// <summary>
    /// IPAddress is a string here, not a System.Net.IPAddress as in the other requests, so nothing
    /// parses it when it is set.
    /// </summary>
    public class ZucchettiDriverRequest
    {
        public ZucchettiECRType Type { get; set; }
        public ZucchettiECRConnection ECRConnection { get; set; }
        public string Key { get; set; }
        public int RT { get; set; }
        public string IPAddress { get; set; }
        public int SocketPort { get; set; }
        public string SerialPortName { get; set; }
        public int SerialBaudRate { get; set; }
        public int DataBits { get; set; }
        /// <summary>
        /// When unset, StopBits, Parity and Handshake are all None, the zero member of each enum,
        /// and DataBits is 0.
        /// </summary>
        public StopBits StopBits { get; set; }
        public Parity Parity { get; set; }
        public Handshake Handshake { get; set; }
        public string DriverPath { get; set; }
        public string TicketsPath { get; set; }
        public string Options { get; set; }
        public ZucchettiECRDriverCommand Command { get; set; }
        /// <summary>
        /// Nullable, so an omitted parameter stays null rather than reading as 0.
        /// </summary>
        public int? IntParam1 { get; set; }
        public int? IntParam2 { get; set; }
        public string StringParam1 { get; set; }
        public string StringParam2 { get; set; }
        public string StringParam3 { get; set; }
        public DateTime? DateParam1 { get; set; }
        public DateTime? DateParam2 { get; set; }

        public IEnumerable<ZucchettiECRConto> Conto { get; set; }
        public ZucchettiECRCorrispettivo Corrispettivo { get; set; }
    }
}
