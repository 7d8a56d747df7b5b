/*
 * Declares the two TbServices SOAP operations as a WCF service contract, plus the enum and
 * string-list types those operations carry. The ClientBase client forwards each call unchanged to
 * its channel. It defaults to a plain BasicHttpBinding and a localhost endpoint.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Beltabex.WebSocket.MicroareaTbServices
{
    /// <summary>
    /// Only NoIdentifier is defined, so it is the only value callers can send.
    /// </summary>
    public enum MicroareaTBServicesTransactionIdentifier
    {
        NoIdentifier
    }

    public enum PagingModes
    {
        PA_BeginToEnd
    }

    /// <summary>
    /// Serialized as a collection whose items are elements named string in the TbServices
    /// namespace, which is how the reply's string array is read into a List.
    /// </summary>
    [CollectionDataContract(Namespace = "http://microarea.it/TbServices/", ItemName = "string")]
    public class ArrayOfString : List<string>
    {
    }

    [ServiceContract(Namespace = "http://microarea.it/TbServices/")]
    public interface TbServicesSoap
    {
        /// <summary>
        /// Saves one XML document; true on success, with the saved document (or the error) in
        /// xmlResult.
        /// </summary>
        [OperationContract]
        bool SetData(string authenticationToken, string xmlData, DateTime applicationDate, MicroareaTBServicesTransactionIdentifier transactionIdentifier, bool useApproved, out string xmlResult);

        /// <summary>
        /// Runs the XML query and returns the matching documents.
        /// </summary>
        [OperationContract]
        ArrayOfString GetData(string authenticationToken, string xmlParameters, DateTime applicationDate, int maxRecords, MicroareaTBServicesTransactionIdentifier transactionIdentifier, PagingModes pagingMode, bool useApproved);
    }

    /// <summary>
    /// SOAP client of the ERP's TBServices service; the caller sets Endpoint.Address.
    /// </summary>
    public class TbServicesSoapClient : ClientBase<TbServicesSoap>, TbServicesSoap
    {
        /// <summary>
        /// BasicHttpBinding sends unencrypted SOAP 1.1 over HTTP, and GetData replies over its
        /// default 65536-byte receive limit make the call throw.
        /// </summary>
        public TbServicesSoapClient()
            : base(new BasicHttpBinding(), new EndpointAddress("http://localhost/TBServices/TBServices.asmx"))
        {
        }

        public bool SetData(string authenticationToken, string xmlData, DateTime applicationDate, MicroareaTBServicesTransactionIdentifier transactionIdentifier, bool useApproved, out string xmlResult)
        {
            return Channel.SetData(authenticationToken, xmlData, applicationDate, transactionIdentifier, useApproved, out xmlResult);
        }

        /// <summary>
        /// The call blocks until the SOAP reply arrives or the binding's timeout expires.
        /// </summary>
        public ArrayOfString GetData(string authenticationToken, string xmlParameters, DateTime applicationDate, int maxRecords, MicroareaTBServicesTransactionIdentifier transactionIdentifier, PagingModes pagingMode, bool useApproved)
        {
            return Channel.GetData(authenticationToken, xmlParameters, applicationDate, maxRecords, transactionIdentifier, pagingMode, useApproved);
        }
    }
}
