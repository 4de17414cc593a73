// Stand-in servers (see Program.cs): startup, routing and the in-memory data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Xrm.Sdk;

namespace CrmServer
{
    public sealed class User
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
    }

    public sealed class Place
    {
        public string Address { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>
    /// The running stand-in: five roots on five ports (organization service, federation STS,
    /// home-realm STS, Live ID provider, OrgId provider) over one in-memory store.
    /// </summary>
    public sealed class StandIn
    {
        private WebApplication _app;

        public List<User> Users { get; } = new List<User>();
        public List<User> Devices { get; } = new List<User>();
        public Dictionary<string, string> Domains { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<Place> Gazetteer { get; } = new List<Place>();
        public Dictionary<string, Dictionary<Guid, Entity>> Tables { get; } = new Dictionary<string, Dictionary<Guid, Entity>>();
        internal TokenServices Tokens { get; private set; }

        public string OrgRoot { get; private set; }
        public string StsRoot { get; private set; }
        public string HomeStsRoot { get; private set; }
        public string LiveIdRoot { get; private set; }
        public string OrgIdRoot { get; private set; }

        public string OrganizationServiceUrl(string mode) => OrgRoot + mode + "/XRMServices/2011/Organization.svc";
        public string DiscoveryServiceUrl => OrgRoot + "ad/XRMServices/2011/Discovery.svc";
        public string GeocodeServiceUrl => OrgRoot + "geocode/GeocodeService.svc";

        public static async Task<StandIn> StartAsync(string dataFile, int[] ports)
        {
            var standIn = new StandIn();
            string[] roots = ports.Select(p => "http://127.0.0.1:" + p + "/").ToArray();
            standIn.OrgRoot = roots[0];
            standIn.StsRoot = roots[1];
            standIn.HomeStsRoot = roots[2];
            standIn.LiveIdRoot = roots[3];
            standIn.OrgIdRoot = roots[4];
            standIn.Load(dataFile);
            standIn.Tokens = new TokenServices(standIn);

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(roots);
            WebApplication app = builder.Build();
            var organization = new OrganizationService(standIn);
            var metadata = new Metadata(standIn);
            string orgHost = "*:" + ports[0];
            app.MapGet("/{mode}/XRMServices/2011/{service}.svc", (HttpContext context, string mode, string service) => metadata.ServiceWsdl(context, mode, service)).RequireHost(orgHost);
            app.MapPost("/{mode}/XRMServices/2011/Organization.svc", (HttpContext context, string mode) => organization.HandleAsync(context, mode)).RequireHost(orgHost);
            app.MapPost("/geocode/GeocodeService.svc", (HttpContext context) => Geocode.HandleAsync(context, standIn)).RequireHost(orgHost);
            foreach (string root in roots.Skip(1))
            {
                string host = "*:" + new Uri(root).Port;
                app.MapGet("/adfs/services/trust/mex", (HttpContext context) => metadata.TokenServiceMex(context, root)).RequireHost(host);
                app.MapPost("/adfs/services/trust/{version}/{port}", (HttpContext context, string version, string port) => standIn.Tokens.IssueAsync(context, root, version, port)).RequireHost(host);
            }
            app.MapGet("/GetUserRealm", (HttpContext context) => standIn.Tokens.UserRealm(context)).RequireHost("*:" + ports[4]);
            await app.StartAsync();
            standIn._app = app;
            return standIn;
        }

        public void WaitForShutdown() => _app.WaitForShutdown();

        public Task StopAsync() => _app.StopAsync();

        public static string PrimaryKey(string logicalName) => logicalName == "serviceappointment" ? "activityid" : logicalName + "id";

        public Dictionary<Guid, Entity> Table(string logicalName)
        {
            lock (Tables)
            {
                Dictionary<Guid, Entity> table;
                if (!Tables.TryGetValue(logicalName, out table))
                {
                    Tables[logicalName] = table = new Dictionary<Guid, Entity>();
                }
                return table;
            }
        }

        /// <summary>
        /// Users, devices, domains, records and the gazetteer from the data file. In records a
        /// value is a string, number or boolean, or {"guid"}, {"date"}, {"option"} or {"ref","id"}.
        /// </summary>
        private void Load(string dataFile)
        {
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(dataFile));
            JsonElement root = document.RootElement;
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            Users.AddRange(root.GetProperty("users").Deserialize<List<User>>(options));
            Devices.AddRange(root.GetProperty("devices").Deserialize<List<User>>(options));
            foreach (JsonProperty domain in root.GetProperty("domains").EnumerateObject())
            {
                Domains[domain.Name] = domain.Value.GetString();
            }
            Gazetteer.AddRange(root.GetProperty("gazetteer").Deserialize<List<Place>>(options));
            foreach (User user in Users)
            {
                var systemUser = new Entity("systemuser") { Id = user.Id };
                systemUser["systemuserid"] = user.Id;
                systemUser["domainname"] = user.Name;
                Table("systemuser")[user.Id] = systemUser;
            }
            foreach (JsonProperty table in root.GetProperty("records").EnumerateObject())
            {
                foreach (JsonElement record in table.Value.EnumerateArray())
                {
                    var entity = new Entity(table.Name);
                    foreach (JsonProperty attribute in record.EnumerateObject())
                    {
                        entity[attribute.Name] = Value(attribute.Value);
                    }
                    entity.Id = (Guid)entity[PrimaryKey(table.Name)];
                    Table(table.Name)[entity.Id] = entity;
                }
            }
        }

        private static object Value(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.Number:
                    return value.TryGetInt32(out int number) ? number : (object)value.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return value.GetBoolean();
            }
            JsonProperty typed = value.EnumerateObject().First();
            switch (typed.Name)
            {
                case "guid":
                    return Guid.Parse(typed.Value.GetString());
                case "date":
                    return DateTime.Parse(typed.Value.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                case "option":
                    return new OptionSetValue(typed.Value.GetInt32());
                default:
                    return new EntityReference(typed.Value.GetString(), Guid.Parse(value.GetProperty("id").GetString()));
            }
        }
    }
}
