/*
 * Checks the app's start against every concrete controller found in the API assembly by
 * reflection. One test builds each controller from a request scope with ActivatorUtilities, so a
 * constructor parameter the container cannot supply throws; the other reads the Swagger document
 * and expects each controller with an HTTP-method attribute among the operation tags.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace IXVATO.API.Tests
{
    /// <summary>The start joins every controller in the build to its services, and Swagger lists them.</summary>
    public class StartTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory factory;
        public StartTests(ApiFactory factory) => this.factory = factory;

        /// <summary>
        /// Includes Controller subclasses, since they derive from ControllerBase.
        /// </summary>
        private static IEnumerable<Type> Controllers() =>
            typeof(Program).Assembly.GetTypes().Where(t => typeof(ControllerBase).IsAssignableFrom(t) && !t.IsAbstract);

        [Fact]
        public void EveryControllerCanBeMadeFromTheRegisteredServices()
        {
            // A scope lets scoped services be resolved for the constructors.
            using var scope = factory.Services.CreateScope();
            foreach (Type controller in Controllers())
                Assert.NotNull(ActivatorUtilities.CreateInstance(scope.ServiceProvider, controller));
        }

        [Fact]
        public async Task SwaggerListsTheRoutesOfEveryControllerWithRoutes()
        {
            var swagger = await factory.CreateClient().GetFromJsonAsync<JsonElement>("swagger/v1/swagger.json");
            // Only the first tag of each operation is collected.
            var tags = swagger.GetProperty("paths").EnumerateObject()
                .SelectMany(p => p.Value.EnumerateObject()).Select(o => o.Value.GetProperty("tags")[0].GetString()).ToHashSet();
            // Attributes are looked up with inheritance; "FaqController" gives the tag "Faq".
            foreach (Type controller in Controllers().Where(c => c.GetMethods().Any(m => m.GetCustomAttributes(typeof(Microsoft.AspNetCore.Mvc.Routing.HttpMethodAttribute), true).Any())))
                Assert.Contains(controller.Name.Replace("Controller", ""), tags);
        }
    }
}
