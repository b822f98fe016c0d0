using EmailLayer;
using IXVATO.API.AutoMapper;
using IXVATO.API.Models;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

// Uploads are staged under the web root before they go to blob storage; it is kept out of the
// source tree.
string webRoot = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ixvato-wwwroot")).FullName;
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, WebRootPath = webRoot });

builder.Services.Configure<IXVATODetailDatabaseSettings>(builder.Configuration.GetSection(nameof(IXVATODetailDatabaseSettings)));
builder.Services.AddSingleton<ISTTDetailDatabaseSettings>(sp => sp.GetRequiredService<IOptions<IXVATODetailDatabaseSettings>>().Value);

// Each service opens its own MongoClient in its constructor and is kept for the life of the app.
foreach (var service in typeof(Program).Assembly.GetTypes().Where(t => t.Namespace == "IXVATO.API.Services" && t.IsClass && !t.IsAbstract && !t.IsNested && t.Name.EndsWith("Service")))
    builder.Services.AddSingleton(service);
builder.Services.AddSingleton<SendEmail>();

builder.Services.AddAutoMapper(cfg => cfg.AddProfile<AutoMapperProfile>());
builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
builder.Services.AddCors(options => options.AddPolicy("AllowOrigin", policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));

string domain = builder.Configuration["Auth0:Domain"];
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
{
    options.Authority = domain;
    options.Audience = builder.Configuration["Auth0:ApiIdentifier"];
    options.RequireHttpsMetadata = domain.StartsWith("https:");
});
builder.Services.AddSingleton<IAuthorizationHandler, HasScopeHandler>();

// Stripe.net calls the API base of the settings; ApiKey first, as setting it drops the client.
Stripe.StripeConfiguration.ApiKey = builder.Configuration["Stripe:Secretkey"];
Stripe.StripeConfiguration.StripeClient = new Stripe.StripeClient(builder.Configuration["Stripe:Secretkey"], apiBase: builder.Configuration["Stripe:ApiBase"]);

builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen(c => c.CustomSchemaIds(t => t.FullName));

var app = builder.Build();

app.UseSwagger();
app.UseSwaggerUI();
app.UseCors("AllowOrigin");
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();

public partial class Program { }
