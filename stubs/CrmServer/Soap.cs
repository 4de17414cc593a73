// Stand-in servers (see Program.cs): reading SOAP requests and writing replies and faults.
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace CrmServer
{
    internal sealed class SoapFault : Exception
    {
        public SoapFault(string reason) : base(reason)
        {
        }
    }

    internal static class Soap
    {
        public static readonly XNamespace S12 = "http://www.w3.org/2003/05/soap-envelope";
        public static readonly XNamespace S11 = "http://schemas.xmlsoap.org/soap/envelope/";
        public static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
        public static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        public static Task<XElement> ReadAsync(HttpContext context) => XElement.LoadAsync(context.Request.Body, LoadOptions.None, CancellationToken.None);

        public static string Header(XElement envelope, XName name) => (string)envelope.Element(envelope.Name.Namespace + "Header")?.Element(name);

        public static XElement Body(XElement envelope) => envelope.Element(envelope.Name.Namespace + "Body");

        /// <summary>
        /// Writes a reply in the request's SOAP version; SOAP 1.2 replies carry WS-Addressing headers.
        /// </summary>
        public static Task ReplyAsync(HttpContext context, XElement request, string action, Action<XmlWriter> writeBody, int status = 200)
        {
            XNamespace soap = request == null || request.Name.Namespace == S12 ? S12 : S11;
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("s", "Envelope", soap.NamespaceName);
                if (soap == S12)
                {
                    writer.WriteStartElement("s", "Header", soap.NamespaceName);
                    writer.WriteStartElement("a", "Action", Wsa.NamespaceName);
                    writer.WriteAttributeString("s", "mustUnderstand", soap.NamespaceName, "1");
                    writer.WriteString(action);
                    writer.WriteEndElement();
                    string messageId = request == null ? null : Header(request, Wsa + "MessageID");
                    if (messageId != null)
                    {
                        writer.WriteElementString("a", "RelatesTo", Wsa.NamespaceName, messageId);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteStartElement("s", "Body", soap.NamespaceName);
                writeBody(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = (soap == S12 ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
            return context.Response.WriteAsync(text.ToString());
        }

        public static Task FaultAsync(HttpContext context, XElement request, string reason)
        {
            Console.WriteLine("  fault: " + reason);
            bool soap12 = request == null || request.Name.Namespace == S12;
            XElement fault = soap12
                ? new XElement(S12 + "Fault",
                    new XElement(S12 + "Code", new XElement(S12 + "Value", new XAttribute(XNamespace.Xmlns + "s", S12), "s:Sender")),
                    new XElement(S12 + "Reason", new XElement(S12 + "Text", new XAttribute(XNamespace.Xml + "lang", "en-US"), reason)))
                : new XElement(S11 + "Fault",
                    new XElement("faultcode", new XAttribute(XNamespace.Xmlns + "s", S11), "s:Client"),
                    new XElement("faultstring", reason));
            return ReplyAsync(context, request, "http://www.w3.org/2005/08/addressing/soap/fault", fault.WriteTo, 500);
        }
    }
}
