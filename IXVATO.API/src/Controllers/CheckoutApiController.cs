/*
 * Starts a payment for a user's package through Stripe in one of three ways: a hosted Checkout
 * session in subscription mode, a one-off PaymentIntent, or a Subscription left incomplete whose
 * first invoice's PaymentIntent client secret is handed back. Each endpoint loads the user-company
 * record and the package price record from the injected services. It then sets the process-wide
 * StripeConfiguration.ApiKey from the "Stripe:Secretkey" setting before calling Stripe. Create may
 * first mint a one-time coupon through CreateCoupons from the amount_off on the user's last
 * package, so that amount comes off the new subscription. Create, StripeIntentCreate and
 * StripeSubscriptioncreate answer through Ok with a ResponseModel, so the body's StatusCode and
 * ResponseType, not the HTTP status, tell success from failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using MongoDB.Bson;
using Stripe;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// Routes are relative to api/create-checkout-session, so Create answers POST
    /// api/create-checkout-session/Create; CORS uses the "AllowOrigin" policy, and the class
    /// carries no [Authorize] attribute.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/create-checkout-session")]
    [ApiController]
    public class CheckoutApiController : ControllerBase
    {
        private readonly SystemPackageService _systemPackageService;
        private readonly UserCompanyService _userCompanyService;
        private readonly SystemPackagePriceService _systemPackagePriceService;
        private readonly UserPackageService _userPackageService;
        /// <summary>
        /// Read on every request for the Stripe secret key and the front-end base URL; neither
        /// value is cached in a field.
        /// </summary>
        private readonly IConfiguration configuration;
        /// <summary>
        /// Only StripeSubscriptioncreate writes through this service, on its success path as well
        /// as its failure paths.
        /// </summary>
        private readonly ErrorLogService _errorLogService;

        public CheckoutApiController(SystemPackageService systemPackageService,
            UserPackageService userPackageService,
            UserCompanyService userCompanyService,
            IConfiguration iConfig,
            ErrorLogService errorLogService,
            SystemPackagePriceService systemPackagePriceService)
        {
            _systemPackageService = systemPackageService;
            _userCompanyService = userCompanyService;
            _systemPackagePriceService = systemPackagePriceService;
            _userPackageService = userPackageService;
            _errorLogService = errorLogService;
            configuration = iConfig;
        }

        /// <summary>
        /// Builds a hosted Checkout session for a recurring price and returns its URL in
        /// ResponseUrl and its id in _id. The stages run in order: user lookup, then price lookup
        /// and secret key, then an optional coupon, then session creation. A stage that finds
        /// nothing returns an empty URL, with a message for the first two stages, while any
        /// exception yields a body StatusCode of 500 carrying the exception text.
        /// </summary>
        [Route("Create")]
        [HttpPost]
        public async Task<ActionResult> Create(Create_Checkout_Session model)
        {
            try
            {
                ResponseModel objResponseModel = new ResponseModel();
                var userinfo = _userCompanyService.GetUserCompanyByID(model.UserID);
                // A user record counts only if it exists and has a non-empty _id; otherwise
                // control drops to the "User not found" reply at the end.
                if (userinfo != null && !string.IsNullOrEmpty(userinfo._id))
                {
                    var priceInfo = _systemPackagePriceService.GetSystemPackagePriceByID(model.PackagePriceID);
                    var Secretkey = configuration.GetValue<string>("Stripe:Secretkey");
                    // The base URL is not checked for empty; when it is unset, the success and
                    // cancel URLs become just "Success" and "Failer".
                    var domain = configuration.GetValue<string>("ForntUrl:IXVATOUrl");
                    // An empty secret key is treated like a missing price and also ends in the
                    // "price not found" reply.
                    if (priceInfo != null && !string.IsNullOrEmpty(priceInfo._id) && !string.IsNullOrEmpty(Secretkey))
                    {
                        // Stays empty unless a coupon is created; empty means no Discounts entry
                        // is attached further down.
                        var COUPON_IDs = "";
                        // StripeConfiguration.ApiKey is static and shared by the whole process;
                        // CreateCoupons sets it again from the same setting.
                        StripeConfiguration.ApiKey = Secretkey;
                        // Only a last package with a positive amount_off leads to a coupon; no
                        // earlier package, or an amount of zero, means full price.
                        var lastPackageData = _userPackageService.getLastUserPackage(model.UserID);
                        if (lastPackageData != null && lastPackageData.amount_off > 0)
                        {
                            // The coupon is capped at the new price so the discount never exceeds
                            // it. With Price 20 and amount_off 35 the coupon is for 20; with
                            // amount_off 12 it is for 12. The currency comes from the last package
                            // in both cases.
                            if (lastPackageData.amount_off >= priceInfo.Price)
                            {
                                var lastpriceCoupon_ID = await this.CreateCoupons(priceInfo.Price, lastPackageData.CurrencyName, "once");
                                COUPON_IDs = lastpriceCoupon_ID;
                            }
                            else
                            {
                                // CreateCoupons returns an empty string on failure, so a failed
                                // coupon leads to a session without a discount rather than an
                                // error.
                                var coupon_ID = await this.CreateCoupons(lastPackageData.amount_off, lastPackageData.CurrencyName, "once");
                                COUPON_IDs = coupon_ID;
                            }
                        }
                        // One card line item of quantity 1 in subscription mode. The package ids,
                        // renewal flag, coupon id and user id go into the metadata of the
                        // subscription that the session creates.
                        var options = new Stripe.Checkout.SessionCreateOptions
                        {
                            PaymentMethodTypes = new List<string>
                                {
                                  "card",
                                },
                            LineItems = new List<Stripe.Checkout.SessionLineItemOptions>
                                {
                                  new Stripe.Checkout.SessionLineItemOptions
                                  {
                                    // Stripe expects its own price identifier here, so PriceID on
                                    // the price record must hold that identifier rather than the
                                    // record's _id.
                                    Price =priceInfo.PriceID,
                                    Quantity = 1,
                                  },
                                },
                            SubscriptionData = new Stripe.Checkout.SessionSubscriptionDataOptions
                            {
                                Metadata = new Dictionary<string, string>
                                {
                                    {"PackageID" , model.PackageID},
                                    {"PackagePriceID" , model.PackagePriceID},
                                    {"Isautorenewal" , model.Isautorenewal.ToString()},
                                    {"COUPON_ID" , COUPON_IDs.ToString()},
                                    {"UserID" , userinfo._id.ToString()},
                                },
                            },
                            Customer = userinfo.StripeCustomerID,
                            CustomerUpdate = new Stripe.Checkout.SessionCustomerUpdateOptions
                            {
                                Address = "auto",
                            },
                            Mode = "subscription",
                            SuccessUrl = domain + "Success",
                            CancelUrl = domain + "Failer",
                            AutomaticTax = new Stripe.Checkout.SessionAutomaticTaxOptions
                            {
                                Enabled = false
                            }
                        };

                        // Discounts is set only when a coupon id exists, so a session without a
                        // credit carries no discount entry.
                        if (!string.IsNullOrEmpty(COUPON_IDs))
                        {
                            options.Discounts = new List<Stripe.Checkout.SessionDiscountOptions>
                            {
                              new Stripe.Checkout.SessionDiscountOptions
                              {
                               Coupon = COUPON_IDs
                              },
                            };
                        }
                        var service = new Stripe.Checkout.SessionService();
                        // A Stripe error surfaces as a StripeException, which the catch below
                        // turns into a body StatusCode of 500.
                        var session = await service.CreateAsync(options);

                        // A session without an id still yields body StatusCode 200, with empty
                        // URL, type and id, which the caller has to read as "no session".
                        if (session != null && !string.IsNullOrEmpty(session.Id))
                        {

                            objResponseModel.ResponseUrl = session.Url;
                            objResponseModel.ResponseType = "success";
                            objResponseModel.StatusCode = 200;
                            objResponseModel._id = session.Id;
                            return Ok(objResponseModel);
                        }
                        objResponseModel.ResponseUrl = "";
                        objResponseModel.ResponseType = "";
                        objResponseModel.StatusCode = 200;
                        objResponseModel._id = "";
                        return Ok(objResponseModel);
                    }
                    objResponseModel.ResponseUrl = "";
                    objResponseModel.Message = "price not found";
                    objResponseModel.StatusCode = 200;
                    objResponseModel._id = "";
                    return Ok(objResponseModel);
                }
                objResponseModel.ResponseUrl = "";
                objResponseModel.Message = "User not found";
                objResponseModel.StatusCode = 200;
                objResponseModel._id = "";
                return Ok(objResponseModel);

            }
            catch (Exception ex)
            {
                // Exceptions from the lookups or from Stripe still go out as HTTP 200; only the
                // body StatusCode of 500 and ResponseType "Error" mark the failure, with the
                // exception message in Message.
                ResponseModel objResponseModel = new ResponseModel();
                objResponseModel.StatusCode = 500;
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = ex.Message;
                return Ok(objResponseModel);
            }
        }

        /// <summary>
        /// Creates a fixed-amount Stripe coupon and returns its id, or an empty string on any
        /// exception so callers only test for empty. Stripe amounts are in the smallest currency
        /// unit, so the decimal is multiplied by 100. For example, 12.345 becomes 1234.5, which
        /// Convert.ToInt64 rounds to even, giving 1234. Through [HttpGet] it is also an action on
        /// the controller's base route.
        /// </summary>
        [HttpGet]
        public async Task<string> CreateCoupons(decimal amount_off, string currency, string duration)
        {
            string RESULT_ID = "";
            try
            {
                var Secretkey = configuration.GetValue<string>("Stripe:Secretkey");
                StripeConfiguration.ApiKey = Secretkey;

                var options = new Stripe.CouponCreateOptions
                {
                    Duration = duration,
                    AmountOff = Convert.ToInt64(amount_off * 100),
                    Currency = currency,
                };
                var service = new Stripe.CouponService();
                var result = await service.CreateAsync(options);
                RESULT_ID = result.Id;

            }
            catch (Exception)
            {
                RESULT_ID = "";
            }
            return RESULT_ID;
        }

        /// <summary>
        /// Creates a PaymentIntent for the full package price in the price's currency and returns
        /// its client secret in Message, for the front end to confirm the payment. The metadata
        /// mirrors that of the other endpoints, with COUPON_ID always empty. Any exception,
        /// including one from Stripe, ends in the catch reply with StatusCode 500 and an empty
        /// Message, so the cause is not returned.
        /// </summary>
        [Route("StripeIntentCreate")]
        [HttpGet]
        public async Task<IActionResult> StripeIntentCreate(string UserID, string PackageID, string PackagePriceID, bool Isautorenewal)
        {
            try
            {

                var userinfo = _userCompanyService.GetUserCompanyByID(UserID);
                var priceInfo = _systemPackagePriceService.GetSystemPackagePriceByID(PackagePriceID);
                var domain = configuration.GetValue<string>("ForntUrl:IXVATOUrl");
                var Secretkey = configuration.GetValue<string>("Stripe:Secretkey");
                StripeConfiguration.ApiKey = Secretkey;
                var paymentIntentService = new Stripe.PaymentIntentService();
                // The amount is in the smallest currency unit, so a Price of 49.99 becomes 4999.
                // SetupFutureUsage "off_session" asks Stripe to keep the card for later charges
                // made without the customer present.
                var paymentIntent = paymentIntentService.Create(new PaymentIntentCreateOptions
                {
                    Amount = Convert.ToInt64(priceInfo.Price * 100),
                    Currency = priceInfo.CurrencyName,
                    Customer = userinfo.StripeCustomerID,
                    Metadata = new Dictionary<string, string>
                                {
                                    {"PackageID" , PackageID},
                                    {"PackagePriceID" , PackagePriceID},
                                    {"Isautorenewal" , Isautorenewal.ToString()},
                                    {"COUPON_ID" , ""},
                                    {"UserID" , UserID},
                                },
                    SetupFutureUsage = "off_session"
                });
                ResponseModel jsonResponse = new ResponseModel { StatusCode = 200, ResponseType = "success", Message = paymentIntent.ClientSecret };
                return Ok(jsonResponse);
            }
            catch (Exception)
            {
                ResponseModel jsonResponse = new ResponseModel();
                jsonResponse.StatusCode = 500;
                jsonResponse.ResponseType = "Error";
                jsonResponse.Message = "";
                return Ok(jsonResponse);
            }
        }
        /// <summary>
        /// Creates a Stripe Subscription left incomplete until its first invoice is paid. It then
        /// follows subscription, latest invoice with payments expanded, first payment's
        /// PaymentIntent, and returns that intent's client secret in Message. Each stage that
        /// yields nothing returns ResponseType "error" with a message naming the stage, and it
        /// writes an ErrorLog; an exception gives a body StatusCode of 500 and is logged.
        /// </summary>
        [Route("StripeSubscriptioncreate")]
        [HttpGet]
        public async Task<IActionResult> StripeSubscriptioncreate(string UserID, string PackageID, string PackagePriceID, bool Isautorenewal)
        {
            try
            {

                var userinfo = _userCompanyService.GetUserCompanyByID(UserID);
                var priceInfo = _systemPackagePriceService.GetSystemPackagePriceByID(PackagePriceID);
                var domain = configuration.GetValue<string>("ForntUrl:IXVATOUrl");
                var Secretkey = configuration.GetValue<string>("Stripe:Secretkey");
                // User, price, front-end URL and secret key must all be non-empty; otherwise the
                // "User data not found" reply is logged together with whichever records were
                // found.
                if (userinfo != null && !string.IsNullOrEmpty(userinfo._id) && priceInfo != null && !string.IsNullOrEmpty(priceInfo._id) && !string.IsNullOrEmpty(domain) && !string.IsNullOrEmpty(Secretkey))
                {
                    StripeConfiguration.ApiKey = Secretkey;
                    // The flag is inverted. Isautorenewal=false sets CancelAtPeriodEnd=true, so
                    // the subscription ends after its current period; Isautorenewal=true sets
                    // CancelAtPeriodEnd=false, so it keeps renewing.
                    var IsautorenewalData = false;
                    if (!Isautorenewal)
                    {
                        IsautorenewalData = true;
                    }
                    // PaymentBehavior "default_incomplete" makes Stripe create the subscription
                    // and its first invoice without charging, leaving a PaymentIntent that the
                    // client confirms with the returned secret.
                    var options = new SubscriptionCreateOptions
                    {
                        Customer = userinfo.StripeCustomerID,
                        Items = new List<SubscriptionItemOptions>
                        {
                           new SubscriptionItemOptions
                           {
                             Price = priceInfo.PriceID,
                           },
                        },
                        Metadata = new Dictionary<string, string>
                                {
                                    {"PackageID" , PackageID},
                                    {"PackagePriceID" , PackagePriceID},
                                    {"Isautorenewal" , Isautorenewal.ToString()},
                                    {"COUPON_ID" , ""},
                                    {"UserID" , UserID},
                                },
                        PaymentBehavior = "default_incomplete",
                        CancelAtPeriodEnd = IsautorenewalData
                           
                    };
                    var service = new SubscriptionService();
                    Subscription response = await service.CreateAsync(options);

                    // A subscription with no latest invoice id falls through to the "subscription
                    // service not found" reply.
                    if (response != null && !string.IsNullOrEmpty(response.LatestInvoiceId))
                    {

                        var Invoiceservice = new InvoiceService();

                        // Expanding "payments" fills invoice.Payments so the PaymentIntent id can
                        // be read from the invoice directly.
                        var invoice = Invoiceservice.Get(
                                   response.LatestInvoiceId, new InvoiceGetOptions { Expand = new List<string> { "payments" } });

                        // The null-conditional chain sends a missing payments list, an empty list
                        // or a payment without an intent id alike to the "Invoice service not
                        // found" reply; only the first payment is ever used.
                        if (invoice != null && !string.IsNullOrEmpty(invoice.Payments?.Data?.FirstOrDefault()?.Payment?.PaymentIntentId))
                        {
                            var paymentIntentService = new PaymentIntentService();
                            // The intent is fetched by id because the invoice payment entry
                            // supplies only that id, and the ClientSecret has to come from the
                            // intent itself.
                            var paymentIntents = paymentIntentService.Get(
                              invoice.Payments.Data.First().Payment.PaymentIntentId);

                            if (paymentIntents != null && !string.IsNullOrEmpty(paymentIntents.ClientSecret))
                            {
                                var ResponseIntents = new ResponseModel();
                                ResponseIntents.StatusCode = 200;
                                ResponseIntents.ResponseType = "success";
                                ResponseIntents.StatusCode = 200;
                                ResponseIntents.Message = paymentIntents.ClientSecret.ToString();
                                // Success is also written to the error log under ErrorSection
                                // "success", with the invoice in ShortDescription and the
                                // subscription in FullDescription, both serialized by
                                // MongoDB.Bson's ToJson.
                                ErrorLog objconfigurationErrorLog = new ErrorLog();
                                objconfigurationErrorLog.ErrorSection = "success";
                                objconfigurationErrorLog.ShortDescription = invoice.ToJson();
                                objconfigurationErrorLog.FullDescription = response.ToJson();
                                _errorLogService.CreateErrorLog(objconfigurationErrorLog);
                                return Ok(ResponseIntents);
                            }
                            var ErrorResponseIntents = new ResponseModel();
                            ErrorResponseIntents.StatusCode = 200;
                            ErrorResponseIntents.ResponseType = "error";
                            ErrorResponseIntents.Message = "Payment intent response service not found";
                            ErrorLog objErrorResponseIntents = new ErrorLog();
                            objErrorResponseIntents.ErrorSection = "Payment intent response service not found";
                            objErrorResponseIntents.ShortDescription = "";
                            objErrorResponseIntents.FullDescription = paymentIntents.ToJson();
                            _errorLogService.CreateErrorLog(objErrorResponseIntents);
                            return Ok(ErrorResponseIntents);

                        }
                        var ErrorinvoiceResponseIntents = new ResponseModel();
                        ErrorinvoiceResponseIntents.StatusCode = 200;
                        ErrorinvoiceResponseIntents.ResponseType = "error";
                        ErrorinvoiceResponseIntents.Message = "Invoice service not found";
                        ErrorLog objErrorinvoiceResponseIntents = new ErrorLog();
                        objErrorinvoiceResponseIntents.ErrorSection = "Invoice service not found";
                        objErrorinvoiceResponseIntents.ShortDescription = "";
                        objErrorinvoiceResponseIntents.FullDescription = invoice.ToJson();
                        _errorLogService.CreateErrorLog(objErrorinvoiceResponseIntents);
                        return Ok(ErrorinvoiceResponseIntents);

                    }
                    var ErrorsubscriptionResponseIntents = new ResponseModel();
                    ErrorsubscriptionResponseIntents.StatusCode = 200;
                    ErrorsubscriptionResponseIntents.ResponseType = "error";
                    ErrorsubscriptionResponseIntents.Message = "subscription service not found";
                    ErrorLog objErrorsubscriptionResponseIntents = new ErrorLog();
                    objErrorsubscriptionResponseIntents.ErrorSection = "subscription service not found";
                    objErrorsubscriptionResponseIntents.ShortDescription = "";
                    objErrorsubscriptionResponseIntents.FullDescription = response.ToJson();
                    _errorLogService.CreateErrorLog(objErrorsubscriptionResponseIntents);
                    return Ok(ErrorsubscriptionResponseIntents);

                }
                var ErrorResponseIntent = new ResponseModel();
                ErrorResponseIntent.StatusCode = 200;
                ErrorResponseIntent.ResponseType = "error";
                ErrorResponseIntent.Message = "User data not found";
                ErrorLog objErrorResponseIntent = new ErrorLog();
                objErrorResponseIntent.ErrorSection = "Stripe Subscription create";
                // Either record may be null on this path, so each is serialized only when present.
                objErrorResponseIntent.ShortDescription = userinfo != null ? userinfo.ToJson() : "";
                objErrorResponseIntent.FullDescription = priceInfo != null ? priceInfo.ToJson() : "";
                _errorLogService.CreateErrorLog(objErrorResponseIntent);
                return Ok(ErrorResponseIntent);

            }
            catch (Exception ex)
            {
                // Only this branch sets body StatusCode 500. It logs the exception message and the
                // inner exception text, or an empty string when there is none, while the HTTP
                // status is still 200.
                ResponseModel jsonResponse = new ResponseModel();
                jsonResponse.StatusCode = 500;
                jsonResponse.ResponseType = "error";
                jsonResponse.Message = ex.Message;

                ErrorLog objconfigurationErrorLog = new ErrorLog();
                objconfigurationErrorLog.ErrorSection = "Stripe Subscription create";
                objconfigurationErrorLog.ShortDescription = ex.Message.ToString();
                objconfigurationErrorLog.FullDescription = ex.InnerException?.ToString() ?? "";
                _errorLogService.CreateErrorLog(objconfigurationErrorLog);
                return Ok(jsonResponse);


            }
        }
    }
}
