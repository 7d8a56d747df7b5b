/*
 * Talks to a card reader on a serial port with single-letter text commands, collecting replies in
 * one shared buffer that the DataReceived handler fills; a chunk ending in a carriage return
 * signals the event a command waits on for up to 2 seconds. GetSerialPort finds the reader by
 * probing ports with the version command and remembers that port for every instance. After
 * WaitPassaggioTessera the port stays open and each completed line is sent to the connection as a
 * card number. Commands clear the forwarding flag before writing and the handler sets it back
 * after their reply, so both uses share the port.
 */
using Beltabex.WebSocket.ServiceModel.Responses;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace Beltabex.WebSocket.Parsers.AxessTMCUSB
{
    class AxessTMCUSBWorker : IDisposable
    {
        /// <summary>
        /// Commands clear it; the handler restores it from wasWaitingTessera after each reply.
        /// </summary>
        private bool isWaitingTessera;
        /// <summary>
        /// Set by WaitPassaggioTessera and cleared only by Dispose; while set, commands leave the
        /// port open.
        /// </summary>
        private bool wasWaitingTessera;
        /// <summary>
        /// Port kept open in card-waiting mode and tried first by GetSerialPort.
        /// </summary>
        private SerialPort openedSerialPort;
        /// <summary>
        /// Each command resets it just before writing, so a signal left from an earlier reply
        /// cannot end the new wait.
        /// </summary>
        private ManualResetEvent waiter = new ManualResetEvent(false);
        private ConnectionInfo connectionInfo;

        /// <summary>
        /// Static, so a reader found by one instance is tried first by every later one.
        /// </summary>
        private static string LastPortName;

        public AxessTMCUSBWorker()
        {
            this.sbReceived = new StringBuilder();
        }

        /// <summary>
        /// Login and read append the sector address, and login then adds the password and a
        /// carriage return; write appends the address and the sector data in hex.
        /// </summary>
        private const string CMD_VERSION = "v";
        private const string CMD_TAGNUMBER = "s";
        private const string CMD_LOGIN = "l";
        private const string CMD_READ = "r";
        private const string CMD_WRITE = "w";

        private StringBuilder sbReceived;

        /// <summary>
        /// Returns the reply to the tag-number command without trailing carriage returns, an empty
        /// string if nothing arrives within 2 seconds, or null when no reader port is found.
        /// </summary>
        public string ReadNumber()
        {
            this.isWaitingTessera = false;

            string output;
            var serialPort = GetSerialPort();
            if (serialPort != null)
            {
                this.waiter.Reset();
                this.sbReceived.Clear();
                serialPort.Write(CMD_TAGNUMBER);
                // wait for max 2 seconds
                this.waiter.WaitOne(2000);

                output = this.sbReceived.ToString().TrimEnd('\r');
                this.sbReceived.Clear();
                if (!wasWaitingTessera) serialPort.Close();
            }
            else
            {
                output = null;
            }
            return output;
        }

        /// <summary>
        /// Logs in to the sector and, on a reply starting with 'L', reads it and returns length
        /// bytes from byte offset of the hex reply. Returns null when no port is found or the login
        /// reply does not start with 'L'.
        /// </summary>
        public byte[] ReadValues(string sectorAddress, string sectorPassword, int offset, int length)
        {
            this.isWaitingTessera = false;

            byte[] value;
            var serialPort = GetSerialPort();
            if (serialPort != null)
            {
                try
                {
                    this.waiter.Reset();
                    this.sbReceived.Clear();
                    string commandValue = string.Concat(
                        CMD_LOGIN,
                        sectorAddress,
                        sectorPassword,
                        "\r");
                    serialPort.Write(commandValue);
                    // wait for max 2 seconds
                    this.waiter.WaitOne(2000);

                    if (sbReceived.Length > 0 && sbReceived[0] == 'L')
                    {
                        // Cleared again: in card-waiting mode the handler set it back when the
                        // login reply ended.
                        this.isWaitingTessera = false;
                        this.waiter.Reset();
                        this.sbReceived.Clear();
                        serialPort.Write(CMD_READ + sectorAddress);
                        // wait for max 2 seconds
                        this.waiter.WaitOne(2000);

                        // For offset 2 and length 3 this takes characters 4 to 9, giving three
                        // bytes; a shorter reply makes Substring throw, and the exception passes
                        // through the finally below.
                        var hexValue = this.sbReceived.ToString().TrimEnd('\r').Substring(2 * offset, 2 * length);
                        value = HexToBytes(hexValue);
                        this.sbReceived.Clear();
                    }
                    else
                    {
                        value = null;
                    }
                }
                finally
                {
                    if (!wasWaitingTessera) serialPort.Close();
                }
            }
            else
            {
                value = null;
            }
            return value;
        }

        /// <summary>
        /// A pair that does not parse stays null and keeps the byte already on the card: "0AZZ0C"
        /// gives 0x0A, null, 0x0C. An odd last character is ignored.
        /// </summary>
        public bool WriteValues(string sectorAddress, string sectorPassword, string valuesHexString)
        {
            int valuesLength = valuesHexString.Length / 2;
            var values = new Nullable<byte>[valuesLength];

            for (int i = 0; i < valuesLength; i++)
            {
                if (Int32.TryParse(
                    valuesHexString.Substring(i * 2, 2),
                    NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture,
                    out int value))
                {
                    values[i] = Convert.ToByte(value);
                }
            }
            return WriteValues(sectorAddress, sectorPassword, values);
        }

        /// <summary>
        /// Read-modify-write: login, read the whole sector, overlay each non-null value at its
        /// index, write all bytes back, and succeed when the reply starts with the written hex.
        /// </summary>
        public bool WriteValues(string sectorAddress, string sectorPassword, Nullable<byte>[] values)
        {
            this.isWaitingTessera = false;

            bool output;
            var serialPort = GetSerialPort();
            if (serialPort != null)
            {
                try
                {
                    this.waiter.Reset();
                    sbReceived = new StringBuilder();
                    string commandValue = string.Concat(
                        CMD_LOGIN,
                        sectorAddress,
                        sectorPassword,
                        "\r");
                    serialPort.Write(commandValue);
                    // wait for max 2 seconds
                    this.waiter.WaitOne(2000);
                    if (sbReceived.Length > 0 && sbReceived[0] == 'L')
                    {
                        this.isWaitingTessera = false;
                        this.waiter.Reset();
                        this.sbReceived.Clear();
                        var readCommand = CMD_READ + sectorAddress;
                        serialPort.Write(readCommand);
                        // wait for max 2 seconds
                        this.waiter.WaitOne(2000);

                        var valuesHex = this.sbReceived
                            .ToString()
                            .TrimEnd('\r');

                        this.isWaitingTessera = false;
                        this.waiter.Reset();
                        this.sbReceived.Clear();

                        //recupero valori array
                        var readValues = HexToBytes(valuesHex);
                        //modifico valori array
                        for (int i = 0; i < values.Length; i++)
                        {
                            // A values array longer than the sector read makes this indexing
                            // throw.
                            if (values[i].HasValue)
                                readValues[i] = values[i].Value;
                        }
                        //converto byte[] in string
                        var concatenatedValues = readValues.Select(b => b.ToString("X2")).Aggregate((s1, s2) => s1 + s2);
                        var writeCommand = CMD_WRITE + sectorAddress + concatenatedValues;
                        serialPort.Write(writeCommand);
                        // wait for max 2 seconds
                        this.waiter.WaitOne(2000);

                        string writtenValues = this.sbReceived.ToString();
                        this.sbReceived.Clear();
                        output = writtenValues.StartsWith(concatenatedValues);
                    }
                    else
                    {

                        output = false;
                    }
                }
                finally
                {
                    if (!wasWaitingTessera) serialPort.Close();
                }
            }
            else
            {
                output = false;
            }
            return output;
        }

        /// <summary>
        /// A pair that does not parse becomes 0 and an odd last character is dropped: "1G2A" gives
        /// 0x00, 0x2A.
        /// </summary>
        private static byte[] HexToBytes(string hexString)
        {
            int byteCount = hexString.Length / 2;
            byte[] bytes = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                if (Int32.TryParse(
                    hexString.Substring(i * 2, 2),
                    NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture,
                    out int value))
                {
                    bytes[i] = Convert.ToByte(value);
                }
            }

            return bytes;
        }
        /// <summary>
        /// The reader is found before the flags are set, so a version reply during probing releases
        /// the probe's wait instead of being forwarded as a card number.
        /// </summary>
        public void WaitPassaggioTessera(ConnectionInfo connInfo)
        {
            this.connectionInfo = connInfo;

            sbReceived.Clear();
            openedSerialPort = GetSerialPort();
            isWaitingTessera = true;
            wasWaitingTessera = true;
        }



        /// <summary>
        /// With no connection set, the buffer is left untouched.
        /// </summary>
        private void SendNumeroTessera()
        {
            if (this.connectionInfo != null)
            {
                string value = this.sbReceived.ToString().TrimEnd('\r');
                sbReceived.Clear();
                var response = new AxessTmcUsbParserResponse()
                {
                    Success = true,
                    Message = "TESSERA",
                    NumeroTessera = value
                };
                this.connectionInfo.Send(response);
            }
        }

        /// <summary>
        /// Tries the kept port, reopening it if closed, then the last reader port name, then every
        /// port name, and returns null if none answers as the reader. An IOException on reopening
        /// falls through to probing.
        /// </summary>
        private SerialPort GetSerialPort()
        {
            if (openedSerialPort != null)
            {
                try
                {
                    if (!openedSerialPort.IsOpen) openedSerialPort.Open();
                    return openedSerialPort;
                }
                catch (System.IO.IOException ex)
                {
                    //La porta che risultava aperta è chiusa, si passa all'apertura di una nuova porta
                }
            }

            if (!string.IsNullOrEmpty(LastPortName) && CheckPort(LastPortName, false, out SerialPort serialPort))
            {
                //La porta corrispondeva al servizio del lettore, non chiudo la comunicazione
                if (wasWaitingTessera) openedSerialPort = serialPort;
                return serialPort;
            }
            else
            {
                //cerco una porta che soddisfi i parametri
                foreach (string portName in SerialPort.GetPortNames())
                {
                    if (CheckPort(portName, false, out serialPort))
                    {
                        LastPortName = serialPort.PortName;
                        if (wasWaitingTessera) openedSerialPort = serialPort;
                        return serialPort;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Opens at 57600 baud, 8 data bits, one stop bit, no parity or handshake, sends the
        /// version command and takes a reply starting with "TMC" as the reader. A found port stays
        /// open unless closeAfterTest is set; any SystemException closes it and returns false.
        /// </summary>
        private bool CheckPort(string portName, bool closeAfterTest, out SerialPort serialPort)
        {
            var port = new SerialPort(portName);

            try
            {

                // Attached before opening so the probe's reply reaches the shared buffer.
                port.DataReceived += ComPort_DataReceived;

                port.BaudRate = 57600;
                port.DataBits = 8;
                port.StopBits = StopBits.One;
                port.Handshake = Handshake.None;
                port.Parity = Parity.None;

                port.Open();
                port.RtsEnable = true;
                port.DtrEnable = true;
                port.WriteTimeout = 2000;

                this.waiter.Reset();
                this.sbReceived.Clear();
                // eseguo richiesta versione
                port.Write(CMD_VERSION);
                // wait for max 2 seconds
                this.waiter.WaitOne(2000);

                bool applicationFound = false;
                if (sbReceived.Length > 0)
                {
                    var response = sbReceived.ToString();
                    sbReceived.Clear();
                    //check applicazione trovata
                    if (response.StartsWith("TMC"))
                    {
                        applicationFound = true;
                    }
                }

                if (closeAfterTest || !applicationFound)
                {
                    port.Close();
                }

                serialPort = applicationFound ? port : null;

                return applicationFound;
            }
            catch (SystemException se) //IOException e ArgumentException
            {
                if (port != null && port.IsOpen)
                {
                    try { port.Close(); } catch { }
                }
                serialPort = null;
                return false;
            }

        }

        /// <summary>
        /// Only a chunk that itself ends in a carriage return completes a reply: "123" then "45\r"
        /// leave "12345\r" and act on the second chunk.
        /// </summary>
        private void ComPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string strReceived = ((SerialPort)sender).ReadExisting();

            // leggi i dati ricevuti
            sbReceived.Append(strReceived);

            if (strReceived.EndsWith("\r"))
            {

                if (this.isWaitingTessera)
                {

                    this.SendNumeroTessera();

                }
                else
                {
                    // segnala fine attesa per timeout
                    this.waiter.Set();

                    // Re-arms forwarding after a command's reply while card-waiting mode is on.
                    if (this.wasWaitingTessera)
                    {
                        this.isWaitingTessera = true;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Card-waiting mode ends here, so later commands close the port they open.
            this.isWaitingTessera = false;
            this.wasWaitingTessera = false;
            if (null != this.openedSerialPort)
            {
                // Only an open port is closed and released here.
                if (this.openedSerialPort.IsOpen)
                {
                    this.openedSerialPort.Close();
                    this.openedSerialPort = null;
                }
            }
        }

    }
}
