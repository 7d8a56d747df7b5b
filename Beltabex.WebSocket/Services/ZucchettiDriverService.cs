/*
 * Runs one fiscal cash-register command per instance through the ECRDriver library and sends the
 * outcome to the client. The constructor rejects a null request. It then builds a table from each
 * command value to its handler method, and configures and initializes the driver from the
 * request's connection and device settings. Run dispatches the request's command through
 * PerformCommand, sends the response over the connection and also returns it. Each handler reads
 * the positional StringParam, IntParam and DateParam values it needs, calls the driver, and
 * converts the driver's result structure with one of the FillResponse overloads.
 */
using ECRDriver;
using Beltabex.WebSocket.ServiceModel;
using Beltabex.WebSocket.ServiceModel.Requests;
using Beltabex.WebSocket.ServiceModel.Responses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Beltabex.WebSocket.Services
{
    public class ZucchettiDriverService : BaseUtilitiesServiceWithConnection
     {
        /// <summary>
        /// Used only when the request's Key is null.
        /// </summary>
        private const string ECRDriverKey = "YOUR-ECRDRIVER-LICENSE-KEY";
        private readonly ZucchettiDriverRequest _request;
        private ECRDriver.ECRDriver _driver;
        /// <summary>
        /// A command missing from this table is reported by PerformCommand as not implemented
        /// rather than throwing out of Run.
        /// </summary>
        private Dictionary<ZucchettiECRDriverCommand, Func<ParserResponse>> _mappedOperations;

        /// <summary>
        /// The delegates are bound to this instance, so they read this service's _request and
        /// _driver. The driver is not created here. Handlers that use _driver depend on InitDriver
        /// having run, which the constructor guarantees by calling it next.
        /// </summary>
        private void RegisterOperations()
        {
            _mappedOperations = new Dictionary<ZucchettiECRDriverCommand, Func<ParserResponse>>
            {
                [ZucchettiECRDriverCommand.AnnullaScontrino]            =   this.AnnullaScontrino,
                [ZucchettiECRDriverCommand.AnnullaScontrinoManuale]     =   this.AnnullaScontrinoManuale,
                [ZucchettiECRDriverCommand.AnnullaScontrinoManualeStringa]  =   this.AnnullaScontrinoManualeStringa,
                [ZucchettiECRDriverCommand.ApriCassetto]                = this.ApriCassetto,
                [ZucchettiECRDriverCommand.ChiusuraFiscale]             =   this.ChiusuraFiscale,
                [ZucchettiECRDriverCommand.CreaFileCorrispettivi]       =   this.CreaFileCorrispettivi,
                [ZucchettiECRDriverCommand.GetStatoCassa]               =   this.GetStatoCassa,
                [ZucchettiECRDriverCommand.LeggiDataOraCassa]           =   this.LeggiDataOraCassa,
                [ZucchettiECRDriverCommand.LetturaFiscale]              =   this.LetturaFiscale,
                [ZucchettiECRDriverCommand.ResoScontrino]               =   this.ResoScontrino,
                [ZucchettiECRDriverCommand.ScriviDisplay]               =   this.ScriviDisplay,
                [ZucchettiECRDriverCommand.StampaComandoLibero]         =   this.StampaComandoLibero,
                [ZucchettiECRDriverCommand.StampaGiornaleDiFondo]       =   this.StampaGiornaleDiFondo,
                [ZucchettiECRDriverCommand.StampaMemoriaFiscale]        =   this.StampaMemoriaFiscale,
                [ZucchettiECRDriverCommand.StampaNonFiscale]            =   this.StampaNonFiscale,
                [ZucchettiECRDriverCommand.StampaScontrino]             =   this.StampaScontrino,
                [ZucchettiECRDriverCommand.StampaScontrinoStringa]      =   this.StampaScontrinoStringa,
                [ZucchettiECRDriverCommand.Versione]                    =   this.Versione
            };
        }

        /// <summary>
        /// Translates the request into the driver's configuration structure, then creates and
        /// initializes the driver. GetDriverECRConnection and GetDriverECRType throw
        /// ArgumentOutOfRangeException for values they don't map. Because this runs inside the
        /// constructor, that exception, like any from Inizializza, escapes construction instead of
        /// being turned into a response by PerformCommand.
        /// </summary>
        private void InitDriver()
        {
            var ecrStructure = new ECRDriver.ECRDriver.ECRStructure
            {
                Key             =   _request.Key ?? ECRDriverKey,
                Connessione     =   GetDriverECRConnection(_request.ECRConnection),
                Tipo            =   GetDriverECRType(_request.Type),
                RT              =   _request.RT,
                HadShaking      =   _request.Handshake,
                IPAddress       =   _request.IPAddress,
                SocketPort      =   _request.SocketPort,
                PortaSeriale    =   _request.SerialPortName,
                BaudaRate       =   _request.SerialBaudRate,
                DataBits        =   _request.DataBits,
                StopBits        =   _request.StopBits,
                Parity          =   _request.Parity,
                DriverPath      =   _request.DriverPath,
                TicketsPath     =   _request.TicketsPath,
                Options         =   _request.Options,            
            };

            _driver = new ECRDriver.ECRDriver();
            _driver.Inizializza(ecrStructure);
        }

        /// <summary>
        /// Returns a response instead of throwing. A handler's exception is wrapped with the
        /// command name in its message, and an unknown command raises InvalidOperationException.
        /// The outer catch turns either case into ParserResponse.ExceptionResponse. Example:
        /// StampaGiornaleDiFondo with DateParam1 null throws on .Value, which becomes "Error On
        /// Running Command 'StampaGiornaleDiFondo': ..." inside an exception response.
        /// </summary>
        public ParserResponse PerformCommand(ZucchettiECRDriverCommand command)
        {
            try
            {
                if(_mappedOperations.ContainsKey(command))
                {
                    try
                    {
                        return _mappedOperations[command]?.Invoke();
                    }
                    catch(Exception ex)
                    {
                        throw new Exception($"Error On Running Command '{command}': {ex.Message}.", ex);
                    }
                }else
                {
                    throw new InvalidOperationException($"Command '{command}' not implemented.");
                }
            }
            catch(Exception ex)
            {
                return ParserResponse.ExceptionResponse(ex);
            }
        }

        /// <summary>
        /// The request check, table and driver setup all complete before Run can be called. As a
        /// result, a bad device configuration surfaces as an exception from the constructor, not as
        /// a failed response.
        /// </summary>
        public ZucchettiDriverService(IConnection connection, ZucchettiDriverRequest request) : base(connection)
        {
            _request    =   request ?? throw new ArgumentNullException(nameof(request));

            RegisterOperations();
            InitDriver();
        }

        /// <summary>
        /// Error responses are sent too, since PerformCommand has already converted exceptions into
        /// responses.
        /// </summary>
        public override ParserResponse Run()
        {
            var driverResult  =   PerformCommand(_request.Command);

            SendMessageToClient(driverResult);

            return driverResult;
        }

        /// <summary>
        /// Nullable parameters are read with .Value, so a missing DateParam1, IntParam1 or
        /// IntParam2 throws InvalidOperationException, which PerformCommand reports as a failed
        /// command.
        /// </summary>
        protected ParserResponse AnnullaScontrino()
        {
            var rt          =   _request.StringParam1;
            var data        =   _request.DateParam1.Value;
            var nDocumento  =   _request.IntParam1.Value;
            var nChiusura   =   _request.IntParam2.Value;

            var driverResult    =   _driver.AnnullaScontrino(rt, data, nDocumento, nChiusura);

            return FillResponse(driverResult);
        }

        protected ParserResponse AnnullaScontrinoManuale()
        {
            var rt          =   _request.StringParam1;
            var nDocumento  =   _request.IntParam1.Value;
            var nChiusura   =   _request.IntParam2.Value;
            var contoList   =   GetDriverContoStructure(_request.Conto);

            ECRDriver.ECRDriver.ErroriECRStru driverResult;

            // Chooses between the driver's two overloads: the typed date when DateParam1 is
            // present, otherwise StringParam2 passed in its place. IntParam1, IntParam2 and Conto
            // are required in both cases.
            if(_request.DateParam1.HasValue)
            {
                var data     =   _request.DateParam1.Value;
                driverResult =   _driver.AnnullaScontrinoManuale(rt, data, nDocumento, nChiusura, ref contoList); 
            }
            else
            {
                var data     =   _request.StringParam2;
                driverResult =   _driver.AnnullaScontrinoManuale(rt, data, nDocumento, nChiusura, ref contoList); 
            }
          
            return FillResponse(driverResult);
        }

        protected ParserResponse AnnullaScontrinoManualeStringa()
        {
            var rt          =   _request.StringParam1;
            var data        =   _request.DateParam1.Value;
            var nDocumento  =   _request.IntParam1.Value;
            var nChiusura   =   _request.IntParam2.Value;
            var info1       =   _request.StringParam2;

            var driverResult    =   _driver.AnnullaScontrinoManualeStringa(rt, data, nDocumento, nChiusura, info1);

            return FillResponse(driverResult);
        }

        protected ParserResponse ApriCassetto()
        {
            return FillResponse(_driver.ApriCassetto());
        }

        protected ParserResponse ChiusuraFiscale()
        {
            ECRDriver.ECRDriver.ErroriECRStru driverResult;

            // A missing IntParam1, or one outside the range TryConvertToShort accepts, falls back
            // to 0 instead of failing the command.
            if(TryConvertToShort(_request.IntParam1, out var chiusura))
            {
                driverResult =   _driver.ChiusuraFiscale(chiusura);
            }
            else
            {
                driverResult =   _driver.ChiusuraFiscale(0);
            }

            return FillResponse(driverResult);
        }

        /// <summary>
        /// Does not use _driver. A new Corrispettivi object writes the file from the request's
        /// Corrispettivo data, and its result goes through the ResultCorrispettiviStru overload of
        /// FillResponse. A null Corrispettivo throws NullReferenceException, which PerformCommand
        /// reports.
        /// </summary>
        protected ParserResponse CreaFileCorrispettivi()
        {
            var corrispettivo   =   _request.Corrispettivo;
            var elenco          =   GetDriverElencoCorrispettivi(corrispettivo.Elenco);

            var result          =   (new Corrispettivi()).CreaFileCorrispettivi(
                                                            corrispettivo.Percorso,
                                                            ref elenco,
                                                            corrispettivo.PartitaIVA,
                                                            corrispettivo.CodiceFiscale,
                                                            corrispettivo.ProgressivoInvio,
                                                            corrispettivo.ProgressivoFile,
                                                            corrispettivo.TransformXML,
                                                            corrispettivo.ShellAnteprima
                                                        );

            return FillResponse(result);
        }

        protected ParserResponse GetStatoCassa()
        {
            return FillResponse(_driver.GetStatoCassa());
        }

        protected ParserResponse LeggiDataOraCassa()
        {
            return FillResponse(_driver.LeggiDataOraCassa()); 
        }

        protected ParserResponse LetturaFiscale()
        {
            ECRDriver.ECRDriver.ErroriECRStru driverResult;

            // Same fallback as ChiusuraFiscale: without a valid short in IntParam1, 0 is passed.
            if(TryConvertToShort(_request.IntParam1, out var chiusura))
            {
                driverResult    =   _driver.LetturaFiscale(chiusura);
            }
            else
            {
                driverResult    =    _driver.LetturaFiscale(0);
            }
        

            return FillResponse(driverResult);
        }

        /// <summary>
        /// The argument order differs from AnnullaScontrino: the item array comes first, by ref,
        /// followed by rt, data, nDocumento and nChiusura. DateParam1, IntParam1, IntParam2 and
        /// Conto are all required.
        /// </summary>
        protected ParserResponse ResoScontrino()
        {
            var contoList       =   GetDriverContoStructure(_request.Conto);
            var rt              =   _request.StringParam1;

            var data            =   _request.DateParam1.Value;
            var nDocumento      =   _request.IntParam1.Value;
            var nChiusura       =   _request.IntParam2.Value;

            var driverResult    =   _driver.ResoScontrino(ref contoList, rt, data, nDocumento, nChiusura);


            return FillResponse(driverResult);
        }

        protected ParserResponse ScriviDisplay()
        {
            return FillResponse(_driver.ScriviDisplay(_request.StringParam1, _request.StringParam2));
        }

        /// <summary>
        /// StringParam1 is passed to the driver unchanged.
        /// </summary>
        protected ParserResponse StampaComandoLibero()
        {
            var comando         =   _request.StringParam1;
            var driverResult    =   _driver.StampaComandoLibero(comando);

            return FillResponse(driverResult);            
        }

        /// <summary>
        /// Both dates are required; .Value throws if either is missing.
        /// </summary>
        protected ParserResponse StampaGiornaleDiFondo()
        {
            var dataInizio      =   _request.DateParam1.Value;
            var dataFine        =   _request.DateParam2.Value;
            var driverResult    =   _driver.StampaGiornaleDiFondo(dataInizio, dataFine);

            return FillResponse(driverResult);
        }

        protected ParserResponse StampaMemoriaFiscale()
        {
            var dataInizio      =   _request.DateParam1.Value;
            var dataFine        =   _request.DateParam2.Value;
            var driverResult    =   _driver.StampaMemoriaFiscale(dataInizio, dataFine);

            return FillResponse(driverResult);
        }

        /// <summary>
        /// StringParam1 is copied into a local because a ref argument must be a variable, not a
        /// property.
        /// </summary>
        protected ParserResponse StampaNonFiscale()
        {
            var inputRiga       =   _request.StringParam1;
            var info1           =   _request.StringParam2;
            var info2           =   _request.StringParam3;
            var driverResult    =   _driver.StampaNONFiscale(ref inputRiga, info1, info2);

           return FillResponse(driverResult);
        }

        /// <summary>
        /// Null text parameters are replaced with empty strings before the call. Conto is still
        /// required, since a null list throws while it is being converted.
        /// </summary>
        protected ParserResponse StampaScontrino()
        {
            var contoList       =   GetDriverContoStructure(_request.Conto);

            var rt              =   _request.StringParam1 ?? string.Empty;
            var info1           =   _request.StringParam2 ?? string.Empty;
            var info2           =   _request.StringParam3 ?? string.Empty;
            var driverResult    =   _driver.StampaScontrino(ref contoList, rt, info1, info2);

            return FillResponse(driverResult);
        }

        protected ParserResponse StampaScontrinoStringa()
        {
            // Unlike StampaScontrino, a null StringParam1 is passed on as null. The fourth
            // argument is always an empty string.
            var rt              =   _request.StringParam1;
            var info1           =   _request.StringParam2 ?? string.Empty;
            var info2           =   _request.StringParam3 ?? string.Empty;
            var driverResult    =   _driver.StampaScontrinoStringa(rt, info1, info2, "");

            return FillResponse(driverResult);
        }

        /// <summary>
        /// Reports success whenever Versione returns; only an exception, caught by PerformCommand,
        /// turns this into a failure. The version text is returned in Message.
        /// </summary>
        protected ParserResponse Versione()
        {
            return new ParserResponse
            {
                Success     =   true,
                Message     =   _driver.Versione()
            };
        }

        /// <summary>
        /// The driver signals success with Esito equal to -1, and any other value makes Success
        /// false. Example: Esito -1 gives Success true; Esito 3 gives Success false. The raw fields
        /// are returned in Errori in both cases, so the client can inspect them.
        /// </summary>
        protected ParserResponse FillResponse(ECRDriver.ECRDriver.ErroriECRStru erroriECR)
        {
            return new ZucchettiDriverResponse
            {
                Success     =   erroriECR.Esito.Equals(-1), // Codice di errore zucchetti
                Errori      =   GetZucchettiECRErrori(erroriECR)
            };
        }

        /// <summary>
        /// Same -1 success rule as the error-structure overload, but the driver's status fields are
        /// returned in StatoRT.
        /// </summary>
        protected ParserResponse FillResponse(ECRDriver.ECRDriver.StatoRTStru statoRT)
        {
            return new ZucchettiDriverResponse
            {
                Success     =   statoRT.Esito.Equals(-1),  // Codice di errore zucchetti,
                StatoRT     =   GetZucchettiECRStato(statoRT)
            };
        }

        /// <summary>
        /// Here Esito is already a bool. On success Message carries the generated file name;
        /// otherwise it carries the driver's message.
        /// </summary>
        protected ParserResponse FillResponse(ECRDriver.ResultCorrispettiviStru result)
        {
            return new ZucchettiDriverResponse
            {
                Success     =   result.Esito,
                Message     =   result.Esito ? result.NomeFile : result.Messaggio
            };
        }

        /// <summary>
        /// Accepts only values strictly between short.MinValue and short.MaxValue, so the two
        /// limits themselves are rejected. Example: 5 gives true and 5; 32767 or null gives false
        /// and 0, and the callers then pass 0.
        /// </summary>
        private static bool TryConvertToShort(int? value, out short result)
        {
            if(value.HasValue && value > short.MinValue && value < short.MaxValue)
            {
                result  =   Convert.ToInt16(value);
                return true;
            }

            result  =   0;
            return false;
        }

        /// <summary>
        /// Maps the request's device type to the driver's enum case by case. An unlisted value
        /// throws ArgumentOutOfRangeException, which escapes the constructor through InitDriver.
        /// </summary>
        private ECRDriver.ECRDriver.ECRType GetDriverECRType(ZucchettiECRType zucchettiECRType)
        {
            switch(zucchettiECRType)
            {
                case     ZucchettiECRType.XonXoff:
                        return ECRDriver.ECRDriver.ECRType.Casta161SO;
                case ZucchettiECRType.CustomKR:
                        return ECRDriver.ECRDriver.ECRType.Casta2805;
                case ZucchettiECRType.CustomSR:
                        return ECRDriver.ECRDriver.ECRType.FP600;
                case ZucchettiECRType.EpsonFP:
                        return ECRDriver.ECRDriver.ECRType.FlowerRCD4;
                case ZucchettiECRType.RCHPrintF:
                        return ECRDriver.ECRDriver.ECRType.ModelloGenerico;
                case ZucchettiECRType.TreiFast_Easy:
                        return ECRDriver.ECRDriver.ECRType.ModelloTest;
                case ZucchettiECRType.Ditron_WinECRCom:
                        return ECRDriver.ECRDriver.ECRType.VX675;
                case ZucchettiECRType.AxonFP:
                        return ECRDriver.ECRDriver.ECRType.VX820;
                default:
                        throw new ArgumentOutOfRangeException(nameof(zucchettiECRType), zucchettiECRType, null);
            }
        }

        /// <summary>
        /// File maps to the driver's None connection. An unlisted value throws
        /// ArgumentOutOfRangeException, which escapes the constructor through InitDriver.
        /// </summary>
        private ECRDriver.ECRDriver.ConnectionType GetDriverECRConnection(ZucchettiECRConnection zucchettiECRConnection)
        {
            switch (zucchettiECRConnection)
            {
                case ZucchettiECRConnection.File:
                    return ECRDriver.ECRDriver.ConnectionType.None;
                case ZucchettiECRConnection.Serial:
                    return ECRDriver.ECRDriver.ConnectionType.SerialPort;
                case ZucchettiECRConnection.Ethernet:
                    return ECRDriver.ECRDriver.ConnectionType.Socket;
                case ZucchettiECRConnection.EthernetUDP:
                    return ECRDriver.ECRDriver.ConnectionType.USB;
                default:
                    throw new ArgumentOutOfRangeException(nameof(zucchettiECRConnection), zucchettiECRConnection, null);
            }
        }

        /// <summary>
        /// Copies each item, field by field, into the driver's array form. An empty list gives an
        /// empty array. A null list makes Enumerable.Select throw ArgumentNullException, which the
        /// calling handler's caller reports as a failed command.
        /// </summary>
        private ECRDriver.ECRDriver.ContoStru[] GetDriverContoStructure(IEnumerable<ZucchettiECRConto> contoList)
        {
            return (from conto in contoList
                    select new ECRDriver.ECRDriver.ContoStru
                    {
                        Tipo            =   conto.Tipo,
                        Aliquota        =   conto.Aliquota,
                        Descrizione     =   conto.Descrizione,
                        Importo         =   conto.Importo,
                        NoIva           =   conto.NoIva,
                        Prezzo          =   conto.Prezzo,
                        Quantita        =   conto.Quantita,
                        RepartoCassa    =   conto.RepartoCassa
                    }).ToArray();
        }

        /// <summary>
        /// Copies each entry into the driver's array form, which CreaFileCorrispettivi takes by
        /// ref. A null Elenco throws ArgumentNullException from Enumerable.Select.
        /// </summary>
        private ECRDriver.ElencoCorrispettiviStru[] GetDriverElencoCorrispettivi(IEnumerable<ZucchettiECRVoceCorrispettivo> corrispettivi)
        {
            return (from corrispettivo in corrispettivi
                    select new ECRDriver.ElencoCorrispettiviStru
                    {
                        Aliquota            =   corrispettivo.Aliquota,
                        Data                =   corrispettivo.Data,
                        ImponibileImporto   =   corrispettivo.ImponibileImporto,
                        Imposta             =   corrispettivo.Imposta,
                        Natura              =   corrispettivo.Natura,
                        Numero              =   corrispettivo.Numero,
                        TipoRiga            =   corrispettivo.TipoRiga
                    }).ToArray();
        }

        /// <summary>
        /// Copies the driver's error structure into the response model, mapping nDocumento to
        /// NDocumento. Esito is kept raw, so clients can see the exact code behind a false Success.
        /// </summary>
        private ZucchettiECRErrori GetZucchettiECRErrori(ECRDriver.ECRDriver.ErroriECRStru erroriECR)
        {
            return new ZucchettiECRErrori
            {
                Esito       =   erroriECR.Esito,
                Chiusura    =   erroriECR.Chiusura,
                Dati        =   erroriECR.Dati,
                Matricola   =   erroriECR.Matricola,
                NDocumento  =   erroriECR.nDocumento
            };
        }

        /// <summary>
        /// Copies the driver's status fields into the response model, keeping Esito raw alongside
        /// the derived Success.
        /// </summary>
        private ZucchettiECRStatoRT GetZucchettiECRStato(ECRDriver.ECRDriver.StatoRTStru statoRT)
        {
            return new ZucchettiECRStatoRT
            {
                Esito               =   statoRT.Esito,
                Matricola           =   statoRT.Matricola,
                FilesPendenti       =   statoRT.FilesPendenti,
                IDStato             =   statoRT.IDStato,
                OccupazioneDGFE     =   statoRT.OccupazioneDGFE,
                Stato               =   statoRT.Stato
            };
        }

    }
}
