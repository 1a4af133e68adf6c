/*
 * Checks that five points-bank operations on the service return the NOT_IMPLEMENTED status. Each
 * call gets an empty options object wrapped by Platform.Data, and only the status code and message
 * are compared.
 */
using MarsFramework;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.PointsBank;
using Xunit;
using static ValdaTro.Tests.Platform;

namespace ValdaTro.Tests
{
    public class NotImplementedTests
    {
        [Fact]
        public void OperationsTheProviderDoesNotOfferAnswerNotImplemented()
        {
            // No provider is started: these answer without calling it.
            IPointsBankImpl service = new ValdaTroPointBankService();
            // Each request carries default-built options, so a pass shows that the status comes
            // back without any account or order fields.
            AssertStatus(ErrorFields.NOT_IMPLEMENTED, service.ReversePoints(Data(new ReversePointsSearchOptions())).status);
            AssertStatus(ErrorFields.NOT_IMPLEMENTED, service.IssuePoints(Data(new IssuePointsSearchOptions())).status);
            AssertStatus(ErrorFields.NOT_IMPLEMENTED, service.TransactionHistory(Data(new TransactionSearchOptions())).status);
            AssertStatus(ErrorFields.NOT_IMPLEMENTED, service.HoldPoints(Data(new HoldPointsSearchOptions())).status);
            AssertStatus(ErrorFields.NOT_IMPLEMENTED, service.ServiceStatusCheck(Data(new ServiceStatusCheckSearchOptions())).status);
        }
    }
}
