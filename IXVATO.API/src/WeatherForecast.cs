using System;

namespace IXVATO.API
{
    /// <summary>
    /// One day of the sample forecast.
    /// </summary>
    public class WeatherForecast
    {
        public DateTime Date { get; set; }
        public int TemperatureC { get; set; }
        public int TemperatureF => 32 + (int)(TemperatureC / 0.5556);
        public string Summary { get; set; }
    }
}
