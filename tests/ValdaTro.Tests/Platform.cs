using System;
using System.Configuration;
using System.IO;
using MarsFramework.Entities;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Participant;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.PointsBank;
using ValdaTroProvider;
using Xunit;

// Every provider test listens on the one port in App.config.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValdaTro.Tests
{
    /// <summary>
    /// The platform's part in a call, and the provider stand-in that the calls reach.
    /// </summary>
    static class Platform
    {
        /// <summary>
        /// Starts the stand-in where App.config points the plug-in, expecting the plug-in's
        /// AppToken unless another is given.
        /// </summary>
        public static ProviderServer StartProvider(string appToken = null)
        {
            var settings = ConfigurationManager.AppSettings;
            var provider = new ProviderServer(settings["BaseAddress"], appToken ?? settings["AppToken"],
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json"));
            provider.Start();
            return provider;
        }

        public static ImplementationDataObject Data(object methodData, string clientIdentifier = "MARS01")
        {
            var data = new ImplementationDataObject
            {
                MethodData = methodData,
                appData = new ApplicationData(),
                iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid(), ClientName = "Tests" }
            };
            data.appData.Attributes["ClientIdentifier"] = clientIdentifier;
            return data;
        }

        public static ParticipantIdentity Account(string accountIdentifier)
        {
            return new ParticipantIdentity { accountIdentifier = accountIdentifier };
        }

        public static RedeemPointsSearchOptions Redemption(string account, string orderId, string invoiceId, decimal? points)
        {
            return new RedeemPointsSearchOptions
            {
                participantIdentity = Account(account),
                redemptionDetails = new RedemptionDetails
                {
                    orderInformation = new OrderInformation { currentOrderId = orderId, orderTotalAmount = 60m },
                    redemptionInformation = new PointsInformation { invoiceId = invoiceId, pointAmount = points }
                }
            };
        }

        /// <summary>
        /// Asserts the code and message of an ErrorFields entry ("code|detail|message").
        /// </summary>
        public static void AssertStatus(string errorField, ServiceStatus status)
        {
            string[] parts = errorField.Split('|');
            Assert.Equal(int.Parse(parts[0]), status.StatusCode);
            Assert.Equal(parts[2], status.StatusMessage);
        }
    }
}
