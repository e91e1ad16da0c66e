/*
 * SOAP client for the update web service. Each public method sends three strings (an XML
 * parameter, a time stamp and a token) as one named operation and returns the single string in the
 * reply. The base SoapHttpClientProtocol does the HTTP and serialisation; this class only sets the
 * endpoint and describes each operation.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace LanvaVex.WSUpdateInstruments
{
    /// <summary>
    /// Client proxy of the update web service (SOAP 1.1, document/literal); its address is the
    /// WSUpdateInstrumentsUrl setting.
    /// </summary>
    [WebServiceBinding(Name = "WSUpdateInstrumentsSoap", Namespace = WSUpdateInstruments.NS)]
    public class WSUpdateInstruments : SoapHttpClientProtocol
    {
        /// <summary>
        /// Used both as the SOAP action prefix and as the request and response namespace, so it
        /// must match the service's namespace.
        /// </summary>
        public const string NS = "http://tempuri.org/";

        public WSUpdateInstruments()
        {
            // Taken from settings once per instance; later calls use this Url.
            Url = Properties.Settings.Default.WSUpdateInstrumentsUrl;
        }

        /// <summary>
        /// Document/literal wrapped: the parameters travel as child elements of one element named
        /// after the operation, and the SOAP action is NS plus that name, e.g. NS +
        /// "GetVersionKonfort".
        /// </summary>
        [SoapDocumentMethod(NS + "GetVersionKonfort", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetVersionKonfort(string xmlParameter, string TimeStamp, string token)
        {
            // Invoke returns the reply's values as an object array, where element 0 is the string
            // result. A SOAP fault surfaces as an exception.
            return (string)Invoke("GetVersionKonfort", new object[] { xmlParameter, TimeStamp, token })[0];
        }

        [SoapDocumentMethod(NS + "GetDetailKonfort", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetDetailKonfort(string xmlParameter, string TimeStamp, string token)
        {
            return (string)Invoke("GetDetailKonfort", new object[] { xmlParameter, TimeStamp, token })[0];
        }

        [SoapDocumentMethod(NS + "GetCCKonfort", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetCCKonfort(string xmlParameter, string TimeStamp, string token)
        {
            return (string)Invoke("GetCCKonfort", new object[] { xmlParameter, TimeStamp, token })[0];
        }

        [SoapDocumentMethod(NS + "GetPAKonfort", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetPAKonfort(string xmlParameter, string TimeStamp, string token)
        {
            return (string)Invoke("GetPAKonfort", new object[] { xmlParameter, TimeStamp, token })[0];
        }

        [SoapDocumentMethod(NS + "GetPAGenericAC", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetPAGenericAC(string xmlParameter, string TimeStamp, string token)
        {
            return (string)Invoke("GetPAGenericAC", new object[] { xmlParameter, TimeStamp, token })[0];
        }

        [SoapDocumentMethod(NS + "IsKonfortAbilitata", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string IsKonfortAbilitata(string xmlParameter, string TimeStamp, string token)
        {
            return (string)Invoke("IsKonfortAbilitata", new object[] { xmlParameter, TimeStamp, token })[0];
        }
    }
}
