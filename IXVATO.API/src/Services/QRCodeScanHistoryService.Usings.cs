using AutoMapper;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Crypto.Tls;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Security.Claims;
using System.Security.Policy;
using System.Text.Json.Serialization;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {

    }
}
