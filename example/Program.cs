// Does the MARS platform's part for one call: builds the data the platform hands to the
// plug-in, calls the operation named on the command line and prints what comes back.
// Usage: ValdaTro.Example.exe Operation '{MethodData as JSON}'
using System;
using System.Collections.Generic;
using System.Configuration;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obvifen.MMS.Entities.Participant;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.PointsBank;
using ValdaTro;

namespace ValdaTro.Example
{
    /// <summary>
    /// Runs one points-bank operation from the command line. args[0] picks the operation, and
    /// MethodDataTypes gives the type that args[1] is deserialised into as the method data. Main
    /// wraps that data with a new ApplicationData and a fresh event, and sets the ClientIdentifier
    /// attribute from the app settings. It then calls the IPointsBankImpl method of the same name
    /// on a ValdaTroPointBankService through reflection and prints the result as indented JSON.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Each key has to match an IPointsBankImpl method name exactly, because Main finds the
        /// method by args[0]. For a key with no such method, GetMethod returns null and the Invoke
        /// call cannot run.
        /// </summary>
        static readonly Dictionary<string, Type> MethodDataTypes = new Dictionary<string, Type>
        {
            { "AccountInfo", typeof(ParticipantIdentity) },
            { "Demographics", typeof(ParticipantIdentity) },
            { "PointBalance", typeof(ParticipantIdentity) },
            { "RedeemPoints", typeof(RedeemPointsSearchOptions) },
            { "ReturnPoints", typeof(ReturnPointsSearchOptions) },
            { "CancelPoints", typeof(CancelPointsSearchOptions) },
            { "ReversePoints", typeof(ReversePointsSearchOptions) },
            { "IssuePoints", typeof(IssuePointsSearchOptions) },
            { "TransactionHistory", typeof(TransactionSearchOptions) },
            { "HoldPoints", typeof(HoldPointsSearchOptions) },
            { "ServiceStatusCheck", typeof(ServiceStatusCheckSearchOptions) },
        };

        static int Main(string[] args)
        {
            // The dictionary compares keys by case, so "accountinfo" is refused. A missing or
            // unknown operation exits with code 2 before any data is built.
            if (args.Length < 1 || !MethodDataTypes.ContainsKey(args[0]))
            {
                Console.Error.WriteLine("usage: ValdaTro.Example.exe Operation '{MethodData JSON}'; operations: "
                    + string.Join(", ", MethodDataTypes.Keys));
                return 2;
            }
            // With no JSON argument, "{}" gives a method-data object whose properties all keep
            // their defaults.
            var data = new ImplementationDataObject
            {
                MethodData = JsonConvert.DeserializeObject(args.Length > 1 ? args[1] : "{}", MethodDataTypes[args[0]]),
                appData = new ApplicationData(),
                iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid(), ClientName = "Example", StartDateTime = DateTime.Now }
            };
            data.appData.Attributes["ClientIdentifier"] = ConfigurationManager.AppSettings["ClientIdentifier"];
            using (var service = new ValdaTroPointBankService())
            {
                IPointsBankImpl pointsBank = service;
                // The data is passed as the only argument. An exception thrown inside the
                // operation comes out wrapped in a TargetInvocationException.
                object result = typeof(IPointsBankImpl).GetMethod(args[0]).Invoke(pointsBank, new object[] { data });
                // StringEnumConverter writes enum values such as PhoneType by name rather than by
                // number.
                Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented, new StringEnumConverter()));
            }
            return 0;
        }
    }
}
