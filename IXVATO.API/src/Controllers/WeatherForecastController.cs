/*
 * Returns five made-up weather forecasts, one for each day starting tomorrow, each with a random
 * temperature and summary; nothing is stored or read.
 */
using Microsoft.AspNetCore.Mvc;

namespace IXVATO.API.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class WeatherForecastController : ControllerBase
    {
        private static readonly string[] Summaries = new[]
        {
             "Freezing", "Bracing", "Chilly", "Cool", "Mild", "Warm", "Balmy", "Hot", "Sweltering", "Scorching"
         };

        private readonly ILogger<WeatherForecastController> _logger;

        public WeatherForecastController(ILogger<WeatherForecastController> logger)
        {
            _logger = logger;
        }

        [HttpGet]
        public IEnumerable<WeatherForecast> Get()
        {
            var rng = new Random();
            // Range(1, 5) gives day offsets 1 to 5. Next(-20, 55) excludes its upper bound, so
            // temperatures run from -20 to 54. The summary index runs from 0 to 9 and can pick any
            // of the ten labels.
            return Enumerable.Range(1, 5).Select(index => new WeatherForecast
            {
                Date = DateTime.Now.AddDays(index),
                TemperatureC = rng.Next(-20, 55),
                Summary = Summaries[rng.Next(Summaries.Length)]
            })
            .ToArray();
        }
    }
}
