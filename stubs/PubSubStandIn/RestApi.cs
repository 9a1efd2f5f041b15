// Stand-in for Google Cloud Pub/Sub's REST API and for Google's OAuth token endpoint.
using System.Text.Json;

namespace PubSubStandIn
{
    /// <summary>
    /// The client that the OAuth client file names; the token endpoint grants tokens to it alone.
    /// </summary>
    public record SignIn(string ClientId, string ClientSecret);

    /// <summary>
    /// Maps the token endpoint and Pub/Sub's publish, pull and acknowledge calls.
    /// </summary>
    public static class RestApi
    {
        private const string JwtBearerGrant = "urn:ietf:params:oauth:grant-type:jwt-bearer";

        public static void Map(WebApplication app)
        {
            app.MapPost("/token", TokenAsync).RequireHost(Program.OAuthHost);
            var projects = app.MapGroup("/v1/projects/{project}").RequireHost(Program.PubSubHost);
            projects.MapPost("/topics/{topic}:publish", PublishAsync);
            projects.MapPost("/subscriptions/{subscription}:pull", PullAsync);
            projects.MapPost("/subscriptions/{subscription}:acknowledge", AcknowledgeAsync);
        }

        /// <summary>
        /// Grants a token for a refresh token of the stand-in's OAuth client, or for a service
        /// account's JWT assertion, whose signature it does not check.
        /// </summary>
        private static async Task<IResult> TokenAsync(HttpContext context, SignIn signIn)
        {
            var form = await context.Request.ReadFormAsync();
            switch ((string)form["grant_type"])
            {
                case "refresh_token":
                    if (form["client_id"] != signIn.ClientId || form["client_secret"] != signIn.ClientSecret)
                    {
                        return OAuthError(StatusCodes.Status401Unauthorized, "invalid_client", "Unauthorized");
                    }
                    // Any non-blank refresh token is accepted here, whatever its value; Google's
                    // token endpoint only accepts a refresh token issued to that client and
                    // answers invalid_grant for any other.
                    if (string.IsNullOrWhiteSpace(form["refresh_token"]))
                    {
                        return OAuthError(StatusCodes.Status400BadRequest, "invalid_request", "Missing required parameter: refresh_token");
                    }
                    break;
                case JwtBearerGrant:
                    if (string.IsNullOrWhiteSpace(form["assertion"]))
                    {
                        return OAuthError(StatusCodes.Status400BadRequest, "invalid_request", "Missing required parameter: assertion");
                    }
                    break;
                default:
                    return OAuthError(StatusCodes.Status400BadRequest, "unsupported_grant_type", "Invalid grant_type: " + form["grant_type"]);
            }
            return Results.Json(new
            {
                access_token = "standin-" + Guid.NewGuid().ToString("N"),
                expires_in = 3599,
                scope = "https://www.googleapis.com/auth/pubsub",
                token_type = "Bearer",
            });
        }

        private static async Task<IResult> PublishAsync(HttpContext context, string project, string topic, PubSubStore store)
        {
            return await CallAsync(context, body =>
            {
                // The provider sends "messages" as one object; Google's own clients send an array.
                var messages = body.GetProperty("messages");
                var list = messages.ValueKind == JsonValueKind.Array ? messages.EnumerateArray().ToList() : new List<JsonElement> { messages };
                var ids = store.Publish(PubSubStore.TopicName(project, topic), list.Select(message => Convert.FromBase64String(message.GetProperty("data").GetString())));
                return new { messageIds = ids };
            });
        }

        private static async Task<IResult> PullAsync(HttpContext context, string project, string subscription, PubSubStore store)
        {
            return await CallAsync(context, body =>
            {
                var pulled = store.Pull(PubSubStore.SubscriptionName(project, subscription), body.GetProperty("maxMessages").GetInt32());
                if (pulled.Count == 0)
                {
                    return new object();
                }
                return new
                {
                    receivedMessages = pulled.Select(message => new
                    {
                        ackId = message.AckId,
                        message = new
                        {
                            data = Convert.ToBase64String(message.Data),
                            messageId = message.MessageId,
                            publishTime = message.PublishTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
                        },
                    }),
                };
            });
        }

        private static async Task<IResult> AcknowledgeAsync(HttpContext context, string project, string subscription, PubSubStore store)
        {
            return await CallAsync(context, body =>
            {
                store.Acknowledge(PubSubStore.SubscriptionName(project, subscription), body.GetProperty("ackIds").EnumerateArray().Select(id => id.GetString()));
                return new object();
            });
        }

        /// <summary>
        /// Checks the Bearer token, runs the call on the JSON body and answers Google's error JSON
        /// for an unknown resource or an invalid request.
        /// </summary>
        private static async Task<IResult> CallAsync(HttpContext context, Func<JsonElement, object> call)
        {
            // Only the Bearer prefix is checked, so any token string passes; Pub/Sub itself
            // validates the token and answers 401 UNAUTHENTICATED for one it does not accept.
            if (!context.Request.Headers.Authorization.ToString().StartsWith("Bearer "))
            {
                return Error(StatusCodes.Status401Unauthorized, "UNAUTHENTICATED", "Request is missing required authentication credential.");
            }
            using var body = await JsonDocument.ParseAsync(context.Request.Body);
            try
            {
                return Results.Json(call(body.RootElement));
            }
            catch (ResourceNotFoundException e)
            {
                return Error(StatusCodes.Status404NotFound, "NOT_FOUND", e.Message);
            }
            catch (InvalidArgumentException e)
            {
                return Error(StatusCodes.Status400BadRequest, "INVALID_ARGUMENT", e.Message);
            }
        }

        private static IResult Error(int code, string status, string message)
        {
            return Results.Json(new { error = new { code, message, status } }, statusCode: code);
        }

        private static IResult OAuthError(int code, string error, string description)
        {
            return Results.Json(new { error, error_description = description }, statusCode: code);
        }
    }
}
