// Stand-in for the ValdaTro loyalty provider's REST server, which can't be had here. It serves,
// on loopback, the look-ups, redemptions, returns and cancellations that the plug-in calls, from
// the accounts in a JSON data file that it loads at start and keeps in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ValdaTroProvider
{
    public class ProviderServer : IDisposable
    {
        const double PointsPerDollar = 100;

        class Transaction
        {
            public string Account;
            public long Order;
            public string Invoice;
            public int Points;
            public int Remaining;
        }

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, JObject> accounts;
        readonly Dictionary<string, Transaction> redemptions = new Dictionary<string, Transaction>();
        readonly string appToken;
        int lastTransaction;

        public ProviderServer(string prefix, string appToken, string accountsFile)
        {
            accounts = JArray.Parse(File.ReadAllText(accountsFile)).Cast<JObject>()
                .ToDictionary(account => (string)account["accountNumber"]);
            this.appToken = appToken;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                JObject answer;
                var request = context.Request;
                try
                {
                    if (request.Headers["AppToken"] != appToken)
                    {
                        status = 401;
                        answer = new JObject { ["Message"] = "Authorization has been denied for this request." };
                    }
                    else
                    {
                        switch (request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant())
                        {
                            case "GET /api/demographics":
                            case "GET /api/pointbalance":
                                answer = LookUp(request.QueryString["AccountNumber"], request.QueryString["ClientID"]);
                                break;
                            case "POST /api/redeem":
                                answer = Redeem(ReadBody(request));
                                break;
                            case "POST /api/return":
                                answer = Credit(ReadBody(request), "PointReturnAmount");
                                break;
                            case "POST /api/cancel":
                                answer = Credit(ReadBody(request), "PointCancelAmount");
                                break;
                            default:
                                status = 404;
                                answer = new JObject { ["Message"] = "No resource at " + request.Url.AbsolutePath };
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    status = 400;
                    answer = new JObject { ["Message"] = ex.Message };
                }
                byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static JObject ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// A field of a request body; the plug-in writes its C# property names.
        /// </summary>
        static JToken Field(JObject body, string name)
        {
            return body.GetValue(name, StringComparison.OrdinalIgnoreCase) ?? JValue.CreateNull();
        }

        static JObject Error(string code, string message)
        {
            return new JObject { ["error"] = true, ["errorCode"] = code, ["errorMessage"] = message };
        }

        JObject Check(string accountNumber, string clientId, out JObject account)
        {
            if (accountNumber == null || !accounts.TryGetValue(accountNumber, out account))
            {
                account = null;
                return Error("1", "Account " + accountNumber + " was not found");
            }
            if ((string)account["clientId"] != clientId)
            {
                return Error("6", "Client " + clientId + " may not use account " + accountNumber);
            }
            return null;
        }

        JObject LookUp(string accountNumber, string clientId)
        {
            JObject account;
            JObject error = Check(accountNumber, clientId, out account);
            if (error != null)
            {
                return error;
            }
            int balance = (int)account["pointBalance"];
            return new JObject
            {
                ["accountNumber"] = accountNumber,
                ["account"] = new JObject
                {
                    ["accountNumber"] = accountNumber,
                    ["pointBalance"] = balance,
                    ["pointDollarValue"] = balance / PointsPerDollar,
                    ["allowRedeem"] = account["allowRedeem"]
                },
                ["participant"] = account["participant"],
                ["error"] = false
            };
        }

        JObject Redeem(JObject body)
        {
            JObject account;
            string accountNumber = (string)Field(body, "AccountNumber");
            JObject error = Check(accountNumber, (string)Field(body, "ClientID"), out account);
            if (error != null)
            {
                return error;
            }
            if (!(bool)account["allowRedeem"])
            {
                return Error("8", "Account " + accountNumber + " does not allow redemption");
            }
            int points = (int)Field(body, "PointRedemptionAmount");
            int balance = (int)account["pointBalance"];
            if (points > balance)
            {
                return Error("2", "Account " + accountNumber + " has " + balance + " points, " + points + " were asked for");
            }
            account["pointBalance"] = balance - points;
            string number = NextTransactionNumber();
            redemptions.Add(number, new Transaction
            {
                Account = accountNumber,
                Order = (long)Field(body, "OrderNumber"),
                Invoice = (string)Field(body, "InvoiceNumber"),
                Points = points,
                Remaining = points
            });
            return new JObject { ["transactionNumber"] = number, ["error"] = false };
        }

        /// <summary>
        /// A return or a cancellation: points go back to the account against the redemption
        /// named in the request, never more than that redemption still holds.
        /// </summary>
        JObject Credit(JObject body, string amountField)
        {
            JObject account;
            string accountNumber = (string)Field(body, "AccountNumber");
            JObject error = Check(accountNumber, (string)Field(body, "ClientID"), out account);
            if (error != null)
            {
                return error;
            }
            string original = (string)Field(body, "OriginalTransactionNumber");
            Transaction redemption;
            if (original == null || !redemptions.TryGetValue(original, out redemption) || redemption.Account != accountNumber)
            {
                return Error("9", "Original transaction " + original + " was not found for account " + accountNumber);
            }
            int points = (int)Field(body, amountField);
            if (points > redemption.Remaining)
            {
                return Error("10", "Transaction " + original + " holds only " + redemption.Remaining + " points");
            }
            redemption.Remaining -= points;
            account["pointBalance"] = (int)account["pointBalance"] + points;
            return new JObject { ["transactionNumber"] = NextTransactionNumber(), ["error"] = false };
        }

        string NextTransactionNumber()
        {
            return "VT" + (++lastTransaction).ToString("D8");
        }
    }
}
