/*
 * Runs end-to-end tests against the API hosted by the shared ApiFactory. They cover SMTP accounts
 * and mail templates, contact-and-help and QR code or PDF mails, the sent-mail log, email chat
 * rooms between scanners and companies, the notification inbox, push sends and alarm reminders.
 * Each test makes its own companies, users and products through the public routes and tags its
 * data with a fresh Marker, so searches over shared mailboxes, logs and push lists match only its
 * own records. Delivered mail is read back by polling with Mails, pushes with Pushes, and some
 * state is read straight from the factory's MongoDB database. Calls that need an empty
 * userCompanyID header go through AsSystem.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using MongoDB.Bson;
using MongoDB.Driver;

namespace IXVATO.API.Tests
{
    /// <summary>
    /// Mail (SMTP settings, templates, contact and help, QR code and PDF mails, the sent-mail log),
    /// email chat, the notification inbox, push notifications and reminders. Mail is checked where it
    /// arrives (the maildev stand-in's REST API), pushes where the FCM stand-in kept them.
    /// </summary>
    public class MailChatNotificationTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// The one host shared by every test of this class through the xUnit class fixture. It
        /// supplies tokens, authenticated clients, the in-process test server and the database
        /// handle that the helpers below use.
        /// </summary>
        private readonly ApiFactory factory;
        // Where the controller stages mail attachments: its web root and "\\FilesUpload\\", as it writes it.
        private string Uploads => factory.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>().WebRootPath + "\\FilesUpload\\";
        /// <summary>
        /// xUnit passes in the single ApiFactory instance it keeps for the whole class, so data
        /// made by one test stays visible to the next.
        /// </summary>
        public MailChatNotificationTests(ApiFactory factory) => this.factory = factory;

        /// <summary>
        /// One static client for the mail and push listing endpoints, which live outside the test
        /// server. Reusing a single HttpClient for every poll avoids opening a new connection pool
        /// on each call.
        /// </summary>
        private static readonly HttpClient standIns = new HttpClient();
        /// <summary>
        /// Returns "m" followed by the 32 hex digits of a new Guid, so each call gives a fresh
        /// 33-character token. Tests embed it in addresses, bodies, names and ids so that filters
        /// over shared data pick out only their own records.
        /// </summary>
        private static string Marker() => "m" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// GetProperty throws KeyNotFoundException when the name is absent, so a missing field
        /// fails the test at once instead of yielding null.
        /// </summary>
        private static string Str(JsonElement e, string name) => e.GetProperty(name).GetString();

        /// <summary>The mails that reached the SMTP stand-in and carry the marker, waiting a little for them.</summary>
        private static async Task<List<JsonElement>> Mails(string marker, int expected = 1)
        {
            // Starts empty, so with expected set to 0 the loop never runs and an empty list comes
            // back without any request.
            List<JsonElement> found = new();
            // Polls at most 25 times and stops as soon as at least expected mails match. With 24
            // pauses of 200 ms, the wait tops out near 4.8 seconds plus request time.
            for (int i = 0; i < 25 && found.Count < expected; i++)
            {
                // No pause before the first request, so mail that has already arrived is found
                // without delay.
                if (i > 0) await Task.Delay(200);
                // Fetches the whole mailbox each time, not only new mail, so the filter below
                // always sees every delivered message.
                var all = await standIns.GetFromJsonAsync<JsonElement>("http://127.0.0.1:1080/api/email");
                // Matches the marker anywhere in a mail's raw JSON (recipients, subject, HTML or
                // attachment names). The list is replaced on each pass, not appended to, so no
                // mail is counted twice.
                found = all.EnumerateArray().Where(m => m.GetRawText().Contains(marker)).ToList();
            }
            // May hold fewer than expected mails when the polling runs out. Callers check the
            // count themselves, for example with Assert.Single.
            return found;
        }

        /// <summary>
        /// A call with an empty userCompanyID header, the company id under which system mail is
        /// logged (curl -H "userCompanyID;"). HttpClient drops empty header values on the way into
        /// the test server, so the request is built on the server side.
        /// </summary>
        private async Task<string> AsSystem(string method, string pathAndQuery, object body = null)
        {
            // The bearer token is set by hand below because this request never passes through an
            // HttpClient.
            string token = await factory.Token();
            // Splits only at the first '?'. A path without a query yields one part, and any later
            // '?' stays inside parts[1].
            string[] parts = pathAndQuery.Split('?', 2);
            // TestServer.SendAsync runs the app pipeline on an HttpContext filled in by this
            // callback. This lets the empty header value reach the controller.
            var context = await factory.Server.SendAsync(c =>
            {
                c.Request.Method = method;
                // Request.Path must begin with '/', and callers pass relative paths such as
                // "api/EmailQueue".
                c.Request.Path = "/" + parts[0];
                // QueryString needs the leading '?' that Split removed.
                if (parts.Length > 1) c.Request.QueryString = new Microsoft.AspNetCore.Http.QueryString("?" + parts[1]);
                c.Request.Headers["Authorization"] = "Bearer " + token;
                // Assigned straight on the server-side header collection, so the key is present
                // with an empty value.
                c.Request.Headers["userCompanyID"] = "";
                // GET and DELETE calls pass no body, and then no content type is set either.
                if (body != null)
                {
                    c.Request.ContentType = "application/json";
                    // System.Text.Json with default options keeps the anonymous object's property
                    // names as written, such as _id and UserCompanyID.
                    c.Request.Body = new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(body));
                }
            });
            // Returns the raw body whatever the status code. Callers compare it with "true",
            // "false", an id or an empty string, or parse it as JSON.
            return await new StreamReader(context.Response.Body).ReadToEndAsync();
        }

        /// <summary>
        /// Lists every log entry kept under the empty company id. EnumerateArray throws if the
        /// route answers with anything but a JSON array.
        /// </summary>
        private async Task<List<JsonElement>> SystemLog() => JsonDocument.Parse(await AsSystem("GET", "api/EmailQueue")).RootElement.EnumerateArray().ToList();

        /// <summary>
        /// Lists the pushes recorded for one device token. Tests use a fresh marker as the token,
        /// so the list holds only their own sends.
        /// </summary>
        private static async Task<List<JsonElement>> Pushes(string token) =>
            (await standIns.GetFromJsonAsync<JsonElement>($"http://127.0.0.1:8082/fcm/messages?to={token}")).EnumerateArray().ToList();

        /// <summary>An app user as the app's sign-up makes one: trial package, and settings that allow pushes.</summary>
        private async Task<string> AppUser(string email, string fcmToken = null) =>
            Str(await (await (await factory.Client()).PostAsJsonAsync("api/UserCompany/APPAuthCreateUserCompany", new { Email = email, Name = "Sam", Auth0ID = "auth0|" + email, FCMToken = fcmToken })).Content.ReadFromJsonAsync<JsonElement>(), "_id");

        /// <summary>
        /// A web company as signing up makes it, named Acme Shop on its profile, and a client acting for it.
        /// The trial gives no chat users, so it buys for cash a plan with two, made by the catalogue route.
        /// </summary>
        private async Task<(string, HttpClient)> Shop(string email)
        {
            // RegisterCompany returns the new company's id. The email must be new on each call, so
            // callers build it from a marker.
            string company = await factory.RegisterCompany(email);
            // web acts for the new company. admin, made without a company, creates the plan in the
            // system package catalogue.
            HttpClient web = await factory.Client(company), admin = await factory.Client();
            // Sets the profile name to Acme and the last name to Shop. The chat export later
            // prints these together as the recipient "Acme Shop".
            Assert.Equal("Success", Str(await (await web.PutAsJsonAsync($"api/UserCompany/Update?id={company}", new { Email = email, Name = "Acme", LastName = "Shop" })).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // A monthly web plan with chat switched on and two chat users, priced 9 in a single
            // currency. The marker in its name keeps each test's plan separate.
            string plan = Str(await (await admin.PostAsJsonAsync("api/SystemPackage/CreateNewPackage", new { CategoryId = "plans", PackageName = "Chat " + Marker(), IsWeb = true, IsMonthly = true,
                IsChatEnabled = true, NoOfChatUser = 2, PackagePriceList = new[] { new { CurrencyID = "65c100000000000000000001", Price = 9m } } })).Content.ReadFromJsonAsync<JsonElement>(), "_id");
            // Takes the value of the first entry in the plan's currency list, which
            // CreateCashPayment expects as SystemPackagePriceId. The plan has one price, so that
            // entry is its price.
            string price = Str((await admin.GetFromJsonAsync<JsonElement>($"api/SystemPackage/GetPackageDetailWithCurrencyList?systemPackageId={plan}")).GetProperty("currencyList")[0], "value");
            // The cash purchase must succeed before any chat route is used. A failure here stops
            // the test before the chat steps run.
            Assert.Equal("Success", Str(await (await web.PostAsJsonAsync("api/UserPackage/CreateCashPayment", new { UserCompanyID = company, SystemPackageId = plan, SystemPackagePriceId = price, IsWeb = true, IsCash = true })).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            return (company, web);
        }

        /// <summary>A product of the company's catalog (web) or an item of the user's wallet (app), made by its route.</summary>
        private static async Task<string> Product(HttpClient client, string name, string walletOf = null) =>
            Str(await (await client.PostAsJsonAsync(walletOf == null ? "api/ArticleProduct/Create" : "api/ArticleProduct/AppCreate",
                new { UserCompanyID = walletOf, ArticleName = name, IsProduct = true })).Content.ReadFromJsonAsync<JsonElement>(), "_id");

        // ---- SMTP settings ------------------------------------------------------------------

        [Fact]
        public async Task SmtpSettings()
        {
            // A client without a company, used for system-wide settings.
            HttpClient client = await factory.Client();
            var shipped = await client.GetFromJsonAsync<JsonElement>("api/EmailSMTP/SMTPDetail");
            // The account that ships with the app points at the local SMTP catcher on port 1025,
            // through which every test's mail is delivered.
            Assert.Equal("127.0.0.1", Str(shipped, "hostname"));
            Assert.Equal(1025, shipped.GetProperty("port").GetInt32());

            // A second account on the same server, so that mail of the other tests still goes out.
            var created = await (await client.PostAsJsonAsync("api/EmailSMTP/Create", new { Hostname = "127.0.0.1", Port = 1025, Username = "second", FromEmail = "second@ixvato.local", CreatedBy = "test" })).Content.ReadFromJsonAsync<JsonElement>();
            string id = Str(created, "_id");
            Assert.Equal("Success", Str(created, "responseType"));

            // A successful update answers with the id as plain text, so the body is compared as a
            // string and not parsed as JSON.
            Assert.Equal(id, await (await client.PutAsJsonAsync($"api/EmailSMTP/Update?id={id}", new { _id = id, Hostname = "127.0.0.1", Port = 1025, Username = "second", FromEmail = "changed@ixvato.local" })).Content.ReadAsStringAsync());
            // The route names the new account, but the body's _id is the shipped one. The reply is
            // "Data is Not Found.", and the listing below shows neither account was changed by it.
            var mismatch = await (await client.PutAsJsonAsync($"api/EmailSMTP/Update?id={id}", new { _id = shipped.GetProperty("_id").GetString(), FromEmail = "x@ixvato.local" })).Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal("Data is Not Found.", Str(mismatch, "message"));
            var list = await client.GetFromJsonAsync<JsonElement>("api/EmailSMTP");
            // The new account still has the sender set by the earlier, matching update.
            Assert.Equal("changed@ixvato.local", Str(list.EnumerateArray().Single(s => Str(s, "_id") == id), "fromEmail"));
            // The shipped account keeps its own sender, so mail from the other tests still goes
            // out through it.
            Assert.Contains(list.EnumerateArray(), s => Str(s, "fromEmail") == "noreply@ixvato.local");

            // Delete answers true or false as plain text. A second delete of the same id finds
            // nothing and answers false.
            Assert.Equal("true", await (await client.DeleteAsync($"api/EmailSMTP/Delete?id={id}")).Content.ReadAsStringAsync());
            Assert.Equal("false", await (await client.DeleteAsync($"api/EmailSMTP/Delete?id={id}")).Content.ReadAsStringAsync());
            Assert.DoesNotContain((await client.GetFromJsonAsync<JsonElement>("api/EmailSMTP")).EnumerateArray(), s => Str(s, "_id") == id);
        }

        // ---- Email templates ----------------------------------------------------------------

        /// <summary>Every template the code looks up ships, with the placeholders its caller fills in.</summary>
        private static readonly Dictionary<string, string[]> placeholders = new()
        {
            ["ContactHelp"] = new[] { "sender_name", "sender_email", "_subject", "body_text" },
            ["PdfFileSend"] = new string[0],
            ["Emailchat"] = new[] { "_username_", "_useremail_", "_body_text_", "_ProductName_" },
            ["Inquiryresponsechat"] = new[] { "_username_", "_ProductName_", "_body_text_" },
            ["ForgetPassword"] = new[] { "{OTP}" },
            ["PasswordUpdate"] = new string[0],
            ["Abusereport"] = new[] { "report_Date", "sender_link", "type_of_abuse", "country_city" },
            ["FreePackageWeb"] = new string[0],
            ["FreePackageMobile"] = new string[0],
            ["PackageUpgrade"] = new string[0],
            ["PackageUserCancel"] = new string[0],
            ["Invoicepdf"] = new[] { "User_name", "UserStreet", "User_City", "User_State", "User_Country", "User_Email", "User_Package", "Cash", "_Price_", "Currency", "Payment_Date", "IsWeb", "Is_Monthly", "UserPackageID", "TotalPrice" },
            ["CustomePackageWeb"] = new[] { "{Link}" },
            ["CustomePackageMobile"] = new[] { "{Link}" },
        };

        /// <summary>
        /// Checks every shipped template in placeholders against the listing, then lookups by
        /// identifier and by id, then creating and updating a new template.
        /// </summary>
        [Fact]
        public async Task EmailTemplates()
        {
            HttpClient client = await factory.Client();
            // Reads the whole template list once. Every identifier is then looked up in this one
            // copy.
            var list = (await client.GetFromJsonAsync<JsonElement>("api/EmailHtmlTemplate")).EnumerateArray().ToList();
            // Each dictionary entry is deconstructed into identifier and names. Single throws if
            // an identifier is missing or appears twice, so this also checks that identifiers are
            // unique.
            foreach (var (identifier, names) in placeholders)
            {
                string body = Str(list.Single(t => Str(t, "identifier") == identifier), "body");
                // Entries with an empty array, such as PdfFileSend, pass Assert.All without any
                // check, so for them only the template's presence is tested.
                Assert.All(names, n => Assert.Contains(n, body));
            }

            // Found by identifier whatever its case, and by id.
            var contact = await client.GetFromJsonAsync<JsonElement>("api/EmailHtmlTemplate/EmailTemplateDetailByIdentifier?identifier=contacthelp");
            // The lower-case query returns the stored, mixed-case identifier.
            Assert.Equal("ContactHelp", Str(contact, "identifier"));
            Assert.Equal("ContactHelp", Str(await client.GetFromJsonAsync<JsonElement>($"api/EmailHtmlTemplate/EmailTemplateDetailById?id={Str(contact, "_id")}"), "identifier"));
            // With no identifier in the query the route answers 404, not an empty body.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/EmailHtmlTemplate/EmailTemplateDetailByIdentifier")).StatusCode);

            // A marker as identifier keeps the new template apart from the shipped ones and from
            // those of earlier runs.
            string identifierNew = Marker();
            var created = await (await client.PostAsJsonAsync("api/EmailHtmlTemplate/Create", new { Identifier = identifierNew, Subject = "News", Body = "<p>news</p>" })).Content.ReadFromJsonAsync<JsonElement>();
            string id = Str(created, "_id");
            // As with SMTP accounts, a successful update returns the id as plain text.
            Assert.Equal(id, await (await client.PutAsJsonAsync($"api/EmailHtmlTemplate/Update?id={id}", new { _id = id, Identifier = identifierNew, Subject = "News of the month", Body = "<p>news</p>" })).Content.ReadAsStringAsync());
            // Reading back by identifier proves the new subject was stored.
            Assert.Equal("News of the month", Str(await client.GetFromJsonAsync<JsonElement>($"api/EmailHtmlTemplate/EmailTemplateDetailByIdentifier?identifier={identifierNew}"), "subject"));
        }

        // ---- Contact and help, the sent-mail log ------------------------------------------

        private static object ContactMail(string company, string marker, params object[] attachments) => new
        {
            UserCompanyID = company, Name = "Sam", Email = "sam@example.com", Subject = "Scanning", Body = "How do I scan? " + marker,
            TargetID = marker, TargerType = "EmailQueueFile", AttachFileList = attachments,
        };

        /// <summary>
        /// Sends a contact request with two base64 attachments, then checks the mail, the stored
        /// upload, its file on disk, the log entry and the separate send route.
        /// </summary>
        [Fact]
        public async Task ContactAndHelpIsMailedWithItsAttachmentsSaved()
        {
            // The marker goes into both TargetID and the body, so the stored upload, the delivered
            // mail and the log entry can each be found by it.
            string marker = Marker(), company = await factory.RegisterCompany($"{Marker()}@acme.example");
            HttpClient client = await factory.Client(company);
            // The second attachment has no extension: the code skips it.
            var response = await (await client.PostAsJsonAsync("api/EmailQueue/Create", ContactMail(company, marker,
                new { data = Convert.ToBase64String(Encoding.UTF8.GetBytes("my notes")), path = "notes.txt" },
                new { data = Convert.ToBase64String(Encoding.UTF8.GetBytes("no extension")), path = "README" }))).Content.ReadFromJsonAsync<JsonElement>();
            // The request as a whole succeeds even though one attachment is dropped.
            Assert.Equal("Success", Str(response, "responseType"));

            // Exactly one delivered mail carries the marker. A duplicate send would fail
            // Assert.Single.
            var mail = Assert.Single(await Mails(marker));
            // The request is delivered to the help address, not to the sender's own address.
            Assert.Equal("help@ixvato.local", Str(mail.GetProperty("to")[0], "address"));
            Assert.Equal("Contact and help request", Str(mail, "subject"));
            // The sender's name and address appear HTML-escaped in the body, with the angle
            // brackets written as &lt; and &gt;.
            Assert.Contains("From: Sam &lt;sam@example.com&gt;</p><p>About: Scanning</p><p>How do I scan? " + marker, Str(mail, "html"));
            // Only one attachment arrives. The extensionless one is skipped, and the one that
            // remains keeps its .txt ending.
            Assert.EndsWith(".txt", Str(Assert.Single(mail.GetProperty("attachments").EnumerateArray()), "filename"));

            // Saved attachments are listed by the TargetID and the TargerType value sent with the
            // mail.
            var files = await client.GetFromJsonAsync<JsonElement>($"api/FileUpload?targetID={marker}&FileType=EmailQueueFile");
            var file = Assert.Single(files.EnumerateArray());
            // The original name is kept as metadata, while the name on disk differs and is read
            // from fileName.
            Assert.Equal("notes.txt", Str(file, "originalFileName"));
            Assert.Equal(company, Str(file, "userCompanyID"));
            // Reading the staged file from the uploads folder shows that the base64 data was
            // decoded and written as sent.
            Assert.Equal("my notes", File.ReadAllText(Path.Combine(Uploads, Str(file, "fileName"))));

            // The send is logged; the log of system mail is the one of the empty company id.
            var entry = (await SystemLog()).Single(e => Str(e, "body").Contains(marker));
            // The log keeps the recipient and the sender address of the SMTP account used.
            Assert.Equal("help@ixvato.local", Str(entry, "to"));
            Assert.Equal("noreply@ixvato.local", Str(entry, "from"));

            // The same mail sent by its own route.
            string second = Marker();
            // This route answers true as plain text and sends the same template without
            // attachments. A second marker keeps this mail apart from the first.
            Assert.Equal("true", await (await client.PostAsJsonAsync("api/EmailQueue/SendMailOfContactAndHelp", ContactMail(company, second))).Content.ReadAsStringAsync());
            Assert.Single(await Mails(second));
        }

        /// <summary>
        /// Renames the ContactHelp template for the length of the test and checks that a contact
        /// request then fails, delivers nothing and logs nothing.
        /// </summary>
        [Fact]
        public async Task ContactAndHelpWithoutItsTemplateSendsNothing()
        {
            HttpClient client = await factory.Client();
            // The template is read first so that its subject and body can be written back
            // unchanged afterwards.
            var template = await client.GetFromJsonAsync<JsonElement>("api/EmailHtmlTemplate/EmailTemplateDetailByIdentifier?identifier=ContactHelp");
            string id = Str(template, "_id"), marker = Marker();
            // The identifier is renamed rather than the template deleted. The id stays the same,
            // so one update in finally can restore it.
            await client.PutAsJsonAsync($"api/EmailHtmlTemplate/Update?id={id}", new { _id = id, Identifier = "ContactHelpOld", Subject = Str(template, "subject"), Body = Str(template, "body") });
            // finally restores the identifier even when an assertion fails, so later tests still
            // find the template.
            try
            {
                var response = await (await client.PostAsJsonAsync("api/EmailQueue/Create", ContactMail("c", marker))).Content.ReadFromJsonAsync<JsonElement>();
                // Any responseType other than Success counts as a refusal here.
                Assert.NotEqual("Success", Str(response, "responseType"));
                // Gives a mail that was wrongly sent time to arrive, because the poll below with
                // expected 0 returns at once without waiting.
                await Task.Delay(500);
                Assert.Empty(await Mails(marker, expected: 0));
                // Nothing reaches the log either, so a failed lookup leaves no trace in the
                // sent-mail log.
                Assert.DoesNotContain(await SystemLog(), e => Str(e, "body").Contains(marker));
            }
            finally
            {
                await client.PutAsJsonAsync($"api/EmailHtmlTemplate/Update?id={id}", new { _id = id, Identifier = "ContactHelp", Subject = Str(template, "subject"), Body = Str(template, "body") });
            }
        }

        /// <summary>
        /// Reads, updates and deletes one log entry under the empty company id, and checks that
        /// another company can neither see nor delete it.
        /// </summary>
        [Fact]
        public async Task SentMailLog()
        {
            // other is a second company, used to show that one company id's log entries are out of
            // reach of another.
            string marker = Marker(), other = await factory.RegisterCompany($"{Marker()}@other.example");
            // Sent with an empty UserCompanyID by a client without a company, so the entry lands
            // in the log of the empty company id.
            await (await factory.Client()).PostAsJsonAsync("api/EmailQueue/SendMailOfContactAndHelp", ContactMail("", marker));
            // Single also fails if the marker matched more than one entry.
            string id = Str((await SystemLog()).Single(e => Str(e, "body").Contains(marker)), "_id");

            // Reading by id goes through AsSystem, so the empty company id matches the entry's
            // owner.
            var entry = JsonDocument.Parse(await AsSystem("GET", $"api/EmailQueue/ById?id={id}")).RootElement;
            Assert.Equal("Contact and help request", Str(entry, "subject"));
            // Another company gets 204 No Content instead of the entry.
            Assert.Equal(HttpStatusCode.NoContent, (await (await factory.Client(other)).GetAsync($"api/EmailQueue/ById?id={id}")).StatusCode);
            // A client made without a company gets 404 from the listing, while the same listing
            // through AsSystem works.
            Assert.Equal(HttpStatusCode.NotFound, (await (await factory.Client()).GetAsync("api/EmailQueue")).StatusCode);

            // Update answers with the id as text. Subject and TryCount are overwritten, as the
            // read-back below shows.
            Assert.Equal(id, await AsSystem("PUT", $"api/EmailQueue/Update?id={id}", new { _id = id, UserCompanyID = "", To = "help@ixvato.local", Subject = "resent", TryCount = 2 }));
            entry = JsonDocument.Parse(await AsSystem("GET", $"api/EmailQueue/ById?id={id}")).RootElement;
            // tryCount reads back as 2, the value sent in the update.
            Assert.Equal(2, entry.GetProperty("tryCount").GetInt32());
            Assert.Equal("resent", Str(entry, "subject"));
            // Another company's id in the body finds nothing to change.
            Assert.Equal("", await AsSystem("PUT", $"api/EmailQueue/Update?id={id}", new { _id = id, UserCompanyID = other, Subject = "x" }));

            // A delete from another company answers false and leaves the entry in place. The
            // owner's delete answers true, and a repeat answers false.
            Assert.Equal("false", await (await (await factory.Client(other)).DeleteAsync($"api/EmailQueue/Delete?id={id}")).Content.ReadAsStringAsync());
            Assert.Equal("true", await AsSystem("DELETE", $"api/EmailQueue/Delete?id={id}"));
            Assert.Equal("false", await AsSystem("DELETE", $"api/EmailQueue/Delete?id={id}"));
            // The entry is gone from the system log after the owner's delete.
            Assert.DoesNotContain(await SystemLog(), e => Str(e, "_id") == id);
        }

        // ---- QR code or PDF by email ----------------------------------------------------------

        [Fact]
        public async Task QrCodeAndPdfAreMailedAsAttachments()
        {
            // Sends a QR code image to two recipients and a PDF to one, then checks the subject,
            // recipients, attachment types and cleanup, and finally a send with no recipients.
            HttpClient client = await factory.Client();
            string marker = Marker();
            // Converted from hex into bytes and sent base64-encoded behind a generic octet-stream
            // data-URL prefix.
            byte[] png = Convert.FromHexString("89504e470d0a1a0a0000000d49484452000000010000000108060000001f15c489");
            var image = await client.PostAsJsonAsync("api/EmailQueue/SendMailOfQrcodesend", new
            {
                Name = "qrcode.png", ToEmailList = new[] { $"a-{marker}@example.com", $"b-{marker}@example.com" },
                AttachFileList = new[] { new { data = "data:image/octet-stream;base64," + Convert.ToBase64String(png), path = "qrcode.png" } },
            });
            // The send route answers true as plain text.
            Assert.Equal("true", await image.Content.ReadAsStringAsync());
            // Both addresses carry the marker, and a single mail is found, so both recipients
            // share one message.
            var mail = Assert.Single(await Mails(marker));
            Assert.Equal("Your QR code", Str(mail, "subject"));
            // Both recipients sit in the to list of that one mail.
            Assert.Equal(2, mail.GetProperty("to").GetArrayLength());
            var attachment = Assert.Single(mail.GetProperty("attachments").EnumerateArray());
            // The mail's attachment type is image/png although the data URL said octet-stream, so
            // the type is not taken from the data-URL prefix.
            Assert.Equal("image/png", Str(attachment, "contentType"));
            // EndsWith rather than Equal, since the attachment's file name may carry a prefix in
            // front of the name sent.
            Assert.EndsWith("qrcode.png", Str(attachment, "filename"));

            // A second marker keeps the PDF mail apart from the image mail.
            string pdfMarker = Marker();
            // ispdf=true sends the attachment as a PDF, and the PDF data URL below carries a
            // minimal PDF text.
            var pdf = await client.PostAsJsonAsync("api/EmailQueue/SendMailOfQrcodesend?ispdf=true", new
            {
                Name = "codes.pdf", ToEmailList = new[] { $"{pdfMarker}@example.com" },
                AttachFileList = new[] { new { data = "data:application/pdf;base64," + Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n")), path = "codes.pdf" } },
            });
            Assert.Equal("true", await pdf.Content.ReadAsStringAsync());
            // The PDF mail arrives with a single attachment typed application/pdf.
            Assert.Equal("application/pdf", Str(Assert.Single(Assert.Single(await Mails(pdfMarker)).GetProperty("attachments").EnumerateArray()), "contentType"));
            // The files written for the mail are removed once it is sent.
            Assert.Empty(Directory.Exists(Uploads) ? Directory.GetFiles(Uploads, "*codes.pdf") : new string[0]);

            // With nobody to send to, nothing is sent and nothing is logged.
            var nobody = await client.PostAsJsonAsync("api/EmailQueue/SendMailOfQrcodesend", new { Name = "qrcode.png", ToEmailList = new string[0], AttachFileList = new object[0] });
            // With an empty recipient list the route answers false.
            Assert.Equal("false", await nobody.Content.ReadAsStringAsync());
        }

        // ---- Email chat ---------------------------------------------------------------------

        private static object EndUserMessage(string target, string targetType, string email, string text, bool copyToMe = false) =>
            new { TargetID = target, TargetType = targetType, FromUserEmail = email, FromUserName = "Sam Scanner", Description = text, ischatsendme = copyToMe };

        /// <summary>
        /// Follows scanners writing to a company about a product and a business card, then checks
        /// the copy mail, the rooms, the reply mail, the message list and the drop-down filters.
        /// </summary>
        [Fact]
        public async Task EmailChatBetweenScannerAndCompany()
        {
            // The scanner address embeds the marker, so Mails finds only mail sent to this
            // scanner.
            string marker = Marker(), scanner = $"{marker}@example.com";
            // Shop gives the company a plan with chat users, which the trial package lacks.
            var (company, web) = await Shop($"owner-{marker}@acme.example");
            // A product in the company's catalogue is the first chat target.
            string product = await Product(web, "Smart Ring 3.0");
            // A published personal QR code gives a second target, of type personal, for a second
            // room.
            string card = Str(await (await web.PostAsJsonAsync("api/QrCodeResourceController/Create", new { UserCompanyID = company, QrCodeType = "url", TargetType = "PersonalQrCode", Name = "Business card", Website = "http://acme.example", IsPublished = true })).Content.ReadFromJsonAsync<JsonElement>(), "_id");
            // A plain client from the factory is used for the end-user routes, in place of the
            // company's authenticated client.
            HttpClient app = factory.CreateClient();

            // copyToMe sets ischatsendme, which asks for a copy of the message to be mailed to the
            // sender.
            var first = await (await app.PostAsJsonAsync("api/emailChatMessage/CreateEmailChatMessageByEndUser", EndUserMessage(product, "product", scanner, "Does it fit size 9?", copyToMe: true))).Content.ReadFromJsonAsync<JsonElement>();
            Assert.True(first.GetProperty("issucces").GetBoolean());
            // Same sender and same product, so this message joins the first one's room.
            await app.PostAsJsonAsync("api/emailChatMessage/CreateEmailChatMessageByEndUser", EndUserMessage(product, "product", scanner, "And size 10?"));
            // This sender's address contains the scanner's address as a substring, so any mail to
            // it would also match Mails(scanner). The single copy found below therefore also shows
            // that this message sent no copy.
            await app.PostAsJsonAsync("api/emailChatMessage/CreateEmailChatMessageByEndUser", EndUserMessage(card, "personal", "olga-" + scanner, "Nice card"));
            // A target that does not exist opens no room.
            Assert.Equal(HttpStatusCode.NotFound, (await app.PostAsJsonAsync("api/emailChatMessage/CreateEmailChatMessageByEndUser", EndUserMessage(ObjectId.GenerateNewId().ToString(), "product", scanner, "?"))).StatusCode);

            // Only the message sent with ischatsendme comes back to the sender as a copy.
            var copy = Assert.Single(await Mails(scanner));
            // The copy mail has a fixed subject.
            Assert.Equal("Your message has been sent", Str(copy, "subject"));
            // The copy greets the sender by name and address and names the product by its
            // catalogue name.
            Assert.Contains($"Hello Sam Scanner ({scanner}),</p><p>this is a copy of your message about Smart Ring 3.0:</p><p>Does it fit size 9?", Str(copy, "html"));

            // Two rooms: the two messages about the product share one.
            var rooms = (await web.GetFromJsonAsync<JsonElement>("api/emailChatMessage/WebemailChatUserListByUserCompanyID")).EnumerateArray().ToList();
            // The rooms list counts rooms, not messages, so three messages give two entries here.
            Assert.Equal(2, rooms.Count);
            var room = rooms.Single(r => Str(r, "fromUserEmail") == scanner);
            string roomId = Str(room, "roomID");
            // The room entry shows its latest message.
            Assert.Equal("And size 10?", Str(room.GetProperty("emailChatMessageDetail"), "description"));
            // The target type "product" sent by the end user is stored as productemailchat.
            Assert.Equal("productemailchat", Str(room.GetProperty("emailChatMessageRoomDetail"), "targetType"));

            // The company answers; the answer is stored in the room and mailed to the scanner.
            var reply = await (await web.PostAsJsonAsync("api/emailChatMessage/adminsendEmailChatMessage", new { RoomID = roomId, Description = "Yes, it fits size 9.", UserCompanyId = company })).Content.ReadFromJsonAsync<JsonElement>();
            // issucces is true when the reply is stored and mailed.
            Assert.True(reply.GetProperty("issucces").GetBoolean());
            // Waits for two mails to the scanner, the earlier copy and the reply, then picks the
            // reply by its subject.
            var answer = (await Mails(scanner, 2)).Single(m => Str(m, "subject") == "Reply to your message");
            // The reply greets the scanner by name only, names the product and quotes the
            // company's answer.
            Assert.Contains("Hello Sam Scanner,</p><p>the company has answered your message about Smart Ring 3.0:</p><p>Yes, it fits size 9.", Str(answer, "html"));
            // An unknown room id comes back with issucces false in the body.
            Assert.False((await (await web.PostAsJsonAsync("api/emailChatMessage/adminsendEmailChatMessage", new { RoomID = "no-such-room", Description = "x" })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("issucces").GetBoolean());

            var messages = await web.GetFromJsonAsync<JsonElement>($"api/emailChatMessage/WebGetEmailChatMessageListByRoomId?roomId={roomId}");
            // Messages come back in the order sent, with the company's reply last.
            Assert.Equal(new[] { "Does it fit size 9?", "And size 10?", "Yes, it fits size 9." }, messages.GetProperty("chatList").EnumerateArray().Select(m => Str(m, "description")));
            // toUserCompanyDetail is the scanner and fromUserCompanyDetail is the company, even
            // though the scanner wrote first.
            Assert.Equal(scanner, Str(messages.GetProperty("toUserCompanyDetail"), "email"));
            Assert.Equal(company, Str(messages.GetProperty("fromUserCompanyDetail"), "_id"));

            // Drop-downs: the scanners, narrowed to a product; the products, narrowed to a scanner.
            var users = await (await web.PostAsJsonAsync("api/emailChatMessage/GetemailChatUserListByUserCompanyID", new string[0])).Content.ReadFromJsonAsync<JsonElement>();
            // An empty filter lists both senders, the scanner and the card's visitor.
            Assert.Equal(2, users.GetArrayLength());
            var usersOfProduct = await (await web.PostAsJsonAsync("api/emailChatMessage/GetemailChatUserListByUserCompanyID", new[] { product })).Content.ReadFromJsonAsync<JsonElement>();
            // Filtering by the product id leaves only the scanner, whose email is the item's
            // value.
            Assert.Equal(scanner, Str(Assert.Single(usersOfProduct.EnumerateArray()), "value"));
            var products = await (await web.PostAsJsonAsync("api/emailChatMessage/GetEmailChatProductListByUserCompanyID", new[] { scanner })).Content.ReadFromJsonAsync<JsonElement>();
            var productItem = Assert.Single(products.EnumerateArray());
            // Filtering by the scanner's email lists the product once, labelled with its name and
            // carrying the room id as its id.
            Assert.Equal("Smart Ring 3.0", Str(productItem, "label"));
            Assert.Equal(roomId, Str(productItem, "id"));
        }

        /// <summary>
        /// Builds two product rooms with two messages each, then checks CSV export of one and of
        /// both, clearing a chat, deleting rooms, and the new room opened by a later message.
        /// </summary>
        [Fact]
        public async Task EmailChatExportsAndDeletes()
        {
            string marker = Marker(), scanner = $"{marker}@example.com";
            var (company, web) = await Shop($"owner-{marker}@acme.example");
            // Two products give two rooms for the same scanner.
            string product = await Product(web, "Smart Ring 3.0"), other = await Product(web, "Watch");
            HttpClient app = factory.CreateClient();
            // Two messages per product, so each room's export has two rows.
            await app.PostAsJsonAsync("api/emailChatMessage/CreateEmailChatMessageByEndUser", EndUserMessage(product, "product", scanner, "Does it fit size 9?"));
            await app.PostAsJsonAsync("api/emailChatMessage/CreateEmailChatMessageByEndUser", EndUserMessage(product, "product", scanner, "And size 10?"));
            await app.PostAsJsonAsync("api/emailChatMessage/CreateEmailChatMessageByEndUser", EndUserMessage(other, "product", scanner, "Waterproof?"));
            await app.PostAsJsonAsync("api/emailChatMessage/CreateEmailChatMessageByEndUser", EndUserMessage(other, "product", scanner, "In salt water, too?"));
            // Keys each room by its target id. ToDictionary throws on a repeated key, so a second
            // room for the same product would fail here.
            var rooms = (await web.GetFromJsonAsync<JsonElement>("api/emailChatMessage/WebemailChatUserListByUserCompanyID")).EnumerateArray()
                .ToDictionary(r => Str(r.GetProperty("emailChatMessageRoomDetail"), "targetID"), r => Str(r, "roomID"));
            // ring and watch are the room ids for the two products.
            string ring = rooms[product], watch = rooms[other];

            // Single-room export comes back as CSV text.
            string csv = await web.GetStringAsync($"api/emailChatMessage/WebExportEmailChatMessagesByRoomId?roomId={ring}");
            // Strips a leading byte order mark and blank edges, splits on \n and drops any \r, so
            // the line ending used does not matter.
            var lines = csv.Trim('\uFEFF').Trim().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            // The header names both date columns, Created_Date and CreatedDate.
            Assert.Equal("Sr,FromUserName,ToUserName,Description,Created_Date,CreatedDate", lines[0]);
            // Rows are numbered from 1 in the order sent and name the company by its profile name,
            // "Acme Shop".
            Assert.StartsWith("1,Sam Scanner,Acme Shop,Does it fit size 9?,", lines[1]);
            Assert.StartsWith("2,Sam Scanner,Acme Shop,And size 10?,", lines[2]);
            // Three lines means the header plus the two messages, and nothing from the other room.
            Assert.Equal(3, lines.Count);

            // Exports both rooms in one response with a text/csv content type.
            var both = await web.PostAsJsonAsync("api/emailChatMessage/WebExportemailChatMessagesBymultipleRoomId", new[] { ring, watch });
            Assert.Equal("text/csv", both.Content.Headers.ContentType.MediaType);
            string bothCsv = await both.Content.ReadAsStringAsync();
            // Each room gets its own header block. Here the header reads "Sr,From UserName", with
            // a space, unlike the single-room export.
            Assert.Equal(2, bothCsv.Split('\n').Count(l => l.StartsWith("Sr,From UserName")));
            Assert.Contains("1,Sam Scanner,Acme Shop,Waterproof?,", bothCsv);
            // A description that contains a comma is wrapped in double quotes, as CSV requires.
            Assert.Contains("2,Sam Scanner,Acme Shop,\"In salt water, too?\",", bothCsv);
            // An empty room list answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await web.PostAsJsonAsync("api/emailChatMessage/WebExportemailChatMessagesBymultipleRoomId", new string[0])).StatusCode);

            // Clearing a chat removes its messages and keeps the room.
            var cleared = await (await web.DeleteAsync($"api/emailChatMessage/ClearEmailChatByadmin?roomId={ring}")).Content.ReadFromJsonAsync<JsonElement>();
            // Clearing the ring room answers Success.
            Assert.Equal("Success", Str(cleared, "responseType"));
            // The cleared room's chatList is empty.
            Assert.Equal(0, (await web.GetFromJsonAsync<JsonElement>($"api/emailChatMessage/WebGetEmailChatMessageListByRoomId?roomId={ring}")).GetProperty("chatList").GetArrayLength());
            // Both rooms are still listed after the ring room was cleared.
            Assert.Equal(2, (await web.GetFromJsonAsync<JsonElement>("api/emailChatMessage/WebemailChatUserListByUserCompanyID")).GetArrayLength());

            // Deleting a room takes it out of the list; a second delete finds nothing.
            Assert.Equal("Success", Str(await (await web.DeleteAsync($"api/emailChatMessage/WebUserEmailMessageDelete?RoomID={ring}")).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // Deleting the same room a second time answers Error.
            Assert.Equal("Error", Str(await (await web.DeleteAsync($"api/emailChatMessage/WebUserEmailMessageDelete?RoomID={ring}")).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // An empty list of room ids is refused with Error.
            Assert.Equal("Error", Str(await (await web.PostAsJsonAsync("api/emailChatMessage/WebUserAllEmailMessageDelete", new string[0])).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // The bulk route takes room ids, and deleting the watch room this way leaves the
            // company with no rooms.
            Assert.Equal("Success", Str(await (await web.PostAsJsonAsync("api/emailChatMessage/WebUserAllEmailMessageDelete", new[] { watch })).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // The company's rooms list is now empty.
            Assert.Equal(0, (await web.GetFromJsonAsync<JsonElement>("api/emailChatMessage/WebemailChatUserListByUserCompanyID")).GetArrayLength());
            // Reads the Emailchatmessage collection directly: no message to this company is left
            // with IsDeleted false.
            Assert.Equal(0, factory.Database.GetCollection<BsonDocument>("Emailchatmessage").CountDocuments(new BsonDocument { { "ToUserCompanyId", company }, { "IsDeleted", false } }));
            // The scanner's next message about the product opens a new room, which the company sees.
            await app.PostAsJsonAsync("api/emailChatMessage/CreateEmailChatMessageByEndUser", EndUserMessage(product, "product", scanner, "Still there?"));
            // The new room has a different id from the deleted ring room and is the only room
            // listed.
            Assert.NotEqual(ring, Str(Assert.Single((await web.GetFromJsonAsync<JsonElement>("api/emailChatMessage/WebemailChatUserListByUserCompanyID")).EnumerateArray()), "roomID"));
        }

        // ---- Notification inbox, push notifications -----------------------------------------

        [Fact]
        public async Task NotificationInbox()
        {
            // Two app users, so the second can show that one user's inbox is hidden from the
            // other.
            string user = await AppUser($"{Marker()}@example.com"), other = await AppUser($"{Marker()}@example.com");
            HttpClient client = await factory.Client(user);
            // Created without IsRead, this notification counts as unread below.
            string id = Str(await (await client.PostAsJsonAsync("api/Notification/Create", new { UserCompanyID = user, Title = "Welcome", Description = "Hello", TargetType = "INFO" })).Content.ReadFromJsonAsync<JsonElement>(), "_id");
            // The second notification is stored already read, so it is left out of the unread
            // count.
            await client.PostAsJsonAsync("api/Notification/Create", new { UserCompanyID = user, Title = "Old news", IsRead = true });

            // Both notifications are listed for their owner.
            Assert.Equal(2, (await client.GetFromJsonAsync<JsonElement>("api/Notification")).GetArrayLength());
            // The unread count comes back as plain text.
            Assert.Equal("1", await client.GetStringAsync("api/Notification/AppGetUnReadCountByUserID"));
            // The other user's inbox stays empty.
            Assert.Equal(0, (await (await factory.Client(other)).GetFromJsonAsync<JsonElement>("api/Notification")).GetArrayLength());

            // Another user's id in the body changes nothing; the owner marks it read.
            Assert.Equal("Error", Str(await (await client.PutAsJsonAsync($"api/Notification/Update?id={id}", new { UserCompanyID = other, Title = "x", IsRead = true })).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // The count is still 1, so the refused update left the notification unread.
            Assert.Equal("1", await client.GetStringAsync("api/Notification/AppGetUnReadCountByUserID"));
            // The update from the owner sets the new description and marks the notification read.
            Assert.Equal("Success", Str(await (await client.PutAsJsonAsync($"api/Notification/Update?id={id}", new { UserCompanyID = user, Title = "Welcome", Description = "Hello again", IsRead = true })).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            var read = await client.GetFromJsonAsync<JsonElement>($"api/Notification/ById?id={id}");
            Assert.Equal("Hello again", Str(read, "description"));
            Assert.True(read.GetProperty("isRead").GetBoolean());
            // Marking the one unread notification as read brings the count to 0.
            Assert.Equal("0", await client.GetStringAsync("api/Notification/AppGetUnReadCountByUserID"));

            // Deleting the same id twice answers Success and then Error.
            Assert.Equal("Success", Str(await (await client.DeleteAsync($"api/Notification/Delete?id={id}")).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            Assert.Equal("Error", Str(await (await client.DeleteAsync($"api/Notification/Delete?id={id}")).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // One notification is left, the one created as read.
            Assert.Equal(1, (await client.GetFromJsonAsync<JsonElement>("api/Notification")).GetArrayLength());
        }

        /// <summary>
        /// Sends one push with every parameter filled in, checks what the push service recorded,
        /// then checks two sends that are refused.
        /// </summary>
        [Fact]
        public async Task OnePushIsSent()
        {
            // The marker serves as the device token, so the pushes listed for it are only this
            // test's.
            string token = Marker();
            HttpClient client = factory.CreateClient();
            // Every send parameter travels in the query string, with Message URL-encoded. The
            // route answers true as plain text.
            Assert.Equal("true", await client.GetStringAsync($"api/Notification/SendNotification?FcmToken={token}&Message=Hello%20there&Title=Hi&userCompanyID=u1&applicationKey=app-key&senderId=sender-1&targetType=INFO&targetId=t1"));
            var push = Assert.Single(await Pushes(token));
            // The application key reaches the push request prefixed with "key=", and the sender id
            // prefixed with "id=".
            Assert.Equal("key=app-key", Str(push, "authorization"));
            Assert.Equal("id=sender-1", Str(push, "sender"));
            // The title and message go into the notification part of the push body.
            Assert.Equal("Hello there", Str(push.GetProperty("body").GetProperty("notification"), "body"));
            Assert.Equal("Hi", Str(push.GetProperty("body").GetProperty("notification"), "title"));
            // The target id goes into the data part of the push body.
            Assert.Equal("t1", Str(push.GetProperty("body").GetProperty("data"), "targetId"));

            // FCM refuses a send without a server key, and a send without a token is not tried.
            Assert.Equal("false", await client.GetStringAsync($"api/Notification/SendNotification?FcmToken={token}&Message=x&Title=y&applicationKey=&senderId="));
            // Without FcmToken the send is not tried, and the route answers false.
            Assert.Equal("false", await client.GetStringAsync("api/Notification/SendNotification?Message=x&Title=y&applicationKey=k&senderId=s"));
            // Still one push for the token, so neither refused call added one.
            Assert.Single(await Pushes(token));
        }

        /// <summary>
        /// Creates notifications due now and a day later for a user who allows pushes and for one
        /// who does not, then runs the firing route twice.
        /// </summary>
        [Fact]
        public async Task DueNotificationsArePushedToAppUsersWhoAllowPushes()
        {
            // Each marker is used both in a user's email and as that user's device token.
            string allows = Marker(), refuses = Marker();
            // Sign-up stores the marker as the user's device token.
            string appUser = await AppUser($"{allows}@example.com", allows), quietUser = await AppUser($"{refuses}@example.com", refuses);
            // A client without a company runs the settings change and the firing route.
            HttpClient client = await factory.Client();
            // Sign-up left each its settings with pushes allowed; one turns them off.
            await client.GetAsync($"api/CustomerSetting/UpdateIsPushNotification?userCompanyID={quietUser}&isPushNotification=false");

            // Due is this very minute; keep clear of the minute's end.
            if (DateTime.UtcNow.Second > 50) await Task.Delay((61 - DateTime.UtcNow.Second) * 1000);
            // minute is the current UTC minute with the seconds cleared: at 10:42:37 it is
            // 10:42:00. The wait above applies after second 50: at 10:42:55 it sleeps (61 − 55) =
            // 6 seconds and the test goes on early in the next minute.
            DateTime now = DateTime.UtcNow, minute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
            // Creates an alarm-reminder notification for the given time and returns its id. The
            // text is also built into TargetID.
            async Task<string> Notify(string user, DateTime at, string text) => Str(await (await client.PostAsJsonAsync("api/Notification/Create",
                new { UserCompanyID = user, Title = "Alarm Reminder", Description = text, NotificationDate = at, TargetType = "ALARM_REMINDER", TargetID = "alarm-" + text })).Content.ReadFromJsonAsync<JsonElement>(), "_id");
            // One due now for the user who allows pushes, one a day later for the same user, and
            // one due now for the user who turned pushes off.
            string due = await Notify(appUser, minute, "Descale now"), later = await Notify(appUser, minute.AddDays(1), "Descale tomorrow"), refused = await Notify(quietUser, minute, "Quiet");

            // Fires every notification due now in the whole database, not only this test's.
            var result = await client.GetFromJsonAsync<JsonElement>("api/Notification/FireDateWiseAllNotification");
            // The counts are lower bounds, since due notifications left by other tests are counted
            // too.
            Assert.True(result.GetProperty("fireNotificationCount").GetInt32() >= 1);
            Assert.True(result.GetProperty("failureNotificationCount").GetInt32() >= 1);
            // With failures in the run, the overall responseType is Error.
            Assert.Equal("Error", Str(result, "responseType"));

            // Only the notification due now is pushed to the user who allows pushes.
            var push = Assert.Single(await Pushes(allows));
            Assert.Equal("Descale now", Str(push.GetProperty("body").GetProperty("notification"), "body"));
            // The server key comes from the app's configuration, since this run passes no key.
            Assert.Equal("key=local-key", Str(push, "authorization"));
            // The user who turned pushes off receives nothing.
            Assert.Empty(await Pushes(refuses));
            // Maps each of the app user's notification ids to its isSent flag.
            var sent = (await (await factory.Client(appUser)).GetFromJsonAsync<JsonElement>("api/Notification")).EnumerateArray().ToDictionary(n => Str(n, "_id"), n => n.GetProperty("isSent").GetBoolean());
            // The notification that was pushed is marked sent, and the one due tomorrow is not.
            Assert.True(sent[due]);
            Assert.False(sent[later]);
            // The notification the quiet user refused stays unsent.
            Assert.False((await (await factory.Client(quietUser)).GetFromJsonAsync<JsonElement>($"api/Notification/ById?id={refused}")).GetProperty("isSent").GetBoolean());

            // A second run in the same minute does not push the sent one again.
            await client.GetAsync("api/Notification/FireDateWiseAllNotification");
            // Still one push, because the notification sent on the first run is not pushed again
            // in the same minute.
            Assert.Single(await Pushes(allows));
        }

        // ---- Reminders ------------------------------------------------------------------------

        private async Task<Dictionary<string, string>> RepeatOptions(HttpClient client) =>
            (await client.GetFromJsonAsync<JsonElement>("api/GenericListing/GetAllRepeatOptionType?categoryName=RepeatOption")).EnumerateArray().ToDictionary(o => Str(o, "name"), o => Str(o, "_id"));

        /// <summary>A whole minute this many days ahead (and half an hour on, so none falls due during the run).</summary>
        private static DateTime Ahead(int days)
        {
            // Thirty minutes on, and then whole minutes only: at 10:42:37 with days 2, the result
            // is 11:12:00 two days later.
            DateTime at = DateTime.UtcNow.AddDays(days).AddMinutes(30);
            // Kind Utc, so comparisons with the UTC dates read back from the server line up.
            return new DateTime(at.Year, at.Month, at.Day, at.Hour, at.Minute, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Builds the reminder body: the date part, the time as HH:mm and the full UTC instant as
        /// AlarmServerDateTime. id is null on create and set on update.
        /// </summary>
        private static object Reminder(string user, string name, string repeat, string target, DateTime at, string id = null) =>
            new { _id = id, UserCompanyID = user, Name = name, AlarmDate = at.Date, AlarmTime = at.ToString("HH:mm"), RepeatOptionID = repeat, TargetID = target, TargetType = "Article / Product", AlarmServerDateTime = at };

        /// <summary>
        /// Dates of the notifications whose targetID is the reminder's id, converted to UTC and
        /// sorted, so they compare in order with values built from Ahead.
        /// </summary>
        private async Task<List<DateTime>> NotificationDates(HttpClient client, string reminderId) =>
            (await client.GetFromJsonAsync<JsonElement>("api/Notification")).EnumerateArray().Where(n => Str(n, "targetID") == reminderId)
                .Select(n => n.GetProperty("notificationDate").GetDateTime().ToUniversalTime()).OrderBy(d => d).ToList();

        /// <summary>
        /// Reads the product's IsAlarmSet flag straight from the ArticleProduct collection. Single
        /// throws if no product has that id.
        /// </summary>
        private bool AlarmSet(string product) =>
            factory.Database.GetCollection<BsonDocument>("ArticleProduct").Find(new BsonDocument("_id", ObjectId.Parse(product))).Single()["IsAlarmSet"].AsBoolean;

        /// <summary>
        /// Creates daily and yearly reminders on a wallet product, then checks their notification
        /// dates, details, listings, search, a reminder on a foreign target and a time given with
        /// an offset.
        /// </summary>
        [Fact]
        public async Task RemindersGenerateTheirNotifications()
        {
            string user = await AppUser($"{Marker()}@example.com");
            HttpClient client = await factory.Client(user);
            // The product is created in the user's own wallet through the app route.
            string coffee = await Product(client, "Coffee machine", walletOf: user);
            // Maps repeat option names such as Daily and Yearly to their ids.
            var repeat = await RepeatOptions(client);

            // daily is two days ahead and yearly 400 days ahead, both on whole minutes.
            DateTime daily = Ahead(2), yearly = Ahead(400);
            var created = await (await client.PostAsJsonAsync("api/AlarmReminder/Create", Reminder(user, "Descale", repeat["Daily"], coffee, daily))).Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal("Success", Str(created, "responseType"));
            string dailyId = Str(created, "_id");
            // Both reminders go on the same product.
            string yearlyId = Str(await (await client.PostAsJsonAsync("api/AlarmReminder/Create", Reminder(user, "Service", repeat["Yearly"], coffee, yearly))).Content.ReadFromJsonAsync<JsonElement>(), "_id");

            // One notification for each time the alarm rings from now until the day set.
            Assert.Equal(new[] { daily.AddDays(-2), daily.AddDays(-1), daily }, await NotificationDates(client, dailyId));
            // Daily two days ahead gives three dates: about half an hour from now, tomorrow and
            // the day set. Yearly 400 days ahead gives the day set and one year earlier, some 35
            // days from now, since two years earlier would be in the past.
            Assert.Equal(new[] { yearly.AddYears(-1), yearly }, await NotificationDates(client, yearlyId));
            // Creating a reminder on the product sets the product's alarm flag.
            Assert.True(AlarmSet(coffee));

            var detail = await client.GetFromJsonAsync<JsonElement>($"api/AlarmReminder/ById?id={dailyId}");
            // The detail includes the repeat option by name.
            Assert.Equal("Daily", Str(detail.GetProperty("repeatOptionDetail"), "name"));
            // The detail includes the product by name.
            Assert.Equal("Coffee machine", Str(detail.GetProperty("articleProductDetail"), "articleName"));
            // The stored instant reads back equal to the one sent.
            Assert.Equal(daily, detail.GetProperty("alarmServerDateTime").GetDateTimeOffset().UtcDateTime);

            // Both reminders are listed for their user.
            Assert.Equal(2, (await client.GetFromJsonAsync<JsonElement>("api/AlarmReminder")).GetArrayLength());
            Assert.Equal(2, (await client.GetFromJsonAsync<JsonElement>($"api/AlarmReminder/GetAllByTargetId?TargetId={coffee}")).GetArrayLength());
            // ByTargetID returns one reminder of the product, either of the two.
            Assert.Contains(Str(await client.GetFromJsonAsync<JsonElement>($"api/AlarmReminder/ByTargetID?targetId={coffee}"), "_id"), new[] { dailyId, yearlyId });
            // A fresh app user lists no reminders, so the listing is per user.
            Assert.Equal(0, (await (await factory.Client(await AppUser($"{Marker()}@example.com"))).GetFromJsonAsync<JsonElement>("api/AlarmReminder")).GetArrayLength());

            // The app's search is by product name.
            var found = await (await client.PostAsJsonAsync("api/AlarmReminder/AppAlarmReminderSearch?searchString=COFFEE&byDate=asc", new string[0])).Content.ReadFromJsonAsync<JsonElement>();
            // The search matches the product name regardless of case. byDate=asc puts Descale, two
            // days ahead, before Service, 400 days ahead.
            Assert.Equal(new[] { "Descale", "Service" }, found.EnumerateArray().Select(r => Str(r, "name")));
            // A name that matches no product returns an empty list.
            Assert.Equal(0, (await (await client.PostAsJsonAsync("api/AlarmReminder/AppAlarmReminderSearch?searchString=tea", new string[0])).Content.ReadFromJsonAsync<JsonElement>()).GetArrayLength());

            // A reminder on something that is not in the wallet is stored without notifications.
            string elsewhere = Str(await (await client.PostAsJsonAsync("api/AlarmReminder/Create", Reminder(user, "Other", repeat["Daily"], ObjectId.GenerateNewId().ToString(), daily))).Content.ReadFromJsonAsync<JsonElement>(), "_id");
            // A random ObjectId, not a product in the wallet, gets a stored reminder but no
            // notifications.
            Assert.Empty(await NotificationDates(client, elsewhere));

            // A time sent with another zone's offset is stored as the same instant.
            var zoned = new { UserCompanyID = user, Name = "Zoned", AlarmDate = daily.Date, AlarmTime = daily.ToString("HH:mm"), RepeatOptionID = repeat["Daily"], TargetID = coffee, TargetType = "Article / Product", AlarmServerDateTime = new DateTimeOffset(daily).ToOffset(TimeSpan.FromHours(2)) };
            // zoned carries the same instant as daily, written with a +02:00 offset.
            string zonedId = Str(await (await client.PostAsJsonAsync("api/AlarmReminder/Create", zoned)).Content.ReadFromJsonAsync<JsonElement>(), "_id");
            // It reads back as the same UTC instant as daily.
            Assert.Equal(daily, (await client.GetFromJsonAsync<JsonElement>($"api/AlarmReminder/ById?id={zonedId}")).GetProperty("alarmServerDateTime").GetDateTimeOffset().UtcDateTime);
        }

        /// <summary>
        /// Changes a reminder's repeat and time, sends a mismatched update, switches it off and on,
        /// and deletes reminders one at a time and by target, checking notifications and the
        /// product's alarm flag along the way.
        /// </summary>
        [Fact]
        public async Task RemindersAreChangedSwitchedOffAndDeleted()
        {
            string user = await AppUser($"{Marker()}@example.com");
            HttpClient client = await factory.Client(user);
            string coffee = await Product(client, "Coffee machine", walletOf: user);
            var repeat = await RepeatOptions(client);
            // Daily, one day ahead: its dates are about half an hour from now and the day set.
            string first = Str(await (await client.PostAsJsonAsync("api/AlarmReminder/Create", Reminder(user, "Descale", repeat["Daily"], coffee, Ahead(1)))).Content.ReadFromJsonAsync<JsonElement>(), "_id");
            // Monthly, 40 days ahead: the day set and one month earlier, about 10 days from now,
            // which gives the two notifications counted later.
            string second = Str(await (await client.PostAsJsonAsync("api/AlarmReminder/Create", Reminder(user, "Service", repeat["Monthly"], coffee, Ahead(40)))).Content.ReadFromJsonAsync<JsonElement>(), "_id");

            // A change of repeat and time replaces the notifications that were not sent.
            DateTime weekly = Ahead(10);
            // Moves the first reminder to Weekly, ten days ahead.
            Assert.Equal("Success", Str(await (await client.PutAsJsonAsync($"api/AlarmReminder/Update?id={first}", Reminder(user, "Descale weekly", repeat["Weekly"], coffee, weekly, first))).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // Weekly ten days ahead gives the day set and seven days earlier, three days from now,
            // since 14 days earlier is past. The daily dates from before are gone.
            Assert.Equal(new[] { weekly.AddDays(-7), weekly }, await NotificationDates(client, first));
            // An id in the route that is not the one in the body changes nothing.
            Assert.Equal("Error", Str(await (await client.PutAsJsonAsync($"api/AlarmReminder/Update?id={first}", Reminder(user, "Wrong", repeat["Daily"], coffee, weekly, second))).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // The name is still the one from the successful update, so the mismatched request
            // changed nothing.
            Assert.Equal("Descale weekly", Str(await client.GetFromJsonAsync<JsonElement>($"api/AlarmReminder/ById?id={first}"), "name"));

            // Switched off, it keeps no notifications.
            Assert.Equal("Success", Str(await (await client.PutAsync($"api/AlarmReminder/UpdateNotificationIsOn?id={first}&isPublish=false", null)).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // isPublish=false turns the reminder off, and isOn reads false.
            Assert.False((await client.GetFromJsonAsync<JsonElement>($"api/AlarmReminder/ById?id={first}")).GetProperty("isOn").GetBoolean());
            // Switched off, the reminder has no notifications left.
            Assert.Empty(await NotificationDates(client, first));
            // Switched on again, it rings again.
            await client.PutAsync($"api/AlarmReminder/UpdateNotificationIsOn?id={first}&isPublish=true", null);
            // Switching it back on rebuilds the same two weekly dates.
            Assert.Equal(new[] { weekly.AddDays(-7), weekly }, await NotificationDates(client, first));

            // Deleting one leaves the product's alarm set while another remains, then clears it.
            Assert.Equal(2, (await NotificationDates(client, second)).Count);
            // Deletes the monthly reminder first.
            Assert.Equal("Success", Str(await (await client.DeleteAsync($"api/AlarmReminder/Delete?id={second}")).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // The deleted reminder's notifications are removed with it.
            Assert.Empty(await NotificationDates(client, second));
            // The first reminder still sits on the product, so IsAlarmSet stays true.
            Assert.True(AlarmSet(coffee));
            // A second delete of the same reminder answers Error.
            Assert.Equal("Error", Str(await (await client.DeleteAsync($"api/AlarmReminder/Delete?id={second}")).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            Assert.Equal("Success", Str(await (await client.DeleteAsync($"api/AlarmReminder/Delete?id={first}")).Content.ReadFromJsonAsync<JsonElement>(), "responseType"));
            // With the last reminder on the product gone, IsAlarmSet is false.
            Assert.False(AlarmSet(coffee));
            // No reminders are left for this user.
            Assert.Equal(0, (await client.GetFromJsonAsync<JsonElement>("api/AlarmReminder")).GetArrayLength());

            // By target: one reminder goes at a time.
            string again = Str(await (await client.PostAsJsonAsync("api/AlarmReminder/Create", Reminder(user, "Again", repeat["Daily"], coffee, Ahead(1)))).Content.ReadFromJsonAsync<JsonElement>(), "_id");
            // DeletebyTargetId takes the product id in its id parameter and answers true as plain
            // text.
            Assert.Equal("true", await (await client.DeleteAsync($"api/AlarmReminder/DeletebyTargetId?id={coffee}")).Content.ReadAsStringAsync());
            // The reminder deleted by target has no notifications left.
            Assert.Empty(await NotificationDates(client, again));
            Assert.False(AlarmSet(coffee));
            // With nothing left on that target, a second call answers false.
            Assert.Equal("false", await (await client.DeleteAsync($"api/AlarmReminder/DeletebyTargetId?id={coffee}")).Content.ReadAsStringAsync());

            // The server time of every reminder is set to now.
            string third = Str(await (await client.PostAsJsonAsync("api/AlarmReminder/Create", Reminder(user, "Later", repeat["Yearly"], coffee, Ahead(100)))).Content.ReadFromJsonAsync<JsonElement>(), "_id");
            // The route answers true as plain text once the reminders' AlarmServerDateTime values
            // are set to the current time.
            Assert.Equal("true", await client.GetStringAsync("api/AlarmReminder/UpdateAlarmServerDateTime"));
            var at = (await client.GetFromJsonAsync<JsonElement>($"api/AlarmReminder/ById?id={third}")).GetProperty("alarmServerDateTime").GetDateTimeOffset();
            // Allows two minutes either way for the gap between the server's clock reading and the
            // test's.
            Assert.True(Math.Abs((at - DateTimeOffset.UtcNow).TotalMinutes) < 2);
        }
    }
}
