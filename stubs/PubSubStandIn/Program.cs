// Stand-in for Google Cloud Pub/Sub and Google's sign-in, which cannot be reached here: an HTTP
// CONNECT proxy on loopback that tunnels only Google's two hosts to this program's own TLS
// endpoint, which serves Pub/Sub over REST and gRPC and a token endpoint.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace PubSubStandIn
{
    /// <summary>
    /// Starts the stand-in: <c>PubSubStandIn [--port 8085] [--state DIR] [--project demo] SUBSCRIPTION=TOPIC...</c>.
    /// </summary>
    public static class Program
    {
        public const string PubSubHost = "pubsub.googleapis.com";
        public const string OAuthHost = "oauth2.googleapis.com";

        public static async Task Main(string[] args)
        {
            int port = 8085;
            string state = "standin-state";
            string project = "demo";
            var store = new PubSubStore();
            var subscriptions = new List<string[]>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[++i]);
                        break;
                    case "--state":
                        state = args[++i];
                        break;
                    case "--project":
                        project = args[++i];
                        break;
                    default:
                        subscriptions.Add(args[i].Split('=', 2));
                        break;
                }
            }
            foreach (var pair in subscriptions)
            {
                store.AddSubscription(project, pair[0], pair[1]);
            }

            var certificate = WriteStateFiles(state, project, out var signIn);

            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(store);
            builder.Services.AddSingleton(signIn);
            builder.Services.AddGrpc();
            int tlsPort = 0;
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, 0, listen =>
                {
                    listen.Protocols = HttpProtocols.Http1AndHttp2;
                    listen.UseHttps(certificate);
                });
                kestrel.Listen(IPAddress.Loopback, port, listen => listen.Run(connection => ConnectProxy.TunnelAsync(connection, tlsPort)));
            });

            var app = builder.Build();
            RestApi.Map(app);
            app.MapGrpcService<PublisherService>();
            app.MapGrpcService<SubscriberService>();
            await app.StartAsync();
            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
            tlsPort = new Uri(addresses.First(address => address.StartsWith("https"))).Port;
            Console.WriteLine("Pub/Sub stand-in: proxy http://127.0.0.1:{0}, state folder {1}", port, Path.GetFullPath(state));
            await app.WaitForShutdownAsync();
        }

        /// <summary>
        /// Makes a test CA and a certificate for both hosts, and writes ca.pem, the OAuth client
        /// file and a service-account key file into the state folder.
        /// </summary>
        private static X509Certificate2 WriteStateFiles(string state, string project, out SignIn signIn)
        {
            Directory.CreateDirectory(state);
            var now = DateTimeOffset.UtcNow;

            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=Pub/Sub Stand-in Test CA " + Guid.NewGuid().ToString("N"), caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
            using var ca = caRequest.CreateSelfSigned(now.AddDays(-1), now.AddDays(30));

            var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + PubSubHost, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(PubSubHost);
            names.AddDnsName(OAuthHost);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            var certificate = request.Create(ca, now.AddDays(-1), now.AddDays(30), RandomNumberGenerator.GetBytes(8)).CopyWithPrivateKey(key);

            // The client ID and secret are random and change on each run, and oauth-client.json is
            // rewritten with them. A Google OAuth client keeps the ID and secret it was created
            // with.
            signIn = new SignIn("standin-" + Guid.NewGuid().ToString("N") + ".apps.googleusercontent.com", Guid.NewGuid().ToString("N"));
            using var serviceAccountKey = RSA.Create(2048);
            var json = new JsonSerializerOptions { WriteIndented = true };
            File.WriteAllText(Path.Combine(state, "ca.pem"), ca.ExportCertificatePem() + "\n");
            File.WriteAllText(Path.Combine(state, "oauth-client.json"), JsonSerializer.Serialize(new
            {
                installed = new
                {
                    client_id = signIn.ClientId,
                    project_id = project,
                    auth_uri = "https://accounts.google.com/o/oauth2/auth",
                    token_uri = "https://" + OAuthHost + "/token",
                    auth_provider_x509_cert_url = "https://www.googleapis.com/oauth2/v1/certs",
                    client_secret = signIn.ClientSecret,
                },
            }, json));
            // This service account and its key exist only in this file and are generated again on
            // each run. A real key file comes from Google for an account that exists in the
            // project.
            File.WriteAllText(Path.Combine(state, "service-account.json"), JsonSerializer.Serialize(new
            {
                type = "service_account",
                project_id = project,
                private_key_id = Guid.NewGuid().ToString("N"),
                private_key = serviceAccountKey.ExportPkcs8PrivateKeyPem() + "\n",
                client_email = "standin@" + project + ".iam.gserviceaccount.com",
                client_id = "1",
                token_uri = "https://" + OAuthHost + "/token",
            }, json));
            return certificate;
        }
    }
}
