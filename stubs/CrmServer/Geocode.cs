// Stand-in servers (see Program.cs): the geocode service's Geocode operation over the gazetteer.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace CrmServer
{
    internal static class Geocode
    {
        private const string Contracts = "http://dev.virtualearth.net/webservices/v1/geocode/contracts";
        private const string GeocodeNamespace = "http://dev.virtualearth.net/webservices/v1/geocode";
        private const string Common = "http://dev.virtualearth.net/webservices/v1/common";

        /// <summary>
        /// Answers with the gazetteer's place for the query (none when it has none); a request
        /// without an application id is refused.
        /// </summary>
        public static async Task HandleAsync(HttpContext context, StandIn standIn)
        {
            XElement envelope = await Soap.ReadAsync(context);
            XElement request = Soap.Body(envelope).Elements().FirstOrDefault();
            string query = (string)request?.Descendants().FirstOrDefault(e => e.Name.LocalName == "Query");
            string applicationId = (string)request?.Descendants().FirstOrDefault(e => e.Name.LocalName == "ApplicationId");
            Console.WriteLine("Geocode '" + query + "'");
            if (request?.Name.LocalName != "Geocode" || string.IsNullOrEmpty(applicationId))
            {
                await Soap.FaultAsync(context, envelope, request?.Name.LocalName != "Geocode" ? "Only Geocode is served." : "Credentials are required.");
                return;
            }

            // Matches one whole address, ignoring case and outer spaces. Bing's geocode service
            // also resolves partial addresses and can return several results.
            Place place = standIn.Gazetteer.FirstOrDefault(p => string.Equals(p.Address, query?.Trim(), StringComparison.OrdinalIgnoreCase));
            XNamespace contracts = Contracts, geocode = GeocodeNamespace, common = Common;
            var response = new XElement(contracts + "GeocodeResponse",
                new XElement(contracts + "GeocodeResult",
                    new XAttribute(XNamespace.Xmlns + "a", geocode), new XAttribute(XNamespace.Xmlns + "b", common),
                    new XElement(geocode + "Results", place == null ? null :
                        new XElement(geocode + "GeocodeResult",
                            new XElement(geocode + "Locations",
                                new XElement(common + "GeocodeLocation",
                                    new XElement(common + "Latitude", place.Latitude),
                                    new XElement(common + "Longitude", place.Longitude)))))));
            await Soap.ReplyAsync(context, envelope, Contracts + "/IGeocodeService/GeocodeResponse", response.WriteTo);
        }
    }
}
