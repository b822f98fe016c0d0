/*
 * Manages a company's subscription packages by combining MongoDB records with Stripe billing
 * calls. The free-package methods look up the default system package and its price, make sure the
 * company has no active unlocked package of the same kind, and then create a Stripe trial
 * subscription. Only when Stripe returns both a subscription id and an invoice id do they write a
 * payment record, then the user package, and for web packages an expiry notification. The smaller
 * Stripe helpers create customers and payment methods, detach them, set a default card and cancel
 * subscriptions. Every public method catches all exceptions and returns an empty or false-like
 * value instead of throwing.
 */
using AutoMapper;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Diagnostics.Metrics;
using System.Linq.Expressions;
using Stripe;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Hosting;
using System.Threading.Tasks;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
        /// <summary>
        /// Read on every Stripe call for the keys and trial lengths under the "Stripe" section, so
        /// changes to those values apply to the next call without recreating the service.
        /// </summary>
        private readonly IConfiguration Configuration;
        /// <summary>
        /// Each collection handle comes from the same database; the collection names come from the
        /// settings object, not from constants.
        /// </summary>
        private readonly IMongoCollection<Notification> _notification;
        private readonly IMongoCollection<SystemPackage> _systemPackage;
        private readonly IMongoCollection<SystemPackagePrice> _systemPackagePrice;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<UserPackage> _userPackage;
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        private readonly IMongoCollection<UserPackagePayment> _userPackagePayment;
        private readonly IMongoCollection<ErrorLog> _errorLog;
        private readonly IMongoCollection<ArticleProductSegment> _articleProductSegment;
        private readonly IMapper _mapper;
        /// <summary>
        /// Opens its own MongoClient from the connection string in settings, so each instance of
        /// this service holds a separate client; the mapper is stored but none of these methods
        /// call it.
        /// </summary>
        public UserPackageService(ISTTDetailDatabaseSettings settings, IMapper mapper, IConfiguration configuration)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            Configuration = configuration;
            _mapper = mapper;
            _articleProductSegment = database.GetCollection<ArticleProductSegment>(settings.ArticleProductSegmentCollectionName);
            _notification = database.GetCollection<Notification>(settings.NotificationCollectionName);
            _systemPackage = database.GetCollection<SystemPackage>(settings.SystemPackageCollectionName);
            _systemPackagePrice = database.GetCollection<SystemPackagePrice>(settings.SystemPackagePriceCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _userPackage = database.GetCollection<UserPackage>(settings.UserPackageCollectionName);
            _userPackageFeature = database.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _userPackagePayment = database.GetCollection<UserPackagePayment>(settings.UserPackagePaymentCollectionName);
            _errorLog = database.GetCollection<ErrorLog>(settings.ErrorLogCollectionName);
           
        }
        /// <summary>
        /// Returns the company's non-deleted packages, oldest first, or an empty list on any
        /// failure, so callers cannot tell "no packages" from "query failed".
        /// </summary>
        public List<UserPackage> GetAllUserPackage(string userCompanyID)
        {
            List<UserPackage> ep = new List<UserPackage>();
            try
            {
                var Details = Builders<UserPackage>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID);
                // The sort runs in memory after ToList, so the whole filtered set is loaded before
                // ordering by CreatedDate.
                ep = _userPackage.Find(Details).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                ep = new List<UserPackage>();
            }
            return ep;
        }
        /// <summary>
        /// Creates a Stripe subscription whose trial ends a configured number of months from
        /// yesterday's midnight; returns empty ids on failure, which the callers check before
        /// writing anything.
        /// </summary>
        public  async Task<SubscriptionscustomerResponse> TrialPeriodsSubscriptions(string customerID, string priceID)
        {
            SubscriptionscustomerResponse retval = new SubscriptionscustomerResponse();
            try
            {
                string pkk = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string skk = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                string adddays = Configuration.GetSection("Stripe").GetSection("AddDays").Value;
                string addmonth = Configuration.GetSection("Stripe").GetSection("AddMonth").Value;

                // StripeConfiguration.ApiKey is a process-wide static, so each Stripe method here
                // sets it itself before calling the API rather than relying on an earlier value.
                StripeConfiguration.ApiKey = skk;
                var options = new SubscriptionCreateOptions
                {
                    Customer = customerID,
                    
                    CancelAtPeriodEnd = true,
                    Items = new List<SubscriptionItemOptions>
                {
                    new SubscriptionItemOptions
                    {
                        Price = priceID, 
                    }
                },
                    TrialEnd =DateTime.Now.Date.AddDays(-1).AddMonths(Convert.ToInt32(addmonth))
                };
                var service = new SubscriptionService();
                Subscription subscription = await service.CreateAsync(options);
                // Both ids are copied so the caller can store the subscription and its latest
                // invoice in the payment record.
                retval.subscriptionserviceId = subscription.Id;
                retval.SubscriptionsLatestInvoiceId = subscription.LatestInvoiceId;
            }
            catch (Exception ex)
            {
                // A fresh response has null ids, which is how callers detect that no subscription
                // was created.
                retval = new SubscriptionscustomerResponse();
            }
            return retval;
        }
        /// <summary>
        /// Mobile variant: the trial length comes from AddDaysMobile in days rather than months,
        /// and the end keeps the current time of day.
        /// </summary>
        public async Task<SubscriptionscustomerResponse> MobileAppTrialPeriodsSubscriptions(string customerID, string priceID)
        {
            SubscriptionscustomerResponse retval = new SubscriptionscustomerResponse();
            try
            {
                string pkk = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string skk = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                string adddays = Configuration.GetSection("Stripe").GetSection("AddDaysMobile").Value;

                StripeConfiguration.ApiKey = skk;
                var options = new SubscriptionCreateOptions
                {
                    Customer = customerID,
                    CancelAtPeriodEnd = true,
                    Items = new List<SubscriptionItemOptions>
                                {
                                    new SubscriptionItemOptions
                                    {
                                        Price = priceID, 
                                    }
                                },
                    TrialEnd = DateTime.Now.AddDays(Convert.ToInt64(adddays))
                };
                var service = new SubscriptionService();
                Subscription subscription = await service.CreateAsync(options);
                retval.subscriptionserviceId = subscription.Id;
                retval.SubscriptionsLatestInvoiceId = subscription.LatestInvoiceId;
            }
            catch (Exception ex)
            {
                retval = new SubscriptionscustomerResponse();
            }
            return retval;
        }
        /// <summary>
        /// Creates the default free package for a company, backed by a Stripe trial subscription.
        /// An empty UserPackage (no _id) comes back whenever any lookup fails, the company already
        /// has an active package, Stripe does not return both ids, or an exception occurs.
        /// </summary>
        public async Task<UserPackage> CreateFreeUserPackageAndStripe(string UserCompanyId, string StripeCustomerID,bool IsWeb,string currencyID)
        {
            UserPackage retval = new UserPackage();
            try
            {
               
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // Takes the first non-deleted default package for the requested platform; if
                    // several are flagged default, the one returned depends on the query's natural
                    // order.
                    SystemPackage systemPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x.IsWeb == IsWeb && x.IsDefault == true).FirstOrDefault();
                    if (systemPackageDetail != null)
                    {
                        SystemPackagePrice packagePriceDetail = new SystemPackagePrice();
                        // With a currency the price must match it; without one, any non-deleted
                        // price of the package is taken, so the chosen currency is whatever the
                        // query returns first.
                        if (!string.IsNullOrEmpty(currencyID))
                        {
                            packagePriceDetail = _systemPackagePrice.Find(x => x.IsDeleted == false && x.SystemPackageID == systemPackageDetail._id && x.CurrencyID == currencyID).FirstOrDefault();
                        }
                        else
                        {
                            packagePriceDetail = _systemPackagePrice.Find(x => x.IsDeleted == false && x.SystemPackageID == systemPackageDetail._id).FirstOrDefault();
                        }
                        // A price without an _id is treated as missing, and the method falls
                        // through and returns the still-empty retval.
                        if (packagePriceDetail != null && !string.IsNullOrEmpty(packagePriceDetail._id))
                        {
                            // Guards against a second free package: any non-deleted, active,
                            // unlocked package for the same company and platform stops creation,
                            // and the empty retval is returned.
                            var Packagedetail = Builders<UserPackage>.Filter.Where(x => x.IsDeleted == false && x.IsWeb == IsWeb && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == UserCompanyId);
                            UserPackage ppt = _userPackage.Find(Packagedetail).FirstOrDefault();
                            if (ppt == null)
                            {
                                string adddays = Configuration.GetSection("Stripe").GetSection("AddDays").Value;
                                // Read here so the package end date below uses the same month
                                // count as the Stripe trial created in TrialPeriodsSubscriptions.
                                string addmonth = Configuration.GetSection("Stripe").GetSection("AddMonth").Value;
                                SubscriptionscustomerResponse ggw = await TrialPeriodsSubscriptions(StripeCustomerID, packagePriceDetail.PriceID);
                                SubscriptionscustomerResponse ggw1 = ggw;
                                // Both ids must be present; TrialPeriodsSubscriptions returns null
                                // ids on failure, so nothing is written to MongoDB if Stripe
                                // failed.
                                if (!string.IsNullOrEmpty( ggw1.subscriptionserviceId) && !string.IsNullOrEmpty(ggw1.SubscriptionsLatestInvoiceId))
                                {
                                    UserPackagePayment UserPackagePaymentmodel = new UserPackagePayment();
                                    UserPackagePaymentmodel.SystemPackageID =systemPackageDetail._id;
                                    UserPackagePaymentmodel.UserID = UserCompanyId;

                                    // The payment is recorded as done even though the trial is
                                    // free; the package's Price below is 0.
                                    UserPackagePaymentmodel.IsPaymentDone = true;
                                    UserPackagePaymentmodel.SubscriptionsID = ggw1.subscriptionserviceId;
                                    UserPackagePaymentmodel.SubscriptionsLatestInvoiceId = ggw1.SubscriptionsLatestInvoiceId;
                                    UserPackagePaymentmodel.CreatedBy = UserCompanyId;
                                    UserPackagePaymentmodel.UpdatedBy = UserCompanyId;
                                    UserPackagePaymentmodel.CreatedDate = DateTime.Now;
                                    UserPackagePaymentmodel.UpdatedDate = DateTime.Now;
                                    UserPackagePaymentmodel.IsDeleted = false;
                                    // This check relies on InsertOne having set _id on the object.
                                    // A failure after this insert leaves the payment record in
                                    // place while the caller still receives an empty package.
                                    _userPackagePayment.InsertOne(UserPackagePaymentmodel);
                                    if (!string.IsNullOrEmpty(UserPackagePaymentmodel._id))
                                    {
                                        var startdate = DateTime.Now;
                                        // Same formula as the Stripe trial end: yesterday's
                                        // midnight plus AddMonth months. Because DateTime.Now is
                                        // read again, the two values match unless the day changes
                                        // between the calls.
                                        var enddate =startdate.Date.AddDays(-1).AddMonths(Convert.ToInt32(addmonth));
                                        retval.SystemPackageId = systemPackageDetail._id;
                                        retval.SystemPackagePriceId = packagePriceDetail._id;
                                        retval.UserCompanyID = UserCompanyId;
                                        retval.StartDate = startdate;
                                        retval.EndDate = enddate;
                                        retval.StripeSubscriptionId = ggw1.subscriptionserviceId;
                                        retval.IsActive = true;
                                        retval.IsLocked = false;
                                        retval.IsMonthly = true;
                                        retval.Price = 0;
                                        retval.MonthCount = 0;
                                        // The package starts as paid and active with auto-renewal
                                        // off. The insert below fills retval._id, and that id
                                        // becomes the notification's TargetID.
                                        retval.PaymentStatus = "Paid";
                                        retval.Subscriptionstatus = "active";
                                        retval.IsDeleted = false;
                                        retval.CreatedBy = UserCompanyId;
                                        retval.UpdatedBy = UserCompanyId;
                                        retval.CreatedDate = System.DateTime.Now;
                                        retval.UpdatedDate = System.DateTime.Now;
                                        retval.Isautorenewal = false;
                                        retval.IsWeb = IsWeb;
                                        retval.UserPackagePaymentID = UserPackagePaymentmodel._id;

                                        _userPackage.InsertOne(retval);

                                        // Isautorenewal was set to false just above, so the
                                        // notification is written whenever the package insert
                                        // produced an _id.
                                        if (retval!=null&&!string.IsNullOrEmpty(retval._id)&&retval.Isautorenewal==false)
                                        {
                                            // The expiry notice is dated the day after EndDate.
                                            // Example: EndDate at midnight on the 9th gives
                                            // midnight on the 10th.
                                            DateTime EndDate1 = retval.EndDate.AddDays(1);
                                            DateTimeOffset EndDate1_offset = new DateTimeOffset(EndDate1);
                                            // Keeps only the calendar day of EndDate1 and marks it
                                            // as UTC midnight, dropping any time of day and the
                                            // local-time meaning.
                                            DateTime EndDate1_specificKind = new DateTime(EndDate1_offset.Year, EndDate1_offset.Month, EndDate1_offset.Day);
                                            EndDate1_specificKind = DateTime.SpecifyKind(EndDate1_specificKind, DateTimeKind.Utc);
                                            TimeZoneInfo EndDate1_clientTimeZone = TimeZoneInfo.Local;
                                            
                                               // Converts that UTC midnight into the server's local
                                               // zone. Example: in a UTC+05:30 zone, midnight UTC
                                               // on the 10th becomes 05:30 on the 10th with a
                                               // +05:30 offset, and that value is stored as
                                               // NotificationServerDateTime.
                                               DateTimeOffset EndDate1_local = TimeZoneInfo.ConvertTime(EndDate1_specificKind, EndDate1_clientTimeZone);
                                            EndDate1_offset = EndDate1_local;
                                            Notification p = new Notification();
                                            p.UserCompanyID = retval.UserCompanyID;
                                            p.Title = "User Package Expired";
                                            p.Description = "Your Scan To Tell subscription " + systemPackageDetail.PackageName + " is expired.";
                                            p.NotificationExpiryDate = retval.EndDate;
                                            // NotificationDate and NotificationSentDate keep the
                                            // local-midnight value, while
                                            // NotificationServerDateTime holds the converted
                                            // offset value. IsSent stays false, so the notice
                                            // waits to be delivered.
                                            p.NotificationDate = EndDate1;
                                            p.NotificationSentDate = EndDate1;
                                            p.TargetID = retval._id;
                                            p.TargetType = "USER_PACKAGE";
                                            p.IsDeleted = false;
                                            p.CreatedBy = retval.UserCompanyID;
                                            p.UpdatedBy = retval.UserCompanyID;
                                            p.CreatedDate = System.DateTime.Now;
                                            p.UpdatedDate = System.DateTime.Now;
                                            p.IsRead = false;
                                            p.IsSent = false;
                                            p.NotificationServerDateTime = EndDate1_offset;
                                            _notification.InsertOne(p);
                                        }
                                    }
                                }
                            }
                        }
                        
                    }
                    else
                    {
                        // Reached when no default system package exists; it replaces retval with
                        // another empty package, giving the same result as the other failure
                        // paths.
                        retval = new UserPackage();
                    }


                }
                else
                {
                    retval = new UserPackage();
                }
            }
            catch (Exception ex)
            {
                retval = new UserPackage();
            }
           
            return retval;
        }
        /// <summary>
        /// Mobile counterpart of CreateFreeUserPackageAndStripe: it has no currency filter, takes
        /// the trial length in days from AddDaysMobile, and writes no expiry notification. It
        /// returns an empty package on the same failure conditions.
        /// </summary>
        public async Task<UserPackage> MobileAppCreateFreeUserPackageAndStripe(string UserCompanyId, string StripeCustomerID, bool IsWeb)
        {
            UserPackage retval = new UserPackage();
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    SystemPackage systemPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x.IsWeb == IsWeb && x.IsDefault == true).FirstOrDefault();
                    if (systemPackageDetail != null)
                    {
                        // Takes the first non-deleted price of the default package, whatever its
                        // currency.
                        SystemPackagePrice packagePriceDetail = _systemPackagePrice.Find(x => x.IsDeleted == false && x.SystemPackageID == systemPackageDetail._id).FirstOrDefault();
                        if (packagePriceDetail != null && !string.IsNullOrEmpty(packagePriceDetail._id))
                        {
                            // Same guard as the web flow: an existing active, unlocked,
                            // non-deleted package for this company and platform stops creation.
                            var Packagedetail = Builders<UserPackage>.Filter.Where(x => x.IsDeleted == false && x.IsWeb == IsWeb && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == UserCompanyId);
                            UserPackage ppt = _userPackage.Find(Packagedetail).FirstOrDefault();
                            if (ppt == null)
                            {
                                string adddays = Configuration.GetSection("Stripe").GetSection("AddDaysMobile").Value;
                                // On failure the response has null ids and the check below skips
                                // all writes.
                                SubscriptionscustomerResponse ggw =await MobileAppTrialPeriodsSubscriptions(StripeCustomerID, packagePriceDetail.PriceID);
                                SubscriptionscustomerResponse ggw1 = ggw;
                                if (!string.IsNullOrEmpty(ggw1.subscriptionserviceId) && !string.IsNullOrEmpty(ggw1.SubscriptionsLatestInvoiceId))
                                {
                                    UserPackagePayment UserPackagePaymentmodel = new UserPackagePayment();
                                    UserPackagePaymentmodel.SystemPackageID = systemPackageDetail._id;
                                    UserPackagePaymentmodel.UserID = UserCompanyId;

                                    UserPackagePaymentmodel.IsPaymentDone = true;
                                    UserPackagePaymentmodel.SubscriptionsID = ggw1.subscriptionserviceId;
                                    UserPackagePaymentmodel.SubscriptionsLatestInvoiceId = ggw1.SubscriptionsLatestInvoiceId;
                                    UserPackagePaymentmodel.CreatedBy = UserCompanyId;
                                    UserPackagePaymentmodel.UpdatedBy = UserCompanyId;
                                    UserPackagePaymentmodel.CreatedDate = DateTime.Now;
                                    UserPackagePaymentmodel.UpdatedDate = DateTime.Now;
                                    UserPackagePaymentmodel.IsDeleted = false;
                                    _userPackagePayment.InsertOne(UserPackagePaymentmodel);
                                    // Relies on InsertOne filling _id. If a later step throws, the
                                    // payment record stays and the caller gets an empty package.
                                    if (!string.IsNullOrEmpty(UserPackagePaymentmodel._id))
                                    {
                                        var startdate = DateTime.Now;
                                        // Matches the Stripe trial end, which is also DateTime.Now
                                        // plus AddDaysMobile days. Both keep the time of day, and
                                        // they are read at slightly different moments.
                                        var enddate = startdate.AddDays(Convert.ToInt64(adddays));
                                        retval.SystemPackageId = systemPackageDetail._id;
                                        retval.SystemPackagePriceId = packagePriceDetail._id;
                                        retval.UserCompanyID = UserCompanyId;
                                        retval.StartDate = startdate;
                                        retval.EndDate = enddate;
                                        retval.StripeSubscriptionId = ggw1.subscriptionserviceId;
                                        retval.IsActive = true;
                                        retval.IsLocked = false;
                                        retval.IsMonthly = true;
                                        retval.Price = 0;
                                        retval.MonthCount = 0;
                                        retval.PaymentStatus = "Paid";
                                        retval.Subscriptionstatus = "active";
                                        retval.IsDeleted = false;
                                        retval.CreatedBy = UserCompanyId;
                                        retval.UpdatedBy = UserCompanyId;
                                        retval.CreatedDate = System.DateTime.Now;
                                        retval.UpdatedDate = System.DateTime.Now;
                                        retval.Isautorenewal = false;
                                        retval.IsWeb = IsWeb;
                                        retval.UserPackagePaymentID = UserPackagePaymentmodel._id;

                                        _userPackage.InsertOne(retval);
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        retval = new UserPackage();
                    }


                }
                else
                {
                    retval = new UserPackage();
                }
            }
            catch (Exception ex)
            {
                retval = new UserPackage();
            }

            return retval;
        }

        /// <summary>
        /// Creates a 14-day web package with no Stripe subscription and no price id. It uses the
        /// same default-package lookup and the same duplicate guard as the Stripe flows, and
        /// returns an empty package when either check stops it or an exception occurs.
        /// </summary>
        public UserPackage CreateFreeUserPackage(string UserCompanyId)
        {
            UserPackage retval = new UserPackage();
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var Details = Builders<SystemPackage>.Filter
                                    .Where(x => x.IsDeleted == false && x.IsWeb == true && x.IsDefault == true);
                    SystemPackage systemPackageDetail = _systemPackage.Find(Details).FirstOrDefault();
                    if (systemPackageDetail != null)
                    {
                        var Packagedetail = Builders<UserPackage>.Filter.Where(x => x.IsDeleted == false && x.IsWeb == true && x.IsLocked == false && x.IsActive == true && x.UserCompanyID== UserCompanyId);

                        UserPackage ppt = _userPackage.Find(Packagedetail).FirstOrDefault();
                        // If the company already has an active unlocked web package, nothing is
                        // inserted and the untouched empty retval is returned.
                        if (ppt == null)
                        {
                            DateTime startdate = DateTime.Now;
                            // The end keeps the start's time of day. Example: a start at 09:00
                            // gives an end at 09:00 fourteen days later.
                            DateTime enddate = startdate.AddDays(14);
                            retval.SystemPackageId = systemPackageDetail._id;
                            retval.UserCompanyID = UserCompanyId;
                            retval.StartDate = startdate;
                            retval.EndDate = enddate;
                            // The empty string marks the absence of a Stripe subscription;
                            // Subscriptionstatus and SystemPackagePriceId are left unset.
                            retval.StripeSubscriptionId = "";
                            retval.IsActive = true;
                            retval.IsLocked = false;
                            retval.IsMonthly = true;
                            retval.Price = 0;
                            retval.MonthCount = 0;
                            retval.PaymentStatus = "Paid";
                            retval.IsDeleted = false;
                            retval.CreatedBy = UserCompanyId;
                            retval.UpdatedBy = UserCompanyId;
                            retval.CreatedDate = System.DateTime.Now;
                            retval.UpdatedDate = System.DateTime.Now;
                            retval.IsWeb = true;
                            _userPackage.InsertOne(retval);
                        }
                    }

                }
                else
                {
                    retval = new UserPackage();
                }
            }
            catch (Exception ex)
            {
                retval = new UserPackage();
            }
            return retval;
        }
        /// <summary>
        /// Creates a Stripe payment method from raw card details and returns its id, or an empty
        /// string on any failure.
        /// </summary>
        public  async Task<string> CreatePaymentMethods(string type, string number, long? exp_month, long? exp_year, string cvc)
        {
            string retval = "";
            try
            {
                string pkk = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string skk = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;

                // The publishable key is set as the process-wide ApiKey here, and it stays in
                // effect for other Stripe calls until another method in this class sets the secret
                // key again.
                StripeConfiguration.ApiKey = pkk;
                var options = new TokenCreateOptions
                {
                    Card = new TokenCardOptions
                    {
                        Number = number,
                        ExpMonth = exp_month.ToString(),
                        ExpYear = exp_year.ToString(),
                        Cvc = cvc,
                    },
                };
                var service = new TokenService();
                // Creates a card token first; if this call throws, no payment method is created
                // and the method returns an empty string.
                Stripe.Token token = service.Create(options);
                string tokenId = token.Id;


                var _customerOptions = new PaymentMethodCreateOptions()
                {

                    Type = type, //"card"
                    Card = new PaymentMethodCardOptions
                    {
                        Number = number,
                        ExpMonth = exp_month,
                        ExpYear = exp_year,
                        Cvc = cvc,
                    }
                };
                var _customerService = new PaymentMethodService();
                // The variable is named customer, but it holds the created PaymentMethod, and its
                // Id is what gets returned.
                var customer = await _customerService.CreateAsync(_customerOptions);
                retval = customer.Id;
            }
            catch (Exception ex)
            {
                retval = "";
            }
            return retval;
        }
        /// <summary>
        /// Creates a Stripe customer and returns its id, or an empty string when Stripe rejects the
        /// call or throws.
        /// </summary>
        public async Task<string> CreatStripeUser(string Email, string name)
        {
            string retval = "";
            try
            {
                // A null or empty name falls back to the email, so the customer Description is
                // never blank when an email is given.
                if (string.IsNullOrEmpty( name))
                {
                    name = Email;
                }
                string pkk = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string skk = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                StripeConfiguration.ApiKey = skk;
                var options = new CustomerService();
                var customer = await options.CreateAsync(new CustomerCreateOptions
                {
                    Email = Email,
                    Description = name,
                });
                retval = customer.Id;
            }
            catch (Exception ex)
            {
                retval = "";
            }
            return retval;
        }

        /// <summary>
        /// Detaches a payment method from whatever customer it belongs to. On success it echoes
        /// back the id it was given, and on failure it returns an empty string.
        /// </summary>
        public async Task<string> PaymentMethodsCustomerDetach(string paymentmethodsID)
        {
            string retval = "";
            try
            {
                string pkk = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string skk = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                StripeConfiguration.ApiKey = skk;
                var service = new Stripe.PaymentMethodService();
                await service.DetachAsync(paymentmethodsID);
                retval = paymentmethodsID;
                
            }
            catch (Exception ex)
            {
                retval = "";
            }
            return retval;
        }
        /// <summary>
        /// Makes the customer's first saved card the default for invoices. It returns "true" on
        /// success, "false" on an exception, and an empty string when the customer has no card.
        /// </summary>
        public async Task<string> ChangeDefaultPayment(string customerId)
        {
            string retval = "";
            try
            {
                string pkk = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string skk = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;

                StripeConfiguration.ApiKey = skk;
                
                var customerService = new CustomerService();
                var paymentMethodService = new PaymentMethodService();
                // Auto-paging is lazy; FirstOrDefault below consumes only the first item, so at
                // most the first page is fetched.
                var savedPaymentMethods = paymentMethodService.ListAutoPaging(new PaymentMethodListOptions
                {
                    Customer = customerId,
                    Type = "card"
                });

                // Which card counts as first follows the order in which Stripe lists the
                // customer's cards.
                var firstMethod = savedPaymentMethods.FirstOrDefault();
                if (firstMethod != null)
                {
                    var options = new CustomerUpdateOptions()
                    {
                        InvoiceSettings = new CustomerInvoiceSettingsOptions
                        {
                            DefaultPaymentMethod = firstMethod.Id
                        }
                    };

                    // Only the invoice-settings default changes; the response is not inspected,
                    // and reaching this point means success.
                    var response = await customerService.UpdateAsync(customerId, options);
                    retval = "true";
                }

                
            }
            catch (Exception ex)
            {
                retval = "false";
            }
            return retval;
        }
        /// <summary>
        /// Cancels a Stripe subscription immediately. It returns true when the call completes and
        /// false on any exception, including an unknown or already canceled id.
        /// </summary>
        public async Task <bool> StripeSubscriptionsCancel(string SubscriptionsID)
        {
            bool retval = false;
            try
            {

                string pkk = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string skk = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;

                StripeConfiguration.ApiKey = skk;
                var service = new Stripe.SubscriptionService();
                var subscription = await service.CancelAsync(SubscriptionsID);
                retval = true;
            }
            catch (Exception ex)
            {
                retval = false;
            }
            return retval;
        }
    }

}
