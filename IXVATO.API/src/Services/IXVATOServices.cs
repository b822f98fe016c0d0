/*
 * Builds a MongoDB client and database handle from the settings but stores neither, so instances
 * hold no state.
 */
using MongoDB.Driver;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class IXVATOServices
    {
    
        public IXVATOServices(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
        }
    }
}
